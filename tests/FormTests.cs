/*
 * Drives BuildToolPalette.exe end to end under Mono. Each test builds a private HOME with a shell
 * script, launches the program with a mode flag and payload folders, and clicks its form through
 * xdotool. It then checks the files under users against before-and-after snapshots and XML
 * queries. The constructor and Dispose bracket every test with its own temporary folder. mProcess
 * holds only the latest launch, so Window, Click and Exited act on it, and each Start should end
 * in Exited. Registry keys are values.xml files under .mono, which DropValue edits to make a
 * registered version incomplete.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace BuildToolPalette.Tests
{
    /// <summary>
    /// Each test writes a fresh stand-in, starts BuildToolPalette.exe on it as the README's start
    /// commands do, and works the form through xdotool on the X display of xvfb-run.
    /// </summary>
    public sealed class FormTests : IDisposable
    {
        /// <summary>
        /// Palette file path relative to a version's ToolPalette folder; after uninstall it must be
        /// the only file left under v21x64's Palettes.
        /// </summary>
        private const string mShared = "Palettes/マイクロアーツ_FF24AC0F-03F9-4C60-B95F-7AC2A104AB74.btc";
        /// <summary>
        /// Found once by walking up from the test binary folder until a directory holding stubs
        /// appears.
        /// </summary>
        private static readonly string mRoot = FindRoot(AppContext.BaseDirectory);
        /// <summary>
        /// xUnit makes a new instance per test, so every test gets its own HOME and no state leaks
        /// between tests.
        /// </summary>
        private readonly string mFolder = Path.Combine(Path.GetTempPath(), "btp-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Replaced by each Start, so Dispose can only kill the most recent launch.
        /// </summary>
        private Process mProcess;

        public FormTests()
        {
            // Run waits for the script to exit, so the users, payload and .mono trees exist before
            // the test body reads them.
            Run("bash", Path.Combine(mRoot, "stubs", "standin.sh"), mFolder);
        }

        public void Dispose()
        {
            // A test that fails before Exited leaves the form open; it is killed so it does not
            // outlive the test.
            if (mProcess != null && !mProcess.HasExited)
            {
                mProcess.Kill();
            }
            Directory.Delete(mFolder, true);
        }

        [Fact]
        public void AcadInstallFillsCheckedReleasesOnce()
        {
            // The first install unchecks the "AutoCAD 2020" entry, and r23.1 must come out
            // unchanged, so unchecked releases are not written.
            string untouched = Snapshot("users/autocad/r23.1");
            AcadInstall("AutoCAD 2020");
            foreach (string release in new[] { "autocad/r24.0", "autocad lt/r24.0" })
            {
                string pal = User(release + "/Support/ToolPalette");
                // Each checked release keeps its own catalog entry first and gains exactly one new
                // entry after it; Product gives the expected own name.
                Assert.Equal(new[] { Product(release) + " own", "フォーマット変換" }, Values(pal + "/AcTpCatalog.atc", "ItemName"));
                // Exactly one extra copy of the catalog whose name extends AcTpCatalog.atc, so one
                // install makes one copy.
                Assert.Single(Directory.GetFiles(pal, "AcTpCatalog.atc2*"));
                Assert.True(File.Exists(pal + "/Palettes/Images/convert.txt"));
            }
            // The LT release takes its palette from the second payload folder, not the first.
            Assert.Equal("LtPal palette", File.ReadAllText(User("autocad lt/r24.0/Support/ToolPalette/Palettes/フォーマット変換.atc")).Trim());
            Assert.Equal(untouched, Snapshot("users/autocad/r23.1"));

            // With nothing unchecked, releases that already hold the entry must not get it twice,
            // while r23.1 now gets it once.
            AcadInstall(null);
            foreach (string release in new[] { "autocad/r23.1", "autocad/r24.0", "autocad lt/r24.0" })
            {
                Assert.Single(Values(User(release + "/Support/ToolPalette/AcTpCatalog.atc"), "ItemName"), "フォーマット変換");
            }

            // A release without ToolPalettePath ends the scan there and is not listed; LT still is.
            DropValue(Key("autodesk/autocad/r24.0/acad-4101:411/profiles/default/general"), "ToolPalettePath");
            Start("-i", Payload("Pal"), Payload("LtPal"));
            Window("AutoCAD LT 2021");
            Click("キャンセル");
            Exited();
        }

        [Fact]
        public void AcadUninstallCleansEveryRelease()
        {
            string untouched = Snapshot("users/autocad/r23.1");
            AcadInstall("AutoCAD 2020");
            // No click comes before Exited, so -u finishes without waiting for input.
            Start("-u", Payload("Pal"), Payload("LtPal"));
            Exited();
            foreach (string release in new[] { "autocad/r24.0", "autocad lt/r24.0" })
            {
                string pal = User(release + "/Support/ToolPalette");
                Assert.Equal(new[] { Product(release) + " own" }, Values(pal + "/AcTpCatalog.atc", "ItemName"));
                // Uninstall removes every file under Palettes, Images included, while the catalog
                // keeps only the release's own item.
                Assert.Empty(Directory.GetFiles(pal + "/Palettes", "*", SearchOption.AllDirectories));
            }
            Assert.Equal(untouched, Snapshot("users/autocad/r23.1"));
        }

        [Fact]
        public void BricsInstallFillsFreshAndSharedVersions()
        {
            // Read before install: v21x64 already holds the shared palette, so its main catalog
            // and default.cui must stay exactly as they were.
            string catalog21 = File.ReadAllText(User("bricscad/v21x64/Support/ToolPalette/BcTpCatalog.btc"));
            string main21 = File.ReadAllText(User("bricscad/v21x64/UserDataCache/default.cui"));
            BricsInstall();

            string pal20 = User("bricscad/v20x64/Support/ToolPalette");
            string cui20 = User("bricscad/v20x64/UserDataCache");
            Assert.Equal(new[] { "BricsCAD V20.2.08 (x64) own", "マイクロアーツ" }, Values(pal20 + "/BcTpCatalog.btc", "ItemName"));
            Assert.Single(Directory.GetFiles(pal20, "BcTpCatalog.btc2*"));
            Assert.True(File.Exists(pal20 + "/Palettes/Images/convert.txt"));
            // The payload's partial menu is copied into v20x64 verbatim.
            Assert.Equal(File.ReadAllText(Payload("Cui/diff.cui")), File.ReadAllText(cui20 + "/QuabeTia.cui"));
            // The expected reference uses a backslash, joined by plain concatenation onto the
            // forward-slash folder path.
            Assert.Contains(cui20 + @"\QuabeTia.cui", Values(cui20 + "/default.cui", "PartialMenuFile"));
            // One rtHome plus two references to the new tab, collected from every
            // WSRibbonTabSourceReference.
            Assert.Equal(new[] { "rtHome", "rtQuabeTia", "rtQuabeTia" }, Values(cui20 + "/default.cui", "WSRibbonTabSourceReference", "TabId"));

            string pal21 = User("bricscad/v21x64/Support/ToolPalette");
            string cui21 = User("bricscad/v21x64/UserDataCache");
            // For v21x64 the existing palette and partial menu are merged: the earlier tool and
            // macro stay first, the new ones follow, and their IDs are kept.
            Assert.Equal(new[] { "マイクロアーツ", "OtherTool", "FormatConvert" }, Values(pal21 + "/" + mShared, "ItemName"));
            Assert.Equal(new[] { "other-id", "convert-id" }, Values(pal21 + "/" + mShared, "Tool", "ID"));
            Assert.Equal(new[] { "MM_Other", "MM_FormatConvert" }, Values(cui21 + "/QuabeTia.cui", "MenuMacro", "UID"));
            Assert.Equal(new[] { "MM_Other", "MM_FormatConvert" }, Values(cui21 + "/QuabeTia.cui", "RibbonCommandButton", "MenuMacroID"));
            Assert.Equal(catalog21, File.ReadAllText(pal21 + "/BcTpCatalog.btc"));
            Assert.Equal(main21, File.ReadAllText(cui21 + "/default.cui"));

            // Both versions now hold our palette file and partial menu, so a second install adds nothing.
            string installed = Snapshot("users/bricscad");
            BricsInstall();
            Assert.Equal(installed, Snapshot("users/bricscad"));

            // The version that the scan reads last (folder order) lacks CuiFile; the one before it is still listed.
            string[] versions = Directory.GetDirectories(Key("bricsys/bricscad"));
            // versions[1] loses CuiFile from the first config key found beneath it.
            DropValue(Directory.GetDirectories(versions[1], "config", SearchOption.AllDirectories)[0], "CuiFile");
            Start("-ib", Payload("BrxPal"), Payload("Cui"));
            // Single() needs exactly one value element; its text is the label the form must show
            // for the version still listed.
            Window(Values(Directory.GetDirectories(versions[0])[0] + "/values.xml", "value").Single());
            Click("キャンセル");
            Exited();
        }

        [Fact]
        public void BricsUninstallRestoresFreshAndKeepsOtherTools()
        {
            // Comparing XDocument.ToString ignores whitespace and declaration changes from a
            // rewrite, so restoration is checked by content and structure.
            string[] files = { "v20x64/Support/ToolPalette/BcTpCatalog.btc", "v20x64/UserDataCache/default.cui", "v21x64/Support/ToolPalette/" + mShared, "v21x64/UserDataCache/QuabeTia.cui" };
            string[] before = files.Select(f => Xml(User("bricscad/" + f))).ToArray();
            BricsInstall();
            Start("-ub", Payload("BrxPal"), Payload("Cui"));
            Exited();
            Assert.Equal(before, files.Select(f => Xml(User("bricscad/" + f))).ToArray());
            Assert.False(File.Exists(User("bricscad/v20x64/UserDataCache/QuabeTia.cui")));
            Assert.Empty(Directory.GetFiles(User("bricscad/v20x64/Support/ToolPalette/Palettes"), "*", SearchOption.AllDirectories));
            // Only the shared palette file remains, and the comparison above proves the added tool
            // was taken back out of it.
            Assert.Equal(new[] { User("bricscad/v21x64/Support/ToolPalette/" + mShared) }, Directory.GetFiles(User("bricscad/v21x64/Support/ToolPalette/Palettes"), "*", SearchOption.AllDirectories));
        }

        [Fact]
        public void BadParametersDisableOk()
        {
            // The calls lack a payload, use an unknown flag, or name a missing folder; each must
            // show the error label, leave OK inert and write nothing.
            string before = Snapshot("users");
            string[][] calls =
            {
                new[] { "-i", Payload("Pal") },
                new[] { "-x", Payload("Pal"), Payload("LtPal") },
                new[] { "-ib", Payload("BrxPal"), Payload("Missing") },
            };
            foreach (string[] args in calls)
            {
                Start(args);
                OkDoesNothing("起動パラメータが不正です。");
            }
            Assert.Equal(before, Snapshot("users"));
        }

        [Fact]
        public void NoCadFoundWritesNothing()
        {
            // Deleting .mono removes the whole user registry tree, so no version is found.
            Directory.Delete(Path.Combine(mFolder, ".mono"), true);
            string before = Snapshot("users");
            Start("-i", Payload("Pal"), Payload("LtPal"));
            OkDoesNothing("AutoCADはインストールされていません。");
            // No click follows, so the -ib run must close by itself.
            Start("-ib", Payload("BrxPal"), Payload("Cui"));
            Exited();
            Assert.Equal(before, Snapshot("users"));
        }

        [Fact]
        public void CancelWritesNothing()
        {
            string before = Snapshot("users");
            Start("-i", Payload("Pal"), Payload("LtPal"));
            Window("AutoCAD 2021");
            Click("キャンセル");
            Exited();
            Assert.Equal(before, Snapshot("users"));
        }

        private void AcadInstall(string uncheck)
        {
            Start("-i", Payload("Pal"), Payload("LtPal"));
            // null leaves every listed release checked.
            if (uncheck != null)
            {
                Click(uncheck);
            }
            Click("OK");
            Exited();
        }

        private void BricsInstall()
        {
            Start("-ib", Payload("BrxPal"), Payload("Cui"));
            Click("OK");
            Exited();
        }

        /// <summary>
        /// After OK and a one-second wait the process must still run; cancel then closes it.
        /// </summary>
        private void OkDoesNothing(string label)
        {
            Window(label);
            Click("OK");
            Thread.Sleep(1000);
            Assert.False(mProcess.HasExited);
            Click("キャンセル");
            Exited();
        }

        private void Start(params string[] args)
        {
            // Backups are named by the second, so two runs must not share one.
            Thread.Sleep(1000);
            // The exe path is fixed to the Debug net48 output, so the project must be built in
            // Debug first.
            var info = new ProcessStartInfo("mono") { UseShellExecute = false };
            info.ArgumentList.Add(Path.Combine(mRoot, "src", "bin", "Debug", "net48", "BuildToolPalette.exe"));
            foreach (string arg in args)
            {
                info.ArgumentList.Add(arg);
            }
            // HOME also places the user registry under mFolder/.mono, where Key looks.
            info.Environment["HOME"] = mFolder;
            info.Environment["MONO_REGISTRY_PATH"] = Path.Combine(mFolder, "machine");
            // Lets Windows-style paths and letter case resolve on the Linux file system.
            info.Environment["MONO_IOMAP"] = "all";
            mProcess = Process.Start(info);
        }

        private void Exited()
        {
            // Twenty seconds; a form still open means a click missed or the program waits for
            // input.
            Assert.True(mProcess.WaitForExit(20000), "the form did not close");
        }

        /// <summary>
        /// Waits for a shown control whose text is the name and gives its window id. Mono writes
        /// WM_NAME in a form that xdotool's --name cannot match for Japanese, so names are read
        /// with getwindowname.
        /// </summary>
        private static string Window(string name)
        {
            // Up to 100 rounds with 200 ms pauses, about twenty seconds plus xdotool time, before
            // giving up.
            for (int i = 0; i < 100; i++)
            {
                // An empty --name matches every visible window, so filtering is done by exact text
                // here.
                foreach (string id in Run("xdotool", "search", "--onlyvisible", "--name", "").Split('\n'))
                {
                    if (id.Length > 0 && Run("xdotool", "getwindowname", id) == name)
                    {
                        return id;
                    }
                }
                Thread.Sleep(200);
            }
            throw new TimeoutException("no window " + name);
        }

        private static void Click(string name)
        {
            // Coordinates are relative to the control's own window, so the click lands on it
            // wherever the layout places it.
            Run("xdotool", "mousemove", "--window", Window(name), "5", "5", "click", "1");
            // Gives the form time to handle the click before the next lookup.
            Thread.Sleep(300);
        }

        private static string Run(string file, params string[] args)
        {
            var info = new ProcessStartInfo(file) { UseShellExecute = false, RedirectStandardOutput = true };
            foreach (string arg in args)
            {
                info.ArgumentList.Add(arg);
            }
            using (Process process = Process.Start(info))
            {
                // Output is read fully before WaitForExit, so a full pipe cannot stall the child.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output.Trim();
            }
        }

        private static string[] Values(string file, string element, string attribute = null)
        {
            // Elements without the attribute give null and are dropped; without an attribute,
            // e.Value joins all descendant text.
            return XDocument.Load(file).Descendants(element).Select(e => attribute == null ? e.Value : (string)e.Attribute(attribute)).Where(v => v != null).ToArray();
        }

        private static string Xml(string file)
        {
            return XDocument.Load(file).ToString();
        }

        private string Snapshot(string folder)
        {
            // Ordinal sorting makes the result independent of listing order; path plus content per
            // file means additions, deletions, renames and edits all change it.
            return string.Join("\n", Directory.GetFiles(Path.Combine(mFolder, folder), "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal).Select(f => f + "\n" + File.ReadAllText(f)));
        }

        private static void DropValue(string key, string name)
        {
            XDocument values = XDocument.Load(key + "/values.xml");
            // Removes every value with that name; if none match, the file is just saved again.
            values.Descendants("value").Where(v => (string)v.Attribute("name") == name).Remove();
            values.Save(key + "/values.xml");
        }

        private string Key(string path)
        {
            return Path.Combine(mFolder, ".mono/registry/CurrentUser/software", path);
        }

        private string User(string path)
        {
            return Path.Combine(mFolder, "users", path);
        }

        private string Payload(string path)
        {
            return Path.Combine(mFolder, "payload", path);
        }

        private static string Product(string release)
        {
            // Any release folder starting with "autocad lt" maps to the LT name, all others to the
            // full product.
            return release.StartsWith("autocad lt") ? "AutoCAD LT 2021" : "AutoCAD 2021";
        }

        private static string FindRoot(string folder)
        {
            // The trailing slash is trimmed because BaseDirectory ends with one and
            // GetDirectoryName would otherwise just strip it.
            return Directory.Exists(Path.Combine(folder, "stubs")) ? folder : FindRoot(Path.GetDirectoryName(folder.TrimEnd('/')));
        }
    }
}
