/*
 * Checks smaller rules that the jobs depend on: word lookup and placeholder filling, how the
 * language is chosen, how a repeated setting is read, which processes CloseApp matches, how a held
 * PushButton redraws after Return, and the script written when the company folder is shared. Most
 * checks run in a fresh domain from Isolated, so static settings and languages start anew. The
 * script check runs the whole program.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Uninstall.Controls;
using Uninstall.Languages;
using Uninstall.Utilities;
using Xunit;

namespace Uninstall.Tests
{
    /// <summary>
    /// The rules and error paths that the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void LanguageFilesAreCleanedAndFilledIn()
        {
            string Read = ProgramRun.Isolated().Call(A =>
            {
                // The loaded USEnglish text maps Yes to "Oui", so lookups must use the loaded
                // words.
                Lang.Add("<Language name='USEnglish'><Word name='Yes'>Oui</Word>" +
                    "<Word name='Ask'>{~Yes} or {1}\n    {0} waits  </Word><Word name='Two'>{0} and {1}</Word></Language>");
                return string.Join("|", Lang.Get("Ask", "a", "b"), Lang.Parse("~Two,x,y"), Lang.Get("Two", "~Yes", "z"),
                    Lang.Parse("plain"), Lang.Get("USEnglish"), Lang.Get("Nope"), Lang.Get("Two", "only"));
            }, null);

            // Ask gives "{~Yes}" as the quoted word 'Oui', {1} as b and {0} as a. A newline
            // followed by spaces keeps only the newline, and trailing spaces go. Parse takes a
            // word name then comma-separated arguments. An unknown word gives "!Nope", and too few
            // arguments give the bad-value text with the word's name.
            Assert.Equal("'Oui' or b\na waits|x and y|Oui and z|plain|English|!Nope|!Bad Language Value,Two", Read);
        }

        [Fact]
        public void LanguageComesFromTheSettingElseTheCulture()
        {
            // Each case lists culture, saved setting and expected language plus word. de-DE picks
            // German but finds no German text, so the word falls back to Hello. A setting in
            // lowercase still matches. An unknown setting gives USEnglish even under a French
            // culture.
            string[][] Cases = {
                new[] { "ar-MA", null, "French Bonjour" },
                new[] { "de-DE", null, "German Hello" },
                new[] { "en-US", "<Language>french</Language>", "French Bonjour" },
                new[] { "fr-FR", "<Language>Klingon</Language>", "USEnglish Hello" } };
            foreach (string[] Case in Cases)
            {
                ProgramRun.Settings(Case[1]);
                Assert.Equal(Case[2], ProgramRun.Isolated().Call(A =>
                {
                    // Call runs on the test's own thread, so the culture is restored after each
                    // case.
                    CultureInfo Before = Thread.CurrentThread.CurrentCulture;
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(A);
                    try
                    {
                        DrarevexSettings.Load();
                        Lang.Add("<Language name='USEnglish'><Word name='Hi'>Hello</Word></Language>");
                        Lang.Add("<Language name='French'><Word name='Hi'>Bonjour</Word></Language>");
                        return DrarevexSettings.Language + " " + Lang.Get("Hi");
                    }
                    finally
                    {
                        Thread.CurrentThread.CurrentCulture = Before;
                    }
                }, Case[0]));
            }
        }

        [Fact]
        public void SettingsDropARepeatedEntryAndWhatFollowsAndForgetRemovedOnes()
        {
            // A second A stops reading, so the later A and C are both dropped: "12-". Setting B to
            // null removes it from the saved file.
            ProgramRun.Settings("<A>1</A><B>2</B><A>3</A><C>4</C>");
            string Read = ProgramRun.Isolated().Call(A =>
            {
                DrarevexSettings.Load();
                string Loaded = DrarevexSettings.GetString("A") + DrarevexSettings.GetString("B") + DrarevexSettings.GetString("C", "-");
                DrarevexSettings.SetString("B", null);
                DrarevexSettings.Save();
                DrarevexSettings.Load();
                return Loaded + " " + DrarevexSettings.GetString("A") + DrarevexSettings.GetString("B", "-");
            }, null);

            Assert.Equal("12- 1-", Read);
        }

        [Fact]
        public void CloseAppClosesOnlyTheProductsPrograms()
        {
            string Product = ProgramRun.NewProduct();
            // Only a name of the form product plus a space is expected to close. The vshost name,
            // another extension and a name with a prefix must stay running.
            Process Helper = ProgramRun.Running(Product + " Helper.exe", false);
            Process[] Others = {
                ProgramRun.Running(Product + ".vshost.exe", false),
                ProgramRun.Running(Product + ".bin", false),
                ProgramRun.Running("Other " + Product + ".exe", false) };
            try
            {
                Tools.CloseApp(Product);

                Assert.True(Helper.HasExited);
                foreach (Process Other in Others) Assert.False(Other.HasExited);
            }
            finally
            {
                // The others are expected to survive, so they are killed here.
                foreach (Process Other in Others) Other.Kill();
            }
        }

        [Fact]
        public void ToggleTurnedOffWithReturnIsNoLongerDrawnPressed()
        {
            // With Hold set, a mouse press toggles the button on and it draws red at its centre.
            PushButton Toggle = new PushButton { Hold = true, Size = new Size(40, 20) };
            Bitmap Drawn = new Bitmap(40, 20);
            ProgramRun.Press(Toggle);
            Toggle.DrawToBitmap(Drawn, new Rectangle(0, 0, 40, 20));
            Assert.Equal(ArtColors.Red.ToArgb(), Drawn.GetPixel(20, 10).ToArgb());

            // Return pressed and released toggles it off, so it must draw green again.
            foreach (string Key in new[] { "OnKeyDown", "OnKeyUp" })
            {
                typeof(Control).GetMethod(Key, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Toggle, new object[] { new KeyEventArgs(Keys.Return) });
            }
            Toggle.DrawToBitmap(Drawn, new Rectangle(0, 0, 40, 20));
            Assert.False(Toggle.HoldValue);
            Assert.Equal(ArtColors.Green.ToArgb(), Drawn.GetPixel(20, 10).ToArgb());
        }

        [Fact]
        public void ScriptKeepsASharedCompanyFolderAndEscapesPercent()
        {
            // The percent sign must be doubled in the batch script.
            string Product = ProgramRun.NewProduct() + " 50%";
            // A sibling product folder keeps the company folder in use. The script therefore only
            // removes the product folder, then deletes itself and ends with an empty line.
            string Sibling = Path.Combine("/SyvoVan", ProgramRun.NewProduct());
            bool CompanyWasThere = Directory.Exists("/SyvoVan");
            Directory.CreateDirectory(Sibling);
            Directory.CreateDirectory(Path.Combine("/SyvoVan", Product));
            string Script = Path.GetTempPath() + "uninws.bat";
            try
            {
                ProgramRun Run = ProgramRun.Start(Product);
                Run.Press();
                Assert.Equal("Close", Run.WaitForButton("Close"));

                Assert.Equal(new[] { "rmdir \"\\SyvoVan\\" + Product.Replace("%", "%%") + "\"", "del \"" + Script + "\"", "" },
                    File.ReadAllLines(Script));
                Run.Press();
            }
            finally
            {
                // Cleanup runs even on failure and removes the root folder only if this test
                // created it.
                Directory.Delete(Sibling);
                Directory.Delete(Path.Combine("/SyvoVan", Product));
                if (!CompanyWasThere) Directory.Delete("/SyvoVan");
                File.Delete(Script);
            }
        }
    }
}
