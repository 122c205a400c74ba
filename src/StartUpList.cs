/*
 * Lists the programs that start automatically with Windows by reading the Run keys of the current
 * user and the local machine, in both the plain and the Wow6432Node locations, into one DataTable
 * bound to a read-only grid. The constructor builds the controls and then fills the table, and the
 * status bar shows the row count. Two menu actions work on the row of the first selected cell. One
 * opens Explorer at the folder taken from that row's Value text. The other writes the row's Reg
 * Location into regedit's LastKey setting and restarts regedit. Failures in these actions are
 * shown in a message box, while failures reading a key are dropped.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using System.Diagnostics;
using Microsoft.Win32;

namespace Any_SysOp_Recoverer
{
    public class StartUpList : Form
    {
        /// <summary>
        /// Both paths are relative to whichever hive is passed to GetItems, so each is read under
        /// the current user and under the local machine.
        /// </summary>
        private const string RUN_FOLDER_32_BIT = "Software\\Microsoft\\Windows\\CurrentVersion\\Run";
        private const string RUN_FOLDER_64_BIT = "Software\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Run";
        /// <summary>
        /// The Open Registry Folder action stores the chosen row's Reg Location as the LastKey
        /// value under this current-user key.
        /// </summary>
        private const string REG_CU_LAST_KEY_VISITED_FOLDER = "Software\\Microsoft\\Windows\\CurrentVersion\\Applets\\Regedit";
        private const string REG_CU_LAST_KEY_VISITED_KEY = "LastKey";
        private const string FLD_TO_USE = "Use";
        /// <summary>
        /// These names are the DataTable's column names, and the grid's bound columns take the same
        /// names, so the click handlers can read cells by them.
        /// </summary>
        private const string FLD_NAME = "Name";
        private const string FLD_VALUE = "Value";
        private const string FLD_REG_LOCATION = "Reg Location";

        private DataGridView dgvStartupItems;
        private MenuStrip mnuMainMenu;
        private ToolStripMenuItem tsmFile;
        private ToolStripMenuItem tsmOpenFolder;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem tsmCloseWindow;
        private ContextMenuStrip mnuRightClick;
        private ToolStripMenuItem tsmiOpenFolder;
        private ToolStripMenuItem tsmiOpenRegistryLocation;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel tssStatus;
        private ToolStripMenuItem tsmiOpenRegFolder;
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Created anew in FillStartUpLists, filled row by row by GetItems, then bound to the grid.
        /// </summary>
        private DataTable m_dtStartupItems;

        public StartUpList()
        {
            // Must run first, because FillStartUpLists sets the grid's DataSource and the status
            // label's text.
            InitializeComponent();
            FillStartUpLists();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StartUpList));
            this.dgvStartupItems = new System.Windows.Forms.DataGridView();
            this.mnuRightClick = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmiOpenFolder = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiOpenRegistryLocation = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuMainMenu = new System.Windows.Forms.MenuStrip();
            this.tsmFile = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmOpenFolder = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiOpenRegFolder = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsmCloseWindow = new System.Windows.Forms.ToolStripMenuItem();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.tssStatus = new System.Windows.Forms.ToolStripStatusLabel();
            ((System.ComponentModel.ISupportInitialize)(this.dgvStartupItems)).BeginInit();
            this.mnuRightClick.SuspendLayout();
            this.mnuMainMenu.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // dgvStartupItems
            // 
            this.dgvStartupItems.AllowUserToAddRows = false;
            this.dgvStartupItems.AllowUserToDeleteRows = false;
            this.dgvStartupItems.AllowUserToOrderColumns = true;
            this.dgvStartupItems.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCellsExceptHeader;
            this.dgvStartupItems.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvStartupItems.ContextMenuStrip = this.mnuRightClick;
            this.dgvStartupItems.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvStartupItems.Location = new System.Drawing.Point(0, 24);
            this.dgvStartupItems.Name = "dgvStartupItems";
            this.dgvStartupItems.ReadOnly = true;
            this.dgvStartupItems.Size = new System.Drawing.Size(407, 437);
            this.dgvStartupItems.TabIndex = 2;
            // 
            // mnuRightClick
            // 
            this.mnuRightClick.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiOpenFolder,
            this.tsmiOpenRegistryLocation});
            this.mnuRightClick.Name = "mnuRightClick";
            this.mnuRightClick.Size = new System.Drawing.Size(203, 48);
            // 
            // tsmiOpenFolder
            // 
            this.tsmiOpenFolder.Name = "tsmiOpenFolder";
            this.tsmiOpenFolder.Size = new System.Drawing.Size(202, 22);
            this.tsmiOpenFolder.Text = "Open Containing Folder";
            this.tsmiOpenFolder.Click += new System.EventHandler(this.tsmOpenFolder_Click);
            // 
            // tsmiOpenRegistryLocation
            // 
            this.tsmiOpenRegistryLocation.Name = "tsmiOpenRegistryLocation";
            this.tsmiOpenRegistryLocation.Size = new System.Drawing.Size(202, 22);
            this.tsmiOpenRegistryLocation.Text = "Open Registry Folder";
            this.tsmiOpenRegistryLocation.Click += new System.EventHandler(this.tsmiOpenRegFolder_Click);
            // 
            // mnuMainMenu
            // 
            this.mnuMainMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmFile});
            this.mnuMainMenu.Location = new System.Drawing.Point(0, 0);
            this.mnuMainMenu.Name = "mnuMainMenu";
            this.mnuMainMenu.Size = new System.Drawing.Size(407, 24);
            this.mnuMainMenu.TabIndex = 4;
            this.mnuMainMenu.Text = "menuStrip1";
            // 
            // tsmFile
            // 
            this.tsmFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiOpenRegFolder,
            this.tsmOpenFolder,
            this.toolStripSeparator1,
            this.tsmCloseWindow});
            this.tsmFile.Name = "tsmFile";
            this.tsmFile.Size = new System.Drawing.Size(35, 20);
            this.tsmFile.Text = "File";
            // 
            // tsmOpenFolder
            // 
            this.tsmOpenFolder.Name = "tsmOpenFolder";
            this.tsmOpenFolder.Size = new System.Drawing.Size(210, 22);
            this.tsmOpenFolder.Text = "Jump to Containing Folder";
            this.tsmOpenFolder.Click += new System.EventHandler(this.tsmOpenFolder_Click);
            // 
            // tsmiOpenRegFolder
            // 
            this.tsmiOpenRegFolder.Name = "tsmiOpenRegFolder";
            this.tsmiOpenRegFolder.Size = new System.Drawing.Size(210, 22);
            this.tsmiOpenRegFolder.Text = "Jum to Registry";
            this.tsmiOpenRegFolder.Click += new System.EventHandler(this.tsmiOpenRegFolder_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(207, 6);
            // 
            // tsmCloseWindow
            // 
            this.tsmCloseWindow.Name = "tsmCloseWindow";
            this.tsmCloseWindow.Size = new System.Drawing.Size(210, 22);
            this.tsmCloseWindow.Text = "Close";
            this.tsmCloseWindow.Click += new System.EventHandler(this.tsmCloseWindow_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tssStatus});
            this.statusStrip1.Location = new System.Drawing.Point(0, 439);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(407, 22);
            this.statusStrip1.TabIndex = 5;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // tssStatus
            // 
            this.tssStatus.Name = "tssStatus";
            this.tssStatus.Size = new System.Drawing.Size(0, 17);
            // 
            // StartUpList
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(407, 461);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.dgvStartupItems);
            this.Controls.Add(this.mnuMainMenu);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.mnuMainMenu;
            this.MinimumSize = new System.Drawing.Size(328, 488);
            this.Name = "StartUpList";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Startup Programs";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            ((System.ComponentModel.ISupportInitialize)(this.dgvStartupItems)).EndInit();
            this.mnuRightClick.ResumeLayout(false);
            this.mnuMainMenu.ResumeLayout(false);
            this.mnuMainMenu.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private void FillStartUpLists()
        {
            // Each column is added by name only, so it holds strings, and GetItems expects all
            // three to exist before it is called.
            m_dtStartupItems = new DataTable("T_STARTUP");
            m_dtStartupItems.Columns.Add(FLD_NAME);
            m_dtStartupItems.Columns.Add(FLD_VALUE);
            m_dtStartupItems.Columns.Add(FLD_REG_LOCATION);
            // Rows appear in call order: user Run, machine Run, then the user's and the machine's
            // Wow6432Node Run.
            GetItems(Registry.CurrentUser, RUN_FOLDER_32_BIT);
            GetItems(Registry.LocalMachine, RUN_FOLDER_32_BIT);
            GetItems(Registry.CurrentUser, RUN_FOLDER_64_BIT);
            GetItems(Registry.LocalMachine, RUN_FOLDER_64_BIT);
            // Bound only after all four reads, so the grid gets the complete table in one step.
            dgvStartupItems.DataSource = m_dtStartupItems;
            // For example, 3 user entries, 5 machine entries, 0 and 2 under Wow6432Node give
            // "Total items : 10".
            tssStatus.Text = "Total items : " + m_dtStartupItems.Rows.Count;
        }

        /// <summary>
        /// Opens the key read-only and adds one row per value name. A missing key yields null and
        /// adds nothing. An exception stops the loop, keeps rows already added and is swallowed.
        /// </summary>
        private void GetItems(RegistryKey p_regKeyRoot, string p_strLocation)
        {
            RegistryKey regKey = p_regKeyRoot;
            string[] aRegValues;
            DataRow dr;
            try
            {
                regKey = p_regKeyRoot.OpenSubKey(p_strLocation);
                //make sure not null
                if (regKey != null)
                {
                    //Get all regvalues
                    aRegValues = regKey.GetValueNames();
                    //Use each regvalue to get the startup items 
                    foreach (string strRegValue in aRegValues)
                    {
                        //Create row and insert the data into the startup data table to be populated in the datagrid
                        dr = m_dtStartupItems.NewRow();
                        // The key's default value, if set, comes back with an empty name, so its
                        // row has a blank Name.
                        dr[FLD_NAME] = strRegValue;
                        dr[FLD_VALUE] = regKey.GetValue(strRegValue);
                        // The root's Name is the full hive name, for example
                        // "HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Run", which
                        // is the form regedit's LastKey takes.
                        dr[FLD_REG_LOCATION] = p_regKeyRoot.Name + "\\" + p_strLocation;
                        m_dtStartupItems.Rows.Add(dr);
                    }

                }
            }
            catch (Exception )
            {
                //ignore
            }
            finally
            {
                if (regKey != null)
                {
                    regKey.Close();
                }
            }
        }

        private void tsmCloseWindow_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Both the right-click item and the File menu item call this handler.
        /// </summary>
        private void tsmOpenFolder_Click(object sender, EventArgs e)
        {
            string strValue = string.Empty;
            try
            {
                // This check covers an empty table. With rows but no selected cell,
                // SelectedCells[0] throws, and the catch below reports it.
                if (dgvStartupItems.Rows.Count > 0)
                {
                    int iRowIndex = dgvStartupItems.SelectedCells[0].RowIndex;
                    // The Value text is the whole command line, arguments included.
                    strValue = dgvStartupItems.Rows[iRowIndex].Cells[FLD_VALUE].Value.ToString();
                    if (strValue != string.Empty)
                    {
                        // The cut is at the last backslash before ".exe", so a path among the
                        // arguments is passed over; with no ".exe", at the last backslash. For
                        // "C:\Tools\run.exe" in quotes it keeps "C:\Tools with a stray quote, which
                        // the next line trims and re-quotes.
                        // With no backslash, LastIndexOf gives -1 and Substring throws.
                        int iExeIndex = strValue.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
                        string strFolder = strValue.Substring(0, strValue.LastIndexOf('\\', iExeIndex < 0 ? strValue.Length - 1 : iExeIndex));
                        strFolder = "\"" + strFolder.Trim('"') + "\"";
                        System.Diagnostics.Process.Start("explorer.exe", strFolder);
                    }
                }
            }
            catch (Exception ex)
            {
                // strValue holds the full command, so the message shows what was parsed and not
                // the folder.
                string strErrorMessage = "Cannot open folder " + strValue + Environment.NewLine + "Because:" + Environment.NewLine + ex.Message;
                if (ex.InnerException != null)
                {
                    strErrorMessage += Environment.NewLine + ex.InnerException.Message;
                }

                MessageBox.Show(strErrorMessage, Program.SOFTWARENAME, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Both the right-click item and the File menu item call this handler.
        /// </summary>
        private void tsmiOpenRegFolder_Click(object sender, EventArgs e)
        {
            string strValue = string.Empty;
            RegistryKey rk = null;
            try
            {
                if (dgvStartupItems.Rows.Count > 0)
                {
                    int iRowIndex = dgvStartupItems.SelectedCells[0].RowIndex;
                    strValue = dgvStartupItems.Rows[iRowIndex].Cells[FLD_REG_LOCATION].Value.ToString();
                    // Opened writable so LastKey can be set. If the key does not exist, the action
                    // does nothing.
                    rk = Registry.CurrentUser.OpenSubKey(REG_CU_LAST_KEY_VISITED_FOLDER, RegistryKeyPermissionCheck.ReadWriteSubTree);

                    if (rk != null)
                    {
                        // LastKey is read when regedit starts, so each running instance is
                        // killed first, and waited for.
                        Process[] processesRegedit = Process.GetProcessesByName("regedit");
                        if (processesRegedit.Length > 0)
                        {
                            // The message box blocks until it is dismissed, so regedit is only
                            // killed after the user clicks OK.
                            MessageBox.Show("Regedit is already open. he will be closed and reopened immidiately");
                            foreach (Process processRegedit in processesRegedit)
                            {
                                processRegedit.Kill();
                                processRegedit.WaitForExit();
                            }
                        }
                        // Written after the old regedit has exited so the new path is in place
                        // when the fresh regedit starts.
                        rk.SetValue(REG_CU_LAST_KEY_VISITED_KEY, strValue, RegistryValueKind.String);
                        // Regedit reads LastKey when it starts and opens at the row's Run key.
                        System.Diagnostics.Process.Start("regedit.exe");
                    }
                }
            }
            catch (Exception ex)
            {
                string strErrorMessage = "Cannot open registry location " + strValue + Environment.NewLine + "Because:" + Environment.NewLine + ex.Message;
                if (ex.InnerException != null)
                {
                    strErrorMessage += Environment.NewLine + ex.InnerException.Message;
                }

                MessageBox.Show(strErrorMessage, Program.SOFTWARENAME, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally
            {
                if (rk != null)
                {
                    // Only the key opened here is closed. The LastKey value was already written by
                    // this point.
                    rk.Close();
                }
            }
        }

    }
}
