/*
 * Runs Uninstall.exe end to end through ProgramRun and checks what it shows and changes. Each test
 * makes a unique product name and sets up what Main should find: running processes, shortcut
 * files, registry keys, the settings file or a listener on the proxy port. It then calls Start,
 * which runs Main in a fresh application domain. Window checks and actions go through OnWindow,
 * which runs them on the window's own thread. All tests share one temporary home folder, so unique
 * names keep their files and keys apart.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Uninstall.Languages;
using Uninstall.Utilities;
using Xunit;

namespace Uninstall.Tests
{
    /// <summary>
    /// One test a job of the program, each through Uninstall.exe's own Main.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Relative path under LocalMachine of the per-product uninstall entries. The trailing
        /// backslash lets a product name be appended directly.
        /// </summary>
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts here.
        /// </summary>
        public JobTests()
        {
            // Removes the settings file so that each test starts without one unless it writes its
            // own.
            ProgramRun.Settings(null);
        }

        [Fact]
        public void StartsForANamedProduct()
        {
            string Product = ProgramRun.NewProduct();
            // A sleeping process named like the product's executable. It must have exited by the
            // time the title can be read, which shows Main closed it before opening the window.
            Process Copy = ProgramRun.Running(Product + ".exe", false);
            ProgramRun Run = ProgramRun.Start(Product);

            Assert.Equal(Product + " Uninstaller", Run.Title());
            Assert.True(Copy.HasExited);
            // Runs inside the program's domain and expects exactly these two loaded languages, in
            // this order.
            Assert.Equal("USEnglish French", Run.OnWindow((F, A) => string.Join(" ", Lang.GetLoaded()), null));
            Assert.Equal("Uninstall", Run.Button());
            // Closing the window lets Main return. Exit then waits up to 30 seconds for its thread
            // and gives the exit code.
            Run.Close();
            Assert.Equal(0, Run.Exit());
        }

        [Fact]
        public void StartsWithoutArgumentForTheFolderItSitsIn()
        {
            string Company = ProgramRun.NewProduct();
            // The dot makes the folder's whole name differ from its first part. The first part is
            // also the start of the other process's name.
            string Product = Company + ".Suite";
            string Folder = Path.Combine(ProgramRun.Home, Product);
            Directory.CreateDirectory(Folder);
            // A copy of the exe sits in a folder named after the product. Started without
            // arguments, it has only that folder name to go on.
            File.Copy(Path.Combine(ProgramRun.Bin, "Uninstall.exe"), Path.Combine(Folder, "Uninstall.exe"));
            Process Other = ProgramRun.Running(Company + " Server.exe", false);
            Process Copy = ProgramRun.Running(Product + ".exe", false);
            // Main gives the folder's whole name, dot and all, to CloseApp, which closes the
            // product's running copy and leaves the program that only shares its first part.
            Process Started = Process.Start("mono", "\"" + Path.Combine(Folder, "Uninstall.exe") + "\"");
            try
            {
                // Allows up to 30 seconds for the product's own copy to be closed.
                Assert.True(Copy.WaitForExit(30000));
                // The process that shares only the part before the dot must still be running two
                // seconds later.
                Assert.False(Other.WaitForExit(2000));
            }
            finally
            {
                // This program runs in its own mono process rather than through ProgramRun, so it
                // is killed here. Other is killed because the test expects it to stay alive.
                Started.Kill();
                Started.WaitForExit();
                Other.Kill();
            }
        }

        [Fact]
        public void ClosesRunningCopiesAndAsksBeforeKillingOne()
        {
            string Product = ProgramRun.NewProduct();
            Process Quiet = ProgramRun.Running(Product + ".exe", false);
            // Ignores SIGTERM, so closing it does not end it and the program must ask before
            // killing it.
            Process Stubborn = ProgramRun.Running(Product + " Server.exe", true);
            ProgramRun Run = ProgramRun.Start(Product);

            // Answering No must leave the process running. The Waiting box is then expected again,
            // and Yes ends it.
            Run.Answer("Waiting", "No");
            Assert.False(Stubborn.HasExited);
            Run.Answer("Waiting", "Yes");

            // Title waits for the uninstall window, which opens only after the prompts, and by
            // then both copies must be gone.
            Assert.Equal(Product + " Uninstaller", Run.Title());
            Assert.True(Quiet.HasExited);
            Assert.True(Stubborn.HasExited);
            Run.Close();
        }

        [Fact]
        public void WarningScreenShowsProductVersionInstructionsAndSite()
        {
            string Product = ProgramRun.NewProduct();
            ProgramRun Run = ProgramRun.Start(Product);

            // The window's own painting must match the same words drawn where the screen puts them.
            Assert.Equal("same", Run.OnWindow((F, A) =>
            {
                // The form paints into a bitmap of its client size through the protected OnPaint,
                // called by reflection. The result is compared pixel by pixel with the expected
                // text drawn by the same Art helpers.
                Size Client = F.ClientSize;
                Bitmap Shown = new Bitmap(Client.Width, Client.Height);
                using (Graphics G = Graphics.FromImage(Shown))
                {
                    typeof(Control).GetMethod("OnPaint", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                        .Invoke(F, new object[] { new PaintEventArgs(G, new Rectangle(Point.Empty, Client)) });
                }
                Bitmap Expected = new Bitmap(Client.Width, Client.Height);
                using (Graphics G = Graphics.FromImage(Expected))
                {
                    // Smoothing must match the form's, or anti-aliased edges would differ.
                    Art.Smooth(G);
                    // These rectangles and sizes copy the screen's layout: the bottom line starts
                    // 30 pixels above the bottom edge, the title box is 33 high with a font of 33
                    // × 0.95 = 31.35, the version sits at y 45 and the instructions at y 75. For a
                    // 400-wide client each box is 380 wide.
                    Art.DrawTextInCenterLeft(G, "www.SyvoVan.co", 13.5f, Brushes.Black, new Rectangle(40, Client.Height - 30, 150, 20));
                    Art.DrawTextInCenterLeft(G, A + " Uninstall", 33 * 0.95f, Brushes.Black, new Rectangle(10, 10, Client.Width - 20, 33));
                    Art.DrawTextInCenterLeft(G, "1.0.0", 13.5f, Brushes.Black, new Rectangle(10, 45, Client.Width - 20, 15));
                    Art.DrawTextLeft(G, A + " will be removed from this computer. Press 'Uninstall' to continue.", 16, Brushes.Black, new Rectangle(10, 75, Client.Width - 20, 265));
                }
                // Returns the first differing pixel's coordinates, so a failure shows where the
                // layout diverged.
                for (int X = 0; X < Client.Width; X++)
                    for (int Y = 0; Y < Client.Height; Y++)
                        if (Shown.GetPixel(X, Y) != Expected.GetPixel(X, Y)) return "differs at " + X + "," + Y;
                return "same";
            }, Product));
            Assert.Equal("Uninstall", Run.Button());
            Run.Close();
        }

        [Fact]
        public void UninstallRemovesShortcutsAndRegistryEntries()
        {
            // The appended " 1" lets Base be the same name without it. For example, "Tab12cd34 1"
            // gives "Tab12cd34". The test expects that entry removed too, while "Base 2" stays.
            string Product = ProgramRun.NewProduct() + " 1";
            string Base = Product.Substring(0, Product.Length - 2);
            string Common = Path.Combine(ProgramRun.Home, "Common");
            // Points the common desktop and programs folders at the sandbox's Common folder, in
            // Windows separators.
            RegistryKey Shell = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders");
            Shell.SetValue("Common Desktop", Common.Replace('/', '\\') + @"\Public Desktop");
            Shell.SetValue("Common Programs", Common.Replace('/', '\\') + @"\Programs");
            Shell.Close();
            Directory.CreateDirectory(Path.Combine(Common, "Desktop"));
            Directory.CreateDirectory(Path.Combine(Common, "Programs"));
            string[] Links = {
                Path.Combine(ProgramRun.Home, "Desktop", Product + ".lnk"),
                Path.Combine(Common, "Desktop", Product + ".lnk"),
                Path.Combine(Common, "Programs", Product + ".lnk") };
            // Empty files are enough, since only their removal is checked.
            foreach (string Link in Links) File.WriteAllText(Link, "");
            // Three uninstall entries, each with its name as DisplayName.
            foreach (string Name in new[] { Product, Base, Base + " 2" })
            {
                using (RegistryKey Key = Registry.LocalMachine.CreateSubKey(UninstallKey + Name)) Key.SetValue("DisplayName", Name);
            }
            ProgramRun Run = ProgramRun.Start(Product);

            // The window stays open when it is closed while the uninstall runs.
            Assert.Equal("Installing", Run.OnWindow((F, A) => { ProgramRun.Press(ProgramRun.Button(F)); F.Close(); return ProgramRun.Field(F, "State"); }, null));
            Assert.Equal("Uninstalling", Run.Button());
            // WaitForButton polls up to 300 times every 100 ms, so the uninstall has 30 seconds to
            // finish.
            Assert.Equal("Close", Run.WaitForButton("Close"));

            // The progress bar is the form's first control. Its value must reach its maximum of 3
            // with State Finished.
            Assert.Equal("Finished 3/3", Run.OnWindow((F, A) =>
            {
                Uninstall.Controls.Progress Bar = (Uninstall.Controls.Progress)F.Controls[0];
                return ProgramRun.Field(F, "State") + " " + Bar.Value + "/" + Bar.Max;
            }, null));
            foreach (string Link in Links) Assert.False(File.Exists(Link), Link);
            // The registry folder stores keys as lowercase folders with forward slashes, so the
            // key path is converted the same way.
            string Keys = Path.Combine(ProgramRun.Home, "Registry", "LocalMachine", UninstallKey.ToLowerInvariant().Replace('\\', '/'));
            Assert.False(Directory.Exists(Keys + Product.ToLowerInvariant()));
            Assert.False(Directory.Exists(Keys + Base.ToLowerInvariant()));
            Assert.True(Directory.Exists(Keys + Base.ToLowerInvariant() + " 2"));
            // Pressing Close ends the program. Its exit code must be 0.
            Run.Press();
            Assert.Equal(0, Run.Exit());
        }

        [Fact]
        public void UninstallOfAnInstalledFolderWritesTheScriptThenFailsAndIsTracked()
        {
            string Product = ProgramRun.NewProduct();
            // A company folder at the filesystem root. Whether it existed before decides the
            // expected last script line and whether cleanup removes it.
            string Company = "/SyvoVan";
            bool CompanyWasThere = Directory.Exists(Company);
            string Folder = Path.Combine(Company, Product);
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, "App.exe"), "");
            File.WriteAllText(Path.Combine(Folder, "Notes.txt"), "");
            // Deleted first, so a script left by an earlier run cannot satisfy the checks.
            string Script = Path.GetTempPath() + "uninws.bat";
            File.Delete(Script);
            // Listens before Start so that the tracking request sent on failure is caught.
            System.Net.Sockets.TcpListener Proxy = ProgramRun.Proxy();
            try
            {
                ProgramRun Run = ProgramRun.Start(Product);
                Run.Press();
                Assert.Equal("Close", Run.WaitForButton("Close"));
                // Blocks until a request containing the text arrives, skipping others. Each wait
                // allows 20 seconds.
                string Tracked = ProgramRun.Request(Proxy, "UninstallException");
                // The page query is percent-encoded and carries the exception count and type.
                Assert.Contains("Task=Track&Page=%3FS%3DUninstaller%26T%3DUninstallException%20(0)%20System.", Tracked);
                Assert.Contains("...&Software=", Tracked);

                Assert.Equal("Failed", Run.OnWindow((F, A) => ProgramRun.Field(F, "State"), null));
                Assert.StartsWith("Error\r\n", Run.OnWindow((F, A) => ProgramRun.Field(F, "MyError"), null));
                // Each file gets a label, a del and a jump back while it still exists, then the
                // folder is removed. Two files give 3 + 3 + 1 = 7 lines, in GetFiles order.
                string[] Lines = File.ReadAllLines(Script);
                string Dir = @"\SyvoVan\";
                string[] Files = Directory.GetFiles(Dir + Product);
                Assert.Equal(new[] {
                    ":Repeat0", "del \"" + Files[0] + "\"", "if exist \"" + Files[0] + "\" goto Repeat0",
                    ":Repeat1", "del \"" + Files[1] + "\"", "if exist \"" + Files[1] + "\" goto Repeat1",
                    "rmdir \"" + Dir + Product + "\"" },
                    new ArraySegment<string>(Lines, 0, 7));
                // A folder created by this test is removed next. A pre-existing one is kept, and
                // the script deletes itself instead.
                Assert.Equal(CompanyWasThere ? "del \"" + Script + "\"" : "rmdir \"" + Dir + "\"", Lines[7]);
                Run.Press();
                Assert.Equal(0, Run.Exit());
            }
            finally
            {
                // Cleanup restores the root folder and removes the script even if an assertion
                // failed.
                Proxy.Stop();
                Directory.Delete(Folder, true);
                if (!CompanyWasThere) Directory.Delete(Company);
                File.Delete(Script);
            }
        }

        [Fact]
        public void SavedLanguagePicksTheWordsAndSettingItSwitchesThem()
        {
            string Product = ProgramRun.NewProduct();
            // French is saved before start, so the first window must already use French words.
            ProgramRun.Settings("<Language>French</Language>");
            ProgramRun Run = ProgramRun.Start(Product);

            Assert.Equal(Product + " Désinstallateur", Run.Title());
            Assert.Equal("Désinstaller", Run.Button());
            // Changing the language on the window thread must retitle the window and button at
            // once and write the new value to the settings file.
            Run.OnWindow((F, A) => { DrarevexSettings.Language = LanguageNames.USEnglish; return null; }, null);
            Assert.Equal(Product + " Uninstaller", Run.Title());
            Assert.Equal("Uninstall", Run.Button());
            Assert.Contains("<Language>USEnglish</Language>", File.ReadAllText(ProgramRun.SettingsFile));
            Run.Close();
        }

        [Fact]
        public void SettingsAreSavedAndLoadedBack()
        {
            // An unrelated element already in the file must still be readable after Save.
            ProgramRun.Settings("<Kept>1</Kept>");
            // Runs in a fresh domain with no program started. The argument holds XML special
            // characters, to check that saving escapes them and loading restores them.
            string Read = ProgramRun.Isolated().Call(A =>
            {
                DrarevexSettings.Load();
                DrarevexSettings.SetString("Name", A);
                DrarevexSettings.SetInteger("Count", 42);
                DrarevexSettings.SetDouble("Ratio", -2.5);
                DrarevexSettings.SetBoolean("Flag", true);
                DrarevexSettings.Save();
                // Changed after Save and then reloaded, so the saved value must replace it.
                DrarevexSettings.SetString("Name", "unsaved");
                DrarevexSettings.Load();
                return DrarevexSettings.GetString("Name") + "|" + DrarevexSettings.GetInteger("Count") + "|" +
                    DrarevexSettings.GetDouble("Ratio") + "|" + DrarevexSettings.GetBoolean("Flag") + "|" +
                    DrarevexSettings.GetString("Kept") + "|" + DrarevexSettings.GetInteger("Missing", 7) + "|" +
                    DrarevexSettings.GetBoolean("Missing", true) + "|" + DrarevexSettings.GetString("Missing", "none");
            }, "a<b & \"c\"");

            // Keys that are not in the file give the defaults passed in: 7, True and "none".
            Assert.Equal("a<b & \"c\"|42|-2.5|True|1|7|True|none", Read);
        }

        [Fact]
        public void OpeningTheWindowIsTracked()
        {
            System.Net.Sockets.TcpListener Proxy = ProgramRun.Proxy();
            try
            {
                // Opening the window sends a GET through the proxy, so the request line carries
                // the absolute address.
                ProgramRun Run = ProgramRun.Start(ProgramRun.NewProduct());

                Assert.Equal("GET http://www.syvovan.co/XML.aspx?Task=Track&Page=%3FS%3DUninstaller%26T%3DUninstaller" +
                    "&Software=Drarevex%20Uninstaller%201.0.0.0 HTTP/1.1", ProgramRun.Request(Proxy, "Track"));

                // The reply is read in 128-byte blocks; its two-byte characters cross their edges.
                string Reply = "a" + new string('\u00e9', 200), Read = null;
                // DownloadText runs in the program's domain on another thread, because Request
                // must accept and answer the connection meanwhile.
                Thread Download = new Thread(() => Read = Run.Call(A => Tools.DownloadText(A), "http://www.syvovan.co/Text"));
                Download.Start();
                // The UTF-8 reply is 1 + 200 × 2 = 401 bytes. The 64th é fills bytes 127 and 128,
                // so the first 128-byte block ends inside it.
                ProgramRun.Request(Proxy, "/Text", Reply);
                // Waits up to 30 seconds for the download to return the decoded text.
                Assert.True(Download.Join(30000));
                Assert.Equal(Reply, Read);
                Run.Close();
            }
            finally
            {
                Proxy.Stop();
            }
        }
    }
}
