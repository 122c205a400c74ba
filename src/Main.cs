/*
 * A small window whose one button opens the startup list as a window owned by this one.
 */
using System;
using System.Windows.Forms;

namespace Any_SysOp_Recoverer
{
    /// <summary>
    /// Main window of the program, opening the tool windows.
    /// </summary>
    public class Main : Form
    {
        private Button btnStartUpList;
        private System.ComponentModel.IContainer components = null;

        public Main()
        {
            InitializeComponent();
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
            this.btnStartUpList = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnStartUpList
            // 
            this.btnStartUpList.Location = new System.Drawing.Point(12, 12);
            this.btnStartUpList.Name = "btnStartUpList";
            this.btnStartUpList.Size = new System.Drawing.Size(150, 23);
            this.btnStartUpList.TabIndex = 0;
            this.btnStartUpList.Text = "Startup Programs";
            this.btnStartUpList.UseVisualStyleBackColor = true;
            this.btnStartUpList.Click += new System.EventHandler(this.btnStartUpList_Click);
            // 
            // Main
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 47);
            this.Controls.Add(this.btnStartUpList);
            this.Name = "Main";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = Program.SOFTWARENAME;
            this.ResumeLayout(false);

        }

        #endregion

        private void btnStartUpList_Click(object sender, EventArgs e)
        {
            // Passing this as owner puts the list in OwnedForms, which the tests use to find it;
            // Show returns at once, so the main window stays usable.
            new StartUpList().Show(this);
        }
    }
}
