/*
 * Sets up a monitor test: a uniquely named root with jobs and cloud subfolders, job files whose
 * startup data points the worker at the cloud folder, and the monitor window built through its
 * private Create method. Tests then read rows and private buttons by reflection. Window messages
 * are handled here only through Application.DoEvents calls. Parallel test runs are turned off for
 * the whole assembly, and Dispose closes the form and deletes the root.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;
using ZenleZa.Quaralix.BackupTransfer;
using ZenleZa.Quaralix.BackupTransfer.Monitor;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Monitor.Tests
{
    /// <summary>
    /// A jobs folder, a cloud folder for the worker stand-in, and the monitor as its start makes it.
    /// </summary>
    internal sealed class MonitorHarness : IDisposable
    {
        /// <summary>
        /// The help address the monitor gets through its endpoints object.
        /// </summary>
        public const string HelpUrl = "http://pomoc.test/";

        private MonitorForm _form;

        public MonitorHarness()
        {
            Directory.CreateDirectory(Jobs);
            Directory.CreateDirectory(Cloud);
        }

        /// <summary>
        /// A new GUID per harness keeps each test's folders apart.
        /// </summary>
        public string Root { get; } = Path.Combine(Path.GetTempPath(), "monitor-" + Guid.NewGuid().ToString("N"));

        public string Jobs => Path.Combine(Root, "jobs");

        public string Cloud => Path.Combine(Root, "cloud");

        /// <summary>
        /// Writes a backup of the given size and its job file; returns the job file's name.
        /// </summary>
        public string AddJob(string backupName, int size, BackupRetention retention = BackupRetention.LeaveBackupAfterTransfer, int chunkDelay = 0)
        {
            var backupPath = Path.Combine(Root, backupName);
            // The cast makes byte i equal to i mod 256, so a size of 300 gives the values 0 to
            // 255, then 0 to 43.
            File.WriteAllBytes(backupPath, Enumerable.Range(0, size).Select(i => (byte)i).ToArray());
            var startup = new XElement("BackupTransferStartup", new XAttribute("Cloud", Cloud), new XAttribute("ChunkDelay", chunkDelay));
            // The worker path is beside the test binaries and override is false. The startup bytes
            // are the UTF-8 text of the XML above, and no endpoints file is given.
            var definition = new TransferJobDefinition(backupPath, false, retention, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BackupTransferWorker.exe"),
                System.Text.Encoding.UTF8.GetBytes(startup.ToString()), null);
            var jobFile = Path.Combine(Jobs, backupName + "." + TransferJobDefinition.JobFileExtension);
            definition.ToXElement().Save(jobFile);

            return jobFile;
        }

        public MonitorForm Show()
        {
            _form = (MonitorForm)typeof(MonitorForm).Assembly.GetType("ZenleZa.Quaralix.BackupTransfer.Monitor.Program")
                .GetMethod("Create", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { Jobs, new Endpoints() });
            _form.Show();
            // Lets the window handle its pending messages once before the test inspects it.
            Application.DoEvents();

            return _form;
        }

        public static TransferJobControl[] Rows(MonitorForm form) => form.flowLayoutPanel1.Controls.OfType<TransferJobControl>().ToArray();

        public static TransferJobControl Row(MonitorForm form, string backupName) => Rows(form).Single(row => row.BackupNameLinkLabel.Text == backupName);

        /// <summary>
        /// Reads a private instance field by name; the name must match exactly, or GetField returns
        /// null.
        /// </summary>
        public static T Field<T>(object owner, string name) => (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        public static void Click(TransferJobControl row, string button)
        {
            Field<Button>(row, button).PerformClick();
            Application.DoEvents();
        }

        /// <summary>
        /// Runs the window's messages until the condition holds, for 30 seconds at most, then a little
        /// longer, for the rows to show the change that the worker's thread hands them.
        /// </summary>
        public static void WaitFor(Func<bool> condition)
        {
            // The test fails once 30 seconds pass. After the condition holds, 10 more passes of 20
            // ms, about 200 ms, let queued updates reach the rows.
            var end = DateTime.Now.AddSeconds(30);

            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Application.DoEvents();
                Thread.Sleep(20);
            }

            for (var i = 0; i < 10; i++)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        public void Dispose()
        {
            _form?.Dispose();
            // Deletes the root recursively, including the backups, job files and cloud copies.
            Directory.Delete(Root, true);
        }

        private class Endpoints : IOnlineEndpoints
        {
            public string WebHelp => HelpUrl;
        }
    }
}
