namespace ZenleZa.Quaralix.BackupTransfer.Monitor
{
    /// <summary>
    /// Addresses of the online services that the monitor links to.
    /// </summary>
    public interface IOnlineEndpoints
    {
        string WebHelp { get; }
    }
}
