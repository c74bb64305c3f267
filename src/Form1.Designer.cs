using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Net;
using System.Diagnostics;

namespace NORSARA {
    [Microsoft.VisualBasic.CompilerServices.DesignerGenerated]
    public partial class Form1 : System.Windows.Forms.Form {
        private System.ComponentModel.IContainer components;

        //Form overrides dispose to clean up the component list.
        [System.Diagnostics.DebuggerNonUserCode]
        protected override void Dispose(bool disposing) {
            try {
                if (disposing && components != null) {
                    components.Dispose();
                }
            } finally {
                base.Dispose(disposing);
            }
        }

        //NOTE: The following procedure is required by the Windows Form Designer
        //It can be modified using the Windows Form Designer.  
        //Do not modify it using the code editor.
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.downloadProgressBar = new System.Windows.Forms.ProgressBar();
            this.downloadProgressLabel = new System.Windows.Forms.Label();
            this.Label1 = new System.Windows.Forms.Label();
            this.PictureBox1 = new System.Windows.Forms.PictureBox();
            this.PictureBox2 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.PictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PictureBox2)).BeginInit();
            this.SuspendLayout();

            this.downloadProgressBar.Location = new System.Drawing.Point(11, 187);
            this.downloadProgressBar.Name = "downloadProgressBar";
            this.downloadProgressBar.Size = new System.Drawing.Size(675, 23);
            this.downloadProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.downloadProgressBar.TabIndex = 0;

            this.downloadProgressLabel.BackColor = System.Drawing.SystemColors.InactiveCaption;
            this.downloadProgressLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.downloadProgressLabel.ForeColor = System.Drawing.Color.Black;
            this.downloadProgressLabel.Location = new System.Drawing.Point(42, 89);
            this.downloadProgressLabel.Name = "downloadProgressLabel";
            this.downloadProgressLabel.Size = new System.Drawing.Size(616, 83);
            this.downloadProgressLabel.TabIndex = 30;
            this.downloadProgressLabel.Text = "Ready...";
            this.downloadProgressLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

            this.Label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Label1.Location = new System.Drawing.Point(162, 20);
            this.Label1.Name = "Label1";
            this.Label1.Size = new System.Drawing.Size(376, 23);
            this.Label1.TabIndex = 31;
            this.Label1.Text = "Verifying and downloading updates.  Please wait...";
            this.Label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

            this.PictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("PictureBox1.Image")));
            this.PictureBox1.Location = new System.Drawing.Point(8, 8);
            this.PictureBox1.Name = "PictureBox1";
            this.PictureBox1.Size = new System.Drawing.Size(64, 64);
            this.PictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.PictureBox1.TabIndex = 32;
            this.PictureBox1.TabStop = false;

            this.PictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("PictureBox2.Image")));
            this.PictureBox2.Location = new System.Drawing.Point(623, 8);
            this.PictureBox2.Name = "PictureBox2";
            this.PictureBox2.Size = new System.Drawing.Size(64, 64);
            this.PictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.PictureBox2.TabIndex = 33;
            this.PictureBox2.TabStop = false;

            this.AutoScaleDimensions = new System.Drawing.SizeF(6.0f, 13.0f);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ActiveCaption;
            this.ClientSize = new System.Drawing.Size(699, 227);
            this.Controls.Add(this.PictureBox2);
            this.Controls.Add(this.PictureBox1);
            this.Controls.Add(this.Label1);
            this.Controls.Add(this.downloadProgressLabel);
            this.Controls.Add(this.downloadProgressBar);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Form1";
            this.Text = "OBNELIO Application Updater";
            ((System.ComponentModel.ISupportInitialize)(this.PictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PictureBox2)).EndInit();
            this.ResumeLayout(false);
        }

        internal virtual ProgressBar downloadProgressBar { get; set; }
        internal virtual Label downloadProgressLabel { get; set; }
        internal virtual Label Label1 { get; set; }
        internal virtual PictureBox PictureBox1 { get; set; }
        internal virtual PictureBox PictureBox2 { get; set; }

        private WebClient _filedownload;
        public virtual WebClient filedownload {
            [System.Diagnostics.DebuggerNonUserCode]
            get {
                return _filedownload;
            }
            [System.Diagnostics.DebuggerNonUserCode, System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set {
                System.ComponentModel.AsyncCompletedEventHandler completedhandler = new System.ComponentModel.AsyncCompletedEventHandler(filedownload_DownloadFileCompleted);
                DownloadProgressChangedEventHandler progresshandler = new DownloadProgressChangedEventHandler(filedownload_DownloadProgressChanged);
                if (_filedownload != null) {
                    _filedownload.DownloadFileCompleted -= completedhandler;
                    _filedownload.DownloadProgressChanged -= progresshandler;
                }

                _filedownload = value;
                if (_filedownload != null) {
                    _filedownload.DownloadFileCompleted += completedhandler;
                    _filedownload.DownloadProgressChanged += progresshandler;
                }
            }
        }
    }
}
