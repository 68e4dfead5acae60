// Stand-in for SQL Server, which this machine can't run: see TdsServer.
// Usage: dotnet run --project stubs/SqlServer -- <port> <data folder> <login>=<password> [...]
using SqlServerStandIn;

var logins = args.Skip(2).Select(login => login.Split('=', 2)).ToDictionary(login => login[0], login => login[1]);
var server = new TdsServer(int.Parse(args[0]), args[1], logins);

server.Start();
Console.WriteLine($"SQL Server stand-in on 127.0.0.1,{server.Port}; databases in {Path.GetFullPath(args[1])}, backups in {server.BackupDirectory}");
await Task.Delay(Timeout.Infinite);
