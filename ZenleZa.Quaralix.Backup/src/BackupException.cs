using System;

namespace ZenleZa.Quaralix.Backup
{
    /// <summary>
    /// Reprezentuje wyjątek zgłaszany przez klasę <see cref="Workflow"/>.
    /// </summary>
    [Serializable]
    public class BackupException : Exception
    {
        /// <summary>
        /// Inicjalizuje nową instancję wyjątku <see cref="BackupException"/> z domyślnie zainicjowanymi właściwościami.
        /// </summary>
        public BackupException()
        {
        }

        /// <summary>
        /// Inicjalizuje nową instancję klasy <see cref="BackupException"/> o podanym komunikacie.
        /// </summary>
        /// <param name="message">Komunikat wyjątku.</param>
        public BackupException(string message)
            : base(message)
        {
        }
        
        /// <summary>
        /// Inicjalizuje nową instancję klasy <see cref="BackupException"/> z podanym komunikatem i wyjątkiem wewnętrznym.
        /// </summary>
        /// <param name="message">Komunikat wyjątku.</param>
        /// <param name="innerException">Wyjątek wewnętrzny.</param>
        public BackupException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
