/*
 * Modal about box whose constructor builds the designer controls, then applies the shared monitor
 * icon.
 */
using System.Windows.Forms;

namespace ZenleZa.Quaralix.BackupTransfer.Monitor
{
    public partial class AboutDialogForm : Form
    {
        public AboutDialogForm()
        {
            InitializeComponent();

            Icon = ZenleZa.Quaralix.BackupTransfer.Monitor.Properties.Resources.MonitorIcon;
        }
    }
}
