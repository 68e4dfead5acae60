/*
 * Tests drive the monitor window end to end through MonitorHarness: each test adds backup job
 * files, shows the form, clicks a row's buttons by their private field names, waits for the job to
 * reach a state, and then checks the row, its caption and the files left in the root, cloud and
 * jobs folders. The monitor's list of rows comes from the job files. Uploads run in the
 * background, so tests wait for a state rather than checking right after a click. The last test
 * builds the non-public endpoints reader by reflection to check how it finds the help address.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using ZenleZa.Quaralix.BackupTransfer;
using ZenleZa.Quaralix.BackupTransfer.Monitor;
using static Monitor.Tests.MonitorHarness;

namespace Monitor.Tests
{
    public class MonitorTests
    {
        public MonitorTests()
        {
            // The expected captions use invariant formatting, such as "5,000" with a comma for
            // thousands and "97.7" with a dot for decimals, so the culture is fixed for every
            // test.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        [Fact]
        public void TheWindowListsJobsAndComesBackHiddenForANewOne()
        {
            using (var harness = new MonitorHarness())
            {
                harness.AddJob("Firma_1.bak", 10);
                harness.AddJob("Firma_2.bak", 10);
                var form = harness.Show();

                Assert.Equal(new[] { "Firma_1.bak", "Firma_2.bak" }, Rows(form).Select(row => row.BackupNameLinkLabel.Text).OrderBy(name => name));
                Assert.All(Rows(form), row => Assert.Equal("Gotowe do wysłania", row.progressBar1.Caption));
                Assert.All(Rows(form), row => Assert.Equal(HelpUrl, row.HelpUrl));

                // Closing the window only hides it: the form stays alive so that a later job can
                // show it again.
                form.Close();
                Application.DoEvents();
                Assert.False(form.Visible);
                Assert.False(form.IsDisposed);

                harness.AddJob("Firma_3.bak", 10);
                // A job added while the window is hidden must bring the window back with a row for
                // each of the three jobs.
                WaitFor(() => form.Visible && Rows(form).Length == 3);
            }
        }

        [Fact]
        public void PlayUploadsTheBackupAndOkRemovesTheRow()
        {
            using (var harness = new MonitorHarness())
            {
                // With 300,000 bytes and a delay between chunks, the upload stays in the
                // Transferring state long enough for its state change to be recorded.
                var jobFile = harness.AddJob("Firma.bak", 300000, chunkDelay: 20);
                var row = Row(harness.Show(), "Firma.bak");
                var states = new List<TransferJobState>();
                // Each property change records the current state. Distinct then reduces the list
                // to the order in which each state first appeared.
                row.Job.PropertyChanged += (sender, e) => states.Add(row.Job.State);

                Click(row, "playPauseButton");
                WaitFor(() => row.Job.State == TransferJobState.Finished);

                Assert.Equal("Checking Transferring Finished", string.Join(" ", states.Distinct()));
                Assert.Equal(File.ReadAllBytes(Path.Combine(harness.Root, "Firma.bak")), File.ReadAllBytes(Path.Combine(harness.Cloud, "Firma.bak")));
                // A finished transfer deletes its job file. The next click on the same button acts
                // as OK and disposes the row.
                Assert.False(File.Exists(jobFile));
                Click(row, "playPauseButton");
                Assert.True(row.IsDisposed);
            }
        }

        [Fact]
        public void AFailingWorkerShowsItsMessageInRedWithHelpAndAnErrorFile()
        {
            using (var harness = new MonitorHarness())
            {
                harness.AddJob("Firma.bak", 10);
                // An existing file of the same name in the cloud folder makes the upload fail,
                // which gives a known error message to check.
                File.WriteAllText(Path.Combine(harness.Cloud, "Firma.bak"), "");
                var row = Row(harness.Show(), "Firma.bak");

                Click(row, "playPauseButton");
                WaitFor(() => row.Job.State == TransferJobState.Failed);

                var message = Field<Label>(row, "errorMessageLinkLabel");
                Assert.Equal("Plik Firma.bak jest już w chmurze.", row.Job.ErrorMessage);
                Assert.True(message.Visible && message.Text == row.Job.ErrorMessage && message.ForeColor == Color.Red);
                Assert.True(Field<LinkLabel>(row, "helpLinkLabel").Visible);
                // The error file is written next to the job files, under the backup name plus a
                // fixed suffix, and it holds the message.
                Assert.Equal(Path.Combine(harness.Jobs, "Firma.bak.AwCjob-nexo-error"), row.Job.ErrorFileName);
                Assert.Contains(row.Job.ErrorMessage, File.ReadAllText(row.Job.ErrorFileName));
            }
        }

        [Fact]
        public void PauseStopsTheWorkerAndPlayStartsItAgain()
        {
            using (var harness = new MonitorHarness())
            {
                // At one million bytes with a 50 ms delay per chunk, the test has time to pause
                // mid-transfer. DeleteBackupAfterTransfer is checked at the end by the missing
                // source file.
                harness.AddJob("Firma.bak", 1000000, BackupRetention.DeleteBackupAfterTransfer, chunkDelay: 50);
                var row = Row(harness.Show(), "Firma.bak");

                Click(row, "playPauseButton");
                WaitFor(() => row.Job.State == TransferJobState.Transferring);
                // Pausing sets Paused at once, without waiting, and the caption keeps the amount
                // sent so far.
                Click(row, "playPauseButton");

                Assert.Equal(TransferJobState.Paused, row.Job.State);
                Assert.StartsWith("Wysłano ", row.progressBar1.Caption);
                Click(row, "playPauseButton");
                WaitFor(() => row.Job.State == TransferJobState.Finished);
                Assert.Equal(1000000, new FileInfo(Path.Combine(harness.Cloud, "Firma.bak")).Length);
                Assert.False(File.Exists(Path.Combine(harness.Root, "Firma.bak")));
            }
        }

        [Fact]
        public void CancelDropsTheJobAndItsRow()
        {
            using (var harness = new MonitorHarness())
            {
                var jobFile = harness.AddJob("Firma.bak", 10);
                var row = Row(harness.Show(), "Firma.bak");

                // Cancel removes the job file and the row but leaves the backup itself in the root
                // folder.
                Click(row, "cancelButton");

                Assert.True(row.IsDisposed);
                Assert.False(File.Exists(jobFile));
                Assert.True(File.Exists(Path.Combine(harness.Root, "Firma.bak")));
            }
        }

        /// <summary>
        /// The units match division by 1024: 100000 / 1024 = 97.66, shown as 97.7 KB, and 20000000
        /// / 1048576 = 19.07, shown as 19.1 MB. Below that size the caption stays in bytes.
        /// </summary>
        [Theory]
        [InlineData(5000, "Wysłano 5,000 z 5,000 B")]
        [InlineData(100000, "Wysłano 97.7 z 97.7 KB")]
        [InlineData(20000000, "Wysłano 19.1 z 19.1 MB")]
        public void TheCaptionTakesTheUnitOfTheBackupsSize(int size, string caption)
        {
            using (var harness = new MonitorHarness())
            {
                harness.AddJob("Firma.bak", size);
                var row = Row(harness.Show(), "Firma.bak");

                Click(row, "playPauseButton");
                WaitFor(() => row.Job.State == TransferJobState.Finished);

                Assert.Equal(caption, row.progressBar1.Caption);
            }
        }

        [Fact]
        public void AboutShowsTheVersionAndEndEndsTheProgram()
        {
            using (var harness = new MonitorHarness())
            {
                var form = harness.Show();
                string version = null;
                // The WinForms timer ticks on this thread's message loop. It reads the About
                // dialog's version label and closes the dialog, so the menu click returns even if
                // the dialog is shown modally.
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (sender, e) =>
                {
                    var about = Application.OpenForms.OfType<AboutDialogForm>().FirstOrDefault();
                    version = about?.lblWersja.Text;
                    about?.Close();
                };
                timer.Start();

                Field<ToolStripMenuItem>(form, "oProgramieToolStripMenuItem").PerformClick();
                timer.Dispose();

                Assert.Equal("Wersja 1.0.0.0", version);
                Field<ToolStripMenuItem>(form, "zamknijToolStripMenuItem").PerformClick();
                Application.DoEvents();
                Assert.False(form.Visible);
            }
        }

        [Theory]
        [InlineData("WebHelp=http://pomoc.test/ \nInne=x", "http://pomoc.test/")]
        [InlineData("Inne=x", "https://helptest.cloud.example")]
        [InlineData(null, "https://help.cloud.example")]
        public void TheHelpAddressComesFromTheEndpointsFile(string contents, string webHelp)
        {
            // GetTempFileName creates the file. Deleting it leaves a path to a missing file for
            // the null case.
            var file = Path.GetTempFileName();
            File.Delete(file);

            if (contents != null)
            {
                File.WriteAllText(file, contents);
            }

            // OnlineEndpoints is not public, so it is built through its non-public constructor,
            // which takes the file path. The cases show that the WebHelp value is trimmed and that
            // a file without the key gives a different default than a missing file.
            var endpoints = (IOnlineEndpoints)Activator.CreateInstance(typeof(MonitorForm).Assembly.GetType("ZenleZa.Quaralix.BackupTransfer.Monitor.OnlineEndpoints"),
                BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { file }, null);

            Assert.Equal(webHelp, endpoints.WebHelp);
        }
    }
}
