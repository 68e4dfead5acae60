namespace ZenleZa.Quaralix.BackupTransfer
{
    /// <summary>
    /// What becomes of the local backup once a transfer job has uploaded it.
    /// </summary>
    public enum BackupRetention
    {
        LeaveBackupAfterTransfer,
        DeleteBackupAfterTransfer
    }
}
