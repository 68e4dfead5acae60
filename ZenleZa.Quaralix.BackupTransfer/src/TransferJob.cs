using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace ZenleZa.Quaralix.BackupTransfer
{
    public enum TransferJobState
    {
        Ready,
        Checking,
        Transferring,
        Paused,
        Failed,
        Finished
    }

    /// <summary>
    /// A transfer job read from its job file. Start writes the startup file and runs the definition's
    /// worker with it, the backup path, the override flag and the endpoints file. The worker prints
    /// "&lt;transferred&gt; &lt;total&gt;" lines as it uploads, exits with 0 when done, and otherwise says why
    /// on its error output. PropertyChanged is raised on the worker's thread, never under the job's lock.
    /// </summary>
    public sealed class TransferJob : INotifyPropertyChanged
    {
        private TransferJob(string jobFileName, TransferJobDefinition definition)
        {
            _jobFileName = jobFileName;
            Definition = definition;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public TransferJobDefinition Definition { get; }

        public string ErrorFileName { get; private set; }

        public string ErrorMessage { get; private set; }

        public TransferJobState State
        {
            get
            {
                return _state;
            }
        }

        public long TotalBytes { get; private set; }

        public long TransferredBytes
        {
            get
            {
                return Interlocked.Read(ref _transferredBytes);
            }
        }

        /// <summary>
        /// Returns null when the file holds no job definition, or none yet.
        /// </summary>
        public static TransferJob FromFile(string jobFileName)
        {
            try
            {
                // Read from a stream: XElement.Load would take the name as a URI and turn a backslash in it into '/'.
                using (FileStream stream = File.OpenRead(jobFileName))
                {
                    TransferJobDefinition definition = TransferJobDefinition.FromXElement(XElement.Load(stream));

                    return definition == null ? null : new TransferJob(jobFileName, definition);
                }
            }
            catch (Exception e) when (e is IOException || e is XmlException || e is UnauthorizedAccessException)
            {
                return null;
            }
        }

        public void Start()
        {
            Process worker = null;

            lock (_lock)
            {
                if (_worker != null || _state == TransferJobState.Finished)
                {
                    return;
                }

                string startupFileName = Path.GetTempFileName();
                File.WriteAllBytes(startupFileName, Definition.StartupFileContents);

                var startInfo = new ProcessStartInfo(Definition.WorkerPath)
                {
                    Arguments = string.Join(" ", new[] { startupFileName, Definition.BackupPath, Definition.BackupOverride.ToString(), Definition.EndpointsFilePath }
                        .Where(argument => argument != null)
                        .Select(argument => "\"" + argument + "\"")),
                    CreateNoWindow = true,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    UseShellExecute = false
                };

                try
                {
                    worker = _worker = Process.Start(startInfo);
                    _state = TransferJobState.Checking;
                    new Thread(() => Follow(worker, startupFileName)) { IsBackground = true }.Start();
                }
                catch (Exception e) when (e is Win32Exception || e is IOException || e is InvalidOperationException)
                {
                    File.Delete(startupFileName);
                    Fail(e.Message, e.ToString());
                }
            }

            Raise(nameof(State));
        }

        /// <summary>
        /// Ends the worker; Start begins the upload again.
        /// </summary>
        public void Stop()
        {
            Process worker;

            lock (_lock)
            {
                worker = _worker;
                _worker = null;

                if (worker == null)
                {
                    return;
                }

                _state = TransferJobState.Paused;
            }

            try
            {
                worker.Kill();
            }
            catch (InvalidOperationException)
            {
                // The worker has already ended.
            }

            Raise(nameof(State));
        }

        /// <summary>
        /// Stops the job and drops it: its job file and error file are removed.
        /// </summary>
        public void Cancel()
        {
            Stop();
            DeleteJobFiles();
        }

        private void Follow(Process worker, string startupFileName)
        {
            var errorOutput = worker.StandardError.ReadToEndAsync();
            string line;

            while ((line = worker.StandardOutput.ReadLine()) != null)
            {
                string[] values = line.Split(' ');
                bool started;

                if (values.Length != 2 || !long.TryParse(values[0], out long transferred) || !long.TryParse(values[1], out long total))
                {
                    continue;
                }

                lock (_lock)
                {
                    if (worker != _worker)
                    {
                        break;
                    }

                    started = _state == TransferJobState.Checking;
                    TotalBytes = total;
                    Interlocked.Exchange(ref _transferredBytes, transferred);
                    _state = TransferJobState.Transferring;
                }

                Raise(started ? nameof(State) : nameof(TransferredBytes));
            }

            worker.WaitForExit();
            File.Delete(startupFileName);

            bool ended;

            lock (_lock)
            {
                // A stopped or cancelled worker's end changes nothing.
                ended = worker == _worker;

                if (ended)
                {
                    _worker = null;

                    if (worker.ExitCode == 0)
                    {
                        Finish();
                    }
                    else
                    {
                        string errors = errorOutput.Result.Trim();
                        string message = errors.Split('\n').Last().Trim();

                        Fail(message.Length > 0 ? message : "Kod wyjścia programu wysyłającego: " + worker.ExitCode, errors + Environment.NewLine + "Kod wyjścia: " + worker.ExitCode);
                    }
                }
            }

            worker.Dispose();

            if (ended)
            {
                Raise(nameof(State));
            }
        }

        /// <summary>
        /// Called under the lock; the caller raises the change.
        /// </summary>
        private void Finish()
        {
            DeleteJobFiles();

            if (Definition.BackupRetention == BackupRetention.DeleteBackupAfterTransfer)
            {
                File.Delete(Definition.BackupPath);
            }

            _state = TransferJobState.Finished;
        }

        /// <summary>
        /// Called under the lock; the caller raises the change.
        /// </summary>
        private void Fail(string message, string details)
        {
            ErrorFileName = Path.ChangeExtension(_jobFileName, TransferJobDefinition.JobErrorFileExtension);
            File.WriteAllText(ErrorFileName, details);
            ErrorMessage = message;
            _state = TransferJobState.Failed;
        }

        private void DeleteJobFiles()
        {
            File.Delete(_jobFileName);

            if (ErrorFileName != null)
            {
                File.Delete(ErrorFileName);
            }
        }

        private void Raise(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private readonly object _lock = new object();
        private readonly string _jobFileName;
        private Process _worker;
        private TransferJobState _state;
        private long _transferredBytes;
    }
}
