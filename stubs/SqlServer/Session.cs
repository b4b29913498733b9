// One client connection: PRELOGIN, LOGIN7, then SQL batches and RPCs run against MariaDB, many per
// connection (SqlClient pools connections and flags a reset on reuse), attention answered and forwarded.
using System.Data;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace SqlServerStandIn;

sealed class Param
{
    public string Name;
    public int Ordinal;
    public bool IsOutput, IsDefault;
    public TypeInfo Type;
    public object Value;
}

/// <summary>An error sent to the client as it is (like one SQL Server would raise).</summary>
sealed class StandInError(int number, string message) : Exception(message) { public int Number = number; }

sealed class Session(TcpClient client, Settings settings)
{
    PacketIO io;
    MySqlConnection db;

    public void Run()
    {
        io = new PacketIO(client.GetStream());
        try
        {
            while (io.ReadMessage(out byte type, out byte status) is { } msg)
            {
                var w = new TdsWriter();
                int packetSize = 0;
                switch (type)
                {
                    case 0x12: Prelogin(w); break;
                    case 0x10: packetSize = Login(msg, w); break;
                    case 0x06: w.DoneToken(TdsWriter.Done, TdsWriter.DoneAttn, 0, 0); break;
                    case 0x01:
                    case 0x03:
                        if ((status & 0x18) != 0) // RESETCONNECTION / RESETCONNECTIONSKIPTRAN
                        {
                            try { if (db?.State == ConnectionState.Open) db.ResetConnectionAsync().GetAwaiter().GetResult(); }
                            catch (Exception) { db.Dispose(); db = null; } // MariaDB went away: Db() reconnects
                            w.EnvChangeBytes(18, []);
                        }
                        if (type == 0x01) Batch(msg, w); else Rpc(msg, w);
                        break;
                    // Any other message type gets error 50000 here. This includes the bulk load
                    // and transaction manager requests, which SQL Server accepts.
                    default:
                        w.Error(50000, $"TDS message type {type} is not supported by the SQL Server stand-in", "");
                        w.DoneToken(TdsWriter.Done, TdsWriter.DoneError, 0, 0);
                        break;
                }
                io.WriteMessage(0x04, w.ToArray());
                if (packetSize > 0) io.PacketSize = packetSize;
            }
        }
        catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException) { }
        catch (Exception e) { Console.Error.WriteLine("connection ended: " + e); }
        finally { db?.Dispose(); client.Dispose(); }
    }

    MySqlConnection Db()
    {
        if (db == null || db.State != ConnectionState.Open)
        {
            db?.Dispose();
            db = new MySqlConnection(settings.MariaDbConnectionString);
            db.Open();
        }
        return db;
    }

    static void Prelogin(TdsWriter w)
    {
        (byte Token, byte[] Data)[] options =
            [(0, [15, 0, 0x07, 0xD0, 0, 0]), (1, [2]), (2, [0]), (4, [0])]; // VERSION, ENCRYPTION=NOT_SUP, INSTOPT, MARS off
        int off = options.Length * 5 + 1;
        foreach (var (token, data) in options)
        {
            w.U8(token); w.U8(off >> 8); w.U8(off); w.U8(data.Length >> 8); w.U8(data.Length);
            off += data.Length;
        }
        w.U8(0xFF);
        foreach (var (_, data) in options) w.Bytes(data);
    }

    /// <summary>Accepts any login; returns the packet size to use from now on.</summary>
    int Login(byte[] msg, TdsWriter w)
    {
        var r = new TdsReader(msg, 68);
        int ib = r.U16(), cch = r.U16();
        string database = cch > 0 ? Encoding.Unicode.GetString(msg, ib, cch * 2) : settings.MariaDbDatabase;
        try { Db(); }
        catch (Exception e)
        {
            w.Error(18456, "Login failed: the SQL Server stand-in cannot reach MariaDB: " + e.Message, "");
            w.DoneToken(TdsWriter.Done, TdsWriter.DoneError, 0, 0);
            return 0;
        }
        int packetSize = BitConverter.ToInt32(msg, 8);
        packetSize = packetSize == 0 ? 4096 : Math.Clamp(packetSize, 512, 32767);
        // The database named in LOGIN7 is only echoed back in this ENVCHANGE. The MariaDB
        // connection always uses the configured connection string. So, unlike SQL Server, a login
        // that names a database which does not exist still succeeds.
        w.EnvChange(1, database, "master");
        w.EnvChangeBytes(7, TdsType.Collation);
        w.EnvChange(2, "us_english", "");
        w.LoginAck();
        w.EnvChange(4, packetSize.ToString(), packetSize.ToString());
        w.DoneToken(TdsWriter.Done, 0, 0, 0);
        return packetSize;
    }

    void Batch(byte[] msg, TdsWriter w)
    {
        var r = new TdsReader(msg);
        r.SkipAllHeaders();
        bool ok = false;
        int affected = -1;
        try { ok = Execute(w, new MySqlCommand(Translate(r.Rest()), Db()), TdsWriter.Done, "", out affected); }
        catch (Exception e) { WriteError(w, e, ""); }
        if (!ok) w.DoneToken(TdsWriter.Done, TdsWriter.DoneError, 0, 0);
        else if (affected >= 0) w.DoneToken(TdsWriter.Done, TdsWriter.DoneCount, TdsWriter.CmdUpdate, affected);
        else w.DoneToken(TdsWriter.Done, 0, 0, 0);
    }

    void Rpc(byte[] msg, TdsWriter w)
    {
        var r = new TdsReader(msg);
        r.SkipAllHeaders();
        int nameLen = r.U16();
        // A client may send a procedure ID in place of a name. Only ID 10 (sp_executesql) is known
        // here, and any other ID becomes an empty name. SQL Server also takes IDs such as
        // sp_prepare, sp_execute and the cursor procedures.
        string proc = nameLen == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "") : r.Chars(nameLen);
        r.U16(); // option flags
        var ps = new List<Param>();
        while (!r.End)
        {
            var p = new Param { Name = r.BVarChar(), Ordinal = ps.Count };
            int status = r.U8();
            p.IsOutput = (status & 0x01) != 0;
            p.Type = r.ReadTypeInfo();
            p.Value = r.ReadValue(p.Type);
            p.IsDefault = (status & 0x02) != 0 && p.Type.Type != TdsType.Tvp;
            ps.Add(p);
        }
        // Any database or schema prefix is dropped, so the procedure is looked up in the current
        // MariaDB database only. SQL Server resolves it in the named schema.
        string name = proc.Split('.')[^1].Trim('[', ']', '`', ' ');
        bool ok = false;
        int affected = -1;
        try
        {
            if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                var cmd = new MySqlCommand(Translate((string)ps[0].Value), Db());
                // The second argument, the parameter declaration list, is skipped rather than
                // parsed. OUTPUT parameters of sp_executesql are not sent back, unlike SQL Server.
                foreach (var p in ps.Skip(2)) cmd.Parameters.AddWithValue(p.Name, ToDb(p.Value));
                if (ok = Execute(w, cmd, TdsWriter.DoneInProc, "", out affected)) w.ReturnStatus(0);
            }
            else ok = CallProcedure(w, name, ps, out affected);
        }
        catch (Exception e) { WriteError(w, e, name); ok = false; }
        w.DoneToken(TdsWriter.DoneProc, ok ? (affected >= 0 ? TdsWriter.DoneCount : 0) : TdsWriter.DoneError,
                    TdsWriter.CmdExec, ok ? Math.Max(affected, 0) : 0);
    }

    /// <summary>CALL name(...) with the caller's arguments lined up by name; OUT values sent back.</summary>
    bool CallProcedure(TdsWriter w, string name, List<Param> ps, out int affected)
    {
        affected = -1;
        var decl = new List<(string Name, string Mode)>();
        using (var q = new MySqlCommand("SELECT PARAMETER_NAME, PARAMETER_MODE FROM information_schema.PARAMETERS " +
            "WHERE SPECIFIC_SCHEMA = DATABASE() AND SPECIFIC_NAME = @n AND ROUTINE_TYPE = 'PROCEDURE' AND ORDINAL_POSITION > 0 " +
            "ORDER BY ORDINAL_POSITION", Db()))
        {
            q.Parameters.AddWithValue("@n", name);
            using var rd = q.ExecuteReader();
            while (rd.Read()) decl.Add((rd.GetString(0), rd.GetString(1)));
        }
        var cmd = new MySqlCommand { Connection = Db() };
        var args = new List<string>();
        var sets = new List<string>();
        var outs = new List<(string Var, string Name, Param P)>();
        var used = new HashSet<Param>();
        for (int i = 0; i < decl.Count; i++)
        {
            var (pname, mode) = decl[i];
            var p = ps.FirstOrDefault(x => x.Name.TrimStart('@').Equals(pname, StringComparison.OrdinalIgnoreCase));
            if (p != null) used.Add(p);
            object value = p == null || p.IsDefault ? null : ToDb(p.Value);
            if (value != null) cmd.Parameters.AddWithValue("@__p" + i, value);
            if (mode == "IN")
            {
                if (p is { IsOutput: true })
                    throw new StandInError(8162, $"The formal parameter \"@{pname}\" was not declared as an OUTPUT parameter, but the actual parameter passed in requested output.");
                args.Add(value == null ? "NULL" : "@__p" + i);
            }
            else
            {
                sets.Add($"@__o{i} = " + (mode == "INOUT" && value != null ? "@__p" + i : "NULL"));
                args.Add("@__o" + i);
                outs.Add(("@__o" + i, pname, p));
            }
        }
        if (ps.FirstOrDefault(x => !used.Contains(x)) is { } extra)
            throw new StandInError(8145, decl.Count == 0 && !ProcedureExists(name)
                ? $"Could not find stored procedure '{name}'."
                : $"{extra.Name} is not a parameter for procedure {name}.");
        cmd.CommandText = (sets.Count > 0 ? "SET " + string.Join(", ", sets) + "; " : "") +
                          $"CALL `{name.Replace("`", "")}`({string.Join(", ", args)})";
        if (!Execute(w, cmd, TdsWriter.DoneInProc, name, out affected)) return false;

        var values = new object[outs.Count];
        if (outs.Count > 0)
        {
            using var sel = new MySqlCommand("SELECT " + string.Join(", ", outs.Select(o => o.Var)), Db());
            using var rd = sel.ExecuteReader();
            rd.Read();
            for (int i = 0; i < outs.Count; i++) values[i] = rd.IsDBNull(i) ? null : rd.GetValue(i);
        }
        // MariaDB procedures have no return status. The status sent comes from an OUT parameter
        // named ReturnValue, or is 0 when there is none.
        int rv = outs.FindIndex(o => o.Name.Equals("ReturnValue", StringComparison.OrdinalIgnoreCase));
        w.ReturnStatus(rv >= 0 && values[rv] != null ? Conv.ToInt(values[rv]) : 0);
        foreach (var (o, i) in outs.Select((o, i) => (o, i)).Where(x => x.o.P is { IsOutput: true }).OrderBy(x => x.o.P.Ordinal))
            w.ReturnValue(o.P.Ordinal, o.P.Name, o.P.Type.ForOutput(), values[i]);
        return true;
    }

    bool ProcedureExists(string name)
    {
        using var q = new MySqlCommand("SELECT COUNT(*) FROM information_schema.ROUTINES WHERE ROUTINE_SCHEMA = DATABASE() " +
                                       "AND ROUTINE_NAME = @n AND ROUTINE_TYPE = 'PROCEDURE'", Db());
        q.Parameters.AddWithValue("@n", name);
        return Convert.ToInt64(q.ExecuteScalar()) > 0;
    }

    static object ToDb(object v) => v switch { null => DBNull.Value, Guid g => g.ToString(), _ => v };

    /// <summary>Runs the command, sending each MariaDB result set as a TDS result set. On an error it
    /// writes the ERROR token and returns false (the caller ends the response with an error DONE).</summary>
    bool Execute(TdsWriter w, MySqlCommand cmd, byte doneToken, string proc, out int affected)
    {
        affected = -1;
        long mark = w.Length;
        bool cancelled = false;
        var sock = client.Client;
        using var watch = new Timer(_ => // attention (cancel) while MariaDB works: stop the query
        {
            try
            {
                var b = new byte[1];
                if (!cancelled && sock.Available >= 8 && sock.Receive(b, 0, 1, SocketFlags.Peek) == 1 && b[0] == 0x06)
                { cancelled = true; cmd.Cancel(); }
            }
            catch (Exception) { }
        }, null, 250, 250);
        try
        {
            using (cmd)
            using (var rd = cmd.ExecuteReader())
            {
                do
                {
                    if (rd.FieldCount == 0) continue;
                    var cols = rd.GetColumnSchema().Select(c => (c.ColumnName, MapColumn((MySqlDbColumn)c))).ToList();
                    w.ColMetadata(cols);
                    long rows = 0;
                    mark = w.Length;
                    while (rd.Read())
                    {
                        w.U8(0xD1);
                        for (int i = 0; i < cols.Count; i++) w.Value(cols[i].Item2, rd.IsDBNull(i) ? null : rd.GetValue(i));
                        rows++;
                        mark = w.Length;
                    }
                    w.DoneToken(doneToken, TdsWriter.DoneMore | TdsWriter.DoneCount, TdsWriter.CmdSelect, rows);
                    mark = w.Length;
                } while (rd.NextResult());
                affected = rd.RecordsAffected;
            }
            if (affected >= 0 && doneToken == TdsWriter.DoneInProc)
            {
                w.DoneToken(TdsWriter.DoneInProc, TdsWriter.DoneMore | TdsWriter.DoneCount, TdsWriter.CmdUpdate, affected);
                affected = -1;
            }
            return true;
        }
        catch (Exception e)
        {
            w.Truncate(mark);
            WriteError(w, e, proc);
            return false;
        }
    }

    static void WriteError(TdsWriter w, Exception e, string proc)
    {
        if (e is not (MySqlException or StandInError)) Console.Error.WriteLine(e);
        w.Error(e switch { MySqlException m => m.Number, StandInError s => s.Number, _ => 50000 }, e.Message, proc);
    }

    static TypeInfo MapColumn(MySqlDbColumn c) => c.ProviderType switch
    {
        MySqlDbType.Bool => TypeInfo.BitT,
        MySqlDbType.Bit when c.ColumnSize == 1 => TypeInfo.BitT,
        MySqlDbType.Bit or MySqlDbType.Byte or MySqlDbType.UByte or MySqlDbType.Int16 or MySqlDbType.UInt16 or MySqlDbType.Int24
            or MySqlDbType.UInt24 or MySqlDbType.Int32 or MySqlDbType.UInt32 or MySqlDbType.Int64 or MySqlDbType.UInt64
            or MySqlDbType.Year => TypeInfo.Int(),
        MySqlDbType.Decimal or MySqlDbType.NewDecimal => TypeInfo.Dec(c.NumericPrecision ?? 38, c.NumericScale ?? 0),
        MySqlDbType.Double or MySqlDbType.Float => TypeInfo.Float,
        MySqlDbType.Date or MySqlDbType.Newdate or MySqlDbType.DateTime or MySqlDbType.Timestamp => TypeInfo.DateTime,
        MySqlDbType.TinyBlob or MySqlDbType.Blob or MySqlDbType.MediumBlob or MySqlDbType.LongBlob or MySqlDbType.Binary
            or MySqlDbType.VarBinary => TypeInfo.VarBinaryMax,
        _ => TypeInfo.NVarCharMax,
    };

    /// <summary>The T-SQL of the data layer's text commands, for MariaDB: [x] -> `x`, SELECT TOP n -> LIMIT n,
    /// LEN( -> CHAR_LENGTH(. String literals are left alone; @name parameters stay (bound by MySqlConnector).</summary>
    static string Translate(string sql)
    {
        var sb = new StringBuilder();
        int? top = null;
        var parts = Regex.Split(sql, "('(?:[^']|'')*')");
        for (int i = 0; i < parts.Length; i++)
        {
            string s = parts[i];
            if (i % 2 == 0)
            {
                s = Regex.Replace(s, @"\[([^\]]*)\]", "`$1`");
                s = Regex.Replace(s, @"\bLEN\s*\(", "CHAR_LENGTH(", RegexOptions.IgnoreCase);
                s = Regex.Replace(s, @"(?<=\bSELECT\s+)TOP\s*\(?\s*(\d+)\s*\)?\s*",
                    m => { top ??= int.Parse(m.Groups[1].Value); return ""; }, RegexOptions.IgnoreCase);
            }
            sb.Append(s);
        }
        string text = sb.ToString().TrimEnd().TrimEnd(';');
        return top is int n ? $"{text} LIMIT {n}" : text;
    }
}
