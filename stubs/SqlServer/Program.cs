// Stand-in for SQL Server (no registry serves it for Linux): listens on 127.0.0.1, answers the TDS
// login, and runs each SQL batch or RPC call on PostgreSQL through Npgsql, which does the real work.
// Settings (environment): SQLSERVER_PORT (default 14330), PG_CONNECTION (Npgsql connection string).
using System.Data;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

namespace SqlServerStandIn;

static class Program
{
    static string pgConnection;

    static void Main()
    {
        int port = int.Parse(Environment.GetEnvironmentVariable("SQLSERVER_PORT") ?? "14330");
        pgConnection = Environment.GetEnvironmentVariable("PG_CONNECTION") ?? "Host=127.0.0.1;Username=postgres;Database=backoffice";
        using (var conn = new NpgsqlConnection(pgConnection))
        {
            conn.Open();
            using var cmd = new NpgsqlCommand(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "builtins.sql")), conn);
            cmd.ExecuteNonQuery();
        }
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port);
        while (true)
        {
            var client = listener.AcceptTcpClient();
            new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
    }

    static void Serve(TcpClient client)
    {
        using var _ = client;
        using var pg = new NpgsqlConnection(pgConnection);
        var tds = new TdsStream(client.GetStream());
        try
        {
            while (tds.ReadMessage() is var (type, data))
            {
                var reply = new TokenWriter();
                switch (type)
                {
                    case 0x12: tds.WriteMessage(0x04, PreloginReply()); continue;
                    // The LOGIN7 body is never read, so every login succeeds and the reported
                    // database is always backoffice. SQL Server checks the credentials and
                    // switches to the database the client asks for.
                    case 0x10:
                        pg.Open();
                        reply.EnvChange(1, "backoffice", "master");
                        reply.CollationChange();
                        reply.EnvChange(2, "us_english", "");
                        reply.EnvChange(4, TdsStream.PacketSize.ToString(), TdsStream.PacketSize.ToString());
                        reply.LoginAck();
                        reply.Done(0, 0);
                        break;
                    case 0x01:
                    {
                        var r = new TdsReader(data);
                        r.SkipAllHeaders();
                        string sql = r.Unicode((data.Length - r.Position) / 2);
                        Run(pg, reply, () => RunText(pg, reply, sql, new Dictionary<string, object>()));
                        break;
                    }
                    case 0x03: Run(pg, reply, () => RunRpc(pg, reply, data)); break;
                    case 0x06: reply.Done(0x20, 0); break;
                    default: reply.Error("unsupported message type " + type); reply.Done(2, 0); break;
                }
                tds.WriteMessage(0x04, reply.ToArray());
            }
        }
        catch (Exception e) when (e is IOException or SocketException) { }
    }

    static byte[] PreloginReply()
    {
        // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS, terminator
        var options = new (byte token, byte[] value)[]
        {
            (0, new byte[] { 11, 0, 0, 0, 0, 0 }), (1, new byte[] { 2 }), (2, new byte[] { 0 }),
            (3, new byte[4]), (4, new byte[] { 0 }),
        };
        var ms = new MemoryStream();
        int offset = options.Length * 5 + 1;
        foreach (var (token, value) in options)
        {
            ms.WriteByte(token);
            ms.WriteByte((byte)(offset >> 8)); ms.WriteByte((byte)offset);
            ms.WriteByte((byte)(value.Length >> 8)); ms.WriteByte((byte)value.Length);
            offset += value.Length;
        }
        ms.WriteByte(0xFF);
        foreach (var (_, value) in options) ms.Write(value);
        return ms.ToArray();
    }

    static void Run(NpgsqlConnection pg, TokenWriter reply, Action work)
    {
        try { work(); }
        catch (Exception e) when (e is NpgsqlException or NotSupportedException or InvalidOperationException or FormatException)
        {
            reply.Error(e is PostgresException p ? p.MessageText + (p.Detail != null ? " (" + p.Detail + ")" : "") : e.Message);
            reply.Done(2, 0);
        }
    }

    static void RunRpc(NpgsqlConnection pg, TokenWriter reply, byte[] data)
    {
        var r = new TdsReader(data);
        r.SkipAllHeaders();
        int nameLength = r.UShort();
        string proc = nameLength == 0xFFFF ? (r.UShort() == 10 ? "sp_executesql" : "") : r.Unicode(nameLength);
        r.UShort(); // option flags
        var parameters = new List<(string name, object value)>();
        while (!r.AtEnd) parameters.Add(r.Parameter());
        proc = proc.Replace("[", "").Replace("]", "");
        if (proc.StartsWith("dbo.", StringComparison.OrdinalIgnoreCase)) proc = proc.Substring(4);
        if (proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            var named = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            // The second parameter, the declaration list, is skipped, so the types it declares are
            // never used. SQL Server types each statement parameter from that list.
            foreach (var (name, value) in parameters.Skip(2)) named[name.TrimStart('@')] = value;
            RunText(pg, reply, Convert.ToString(parameters[0].value), named);
            return;
        }
        RunProcedure(pg, reply, proc, parameters);
    }

    /// <summary>Runs a batch of T-SQL text: rewritten for PostgreSQL, @names passed as parameters.</summary>
    static void RunText(NpgsqlConnection pg, TokenWriter reply, string sql, Dictionary<string, object> parameters)
    {
        using var cmd = new NpgsqlCommand(TSql.Rewrite(sql), pg);
        foreach (var (name, value) in parameters) cmd.Parameters.Add(Untyped(name, value));
        using var reader = cmd.ExecuteReader();
        SendResults(reply, reader, sql, true);
    }

    /// <summary>A stored procedure: the PostgreSQL function of that name, called with named arguments.</summary>
    static void RunProcedure(NpgsqlConnection pg, TokenWriter reply, string proc, List<(string name, object value)> parameters)
    {
        // Output parameters and a return status are never sent back. SQL Server returns both for a
        // procedure call.
        string returns;
        using (var look = new NpgsqlCommand("select format_type(prorettype, null) || case when proretset then ' set' else '' end from pg_proc where lower(proname) = lower(@n) limit 1", pg))
        {
            look.Parameters.AddWithValue("n", proc);
            returns = look.ExecuteScalar() as string ?? throw new InvalidOperationException("Could not find stored procedure '" + proc + "'.");
        }
        var call = new StringBuilder(proc).Append('(');
        using var cmd = new NpgsqlCommand { Connection = pg };
        for (int i = 0; i < parameters.Count; i++)
        {
            string name = parameters[i].name.TrimStart('@');
            call.Append(i > 0 ? ", " : "").Append(name).Append(" => @").Append(name);
            cmd.Parameters.Add(Untyped(name, parameters[i].value));
        }
        call.Append(')');
        if (returns == "refcursor set")
        {
            using var tx = pg.BeginTransaction();
            cmd.Transaction = tx;
            cmd.CommandText = "select * from " + call;
            var cursors = new List<string>();
            using (var reader = cmd.ExecuteReader()) while (reader.Read()) cursors.Add(reader.GetString(0));
            for (int i = 0; i < cursors.Count; i++)
            {
                using var fetch = new NpgsqlCommand("fetch all from \"" + cursors[i].Replace("\"", "\"\"") + "\"", pg, tx);
                using var reader = fetch.ExecuteReader();
                SendResults(reply, reader, null, i == cursors.Count - 1);
            }
            tx.Commit();
            if (cursors.Count == 0) reply.Done(0, 0);
            return;
        }
        cmd.CommandText = returns == "void" ? "select " + call : "select * from " + call;
        using (var reader = cmd.ExecuteReader())
        {
            if (returns == "void") { while (reader.Read()) { } reply.Done(0x10, 1); }
            else SendResults(reply, reader, null, true);
        }
    }

    static NpgsqlParameter Untyped(string name, object value)
    {
        // The client's declared parameter types are dropped here. Each value goes to PostgreSQL as
        // text of unknown type, for PostgreSQL to infer. SQL Server uses the type the client
        // declared.
        var p = new NpgsqlParameter(name, NpgsqlDbType.Unknown);
        p.Value = value switch
        {
            null or DBNull => DBNull.Value,
            DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss.fff"),
            bool b => b ? "true" : "false",
            byte[] bytes => "\\x" + Convert.ToHexString(bytes),
            IFormattable f => f.ToString(null, System.Globalization.CultureInfo.InvariantCulture),
            _ => value.ToString(),
        };
        return p;
    }

    /// <summary>Sends each result of the reader as a TDS result set; a reader without rows gives a count.</summary>
    static void SendResults(TokenWriter reply, NpgsqlDataReader reader, string sourceText, bool last)
    {
        var sets = new List<(List<Column> columns, List<object[]> rows)>();
        do
        {
            if (reader.FieldCount == 0) continue;
            var rows = new List<object[]>();
            while (reader.Read())
            {
                var values = new object[reader.FieldCount];
                for (int i = 0; i < values.Length; i++) values[i] = reader.IsDBNull(i) ? DBNull.Value : reader.GetValue(i);
                rows.Add(values);
            }
            var schema = reader.GetColumnSchema();
            var columns = new List<Column>();
            for (int i = 0; i < reader.FieldCount; i++)
                columns.Add(Describe(reader.GetName(i), reader.GetDataTypeName(i), schema[i].NumericScale, rows, i, sourceText));
            sets.Add((columns, rows));
        } while (reader.NextResult());
        if (sets.Count == 0) reply.Done((ushort)(last ? 0x10 : 0x11), Math.Max(reader.RecordsAffected, 0));
        for (int i = 0; i < sets.Count; i++)
        {
            reply.ColumnMetadata(sets[i].columns);
            foreach (var row in sets[i].rows) reply.Row(sets[i].columns, row);
            reply.Done((ushort)(i < sets.Count - 1 || !last ? 0x11 : 0x10), sets[i].rows.Count);
        }
    }

    static Column Describe(string name, string pgType, int? declaredScale, List<object[]> rows, int index, string sourceText)
    {
        // SQL Server returns column names as the query wrote them. Here they arrive as PostgreSQL
        // folded them, which is lower case for unquoted names. Only batch text, not a procedure
        // call, lets the written case be recovered.
        if (sourceText != null)
        {
            var m = Regex.Match(sourceText, @"(?<![\w@])" + Regex.Escape(name) + @"(?!\w)", RegexOptions.IgnoreCase);
            if (m.Success) name = m.Value;
        }
        pgType = Regex.Replace(pgType, @"\(.*\)", "");
        switch (pgType)
        {
            case "smallint": case "integer": return new Column(name, ColumnKind.Int, 4, 0);
            case "bigint": return new Column(name, ColumnKind.Int, 8, 0);
            case "real": case "double precision": return new Column(name, ColumnKind.Float, 8, 0);
            case "boolean": return new Column(name, ColumnKind.Bit, 1, 0);
            case "bytea": return new Column(name, ColumnKind.Binary, 0, 0);
            case "date": case "timestamp without time zone": case "timestamp with time zone": case "datetime":
                return new Column(name, ColumnKind.DateTime, 8, 0);
            case "numeric":
                int scale = declaredScale ?? 0;
                if (declaredScale == null)
                    foreach (var row in rows)
                        if (row[index] is decimal d) scale = Math.Max(scale, d.Scale);
                return new Column(name, ColumnKind.Decimal, 17, Math.Min(scale, 20));
            default: return new Column(name, ColumnKind.Text, 0, 0);
        }
    }
}
