using System;
using System.Windows.Forms;
using System.IO;
using Uninstall;

namespace Uninstall
{
	static class Program
	{
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            string ProductName = null;
            if (args.Length > 0)
            {
                ProductName = args[0];
            }
            else
            {
                ProductName = Path.GetFileName(Path.GetDirectoryName(Application.ExecutablePath));
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            if (ProductName != null)
            {
                DrarevexSettings.Load();
                // Texts must load before CloseApp, because its prompts are built with Lang.Get.
                Languages.Lang.Load("Uninstall.Languages");
                Tools.CloseApp(ProductName);
                Application.Run(new UninstallForm(ProductName));
            }
	        return 0;
        }
    }

}
