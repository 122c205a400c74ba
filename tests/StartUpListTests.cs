/*
 * These tests open Main, press its button and act on the StartUpList window through its grid and
 * File menu. Each test seeds Run values under both hives and checks the grid cells, the status
 * text, a log file or the Regedit key. The constructor points STUBS_LOG at a new temporary file
 * and records the Regedit key's state. Dispose then removes every AsrTest value from the four Run
 * keys and restores that key.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace Any_SysOp_Recoverer.Tests
{
    /// <summary>
    /// Drives the windows as a user does: Main's button opens the list, whose menu items act on
    /// the selected row. The stand-ins in stubs/ must be first on PATH.
    /// </summary>
    public class StartUpListTests : IDisposable
    {
        /// <summary>
        /// Paths under a hive; Dispose clears the plain and Wow6432Node Run keys under both HKCU
        /// and HKLM, so writing to HKLM needs administrator rights.
        /// </summary>
        private const string RUN = "Software\\Microsoft\\Windows\\CurrentVersion\\Run";
        private const string WOW_RUN = "Software\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Run";
        private const string REGEDIT = "Software\\Microsoft\\Windows\\CurrentVersion\\Applets\\Regedit";
        /// <summary>
        /// GetTempFileName creates the file empty, so Logged can treat a zero length as no line
        /// written yet.
        /// </summary>
        private readonly string m_strLog = Path.GetTempFileName();
        /// <summary>
        /// This is null when either the Regedit key or its LastKey value was absent before the
        /// test.
        /// </summary>
        private readonly object m_oldLastKey;
        private readonly bool m_bRegeditExisted;
        private Main m_main;

        public StartUpListTests()
        {
            // Processes started later from this process inherit the variable.
            Environment.SetEnvironmentVariable("STUBS_LOG", m_strLog);
            using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(REGEDIT))
            {
                m_bRegeditExisted = rk != null;
                m_oldLastKey = rk?.GetValue("LastKey");
            }
        }

        public void Dispose()
        {
            // m_main stays null when a test never opened the list.
            m_main?.Dispose();
            foreach (RegistryKey root in new[] { Registry.CurrentUser, Registry.LocalMachine })
            foreach (string key in new[] { RUN, WOW_RUN })
            {
                // CreateSubKey opens the key or creates it, so cleanup works even where a Run key
                // did not exist.
                using (RegistryKey rk = root.CreateSubKey(key))
                {
                    // Only names with the AsrTest prefix are deleted, so entries the machine
                    // already had stay in place.
                    foreach (string name in rk.GetValueNames().Where(n => n.StartsWith("AsrTest")))
                    {
                        rk.DeleteValue(name);
                    }
                }
            }
            // The whole key is dropped, and is recreated only if it existed before; if it existed
            // without LastKey, it comes back empty.
            Registry.CurrentUser.DeleteSubKeyTree(REGEDIT, false);
            if (m_bRegeditExisted)
            {
                using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(REGEDIT))
                {
                    if (m_oldLastKey != null)
                    {
                        rk.SetValue("LastKey", m_oldLastKey);
                    }
                }
            }
            File.Delete(m_strLog);
        }

        /// <summary>
        /// Writes a string value under RUN unless WOW_RUN is passed.
        /// </summary>
        private static void Write(RegistryKey p_root, string p_strName, string p_strValue, string p_strKey = RUN)
        {
            using (RegistryKey rk = p_root.CreateSubKey(p_strKey))
            {
                rk.SetValue(p_strName, p_strValue);
            }
        }

        private StartUpList OpenList()
        {
            m_main = new Main();
            // The form is shown first because Button.PerformClick does nothing unless the button
            // can be selected.
            m_main.Show();
            ((Button)m_main.Controls["btnStartUpList"]).PerformClick();
            Application.DoEvents();
            // Single throws unless exactly one owned window exists, so each test opens the list
            // once.
            return (StartUpList)m_main.OwnedForms.Single();
        }

        private static DataGridView Grid(StartUpList p_list)
        {
            return (DataGridView)p_list.Controls["dgvStartupItems"];
        }

        private static void ClickFileItem(StartUpList p_list, string p_strRowName, string p_strItem)
        {
            DataGridView dgv = Grid(p_list);
            // The test names must be unique in the grid, since Single fails on zero or several
            // matching rows. Setting CurrentCell to the row's first cell makes it the row the File
            // menu acts on.
            dgv.CurrentCell = dgv.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells["Name"].Value == p_strRowName).Cells[0];
            ((ToolStripMenuItem)p_list.MainMenuStrip.Items[0]).DropDownItems[p_strItem].PerformClick();
        }

        private string[] Logged(bool p_bExpectLine)
        {
            // The stand-ins run apart from the test; wait for a line, or long enough to see none.
            for (int i = 0; i < 50 && p_bExpectLine && new FileInfo(m_strLog).Length == 0; i++)
            {
                // When a line is expected, the loop polls up to 50 times at 100 ms each, about 5
                // seconds, and stops once the file is non-empty.
                Thread.Sleep(100);
            }
            if (!p_bExpectLine)
            {
                // With no line expected, a fixed one-second wait gives a late process time to
                // write before the file is read.
                Thread.Sleep(1000);
            }
            return File.ReadAllLines(m_strLog);
        }

        [Fact]
        public void MainButtonListsRunValuesUserFirst()
        {
            Write(Registry.CurrentUser, "AsrTestUser1", "C:\\a\\one.exe");
            Write(Registry.CurrentUser, "AsrTestUser2", "C:\\b\\two.exe /x");
            Write(Registry.LocalMachine, "AsrTestMachine", "C:\\c\\three.exe");
            Write(Registry.LocalMachine, "AsrTestMachine32", "C:\\d\\four.exe", WOW_RUN);

            StartUpList list = OpenList();

            DataGridView dgv = Grid(list);
            // Rows are filtered to the test's own names, since the machine's real Run entries
            // appear in the grid too.
            var rows = dgv.Rows.Cast<DataGridViewRow>()
                .Select(r => new[] { r.Cells["Name"].Value, r.Cells["Value"].Value, r.Cells["Reg Location"].Value })
                .Where(r => new[] { "AsrTestUser1", "AsrTestUser2", "AsrTestMachine", "AsrTestMachine32" }.Contains(r[0])).ToList();
            // Values within one key come in the registry's own order; the keys come in call order.
            Assert.Equal(new[] { "HKEY_CURRENT_USER\\" + RUN, "HKEY_CURRENT_USER\\" + RUN, "HKEY_LOCAL_MACHINE\\" + RUN, "HKEY_LOCAL_MACHINE\\" + WOW_RUN }, rows.Select(r => r[2]));
            // Sorting by name checks each name, value and location triple whatever the order
            // within a key. The value "C:\b\two.exe /x" shows that arguments are kept in the Value
            // cell.
            Assert.Equal(new[]
            {
                new object[] { "AsrTestMachine", "C:\\c\\three.exe", "HKEY_LOCAL_MACHINE\\" + RUN },
                new object[] { "AsrTestMachine32", "C:\\d\\four.exe", "HKEY_LOCAL_MACHINE\\" + WOW_RUN },
                new object[] { "AsrTestUser1", "C:\\a\\one.exe", "HKEY_CURRENT_USER\\" + RUN },
                new object[] { "AsrTestUser2", "C:\\b\\two.exe /x", "HKEY_CURRENT_USER\\" + RUN },
            }, rows.OrderBy(r => r[0]));
            StatusStrip status = (StatusStrip)list.Controls["statusStrip1"];
            // The count covers every row, including entries the test did not write.
            Assert.Equal("Total items : " + dgv.Rows.Count, status.Items["tssStatus"].Text);
        }

        [Fact]
        public void FileCloseClosesTheList()
        {
            StartUpList list = OpenList();

            ((ToolStripMenuItem)list.MainMenuStrip.Items[0]).DropDownItems["tsmCloseWindow"].PerformClick();

            // Close on a form shown without ShowDialog disposes it, so IsDisposed confirms the
            // window closed.
            Assert.True(list.IsDisposed);
        }

        [Fact]
        public void JumpToContainingFolderStartsExplorerOnTheFolder()
        {
            // The expected log line "explorer.exe C:\Tools" shows the quotes and "/min" stripped
            // and only the folder passed.
            Write(Registry.CurrentUser, "AsrTestNotes", "\"C:\\Tools\\notes.exe\" /min");

            ClickFileItem(OpenList(), "AsrTestNotes", "tsmOpenFolder");

            Assert.Equal(new[] { "explorer.exe C:\\Tools" }, Logged(true));
        }

        [Fact]
        public void JumpToContainingFolderOpensNothingForAnEmptyValue()
        {
            // An empty value must start no process; Logged(false) waits the full second before
            // reading.
            Write(Registry.CurrentUser, "AsrTestEmpty", "");

            ClickFileItem(OpenList(), "AsrTestEmpty", "tsmOpenFolder");

            Assert.Empty(Logged(false));
        }

        [Fact]
        public void JumpToRegistrySetsLastKeyAndStartsRegedit()
        {
            // With the Regedit key present, the row's location must land in LastKey and regedit
            // must start.
            Registry.CurrentUser.CreateSubKey(REGEDIT).Close();
            Write(Registry.LocalMachine, "AsrTestMachine", "C:\\c\\three.exe");

            ClickFileItem(OpenList(), "AsrTestMachine", "tsmiOpenRegFolder");

            Assert.Equal(new[] { "regedit.exe" }, Logged(true));
            using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(REGEDIT))
            {
                Assert.Equal("HKEY_LOCAL_MACHINE\\" + RUN, rk.GetValue("LastKey"));
            }
        }

        [Fact]
        public void JumpToRegistryDoesNothingWithoutTheRegeditKey()
        {
            // Without the key, nothing is started and the key is not created.
            Registry.CurrentUser.DeleteSubKeyTree(REGEDIT, false);
            Write(Registry.LocalMachine, "AsrTestMachine", "C:\\c\\three.exe");

            ClickFileItem(OpenList(), "AsrTestMachine", "tsmiOpenRegFolder");

            Assert.Empty(Logged(false));
            Assert.Null(Registry.CurrentUser.OpenSubKey(REGEDIT));
        }
    }
}
