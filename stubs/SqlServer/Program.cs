// Stand-in for SQL Server, used here because no SQL Server can be had on this machine. It is a small
// TDS (7.4) server that Mono's unchanged System.Data.SqlClient connects to (Encrypt=false), and it does
// the real work by forwarding every request to the project's MariaDB (scripts/mariadb.sh) through
// MySqlConnector. It implements only what the data layer uses.
//
// Build and run:  dotnet build stubs/SqlServer -o stubs/SqlServer/bin/out
//                 dotnet stubs/SqlServer/bin/out/SqlServer.dll [key=value ...]
// Settings (defaults shown; from a key=value file given as settings=<file>, else SqlServer.settings in
// the current folder or beside the program if present, then key=value command-line args; "--" prefix ok):
//   ListenPort=14330  MariaDbHost=127.0.0.1  MariaDbPort=3307  MariaDbUser=backend
//   MariaDbPassword=backend  MariaDbDatabase=BackEnd
//
// Conventions for procedure authors (DataLayer/sql):
// - RPC `[dbo].[Name]` runs `CALL Name(...)`. The caller's arguments are lined up BY NAME with the
//   procedure's declared parameters (leading @ stripped, case-insensitive): name MariaDB parameters exactly
//   like the C# SqlParameters. A parameter the caller omits or sends as "default" is NULL, so write
//   defaults as COALESCE(p, default) inside the procedure. A caller's name the procedure lacks is an error.
// - OUTPUT parameters: declare them OUT (or INOUT when the caller's input value matters). The value is
//   sent back converted to the type the caller declared for the SqlParameter.
// - RETURN value: declare `OUT ReturnValue INT` and set it; it comes back as the return status, i.e. in the
//   caller's ParameterDirection.ReturnValue parameter (0 when not set / not declared).
// - Table-valued parameters arrive as JSON text (declare the parameter LONGTEXT): an array of rows, each
//   row an array of the values in the DataTable's column order; NULL -> null, bit -> true/false, numbers
//   as numbers, strings as strings (DataTable columns added without a type are strings: "5"), datetimes as
//   "yyyy-MM-dd HH:mm:ss.ffffff", binary as base64. Read them with
//   JSON_TABLE(p, '$[*]' COLUMNS(ID INT PATH '$[0]', Name VARCHAR(100) PATH '$[1]')).
//   An empty DataTable arrives as '[]'.
// - Result columns are all nullable and typed by their MariaDB type: TINYINT(1)/BOOLEAN -> bit (C# bool);
//   every other integer (BIGINT too; COUNT(*) is BIGINT) -> int (C# int); DECIMAL(p,s) -> decimal(p,s);
//   DOUBLE/FLOAT -> float (C# double); DATE/DATETIME/TIMESTAMP -> datetime; text/char/json -> nvarchar;
//   blobs -> varbinary. Computed columns follow MariaDB's expression types, so:
//     * bit from an expression: AsBit(expr) (00_functions.sql: a function RETURNS BOOLEAN, whose result
//       column is TINYINT(1), checked through MySqlConnector); a comparison like `a > b` alone is an int.
//     * int: CAST(expr AS SIGNED) (SUM(int) and AVG are DECIMAL in MariaDB, IF/CASE of ints stay int).
//     * decimal: CAST(expr AS DECIMAL(p,s)) (division `/` already yields DECIMAL).
//     * float: CAST(expr AS DOUBLE).
// - Errors and SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = '...' reach the caller as a SqlException
//   (class 16) carrying the message text and the MariaDB error number.
// - ExecuteNonQuery's count is MariaDB's affected-row count of the CALL (that of its last statement).
// - Text commands (Users.cs): [x] -> `x`, SELECT TOP n -> LIMIT n, LEN( -> CHAR_LENGTH(, @name parameters
//   bound as MySqlConnector parameters; table and column names are the schema's names.
using System.Net;
using System.Net.Sockets;

namespace SqlServerStandIn;

sealed class Settings
{
    public int ListenPort = 14330;
    public string MariaDbHost = "127.0.0.1", MariaDbUser = "backend", MariaDbPassword = "backend", MariaDbDatabase = "BackEnd";
    public int MariaDbPort = 3307;

    public static Settings Load(string[] args)
    {
        var kv = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var pairs = args.Select(a => a.TrimStart('-')).Where(a => a.Contains('=')).ToList();
        string file = pairs.Where(p => p.StartsWith("settings=", StringComparison.OrdinalIgnoreCase)).Select(p => p[9..]).LastOrDefault()
            ?? new[] { "SqlServer.settings", Path.Combine(AppContext.BaseDirectory, "SqlServer.settings") }.FirstOrDefault(File.Exists);
        if (file != null)
            pairs.InsertRange(0, File.ReadAllLines(file).Select(l => l.Trim()).Where(l => l.Contains('=') && !l.StartsWith('#')));
        foreach (var p in pairs) { int i = p.IndexOf('='); kv[p[..i].Trim()] = p[(i + 1)..].Trim(); }
        var s = new Settings();
        if (kv.TryGetValue("ListenPort", out var v)) s.ListenPort = int.Parse(v);
        if (kv.TryGetValue("MariaDbHost", out v)) s.MariaDbHost = v;
        if (kv.TryGetValue("MariaDbPort", out v)) s.MariaDbPort = int.Parse(v);
        if (kv.TryGetValue("MariaDbUser", out v)) s.MariaDbUser = v;
        if (kv.TryGetValue("MariaDbPassword", out v)) s.MariaDbPassword = v;
        if (kv.TryGetValue("MariaDbDatabase", out v)) s.MariaDbDatabase = v;
        return s;
    }

    public string MariaDbConnectionString =>
        $"Server={MariaDbHost};Port={MariaDbPort};User ID={MariaDbUser};Password={MariaDbPassword};Database={MariaDbDatabase};" +
        "AllowUserVariables=true;GuidFormat=None;ConvertZeroDateTime=true;TreatTinyAsBoolean=true;" +
        "DefaultCommandTimeout=0;Pooling=false;CharacterSet=utf8mb4";
}

static class Program
{
    static void Main(string[] args)
    {
        System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
        var settings = Settings.Load(args);
        var listener = new TcpListener(IPAddress.Loopback, settings.ListenPort);
        listener.Start();
        Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{settings.ListenPort}, forwarding to MariaDB " +
                          $"{settings.MariaDbHost}:{settings.MariaDbPort}/{settings.MariaDbDatabase}");
        while (true)
        {
            var client = listener.AcceptTcpClient();
            new Thread(() => new Session(client, settings).Run()) { IsBackground = true }.Start();
        }
    }
}
