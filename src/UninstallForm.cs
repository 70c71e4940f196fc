/*
 * Shows one uninstall window whose button drives a small state machine. Warning shows
 * instructions, a click moves to Installing, and the run ends in Finished or Failed, after which
 * the button closes the form. Install runs on the UI thread, reached from a short worker thread.
 * It deletes the shortcuts, removes the uninstall registry keys and starts a hidden batch file
 * that keeps retrying each file delete in the product folder. OnPaint draws the text for the
 * current State, so every state change is followed by Invalidate, and load or removal errors reach
 * the screen through MyError.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Uninstall.Languages;
using Uninstall.Utilities;
using System.Threading;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using Uninstall.Controls;

namespace Uninstall
{
    /// <summary>
    /// Warning is the first member, so a new form's State starts there without being set.
    /// </summary>
    enum InstallStates { Warning, Installing, Finished, Failed };

    public class UninstallForm : Form
    {
        /// <summary>
        /// Counts the progress steps; the constructor raises it to 3, matching the three increments
        /// of MyProgress.Value in Install.
        /// </summary>
        private int TotalSteps = 0;
        private InstallStates State;
        /// <summary>
        /// Text shown in the Failed state; it is set by the constructor or by Install just before
        /// Fail is called.
        /// </summary>
        private string MyError;
        private string MyProductName = "Untitled";
        private PushButton MyNext = new PushButton();
        private Progress MyProgress = new Progress();
        private Color LightColor = Color.FromArgb(216, 244, 251);
		/// <summary>
		/// Loaded from an embedded resource located through this type's namespace. Field
		/// initializers run before the constructor's try, so a missing resource throws before that
		/// try can catch it.
		/// </summary>
		private Bitmap Logo = new Bitmap(typeof(UninstallForm), "Images.Drarevex.png");
		
        public UninstallForm(string NewName)
        {
            try
            {
                BackColor = Color.White;
                Icon = new Icon(typeof(UninstallForm), "Installer.ico");

                this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
                this.SetStyle(ControlStyles.UserPaint, true);
                this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
                
                MyProductName = NewName;

                Text = MyProductName + " " + Lang.Get("Uninstaller");

                TotalSteps++;
                TotalSteps++;
                TotalSteps++;

                // Status
                MyProgress.Max = TotalSteps;
                MyProgress.IsPercent = false;



                FormBorderStyle = FormBorderStyle.Fixed3D;
                StartPosition = FormStartPosition.CenterScreen;
                MinimizeBox = false;
                MaximizeBox = false;

                this.Controls.Add(MyProgress);
                MyProgress.Value = 0;
                MyProgress.Visible = false;

                // Command
                this.Controls.Add(MyNext);
                MyNext.Text = new LangText("~Uninstall");

                // PushButton raises Click through the VObject delegate, so the handler takes a
                // single object argument.
                MyNext.Click += new VObject(MyNext_Click);
                ClientSize = SoftwareSettings.DialogSize;
                
                BringToFront();

                // The static event keeps a reference to this form, which is why Dispose removes
                // the handler.
                DrarevexSettings.OnLanguageChanged += new VEmpty(DrarevexSettings_OnLanguageChanged);

                Tools.Track("Uninstaller");
            }
            catch (Exception E)
            {
                // Any setup failure sends the form straight to the Failed state, where the button
                // only closes it.
                MyError = Lang.Get("ErrorLoad") + "\r\n" + E.Message;
                Tools.TrackError(E.ToString());
                Fail();
            }
        }

        private void DrarevexSettings_OnLanguageChanged()
        {
            Text = MyProductName + " " + Lang.Get("Uninstaller");
            this.Invalidate();
        }

        /// <summary>
        /// Only the Warning state starts work. The button is disabled while Installing, and in
        /// Failed or Finished it closes the form.
        /// </summary>
        private void MyNext_Click(object sender)
        {
            switch (State)
            {
                case InstallStates.Warning:
                    MyNext.Enabled = false;
                    MyNext.Text = new LangText("~Uninstalling");
                    State = InstallStates.Installing;
                    MyProgress.Visible = true;
                    Invalidate();
                    // The worker only calls OnTick, which hands Install back to the UI thread, so
                    // the controls are changed only from that thread.
                    Thread T = new Thread(new ThreadStart(OnTick));
                    T.Start();
                    break;
                case InstallStates.Failed:
                    Close();
                    break;
                case InstallStates.Finished:
                    Close();
                    break;
            }
        }

        private void OnTick()
        {
            // On the worker thread InvokeRequired is true, so Install runs on the UI thread while
            // the worker waits for it to return.
            if (InvokeRequired)
            {
                Invoke(new VEmpty(this.Install));
            }
            else
            {
                Install();
            }
        }

        /// <summary>
        /// Install runs on the UI thread, so DoEvents is needed to repaint the new progress value
        /// before the 250 ms pause.
        /// </summary>
        private void Pause()
        {
            Application.DoEvents();
            Thread.Sleep(250);
        }
       		
		/// <summary>
		/// Removing " (x86)" makes a 32-bit process on 64-bit Windows still target the main Program
		/// Files folder; C:\Program Files (x86) becomes C:\Program Files.
		/// </summary>
		private string GetProgramFiles()
		{
			return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles).Replace(" (x86)","");
		}

        private void Install()
        {
            Application.DoEvents();
            try
            {
				// The product is looked for in a fixed vendor folder under Program Files, in a
				// subfolder named after the product.
				string Dir = GetProgramFiles() + "\\SyvoVan\\";
				string LinkMenu = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu) + "\\Programs\\" + MyProductName + ".lnk";
                string LinkDesktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\" + MyProductName + ".lnk";
                string ComLinkDesktop = Tools.CommonDesktop + "\\" + MyProductName + ".lnk";
                string ComLinkStart = Tools.CommonStartMenu + MyProductName + ".lnk";

                // A failure deleting the current user's shortcuts reaches the outer catch and
                // fails the run, while failures on the all-users shortcuts below are ignored.
                if (File.Exists(LinkMenu))
                {
                    File.Delete(LinkMenu);
                }
                if (File.Exists(LinkDesktop))
                {
                    File.Delete(LinkDesktop);
                }
                try
                {
                    if (File.Exists(ComLinkStart))
                    {
                        File.Delete(ComLinkStart);
                    }
                }
                catch
                {
                }
                try
                {
                    if (File.Exists(ComLinkDesktop))
                    {
                        File.Delete(ComLinkDesktop);
                    }
                }
                catch
                {
                }


                // Each of the three steps adds one, so Value reaches Max (3) at the end.
                MyProgress.Value += 1;
                Pause();

                RemoveRegistry();

                MyProgress.Value += 1;
                Pause();

                // The files are deleted later by a separate batch process, so Finished can be
                // shown before the folder is actually gone.
                BatchRemove(Dir);

                MyProgress.Value += 1;
                Pause();


                MyNext.Enabled = true;
                MyNext.Focus();
                MyNext.Text = new LangText("~Close");
                State = InstallStates.Finished;
                MyProgress.Visible = false;
                Invalidate();
            }
            catch (Exception Ex)
            {
                MyError = Lang.Get("Error") + "\r\n" + Ex.Message;
                Tools.TrackError(Ex.ToString());
                Fail();
            }
        }

        private void RemoveRegistry()
        {
            Tools.RemoveReg(MyProductName);
            // A name ending in " 1" also removes the key for the name without that suffix, so "Foo
            // 1" deletes the keys for "Foo 1" and "Foo".
            if (MyProductName.EndsWith(" 1"))
            {
                Tools.RemoveReg(MyProductName.Substring(0, MyProductName.Length - 2));
            }
        }

        /// <summary>
        /// Re-enables the button as Close so the user can leave; both the constructor and Install
        /// call it.
        /// </summary>
        private void Fail()
        {
            MyNext.Enabled = true;
            MyNext.Text = new LangText("~Close");
            State = InstallStates.Failed;
            MyProgress.Visible = false;
            Invalidate();
        }

        /// <summary>
        /// Doubles each % so cmd.exe does not treat it as a variable reference inside the batch
        /// file; 50% becomes 50%%.
        /// </summary>
        private static string BatchEscape(string Value)
        {
            return Value.Replace("%", "%%");
        }

        private void BatchRemove(string Dir)
        {
            // Does nothing when the product folder is missing.
            if (!Directory.Exists(Dir + MyProductName)) return;

            // The batch file has a fixed name in the temp folder, so each run overwrites any
            // earlier copy.
            string BatchPath = Path.GetTempPath() + "uninws.bat";
            string BatchCommands = "";


            string[] Files = Directory.GetFiles(Dir + MyProductName);
            for(int i = 0;i<Files.Length;i++ )
            {
                // Each file gets its own label and a loop that repeats del until the file is gone,
                // so a file still in use is deleted once it is released. For index 0 this writes
                // :Repeat0, a del line, and an if exist line that jumps back to Repeat0. Only
                // files directly inside the product folder get these lines.
                BatchCommands += @":Repeat" + i + @"
del """ + BatchEscape(Files[i]) + @"""
if exist """ + BatchEscape(Files[i]) + @""" goto Repeat" + i +@"
";
            }

            // When the product folder is the only subfolder of the vendor folder, the vendor
            // folder is removed as well. In both branches the batch file deletes itself last.
            if(Directory.GetDirectories(Dir).Length == 1)
            {
                BatchCommands += @"rmdir """ + BatchEscape(Dir + MyProductName) + 
@"""
rmdir """ + BatchEscape(Dir) + @"""
del """ + BatchEscape(BatchPath) + 
@"""
";
            }
            else
            {
                BatchCommands += @"rmdir """ + BatchEscape(Dir + MyProductName) + 
@"""
del """ + BatchEscape(BatchPath) + 
@"""
";
            }

            StreamWriter FileWriter = new StreamWriter(BatchPath);
            FileWriter.WriteLine(BatchCommands);
            FileWriter.Close();
            ProcessStartInfo startInfo = new ProcessStartInfo(BatchPath);
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            // The batch is started hidden and is not waited for, so it runs on after this process
            // exits.
            Process.Start(startInfo);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Closing is refused while Installing, so the window cannot be closed partway through
            // a run.
            if (State == InstallStates.Installing) e.Cancel = true;
            base.OnClosing(e);
        }

        protected override void Dispose(bool disposing)
        {
            // A new delegate for the same target and method removes the handler that the
            // constructor added.
            DrarevexSettings.OnLanguageChanged -= new VEmpty(DrarevexSettings_OnLanguageChanged);
            base.Dispose(disposing);
        }

        protected override void OnLoad(EventArgs e)
        {
            // Setting TopMost on and then off brings the window to the front once without keeping
            // it above other windows.
            TopMost = true;
            TopMost = false;
            base.OnLoad(e);
        }

        protected override void OnResize(EventArgs e)
        {
            // Layout follows ClientSize: the progress bar sits 100 pixels from the top, and the
            // 100 by 30 button sits in the bottom-right corner with a 10-pixel margin.
            MyProgress.Bounds = new Rectangle(10, 100, ClientSize.Width - 20, 30);
            MyNext.Bounds = new Rectangle(ClientSize.Width - 110, ClientSize.Height - 40, 100, 30);
            base.OnResize(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Art.Smooth(e.Graphics);

            int Buffer = 10;
            Rectangle Header = new Rectangle(Buffer, Buffer, ClientSize.Width - 20, 33);
            Rectangle Version = new Rectangle(Buffer, Buffer + Header.Height + 2, ClientSize.Width - 20, 15);
            System.Version V = Tools.Version;
            // Draws the logo in the bottom-left corner, Buffer pixels from both edges.
            e.Graphics.DrawImage(Logo, Buffer, ClientSize.Height - Buffer - Logo.Height, Logo.Width, Logo.Height);
            Art.DrawTextInCenterLeft(e.Graphics, "www.SyvoVan.co", Version.Height * 0.9f, Brushes.Black, 
				new Rectangle(40, ClientSize.Height - 30, 150,20));
            Art.DrawTextInCenterLeft(e.Graphics, MyProductName + " " + Lang.Get("Uninstall"), 
                Header.Height * 0.95f, Brushes.Black, Header);

            Art.DrawTextInCenterLeft(e.Graphics, V.Major + "."+ V.Minor +"."+ V.Build, 
                Version.Height * 0.9f, Brushes.Black, Version);

            Rectangle Viewer = new Rectangle(Buffer, 75, ClientSize.Width - 20, 265);
        
            // The body text depends only on State, which is why every state change calls
            // Invalidate.
            switch (State)
            {
				case InstallStates.Warning:
                    Art.DrawTextLeft(e.Graphics, Lang.Get("UninstallInstructions",MyProductName), 
                        16, Brushes.Black, Viewer);
                    break;
                case InstallStates.Failed:
                    Art.DrawTextLeft(e.Graphics, MyError, 12.5f, Brushes.Black, Viewer);
                    break;
                case InstallStates.Installing:
                    Art.DrawTextLeft(e.Graphics, Lang.Get("Uninstalling"), 16, Brushes.Black, Viewer);
                    break;
                case InstallStates.Finished:
                    Art.DrawTextLeft(e.Graphics, Lang.Get("Complete"), 16, Brushes.Black, Viewer);
                    break;
            }

            base.OnPaint(e);
        }
    }
}
