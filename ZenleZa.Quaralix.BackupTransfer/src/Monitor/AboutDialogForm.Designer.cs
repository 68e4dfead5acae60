using System;
using System.Windows.Forms;
using ZenleZa.Quaralix.BackupTransfer.Monitor.Properties;

namespace ZenleZa.Quaralix.BackupTransfer.Monitor
{
    partial class AboutDialogForm
    {
        private System.ComponentModel.IContainer components;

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
            this.label1 = new System.Windows.Forms.Label();
            this.lblWersja = new System.Windows.Forms.Label();
            this.button3 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 17);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(229, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "e-Archiwizacja nexo © ZenleZa S.A. 2014-2025";
            // 
            // lblWersja
            // 
            this.lblWersja.AutoSize = true;
            this.lblWersja.Location = new System.Drawing.Point(12, 46);
            this.lblWersja.Name = "lblWersja";
            this.lblWersja.Size = new System.Drawing.Size(43, 13);
            this.lblWersja.TabIndex = 1;
            this.lblWersja.Text = "Wersja ";
            // 
            // button3
            // 
            this.button3.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button3.Location = new System.Drawing.Point(197, 70);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(75, 23);
            this.button3.TabIndex = 4;
            this.button3.Text = "&Zamknij";
            this.button3.UseVisualStyleBackColor = true;
            // 
            // AboutDialogForm
            // 
            this.AcceptButton = this.button3;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button3;
            this.ClientSize = new System.Drawing.Size(284, 105);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.lblWersja);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutDialogForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "e-Archiwizacja nexo - o programie";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button button3;
        internal System.Windows.Forms.Label lblWersja;

    }


    internal static class AssemblyInfoAccess
    {
        internal static string FileVersionString
        {
            get
            {
                object[] customAttributes = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(System.Reflection.AssemblyFileVersionAttribute), false);
                return ((System.Reflection.AssemblyFileVersionAttribute)customAttributes[0]).Version;
            }
        }
    }
}
