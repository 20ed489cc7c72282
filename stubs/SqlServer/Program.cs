// Stand-in for SQL Server (stubs/, not the product): a small TDS 7.4 listener on 127.0.0.1 that hands every
// statement on to SQLite (Microsoft.Data.Sqlite), one database file per database name in a data folder.
// It rewrites only the T-SQL forms that ForensicSearchServer sends (see Translate). No encryption, no
// authentication, no transactions.
// Start: dotnet run --project stubs/SqlServer -- [port] [data folder]
// The port also comes from the setting SQLSERVER_PORT (default 14330), the folder from SQLSERVER_DATA.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

int port = int.Parse(args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("SQLSERVER_PORT") ?? "14330");
string dataFolder = args.Length > 1 ? args[1]
    : Environment.GetEnvironmentVariable("SQLSERVER_DATA") ?? Path.Combine(Path.GetTempPath(), "sqlserver-standin");
Directory.CreateDirectory(dataFolder);
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}, databases in {dataFolder}");
while (true)
{
    var client = listener.AcceptTcpClient();
    new Thread(() => new Session(client, dataFolder).Run()) { IsBackground = true }.Start();
}

class Session(TcpClient client, string dataFolder)
{
    const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
    readonly NetworkStream stream = client.GetStream();
    SqliteConnection db;
    string dbName = "master";
    byte packetId;

    public void Run()
    {
        try
        {
            while (true)
            {
                var (type, message) = Receive();
                if (type < 0) break;
                var tokens = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
                switch (type)
                {
                    case 0x12: Send(0x04, PreloginResponse()); continue;
                    case 0x10: Login(message, tokens); break;
                    case 0x01: Batch(message, tokens); break;
                    case 0x03: Rpc(message, tokens); break;
                    case 0x06: Done(tokens, 0xFD, 0x20, 0); break;   // attention: acknowledged
                    default: Done(tokens, 0xFD, 0, 0); break;
                }
                Send(0x04, ((MemoryStream)tokens.BaseStream).ToArray());
            }
        }
        catch (IOException) { }
        finally { db?.Dispose(); client.Close(); }
    }

    (int, byte[]) Receive()
    {
        var message = new MemoryStream();
        var header = new byte[8];
        int type;
        do
        {
            if (!ReadExactly(header)) return (-1, null);
            type = header[0];
            var body = new byte[(header[2] << 8 | header[3]) - 8];
            if (!ReadExactly(body)) return (-1, null);
            message.Write(body);
        } while ((header[1] & 0x01) == 0);
        return (type, message.ToArray());
    }

    bool ReadExactly(byte[] buffer)
    {
        for (int read = 0, n; read < buffer.Length; read += n)
            if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0) return false;
        return true;
    }

    void Send(byte type, byte[] data)
    {
        int offset = 0;
        do
        {
            int length = Math.Min(4088, data.Length - offset);
            bool last = offset + length == data.Length;
            var packet = new byte[length + 8];
            packet[0] = type; packet[1] = (byte)(last ? 1 : 0);
            packet[2] = (byte)((length + 8) >> 8); packet[3] = (byte)(length + 8);
            packet[6] = ++packetId;
            Array.Copy(data, offset, packet, 8, length);
            stream.Write(packet);
            offset += length;
        } while (offset < data.Length);
    }

    static byte[] PreloginResponse() =>
        // VERSION, ENCRYPTION (not supported), INSTOPT, MARS, terminator; then their data.
        [0x00, 0, 21, 0, 6, 0x01, 0, 27, 0, 1, 0x02, 0, 28, 0, 1, 0x04, 0, 29, 0, 1, 0xFF,
         11, 0, 0, 0, 0, 0, 0x02, 0x00, 0x00];

    void Login(byte[] login, BinaryWriter tokens)
    {
        int offset = BitConverter.ToUInt16(login, 68), length = BitConverter.ToUInt16(login, 70);
        var database = Encoding.Unicode.GetString(login, offset, length * 2);
        UseDatabase(tokens, database.Length > 0 ? database : "master");
        var collation = new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 };   // Latin1 CI_AS, code page 1252
        tokens.Write((byte)0xE3); tokens.Write((ushort)(3 + collation.Length)); tokens.Write((byte)7);
        tokens.Write((byte)collation.Length); tokens.Write(collation); tokens.Write((byte)0);
        var program = "SQL Server stand-in";
        tokens.Write((byte)0xAD); tokens.Write((ushort)(10 + program.Length * 2)); tokens.Write((byte)1);
        tokens.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });   // TDS 7.4
        BVarChar(tokens, program);
        tokens.Write(new byte[] { 11, 0, 0, 0 });
        Done(tokens, 0xFD, 0, 0);
    }

    void UseDatabase(BinaryWriter tokens, string name)
    {
        db?.Dispose();
        // A database name with no file behind it gets a new empty SQLite file, since
        // SqliteConnection creates the file on open, whereas SQL Server refuses a login or USE
        // naming a database that does not exist.
        db = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = DatabaseFile(name) }.ToString());
        db.Open();
        // DB_ID gives 1 for every database whose file exists and null otherwise, unlike SQL
        // Server, where each database has its own id.
        db.CreateFunction("DB_ID", (string n) => File.Exists(DatabaseFile(n)) ? (int?)1 : null);
        using (var wal = db.CreateCommand()) { wal.CommandText = "PRAGMA journal_mode=WAL"; wal.ExecuteNonQuery(); }
        tokens.Write((byte)0xE3); tokens.Write((ushort)(3 + 2 * (name.Length + dbName.Length))); tokens.Write((byte)1);
        BVarChar(tokens, name); BVarChar(tokens, dbName);
        dbName = name;
    }

    string DatabaseFile(string name) => Path.Combine(dataFolder, name + ".db");

    void Batch(byte[] message, BinaryWriter tokens)
    {
        int headers = BitConverter.ToInt32(message, 0);
        Execute(Encoding.Unicode.GetString(message, headers, message.Length - headers), [], tokens, 0xFD);
        Done(tokens, 0xFD, 0, 0);
    }

    // RPC: sp_executesql (by id 10 or by name) with @stmt, @params and the parameter values.
    void Rpc(byte[] message, BinaryWriter tokens)
    {
        var r = new BinaryReader(new MemoryStream(message), Encoding.Unicode);
        r.BaseStream.Position = r.ReadInt32();
        int nameLength = r.ReadUInt16();
        // The procedure id or name is read and discarded, so every RPC runs with its first
        // parameter as the statement, whereas SQL Server runs the procedure the request names.
        if (nameLength == 0xFFFF) r.ReadUInt16(); else r.ReadBytes(nameLength * 2);
        r.ReadUInt16();
        var values = new List<(string, object)>();
        while (r.BaseStream.Position < r.BaseStream.Length)
        {
            var name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
            r.ReadByte();
            values.Add((name, ReadValue(r)));
        }
        Execute((string)values[0].Item2, values.Skip(2).ToList(), tokens, 0xFF);
        tokens.Write((byte)0x79); tokens.Write(0);
        Done(tokens, 0xFE, 0, 0);
    }

    static object ReadValue(BinaryReader r)
    {
        byte type = r.ReadByte();
        switch (type)
        {
            case 0x26: case 0x68: case 0x6D: case 0x24: case 0x6F:   // INTN, BITN, FLTN, GUID, DATETIMN
            {
                r.ReadByte();
                int length = r.ReadByte();
                if (length == 0) return DBNull.Value;
                var b = r.ReadBytes(length);
                return type switch
                {
                    0x26 or 0x68 => length switch { 1 => b[0], 2 => BitConverter.ToInt16(b), 4 => BitConverter.ToInt32(b), _ => BitConverter.ToInt64(b) },
                    0x6D => length == 4 ? BitConverter.ToSingle(b) : BitConverter.ToDouble(b),
                    0x24 => new Guid(b).ToString(),
                    _ => new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) / 0.3)).ToString(DateFormat, CultureInfo.InvariantCulture),
                };
            }
            case 0x2A:   // DATETIME2
            {
                int scale = r.ReadByte(), length = r.ReadByte();
                if (length == 0) return DBNull.Value;
                var b = r.ReadBytes(length);
                long time = 0;
                for (int i = length - 4; i >= 0; i--) time = time << 8 | b[i];
                int days = b[length - 3] | b[length - 2] << 8 | b[length - 1] << 16;
                return new DateTime(1, 1, 1).AddDays(days).AddTicks(time * (long)Math.Pow(10, 7 - scale)).ToString(DateFormat, CultureInfo.InvariantCulture);
            }
            case 0xE7: case 0xEF: case 0xA7: case 0xA5: case 0xAD:   // NVARCHAR, NCHAR, VARCHAR, VARBINARY, BINARY
            {
                int maxLength = r.ReadUInt16();
                bool text = type is 0xE7 or 0xEF or 0xA7;
                if (text) r.ReadBytes(5);
                byte[] data;
                if (maxLength == 0xFFFF)
                {
                    if (r.ReadUInt64() == ulong.MaxValue) return DBNull.Value;
                    var chunks = new MemoryStream();
                    for (int chunk; (chunk = r.ReadInt32()) != 0;) chunks.Write(r.ReadBytes(chunk));
                    data = chunks.ToArray();
                }
                else
                {
                    int length = r.ReadUInt16();
                    if (length == 0xFFFF) return DBNull.Value;
                    data = r.ReadBytes(length);
                }
                return !text ? data : type == 0xA7 ? Encoding.Latin1.GetString(data) : Encoding.Unicode.GetString(data);
            }
            default: throw new NotSupportedException($"parameter type 0x{type:X2}");
        }
    }

    void Execute(string sql, List<(string, object)> parameters, BinaryWriter tokens, byte doneToken)
    {
        // Each statement runs on its own, so a syntax error in one still lets the others run,
        // whereas SQL Server compiles a batch as a whole and runs none of it on a syntax error.
        foreach (var statement in Split(sql))
        {
            try
            {
                var use = Regex.Match(statement, @"^\s*USE\s+\[?(\w+)\]?\s*$", RegexOptions.IgnoreCase);
                if (use.Success) { UseDatabase(tokens, use.Groups[1].Value); Done(tokens, doneToken, 1, 0); continue; }
                // Only an IF whose body is a CREATE, DROP or ALTER is evaluated here; any other IF
                // goes through Translate to SQLite, which has no IF statement, and fails, while
                // SQL Server accepts any statement under IF.
                var ifStatement = Regex.Match(statement, @"^\s*IF\s+(.+?)\s*\b(?:BEGIN\s+)?((?:CREATE|DROP|ALTER)\b.*?)(?:\s*\bEND)?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                if (ifStatement.Success)
                {
                    if (Convert.ToInt64(Run($"SELECT CASE WHEN {Translate(ifStatement.Groups[1].Value)} THEN 1 ELSE 0 END", parameters).Rows[0][0]) == 1)
                        Run(Translate(ifStatement.Groups[2].Value), parameters);
                    Done(tokens, doneToken, 1, 0);
                    continue;
                }
                var result = Run(Translate(statement), parameters);
                if (result.Columns != null) WriteRows(tokens, result);
                Done(tokens, doneToken, (ushort)(result.Columns != null || result.Affected >= 0 ? 0x11 : 0x01), Math.Max(0, result.Affected));
            }
            catch (Exception ex) when (ex is SqliteException or FormatException)
            {
                var text = ex.Message;
                Console.WriteLine($"{text}: {statement}");
                // Every failure is reported as error 50000 at severity 16, with SQLite's or .NET's
                // message, where SQL Server gives each error its own number.
                tokens.Write((byte)0xAA); tokens.Write((ushort)(14 + text.Length * 2));
                tokens.Write(50000); tokens.Write((byte)1); tokens.Write((byte)16);
                tokens.Write((ushort)text.Length); tokens.Write(Encoding.Unicode.GetBytes(text));
                tokens.Write((byte)0); tokens.Write((byte)0); tokens.Write(1);
                Done(tokens, doneToken, 0x03, 0);
            }
        }
    }

    static IEnumerable<string> Split(string sql)
    {
        var current = new StringBuilder();
        bool quoted = false;
        foreach (char c in sql)
        {
            if (c == '\'') quoted = !quoted;
            if (c == ';' && !quoted) { if (current.ToString().Trim().Length > 0) yield return current.ToString(); current.Clear(); }
            else current.Append(c);
        }
        if (current.ToString().Trim().Length > 0) yield return current.ToString();
    }

    // The T-SQL forms the project sends, rewritten into SQLite's dialect.
    static string Translate(string sql)
    {
        string Replace(string input, string pattern, string replacement) =>
            Regex.Replace(input, pattern, replacement, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        sql = Replace(sql, @"\[?\bdbo\]?\.", " ");
        sql = Replace(sql, @"(?<![\w'])N'", "'");
        sql = Replace(sql, @"'(\d{4}-\d\d-\d\d \d\d:\d\d:\d\d):(\d{3})'", "'$1.$2'");
        sql = Replace(sql, @"\bOBJECT_ID\s*\(\s*'\s*\[?(\w+)\]?\s*'(\s*,\s*'U')?\s*\)",
            "(SELECT name FROM sqlite_master WHERE type = 'table' AND name = '$1' COLLATE NOCASE)");
        sql = Replace(sql, @"\bsys\.indexes\b", "(SELECT name FROM sqlite_master WHERE type = 'index' AND name NOT LIKE 'sqlite%')");
        sql = Replace(sql, @"\bsys\.tables\b", "(SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite%')");
        sql = Replace(sql, @"\bsys\.columns\b",
            "(SELECT c.name AS name, m.name AS object_id FROM sqlite_master m, pragma_table_info(m.name) c WHERE m.type = 'table')");
        sql = Replace(sql, @"\[(uniqueidentifier|datetime|nvarchar|int)\]", " $1");
        sql = Replace(sql, @"\bINT\s+IDENTITY(\s*\(\s*\d+\s*,\s*\d+\s*\))?\s+NOT\s+NULL\s+PRIMARY\s+KEY", "INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL");
        sql = Replace(sql, @"\)\s*ON\s*\[PRIMARY\]", ")");
        sql = Replace(sql, @",(\s*\)\s*)$", "$1");
        sql = Replace(sql, @"\bNONCLUSTERED\s+", "");
        sql = Replace(sql, @"\bDROP\s+INDEX\s+(\[?\w+\]?)\s+ON\s+\S+", "DROP INDEX $1");
        sql = Replace(sql, @"\bWITH\s*\(\s*NOLOCK\s*\)", "");
        if (Regex.IsMatch(sql, @"^\s*(INSERT|UPDATE)\b", RegexOptions.IgnoreCase)) sql = Replace(sql, @"\[\w+\]\.(?=\[)", "");
        sql = Replace(sql, @"\bSCOPE_IDENTITY\s*\(\s*\)", "last_insert_rowid()");
        var deleteTop = Regex.Match(sql, @"^\s*DELETE\s+TOP\s*\(\s*(\d+)\s*\)\s+FROM\s+(\[?\w+\]?)\s+WHERE\s+(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        if (deleteTop.Success)
            sql = $"DELETE FROM {deleteTop.Groups[2]} WHERE rowid IN (SELECT rowid FROM {deleteTop.Groups[2]} WHERE {deleteTop.Groups[3]} LIMIT {deleteTop.Groups[1]})";
        var top = Regex.Match(sql, @"^(\s*SELECT\s+)TOP\s*\(?\s*(\d+)\s*\)?", RegexOptions.IgnoreCase);
        if (top.Success) sql = sql.Substring(0, top.Index) + top.Groups[1].Value + sql.Substring(top.Length) + " LIMIT " + top.Groups[2].Value;
        return sql;
    }

    record Result(List<(string Name, string Type)> Columns, List<object[]> Rows, int Affected);

    Result Run(string sql, List<(string Name, object Value)> parameters)
    {
        using var command = db.CreateCommand();
        command.CommandText = sql;
        foreach (var (name, value) in parameters)
            if (Regex.IsMatch(sql, Regex.Escape(name) + @"\b")) command.Parameters.AddWithValue(name, value);
        using var reader = command.ExecuteReader();
        if (reader.FieldCount == 0) { reader.Read(); return new Result(null, null, reader.RecordsAffected); }
        var rows = new List<object[]>();
        while (reader.Read())
        {
            var row = new object[reader.FieldCount];
            reader.GetValues(row);
            rows.Add(row);
        }
        var columns = Enumerable.Range(0, reader.FieldCount).Select(i =>
        {
            var declared = reader.GetDataTypeName(i).ToUpperInvariant();
            var sample = rows.Select(row => row[i]).FirstOrDefault(v => v is not DBNull);
            // Types come from the declared column type or, where that is not in the list below,
            // are guessed from the first non-null value, so they can differ from what SQL Server
            // reports for the same query.
            string type = declared.StartsWith("INT") ? "INT" : declared.StartsWith("NVARCHAR") ? "NVARCHAR" : declared.StartsWith("VARBINARY") ? "VARBINARY" : declared;
            if (type is not ("INT" or "BIGINT" or "REAL" or "FLOAT" or "DATETIME" or "UNIQUEIDENTIFIER" or "NVARCHAR" or "VARBINARY" or "BIT"))
                type = sample switch { long => "BIGINT", double => "FLOAT", byte[] => "VARBINARY", _ => "NVARCHAR" };
            return (reader.GetName(i), type);
        }).ToList();
        return new Result(columns, rows, rows.Count);
    }

    static void WriteRows(BinaryWriter tokens, Result result)
    {
        tokens.Write((byte)0x81); tokens.Write((ushort)result.Columns.Count);
        foreach (var (name, type) in result.Columns)
        {
            tokens.Write(0); tokens.Write((ushort)0x0001);   // user type; nullable
            switch (type)
            {
                case "INT": tokens.Write((byte)0x26); tokens.Write((byte)4); break;
                case "BIGINT": tokens.Write((byte)0x26); tokens.Write((byte)8); break;
                case "BIT": tokens.Write((byte)0x68); tokens.Write((byte)1); break;
                case "REAL": tokens.Write((byte)0x6D); tokens.Write((byte)4); break;
                case "FLOAT": tokens.Write((byte)0x6D); tokens.Write((byte)8); break;
                case "DATETIME": tokens.Write((byte)0x6F); tokens.Write((byte)8); break;
                case "UNIQUEIDENTIFIER": tokens.Write((byte)0x24); tokens.Write((byte)16); break;
                case "VARBINARY": tokens.Write((byte)0xA5); tokens.Write((ushort)8000); break;
                default: tokens.Write((byte)0xE7); tokens.Write((ushort)8000); tokens.Write(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 }); break;
            }
            BVarChar(tokens, name);
        }
        foreach (var row in result.Rows)
        {
            tokens.Write((byte)0xD1);
            for (int i = 0; i < row.Length; i++)
            {
                var value = row[i];
                byte[] bytes = value is DBNull ? null : result.Columns[i].Type switch
                {
                    "INT" => BitConverter.GetBytes(Convert.ToInt32(value)),
                    "BIGINT" => BitConverter.GetBytes(Convert.ToInt64(value)),
                    "BIT" => [Convert.ToByte(value)],
                    "REAL" => BitConverter.GetBytes(Convert.ToSingle(value)),
                    "FLOAT" => BitConverter.GetBytes(Convert.ToDouble(value)),
                    "DATETIME" => DateTimeBytes(DateTime.Parse(value.ToString(), CultureInfo.InvariantCulture)),
                    "UNIQUEIDENTIFIER" => Guid.Parse(value.ToString()).ToByteArray(),
                    "VARBINARY" => (byte[])value,
                    _ => Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture)),
                };
                if (result.Columns[i].Type is "VARBINARY" or "NVARCHAR")
                    tokens.Write((ushort)(bytes?.Length ?? 0xFFFF));
                else
                    tokens.Write((byte)(bytes?.Length ?? 0));
                if (bytes != null) tokens.Write(bytes);
            }
        }
    }

    static byte[] DateTimeBytes(DateTime value)
    {
        var days = (int)(value.Date - new DateTime(1900, 1, 1)).TotalDays;
        var ticks = (uint)Math.Round((value - value.Date).TotalMilliseconds * 0.3);
        return [.. BitConverter.GetBytes(days), .. BitConverter.GetBytes(ticks)];
    }

    static void BVarChar(BinaryWriter tokens, string text)
    {
        tokens.Write((byte)text.Length);
        tokens.Write(Encoding.Unicode.GetBytes(text));
    }

    static void Done(BinaryWriter tokens, byte token, ushort status, long rowCount)
    {
        tokens.Write(token); tokens.Write(status); tokens.Write((ushort)0xC1); tokens.Write(rowCount);
    }
}
