using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Uninstall.Tests
{
    /// <summary>
    /// Runs Uninstall.exe's Main in an application domain of its own, as Mono starts the program:
    /// each run has fresh statics and Uninstall as its entry assembly. Its methods run inside that
    /// domain. The process's desktop, settings, registry and proxy point into a temporary folder and
    /// at this machine.
    /// </summary>
    public class ProgramRun : MarshalByRefObject
    {
        public static readonly string Home = Sandbox();
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        private Thread MyThread;
        private int MyExitCode = -1;

        private static string Sandbox()
        {
            string Folder = Environment.GetEnvironmentVariable("UNINSTALL_TEST_HOME");
            if (Folder != null) return Folder;
            Folder = Path.Combine(Path.GetTempPath(), "uninstall-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Folder, "Desktop"));
            Environment.SetEnvironmentVariable("UNINSTALL_TEST_HOME", Folder);
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", Path.Combine(Folder, "Desktop"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Folder, "Data"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Folder, "Registry"));
            TcpListener Free = new TcpListener(IPAddress.Loopback, 0);
            Free.Start();
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + ((IPEndPoint)Free.LocalEndpoint).Port);
            Free.Stop();
            return Folder;
        }

        public static string NewProduct()
        {
            return "T" + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        public static string SettingsFile
        {
            get { return Path.Combine(Home, "Data", "Drarevex Studios", "Settings.xml"); }
        }

        /// <summary>
        /// Writes Settings.xml with these elements, or removes it for null.
        /// </summary>
        public static void Settings(string Elements)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
            if (Elements == null) File.Delete(SettingsFile);
            else File.WriteAllText(SettingsFile, "<Settings>" + Elements + "</Settings>");
        }

        /// <summary>
        /// A domain in which nothing runs yet, for Call.
        /// </summary>
        public static ProgramRun Isolated()
        {
            AppDomain Domain = AppDomain.CreateDomain("Uninstall " + Guid.NewGuid(), null, new AppDomainSetup { ApplicationBase = Bin });
            return (ProgramRun)Domain.CreateInstanceAndUnwrap(typeof(ProgramRun).Assembly.FullName, typeof(ProgramRun).FullName);
        }

        /// <summary>
        /// Starts the program as "Uninstall.exe Args", on a thread with the given culture.
        /// </summary>
        public static ProgramRun Start(string Culture, string Exe, params string[] Args)
        {
            ProgramRun Run = Isolated();
            Run.Begin(Culture, Exe ?? Path.Combine(Bin, "Uninstall.exe"), Args);
            return Run;
        }

        public static ProgramRun Start(params string[] Args)
        {
            return Start("en-US", null, Args);
        }

        public void Begin(string Culture, string Exe, string[] Args)
        {
            MyThread = new Thread(() => MyExitCode = AppDomain.CurrentDomain.ExecuteAssembly(Exe, Args));
            MyThread.CurrentCulture = new CultureInfo(Culture);
            MyThread.SetApartmentState(ApartmentState.STA);
            MyThread.IsBackground = true;
            MyThread.Start();
        }

        public string Call(Func<string, string> Action, string Argument)
        {
            return Action(Argument);
        }

        /// <summary>
        /// Runs Action on the window's thread once the window is open.
        /// </summary>
        public string OnWindow(Func<Form, string, string> Action, string Argument)
        {
            Form Window = WaitForm(F => F.GetType().Name == "UninstallForm");
            string Result = null;
            Window.Invoke(new MethodInvoker(() => Result = Action(Window, Argument)));
            return Result;
        }

        public string Title()
        {
            return OnWindow((F, A) => F.Text, null);
        }

        public string Button()
        {
            return OnWindow((F, A) => Convert.ToString(Button(F).GetType().GetProperty("Text", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).GetValue(Button(F))), null);
        }

        public void Close()
        {
            OnWindow((F, A) => { F.Close(); return null; }, null);
        }

        public void Press()
        {
            OnWindow((F, A) => Press(Button(F)), null);
        }

        /// <summary>
        /// Waits until the button reads Text, and gives what it read last.
        /// </summary>
        public string WaitForButton(string Text)
        {
            string Last = null;
            for (int i = 0; i < 300 && (Last = Button()) != Text; i++) Thread.Sleep(100);
            return Last;
        }

        /// <summary>
        /// Answers the open message box that has this title, and waits until it has gone.
        /// </summary>
        public void Answer(string Title, string ButtonText)
        {
            Form Box = WaitForm(F => F.Text == Title && F.Visible);
            Box.Invoke(new MethodInvoker(() =>
            {
                foreach (Control C in Box.Controls) if (C is Button && C.Text == ButtonText) ((Button)C).PerformClick();
            }));
            for (int i = 0; i < 100 && Array.IndexOf(OpenForms(), Box) > -1; i++) Thread.Sleep(100);
        }

        public int Exit()
        {
            Assert.True(MyThread.Join(30000), "the program did not end");
            return MyExitCode;
        }

        public static string Field(Form Window, string Name)
        {
            return Convert.ToString(Window.GetType().GetField(Name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Window));
        }

        public static Control Button(Form Window)
        {
            foreach (Control C in Window.Controls) if (C.GetType().Name == "PushButton") return C;
            return null;
        }

        public static string Press(Control Target)
        {
            MouseEventArgs Mouse = new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0);
            typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Target, new object[] { Mouse });
            typeof(Control).GetMethod("OnMouseUp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Target, new object[] { Mouse });
            return null;
        }

        private static Form[] OpenForms()
        {
            try
            {
                Form[] Forms = new Form[Application.OpenForms.Count];
                ((System.Collections.ICollection)Application.OpenForms).CopyTo(Forms, 0);
                return Forms;
            }
            catch (ArgumentException)
            {
                return new Form[0];
            }
        }

        private static Form WaitForm(Predicate<Form> Match)
        {
            for (int i = 0; i < 300; i++)
            {
                foreach (Form F in OpenForms()) if (F != null && F.IsHandleCreated && Match(F)) return F;
                Thread.Sleep(100);
            }
            throw new TimeoutException("no such window opened");
        }

        /// <summary>
        /// Starts a copy of /bin/sleep named Name in a folder of its own; one started with
        /// IgnoreClose ignores the SIGTERM that Mono's CloseMainWindow sends. A thread waits for it,
        /// so that it leaves no zombie once it ends.
        /// </summary>
        public static Process Running(string Name, bool IgnoreClose)
        {
            string Folder = Path.Combine(Home, "bin", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            string Copy = Path.Combine(Folder, Name);
            File.Copy("/bin/sleep", Copy);
            Process Started = Process.Start("/bin/sh", "-c '" + (IgnoreClose ? "trap \"\" TERM; " : "") + "exec \"$0\" 60' \"" + Copy + "\"");
            new Thread(() => Started.WaitForExit()) { IsBackground = true }.Start();
            Thread.Sleep(300);
            return Started;
        }

        /// <summary>
        /// Listens on the http_proxy port, where the program's web requests go.
        /// </summary>
        public static TcpListener Proxy()
        {
            TcpListener Listener = new TcpListener(IPAddress.Loopback, new Uri(Environment.GetEnvironmentVariable("http_proxy")).Port);
            Listener.Start();
            return Listener;
        }

        /// <summary>
        /// Gives the first line of the first request that reaches the proxy and holds Text, and
        /// answers that request with Reply, in UTF-8, when one is given.
        /// </summary>
        public static string Request(TcpListener Listener, string Text, string Reply = null)
        {
            string Line = null;
            while (Line == null || !Line.Contains(Text))
            {
                Assert.True(Listener.Server.Poll(20000000, SelectMode.SelectRead), "no request reached the proxy: " + Line);
                using (TcpClient Client = Listener.AcceptTcpClient())
                {
                    StreamReader Reader = new StreamReader(Client.GetStream(), Encoding.ASCII);
                    Line = Reader.ReadLine();
                    if (Reply == null || !Line.Contains(Text)) continue;
                    while (!string.IsNullOrEmpty(Reader.ReadLine())) { }
                    byte[] Answer = Encoding.UTF8.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: " + Encoding.UTF8.GetByteCount(Reply) + "\r\n\r\n" + Reply);
                    Client.GetStream().Write(Answer, 0, Answer.Length);
                }
            }
            return Line;
        }
    }
}
