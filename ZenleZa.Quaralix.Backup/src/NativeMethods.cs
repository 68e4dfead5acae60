using System.Runtime.InteropServices;

namespace ZenleZa.Quaralix.Backup
{
    /// <summary>
    /// Metody z <see href="http://www.microsoft.com/pl-pl/default.aspx">bibliotek natywnych</see>.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Określa odwołanie do nadrzędnego procesu.
        /// </summary>
        public const int ATTACH_PARENT_PROCESS = (-1);

        /// <summary>
        /// Dołącza okno konsoli.
        /// </summary>
        /// <param name="dwProcessId">Identyfikator procesu.</param>
        [DllImport("kernel32.dll")]
        public static extern bool AttachConsole(int dwProcessId);
    }
}
