/*
 * Runs as a helper process that downloads updated files for another program, backs up the files it
 * replaces, and relaunches that program. Form1_Load reads the command line and either calls
 * restorefiles to roll back from the restore folder or calls Start to read the update list. Start
 * begins the first asynchronous download, and each DownloadFileCompleted event starts the next
 * one, so the downloads run one after another, driven by events. The shared fields fileslist,
 * downloadindex, total, currentfile and outputdir carry that state between calls. finished always
 * ends the run: it reports the result, writes restore.log, restarts the program and closes the
 * form.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace NORSARA {
    public partial class Form1 : Form {
        /// <summary>
        /// Load is subscribed before InitializeComponent runs, so Form1_Load fires only once the
        /// form is shown. Assigning filedownload goes through the designer property setter, which
        /// hooks the progress and completed handlers onto the new WebClient.
        /// </summary>
        public Form1() {
            Load += Form1_Load;
            filedownload = new WebClient();
            history = "";
            version = 0M;
            oldversion = 0M;
            urlpath = "";
            fileslist = new ArrayList();
            anyerrors = 0.0;
            InitializeComponent();
        }
        public string exepath;
        public string filepath;
        public string history;
        public decimal version;
        public decimal oldversion;
        public string urlpath;
        public double total;
        public double downloadindex;
        public ArrayList fileslist;
        public string outputpath;
        public string currentfile;
        /// <summary>
        /// Outcome code read by finished: 0 means all files updated, 1 means some downloads failed,
        /// and 2 means nothing was updated.
        /// </summary>
        public double anyerrors;
        public string outputdir;

        private void Form1_Load(object sender, EventArgs e) {
            // The arguments are: [0] old version, [1] the update list file or the literal "RESTORE
            // LAST", [2] the program to relaunch, and optionally [3] a history log path and [4] a
            // base URL. With no arguments the form closes at once.
            int numberkeys = NORSARA.My.MyProject.Application.CommandLineArgs.Count;
            if (numberkeys == 0) {
                Close();
                return;
            }

            try {
                oldversion = Conversions.ToDecimal(NORSARA.My.MyProject.Application.CommandLineArgs[0]);
                // If fewer than three arguments are given, indexing here throws and the catch
                // below reports a communication error.
                filepath = NORSARA.My.MyProject.Application.CommandLineArgs[1];
                exepath = NORSARA.My.MyProject.Application.CommandLineArgs[2];
                if (numberkeys > 3) {
                    history = NORSARA.My.MyProject.Application.CommandLineArgs[3];
                    if (!File.Exists(history)) {
                        File.Create(history).Close();
                    }
                }

                // Rollback mode returns before the base URL is read and before the restore folder
                // is prepared, because restorefiles handles both cases itself.
                if (Operators.CompareString(filepath, "RESTORE LAST", false) == 0) {
                    restorefiles(Path.GetDirectoryName(exepath) + "\\");
                    return;
                }

                if (numberkeys > 4) {
                    urlpath = NORSARA.My.MyProject.Application.CommandLineArgs[4];
                }
            } catch (Exception ex) {
                ProjectData.SetProjectError(ex);
                Interaction.MsgBox("Unexpected Error - (Communication Error)\r\n" + ex.Message, Microsoft.VisualBasic.MsgBoxStyle.Critical, null);
                anyerrors = 2.0;
                finished();
                ProjectData.ClearProjectError();
                return;
            }

            // Every output path is built from the folder of the relaunched program, with a
            // trailing backslash, so downloads land beside that program.
            outputpath = Path.GetDirectoryName(exepath) + "\\";
            if (!Directory.Exists(outputpath + "restore\\")) {
                Directory.CreateDirectory(outputpath + "restore\\");
            }

            Start();
        }

        /// <summary>
        /// Does nothing when no history path was passed. Otherwise it appends one timestamped line
        /// per call and reopens the file each time.
        /// </summary>
        public void log(string data) {
            if (Operators.CompareString(history, "", false) == 0) {
                return;
            }

            StreamWriter sw = new StreamWriter(history, true);
            sw.WriteLine(data + "  (" + DateAndTime.Now.ToString() + ")");
            sw.Close();
        }

        public void restorefiles(string path) {
            // A local flag that hides the numeric anyerrors field. It becomes true if the restore
            // folder is missing or empty, or if restore.log is missing.
            var anyerrors = false;
            if (!Directory.Exists(path + "restore\\")) {
                Directory.CreateDirectory(path + "restore\\");
                anyerrors = true;
            }

            if (Directory.EnumerateFiles(path + "restore\\").Count() == 0) {
                anyerrors = true;
            }

            if (!File.Exists(path + "restore\\restore.log")) {
                anyerrors = true;
            }

            if (!anyerrors) {
                try {
                    StreamReader sr = new StreamReader(path + "restore\\restore.log");
                    // The first line of restore.log holds the version that finished saved from the
                    // oldversion argument, so this is the version being restored.
                    version = Conversions.ToDecimal(sr.ReadLine());
                    sr.Close();
                    log("********** Attempted to restore to version " + version + " **********");

                    var dir = new DirectoryInfo(path + "restore\\");
                    FileInfo[] myfiles = dir.GetFiles("*", SearchOption.AllDirectories);
                    foreach (var filez in myfiles) {
                        // Gives the path relative to the restore folder. For example,
                        // "C:\App\restore\plugins\x.dll" becomes "plugins\x.dll", which is then
                        // put back at "C:\App\plugins\x.dll".
                        string filename = filez.FullName.Substring(dir.FullName.Length);
                        if (File.Exists(path + filename)) {
                            File.Delete(path + filename);
                        }

                        // restore.log is bookkeeping only, so it is never copied back.
                        if (Operators.CompareString(filename, "restore.log", false) != 0) {
                            File.Copy(path + "restore\\" + filename, path + filename);
                            log("File " + filename + " was restored");
                        }
                    }
                } catch (Exception ex) {
                    ProjectData.SetProjectError(ex);
                    anyerrors = true;
                    ProjectData.ClearProjectError();
                }
            }

            if (anyerrors) {
                Interaction.MsgBox("Error restoring files!", Microsoft.VisualBasic.MsgBoxStyle.Critical, "Update Rollback Failed");
                // A zero version makes the relaunch below start the program without arguments.
                version = 0M;
            } else {
                Interaction.MsgBox("All files were restored to version " + version, Microsoft.VisualBasic.MsgBoxStyle.Information, "Update Rollback");
            }

            if (File.Exists(exepath)) {
                if (decimal.Compare(version, 0M) == 0) {
                    Process.Start(exepath);
                } else {
                    // The version is passed to the program as a single quoted argument.
                    Process.Start(exepath, " \"" + version + "\" ");
                }
            }

            Close();
        }

        public void Start() {
            if (!File.Exists(filepath)) {
                Interaction.MsgBox("Unexpected Error - (Communication Error)", Microsoft.VisualBasic.MsgBoxStyle.Critical, null);
                anyerrors = 2.0;
                finished();
                return;
            }

            string data;

            StreamReader sr = new StreamReader(filepath);
            try {
                // The first line of the update list is read and ignored. The second line must be a
                // decimal version, and every later line is a file entry.
                data = sr.ReadLine();
                version = Conversions.ToDecimal(sr.ReadLine());
                while (!sr.EndOfStream) {
                    data = sr.ReadLine();
                    if (!data.Contains("http://") && !data.Contains("https://") && Operators.CompareString(urlpath, "", false) != 0) {
                        data = urlpath + data;
                    }

                    if (data.Contains("http://") | data.Contains("https://")) {
                        fileslist.Add(data);
                    }
                }
            } catch (Exception ex) {
                ProjectData.SetProjectError(ex);
                Interaction.MsgBox("Unexpected Error - (Unable to read from update file!)\r\n" + ex.Message, Microsoft.VisualBasic.MsgBoxStyle.Critical, null);
                sr.Close();
                anyerrors = 2.0;
                finished();
                ProjectData.ClearProjectError();
                return;
            }

            sr.Close();
            // total is the number of downloads to run. When it is zero, no download is started and
            // the run ends with error code 2.
            total = fileslist.Count;
            if (total == 0.0) {
                Interaction.MsgBox("Unexpected Error - (No valid files to download!)", Microsoft.VisualBasic.MsgBoxStyle.Critical, null);
                anyerrors = 2.0;
                finished();
                return;
            }

            downloadindex = 0.0;
            log("********** Attempted update to version " + version + " **********");

            try {
                // downloadindex is a double, so it is rounded to an int before it is used as an
                // index.
                currentfile = getfilename(Conversions.ToString(fileslist[(int)Math.Round(downloadindex)]));
                string output = makeoutput(Conversions.ToString(fileslist[(int)Math.Round(downloadindex)]));
                // If a file would be overwritten, it is first copied into the same subfolder under
                // restore\ so that restorefiles can put it back later.
                if (File.Exists(outputpath + outputdir + currentfile)) {
                    Directory.CreateDirectory(outputpath + "restore\\" + outputdir);
                    File.Copy(outputpath + outputdir + currentfile, outputpath + "restore\\" + outputdir + currentfile, true);
                }

                downloadProgressLabel.Text = "Downloading File:  " + currentfile + " (" + (downloadindex + 1.0).ToString() + " of " + total + ")";
                // Only the first download starts here. filedownload_DownloadFileCompleted starts
                // each of the others.
                filedownload.DownloadFileAsync(geturl(Conversions.ToString(fileslist[(int)Math.Round(downloadindex)])), output);
            } catch (Exception ex) {
                ProjectData.SetProjectError(ex);
                Interaction.MsgBox("Unexpected Error - (Unable to download file!) - " + ex.Message, Microsoft.VisualBasic.MsgBoxStyle.Critical, null);
                anyerrors = 2.0;
                finished();
                ProjectData.ClearProjectError();
            }
        }

        private void finished() {
            filedownload.Dispose();
            var updated = "";
            // Code 2 skips writing restore.log, so the backups made by an earlier completed run
            // stay tied to that run's recorded version.
            if (anyerrors == 2.0) {
                Interaction.MsgBox("Updater did not update any files!  Please try again later or contact support@updater.example", Microsoft.VisualBasic.MsgBoxStyle.Critical, "Updater Completed...");
                version = 0M;
            } else {
                var icon = Microsoft.VisualBasic.MsgBoxStyle.Information;
                string message;
                if (anyerrors == 1.0) {
                    message = "Update was completed however some files may not have been updated sucessfully!\r\n";
                    icon = Microsoft.VisualBasic.MsgBoxStyle.Exclamation;
                } else {
                    message = "Updater successfully updated all files and program to version " + version + "\r\n";
                    icon = Microsoft.VisualBasic.MsgBoxStyle.Information;
                }

                // restore.log is overwritten with the version that was running before this update,
                // and restorefiles reads it later during a rollback.
                StreamWriter sw = new StreamWriter(outputpath + "restore\\restore.log", false);
                sw.WriteLine(oldversion.ToString());
                sw.Close();

                // The list shows every entry, including files whose download failed.
                for (int i = 0; i <= fileslist.Count - 1; i++) {
                    updated = updated + getfilename(Conversions.ToString(fileslist[i])) + "\r\n";
                }

                Interaction.MsgBox(message + "The following files were updated:\r\n\r\n" + updated + "\r\n\r\n", icon, "Updater Completed...");
            }

            if (File.Exists(exepath)) {
                if (decimal.Compare(version, 0M) == 0) {
                    Process.Start(exepath);
                } else {
                    Process.Start(exepath, " \"" + version + "\" ");
                }
            }

            Close();
        }

        /// <summary>
        /// Anything from "||" onward is a target subfolder, not part of the URL, so it is cut off
        /// before the Uri is built.
        /// </summary>
        public Uri geturl(string url) {
            if (url.Contains("||")) {
                url = url.Substring(0, url.IndexOf("||"));
            }

            return new Uri(url);
        }

        private string makeoutput(string path) {
            if (path.Contains("||")) {
                // Removes everything up to and including the "||" marker, which leaves only the
                // subfolder name.
                outputdir = path.Replace(path.Substring(0, path.IndexOf("||") + 2), "") + "\\";
                path = path.Substring(0, path.IndexOf("||"));
            } else {
                outputdir = "";
            }

            path = outputpath + outputdir + Path.GetFileName(path);

            string basedir = Path.GetFullPath(outputpath);
            if (!basedir.EndsWith(Path.DirectorySeparatorChar.ToString())) {
                basedir += Path.DirectorySeparatorChar;
            }

            string fullpath = Path.GetFullPath(path);
            // The resolved path must stay under the application folder, so a subfolder such as
            // "..\x" makes this throw. The caller's catch then ends the run.
            if (!fullpath.StartsWith(basedir, StringComparison.OrdinalIgnoreCase)) {
                throw new IOException("Output path is outside the application folder: " + outputdir);
            }

            return path;
        }

        public string getfilename(string path) {
            if (path.Contains("||")) {
                path = path.Substring(0, path.IndexOf("||"));
            }

            string result;
            // URL entries are reduced to their last path segment, and any other text is returned
            // unchanged.
            if (path.Contains("http://") | path.Contains("https://") | path.Contains("www.")) {
                result = Path.GetFileName(path);
            } else {
                result = path;
            }

            return result;
        }

        private void filedownload_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e) {
            // Progress events that arrive while the label has been reset to "Ready..." are
            // ignored.
            if (downloadProgressLabel.Text.Contains("Ready")) {
                return;
            }

            downloadProgressLabel.Text = "Downloading File (" + (downloadindex + 1.0).ToString() + " of " + total + ").\r\nFilename: " + currentfile + " (" + e.ProgressPercentage.ToString() + "%)\r\nFile Size: " + (e.TotalBytesToReceive / 1000.0).ToString() + "KB";
            // This scales the percentage to the bar's range. For example, 45% with a Maximum of
            // 100 gives 45.
            downloadProgressBar.Value = (int)Math.Round(downloadProgressBar.Maximum * e.ProgressPercentage / 100.0);
            this.Refresh();
        }

        private void filedownload_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e) {
            downloadProgressLabel.Text = "Download successful.";
            downloadProgressBar.Value = downloadProgressBar.Maximum;
            this.Refresh();

            filedownload.Dispose();

            Thread.Sleep(1000);
            downloadProgressLabel.Text = "Ready...";
            downloadProgressBar.Value = 0;

            // A failed or cancelled download only sets code 1, and the loop moves on to the next
            // file.
            if (e.Error != null | e.Cancelled) {
                anyerrors = 1.0;
                log("File " + currentfile + " could not be updated");
            } else {
                log("File " + currentfile + " was updated successfully");
            }
            downloadindex++;

            // When the counter reaches the number of entries, every file has been attempted and
            // the run ends.
            if (downloadindex == total) {
                finished();
                return;
            }

            string output;
            try {
                // makeoutput must run before the backup check, because that check uses the
                // outputdir value it sets for this entry.
                output = makeoutput(Conversions.ToString(fileslist[(int)Math.Round(downloadindex)]));

                currentfile = getfilename(Conversions.ToString(fileslist[(int)Math.Round(downloadindex)]));
                if (File.Exists(outputpath + outputdir + currentfile)) {
                    Directory.CreateDirectory(outputpath + "restore\\" + outputdir);
                    File.Copy(outputpath + outputdir + currentfile, outputpath + "restore\\" + outputdir + currentfile, true);
                }

                downloadProgressLabel.Text = "Downloading File:  " + currentfile + " (" + (downloadindex + 1.0).ToString() + " of " + total + ")";
                filedownload.DownloadFileAsync(geturl(Conversions.ToString(fileslist[(int)Math.Round(downloadindex)])), output);
            } catch (Exception ex) {
                ProjectData.SetProjectError(ex);
                Interaction.MsgBox("Unexpected Error - (Unable to download file!)", Microsoft.VisualBasic.MsgBoxStyle.Critical, null);
                // A failure partway through still counts as a partial update (code 1), so finished
                // writes restore.log for the files already replaced.
                anyerrors = 1.0;
                finished();
                ProjectData.ClearProjectError();
            }
        }
    }
}
