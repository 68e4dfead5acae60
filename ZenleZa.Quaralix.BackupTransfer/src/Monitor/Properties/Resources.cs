using System.Drawing;
using System.Globalization;
using System.IO;
using System.Resources;

namespace ZenleZa.Quaralix.BackupTransfer.Monitor.Properties
{
    /// <summary>
    /// The monitor's resources: the strings of Resources.resx, and the images and icon embedded from
    /// the Resources folder (blank placeholders for the product's art).
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Created lazily on first use. The base name must match the embedded resources name.
        /// </summary>
        private static ResourceManager s_resourceManager;

        internal static ResourceManager ResourceManager
        {
            get { return s_resourceManager ?? (s_resourceManager = new ResourceManager("ZenleZa.Quaralix.BackupTransfer.Monitor.Properties.Resources", typeof(Resources).Assembly)); }
        }

        /// <summary>
        /// When this is null, ResourceManager looks strings up in the current UI culture.
        /// </summary>
        internal static CultureInfo Culture { get; set; }

        /// <summary>
        /// Every access builds a new object from a new stream. The caller owns it and should
        /// dispose it.
        /// </summary>
        internal static Icon MonitorIcon
        {
            get { return new Icon(GetStream("MonitorIcon.ico")); }
        }

        internal static Bitmap play
        {
            // A GDI+ bitmap needs its source stream open for its whole life, so the stream is not
            // disposed here.
            get { return new Bitmap(GetStream("play.png")); }
        }

        internal static Bitmap pause
        {
            get { return new Bitmap(GetStream("pause.png")); }
        }

        internal static Bitmap repeat
        {
            get { return new Bitmap(GetStream("repeat.png")); }
        }

        internal static Bitmap delete
        {
            get { return new Bitmap(GetStream("delete.png")); }
        }

        internal static Bitmap upload
        {
            get { return new Bitmap(GetStream("upload.png")); }
        }

        internal static Bitmap OK
        {
            get { return new Bitmap(GetStream("OK.png")); }
        }

        internal static string UploadToolTip
        {
            // GetString returns null when the key is missing in every culture.
            get { return ResourceManager.GetString("UploadToolTip", Culture); }
        }

        internal static string StartToolTip
        {
            get { return ResourceManager.GetString("StartToolTip", Culture); }
        }

        internal static string PauseToolTip
        {
            get { return ResourceManager.GetString("PauseToolTip", Culture); }
        }

        internal static string RetryToolTip
        {
            get { return ResourceManager.GetString("RetryToolTip", Culture); }
        }

        internal static string RemoveToolTip
        {
            get { return ResourceManager.GetString("RemoveToolTip", Culture); }
        }

        internal static string ReadyProgressCaption
        {
            get { return ResourceManager.GetString("ReadyProgressCaption", Culture); }
        }

        internal static string CheckingProgressCaption
        {
            get { return ResourceManager.GetString("CheckingProgressCaption", Culture); }
        }

        internal static string ProgressErrorCaption
        {
            get { return ResourceManager.GetString("ProgressErrorCaption", Culture); }
        }

        internal static string UploadingBytesProgressCaption
        {
            get { return ResourceManager.GetString("UploadingBytesProgressCaption", Culture); }
        }

        internal static string UploadedBytesProgressCaption
        {
            get { return ResourceManager.GetString("UploadedBytesProgressCaption", Culture); }
        }

        internal static string UploadingKilobytesProgressCaption
        {
            get { return ResourceManager.GetString("UploadingKilobytesProgressCaption", Culture); }
        }

        internal static string UploadedKilobytesProgressCaption
        {
            get { return ResourceManager.GetString("UploadedKilobytesProgressCaption", Culture); }
        }

        internal static string UploadingMegabytesProgressCaption
        {
            get { return ResourceManager.GetString("UploadingMegabytesProgressCaption", Culture); }
        }

        internal static string UploadedMegabytesProgressCaption
        {
            get { return ResourceManager.GetString("UploadedMegabytesProgressCaption", Culture); }
        }

        /// <summary>
        /// The name must match the manifest resource name exactly. A missing resource gives null,
        /// and the Icon or Bitmap constructor then throws.
        /// </summary>
        private static Stream GetStream(string name)
        {
            return typeof(Resources).Assembly.GetManifestResourceStream(name);
        }
    }
}
