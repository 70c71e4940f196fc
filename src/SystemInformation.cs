/*
 * Finds and caches a writable folder for the application's local data. AppFolder tries candidate
 * directories in order and probes each one with TestDir, which writes a test file into it. The
 * first candidate that passes is stored in LocalDir, so later reads skip the probing.
 */
using System;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;


namespace Uninstall
{
    class SystemInformation
    {
        public static string MyDocumentsFolder
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
        }

        /// <summary>
        /// Cached result of AppFolder; it is null until the first read.
        /// </summary>
        private static string LocalDir;

        public static string AppFolder
        {
            get
            {
                if (!string.IsNullOrEmpty(LocalDir))
                {
                    return LocalDir;
                }
                else
                {
                    StringBuilder Sb = new StringBuilder();


                    //First try local application data
                    string LocalDirTry = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    if (TestDir(LocalDirTry, Sb) == true)
                    {
                        LocalDir = LocalDirTry;
                        return LocalDir;
                    }


                    //Next try PersonalFolder/Local
                    LocalDirTry = MyDocumentsFolder + System.IO.Path.DirectorySeparatorChar + "Local";
                    if (TestDir(LocalDirTry, Sb) == true)
                    {
                        LocalDir = LocalDirTry;
                        return LocalDir;
                    }


                    //Next try drive root/Local
                    int I = MyDocumentsFolder.IndexOf(':');
                    LocalDirTry = MyDocumentsFolder.Substring(0, I + 1) + System.IO.Path.DirectorySeparatorChar + "Local";
                    if (TestDir(LocalDirTry, Sb) == true)
                    {
                        LocalDir = LocalDirTry;
                        return LocalDir;
                    }


                    // If every probe fails, the local application data path is cached and returned
                    // untested.
                    LocalDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    return LocalDir;
                }
            }
        }

        /// <summary>
        /// Returns true when Dir exists or can be created and a Temp.txt file can be written and
        /// then removed in it. On failure it appends the directory and the exception message to
        /// Error. A Temp.txt that already exists is not rewritten, only deleted.
        /// </summary>
        private static bool TestDir(string Dir, StringBuilder Error)
        {
            try
            {
                if (System.IO.Directory.Exists(Dir) == false)
                {
                    DirectoryInfo DI = System.IO.Directory.CreateDirectory(Dir);
                    try
                    {
                        // Newly created folders are marked hidden, and a failure here is ignored
                        // because the folder itself was created.
                        DI.Attributes = FileAttributes.Directory | FileAttributes.Hidden;
                    }
                    catch { }
                }

                string WriteFile = Dir + System.IO.Path.DirectorySeparatorChar + "Temp.txt";
                if (System.IO.File.Exists(WriteFile) == false)
                    Tools.Save(WriteFile, "TEMP");

                if (System.IO.File.Exists(WriteFile) == true)
                    System.IO.File.Delete(WriteFile);

                return true;
            }
            catch (IOException ex)
            {
                uint HR = (uint)Marshal.GetHRForException(ex);
                // Keeps the low 16 bits of the HRESULT, which hold the Win32 error code.
                HR = HR & 65535;
                if (HR == 32) //Already in use
                {
                    //This directory is useful
                    return true;
                }
                else
                    Error.Append(Dir + "\r\n" + ex.Message + "\r\n");

                return false;
            }
            catch (Exception ex)
            {
                Error.Append(Dir + "\r\n" + ex.Message + "\r\n");
                return false;
            }
        }
	}
}
