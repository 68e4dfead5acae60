// Stand-in for SQL Server, which this machine can't run. A small TDS 7.4 server on 127.0.0.1 that
// Microsoft.Data.SqlClient connects to as it is: prelogin, TLS inside the prelogin packets (a
// self-signed certificate), SQL logins, batches and sp_executesql calls with parameters. A database
// is the file <name>.mdf in the data folder, and its extended properties are the name=value lines of
// <name>.properties beside it. It serves only the statements that the backup program sends, doing
// their work on those files, and reports anything else as a SQL Server error.
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn;

public sealed class TdsServer
{
    private const byte BatchMessage = 0x01, RpcMessage = 0x03, ReplyMessage = 0x04, AttentionMessage = 0x06, PreloginMessage = 0x12;
    private const ushort DoneCount = 0x10, DoneError = 0x02, DoneAttention = 0x20;
    private static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];

    private readonly TcpListener _listener;
    private readonly string _dataDirectory;
    private readonly IReadOnlyDictionary<string, string> _logins;
    private readonly X509Certificate2 _certificate = CreateCertificate();

    public TdsServer(int port, string dataDirectory, IReadOnlyDictionary<string, string> logins)
    {
        _listener = new TcpListener(IPAddress.Loopback, port);
        _dataDirectory = Path.GetFullPath(dataDirectory);
        _logins = logins;
        Directory.CreateDirectory(BackupDirectory);
    }

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    public string BackupDirectory => Path.Combine(_dataDirectory, "Backup");

    public void Start()
    {
        _listener.Start();
        _ = Task.Run(async () =>
        {
            while (true)
            {
                var client = await _listener.AcceptTcpClientAsync();
                _ = Task.Run(() => Serve(client));
            }
        });
    }

    private static X509Certificate2 CreateCertificate()
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));

        return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pkcs12), null);
    }

    private void Serve(TcpClient client)
    {
        using var _ = client;
        var connection = new Connection();

        try
        {
            var network = client.GetStream();
            ReadMessage(network);
            // VERSION 16.0.1000, ENCRYPTION on, INSTOPT ok, THREADID empty, MARS off.
            WriteMessage(network, ReplyMessage, [0x00, 0, 21, 0, 6, 0x01, 0, 27, 0, 1, 0x02, 0, 28, 0, 1, 0x03, 0, 29, 0, 0, 0x04, 0, 29, 0, 1, 0xFF,
                16, 0, 0x03, 0xE8, 0, 0, 0x01, 0x00, 0x00], 4096);

            var prelogin = new PreloginStream(network);
            var tls = new SslStream(prelogin);
            // TLS 1.2 is the only protocol enabled here, whatever else the client offers.
            tls.AuthenticateAsServer(new SslServerAuthenticationOptions { ServerCertificate = _certificate, EnabledSslProtocols = SslProtocols.Tls12 });
            prelogin.Passthrough = true;

            var reply = new TokenWriter();

            if (!Login(ReadMessage(tls).Data, connection, reply))
            {
                reply.Done(0xFD, DoneError, 0);
                WriteMessage(tls, ReplyMessage, reply.ToArray(), 4096);
                return;
            }

            WriteMessage(tls, ReplyMessage, reply.ToArray(), connection.PacketSize);

            while (true)
            {
                var (type, data) = ReadMessage(tls);
                reply = new TokenWriter();

                switch (type)
                {
                    case BatchMessage:
                        var batch = Encoding.Unicode.GetString(data, BitConverter.ToInt32(data, 0), data.Length - BitConverter.ToInt32(data, 0));
                        Execute(connection, batch, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase), reply, 0xFD);
                        break;
                    case RpcMessage:
                        ExecuteRpc(connection, data, reply);
                        break;
                    case AttentionMessage:
                        reply.Done(0xFD, DoneAttention, 0);
                        break;
                    default:
                        reply.Error(40000, $"The SQL Server stand-in does not serve TDS messages of type {type}.");
                        reply.Done(0xFD, DoneError, 0);
                        break;
                }

                WriteMessage(tls, ReplyMessage, reply.ToArray(), connection.PacketSize);
            }
        }
        catch (Exception e) when (e is IOException or EndOfStreamException or AuthenticationException or ObjectDisposedException)
        {
        }
    }

    private bool Login(byte[] login, Connection connection, TokenWriter reply)
    {
        string Field(int index)
        {
            int offset = BitConverter.ToUInt16(login, 36 + 4 * index), length = BitConverter.ToUInt16(login, 38 + 4 * index);
            return Encoding.Unicode.GetString(login, offset, length * 2);
        }

        var user = Field(1);
        var passwordOffset = BitConverter.ToUInt16(login, 44);
        var password = login.Skip(passwordOffset).Take(BitConverter.ToUInt16(login, 46) * 2)
            .Select(b => (byte)(((b ^ 0xA5) << 4) | ((b ^ 0xA5) >> 4))).ToArray();
        var database = Field(8).Length > 0 ? Field(8) : "master";

        // Only the SQL logins given on the command line are known here, with passwords compared as
        // plain strings; SQL Server also accepts Windows authentication.
        if (!_logins.TryGetValue(user, out var expected) || expected != Encoding.Unicode.GetString(password))
        {
            reply.Error(18456, $"Login failed for user '{user}'.", 14, 1);
            return false;
        }

        if (!DatabaseExists(database))
        {
            reply.Error(4060, $"Cannot open database \"{database}\" requested by the login. The login failed.", 11, 1);
            return false;
        }

        connection.Database = database;
        connection.PacketSize = BitConverter.ToInt32(login, 8);
        reply.EnvChange(1, database, "master");
        reply.Token(0xE3, w => { w.Write((byte)7); w.Write((byte)Collation.Length); w.Write(Collation); w.Write((byte)0); });
        reply.EnvChange(4, connection.PacketSize.ToString(), "4096");
        reply.Token(0xAD, w => { w.Write((byte)1); w.Write(new byte[] { 0x74, 0, 0, 4 }); TokenWriter.BVarChar(w, "Microsoft SQL Server"); w.Write(new byte[] { 16, 0, 0x03, 0xE8 }); });
        reply.Done(0xFD, 0, 0);

        return true;
    }

    private void ExecuteRpc(Connection connection, byte[] data, TokenWriter reply)
    {
        var reader = new BinaryReader(new MemoryStream(data));
        reader.ReadBytes(reader.ReadInt32() - 4);

        // Only sp_executesql is served here, and any other procedure gets error 2812, where SQL
        // Server runs any stored procedure by name or ID.
        if (reader.ReadUInt16() != 0xFFFF || reader.ReadUInt16() != 10)
        {
            reply.Error(2812, "The SQL Server stand-in serves sp_executesql alone.");
            reply.Done(0xFE, DoneError, 0);
            return;
        }

        reader.ReadUInt16();
        var values = new List<(string Name, object Value)>();

        while (reader.BaseStream.Position < data.Length)
        {
            var name = Encoding.Unicode.GetString(reader.ReadBytes(reader.ReadByte() * 2));
            reader.ReadByte();
            values.Add((name.TrimStart('@'), ReadValue(reader)));
        }

        var parameters = values.Skip(2).ToDictionary(v => v.Name, v => v.Value, StringComparer.OrdinalIgnoreCase);

        if (Execute(connection, (string)values[0].Value, parameters, reply, 0xFF))
        {
            reply.Token(0x79, w => w.Write(0), withLength: false);
        }

        reply.Done(0xFE, 0, 0);
    }

    private static object ReadValue(BinaryReader reader)
    {
        // Only nvarchar and int parameters are read, and any other type throws
        // InvalidDataException, where SQL Server accepts other parameter types too.
        switch (reader.ReadByte())
        {
            case 0xE7:
                var maximum = reader.ReadUInt16();
                reader.ReadBytes(5);

                if (maximum != 0xFFFF)
                {
                    var length = reader.ReadUInt16();
                    return length == 0xFFFF ? null : Encoding.Unicode.GetString(reader.ReadBytes(length));
                }

                if (reader.ReadUInt64() == ulong.MaxValue)
                {
                    return null;
                }

                var text = new MemoryStream();

                for (var chunk = reader.ReadUInt32(); chunk > 0; chunk = reader.ReadUInt32())
                {
                    text.Write(reader.ReadBytes((int)chunk));
                }

                return Encoding.Unicode.GetString(text.ToArray());
            case 0x26:
                reader.ReadByte();
                return reader.ReadByte() switch { 0 => null, 1 => (int)reader.ReadByte(), 2 => (int)reader.ReadInt16(), 4 => reader.ReadInt32(), _ => (int)reader.ReadInt64() };
            case var type:
                throw new InvalidDataException($"The SQL Server stand-in does not read parameters of type 0x{type:X2}.");
        }
    }

    /// <summary>
    /// Runs one statement of those the backup program sends; doneToken is DONE for a batch and
    /// DONEINPROC inside sp_executesql. Returns false when it reported an error.
    /// </summary>
    private bool Execute(Connection connection, string sql, Dictionary<string, object> parameters, TokenWriter reply, byte doneToken)
    {
        // Statements are matched as text, after whitespace is collapsed and trailing semicolons
        // are dropped. Only the forms below are served; anything else gets error 40000, where SQL
        // Server would parse and run it.
        sql = Regex.Replace(sql.Trim().TrimEnd(';'), @"\s+", " ");
        string Parameter(Match match, int group) => parameters.TryGetValue(match.Groups[group].Value, out var value) ? value as string : null;
        Match m;

        if ((m = Regex.Match(sql, @"^SELECT COUNT\(\*\) FROM sys\.databases WHERE name = @(\w+)$", RegexOptions.IgnoreCase)).Success)
        {
            reply.Rows(doneToken, DatabaseExists(Parameter(m, 1)) ? 1 : 0);
        }
        else if (Regex.IsMatch(sql, @"^SELECT CAST\(SERVERPROPERTY\('InstanceDefaultBackupPath'\) AS nvarchar\(\d+\)\)$", RegexOptions.IgnoreCase))
        {
            reply.Rows(doneToken, BackupDirectory);
        }
        else if ((m = Regex.Match(sql, @"^SELECT CAST\(value AS nvarchar\(\d+\)\) FROM sys\.extended_properties WHERE class = 0 AND name = @(\w+)$", RegexOptions.IgnoreCase)).Success)
        {
            // Extended properties come from the name=value lines of <database>.properties, not
            // from the database itself. A missing file or name gives a result with no rows.
            var file = Path.Combine(_dataDirectory, connection.Database + ".properties");
            var values = File.Exists(file)
                ? File.ReadAllLines(file).Select(line => line.Split('=', 2)).Where(p => p.Length == 2 && p[0].Trim() == Parameter(m, 1)).Select(p => (object)p[1].Trim()).ToArray()
                : [];
            reply.Rows(doneToken, values);
        }
        else if ((m = Regex.Match(sql, @"^BACKUP DATABASE @(\w+) TO DISK = @(\w+) WITH INIT$", RegexOptions.IgnoreCase)).Success)
        {
            var database = Parameter(m, 1);
            var path = Parameter(m, 2);

            if (!DatabaseExists(database))
            {
                reply.Error(911, $"Database '{database}' does not exist. Make sure that the name is entered correctly.");
            }
            else if (string.IsNullOrEmpty(path) || !Directory.Exists(Path.GetDirectoryName(path)))
            {
                reply.Error(3201, $"Cannot open backup device '{path}'. Operating system error 3(The system cannot find the path specified.).");
                reply.Error(3013, "BACKUP DATABASE is terminating abnormally.");
            }
            else
            {
                // The backup is a byte copy of the .mdf file, unlike SQL Server, which writes a
                // backup set in its own media format.
                File.Copy(DatabaseFile(database), path, overwrite: true);
                // Pages are the copy's length in 8 KB pages, rounded up: 20000 bytes gives 3. Only
                // the data file is reported here; SQL Server counts the pages it read and reports
                // the log file as well.
                var pages = (new FileInfo(path).Length + 8191) / 8192;
                reply.Error(4035, $"Processed {pages} pages for database '{database}', file '{database}' on file 1.", 0);
                reply.Error(3014, $"BACKUP DATABASE successfully processed {pages} pages.", 0);
                reply.Done(doneToken, 0, 0);
                return true;
            }
        }
        else
        {
            reply.Error(40000, $"The SQL Server stand-in does not serve this statement: {sql}");
        }

        if (reply.HasError)
        {
            reply.Done(doneToken, DoneError, 0);
            return false;
        }

        return true;
    }

    private string DatabaseFile(string name) => Path.Combine(_dataDirectory, Path.GetFileName(name) + ".mdf");

    /// <summary>
    /// Only master and the .mdf files count as databases here; SQL Server also lists tempdb, model
    /// and msdb.
    /// </summary>
    private bool DatabaseExists(string name) => name == "master" || (!string.IsNullOrEmpty(name) && File.Exists(DatabaseFile(name)));

    private static (byte Type, byte[] Data) ReadMessage(Stream stream)
    {
        var data = new MemoryStream();
        byte[] header = new byte[8];

        do
        {
            stream.ReadExactly(header);
            var body = new byte[((header[2] << 8) | header[3]) - 8];
            stream.ReadExactly(body);
            data.Write(body);
        }
        while ((header[1] & 0x01) == 0);

        return (header[0], data.ToArray());
    }

    private static void WriteMessage(Stream stream, byte type, byte[] data, int packetSize)
    {
        var offset = 0;
        byte packet = 1;

        do
        {
            var length = Math.Min(packetSize - 8, data.Length - offset);
            var last = offset + length == data.Length;
            stream.Write([type, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packet++, 0]);
            stream.Write(data, offset, length);
            offset += length;
        }
        while (offset < data.Length);

        stream.Flush();
    }

    private sealed class Connection
    {
        public string Database { get; set; }

        public int PacketSize { get; set; } = 4096;
    }

    /// <summary>
    /// Carries the TLS handshake inside TDS prelogin packets, then passes TLS records through as they are.
    /// </summary>
    private sealed class PreloginStream(Stream inner) : Stream
    {
        private int _remaining;

        public bool Passthrough { get; set; }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (Passthrough)
            {
                return inner.Read(buffer, offset, count);
            }

            if (_remaining == 0)
            {
                var header = new byte[8];
                inner.ReadExactly(header);
                _remaining = ((header[2] << 8) | header[3]) - 8;
            }

            var read = inner.Read(buffer, offset, Math.Min(count, _remaining));
            _remaining -= read;
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (!Passthrough)
            {
                inner.Write([PreloginMessage, 1, (byte)((count + 8) >> 8), (byte)(count + 8), 0, 0, 0, 0]);
            }

            inner.Write(buffer, offset, count);
        }

        public override void Flush() => inner.Flush();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }

    private sealed class TokenWriter
    {
        private readonly MemoryStream _stream = new();
        private readonly BinaryWriter _writer;

        public TokenWriter() => _writer = new BinaryWriter(_stream, Encoding.Unicode);

        public bool HasError { get; private set; }

        public byte[] ToArray() => _stream.ToArray();

        public static void BVarChar(BinaryWriter writer, string text)
        {
            writer.Write((byte)text.Length);
            writer.Write(Encoding.Unicode.GetBytes(text));
        }

        public void Token(byte type, Action<BinaryWriter> body, bool withLength = true)
        {
            var content = new MemoryStream();
            body(new BinaryWriter(content));
            _writer.Write(type);

            if (withLength)
            {
                _writer.Write((ushort)content.Length);
            }

            _writer.Write(content.ToArray());
        }

        public void EnvChange(byte type, string newValue, string oldValue) =>
            Token(0xE3, w => { w.Write(type); BVarChar(w, newValue); BVarChar(w, oldValue); });

        /// <summary>
        /// An ERROR token from class 11 up, an INFO token below it.
        /// </summary>
        public void Error(int number, string message, byte severity = 16, byte state = 1)
        {
            HasError |= severity > 10;
            Token(severity > 10 ? (byte)0xAA : (byte)0xAB, w =>
            {
                w.Write(number);
                w.Write(state);
                w.Write(severity);
                w.Write((ushort)message.Length);
                w.Write(Encoding.Unicode.GetBytes(message));
                BVarChar(w, "SQLSTANDIN");
                BVarChar(w, "");
                w.Write(1);
            });
        }

        public void Done(byte token, ushort status, long rows)
        {
            _writer.Write(token);
            _writer.Write(status);
            _writer.Write((ushort)0xC1);
            _writer.Write(rows);
        }

        /// <summary>
        /// A result of one unnamed column, int or nvarchar, a row for each value.
        /// </summary>
        public void Rows(byte doneToken, params object[] values)
        {
            var isInt = values.FirstOrDefault() is int;
            _writer.Write((byte)0x81);
            _writer.Write((ushort)1);
            _writer.Write(0);
            _writer.Write((ushort)0x0001);

            if (isInt)
            {
                _writer.Write(new byte[] { 0x26, 4 });
            }
            else
            {
                _writer.Write((byte)0xE7);
                _writer.Write((ushort)8000);
                _writer.Write(Collation);
            }

            _writer.Write((byte)0);

            foreach (var value in values)
            {
                _writer.Write((byte)0xD1);

                if (isInt)
                {
                    _writer.Write((byte)4);
                    _writer.Write((int)value);
                }
                else
                {
                    var bytes = Encoding.Unicode.GetBytes((string)value);
                    _writer.Write((ushort)bytes.Length);
                    _writer.Write(bytes);
                }
            }

            Done(doneToken, DoneCount, values.Length);
        }
    }
}
