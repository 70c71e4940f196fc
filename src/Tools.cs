/*
 * Collects static helpers for the uninstaller: web requests and text download, percent, XML and
 * attribute escaping, lenient number parsing, small file reads and writes, closing running copies
 * of a product, deleting its uninstall registry key, and finding the all-users desktop and
 * start-menu folders. Every download goes through CreateWebRequest, so the shared Timeout, cookie
 * container and user agent apply to each one, including the background reports sent by Track. The
 * cookie container and the two cached folder paths are static state that lasts for the life of the
 * process.
 */
using System;
using System.Text;
using System.Net;
using System.IO;
using System.Xml.Serialization;
using System.Reflection;
using System.Diagnostics;
using System.Threading;
using Uninstall.Languages;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Uninstall
{
    class Tools
    {
        /// <summary>
        /// Win32 call that deletes a registry key under a root handle; the access mask selects the
        /// registry view, and the uint result is a Win32 error code, zero on success.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern uint RegDeleteKeyEx(UIntPtr hKey, string lpKeyName, int samDesired, int Reserved);

        private const int KEY_QUERY_VALUE = 0x0001;
        /// <summary>
        /// Added to the access mask in RemoveReg, so the key is deleted from the 64-bit registry
        /// view even when this process runs as 32-bit.
        /// </summary>
        private const int KEY_WOW64_64KEY = 0x0100;
        private const int KEY_ALL_ACCESS = 0x3F;
        /// <summary>
        /// One cookie container is shared by every request from CreateWebRequest, so cookies set by
        /// one response are sent with all later requests in the run.
        /// </summary>
        private static CookieContainer MyCookies = new CookieContainer();
        private static string MyContentType = "application/x-www-form-urlencoded";
        /// <summary>
        /// Default request timeout in milliseconds (120000 is two minutes); POST requests in
        /// DownloadText replace it with 30000.
        /// </summary>
        private static int MyTimeout = 120000;

        /// <summary>
        /// Predefined Win32 handle value for the local machine root key, passed directly to
        /// RegDeleteKeyEx.
        /// </summary>
        private static UIntPtr HKEY_LOCAL_MACHINE = (UIntPtr)0x80000002;
        private static string mRegShellPath = "Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\Shell Folders";

        /// <summary>
        /// Caches for CommonDesktop and CommonStartMenu: null means not looked up yet, and an empty
        /// string means the lookup failed.
        /// </summary>
        private static string MyCommonDesktop = null;
        private static string MyCommonStartMenu = null;


        /// <summary>
        /// Gets and sets the number of milliseconds to wait before a request times out
        /// </summary>
        public static int Timeout
        {
            get { return Tools.MyTimeout; }
            set { Tools.MyTimeout = value; }
        }

        /// <summary>
        /// Gets and sets the Content Type of the web request
        /// </summary>
        public static string ContentType
        {
            get { return MyContentType; }
            set { MyContentType = value; }
        }

        //*****************************************************************
        //Description:  Provide the version of this application
        //*****************************************************************
        public static Version Version
        {
            get
            {
                // Uses the entry assembly, so the version reported is that of the running
                // executable.
                Assembly MyAssembly = Assembly.GetEntryAssembly();
                return MyAssembly.GetName().Version;
            }
        }

        /// <summary>
        /// Plain GET with no request body.
        /// </summary>
        public static string DownloadText(string Url)
        {
            return DownloadText(Url, "GET", null);
        }

        /// <summary>
        /// Applies the shared Timeout and the current Windows credentials. For HTTP it also follows
        /// redirects, closes the connection after each call, reuses the shared cookies, and sends
        /// the current culture name and a user agent built from the software name and version, the
        /// OS version and the CLR version.
        /// </summary>
        public static WebRequest CreateWebRequest(string Url)
        {
            WebRequest Request = WebRequest.Create(Url);
            Request.Timeout = Tools.Timeout;
            Request.UseDefaultCredentials = true;
            if (Request is HttpWebRequest)
            {
                ((HttpWebRequest)Request).AllowAutoRedirect = true;
                ((HttpWebRequest)Request).AllowWriteStreamBuffering = true;
                ((HttpWebRequest)Request).KeepAlive = false;
                ((HttpWebRequest)Request).CookieContainer = MyCookies;
                // The header is given in "name:value" form, which the header collection splits at
                // the colon.
                Request.Headers.Add("Accept-Language:" + System.Globalization.CultureInfo.CurrentCulture.Name);
                ((HttpWebRequest)Request).UserAgent = SoftwareSettings.FullSoftwareName + " " + Tools.Version.Major +
                    " (Drarevex " + Version + "; " + Environment.OSVersion.ToString() +
                    "; .NET CLR " + Environment.Version.ToString() + "; )";
            }
            return Request;
        }

        /// <summary>
        /// Returns the response body decoded as UTF-8. Only a Method of "post", in any letter case,
        /// sends PostData; any other Method leaves the request as a GET. Network and HTTP errors
        /// are not caught here and reach the caller.
        /// </summary>
        public static string DownloadText(string Url, string Method, string PostData)
        {
            WebRequest Request = Tools.CreateWebRequest(Url);
            string Text = "";
            if (Method.ToLower() == "post")
            {
                // PostData is encoded as ASCII, so any non-ASCII character is sent as '?';
                // PostData must not be null.
                System.Text.ASCIIEncoding Encoding = new System.Text.ASCIIEncoding();
                byte[] Buffer = Encoding.GetBytes(PostData);
            
                Request.Method = "POST";
                Request.ContentType = ContentType;
                Request.ContentLength = Buffer.Length;
                // POST requests use a fixed 30-second timeout, which overrides the shared Timeout
                // set in CreateWebRequest.
                Request.Timeout = 30000;

                // The body must be fully written and its stream closed before GetResponse is
                // called.
                Stream RequestStream = Request.GetRequestStream();
                RequestStream.Write(Buffer, 0, Buffer.Length);
                RequestStream.Close();
            }
        
            WebResponse Response = Request.GetResponse();
            Stream ResponseStream = Response.GetResponseStream();
            // The response is read in 128-byte blocks until Read returns 0. One decoder reads them
            // all, so a multi-byte UTF-8 character split across two blocks is kept whole.
            byte[] Block = new byte[128];
            int Count = 0;
            System.Text.Decoder Decoder = System.Text.Encoding.UTF8.GetDecoder();
            System.Text.StringBuilder Builder = new StringBuilder();
            do
            {
                Count = ResponseStream.Read(Block, 0, Block.Length);
                // A zero Count marks the final read; passing true as the flush flag then makes the
                // decoder emit any bytes it still holds.
                char[] Chars = new char[Decoder.GetCharCount(Block, 0, Count, Count == 0)];
                Decoder.GetChars(Block, 0, Count, Chars, 0, Count == 0);
                Builder.Append(Chars);
            }
            while (Count > 0);

            Text = Builder.ToString();
            ResponseStream.Close();
            return Text;
        }

        /// <summary>
        /// Returns exactly two uppercase hex digits for a value clamped to 0..255. For 200, Whole
        /// is 12 and Remainder is 8; 12+55 is 'C' and 8+48 is '8', so the result is "C8". Likewise
        /// -5 gives "00" and 300 gives "FF".
        /// </summary>
        public static string IntToHex(int NewInt)
        {
            if (NewInt < 0)
            {
                NewInt = 0;
            }
            if (NewInt > 255)
            {
                NewInt = 255;
            }
            int Whole = NewInt / 16;
            int Remainder = NewInt - (Whole * 16);

            string Hex = null;

            if (Whole < 10)
                Hex = Hex + (char)(Whole + 48);
            else
                Hex = Hex + (char)(Whole + 55);

            if (Remainder < 10)
                Hex = Hex + (char)(Remainder + 48);
            else
                Hex = Hex + (char)(Remainder + 55);

            return Hex;
        }

        /// <summary>
        /// Percent-encodes text one char at a time. An ASCII letter or digit is copied, any other
        /// single-byte char becomes %XX, and a char that needs several UTF-8 bytes becomes one %XX
        /// per byte. So "a b" gives "a%20b", "é" gives "%C3%A9", and null gives an empty string.
        /// </summary>
        public static string UrlEncode(string Text)
        {
            if (Text == null)
            {
                return "";
            }
            System.Text.StringBuilder Builder = new StringBuilder();
            
            foreach (char NextChar in Text)
            {
                byte[] Bytes = System.Text.Encoding.UTF8.GetBytes(NextChar.ToString());
                if (Bytes.Length == 1)
                {
                    // Only single-byte, ASCII chars reach this branch, so punctuation such as '-',
                    // '.', '_' and '~' is escaped as well.
                    if (char.IsLetterOrDigit((char)Bytes[0]))
                    {
                        Builder.Append((char)Bytes[0]);
                    }
                    else
                    {
                        Builder.Append("%" + IntToHex(Bytes[0]));
                    }
                }
                else
                {
                    for (int i = 0; i < Bytes.Length; i++)
                    {
                        Builder.Append("%" + IntToHex(Bytes[i]));
                    }
                }
            }
            return Builder.ToString();
        }

        /// <summary>
        /// Prefixes the message with a fixed tag and the running build number, then sends it
        /// through Track.
        /// </summary>
        public static void TrackError(string Message)
        {
            Track("UninstallException (" + Tools.Version.Build + ") " + Message);
        }

        /// <summary>
        /// Reports on a separate thread so the caller does not wait on the network, and sends
        /// nothing when IsDebugPC is true. A new Thread is a foreground thread, so the process
        /// stays alive until the request ends or times out.
        /// </summary>
        public static void Track(string NewPage)
        {
            if (!IsDebugPC)
            {
                Thread MyThread = new Thread(TSTrack);
                MyThread.Start(NewPage);
            }
        }

        private static void TSTrack(object NewPage)
        {
            // The whole body is inside the try, so a failed report is dropped silently instead of
            // ending the thread with an unhandled exception.
            try
            {
                // The query is cut to 300 chars plus "..." before it is encoded, so a 350-char
                // query keeps its first 300. The encoded address can still grow, since every
                // escaped char takes three.
                string Request = "?S=" + SoftwareSettings.SoftwareName + "&T=" + (string)NewPage;
                if (Request.Length > 300)
                {
                    Request = Request.Substring(0, 300) + "...";
                }

                // The cut query is escaped again as one parameter, and the software name with its
                // version is sent as a second parameter.
                string Address = "http://www.syvovan.co/XML.aspx?Task=Track&Page=" + UrlEncode(Request);
                Address += "&Software=" + UrlEncode(SoftwareSettings.FullSoftwareName + " " + Tools.Version);
                DownloadText(Address);
            }
            catch
            {
            }
        }

        //*****************************************************************
        //Description:  Translates a string to work with an xml file
        //*****************************************************************
        public static string XmlEncode(string Text)
        {
            // Escapes the five XML special chars as named entities and writes any char below 32 as
            // a numeric reference; all other chars pass through. A tab becomes "&#9;", a<b becomes
            // a&lt;b, and null gives null.
            if (Text == null)
            {
                return null;
            }
            System.Text.StringBuilder Builder = new System.Text.StringBuilder();
            for (int i = 0; i < Text.Length; i++)
            {
                switch (Text[i])
                {
                    case '"':
                        Builder.Append("&quot;");
                        // continue skips the plain append below, so an escaped char is not also
                        // written as itself.
                        continue;
                    case '\'':
                        Builder.Append("&apos;");
                        continue;
                    case '&':
                        Builder.Append("&amp;");
                        continue;
                    case '<':
                        Builder.Append("&lt;");
                        continue;
                    case '>':
                        Builder.Append("&gt;");
                        continue;
                    // '=' only leaves the switch and is then written unchanged, like any ordinary
                    // char.
                    case '=':
                        break;
                }


                if ((Text)[i] >= 32)
                {
                    Builder.Append(Text[i]);
                }
                else
                {
                    Builder.Append("&#" + (int)Text[i] + ";");
                }
            }
            return Builder.ToString();
        }

        //*****************************************************************
        //Description:  Converts a string to a number, or 0 if not possible
        //*****************************************************************
        public static double ToDouble(string Value)
        {
            // Reads the string right to left and keeps only digits. A '.' or ',' turns the digits
            // read so far into the fraction, and a '-' returns at once with the sign flipped,
            // ignoring everything further left. For "12.5": 5 gives 5, '.' makes 0.5, then 2 and 1
            // give 12.5. Text with no digits gives 0. Value must not be null.
            double Multiplier = 1;
            double Result = 0;
            for (int i = Value.Length - 1; i >= 0; i--)
            {
                if (char.IsDigit(Value[i]))
                {
                    Result += Multiplier * (Value[i] - '0');
                    Multiplier *= 10;
                }
                else if (Value[i] == '.' || Value[i] == ',')
                {
                    // Dividing by Multiplier, which is 10 to the number of digits read, moves
                    // those digits behind the point. A second separator divides again, so "1.2.3"
                    // gives 1.23.
                    Result /= Multiplier;
                    Multiplier = 1;
                }
                else if (Value[i] == '-')
                {
                    return -Result;
                }
            }
            return Result;
        }

        public static int ToInt(string Value)
        {
            // Sums the digits right to left and restarts at every '.', so only the digits before
            // the first '.' count: "12.7" gives 12. All other chars, '-' included, are skipped, so
            // "-3" gives 3 and "1,000" gives 1000.
            int Total = 0;
            int Multiplier = 1;
            for (int i = Value.Length - 1; i > -1; i--)
            {
                int Num = Value[i];
                if (Num >= '0' && Num <= '9')
                {
                    Total += Multiplier * (Num - '0');
                    Multiplier *= 10;
                }
                else if (Num == '.')
                {
                    Total = 0;
                    Multiplier = 1;
                }
            }
            return Total;
        }

        public static FileStream FileOpenWrite(string Filename)
        {
            // FileMode.Create makes a new file or truncates an existing one, so any old content is
            // discarded.
            return File.Open(Filename, FileMode.Create, FileAccess.Write);
        }

        public static FileStream FileOpenRead(string Filename)
        {
            // FileShare.ReadWrite allows the read even while another process has the file open for
            // writing.
            return File.Open(Filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }

        public static void Save(string FileName, string Source)
        {
            // Writes Source followed by a line break and replaces any existing file.
            using (FileStream MyStream = FileOpenWrite(FileName))
            {
                StreamWriter MyWriter = new StreamWriter(MyStream);
                MyWriter.WriteLine(Source);
                MyWriter.Close();
                MyStream.Close();
                MyStream.Dispose();
            }
        }

        public static string Load(string FileName)
        {
            // Reads the whole file as text. The reader detects the encoding from a byte-order mark
            // and otherwise uses UTF-8.
            FileStream MyStream = FileOpenRead(FileName);
            StreamReader MyReader = new StreamReader(MyStream);
            string MyBuffer = MyReader.ReadToEnd();
            MyReader.Close();
            MyStream.Close();
            MyStream.Dispose();
            return MyBuffer;
        }

        public static string AttEncode(string Text)
        {
            // Same escaping as XmlEncode, except that each backslash is doubled and an apostrophe
            // is left as it is.
            if (Text == null)
            {
                return null;
            }
            System.Text.StringBuilder Builder = new System.Text.StringBuilder();
            for (int i = 0; i < Text.Length; i++)
            {
                switch (Text[i])
                {
                    case '"':
                        Builder.Append("&quot;");
                        continue;
                    case '&':
                        Builder.Append("&amp;");
                        continue;
                    case '\\':
                        Builder.Append("\\\\");
                        continue;
                    case '<':
                        Builder.Append("&lt;");
                        continue;
                    case '>':
                        Builder.Append("&gt;");
                        continue;
                    case '=':
                        break;
                }

                if ((Text)[i] >= 32)
                {
                    Builder.Append(Text[i]);
                }
                else
                {
                    Builder.Append("&#" + (int)Text[i] + ";");
                }
            }
            return Builder.ToString();
        }

        public static bool IsDebugPC
        {
            get
            {
                // True only on two fixed machine names; Track checks it and sends nothing from
                // those machines.
                return (Environment.MachineName == "DEV-PC" || Environment.MachineName == "DEV2-PC");
            }
        }

        /// <summary>
        /// Closes every other running process whose executable file name starts with Name and ends
        /// in ".exe", excluding ".vshost.exe". With Name "Foo", both Foo.exe and FooHelper.exe
        /// match. The call blocks until each match has exited, and it swallows all errors.
        /// </summary>
        public static void CloseApp(string Name)
        {
            try
            {
                string path = null;
				Process[] list = Process.GetProcesses();
				for (int i = 0; i < list.Length; i++)
				{
                    try
                    {
                        // MainModule can fail for a process this one may not inspect; the inner
                        // catch then skips only that process.
                        path = Path.GetFileName(list[i].MainModule.FileName);
                        if (path.StartsWith(Name) && path.EndsWith(".exe") && !path.EndsWith(".vshost.exe") && list[i].Id != Process.GetCurrentProcess().Id)
                        {
                            // Loops until the process exits. Each pass asks it to close its main
                            // window and waits one second, then offers to kill it. Answering No
                            // repeats both the close request and the question.
                            while (!list[i].HasExited)
                            {
                                list[i].CloseMainWindow();
                                list[i].WaitForExit(1000);
                                if (!list[i].HasExited)
                                {
                                    if (DialogResult.Yes == MessageBox.Show(Lang.Get("WaitingProcess", list[i].ProcessName), Lang.Get("Waiting"), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation))
                                    {
                                        try
                                        {
                                            list[i].Kill();
                                            // Handles pending window messages before waiting a
                                            // further second for the killed process to end.
                                            Application.DoEvents();
                                            list[i].WaitForExit(1000); //Wait for it really to be closed
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
				}
			}
			catch
            {
			}
		}

        /// <summary>
        /// Deletes the product's key from the machine-wide Uninstall list in the 64-bit view. The
        /// Win32 call only deletes a key that has no subkeys, and its result code is not checked,
        /// so a failed delete is never reported.
        /// </summary>
        public static void RemoveReg(string Product)
        {
            string regkey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + Product;
            try
            {
                RegDeleteKeyEx(HKEY_LOCAL_MACHINE, regkey, KEY_WOW64_64KEY | KEY_ALL_ACCESS, 0);
            }
            catch
            {
                // don't worry if we couldn't delete them
            }
        }

        public static string CommonDesktop
        {
            get
            {
                // Looked up once, on first use. The all-users desktop path is read from the Shell
                // Folders key, its last folder is dropped, and "\Desktop\" is appended; the folder
                // is created if it is missing. So C:\Users\Public\Desktop becomes
                // C:\Users\Public\Desktop\.
                if (MyCommonDesktop == null)
                {
                    try
                    {
                        Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(mRegShellPath, false);
                        MyCommonDesktop = (string)key.GetValue("Common Desktop");
                        key.Close();
                        int tmp = MyCommonDesktop.LastIndexOf('\\');
                        MyCommonDesktop = MyCommonDesktop.Substring(0, tmp) + "\\Desktop\\";
                        if (!Directory.Exists(MyCommonDesktop))
                        {
                            Directory.CreateDirectory(MyCommonDesktop);
                        }
                    }
                    catch
                    {
                        // Any failure, such as a missing key or value, caches an empty string, so
                        // later calls return it without trying again.
                        MyCommonDesktop = "";
                    }
                }
                return MyCommonDesktop;
            }
        }

        public static string CommonStartMenu
        {
            get
            {
                // Cached the same way as CommonDesktop, but the "Common Programs" value is used
                // whole, with a backslash appended.
                if(MyCommonStartMenu == null)
                {
                    try
                    {
                        Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(mRegShellPath, false);
                        MyCommonStartMenu = (string)key.GetValue("Common Programs");
                        key.Close();
                        MyCommonStartMenu += "\\";
                        if (!Directory.Exists(MyCommonStartMenu))
                        {
                            Directory.CreateDirectory(MyCommonStartMenu);
                        }
                    }
                    catch
                    {
                        MyCommonStartMenu = "";
                    }
                }
                return MyCommonStartMenu;
            }
        }

		  
    }


}
