// Part of the SQL Server stand-in (see Program.cs): SQL Server's TDS wire format, packets and reply tokens.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn
{
    // TDS packets: an 8-byte header (type, status, big-endian length, spid, packet id, window), a message
    // being one or more packets up to the one whose status has the end-of-message bit.
    sealed class TdsStream
    {
        public const byte Batch = 1, Rpc = 3, Reply = 4, Attention = 6, TransactionManager = 14, Login7 = 16, PreLogin = 18;
        readonly Stream s;
        public int PacketSize = 4096;

        public TdsStream(Stream stream) { s = stream; }

        void Fill(byte[] b, int n)
        {
            for (int got = 0; got < n;)
            {
                int r = s.Read(b, got, n - got);
                if (r <= 0) throw new EndOfStreamException();
                got += r;
            }
        }

        // Returns false when the client has gone.
        public bool Read(out byte type, out byte status, out byte[] payload)
        {
            type = 0; status = 0; payload = null;
            var body = new MemoryStream();
            var head = new byte[8];
            bool first = true;
            while (true)
            {
                try { Fill(head, 8); }
                catch (EndOfStreamException) { return false; }
                catch (IOException) { return false; }
                if (first) { type = head[0]; status = head[1]; first = false; }
                int len = (head[2] << 8) | head[3];
                var data = new byte[Math.Max(0, len - 8)];
                Fill(data, data.Length);
                body.Write(data, 0, data.Length);
                if ((head[1] & 0x01) != 0) break;
            }
            payload = body.ToArray();
            return true;
        }

        public void Write(byte type, byte[] data)
        {
            int max = PacketSize - 8, id = 1, off = 0;
            var buf = new MemoryStream();
            do
            {
                int n = Math.Min(max, data.Length - off);
                bool last = off + n >= data.Length;
                buf.WriteByte(type);
                buf.WriteByte((byte)(last ? 1 : 0));
                buf.WriteByte((byte)((n + 8) >> 8));
                buf.WriteByte((byte)(n + 8));
                // Every packet carries session id 0x0033 whatever the connection, where SQL Server
                // sends each session's own id.
                buf.WriteByte(0); buf.WriteByte(0x33); // spid
                buf.WriteByte((byte)id++);
                buf.WriteByte(0);
                buf.Write(data, off, n);
                off += n;
            } while (off < data.Length);
            var all = buf.ToArray();
            s.Write(all, 0, all.Length);
            s.Flush();
        }
    }

    // Reads the little-endian fields of a client message.
    sealed class TdsReader
    {
        readonly byte[] b;
        public int Pos;
        public TdsReader(byte[] data, int pos = 0) { b = data; Pos = pos; }
        public bool More => Pos < b.Length;
        public byte Byte() => b[Pos++];
        public ushort U16() { var v = BitConverter.ToUInt16(b, Pos); Pos += 2; return v; }
        public short I16() { var v = BitConverter.ToInt16(b, Pos); Pos += 2; return v; }
        public int I32() { var v = BitConverter.ToInt32(b, Pos); Pos += 4; return v; }
        public uint U32() { var v = BitConverter.ToUInt32(b, Pos); Pos += 4; return v; }
        public long I64() { var v = BitConverter.ToInt64(b, Pos); Pos += 8; return v; }
        public ulong U64() { var v = BitConverter.ToUInt64(b, Pos); Pos += 8; return v; }
        public byte[] Bytes(int n) { var v = new byte[n]; Array.Copy(b, Pos, v, 0, n); Pos += n; return v; }
        public string Unicode(int chars) { var v = Encoding.Unicode.GetString(b, Pos, chars * 2); Pos += chars * 2; return v; }
        public string BVarchar() => Unicode(Byte());
        public string UsVarchar() => Unicode(U16());

        // ALL_HEADERS (TDS 7.2+) comes first in batch, RPC and transaction-manager requests.
        public void SkipAllHeaders() { int total = BitConverter.ToInt32(b, Pos); Pos += total; }

        static readonly DateTime Epoch1900 = new DateTime(1900, 1, 1);

        byte[] Plp()
        {
            ulong total = U64();
            if (total == ulong.MaxValue) return null;
            var ms = new MemoryStream();
            for (uint n = U32(); n > 0; n = U32()) ms.Write(Bytes((int)n), 0, (int)n);
            return ms.ToArray();
        }

        static decimal Dec(byte[] mag, bool positive, int scale)
        {
            var v = (decimal)new BigInteger(mag, isUnsigned: true);
            v /= (decimal)BigInteger.Pow(10, scale);
            return positive ? v : -v;
        }

        static DateTime Date3(byte[] b, int at) => new DateTime(1, 1, 1).AddDays(b[at] | (b[at + 1] << 8) | (b[at + 2] << 16));

        static TimeSpan Time(byte[] b, int len, int scale)
        {
            ulong v = 0;
            for (int i = len - 1; i >= 0; i--) v = (v << 8) | b[i];
            return TimeSpan.FromTicks((long)(v * (ulong)Math.Pow(10, 7 - scale)));
        }

        // One RPC parameter value after its TYPE_INFO, as a .NET value (null for NULL).
        public object Value()
        {
            byte type = Byte();
            switch (type)
            {
                case 0x1F: return null;
                case 0x30: return (long)Byte();
                case 0x34: return (long)I16();
                case 0x38: return (long)I32();
                case 0x7F: return I64();
                case 0x32: return (long)Byte();
                case 0x3B: return (double)BitConverter.ToSingle(Bytes(4), 0);
                case 0x3E: return BitConverter.ToDouble(Bytes(8), 0);
                case 0x3D: { int d = I32(); uint t = U32(); return Epoch1900.AddDays(d).AddMilliseconds(Math.Round(t * 10 / 3.0)); }
                case 0x3A: { int d = U16(); int m = U16(); return Epoch1900.AddDays(d).AddMinutes(m); }
                case 0x3C: { long hi = I32(); long lo = U32(); return (decimal)((hi << 32) | lo) / 10000m; }
                case 0x7A: return I32() / 10000m;
                case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24:
                    {
                        Byte();
                        int len = Byte();
                        if (len == 0) return null;
                        var v = Bytes(len);
                        switch (type)
                        {
                            case 0x26: return len == 1 ? v[0] : len == 2 ? BitConverter.ToInt16(v, 0) : len == 4 ? BitConverter.ToInt32(v, 0) : BitConverter.ToInt64(v, 0);
                            case 0x68: return v[0] != 0;
                            case 0x6D: return len == 4 ? BitConverter.ToSingle(v, 0) : BitConverter.ToDouble(v, 0);
                            case 0x6E: return len == 4 ? BitConverter.ToInt32(v, 0) / 10000m : (decimal)(((long)BitConverter.ToInt32(v, 0) << 32) | BitConverter.ToUInt32(v, 4)) / 10000m;
                            case 0x6F:
                                return len == 4 ? Epoch1900.AddDays(BitConverter.ToUInt16(v, 0)).AddMinutes(BitConverter.ToUInt16(v, 2))
                                    : Epoch1900.AddDays(BitConverter.ToInt32(v, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(v, 4) * 10 / 3.0));
                            default: return new Guid(v);
                        }
                    }
                case 0x6A: case 0x6C:
                    {
                        Byte(); Byte(); int scale = Byte();
                        int len = Byte();
                        if (len == 0) return null;
                        bool positive = Byte() == 1;
                        return Dec(Bytes(len - 1), positive, scale);
                    }
                case 0x28: { int len = Byte(); return len == 0 ? null : (object)Date3(Bytes(3), 0); }
                // A TIME parameter becomes hh:mm:ss text, which drops any fraction of a second
                // that SQL Server would keep.
                case 0x29: { int scale = Byte(); int len = Byte(); return len == 0 ? null : Time(Bytes(len), len, scale).ToString(@"hh\:mm\:ss"); }
                case 0x2A: case 0x2B:
                    {
                        int scale = Byte(); int len = Byte();
                        if (len == 0) return null;
                        var v = Bytes(len);
                        int tl = len - (type == 0x2A ? 3 : 5);
                        var d = Date3(v, tl).Add(Time(v, tl, scale));
                        // The offset is added to the UTC clock time and then dropped, so a
                        // DATETIMEOFFSET parameter arrives as a local DateTime without its offset,
                        // which SQL Server keeps.
                        if (type == 0x2B) d = d.AddMinutes(BitConverter.ToInt16(v, tl + 3));
                        return d;
                    }
                case 0xA7: case 0xAF: case 0xE7: case 0xEF: case 0xA5: case 0xAD:
                    {
                        int max = U16();
                        if (type != 0xA5 && type != 0xAD) Bytes(5); // collation
                        byte[] v;
                        if (max == 0xFFFF) v = Plp();
                        else { int len = U16(); v = len == 0xFFFF ? null : Bytes(len); }
                        if (v == null) return null;
                        if (type == 0xA5 || type == 0xAD) return v;
                        // VARCHAR and TEXT bytes are read as Latin-1 whatever collation came with
                        // them, where SQL Server uses that collation's code page.
                        return type is 0xE7 or 0xEF ? Encoding.Unicode.GetString(v) : Encoding.Latin1.GetString(v);
                    }
                case 0x23: case 0x63: case 0x22:
                    {
                        U32();
                        if (type != 0x22) Bytes(5);
                        int len = I32();
                        if (len == -1) return null;
                        var v = Bytes(len);
                        return type == 0x22 ? v : type == 0x63 ? Encoding.Unicode.GetString(v) : Encoding.Latin1.GetString(v);
                    }
                case 0xF1:
                    {
                        if (Byte() == 1) { BVarchar(); BVarchar(); UsVarchar(); }
                        var v = Plp();
                        return v == null ? null : Encoding.Unicode.GetString(v);
                    }
            }
            // Types not handled above, such as sql_variant and table-valued parameters, fail here,
            // though SQL Server accepts them.
            throw new TsqlError(8009, "The incoming tabular data stream (TDS) remote procedure call (RPC) protocol stream is incorrect. Parameter type 0x" + type.ToString("X2") + " is not supported.");
        }
    }

    // Builds the tokens of one server reply.
    sealed class TokenWriter
    {
        public const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttn = 0x20;
        public const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
        static readonly DateTime Epoch1900 = new DateTime(1900, 1, 1);

        readonly MemoryStream ms = new MemoryStream();
        readonly BinaryWriter w;
        long lastDone = -1;

        public TokenWriter() { w = new BinaryWriter(ms); }
        public byte[] ToArray() { w.Flush(); return ms.ToArray(); }

        void BVarchar(BinaryWriter o, string s) { o.Write((byte)s.Length); o.Write(Encoding.Unicode.GetBytes(s)); }

        void Token(byte token, Action<BinaryWriter> body)
        {
            var b = new MemoryStream();
            var o = new BinaryWriter(b);
            body(o);
            o.Flush();
            w.Write(token);
            w.Write((ushort)b.Length);
            w.Write(b.ToArray());
        }

        public void EnvChange(byte type, string now, string before) => Token(0xE3, o => { o.Write(type); BVarchar(o, now); BVarchar(o, before); });

        public void EnvChangeBytes(byte type, byte[] now, byte[] before) => Token(0xE3, o =>
        {
            o.Write(type);
            o.Write((byte)now.Length); o.Write(now);
            o.Write((byte)before.Length); o.Write(before);
        });

        public void Collation7() => EnvChangeBytes(7, Collation, new byte[0]);

        public void LoginAck() => Token(0xAD, o =>
        {
            o.Write((byte)1);
            // The version is always TDS 7.4 whatever the client asked for, where SQL Server
            // answers with the version both sides support.
            o.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 }); // TDS 7.4
            BVarchar(o, "Microsoft SQL Server");
            o.Write(new byte[] { 13, 0, 0x10, 0x00 });
        });

        public void Error(int number, string message, byte severity = 16) => Token(0xAA, o =>
        {
            o.Write(number);
            // State is always 1, the server name is fixed, the procedure name is empty and the
            // line number is 1, where SQL Server fills these from the failing statement and its
            // instance.
            o.Write((byte)1);
            o.Write(severity);
            if (message.Length > 4000) message = message.Substring(0, 4000);
            o.Write((ushort)message.Length); o.Write(Encoding.Unicode.GetBytes(message));
            BVarchar(o, "SqlServerStandIn");
            BVarchar(o, "");
            o.Write(1);
        });

        public void DoneToken(byte token, ushort status, ushort curCmd, long count)
        {
            w.Flush();
            lastDone = ms.Position;
            w.Write(token); w.Write(status); w.Write(curCmd); w.Write(count);
        }

        // The last DONE of a reply must not say "more".
        public void EndWithFinalDone()
        {
            w.Flush();
            if (lastDone < 0) { DoneToken(Done, 0, 0, 0); return; }
            var buf = ms.GetBuffer();
            if (buf[lastDone] != Done) return;
            buf[lastDone + 1] &= unchecked((byte)~DoneMore);
        }

        public void ReturnStatus(int v) { w.Write((byte)0x79); w.Write(v); }

        // ---- result sets ----
        enum CT { Int, BigInt, Bit, Decimal, Float, DateTime, NVarChar, VarBinary }

        sealed class OutCol
        {
            public CT Type;
            public byte Prec = 18, Scale;
            public int MaxBytes = 8000; // 0xFFFF: PLP (MAX)
        }

        static int ArgAt(string decl, int idx, int dflt)
        {
            int o = decl.IndexOf('('), c = decl.IndexOf(')');
            if (o < 0 || c < o) return dflt;
            var parts = decl.Substring(o + 1, c - o - 1).Split(',');
            return idx < parts.Length && int.TryParse(parts[idx].Trim(), out int v) ? v : dflt;
        }

        static OutCol Decide(ColumnInfo c, List<object[]> rows, int i)
        {
            var vals = rows.Select(r => r[i]).Where(v => v != null).ToList();
            var col = new OutCol();
            string b = SchemaInfo.BaseType(c.Decl);
            switch (b)
            {
                // SMALLINT and TINYINT go out as 4-byte INT, and an INT column holding a value
                // beyond the int range goes out as BIGINT, where SQL Server describes a column by
                // its declared type.
                case "INT": case "INTEGER": case "SMALLINT": case "TINYINT":
                    col.Type = vals.All(v => !(v is long l) || (l >= int.MinValue && l <= int.MaxValue)) ? CT.Int : CT.BigInt; break;
                case "BIGINT": col.Type = CT.BigInt; break;
                case "BIT": col.Type = CT.Bit; break;
                case "NUMERIC": case "DECIMAL":
                    col.Type = CT.Decimal;
                    col.Prec = (byte)Math.Min(38, ArgAt(c.Decl, 0, 18));
                    col.Scale = (byte)Math.Min(col.Prec, ArgAt(c.Decl, 1, 0));
                    break;
                // MONEY and SMALLMONEY go out as DECIMAL(19,4) and DECIMAL(10,4), not as SQL
                // Server's money types.
                case "MONEY": col.Type = CT.Decimal; col.Prec = 19; col.Scale = 4; break;
                case "SMALLMONEY": col.Type = CT.Decimal; col.Prec = 10; col.Scale = 4; break;
                // REAL goes out as an 8-byte FLOAT, where SQL Server sends a 4-byte value.
                case "FLOAT": case "REAL": case "DOUBLE": col.Type = CT.Float; break;
                // DATE, SMALLDATETIME and DATETIME2 are all described as DATETIME, so a DATE gains
                // a midnight time and a DATETIME2 is rounded to 1/300 of a second, where SQL
                // Server sends each with its own type.
                case "DATETIME": case "SMALLDATETIME": case "DATETIME2": case "DATE": col.Type = CT.DateTime; break;
                case "VARBINARY": case "BINARY": case "IMAGE": case "BLOB": col.Type = CT.VarBinary; break;
                default:
                    if (SchemaInfo.IsText(c.Decl)) col.Type = CT.NVarChar;
                    else if (vals.Count == 0) col.Type = CT.NVarChar;
                    else if (vals.All(v => v is long)) col.Type = vals.All(v => (long)v >= int.MinValue && (long)v <= int.MaxValue) ? CT.Int : CT.BigInt;
                    else if (vals.All(v => v is long || v is double)) col.Type = CT.Float;
                    // Stored dates (and '' beside them, as ISNULL(date, '') gives: 1900-01-01 in T-SQL).
                    else if (vals.All(v => v is string s && (s.Length == 0 || TsqlValues.IsCanonical(s))) && vals.Any(v => ((string)v).Length > 0)) col.Type = CT.DateTime;
                    else if (vals.All(v => v is byte[])) col.Type = CT.VarBinary;
                    else col.Type = CT.NVarChar;
                    break;
            }
            if (col.Type == CT.NVarChar)
            {
                int longest = vals.Count == 0 ? 0 : vals.Max(v => TsqlValues.Text(v).Length);
                int declared = c.Decl != null ? ArgAt(c.Decl, 0, 0) : 0;
                if (declared == -1 || b is "TEXT" or "NTEXT" or "XML") col.MaxBytes = 0xFFFF;
                else if (declared > 0 && declared <= 4000 && longest <= declared) col.MaxBytes = declared * 2;
                else col.MaxBytes = longest <= 4000 ? 8000 : 0xFFFF;
            }
            if (col.Type == CT.VarBinary)
            {
                int declared = c.Decl != null ? ArgAt(c.Decl, 0, 0) : 0;
                bool small = vals.All(v => !(v is byte[] a) || a.Length <= 8000);
                col.MaxBytes = b == "IMAGE" || declared == -1 || !small ? 0xFFFF : 8000;
            }
            return col;
        }

        public void Rows(Result r)
        {
            var cols = r.Columns.Select((c, i) => Decide(c, r.Rows, i)).ToList();
            w.Write((byte)0x81);
            w.Write((ushort)cols.Count);
            for (int i = 0; i < cols.Count; i++)
            {
                var c = cols[i];
                w.Write(0u);            // user type
                // Every column is flagged nullable, even NOT NULL and identity ones, where SQL
                // Server reports each column's own flags.
                w.Write((ushort)0x0009); // nullable, updatable unknown
                switch (c.Type)
                {
                    case CT.Int: w.Write((byte)0x26); w.Write((byte)4); break;
                    case CT.BigInt: w.Write((byte)0x26); w.Write((byte)8); break;
                    case CT.Bit: w.Write((byte)0x68); w.Write((byte)1); break;
                    case CT.Float: w.Write((byte)0x6D); w.Write((byte)8); break;
                    case CT.Decimal: w.Write((byte)0x6A); w.Write((byte)17); w.Write(c.Prec); w.Write(c.Scale); break;
                    case CT.DateTime: w.Write((byte)0x6F); w.Write((byte)8); break;
                    // All text goes out as NVARCHAR, even VARCHAR, CHAR and TEXT columns, which
                    // SQL Server sends with their own single-byte or fixed-length types.
                    case CT.NVarChar: w.Write((byte)0xE7); w.Write((ushort)c.MaxBytes); w.Write(Collation); break;
                    case CT.VarBinary: w.Write((byte)0xA5); w.Write((ushort)c.MaxBytes); break;
                }
                string name = r.Columns[i].Name ?? "";
                BVarchar(w, name.Length > 128 ? name.Substring(0, 128) : name); // a name is at most 128 characters, as in SQL Server
            }
            foreach (var row in r.Rows)
            {
                w.Flush();
                long at = ms.Position;
                try
                {
                    w.Write((byte)0xD1);
                    for (int i = 0; i < cols.Count; i++) Value(cols[i], row[i]);
                }
                catch (TsqlError)
                {
                    // A value that does not convert (ISNULL(numeric, '')) fails the statement as in SQL Server:
                    // the rows before it stand, the half-written row goes, and the caller sends the error.
                    w.Flush();
                    ms.SetLength(at);
                    throw;
                }
            }
        }

        void Value(OutCol c, object v)
        {
            switch (c.Type)
            {
                case CT.Int:
                    if (v == null) { w.Write((byte)0); return; }
                    w.Write((byte)4); w.Write((int)TsqlValues.ToLong(v)); return;
                case CT.BigInt:
                    if (v == null) { w.Write((byte)0); return; }
                    w.Write((byte)8); w.Write(TsqlValues.ToLong(v)); return;
                case CT.Bit:
                    if (v == null) { w.Write((byte)0); return; }
                    w.Write((byte)1); w.Write((byte)(TsqlValues.ToLong(v) != 0 ? 1 : 0)); return;
                case CT.Float:
                    if (v == null) { w.Write((byte)0); return; }
                    w.Write((byte)8); w.Write(TsqlValues.ToDouble(v)); return;
                case CT.Decimal:
                    {
                        if (v == null) { w.Write((byte)0); return; }
                        decimal d = Math.Round(TsqlValues.ToDecimal(v), c.Scale, MidpointRounding.AwayFromZero);
                        var mag = new BigInteger(Math.Abs(d) * (decimal)BigInteger.Pow(10, c.Scale));
                        var bytes = new byte[16];
                        var m = mag.ToByteArray(isUnsigned: true);
                        Array.Copy(m, bytes, Math.Min(16, m.Length));
                        w.Write((byte)17); w.Write((byte)(d < 0 ? 0 : 1)); w.Write(bytes);
                        return;
                    }
                case CT.DateTime:
                    {
                        if (v == null) { w.Write((byte)0); return; }
                        var d = TsqlValues.ToDate(v);
                        int days = (d.Date - Epoch1900).Days;
                        uint ticks = (uint)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3);
                        w.Write((byte)8); w.Write(days); w.Write(ticks);
                        return;
                    }
                case CT.NVarChar:
                    Bytes(c, v == null ? null : Encoding.Unicode.GetBytes(TsqlValues.Text(v)));
                    return;
                case CT.VarBinary:
                    Bytes(c, v == null ? null : v as byte[] ?? Encoding.Latin1.GetBytes(TsqlValues.Text(v)));
                    return;
            }
        }

        void Bytes(OutCol c, byte[] b)
        {
            if (c.MaxBytes != 0xFFFF)
            {
                if (b == null) { w.Write((ushort)0xFFFF); return; }
                w.Write((ushort)b.Length); w.Write(b);
                return;
            }
            if (b == null) { w.Write(ulong.MaxValue); return; }
            w.Write((ulong)b.Length);
            if (b.Length > 0) { w.Write((uint)b.Length); w.Write(b); }
            w.Write(0u);
        }
    }
}
