/*
 * Shows one transfer job as a row: backup name, direction icon, a progress bar with a scaled size
 * caption, and buttons that start, stop, retry, remove or cancel the job. Assigning Job subscribes
 * to the job's PropertyChanged event. A State change rebuilds the whole row through
 * RefreshJobState, while TransferredBytes changes only move the bar and are throttled.
 * SetPartialProgressValues picks the unit ratio and caption format that RefreshTransferredBytes
 * later reuses. Events may come from another thread and are marshalled with Invoke, and the row
 * disposes itself when it is removed or cancelled.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.ComponentModel;
using System.Globalization;

namespace ZenleZa.Quaralix.BackupTransfer.Monitor
{
    public class TransferJobControl : UserControl
    {
        /// <summary>
        /// Base address for the help link; while it is null the help link stays hidden even on
        /// failure.
        /// </summary>
        string _helpUrl;
        TransferJob _job;
        IContainer components;
        internal LinkLabel BackupNameLinkLabel;
        Button playPauseButton;
        PictureBox pictureBox1;
        ToolTip toolTip1;
        ToolTip toolTip2;
        internal CaptionedProgressBar progressBar1;
        Label errorMessageLinkLabel;
        Button cancelButton;
        LinkLabel helpLinkLabel;
        ToolTip toolTip3;
        /// <summary>
        /// Time of the last byte-count redraw; MinValue lets the first TransferredBytes change
        /// always pass the throttle.
        /// </summary>
        DateTime _lastTransferredBytesRefreshTime = DateTime.MinValue;
        TimeSpan _transferredBytesRefreshInterval = TimeSpan.FromMilliseconds(200.0);
        /// <summary>
        /// Divisor from bytes to the displayed unit (1, 1024 or 1048576); it stays 1 until
        /// SetPartialProgressValues picks a scale.
        /// </summary>
        double _ratio = 1.0;
        /// <summary>
        /// Receives the scaled current and total values as format arguments 0 and 1; it is reused
        /// by RefreshTransferredBytes between state changes.
        /// </summary>
        string _partialProgressCaptionFormat = "";

        public TransferJobControl()
        {
            InitializeComponent();
        }

        internal string HelpUrl
        {
            get { return _helpUrl; }
            set { _helpUrl = value; }
        }

        internal TransferJob Job
        {
            get { return _job; }
            // The handler is detached from the previous job first, so a replaced job can no longer
            // redraw this row.
            set
            {
                if(_job != null)
                {
                    _job.PropertyChanged -= HandleJobPropertyChanged;
                }
                _job = value;
                if(_job != null)
                {
                    BackupNameLinkLabel.Text = _job.Definition.BackupName;
                    _job.PropertyChanged += HandleJobPropertyChanged;
                    // Runs after subscribing, so the row shows the job's current state without
                    // waiting for an event.
                    RefreshJobState();

                    // Ustawienie kierunku
                    pictureBox1.Image = Properties.Resources.upload;
                    toolTip1.SetToolTip(pictureBox1, Properties.Resources.UploadToolTip);
                }
            }
        }

        /// <summary>
        /// Each state sets the button icon and tooltip, the error and help visibility, whether
        /// Cancel is enabled, and the progress bar. Cancel is enabled only in Ready, Paused and
        /// Failed. It reads _job without a null check, so it runs only once a job is assigned.
        /// </summary>
        void RefreshJobState()
        {
            switch(_job.State)
            {
                case TransferJobState.Ready:
                    playPauseButton.Image = Properties.Resources.play;
                    toolTip2.SetToolTip(playPauseButton, Properties.Resources.StartToolTip);
                    errorMessageLinkLabel.Visible = false;
                    helpLinkLabel.Visible = false;
                    cancelButton.Enabled = true;
                    errorMessageLinkLabel.Text = "";
                    progressBar1.SetValues(0.0, 0.0, Properties.Resources.ReadyProgressCaption);
                    progressBar1.Visible = true;

                    break;
                case TransferJobState.Checking:
                    playPauseButton.Image = Properties.Resources.pause;
                    toolTip2.SetToolTip(playPauseButton, Properties.Resources.PauseToolTip);
                    errorMessageLinkLabel.Visible = false;
                    helpLinkLabel.Visible = false;
                    cancelButton.Enabled = false;
                    errorMessageLinkLabel.Text = "";
                    progressBar1.SetValues(0.0, 0.0, Properties.Resources.CheckingProgressCaption);
                    progressBar1.Visible = true;
                    break;
                case TransferJobState.Transferring:
                    playPauseButton.Image = Properties.Resources.pause;
                    toolTip2.SetToolTip(playPauseButton, Properties.Resources.PauseToolTip);
                    errorMessageLinkLabel.Visible = false;
                    helpLinkLabel.Visible = false;
                    cancelButton.Enabled = false;
                    errorMessageLinkLabel.Text = "";
                    SetPartialProgressValues(true);
                    progressBar1.Visible = true;
                    break;
                case TransferJobState.Paused:
                    playPauseButton.Image = Properties.Resources.play;
                    toolTip2.SetToolTip(playPauseButton, Properties.Resources.StartToolTip);
                    errorMessageLinkLabel.Visible = false;
                    helpLinkLabel.Visible = false;
                    errorMessageLinkLabel.Text = "";
                    cancelButton.Enabled = true;
                    SetPartialProgressValues(false);
                    progressBar1.Visible = true;
                    break;
                case TransferJobState.Failed:
                    playPauseButton.Image = Properties.Resources.repeat;
                    toolTip2.SetToolTip(playPauseButton, Properties.Resources.RetryToolTip);
                    progressBar1.Visible = false;
                    // The error caption is stored on the bar even though the bar is hidden while
                    // the error label is shown.
                    progressBar1.SetValues(0.0, 0.0, string.Format(CultureInfo.CurrentCulture, Properties.Resources.ProgressErrorCaption, _job.ErrorMessage));
                    errorMessageLinkLabel.Text = _job.ErrorMessage;
                    errorMessageLinkLabel.Visible = true;
                    toolTip3.SetToolTip(errorMessageLinkLabel, _job.ErrorMessage);
                    // The help link appears only when a help address was supplied.
                    helpLinkLabel.Visible = _helpUrl != null;
                    cancelButton.Enabled = true;
                    break;
                case TransferJobState.Finished:
                    playPauseButton.Image = Properties.Resources.OK;
                    toolTip2.SetToolTip(playPauseButton, Properties.Resources.RemoveToolTip);
                    errorMessageLinkLabel.Visible = false;
                    helpLinkLabel.Visible = false;
                    errorMessageLinkLabel.Text = "";
                    cancelButton.Enabled = false;
                    SetPartialProgressValues(false);
                    progressBar1.Visible = true;
                    break;
            }
        }

        /// <summary>
        /// Ustalenie poprawnej skali dla pliku oraz odpowiedniego opisu wraz z postępem
        /// </summary>
        private void SetPartialProgressValues(bool isTransferring)
        {
            // A total under 10240 bytes is shown in bytes, under 10485760 in kilobytes, otherwise
            // in megabytes. For example, TotalBytes 5242880 picks ratio 1024, so the total shows
            // as 5120, and 1048576 transferred bytes show as 1024.
            if (_job.TotalBytes < 10240)
            {
                if (isTransferring)
                {
                    _partialProgressCaptionFormat = Properties.Resources.UploadingBytesProgressCaption;
                }
                else
                {
                    _partialProgressCaptionFormat = Properties.Resources.UploadedBytesProgressCaption;
                }
                _ratio = 1.0;
            }
            else if (_job.TotalBytes < 10485760)
            {
                if (isTransferring)
                {
                    _partialProgressCaptionFormat = Properties.Resources.UploadingKilobytesProgressCaption;
                }
                else
                {
                    _partialProgressCaptionFormat = Properties.Resources.UploadedKilobytesProgressCaption;
                }
                _ratio = 1024.0;
            }
            else
            {
                if (isTransferring)
                {
                    _partialProgressCaptionFormat = Properties.Resources.UploadingMegabytesProgressCaption;
                }
                else
                {
                    _partialProgressCaptionFormat = Properties.Resources.UploadedMegabytesProgressCaption;
                }
                _ratio = 1024.0 * 1024.0;
            }

            // Division in double keeps fractional units for the caption and the bar.
            double current = _job.TransferredBytes / _ratio;
            double total = _job.TotalBytes / _ratio;

            progressBar1.SetValues(current, total, string.Format(CultureInfo.CurrentCulture, _partialProgressCaptionFormat, current, total));
        }

        void HandleJobPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Action action = null;
            switch(e.PropertyName)
            {
                case "State":
                    action = RefreshJobState;
                    break;
                case "TransferredBytes":
                    // Updates arriving within 200 ms of the last redraw are dropped, not queued.
                    // For example, a redraw at 0 ms makes an update at 150 ms do nothing, and one
                    // at 250 ms redraws. The bar keeps its last value until a later change or a
                    // state refresh.
                    if(DateTime.Now - _lastTransferredBytesRefreshTime > _transferredBytesRefreshInterval)
                    {
                        action = RefreshTransferredBytes;
                    }
                    break;
            }
            // The row can dispose itself while the job still raises events, so disposed controls
            // are skipped.
            if(action != null && !IsDisposed)
            {
                try
                {
                    // Invoke blocks the job's thread until the UI thread has run the action;
                    // otherwise the action runs on the calling thread.
                    if(InvokeRequired && IsHandleCreated)
                    {
                        Invoke(action);
                    }
                    else
                    {
                        action();
                    }
                }
                catch(InvalidOperationException)
                {
                    // The underlying handle wasn't created or was destroyed.
                    // We could check the 'IsHandleCreated' flag but this will result in race condition if the handle was destroyed meantime.
                }
            }
        }

        void RefreshTransferredBytes()
        {
            double current = _job.TransferredBytes / _ratio;

            // Only the current value changes; the total comes from the bar, as last set by
            // SetPartialProgressValues, and is not recomputed from the job.
            progressBar1.SetValues(current, progressBar1.Total, string.Format(CultureInfo.CurrentCulture, _partialProgressCaptionFormat, current, progressBar1.Total));
            // The timestamp is taken after the redraw and drives the throttle in
            // HandleJobPropertyChanged.
            _lastTransferredBytesRefreshTime = DateTime.Now;
        }

        private string GetRedirectUrl()
        {
            // Relative path with no leading slash, resolved against the help address. Resolution
            // replaces the base's last path segment unless the base ends with a slash.
            System.Text.StringBuilder builder = new System.Text.StringBuilder("api/Redirect/RedirectToDestination?");

            builder.Append("destination=");
            builder.Append("earchiwizacja");

            return builder.ToString();
        }

        private void playPauseButton_Click(object sender, EventArgs e)
        {
            // Finished removes the row; Ready, Paused and Failed start (or retry) the job;
            // Checking and Transferring stop it. The icon then follows from the State event, not
            // from this handler.
            if(_job.State == TransferJobState.Finished)
            {
                Dispose();
            }
            else if(_job.State == TransferJobState.Ready || _job.State == TransferJobState.Paused || _job.State == TransferJobState.Failed)
            {
                _job.Start();
            }
            else if(_job.State == TransferJobState.Checking)
            {
                _job.Stop();
            }
            else if(_job.State == TransferJobState.Transferring)
            {
                _job.Stop();
            }
        }

        private void BackupNameLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // Opens the backup directory through the shell; any failure is ignored.
                Process.Start(new ProcessStartInfo(_job.Definition.BackupBaseDirectory) { UseShellExecute = true });
            }
            catch
            {
            }
        }

        private void errorMessageLinkLabel_Click(object sender, EventArgs e)
        {
            // Opens the error file only when Ctrl alone is held, because the modifier test is an
            // equality and Ctrl+Shift does not match. ArgumentList passes the file name as one
            // argument, so spaces need no quoting.
            if(_job.ErrorFileName != null && ModifierKeys == Keys.Control)
            {
                try
                {
                    var startInfo = new ProcessStartInfo("notepad.exe");
                    startInfo.ArgumentList.Add(_job.ErrorFileName);
                    Process.Start(startInfo);
                }
                catch
                {
                }
            }
        }

        private void helpLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Uri helpUri;
                // A null, relative or malformed help address makes the click do nothing.
                if (Uri.TryCreate(_helpUrl, UriKind.Absolute, out helpUri))
                {
                    var redirectUri = new Uri(helpUri, GetRedirectUrl());
                    Process.Start(new ProcessStartInfo(redirectUri.AbsoluteUri) { UseShellExecute = true });
                }
            }
            catch (Exception)
            {
            }
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            // The job is cancelled before the row disposes itself, so the cancel still reaches the
            // job.
            _job.Cancel();
            Dispose();
        }

        /// <summary>
        /// components owns the three tooltips; child controls are disposed by the base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out a 200 by 55 row. The name, error label and bar stretch with the width, while
        /// the icon and buttons stay anchored right. The tooltips are created on components so
        /// Dispose releases them.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            BackupNameLinkLabel = new LinkLabel();
            playPauseButton = new Button();
            pictureBox1 = new PictureBox();
            toolTip1 = new ToolTip(components);
            toolTip2 = new ToolTip(components);
            cancelButton = new Button();
            errorMessageLinkLabel = new Label();
            helpLinkLabel = new LinkLabel();
            toolTip3 = new ToolTip(components);
            progressBar1 = new CaptionedProgressBar();
            ((ISupportInitialize)pictureBox1).BeginInit();
            SuspendLayout();
            //
            // BackupNameLinkLabel
            //
            BackupNameLinkLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            BackupNameLinkLabel.AutoEllipsis = true;
            BackupNameLinkLabel.Location = new System.Drawing.Point(0, 8);
            BackupNameLinkLabel.Name = "BackupNameLinkLabel";
            BackupNameLinkLabel.Size = new System.Drawing.Size(128, 18);
            BackupNameLinkLabel.TabIndex = 0;
            BackupNameLinkLabel.TabStop = true;
            BackupNameLinkLabel.Text = "BackupName";
            BackupNameLinkLabel.LinkClicked += BackupNameLinkLabel_LinkClicked;
            //
            // playPauseButton
            //
            playPauseButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            playPauseButton.Image = Properties.Resources.pause;
            playPauseButton.Location = new System.Drawing.Point(173, 2);
            playPauseButton.Name = "playPauseButton";
            playPauseButton.Size = new System.Drawing.Size(25, 25);
            playPauseButton.TabIndex = 1;
            playPauseButton.UseVisualStyleBackColor = true;
            playPauseButton.Click += playPauseButton_Click;
            //
            // pictureBox1
            //
            pictureBox1.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            pictureBox1.Location = new System.Drawing.Point(123, 8);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new System.Drawing.Size(16, 16);
            pictureBox1.TabIndex = 10;
            pictureBox1.TabStop = false;
            //
            // cancelButton
            //
            cancelButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            cancelButton.Enabled = false;
            cancelButton.Image = Properties.Resources.delete;
            cancelButton.Location = new System.Drawing.Point(144, 2);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new System.Drawing.Size(25, 25);
            cancelButton.TabIndex = 3;
            toolTip2.SetToolTip(cancelButton, "Anuluj");
            cancelButton.UseVisualStyleBackColor = true;
            cancelButton.Click += cancelButton_Click;
            //
            // errorMessageLinkLabel
            //
            errorMessageLinkLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            errorMessageLinkLabel.AutoEllipsis = true;
            errorMessageLinkLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, (byte)238);
            errorMessageLinkLabel.ForeColor = System.Drawing.Color.Red;
            errorMessageLinkLabel.Location = new System.Drawing.Point(3, 37);
            errorMessageLinkLabel.Margin = new Padding(2, 0, 2, 0);
            errorMessageLinkLabel.Name = "errorMessageLinkLabel";
            errorMessageLinkLabel.Size = new System.Drawing.Size(150, 18);
            errorMessageLinkLabel.TabIndex = 2;
            errorMessageLinkLabel.TabStop = true;
            errorMessageLinkLabel.Text = "ErrorMessage";
            errorMessageLinkLabel.Visible = false;
            errorMessageLinkLabel.Click += errorMessageLinkLabel_Click;
            //
            // helpLinkLabel
            //
            helpLinkLabel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            helpLinkLabel.AutoSize = true;
            helpLinkLabel.Location = new System.Drawing.Point(158, 37);
            helpLinkLabel.Name = "helpLinkLabel";
            helpLinkLabel.Size = new System.Drawing.Size(40, 13);
            helpLinkLabel.TabIndex = 12;
            helpLinkLabel.TabStop = true;
            helpLinkLabel.Text = "Pomoc";
            helpLinkLabel.Visible = false;
            helpLinkLabel.LinkClicked += helpLinkLabel_LinkClicked;
            //
            // progressBar1
            //
            progressBar1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            progressBar1.Caption = "";
            progressBar1.Current = 0.0;
            progressBar1.Location = new System.Drawing.Point(3, 29);
            progressBar1.Margin = new Padding(2);
            progressBar1.Name = "progressBar1";
            progressBar1.Size = new System.Drawing.Size(194, 24);
            progressBar1.TabIndex = 4;
            progressBar1.Total = 100.0;
            //
            // TransferJobControl
            //
            AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            // MonitorForm sets each row's width; sizing to the contents made Mono narrow the rows at every layout.
            AutoSize = false;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Controls.Add(cancelButton);
            Controls.Add(pictureBox1);
            Controls.Add(playPauseButton);
            Controls.Add(BackupNameLinkLabel);
            Controls.Add(progressBar1);
            Controls.Add(helpLinkLabel);
            Controls.Add(errorMessageLinkLabel);
            Name = "TransferJobControl";
            Size = new System.Drawing.Size(200, 55);
            ((ISupportInitialize)pictureBox1).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
