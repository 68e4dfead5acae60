/*
 * Immutable description of one backup transfer job: the backup path, whether it may be
 * overwritten, its retention setting, the worker path, the startup file bytes and an optional
 * endpoints file path. The constructor rejects empty or undefined required values, and ToXElement
 * and FromXElement convert to and from a version-1 XML element whose attributes carry every field,
 * the bytes as Base64. FromXElement reports bad or missing input as null rather than throwing,
 * except for a null element. Static members give the default jobs directory and the job file
 * extensions.
 */
using System;
using System.Xml.Linq;
using System.IO;

namespace ZenleZa.Quaralix.BackupTransfer
{
    public sealed class TransferJobDefinition
    {
        public TransferJobDefinition(
            string backupPath,
            bool backupOverride,
            BackupRetention backupRetention,
            string workerPath,
            byte[] startupFileContents,
            string endpointsFilePath)
        {
            // Every check throws ArgumentOutOfRangeException, even for null, which FromXElement
            // relies on by catching ArgumentException. endpointsFilePath is not checked and may be
            // null.
            if (string.IsNullOrEmpty(backupPath))
            {
                throw new ArgumentOutOfRangeException(nameof(backupPath), "backupPath is null or empty");
            }

            if (!Enum.IsDefined(typeof(BackupRetention), backupRetention))
            {
                throw new ArgumentOutOfRangeException(nameof(backupRetention), "backupRetention is not defined");
            }

            if (string.IsNullOrEmpty(workerPath))
            {
                throw new ArgumentOutOfRangeException(nameof(workerPath), "workerPath is null or empty");
            }

            if (startupFileContents == null || startupFileContents.Length == 0)
            {
                throw new ArgumentOutOfRangeException(nameof(startupFileContents), "startupFileContents is null or empty");
            }

            _backupPath = backupPath;
            _backupOverride = backupOverride;
            _backupRetention = backupRetention;
            _workerPath = workerPath;
            _startupFileContents = startupFileContents;
            _endpointsFilePath = endpointsFilePath;
        }

        public string BackupPath
        {
            get
            {
                return _backupPath;
            }
        }

        internal string BackupName
        {
            get
            {
                // For D:\backups\db.bak this gives db.bak, and BackupBaseDirectory gives
                // D:\backups.
                return Path.GetFileName(_backupPath);
            }
        }

        internal string BackupBaseDirectory
        {
            get
            {
                return Path.GetDirectoryName(_backupPath);
            }
        }

        internal bool BackupOverride
        {
            get
            {
                return _backupOverride;
            }
        }

        public BackupRetention BackupRetention
        {
            get
            {
                return _backupRetention;
            }
        }

        public string WorkerPath
        {
            get
            {
                return _workerPath;
            }
        }

        internal byte[] StartupFileContents
        {
            get
            {
                return _startupFileContents;
            }
        }

        public string EndpointsFilePath
        {
            get
            {
                return _endpointsFilePath;
            }
        }

        public XElement ToXElement()
        {
            // XAttribute writes the bool as true or false and the enum as its member name, both of
            // which FromXElement parses back.
            var xelement = new XElement(XmlNames.BackupTransferJobDefinition,
                new XAttribute(XmlNames.Version, 1),
                new XAttribute(XmlNames.BackupPath, _backupPath),
                new XAttribute(XmlNames.BackupOverride, _backupOverride),
                new XAttribute(XmlNames.BackupRetention, _backupRetention),
                new XAttribute(XmlNames.WorkerPath, _workerPath),
                new XAttribute(XmlNames.StartupFileContents, Convert.ToBase64String(_startupFileContents)));

            // The attribute is left out when there is no endpoints file, which FromXElement reads
            // back as null.
            if (_endpointsFilePath != null)
            {
                xelement.Add(new XAttribute(XmlNames.EndpointsFilePath, _endpointsFilePath));
            }

            return xelement;
        }

        // Returns null if element couldn't be parsed.
        public static TransferJobDefinition FromXElement(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            // A wrong element name is treated like any other unparsable input.
            if (element.Name != XmlNames.BackupTransferJobDefinition)
            {
                return null;
            }

            XAttribute versionAttr = element.Attribute(XmlNames.Version);

            // Version is compared as text, so only exactly "1" is accepted; "1.0" or " 1" returns
            // null.
            if (versionAttr == null || versionAttr.Value != "1")
            {
                return null;
            }

            XAttribute backupPathAttr = element.Attribute(XmlNames.BackupPath);

            if (backupPathAttr == null)
            {
                return null;
            }

            XAttribute backupRetentionAttr = element.Attribute(XmlNames.BackupRetention);

            if (backupRetentionAttr == null)
            {
                return null;
            }

            XAttribute workerPathAttr = element.Attribute(XmlNames.WorkerPath);

            if (workerPathAttr == null)
            {
                return null;
            }

            XAttribute startupFileContentsAttr = element.Attribute(XmlNames.StartupFileContents);

            if (startupFileContentsAttr == null)
            {
                return null;
            }

            // These two are optional: a missing BackupOverride becomes false and a missing
            // EndpointsFilePath becomes null.
            XAttribute backupOverrideAttr = element.Attribute(XmlNames.BackupOverride);
            XAttribute endpointsFileAttr = element.Attribute(XmlNames.EndpointsFilePath);

            try
            {
                // An empty attribute decodes to an empty array, which the constructor rejects and
                // so yields null, as does text that is not valid Base64.
                byte[] startupFileContents = Convert.FromBase64String(startupFileContentsAttr.Value);
                string endpointsFilePath = endpointsFileAttr != null ? endpointsFileAttr.Value : null;

                // Enum.Parse also accepts numeric text such as "7"; if that is not a defined
                // member, the constructor's ArgumentOutOfRangeException is caught as
                // ArgumentException and null is returned. bool.Parse ignores case, but text like
                // "yes" throws FormatException.
                return new TransferJobDefinition(
                    backupPath: backupPathAttr.Value,
                    backupOverride: backupOverrideAttr != null ? bool.Parse(backupOverrideAttr.Value) : false,
                    backupRetention: (BackupRetention)Enum.Parse(typeof(BackupRetention), backupRetentionAttr.Value, ignoreCase: false),
                    workerPath: workerPathAttr.Value,
                    startupFileContents: startupFileContents,
                    endpointsFilePath: endpointsFilePath
                );
            }
            catch (FormatException)
            {
                return null;
            }
            catch (ArgumentException)
            {
                return null;
            }
            catch (OverflowException)
            {
                // Enum.Parse throws this for numeric text outside the range of the enum's
                // underlying type.
                return null;
            }
        }

        public static string DefaultJobsDirectory
        {
            get
            {
                // Jobs live under the user's local application data folder.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZenleZa\\AwC-nexo");
            }
        }

        public static string JobFileExtension
        {
            get
            {
                // Returned without a leading dot.
                return "AwCjob-nexo";
            }
        }

        public static string JobErrorFileExtension
        {
            get
            {
                return "AwCjob-nexo-error";
            }
        }

        /// <summary>
        /// Attribute and element names of the XML form; renaming one breaks reading of job
        /// definitions already saved with the old name.
        /// </summary>
        private class XmlNames
        {
            internal const string BackupTransferJobDefinition = "BackupTransferJobDefinition";
            internal const string Version = "Version";
            internal const string BackupPath = "BackupPath";
            internal const string BackupOverride = "BackupOverride";
            internal const string BackupRetention = "BackupRetention";
            internal const string WorkerPath = "WorkerPath";
            internal const string StartupFileContents = "StartupFileContents";
            internal const string EndpointsFilePath = "EndpointsFilePath";
        }

        private readonly string _backupPath;
        private readonly bool _backupOverride;
        private readonly BackupRetention _backupRetention;
        private readonly string _workerPath;
        private readonly byte[] _startupFileContents;
        private readonly string _endpointsFilePath;
    }
}
