// TDS wire formats used by the stand-in: packets, the reader for requests (RPC parameters incl. TVPs)
// and the writer for response tokens (COLMETADATA, ROW, DONE, ERROR, RETURNVALUE, ...).
using System.Buffers.Binary;
using System.Numerics;
using System.Text;
using System.Text.Json;

namespace SqlServerStandIn;

/// <summary>Splits and joins TDS packets (8-byte header) on the client's stream.</summary>
sealed class PacketIO(Stream stream)
{
    public int PacketSize = 4096;

    /// <summary>Reads one whole message (all packets up to EOM); null at end of stream.</summary>
    public byte[] ReadMessage(out byte type, out byte status)
    {
        var body = new MemoryStream();
        var hdr = new byte[8];
        type = status = 0;
        for (bool first = true; ; first = false)
        {
            if (!ReadExact(hdr)) return null;
            if (first) { type = hdr[0]; status = hdr[1]; }
            var data = new byte[((hdr[2] << 8) | hdr[3]) - 8];
            if (!ReadExact(data)) return null;
            body.Write(data);
            if ((hdr[1] & 0x01) != 0) return body.ToArray();
        }
    }

    bool ReadExact(byte[] buf)
    {
        for (int off = 0, n; off < buf.Length; off += n)
            if ((n = stream.Read(buf, off, buf.Length - off)) <= 0) return false;
        return true;
    }

    public void WriteMessage(byte type, byte[] data)
    {
        int max = PacketSize - 8, off = 0;
        byte id = 1;
        do
        {
            int n = Math.Min(max, data.Length - off);
            var pkt = new byte[n + 8];
            pkt[0] = type;
            pkt[1] = (byte)(off + n >= data.Length ? 1 : 0);
            BinaryPrimitives.WriteUInt16BigEndian(pkt.AsSpan(2), (ushort)(n + 8));
            pkt[6] = id++;
            Buffer.BlockCopy(data, off, pkt, 8, n);
            stream.Write(pkt);
            off += n;
        } while (off < data.Length);
        stream.Flush();
    }
}

/// <summary>TDS data types (the subset used).</summary>
static class TdsType
{
    public const byte Null = 0x1F, Int1 = 0x30, Bit = 0x32, Int2 = 0x34, Int4 = 0x38, DateTim4 = 0x3A, Flt4 = 0x3B,
        Money = 0x3C, DateTime = 0x3D, Flt8 = 0x3E, Money4 = 0x7A, Int8 = 0x7F,
        Guid = 0x24, IntN = 0x26, DateN = 0x28, DateTime2N = 0x2A, Decimal = 0x37, Numeric = 0x3F, BitN = 0x68,
        DecimalN = 0x6A, NumericN = 0x6C, FltN = 0x6D, MoneyN = 0x6E, DateTimN = 0x6F,
        BigVarBin = 0xA5, BigVarChar = 0xA7, BigBinary = 0xAD, BigChar = 0xAF, NVarChar = 0xE7, NChar = 0xEF,
        Tvp = 0xF3;
    public static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34]; // SQL_Latin1_General_CP1_CI_AS
    public static readonly DateTime Epoch1900 = new(1900, 1, 1);
}

/// <summary>A TYPE_INFO: the type of a parameter, TVP column or result column.</summary>
sealed class TypeInfo
{
    public byte Type;
    public int Len;            // byte length for fixed/BYTELEN types, max length for USHORTLEN (0xFFFF = max, PLP)
    public byte Prec, Scale;
    public List<TypeInfo> TvpColumns;
    public List<bool> TvpDefault;
    public bool IsPlp => Len == 0xFFFF && Type is TdsType.BigVarBin or TdsType.BigVarChar or TdsType.BigBinary or TdsType.BigChar or TdsType.NVarChar or TdsType.NChar;

    public static TypeInfo Int(int len = 4) => new() { Type = TdsType.IntN, Len = len };
    public static readonly TypeInfo BitT = new() { Type = TdsType.BitN, Len = 1 }, Float = new() { Type = TdsType.FltN, Len = 8 },
        DateTime = new() { Type = TdsType.DateTimN, Len = 8 }, NVarCharMax = new() { Type = TdsType.NVarChar, Len = 0xFFFF },
        VarBinaryMax = new() { Type = TdsType.BigVarBin, Len = 0xFFFF };
    public static TypeInfo Dec(int prec, int scale)
    {
        prec = Math.Clamp(prec, 1, 38);
        return new() { Type = TdsType.DecimalN, Prec = (byte)prec, Scale = (byte)Math.Clamp(scale, 0, prec), Len = prec <= 9 ? 5 : prec <= 19 ? 9 : prec <= 28 ? 13 : 17 };
    }

    /// <summary>The type in which a value of this (caller-declared) type is sent back (OUTPUT parameters).</summary>
    public TypeInfo ForOutput() => Type switch
    {
        TdsType.IntN or TdsType.Int1 or TdsType.Int2 or TdsType.Int4 or TdsType.Int8 => Int(Type switch { TdsType.Int1 => 1, TdsType.Int2 => 2, TdsType.Int4 => 4, TdsType.Int8 => 8, _ => Len }),
        TdsType.BitN or TdsType.Bit => BitT,
        TdsType.FltN or TdsType.Flt8 or TdsType.Flt4 => new() { Type = TdsType.FltN, Len = Type == TdsType.Flt4 ? 4 : Type == TdsType.Flt8 ? 8 : Len },
        TdsType.DecimalN or TdsType.NumericN or TdsType.Decimal or TdsType.Numeric => Dec(Prec, Scale),
        TdsType.MoneyN or TdsType.Money or TdsType.Money4 => new() { Type = TdsType.MoneyN, Len = 8 },
        TdsType.Guid => new() { Type = TdsType.Guid, Len = 16 },
        TdsType.DateTimN or TdsType.DateTime or TdsType.DateTim4 or TdsType.DateN or TdsType.DateTime2N => DateTime,
        TdsType.BigVarBin or TdsType.BigBinary => VarBinaryMax,
        _ => NVarCharMax,
    };
}

/// <summary>Reads request payloads (little-endian, UTF-16 strings).</summary>
sealed class TdsReader(byte[] buf, int pos = 0)
{
    public int Pos = pos;
    public bool End => Pos >= buf.Length;
    public byte U8() => buf[Pos++];
    public ushort U16() { var v = BinaryPrimitives.ReadUInt16LittleEndian(buf.AsSpan(Pos)); Pos += 2; return v; }
    public int I32() { var v = BinaryPrimitives.ReadInt32LittleEndian(buf.AsSpan(Pos)); Pos += 4; return v; }
    public uint U32() => (uint)I32();
    public long I64() { var v = BinaryPrimitives.ReadInt64LittleEndian(buf.AsSpan(Pos)); Pos += 8; return v; }
    public byte[] Bytes(int n) { var b = buf.AsSpan(Pos, n).ToArray(); Pos += n; return b; }
    public string Chars(int n) { var s = Encoding.Unicode.GetString(buf, Pos, n * 2); Pos += n * 2; return s; }
    public string BVarChar() => Chars(U8());
    public string UsVarChar() => Chars(U16());
    public string Rest() => Encoding.Unicode.GetString(buf, Pos, buf.Length - Pos);
    public void SkipAllHeaders() => Pos += BinaryPrimitives.ReadInt32LittleEndian(buf.AsSpan(Pos));

    public TypeInfo ReadTypeInfo()
    {
        var t = new TypeInfo { Type = U8() };
        switch (t.Type)
        {
            case TdsType.Null: case TdsType.Int1: case TdsType.Bit: t.Len = t.Type == TdsType.Null ? 0 : 1; break;
            case TdsType.Int2: t.Len = 2; break;
            case TdsType.Int4: case TdsType.DateTim4: case TdsType.Flt4: case TdsType.Money4: t.Len = 4; break;
            case TdsType.Money: case TdsType.DateTime: case TdsType.Flt8: case TdsType.Int8: t.Len = 8; break;
            case TdsType.Guid: case TdsType.IntN: case TdsType.BitN: case TdsType.FltN: case TdsType.MoneyN: case TdsType.DateTimN: t.Len = U8(); break;
            case TdsType.Decimal: case TdsType.Numeric: case TdsType.DecimalN: case TdsType.NumericN: t.Len = U8(); t.Prec = U8(); t.Scale = U8(); break;
            case TdsType.DateN: t.Len = 3; break;
            case TdsType.DateTime2N: t.Scale = U8(); break;
            case TdsType.BigVarBin: case TdsType.BigBinary: t.Len = U16(); break;
            // The collation is skipped. ReadValue always decodes varchar and char values as code
            // page 1252, where SQL Server uses the code page of the collation that was sent.
            case TdsType.BigVarChar: case TdsType.BigChar: case TdsType.NVarChar: case TdsType.NChar: t.Len = U16(); Pos += 5; break; // + collation
            case TdsType.Tvp:
                BVarChar(); BVarChar(); BVarChar(); // database, schema, type name
                t.TvpColumns = []; t.TvpDefault = [];
                int count = U16();
                if (count != 0xFFFF)
                    for (int i = 0; i < count; i++)
                    {
                        U32(); int flags = U16();
                        t.TvpColumns.Add(ReadTypeInfo()); t.TvpDefault.Add((flags & 0x0200) != 0);
                        BVarChar();
                    }
                for (byte tok; (tok = U8()) != 0;) // optional TVP_ORDER_UNIQUE / TVP_COLUMN_ORDERING
                    Pos += U16() * (tok == 0x10 ? 3 : 2);
                break;
            // SQL Server accepts types such as time, datetimeoffset, xml and sql_variant, but they
            // throw here. Rpc reads parameters outside its try block, so the connection is closed
            // rather than answered with an error token.
            default: throw new NotSupportedException($"TDS type 0x{t.Type:X2} is not supported by the SQL Server stand-in");
        }
        return t;
    }

    /// <summary>Reads a value of the given type; null for NULL. A TVP becomes JSON text.</summary>
    public object ReadValue(TypeInfo t)
    {
        switch (t.Type)
        {
            case TdsType.Null: return null;
            case TdsType.Int1: case TdsType.Bit: case TdsType.Int2: case TdsType.Int4: case TdsType.DateTim4: case TdsType.Flt4: case TdsType.Money4:
            case TdsType.Money: case TdsType.DateTime: case TdsType.Flt8: case TdsType.Int8:
                return Fixed(t, t.Len);
            case TdsType.BigVarBin: case TdsType.BigBinary: case TdsType.BigVarChar: case TdsType.BigChar: case TdsType.NVarChar: case TdsType.NChar:
                byte[] b;
                if (t.IsPlp) b = Plp();
                else { int n = U16(); b = n == 0xFFFF ? null : Bytes(n); }
                if (b == null) return null;
                return t.Type switch
                {
                    TdsType.NVarChar or TdsType.NChar => Encoding.Unicode.GetString(b),
                    TdsType.BigVarChar or TdsType.BigChar => Encoding.GetEncoding(1252).GetString(b),
                    _ => b,
                };
            case TdsType.Tvp: return Tvp(t);
            default:
                int len = U8();
                return len == 0 ? null : Fixed(t, len);
        }
    }

    byte[] Plp()
    {
        if ((ulong)I64() == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        for (int n; (n = I32()) != 0;) ms.Write(Bytes(n));
        return ms.ToArray();
    }

    object Fixed(TypeInfo t, int len)
    {
        switch (t.Type)
        {
            case TdsType.Int1: case TdsType.Int2: case TdsType.Int4: case TdsType.Int8: case TdsType.IntN:
                return len switch { 1 => (object)(int)U8(), 2 => (int)(short)U16(), 4 => I32(), _ => I64() };
            case TdsType.Bit: case TdsType.BitN: return U8() != 0;
            case TdsType.Flt4: case TdsType.Flt8: case TdsType.FltN:
                return len == 4 ? BitConverter.Int32BitsToSingle(I32()) : BitConverter.Int64BitsToDouble(I64());
            case TdsType.Money: case TdsType.Money4: case TdsType.MoneyN:
                if (len == 4) return I32() / 10000m;
                long hi = I32(), lo = U32();
                return ((hi << 32) | lo) / 10000m;
            case TdsType.DateTime: case TdsType.DateTim4: case TdsType.DateTimN:
                if (len == 4) { int d = U16(), m = U16(); return TdsType.Epoch1900.AddDays(d).AddMinutes(m); }
                int days = I32(); uint t300 = U32();
                return TdsType.Epoch1900.AddDays(days).AddMilliseconds((int)(t300 / 0.3 + 0.5));
            case TdsType.DateN: return DateTime.MinValue.AddDays(U24());
            case TdsType.DateTime2N:
            {
                int tl = len - 3;
                long units = 0;
                for (int i = 0; i < tl; i++) units |= (long)U8() << (8 * i);
                long ticks = units * (long)Math.Pow(10, 7 - t.Scale);
                return DateTime.MinValue.AddDays(U24()).AddTicks(ticks);
            }
            case TdsType.Guid: return new Guid(Bytes(16));
            case TdsType.Decimal: case TdsType.Numeric: case TdsType.DecimalN: case TdsType.NumericN:
            {
                bool positive = U8() == 1;
                var mag = new byte[16];
                Bytes(len - 1).CopyTo(mag, 0);
                // SQL Server's decimal(38) allows values needing more than 96 bits or a scale
                // above 28. These are rejected here because .NET decimal cannot hold them.
                if (BitConverter.ToInt32(mag, 12) != 0 || t.Scale > 28) throw new OverflowException("decimal parameter out of range");
                return new decimal(BitConverter.ToInt32(mag, 0), BitConverter.ToInt32(mag, 4), BitConverter.ToInt32(mag, 8), !positive, t.Scale);
            }
            default: throw new NotSupportedException($"TDS type 0x{t.Type:X2} is not supported by the SQL Server stand-in");
        }
    }

    int U24() { int v = buf[Pos] | buf[Pos + 1] << 8 | buf[Pos + 2] << 16; Pos += 3; return v; }

    string Tvp(TypeInfo t)
    {
        var ms = new MemoryStream();
        using (var j = new Utf8JsonWriter(ms))
        {
            j.WriteStartArray();
            while (U8() == 0x01) // TVP_ROW; 0x00 ends
            {
                j.WriteStartArray();
                for (int i = 0; i < t.TvpColumns.Count; i++)
                {
                    object v = t.TvpDefault[i] ? null : ReadValue(t.TvpColumns[i]);
                    switch (v)
                    {
                        case null: j.WriteNullValue(); break;
                        case bool b: j.WriteBooleanValue(b); break;
                        case int n: j.WriteNumberValue(n); break;
                        case long n: j.WriteNumberValue(n); break;
                        case decimal n: j.WriteNumberValue(n); break;
                        case double n: j.WriteNumberValue(n); break;
                        case float n: j.WriteNumberValue(n); break;
                        case DateTime d: j.WriteStringValue(d.ToString("yyyy-MM-dd HH:mm:ss.ffffff")); break;
                        case byte[] b: j.WriteBase64StringValue(b); break;
                        default: j.WriteStringValue(v.ToString()); break;
                    }
                }
                j.WriteEndArray();
            }
            j.WriteEndArray();
        }
        return Encoding.UTF8.GetString(ms.ToArray());
    }
}

/// <summary>Builds a response message out of tokens.</summary>
sealed class TdsWriter
{
    readonly MemoryStream ms = new();
    public long Length => ms.Length;
    public void Truncate(long len) => ms.SetLength(len);
    public byte[] ToArray() => ms.ToArray();

    public void U8(int v) => ms.WriteByte((byte)v);
    public void U16(int v) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, (ushort)v); ms.Write(b); }
    public void I32(int v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(b, v); ms.Write(b); }
    public void I64(long v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(b, v); ms.Write(b); }
    public void Bytes(ReadOnlySpan<byte> b) => ms.Write(b);
    public void BVarChar(string s) { s ??= ""; if (s.Length > 255) s = s[..255]; U8(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void UsVarChar(string s) { s ??= ""; if (s.Length > 30000) s = s[..30000]; U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

    /// <summary>A token with a USHORT length before its body.</summary>
    void Sized(byte token, Action<TdsWriter> body)
    {
        var inner = new TdsWriter();
        body(inner);
        U8(token); U16((int)inner.Length); Bytes(inner.ToArray());
    }

    public void EnvChange(byte type, string newValue, string oldValue) =>
        Sized(0xE3, w => { w.U8(type); w.BVarChar(newValue); w.BVarChar(oldValue); });

    public void EnvChangeBytes(byte type, byte[] newValue) =>
        Sized(0xE3, w => { w.U8(type); w.U8(newValue.Length); w.Bytes(newValue); w.U8(0); });

    public void LoginAck() => Sized(0xAD, w =>
    {
        w.U8(1);                                   // SQL_TSQL
        w.Bytes([0x74, 0x00, 0x00, 0x04]);         // TDS 7.4
        w.BVarChar("Microsoft SQL Server");
        w.Bytes([15, 0, 0x07, 0xD0]);              // 15.0.2000
    });

    public void Error(int number, string message, string proc) => Sized(0xAA, w =>
    {
        w.I32(number); w.U8(1); w.U8(16);
        w.UsVarChar(message); w.BVarChar("SqlServerStandIn"); w.BVarChar(proc); w.I32(1);
    });

    public const int DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttn = 0x20;
    public const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
    public const int CmdSelect = 0xC1, CmdUpdate = 0xC5, CmdExec = 0xE0;

    public void DoneToken(byte token, int status, int curCmd, long count)
    {
        U8(token); U16(status); U16(curCmd); I64(count);
    }

    public void ReturnStatus(int value) { U8(0x79); I32(value); }

    public void ReturnValue(int ordinal, string name, TypeInfo t, object value)
    {
        U8(0xAC); U16(ordinal); BVarChar(name); U8(0x01); I32(0); U16(0x0001);
        TypeInfoToken(t); Value(t, value);
    }

    public void ColMetadata(IReadOnlyList<(string Name, TypeInfo Type)> cols)
    {
        U8(0x81); U16(cols.Count);
        // Every column is marked nullable with user type 0. SQL Server sets these flags from each
        // column's definition.
        foreach (var (name, t) in cols) { I32(0); U16(0x0001); TypeInfoToken(t); BVarChar(name); }
    }

    public void TypeInfoToken(TypeInfo t)
    {
        U8(t.Type);
        switch (t.Type)
        {
            case TdsType.DecimalN: U8(t.Len); U8(t.Prec); U8(t.Scale); break;
            case TdsType.NVarChar: U16(t.Len); Bytes(TdsType.Collation); break;
            case TdsType.BigVarBin: U16(t.Len); break;
            default: U8(t.Len); break; // IntN, BitN, FltN, MoneyN, DateTimN, Guid
        }
    }

    /// <summary>Writes a value in the given type (one of those TypeInfo's factories make), converting it.</summary>
    public void Value(TypeInfo t, object v)
    {
        if (v is DBNull) v = null;
        if (v is DateTime dt0 && dt0 < new DateTime(1753, 1, 1) && t.Type == TdsType.DateTimN) v = null; // zero dates
        if (t.Type == TdsType.NVarChar || t.Type == TdsType.BigVarBin)
        {
            if (v == null) { I64(-1); return; }
            byte[] b = t.Type == TdsType.NVarChar ? Encoding.Unicode.GetBytes(Conv.ToStr(v)) : v as byte[] ?? Encoding.UTF8.GetBytes(Conv.ToStr(v));
            I64(b.Length);
            if (b.Length > 0) { I32(b.Length); Bytes(b); }
            I32(0);
            return;
        }
        if (v == null) { U8(0); return; }
        switch (t.Type)
        {
            case TdsType.IntN:
                long n = t.Len == 8 ? Conv.ToLong(v) : Conv.ToInt(v);
                U8(t.Len);
                Span<byte> b = stackalloc byte[8];
                BinaryPrimitives.WriteInt64LittleEndian(b, n);
                Bytes(b[..t.Len]);
                break;
            case TdsType.BitN: U8(1); U8(Conv.ToBool(v) ? 1 : 0); break;
            case TdsType.FltN:
                double d = Conv.ToDouble(v);
                if (t.Len == 4) { U8(4); I32(BitConverter.SingleToInt32Bits((float)d)); }
                else { U8(8); I64(BitConverter.DoubleToInt64Bits(d)); }
                break;
            case TdsType.MoneyN:
                long m = (long)Math.Round(Conv.ToDecimal(v) * 10000m);
                U8(8); I32((int)(m >> 32)); I32((int)m);
                break;
            case TdsType.DateTimN:
            {
                var dt = Conv.ToDateTime(v);
                int days = (int)(dt.Date - TdsType.Epoch1900).TotalDays;
                int t300 = (int)(dt.TimeOfDay.Ticks / (double)TimeSpan.TicksPerMillisecond * 0.3 + 0.5);
                if (t300 >= 25920000) { days++; t300 = 0; }
                U8(8); I32(days); I32(t300);
                break;
            }
            case TdsType.DecimalN:
            {
                decimal dec = Math.Round(Conv.ToDecimal(v), t.Scale, MidpointRounding.AwayFromZero);
                int[] bits = decimal.GetBits(dec);
                int s0 = (bits[3] >> 16) & 0xFF;
                var mag = new BigInteger((uint)bits[0]) | new BigInteger((uint)bits[1]) << 32 | new BigInteger((uint)bits[2]) << 64;
                mag = s0 <= t.Scale ? mag * BigInteger.Pow(10, t.Scale - s0) : mag / BigInteger.Pow(10, s0 - t.Scale);
                var bytes = new byte[t.Len - 1];
                mag.TryWriteBytes(bytes, out _, isUnsigned: true);
                U8(t.Len); U8(dec < 0 ? 0 : 1); Bytes(bytes);
                break;
            }
            case TdsType.Guid: U8(16); Bytes((v is Guid g ? g : Guid.Parse(Conv.ToStr(v))).ToByteArray()); break;
            default: throw new NotSupportedException($"writing TDS type 0x{t.Type:X2}");
        }
    }
}

/// <summary>Value conversions between what MariaDB gives and what a TDS type needs.</summary>
static class Conv
{
    static readonly IFormatProvider Inv = System.Globalization.CultureInfo.InvariantCulture;
    public static string ToStr(object v) => v switch
    {
        string s => s,
        byte[] b => Encoding.UTF8.GetString(b),
        DateTime d => d.ToString(d.TimeOfDay.Ticks % TimeSpan.TicksPerSecond == 0 ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd HH:mm:ss.ffffff", Inv),
        bool b => b ? "1" : "0",
        IFormattable f => f.ToString(null, Inv),
        _ => v.ToString(),
    };
    public static bool ToBool(object v) => v switch
    {
        bool b => b,
        string or byte[] => ToStr(v).Trim() is "1" or "true" or "True" || (decimal.TryParse(ToStr(v), Inv, out var d) && d != 0),
        _ => Convert.ToDecimal(v, Inv) != 0,
    };
    public static int ToInt(object v) => v switch
    {
        bool b => b ? 1 : 0,
        string or byte[] => checked((int)decimal.Parse(ToStr(v), Inv)),
        _ => Convert.ToInt32(v, Inv),
    };
    public static long ToLong(object v) => v switch
    {
        bool b => b ? 1 : 0,
        string or byte[] => checked((long)decimal.Parse(ToStr(v), Inv)),
        _ => Convert.ToInt64(v, Inv),
    };
    public static double ToDouble(object v) => v switch
    {
        float f => double.Parse(f.ToString("R", Inv), Inv),
        bool b => b ? 1 : 0,
        string or byte[] => double.Parse(ToStr(v), Inv),
        _ => Convert.ToDouble(v, Inv),
    };
    public static decimal ToDecimal(object v) => v switch
    {
        bool b => b ? 1 : 0,
        string or byte[] => decimal.Parse(ToStr(v), System.Globalization.NumberStyles.Float, Inv),
        _ => Convert.ToDecimal(v, Inv),
    };
    public static DateTime ToDateTime(object v) => v switch
    {
        DateTime d => d,
        string or byte[] => DateTime.Parse(ToStr(v), Inv),
        _ => Convert.ToDateTime(v, Inv),
    };
}
