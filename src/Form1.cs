/*
 * Registers and unregisters a set of tool palette files and menu customizations for two CAD
 * product families. It is driven by three command-line arguments: a mode switch and two source
 * directories. The constructor parses the arguments, reads the installed releases from the
 * registry into parallel lists, and builds one checkbox per release. Form1_Shown then either
 * reports an error, runs an uninstall at once, or leaves the OK button to run an install over the
 * checked releases. Install copies a source tree into each release's tool palette folder and
 * merges XML fragments into its catalog and menu files; uninstall deletes the copied files and
 * removes the same fragments. The constructor fills the form's fields, and the Shown and button
 * handlers read them.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Windows.Forms;

namespace BuildToolPalette
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Outcome of the constructor's checks, read later by Form1_Shown to pick the message; None
        /// means the arguments were valid and at least one release was found.
        /// </summary>
        private enum Error
        {
            None,
            BadParam,
            NotFound,
        }

        /// <summary>
        /// Set from the first argument. -i, -u, -ib and -ub, compared after ToLower, map to the
        /// four non-None values; any other switch leaves None and sets BadParam.
        /// </summary>
        private enum Mode
        {
            None,
            AcadInstall,
            AcadUnInstall,
            BricsInstall,
            BricsUnInstall,
        };
        private Error m_Error = Error.None;
        private Mode m_Mode = Mode.None;
        /// <summary>
        /// Product name used in the not-installed message; it is set only once the argument count
        /// and switch are valid.
        /// </summary>
        private string mCadName = "";
        /// <summary>
        /// Source palette directory for regular releases (the second argument in every mode). Its
        /// catalog fragment is the sibling path formed by appending _diff.atc or _diff.btc to this
        /// directory path.
        /// </summary>
        private string mBaseRegPathPal = "";
        /// <summary>
        /// Set only in the Brics modes: directory holding diff.cui, taken from the third argument.
        /// </summary>
        private string mBaseRegPathCui = "";
        /// <summary>
        /// Set only in the Acad modes: source palette directory for LT releases, taken from the
        /// third argument; the LT catalog fragment is this path plus _diff.atc.
        /// </summary>
        private string mBaseLtPathPal = "";
        /// <summary>
        /// Filled by a search method for regular releases: display name, tool palette path and CUI
        /// path share an index. The Acad search stores an empty CUI path for each release.
        /// </summary>
        private List<string> mRegVerList = new List<string>();
        private List<string> mRegPalPathList = new List<string>();
        private List<string> mRegCuiPathList = new List<string>();
        /// <summary>
        /// Index into mRegVerList of the release named by the registry's current-version value; it
        /// is used only to colour that checkbox red.
        /// </summary>
        private int mRegCurVer;
        /// <summary>
        /// LT counterparts, filled only in the Acad modes; they stay empty in the Brics modes.
        /// </summary>
        private List<string> mLtVerList = new List<string>();
        private List<string> mLtPalPathList = new List<string>();
        private List<string> mLtCuiPathList = new List<string>();
        private int mLtCurVer;

        /// <summary>
        /// Merged view used by the OK handler: regular entries first, then LT entries, so index i
        /// of these four lists describes checkbox i. mLtFlagList[i] is true for LT entries and
        /// selects which source directory is copied from.
        /// </summary>
        private List<CheckBox> mCheckBoxList = new List<CheckBox>();
        private List<string> mPalPathList = new List<string>();
        private List<string> mCuiPathList = new List<string>();
        private List<Boolean> mLtFlagList = new List<Boolean>();

        /// <summary>
        /// Any failed check returns early with m_Error set and no checkboxes built; the message is
        /// shown later in Form1_Shown.
        /// </summary>
        public Form1()
        {
            InitializeComponent();

            // Element 0 is the program path, so a valid call has exactly three user arguments,
            // e.g. prog.exe -i <regular palette dir> <LT palette dir>.
            string[] param = Environment.GetCommandLineArgs();
            if (param.Length != 4)
            {
                m_Error = Error.BadParam;
                return;
            }
            if (param[1].ToLower() == "-i")
            {
                m_Mode = Mode.AcadInstall;
            }
            else if (param[1].ToLower() == "-u")
            {
                m_Mode = Mode.AcadUnInstall;
            }
            else if (param[1].ToLower() == "-ib")
            {
                m_Mode = Mode.BricsInstall;
            }
            else if (param[1].ToLower() == "-ub")
            {
                m_Mode = Mode.BricsUnInstall;
            }
            else
            {
                m_Error = Error.BadParam;
                return;
            }
            Boolean flag1 = false;
            Boolean flag2 = false;
            // flag1 and flag2 become true only if the corresponding search reads at least one
            // release completely; either one is enough to build the checkbox list.
            if (m_Mode == Mode.AcadInstall || m_Mode == Mode.AcadUnInstall)
            {
                this.Text = "AutoCAD ツールパレット登録";
                labelTitle.Text = "ツールパレットを配置するAutoCADのバージョンを選択してください。";
                mCadName = "AutoCAD";
                mBaseRegPathPal = param[2];
                mBaseLtPathPal = param[3];
                // The directories are checked before the registry is read, so a bad directory
                // gives BadParam even when the product is installed.
                if (!Directory.Exists(mBaseRegPathPal) || !Directory.Exists(mBaseLtPathPal))
                {
                    m_Error = Error.BadParam;
                    return;
                }
                flag1 = searchAcadSupportPath(false, ref mRegVerList, ref mRegPalPathList, ref mRegCuiPathList, ref mRegCurVer);
                flag2 = searchAcadSupportPath(true, ref mLtVerList, ref mLtPalPathList, ref mLtCuiPathList, ref mLtCurVer);
            }
            else if (m_Mode == Mode.BricsInstall || m_Mode == Mode.BricsUnInstall)
            {
                this.Text = "BricsCAD ツールパレット登録";
                labelTitle.Text = "ツールパレットを配置するBricsCADのバージョンを選択してください。";
                mCadName = "BricsCAD";
                mBaseRegPathPal = param[2];
                mBaseRegPathCui = param[3];
                if (!Directory.Exists(mBaseRegPathPal) || !Directory.Exists(mBaseRegPathCui))
                {
                    m_Error = Error.BadParam;
                    return;
                }
                // Only the Brics install adds the executable's directory to the user PATH;
                // uninstall leaves PATH as it is.
                if (m_Mode == Mode.BricsInstall) SetPath(param[0]);
                // The Brics search has no LT call, so flag2 stays false and the LT lists stay
                // empty.
                flag1 = searchBricsSupportPath(false, ref mRegVerList, ref mRegPalPathList, ref mRegCuiPathList, ref mRegCurVer);
            }
            if (flag1 || flag2)
            {
                // One checkbox per release found across both searches, all checked by default.
                int chkCount = mRegVerList.Count + mLtVerList.Count;
                int chkNum;

                for (int i = 0; i < chkCount; i++)
                {
                    mCheckBoxList.Add(new CheckBox());
                }

                // Layout stays suspended while the checkboxes are created and placed, and resumes
                // only after the buttons and client size are set.
                SuspendLayout();
                for (int i = 0; i < chkCount; i++)
                {
                    mCheckBoxList[i].AutoSize = true;
                    mCheckBoxList[i].Checked = true;
                    mCheckBoxList[i].CheckState = System.Windows.Forms.CheckState.Checked;
                    // Checkboxes stack 22 pixels apart from y = 64. With three releases they sit
                    // at 64, 86 and 108, over the designer position of the buttons, until the
                    // buttons are moved below them.
                    mCheckBoxList[i].Location = new System.Drawing.Point(25, 64 + 22 * i);
                    mCheckBoxList[i].Name = "checkBox" + i;
                    mCheckBoxList[i].Size = new System.Drawing.Size(44, 16);
                    mCheckBoxList[i].TabIndex = i + 1;
                    mCheckBoxList[i].Text = "Rxx";
                    mCheckBoxList[i].UseVisualStyleBackColor = true;
                    Controls.Add(mCheckBoxList[i]);
                }
                // chkNum keeps counting across both loops, so LT entries follow the regular ones
                // in the checkbox order and in the merged path lists.
                chkNum = 0;
                for (int i = 0; i < mRegVerList.Count; i++, chkNum++)
                {
                    mCheckBoxList[chkNum].Text = mRegVerList[i];
                    // The current release is only highlighted; it is checked like the others and
                    // keeps its registry order.
                    if (i == mRegCurVer)
                    {
                        mCheckBoxList[chkNum].ForeColor = Color.Red;
                    }
                    mPalPathList.Add(mRegPalPathList[i]);
                    mCuiPathList.Add(mRegCuiPathList[i]);
                    mLtFlagList.Add(false);
                }
                for (int i = 0; i < mLtVerList.Count; i++, chkNum++)
                {
                    mCheckBoxList[chkNum].Text = mLtVerList[i];
                    if (i == mLtCurVer)
                    {
                        mCheckBoxList[chkNum].ForeColor = Color.Red;
                    }
                    mPalPathList.Add(mLtPalPathList[i]);
                    mCuiPathList.Add(mLtCuiPathList[i]);
                    mLtFlagList.Add(true);
                }
                // Reached only when a search added at least one entry, so chkNum - 1 is the last
                // checkbox.
                buttonArranged.Location = new Point(79, mCheckBoxList[chkNum - 1].Location.Y + 30);
                // The buttons sit 30 pixels below the last checkbox and the client area ends 35
                // pixels below the buttons. A last checkbox at 108 gives buttons at 138 and a
                // client height of 173.
                buttonCancel.Location = new Point(176, mCheckBoxList[chkNum - 1].Location.Y + 30);
                ClientSize = new System.Drawing.Size(332, buttonCancel.Location.Y + 35);
                ResumeLayout(false);
            }
            else
            {
                // Neither search completed a release, either because the root key is missing or
                // because the first release failed part-way.
                m_Error = Error.NotFound;
            }
        }

        /// <summary>
        /// Runs once the form is displayed. An error disables OK and hides the checkboxes, leaving
        /// only Cancel. The uninstall modes do their work here at once, over every release found,
        /// and then close; the install modes wait for the OK button.
        /// </summary>
        private void Form1_Shown(object sender, EventArgs e)
        {
            if (m_Error != Error.None)
            {
                for (int i = 0; i < mCheckBoxList.Count; i++)
                {
                    mCheckBoxList[i].Visible = false;
                }
                buttonArranged.Enabled = false;
                label1.Visible = false;
            }
            if (m_Error == Error.BadParam)
            {
                labelTitle.Text = "起動パラメータが不正です。";
            }
            else if (m_Error == Error.NotFound)
            {
                // In the Brics modes a missing installation closes the form without waiting for
                // the user.
                if (m_Mode == Mode.BricsInstall || m_Mode == Mode.BricsUnInstall) Close();
                labelTitle.Text = mCadName + "はインストールされていません。";
            }
            else if (m_Mode == Mode.AcadUnInstall)
            {
                // Every release found, regular and LT, is processed regardless of the checkboxes.
                // The files the source tree would have copied are deleted, then the palette entry
                // is removed from that release's catalog.
                for(int i=0; i<mRegPalPathList.Count; i++)
                {
                    RemoveFile(mBaseRegPathPal, mRegPalPathList[i]);
                    xmlAcadRemovePal(mRegPalPathList[i] + @"\AcTpCatalog.atc");
                }

                for (int i = 0; i < mLtPalPathList.Count; i++)
                {
                    RemoveFile(mBaseLtPathPal, mLtPalPathList[i]);
                    xmlAcadRemovePal(mLtPalPathList[i] + @"\AcTpCatalog.atc");
                }
                Close();
            }
            else if (m_Mode == Mode.BricsUnInstall)
            {
                // The tool is first taken out of the shared palette file. xmlBricsRemovePal2
                // returns true only if the palette then holds no tools; in that case all copied
                // files and the palette's catalog entry are removed. Otherwise the other copied
                // files are deleted and the palette file is kept for the tools still in it.
                for (int i = 0; i < mRegPalPathList.Count; i++)
                {
                    if (xmlBricsRemovePal2(mPalPathList[i] + @"\Palettes\マイクロアーツ_FF24AC0F-03F9-4C60-B95F-7AC2A104AB74.btc", mBaseRegPathPal + @"\Palettes\マイクロアーツ_FF24AC0F-03F9-4C60-B95F-7AC2A104AB74.btc"))
                    {
                        RemoveFile(mBaseRegPathPal, mRegPalPathList[i]);
                        xmlBricsRemovePal(mRegPalPathList[i] + @"\BcTpCatalog.btc");
                    }
                    else
                    {
                        RemoveFile(mBaseRegPathPal, mRegPalPathList[i], @"マイクロアーツ_FF24AC0F-03F9-4C60-B95F-7AC2A104AB74.btc");
                    }
                    // The menu follows the same rule: QuabeTia.cui sits beside the release's main
                    // CUI file. It is deleted and unregistered from the main CUI only when its
                    // ribbon row has no buttons left.
                    if (xmlBricsRemoveCuiMarts2(Path.GetDirectoryName(mCuiPathList[i]) + @"\QuabeTia.cui", mBaseRegPathCui + @"\diff.cui"))
                    {
                        File.Delete(Path.GetDirectoryName(mCuiPathList[i]) + @"\QuabeTia.cui");
                        xmlBricsRemoveCuiMarts(mRegCuiPathList[i], Path.GetDirectoryName(mCuiPathList[i]) + @"\QuabeTia.cui");
                    }
                }
                Close();
            }
        }

        /// <summary>
        /// Applies the install to each checked release, using index i across the checkbox, path and
        /// LT-flag lists, and then closes even if nothing was checked.
        /// </summary>
        private void buttonArranged_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < mCheckBoxList.Count; i++)
            {
                if (mCheckBoxList[i].Checked)
                {
                    if(m_Mode == Mode.AcadInstall)
                    {
                        // LT releases copy from the LT source directory. Both branches overwrite
                        // existing files and then merge the matching fragment next to the source
                        // directory, e.g. source C:\src\pal gives C:\src\pal_diff.atc.
                        if (mLtFlagList[i])
                        {
                            CopyDirectory(mBaseLtPathPal, mPalPathList[i], true);
                            xmlAcadMergePal(mPalPathList[i] + @"\AcTpCatalog.atc", mBaseLtPathPal + @"_diff.atc");
                        }
                        else
                        {
                            CopyDirectory(mBaseRegPathPal, mPalPathList[i], true);
                            xmlAcadMergePal(mPalPathList[i] + @"\AcTpCatalog.atc", mBaseRegPathPal + @"_diff.atc");
                        }
                    }
                    else if (m_Mode == Mode.BricsInstall && !mLtFlagList[i])
                    {
                        // If the palette file already exists, files are copied only where missing,
                        // so the existing palette file is kept, and just the tool from the source
                        // palette is merged into it. Otherwise everything is copied with overwrite
                        // and the palettes of the _diff.btc fragment are added to the catalog.
                        if (File.Exists(mPalPathList[i] + @"\Palettes\マイクロアーツ_FF24AC0F-03F9-4C60-B95F-7AC2A104AB74.btc"))
                        {
                            CopyDirectory(mBaseRegPathPal, mPalPathList[i], false);
                            xmlBricsMergePal2(mPalPathList[i] + @"\Palettes\マイクロアーツ_FF24AC0F-03F9-4C60-B95F-7AC2A104AB74.btc", mBaseRegPathPal + @"\Palettes\マイクロアーツ_FF24AC0F-03F9-4C60-B95F-7AC2A104AB74.btc");
                        }
                        else
                        {
                            CopyDirectory(mBaseRegPathPal, mPalPathList[i], true);
                            xmlBricsMergePal(mPalPathList[i] + @"\BcTpCatalog.btc", mBaseRegPathPal + @"_diff.btc");
                        }
                        // QuabeTia.cui lives in the main CUI file's folder. If it exists, only the
                        // macro and button from diff.cui are merged in. If not, diff.cui is copied
                        // under that name and then registered in the main CUI as a partial menu
                        // with a ribbon tab reference.
                        if (File.Exists(Path.GetDirectoryName(mCuiPathList[i]) + @"\QuabeTia.cui"))
                        {
                            xmlBricsMergeCuiMarts2(Path.GetDirectoryName(mCuiPathList[i]) + @"\QuabeTia.cui", mBaseRegPathCui + @"\diff.cui");
                        }
                        else
                        {
                            File.Copy(mBaseRegPathCui + @"\diff.cui", Path.GetDirectoryName(mCuiPathList[i]) + @"\QuabeTia.cui", true);
                            xmlBricsMergeCuiMarts(mCuiPathList[i], Path.GetDirectoryName(mCuiPathList[i]) + @"\QuabeTia.cui");
                        }
                    }
                }
            }
            Close();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Walks HKCU\Software\Autodesk\AutoCAD[ LT]\&lt;release&gt;\&lt;CurVer&gt; for each
        /// installed release. A missing key or value throws NullReferenceException or
        /// ArgumentNullException, which ends the scan there and drops the release read in part, so
        /// the lists stay index-aligned. The return value tells whether at least one release was
        /// read completely.
        /// </summary>
        private bool searchAcadSupportPath(Boolean LT, ref List<string> VerList, ref List<string> PalPathList, ref List<string> CuiPathList, ref int CurVer)
        {
            Boolean flag = false;
            string subkey;
            RegistryKey RegKey1;
            RegistryKey RegKey2;
            RegistryKey RegKey3;
            RegistryKey RegKey4;
            RegistryKey RegKey5;
            string s1;
            string s2;
            string s3;
            string s4;

            if (LT) subkey = @"Software\Autodesk\AutoCAD LT";
            else subkey = @"Software\Autodesk\AutoCAD";
            try
            {
                // OpenSubKey returns null for an absent key, so a missing product key raises
                // NullReferenceException on the next line and the method returns false with empty
                // lists.
                RegKey1 = Registry.CurrentUser.OpenSubKey(subkey);
                s1 = (string)RegKey1.GetValue("CurVer");

                string[] subKeys = RegKey1.GetSubKeyNames();
                foreach (string readSubKey in subKeys)
                {
                    // VerList.Count is read before this release is added, so CurVer becomes the
                    // index the entry is about to take.
                    if (s1 == readSubKey)
                    {
                        CurVer = VerList.Count;
                    }
                    RegKey2 = RegKey1.OpenSubKey(readSubKey);
                    s2 = (string)RegKey2.GetValue("CurVer");

                    // Each release key names its current sub-version in its own CurVer value; that
                    // subkey holds the per-user settings read below.
                    RegKey3 = RegKey2.OpenSubKey(s2);
                    // RegistryKey.Name is the full path beginning with HKEY_CURRENT_USER\, which
                    // is 18 characters. Substring(18) leaves the relative path, e.g.
                    // HKEY_CURRENT_USER\Software\X\R1\V1 becomes Software\X\R1\V1, and that path
                    // is then opened under HKEY_LOCAL_MACHINE for the product name.
                    subkey = RegKey3.Name.Substring(18);

                    RegKey5 = Registry.LocalMachine.OpenSubKey(subkey);
                    s3 = (string)RegKey5.GetValue("ProductName");
                    // VerList grows before PalPathList, so a failure between the two leaves
                    // VerList one longer; the catch trims it back to PalPathList.Count.
                    VerList.Add(s3);
                    RegKey5.Close();

                    // The default value of the Profiles key names the current profile, and its
                    // General subkey holds the palette path. Environment variables in that path
                    // are expanded first, then the %RoamableRootFolder% token is replaced with
                    // this release's roamable folder.
                    s2 = (string)RegKey3.GetValue("RoamableRootFolder");
                    RegKey4 = RegKey3.OpenSubKey(@"Profiles");
                    s4 = (string)RegKey4.GetValue("");
                    RegKey5 = RegKey4.OpenSubKey(s4 + @"\General");
                    s3 = Environment.ExpandEnvironmentVariables((string)RegKey5.GetValue("ToolPalettePath"));
                    s3 = s3.Replace("%RoamableRootFolder%", s2);
                    PalPathList.Add(s3);
                    // The empty string keeps CuiPathList the same length as the other lists for
                    // the merged view built in the constructor.
                    CuiPathList.Add("");
                    RegKey5.Close();
                    RegKey4.Close();
                    RegKey3.Close();
                    RegKey2.Close();
                    flag = true;
                }
                RegKey1.Close();
            }
            catch (System.Exception e) when (e is System.NullReferenceException || e is System.ArgumentNullException)
            {
                // Other exception types are not caught here and leave the method, and with it the
                // constructor.
                VerList.RemoveRange(PalPathList.Count, VerList.Count - PalPathList.Count);
            }
            return flag;
        }

        /// <summary>
        /// Same walk for BricsCAD under HKCU\Software\Bricsys\BricsCAD, also resolving the CUI file
        /// from the current profile's Config key. A missing key or value ends the scan as a
        /// NullReferenceException or ArgumentNullException, dropping the version read in part.
        /// </summary>
        private bool searchBricsSupportPath(Boolean LT, ref List<string> VerList, ref List<string> PalPathList, ref List<string> CuiPathList, ref int CurVer)
        {
            Boolean flag = false;
            string subkey;
            RegistryKey RegKey1;
            RegistryKey RegKey2;
            RegistryKey RegKey3;
            RegistryKey RegKey4;
            RegistryKey RegKey5;
            RegistryKey RegKey6;
            string s1;
            string s2;
            string s3;
            string s4;

            subkey = @"Software\Bricsys\BricsCAD";
            try
            {
                RegKey1 = Registry.CurrentUser.OpenSubKey(subkey);
                // Value names here are CURVER, FullVersion, CurProfile and SRCHPATH, and the
                // display text comes from the version key itself rather than from
                // HKEY_LOCAL_MACHINE.
                s1 = (string)RegKey1.GetValue("CURVER");

                string[] subKeys = RegKey1.GetSubKeyNames();
                foreach (string readSubKey in subKeys)
                {
                    if (s1 == readSubKey)
                    {
                        // As in the Acad search, this is the index the entry will take.
                        CurVer = VerList.Count;
                    }
                    RegKey2 = RegKey1.OpenSubKey(readSubKey);
                    s2 = (string)RegKey2.GetValue("CURVER");

                    RegKey3 = RegKey2.OpenSubKey(s2);
                    s3 = (string)RegKey3.GetValue("FullVersion");
                    // VerList grows first, then PalPathList, then CuiPathList. The catch trims the
                    // first two to CuiPathList.Count, the number of fully read versions.
                    VerList.Add(s3);

                    RegKey4 = RegKey3.OpenSubKey(@"Settings");
                    s2 = (string)RegKey4.GetValue("RoamableRootFolder");

                    RegKey5 = RegKey3.OpenSubKey(@"Profiles");
                    s4 = (string)RegKey5.GetValue("CurProfile");
                    RegKey6 = RegKey5.OpenSubKey(s4 + @"\Config");
                    string[] s5;
                    string s6;
                    string s7;
                    // SRCHPATH is split on semicolons into search folders. A missing value makes
                    // ExpandEnvironmentVariables throw ArgumentNullException, which ends the scan
                    // through the catch.
                    s5 = Environment.ExpandEnvironmentVariables((string)RegKey6.GetValue("SRCHPATH")).Split(';');
                    s6= Environment.ExpandEnvironmentVariables((string)RegKey6.GetValue("ToolPalettePath"));
                    // A value with no directory part is looked up in each search folder in order,
                    // and the first existing file wins. For value X and folders A;B, A\X is tried,
                    // then B\X; if neither exists, the bare name is kept. A value with a directory
                    // part only has %RoamableRootFolder% replaced.
                    if (Path.GetDirectoryName(s6).Length == 0)
                    {
                        foreach (string s9 in s5)
                        {
                            if (File.Exists(s9 + "\\" + s6))
                            {
                                s6 = s9 + "\\" + s6;
                                break;
                            }
                        }

                    }
                    else
                    {
                        s6 = s6.Replace("%RoamableRootFolder%", s2);
                    }
                    PalPathList.Add(s6);
                    // The CUI file is resolved the same way. Its folder is where QuabeTia.cui is
                    // looked for and placed during install and uninstall.
                    s7 = Environment.ExpandEnvironmentVariables((string)RegKey6.GetValue("CuiFile"));
                    if (Path.GetDirectoryName(s7).Length == 0)
                    {
                        foreach (string s9 in s5)
                        {
                            if (File.Exists(s9 + "\\" + s7))
                            {
                                s7 = s9 + "\\" + s7;
                                break;
                            }
                        }
                    }
                    else
                    {
                        s7 = s7.Replace("%RoamableRootFolder%", s2);
                    }
                    CuiPathList.Add(s7);
                    RegKey4.Close();
                    RegKey6.Close();
                    RegKey5.Close();
                    RegKey3.Close();
                    RegKey2.Close();
                    flag = true;
                }
                RegKey1.Close();
            }
            catch (System.Exception e) when (e is System.NullReferenceException || e is System.ArgumentNullException)
            {
                // Other exception types are not caught and leave the method.
                VerList.RemoveRange(CuiPathList.Count, VerList.Count - CuiPathList.Count);
                PalPathList.RemoveRange(CuiPathList.Count, PalPathList.Count - CuiPathList.Count);
            }
            return flag;
        }

        /// <summary>
        /// Merges the palettes of diffFile into the catalog targetFile unless a palette with the
        /// fixed ItemName is already present, so a repeated install leaves the catalog unchanged.
        /// Before writing, the old file is renamed with a 14-digit timestamp suffix as a backup.
        /// Any exception, such as a missing file or element, is swallowed and no message is shown.
        /// </summary>
        private void xmlAcadMergePal(string targetFile, string diffFile)
        {
            try
            {
                Boolean flag = false;
                XDocument doc1 = XDocument.Load(targetFile);
                foreach (XElement node1 in doc1.Element("Catalog").Element("Palettes").Elements("Palette"))
                {
                    if (node1.Element("Properties").Element("ItemName").Value == "フォーマット変換")
                    {
                        flag = true;
                        break;
                    }
                }
                if (flag == false)
                {
                    XDocument doc2 = XDocument.Load(diffFile);
                    foreach (XElement node2 in doc2.Element("Catalog").Element("Palettes").Elements("Palette"))
                    {
                        // Adding an element that already belongs to doc2 adds a copy, so doc2 is
                        // not changed during the loop.
                        doc1.Element("Catalog").Element("Palettes").Add(node2);
                    }
                    // File.Move throws if a backup with the same name already exists; the catch
                    // then skips the save and the target keeps its old content.
                    string f = targetFile + DateTime.Now.ToString("yyyyMMddHHmmss");
                    File.Move(targetFile, f);
                    doc1.Save(targetFile);
                }
            }
            catch (System.Exception)
            {
                //Nothing
            }
        }

        /// <summary>
        /// Same merge and backup as xmlAcadMergePal for the Brics catalog, where ItemName is a
        /// direct child of Palette rather than under Properties.
        /// </summary>
        private void xmlBricsMergePal(string targetFile, string diffFile)
        {
            try
            {
                Boolean flag = false;
                XDocument doc1 = XDocument.Load(targetFile);
                foreach (XElement node1 in doc1.Element("Catalog").Element("Palettes").Elements("Palette"))
                {
                    if (node1.Element("ItemName").Value == "マイクロアーツ")
                    {
                        flag = true;
                        break;
                    }
                }
                if (flag == false)
                {
                    XDocument doc2 = XDocument.Load(diffFile);
                    foreach (XElement node2 in doc2.Element("Catalog").Element("Palettes").Elements("Palette"))
                    {
                        doc1.Element("Catalog").Element("Palettes").Add(node2);
                    }
                    string f = targetFile + DateTime.Now.ToString("yyyyMMddHHmmss");
                    File.Move(targetFile, f);
                    doc1.Save(targetFile);
                }
            }
            catch (System.Exception)
            {
                //Nothing
            }
        }

        /// <summary>
        /// Adds the first Tool of the source palette and its first ToolOrder entry to the target
        /// palette, unless a tool with the same ItemName is already there. Unlike the catalog
        /// merges, it saves in place without a backup.
        /// </summary>
        private void xmlBricsMergePal2(string targetFile, string diffFile)
        {
            try
            {
                XDocument doc2 = XDocument.Load(diffFile);
                XElement doc2Node1 = doc2.Element("Palette").Element("Tools").Element("Tool");
                XElement doc2Node2 = doc2.Element("Palette").Element("PaletteUI").Element("ToolOrder").Element("Tool");
                Boolean flag;

                flag = false;
                XDocument doc1 = XDocument.Load(targetFile);
                foreach (XElement node1 in doc1.Element("Palette").Element("Tools").Elements("Tool"))
                {
                    if (node1.Element("Properties").Element("ItemName").Value == doc2Node1.Element("Properties").Element("ItemName").Value)
                    {
                        flag = true;
                        break;
                    }
                }
                if (flag == false)
                {
                    doc1.Element("Palette").Element("Tools").Add(doc2Node1);
                    // The tool and its ToolOrder entry are added together, and xmlBricsRemovePal2
                    // removes them as a pair.
                    doc1.Element("Palette").Element("PaletteUI").Element("ToolOrder").Add(doc2Node2);
                    doc1.Save(targetFile);
                }
            }
            catch (System.Exception)
            {
                //Nothing
            }
        }

        /// <summary>
        /// Merges parts of diffFile into targetFile. Menu groups and macro groups are matched by
        /// Name, macros by UID, ribbon panels by UID and Text, and buttons by MenuMacroID. Only
        /// missing macros and buttons are added, and only inside groups and panels the target
        /// already has; each added macro gets its Image ID set to imagePath. The file is backed up
        /// and saved only if something was added.
        /// </summary>
        private void xmlBricsMergeCui(string targetFile, string diffFile, string imagePath)
        {
            try
            {
                Boolean flag1 = false;
                XDocument doc1 = XDocument.Load(targetFile);
                XDocument doc2 = XDocument.Load(diffFile);
                var doc1Ele1 = doc1.Element("CustSection").Elements("MenuGroup");
                foreach (XElement e1 in doc2.Element("CustSection").Elements("MenuGroup"))
                {
                    foreach (XElement n1 in doc1Ele1)
                    {
                        if (e1.Attribute("Name").Value == n1.Attribute("Name").Value)
                        {
                            var doc1Ele2 = n1.Elements("MacroGroup");
                            foreach (XElement e2 in e1.Elements("MacroGroup"))
                            {
                                foreach (XElement n2 in doc1Ele2)
                                {
                                    if (e2.Attribute("Name").Value == n2.Attribute("Name").Value)
                                    {
                                        var doc1Ele3 = n2.Elements("MenuMacro");
                                        foreach (XElement e3 in e2.Elements("MenuMacro"))
                                        {
                                            // flag2 records whether this one macro already exists;
                                            // flag1 records whether the document changed at all.
                                            Boolean flag2 = false;
                                            foreach (XElement n3 in doc1Ele3)
                                            {
                                                if (e3.Attribute("UID").Value == n3.Attribute("UID").Value)
                                                {
                                                    flag2 = true;
                                                    break;
                                                }
                                            }
                                            if (flag2 == false)
                                            {
                                                // The ID is rewritten on the doc2 element before it
                                                // is added, so the copy placed in doc1 carries
                                                // imagePath.
                                                e3.Element("Macro").Element("Image").Attribute("ID").Value = imagePath;
                                                n2.Add(e3);
                                                flag1 = true;
                                            }
                                        }
                                    }
                                }
                            }
                            var doc1Ele4 = n1.Element("MenuRoot").Element("RibbonRoot").Element("RibbonPanelSourceCollection").Elements("RibbonPanelSource");
                            foreach (XElement e4 in e1.Element("MenuRoot").Element("RibbonRoot").Element("RibbonPanelSourceCollection").Elements("RibbonPanelSource"))
                            {
                                foreach (XElement n4 in doc1Ele4)
                                {
                                    // A panel counts as the same only when both UID and Text are
                                    // equal.
                                    if (e4.Attribute("UID").Value == n4.Attribute("UID").Value && e4.Attribute("Text").Value == n4.Attribute("Text").Value)
                                    {
                                        var doc1Ele5 = n4.Element("RibbonRow").Elements("RibbonCommandButton");
                                        foreach (XElement e5 in e4.Element("RibbonRow").Elements("RibbonCommandButton"))
                                        {
                                            Boolean flag2 = false;
                                            foreach (XElement n5 in doc1Ele5)
                                            {
                                                if (e5.Attribute("MenuMacroID").Value == n5.Attribute("MenuMacroID").Value)
                                                {
                                                    flag2 = true;
                                                    break;
                                                }
                                            }
                                            if (flag2 == false)
                                            {
                                                n4.Element("RibbonRow").Add(e5);
                                                flag1 = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                if (flag1 == true)
                {
                    string f = targetFile + DateTime.Now.ToString("yyyyMMddHHmmss");
                    File.Move(targetFile, f);
                    doc1.Save(targetFile);
                }
            }
            catch (System.Exception)
            {
                //Nothing
            }
        }

        /// <summary>
        /// Registers diffFile as a partial menu in the main CUI file targetFile and adds a QUABETIA
        /// ribbon tab reference to each workspace. Each step skips what already exists, so a second
        /// run writes nothing; the file is backed up and saved only if a step added something.
        /// </summary>
        private void xmlBricsMergeCuiMarts(string targetFile, string diffFile)
        {
            try
            {
                Boolean flag2;
                Boolean flag1 = false;
                XDocument doc1 = XDocument.Load(targetFile);
                flag2 = false;
                foreach (XElement node1 in doc1.Element("CustSection").Element("Header").Element("CommonConfiguration").Element("CommonItems").Elements("PartialMenuFile"))
                {
                    // The comparison is on the exact path string, so the same file written with
                    // different case or separators counts as new.
                    if (node1.Value == diffFile)
                    {
                        flag2 = true;
                        break;
                    }
                }
                if (flag2 == false)
                {
                    XElement node1 = new XElement("PartialMenuFile");
                    node1.Value = diffFile;
                    doc1.Element("CustSection").Element("Header").Element("CommonConfiguration").Element("CommonItems").Add(node1);
                    flag1 = true;
                }
                // Each workspace is checked separately, so a workspace lacking the reference gets
                // one even if others already have it.
                foreach (XElement node1 in doc1.Element("CustSection").Element("Header").Element("WorkspaceRoot").Elements("Workspace"))
                {
                    flag2 = false;
                    foreach (XElement node2 in node1.Element("WSRibbonRoot").Elements("WSRibbonTabSourceReference"))
                    {
                        if (node2.Attribute("MenuGroup").Value == "QUABETIA" && node2.Attribute("TabId").Value == "rtQuabeTia")
                        {
                            flag2 = true;
                            break;
                        }
                    }
                    if (flag2 == false)
                    {
                        XElement node2 = new XElement("WSRibbonTabSourceReference");
                        node2.SetAttributeValue("MenuGroup", "QUABETIA");
                        node2.SetAttributeValue("TabId", "rtQuabeTia");
                        node1.Element("WSRibbonRoot").Add(node2);
                        flag1 = true;
                    }
                }
                if (flag1 == true)
                {
                    string f = targetFile + DateTime.Now.ToString("yyyyMMddHHmmss");
                    File.Move(targetFile, f);
                    doc1.Save(targetFile);
                }
            }
            catch (System.Exception)
            {
                //Nothing
            }
        }

        /// <summary>
        /// Adds the first macro and the first ribbon button of diffFile to an existing
        /// QuabeTia.cui, unless a macro with the same UID is already there. Only the first element
        /// of each kind is looked at, in both files, and the file is saved in place without a
        /// backup.
        /// </summary>
        private void xmlBricsMergeCuiMarts2(string targetFile, string diffFile)
        {
            try
            {
                XDocument doc2 = XDocument.Load(diffFile);
                XElement doc2Node1 = doc2.Element("CustSection").Element("MenuGroup").Element("MacroGroup").Element("MenuMacro");
                XElement doc2Node2 = doc2.Element("CustSection").Element("MenuGroup").Element("MenuRoot").Element("RibbonRoot").Element("RibbonPanelSourceCollection").Element("RibbonPanelSource").Element("RibbonRow").Element("RibbonCommandButton");
                Boolean flag = false;
                XDocument doc1 = XDocument.Load(targetFile);
                foreach (XElement node1 in doc1.Element("CustSection").Element("MenuGroup").Element("MacroGroup").Elements("MenuMacro"))
                {
                    if (node1.Attribute("UID").Value == doc2Node1.Attribute("UID").Value)
                    {
                        flag = true;
                        break;
                    }
                }
                if (flag == false)
                {
                    doc1.Element("CustSection").Element("MenuGroup").Element("MacroGroup").Add(doc2Node1);
                    doc1.Element("CustSection").Element("MenuGroup").Element("MenuRoot").Element("RibbonRoot").Element("RibbonPanelSourceCollection").Element("RibbonPanelSource").Element("RibbonRow").Add(doc2Node2);
                    doc1.Save(targetFile);
                }
            }
            catch (System.Exception)
            {
                //Nothing
            }
        }

        /// <summary>
        /// Removes the first palette with the fixed ItemName from the catalog. With no match the
        /// file is left untouched; otherwise it is backed up with a timestamp suffix and saved.
        /// </summary>
        private void xmlAcadRemovePal(string targetFile)
        {
            try
            {
                Boolean flag = false;
                XDocument doc = XDocument.Load(targetFile);
                foreach (XElement node in doc.Element("Catalog").Element("Palettes").Elements("Palette"))
                {
                    if (node.Element("Properties").Element("ItemName").Value == "フォーマット変換")
                    {
                        // The loop breaks right after Remove, so it does not go on over the
                        // collection it has just changed.
                        node.Remove();
                        flag = true;
                        break;
                    }
                }
                if (flag == true)
                {
                    string f = targetFile + DateTime.Now.ToString("yyyyMMddHHmmss");
                    File.Move(targetFile, f);
                    doc.Save(targetFile);
                }
            }
            catch (System.Exception)
            {
                //Nothing
            }
        }

        /// <summary>
        /// Brics counterpart of xmlAcadRemovePal, matching ItemName as a direct child of Palette.
        /// </summary>
        private void xmlBricsRemovePal(string targetFile)
        {
            try
            {
                Boolean flag = false;
                XDocument doc = XDocument.Load(targetFile);
                foreach (XElement node in doc.Element("Catalog").Element("Palettes").Elements("Palette"))
                {
                    if (node.Element("ItemName").Value == "マイクロアーツ")
                    {
                        node.Remove();
                        flag = true;
                        break;
                    }
                }
                if (flag == true)
                {
                    string f = targetFile + DateTime.Now.ToString("yyyyMMddHHmmss");
                    File.Move(targetFile, f);
                    doc.Save(targetFile);
                }
            }
            catch (System.Exception)
            {
                //Nothing
            }
        }

        /// <summary>
        /// Removes from the target palette the tool whose ItemName matches the source's first tool
        /// and the ToolOrder entry whose ID matches the source's first one. Returns true only if
        /// something was removed and no Tool remains, which tells the caller the whole palette can
        /// go. Any exception, including a missing file, returns false.
        /// </summary>
        private Boolean xmlBricsRemovePal2(string targetFile, string diffFile)
        {
            Boolean flag1 = false;
            try
            {
                XDocument doc2 = XDocument.Load(diffFile);
                XElement doc2Node1 = doc2.Element("Palette").Element("Tools").Element("Tool");
                XElement doc2Node2 = doc2.Element("Palette").Element("PaletteUI").Element("ToolOrder").Element("Tool");
                Boolean flag2;

                XDocument doc1 = XDocument.Load(targetFile);
                var doc1Ele1 = doc1.Element("Palette").Element("Tools").Elements("Tool");
                flag2 = false;
                foreach (XElement node1 in doc1Ele1)
                {
                    if (node1.Element("Properties").Element("ItemName").Value == doc2Node1.Element("Properties").Element("ItemName").Value)
                    {
                        node1.Remove();
                        flag2 = true;
                        break;
                    }
                }

                var doc1Ele2 = doc1.Element("Palette").Element("PaletteUI").Element("ToolOrder").Elements("Tool");
                foreach (XElement node2 in doc1Ele2)
                {
                    if (node2.Attribute("ID").Value == doc2Node2.Attribute("ID").Value)
                    {
                        node2.Remove();
                        flag2 = true;
                        break;
                    }
                }

                if (flag2 == true)
                {
                    doc1.Save(targetFile);
                    // doc1Ele1 is a deferred query, so Count() reads the Tools element again after
                    // the removal; a palette that held only this tool gives 0 and returns true.
                    flag1 = doc1Ele1.Count() == 0;
                }
            }
            catch (System.Exception)
            {
                //Nothing
            }
            return flag1;
        }

        /// <summary>
        /// Reverse of xmlBricsMergeCui. It uses the same Name, UID and Text matching and removes
        /// every macro and button of the target that has a counterpart in diffFile. If anything was
        /// removed, the file is backed up and saved.
        /// </summary>
        private void xmlBricsRemoveCui(string targetFile, string diffFile)
        {
            try
            {
                Boolean flag1 = false;
                XDocument doc1 = XDocument.Load(targetFile);
                XDocument doc2 = XDocument.Load(diffFile);
                var doc1Ele1 = doc1.Element("CustSection").Elements("MenuGroup");
                foreach (XElement e1 in doc2.Element("CustSection").Elements("MenuGroup"))
                {
                    foreach (XElement n1 in doc1Ele1)
                    {
                        if (e1.Attribute("Name").Value == n1.Attribute("Name").Value)
                        {
                            var doc2Ele2 = n1.Elements("MacroGroup");
                            foreach (XElement e2 in e1.Elements("MacroGroup"))
                            {
                                foreach (XElement n2 in doc2Ele2)
                                {
                                    if (e2.Attribute("Name").Value == n2.Attribute("Name").Value)
                                    {
                                        var doc1Ele3 = n2.Elements("MenuMacro");
                                        foreach (XElement e3 in e2.Elements("MenuMacro"))
                                        {
                                            foreach (XElement n3 in doc1Ele3)
                                            {
                                                if (e3.Attribute("UID").Value == n3.Attribute("UID").Value)
                                                {
                                                    n3.Remove();
                                                    flag1 = true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            var doc1Ele4 = n1.Element("MenuRoot").Element("RibbonRoot").Element("RibbonPanelSourceCollection").Elements("RibbonPanelSource");
                            foreach (XElement e4 in e1.Element("MenuRoot").Element("RibbonRoot").Element("RibbonPanelSourceCollection").Elements("RibbonPanelSource"))
                            {
                                foreach (XElement n4 in doc1Ele4)
                                {
                                    if (e4.Attribute("UID").Value == n4.Attribute("UID").Value && e4.Attribute("Text").Value == n4.Attribute("Text").Value)
                                    {
                                        var doc1Ele5 = n4.Element("RibbonRow").Elements("RibbonCommandButton");
                                        foreach (XElement e5 in e4.Element("RibbonRow").Elements("RibbonCommandButton"))
                                        {
                                            foreach (XElement n5 in doc1Ele5)
                                            {
                                                if (e5.Attribute("MenuMacroID").Value == n5.Attribute("MenuMacroID").Value)
                                                {
                                                    n5.Remove();
                                                    flag1 = true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                if (flag1 == true)
                {
                    string f = targetFile + DateTime.Now.ToString("yyyyMMddHHmmss");
                    File.Move(targetFile, f);
                    doc1.Save(targetFile);
                }
            }
            catch (System.Exception)
            {
                //Nothing
            }
        }

        /// <summary>
        /// Undoes xmlBricsMergeCuiMarts: removes the PartialMenuFile entry equal to diffFile and,
        /// in each workspace, the first QUABETIA tab reference. The file is backed up and saved if
        /// either was found.
        /// </summary>
        private void xmlBricsRemoveCuiMarts(string targetFile, string diffFile)
        {
            try
            {
                Boolean flag = false;
                XDocument doc = XDocument.Load(targetFile);
                foreach (XElement node1 in doc.Element("CustSection").Element("Header").Element("CommonConfiguration").Element("CommonItems").Elements("PartialMenuFile"))
                {
                    if (node1.Value == diffFile)
                    {
                        node1.Remove();
                        flag = true;
                        break;
                    }
                }
                foreach (XElement node1 in doc.Element("CustSection").Element("Header").Element("WorkspaceRoot").Elements("Workspace"))
                {
                    foreach (XElement node2 in node1.Element("WSRibbonRoot").Elements("WSRibbonTabSourceReference"))
                    {
                        if (node2.Attribute("MenuGroup").Value == "QUABETIA" && node2.Attribute("TabId").Value == "rtQuabeTia")
                        {
                            node2.Remove();
                            flag = true;
                            break;
                        }
                    }
                }
                if (flag == true)
                {
                    string f = targetFile + DateTime.Now.ToString("yyyyMMddHHmmss");
                    File.Move(targetFile, f);
                    doc.Save(targetFile);
                }
            }
            catch (System.Exception)
            {
                //Nothing
            }
        }

        /// <summary>
        /// Removes from QuabeTia.cui the macro whose UID matches the first macro of diffFile and
        /// the button whose MenuMacroID matches its first button, then saves in place. Returns true
        /// only when something was removed and the ribbon row has no buttons left, which lets the
        /// caller delete the file and unregister it.
        /// </summary>
        private Boolean xmlBricsRemoveCuiMarts2(string targetFile, string diffFile)
        {
            Boolean flag1 = false;
            try
            {
                XDocument doc2 = XDocument.Load(diffFile);
                XElement doc2Node1 = doc2.Element("CustSection").Element("MenuGroup").Element("MacroGroup").Element("MenuMacro");
                XElement doc2Node2 = doc2.Element("CustSection").Element("MenuGroup").Element("MenuRoot").Element("RibbonRoot").Element("RibbonPanelSourceCollection").Element("RibbonPanelSource").Element("RibbonRow").Element("RibbonCommandButton");
                Boolean flag2 = false;
                XDocument doc1 = XDocument.Load(targetFile);
                foreach (XElement node1 in doc1.Element("CustSection").Element("MenuGroup").Element("MacroGroup").Elements("MenuMacro"))
                {
                    if (node1.Attribute("UID").Value == doc2Node1.Attribute("UID").Value)
                    {
                        node1.Remove();
                        flag2 = true;
                        break;
                    }
                }
                var doc1Ele = doc1.Element("CustSection").Element("MenuGroup").Element("MenuRoot").Element("RibbonRoot").Element("RibbonPanelSourceCollection").Element("RibbonPanelSource").Element("RibbonRow").Elements("RibbonCommandButton");
                foreach (XElement node1 in doc1Ele)
                {
                    if (node1.Attribute("MenuMacroID").Value == doc2Node2.Attribute("MenuMacroID").Value)
                    {
                        node1.Remove();
                        flag2 = true;
                        break;
                    }
                }
                if (flag2 == true)
                {
                    doc1.Save(targetFile);
                    // doc1Ele is deferred, so the count reflects the row after the removal.
                    flag1 = doc1Ele.Count() == 0;
                }
            }
            catch (System.Exception)
            {
                //Nothing
            }
            return flag1;
        }


        /// <summary>
        /// Appends the directory of cmd to the per-user PATH unless an entry equal to it, ignoring
        /// case, is already there. A missing or empty user PATH is replaced by the directory alone;
        /// user PATH A;B with directory C becomes A;B;C. Entries are compared as written, so C\ and
        /// C count as different.
        /// </summary>
        private static void SetPath(string cmd)
        {
            string path = Path.GetDirectoryName(cmd);
            string currentpath = Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.User);
            if (string.IsNullOrEmpty(currentpath))
            {
                Environment.SetEnvironmentVariable("PATH", path, EnvironmentVariableTarget.User);
                return;
            }

            string[] paths = currentpath.Split(';');
            for (int i = 0; i < paths.Length; i++)
            {
                if (path.ToLower() == paths[i].ToLower())
                {
                    return;
                }
            }
            currentpath = currentpath + ";" + path;
            Environment.SetEnvironmentVariable("PATH", currentpath, EnvironmentVariableTarget.User);

        }

        /// <summary>ディレクトリのコピー。</summary>
        /// <param name="stSourcePath">コピー元ディレクトリ</param>
        /// <param name="stDestPath">コピー先ディレクトリ</param>
        public static void CopyDirectory(string stSourcePath, string stDestPath)
        {
            // This form never overwrites a file that already exists at the destination.
            CopyDirectory(stSourcePath, stDestPath, false);
        }

        /// <summary>ディレクトリのコピー。</summary>
        /// <param name="stSourcePath">コピー元ディレクトリ</param>
        /// <param name="stDestPath">コピー先ディレクトリ</param>
        /// <param name="bOverwrite">上書きの可否</param>
        public static void CopyDirectory(string stSourcePath, string stDestPath, bool bOverwrite)
        {
            // コピー先のディレクトリがなければ作成する
            if (false == System.IO.Directory.Exists(stDestPath))
            {
                System.IO.Directory.CreateDirectory(stDestPath);
                // The new directory takes the source directory's attributes, so a hidden source
                // gives a hidden destination.
                System.IO.File.SetAttributes(stDestPath, System.IO.File.GetAttributes(stSourcePath));
                // The new directory is empty, so overwrite costs nothing here. The raised flag is
                // also passed down, so the whole new subtree copies with overwrite.
                bOverwrite = true;
            }
            // ファイルのコピー
            if (bOverwrite)
            {
                foreach (string stFileName in System.IO.Directory.GetFiles(stSourcePath))
                {
                    string stDestFileName = System.IO.Path.Combine(stDestPath, System.IO.Path.GetFileName(stFileName));
                    System.IO.File.Copy(stFileName, stDestFileName, true);
                }
            } else
            {
                // Without overwrite, an existing destination file is left as it is; the Brics
                // install relies on this to keep an existing palette file.
                foreach (string stFileName in System.IO.Directory.GetFiles(stSourcePath))
                {
                    string stDestFileName = System.IO.Path.Combine(stDestPath, System.IO.Path.GetFileName(stFileName));
                    if (false == System.IO.File.Exists(stDestFileName))
                    {
                        System.IO.File.Copy(stFileName, stDestFileName, false);
                    }
                }
            }

            // ディレクトリのコピー（再帰を使用）
            foreach (string stDirPath in System.IO.Directory.GetDirectories(stSourcePath))
            {
                string stDestDirPath = System.IO.Path.Combine(stDestPath, System.IO.Path.GetFileName(stDirPath));
                // The flag passed down may have been raised to true above for a newly created
                // destination.
                CopyDirectory(stDirPath, stDestDirPath, bOverwrite);
            }
        }

        /// <summary>ディレクトリのファイル削除。</summary>
        /// <param name="stSourcePath">削除するディレクトリ</param>
        /// <param name="stDestPath">存在の確認するディレクトリ</param>
        public static void RemoveFile(string stSourcePath, string stDestPath)
        {
            // Deletes each destination file whose name appears at the same relative place in the
            // source tree, and leaves directories and all other files. A destination directory
            // that does not exist ends that branch quietly.
            if (false == System.IO.Directory.Exists(stDestPath))
            {
                return;
            }
            foreach (string stFileName in System.IO.Directory.GetFiles(stSourcePath))
            {
                string stDestFileName = System.IO.Path.Combine(stDestPath, System.IO.Path.GetFileName(stFileName));
                if (File.Exists(stDestFileName))
                {
                    File.Delete(stDestFileName);
                }
            }

            foreach (string stDirPath in System.IO.Directory.GetDirectories(stSourcePath))
            {
                string stDestDirPath = System.IO.Path.Combine(stDestPath, System.IO.Path.GetFileName(stDirPath));
                RemoveFile(stDirPath, stDestDirPath);
            }
        }

        /// <summary>ディレクトリのファイル削除。</summary>
        /// <param name="stSourcePath">削除するディレクトリ</param>
        /// <param name="stDestPath">存在の確認するディレクトリ</param>
        /// <param name="stSkipPath">削除しないファイル名</param>
        public static void RemoveFile(string stSourcePath, string stDestPath, string stSkipPath)
        {
            // Same walk as the two-argument RemoveFile.
            if (false == System.IO.Directory.Exists(stDestPath))
            {
                return;
            }
            foreach (string stFileName in System.IO.Directory.GetFiles(stSourcePath))
            {
                string stDestFileName = System.IO.Path.Combine(stDestPath, System.IO.Path.GetFileName(stFileName));
                // The skip name is compared with the file name only, at every level, so a file of
                // that name in any subdirectory is kept too.
                if ((System.IO.Path.GetFileName(stDestFileName) != stSkipPath) && File.Exists(stDestFileName))
                {
                    File.Delete(stDestFileName);
                }
            }

            foreach (string stDirPath in System.IO.Directory.GetDirectories(stSourcePath))
            {
                string stDestDirPath = System.IO.Path.Combine(stDestPath, System.IO.Path.GetFileName(stDirPath));
                RemoveFile(stDirPath, stDestDirPath, stSkipPath);
            }
        }
    }
}
