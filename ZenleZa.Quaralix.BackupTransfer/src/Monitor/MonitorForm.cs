/*
 * Main monitor window listing one TransferJobControl per job in a top-down flow panel, newest at
 * the bottom. It is built with the jobs directory and an endpoint source whose help address is
 * handed to each new job control. A user close only hides the window and Restore brings it back in
 * its last non-minimized state, while the exit menu item ends the application. AddJob trims
 * finished job controls once fifty are shown, and the panel's resize handler keeps every job
 * control as wide as the panel.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using ZenleZa.Quaralix.BackupTransfer.Monitor.Properties;

namespace ZenleZa.Quaralix.BackupTransfer.Monitor
{
    public class MonitorForm : Form
    {
        /// <summary>
        /// Private so callers must use the checked constructor; it still runs the designer setup
        /// and icon assignment for it.
        /// </summary>
        private MonitorForm()
        {
            InitializeComponent();

            Icon = ZenleZa.Quaralix.BackupTransfer.Monitor.Properties.Resources.MonitorIcon;
        }

        public MonitorForm(string jobsDirectory, IOnlineEndpoints onlineEndpoints) : this()
        {
            if (jobsDirectory == null)
            {
                throw new ArgumentNullException(nameof(jobsDirectory));
            }

            if (onlineEndpoints == null)
            {
                throw new ArgumentNullException(nameof(onlineEndpoints));
            }

            _jobsDirectory = jobsDirectory;
            _onlineEndpoints = onlineEndpoints;
        }

        private void zamknijToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }

        private void otworzFolderRoboczyToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Shell execution lets the system open the directory path in its default handler;
                // any failure is only traced, leaving the window usable.
                Process.Start(new ProcessStartInfo(_jobsDirectory) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
            }
        }

        private void MonitorForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only a user close is cancelled; Application.Exit and other close reasons fall
            // through, so the form really closes when the application ends.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;

                Visible = false;
            }
        }

        private void oProgramieToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (var dialog = new AboutDialogForm())
            {
                dialog.lblWersja.Text += AssemblyInfoAccess.FileVersionString;
                dialog.ShowDialog();
            }
        }

        protected override void OnResize(EventArgs e)
        {
            if (WindowState != FormWindowState.Minimized)
            {
                // Remembers the last normal or maximized state so Restore can return to it; before
                // any resize the field holds Normal, the enum's default.
                _nonMinimizedWindowState = WindowState;
            }

            base.OnResize(e);
        }

        internal void Restore()
        {
            if (!Visible)
            {
                Show();
            }

            if (WindowState == FormWindowState.Minimized)
            {
                WindowState = _nonMinimizedWindowState;
            }

            Activate();
        }

        internal void AddJob(TransferJob job)
        {
            if (job == null)
            {
                return;
            }

            // Trimming runs before the add, so with fifty controls of which one is finished the
            // count drops to 49 and the new control brings it back to 50.
            CleanControls();

            var control = new TransferJobControl();
            // Margin is subtracted so the control fits the panel; flowLayoutPanel1_Resize
            // recomputes widths later and also allows for the vertical scroll bar.
            control.Width = flowLayoutPanel1.Width - flowLayoutPanel1.Margin.Horizontal;
            control.Job = job;
            control.HelpUrl = _onlineEndpoints.WebHelp;
            flowLayoutPanel1.Controls.Add(control);
        }

        private void CleanControls()
        {
            // Copy first because disposing a control removes it from its parent's collection,
            // which would change flowLayoutPanel1.Controls while it is being enumerated.
            var controls = new List<Control>(flowLayoutPanel1.Controls.Count);

            foreach (Control control in flowLayoutPanel1.Controls)
            {
                controls.Add(control);
            }

            if (controls.Count >= MAX_JOBS)
            {
                int finishedProcessed = 0;

                foreach (var control in controls)
                {
                    var jobControl = control as TransferJobControl;

                    // Walks from the oldest control, disposing only finished jobs and stopping as
                    // soon as fewer than MAX_JOBS remain; if none is finished nothing is removed.
                    // A control whose Dispose throws is not counted.
                    if (jobControl != null && jobControl.Job.State == TransferJobState.Finished)
                    {
                        try
                        {
                            jobControl.Dispose();

                            ++finishedProcessed;

                            if (controls.Count - finishedProcessed < MAX_JOBS)
                            {
                                break;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        private void flowLayoutPanel1_Resize(object sender, EventArgs e)
        {
            int controlWidth = flowLayoutPanel1.Width - flowLayoutPanel1.Margin.Horizontal;

            if (flowLayoutPanel1.VerticalScroll.Visible)
            {
                controlWidth -= SystemInformation.VerticalScrollBarWidth;
            }

            foreach (Control control in flowLayoutPanel1.Controls)
            {
                control.Width = controlWidth;
            }

            // Forces the flow panel to re-lay out its children at their new widths.
            flowLayoutPanel1.PerformLayout();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            menuStrip1 = new System.Windows.Forms.MenuStrip();
            plikToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            zamknijToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            otworzFolderRoboczyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            pomocToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            oProgramieToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
            statusStrip1 = new System.Windows.Forms.StatusStrip();
            menuStrip1.SuspendLayout();
            toolStripContainer1.BottomToolStripPanel.SuspendLayout();
            toolStripContainer1.ContentPanel.SuspendLayout();
            toolStripContainer1.SuspendLayout();
            SuspendLayout();
            // 
            // menuStrip1
            // 
            menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { plikToolStripMenuItem, pomocToolStripMenuItem });
            menuStrip1.Location = new System.Drawing.Point(0, 0);
            menuStrip1.Name = "menuStrip1";
            menuStrip1.Size = new System.Drawing.Size(464, 24);
            menuStrip1.TabIndex = 0;
            menuStrip1.Text = "menuStrip1";
            // 
            // plikToolStripMenuItem
            // 
            plikToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { zamknijToolStripMenuItem, otworzFolderRoboczyToolStripMenuItem });
            plikToolStripMenuItem.Name = "plikToolStripMenuItem";
            plikToolStripMenuItem.Size = new System.Drawing.Size(65, 20);
            plikToolStripMenuItem.Text = "&Program";
            // 
            // zamknijToolStripMenuItem
            // 
            zamknijToolStripMenuItem.Name = "zamknijToolStripMenuItem";
            zamknijToolStripMenuItem.Size = new System.Drawing.Size(191, 22);
            zamknijToolStripMenuItem.Text = "&Zakończ";
            zamknijToolStripMenuItem.Click += new System.EventHandler(zamknijToolStripMenuItem_Click);
            // 
            // otworzFolderRoboczyToolStripMenuItem
            // 
            otworzFolderRoboczyToolStripMenuItem.Name = "otworzFolderRoboczyToolStripMenuItem";
            otworzFolderRoboczyToolStripMenuItem.Size = new System.Drawing.Size(191, 22);
            otworzFolderRoboczyToolStripMenuItem.Text = "&Otwórz folder roboczy";
            otworzFolderRoboczyToolStripMenuItem.Click += new System.EventHandler(otworzFolderRoboczyToolStripMenuItem_Click);
            // 
            // pomocToolStripMenuItem
            // 
            pomocToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { oProgramieToolStripMenuItem });
            pomocToolStripMenuItem.Name = "pomocToolStripMenuItem";
            pomocToolStripMenuItem.Size = new System.Drawing.Size(57, 20);
            pomocToolStripMenuItem.Text = "P&omoc";
            // 
            // oProgramieToolStripMenuItem
            // 
            oProgramieToolStripMenuItem.Name = "oProgramieToolStripMenuItem";
            oProgramieToolStripMenuItem.Size = new System.Drawing.Size(150, 22);
            oProgramieToolStripMenuItem.Text = "O pro&gramie...";
            oProgramieToolStripMenuItem.Click += new System.EventHandler(oProgramieToolStripMenuItem_Click);
            // 
            // flowLayoutPanel1
            // 
            flowLayoutPanel1.AutoScroll = true;
            flowLayoutPanel1.AutoSize = true;
            flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            flowLayoutPanel1.Name = "flowLayoutPanel1";
            flowLayoutPanel1.Size = new System.Drawing.Size(464, 216);
            flowLayoutPanel1.TabIndex = 1;
            flowLayoutPanel1.WrapContents = false;
            flowLayoutPanel1.Resize += new System.EventHandler(flowLayoutPanel1_Resize);
            // 
            // toolStripContainer1
            // 
            // 
            // toolStripContainer1.BottomToolStripPanel
            // 
            toolStripContainer1.BottomToolStripPanel.Controls.Add(statusStrip1);
            // 
            // toolStripContainer1.ContentPanel
            // 
            toolStripContainer1.ContentPanel.Controls.Add(flowLayoutPanel1);
            toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(464, 216);
            toolStripContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            toolStripContainer1.LeftToolStripPanelVisible = false;
            toolStripContainer1.Location = new System.Drawing.Point(0, 24);
            toolStripContainer1.Name = "toolStripContainer1";
            toolStripContainer1.RightToolStripPanelVisible = false;
            toolStripContainer1.Size = new System.Drawing.Size(464, 238);
            toolStripContainer1.TabIndex = 2;
            toolStripContainer1.Text = "toolStripContainer1";
            toolStripContainer1.TopToolStripPanelVisible = false;
            // 
            // statusStrip1
            // 
            statusStrip1.Dock = System.Windows.Forms.DockStyle.None;
            statusStrip1.Location = new System.Drawing.Point(0, 0);
            statusStrip1.Name = "statusStrip1";
            statusStrip1.Size = new System.Drawing.Size(464, 22);
            statusStrip1.TabIndex = 0;
            statusStrip1.Text = "statusStrip1";
            // 
            // MonitorForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(464, 262);
            Controls.Add(toolStripContainer1);
            Controls.Add(menuStrip1);
            MainMenuStrip = menuStrip1;
            MinimumSize = new System.Drawing.Size(400, 250);
            Name = "MonitorForm";
            Text = "e-Archiwizacja nexo";
            FormClosing += new FormClosingEventHandler(MonitorForm_FormClosing);
            menuStrip1.ResumeLayout(false);
            menuStrip1.PerformLayout();
            toolStripContainer1.BottomToolStripPanel.ResumeLayout(false);
            toolStripContainer1.BottomToolStripPanel.PerformLayout();
            toolStripContainer1.ContentPanel.ResumeLayout(false);
            toolStripContainer1.ContentPanel.PerformLayout();
            toolStripContainer1.ResumeLayout(false);
            toolStripContainer1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        private const int MAX_JOBS = 50;
        private readonly string _jobsDirectory;
        private readonly IOnlineEndpoints _onlineEndpoints;
        private System.Windows.Forms.FormWindowState _nonMinimizedWindowState;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem plikToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem zamknijToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pomocToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem oProgramieToolStripMenuItem;
        private System.Windows.Forms.ToolStripContainer toolStripContainer1;
        internal System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripMenuItem otworzFolderRoboczyToolStripMenuItem;
    }
}
