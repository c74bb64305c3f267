using System;
using Microsoft.VisualBasic.ApplicationServices;

namespace NORSARA.My {
    [global::System.Runtime.CompilerServices.CompilerGenerated()]
    [global::Microsoft.VisualBasic.HideModuleNameAttribute()]
    [global::Microsoft.VisualBasic.CompilerServices.StandardModuleAttribute]
    internal sealed class MyProject {
        private static readonly MyApplication application = new MyApplication();

        [global::System.ComponentModel.Design.HelpKeywordAttribute("My.Application")]
        internal static MyApplication Application {
            get {
                return application;
            }
        }
    }

    [global::System.Runtime.CompilerServices.CompilerGenerated()]
    internal sealed partial class MyApplication : WindowsFormsApplicationBase {
        [global::System.Diagnostics.DebuggerStepThroughAttribute()]
        public MyApplication() : base(AuthenticationMode.Windows) {
            this.IsSingleInstance = false;
            this.EnableVisualStyles = true;
            this.SaveMySettingsOnExit = true;
            this.ShutdownStyle = ShutdownMode.AfterMainFormCloses;
        }

        [global::System.Diagnostics.DebuggerStepThroughAttribute()]
        protected override void OnCreateMainForm() {
            this.MainForm = new global::NORSARA.Form1();
        }

        [STAThread]
        internal static void Main(string[] args) {
            MyProject.Application.Run(args);
        }
    }
}
