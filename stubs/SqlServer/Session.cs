// Part of the SQL Server stand-in (see Program.cs): one SQL Server client connection over TDS.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    // One client connection: PRELOGIN, LOGIN7, then SQL batches, RPCs (sp_executesql), transaction
    // requests and attentions, each answered with one reply message.
    sealed class Session
    {
        static long nextTransaction;
        readonly TcpClient client;
        readonly TdsStream tds;
        Engine engine;
        byte[] transaction = new byte[8];

        public Session(TcpClient c) { client = c; tds = new TdsStream(c.GetStream()); }

        public void Run()
        {
            try
            {
                while (tds.Read(out byte type, out byte status, out byte[] payload))
                {
                    // RESETCONNECTION (pooling's sp_reset_connection): the session starts over.
                    if ((status & 0x18) != 0 && engine != null) engine.NoCount = false;
                    var reply = new TokenWriter();
                    switch (type)
                    {
                        case TdsStream.PreLogin: tds.Write(TdsStream.Reply, PreLoginReply()); continue;
                        case TdsStream.Login7: Login(payload, reply); break;
                        case TdsStream.Batch: Batch(payload, reply); break;
                        case TdsStream.Rpc: Rpc(payload, reply); break;
                        case TdsStream.TransactionManager: Transaction(payload, reply); break;
                        case TdsStream.Attention: reply.DoneToken(TokenWriter.Done, TokenWriter.DoneAttn, 0, 0); break;
                        default:
                            reply.Error(4014, "Unsupported TDS packet type " + type + ".", 20);
                            reply.DoneToken(TokenWriter.Done, TokenWriter.DoneError, 0, 0);
                            break;
                    }
                    reply.EndWithFinalDone();
                    tds.Write(TdsStream.Reply, reply.ToArray());
                }
            }
            catch (Exception e) when (e is System.IO.IOException || e is ObjectDisposedException || e is SocketException) { }
            catch (Exception e) { Console.Error.WriteLine("session error: " + e); }
            finally
            {
                engine?.Dispose();
                client.Close();
            }
        }

        static byte[] PreLoginReply()
        {
            // Options: VERSION, ENCRYPTION (2 = not supported), INSTOPT, THREADID, MARS; then 0xFF.
            var opts = new (byte id, byte[] data)[]
            {
                (0, new byte[] { 13, 0, 0x10, 0x00, 0, 0 }),
                (1, new byte[] { 2 }),
                (2, new byte[] { 0 }),
                (3, new byte[0]),
                (4, new byte[] { 0 }),
            };
            var head = new List<byte>();
            var body = new List<byte>();
            int offset = opts.Length * 5 + 1;
            foreach (var (id, data) in opts)
            {
                int at = offset + body.Count;
                head.Add(id);
                head.Add((byte)(at >> 8)); head.Add((byte)at);
                head.Add((byte)(data.Length >> 8)); head.Add((byte)data.Length);
                body.AddRange(data);
            }
            head.Add(0xFF);
            head.AddRange(body);
            return head.ToArray();
        }

        void Login(byte[] p, TokenWriter reply)
        {
            var r = new TdsReader(p);
            // Only the packet size and database name are read from LOGIN7; the user name and
            // password are ignored, so any login succeeds when the database opens, unlike SQL
            // Server, which checks the credentials.
            int packetSize = BitConverter.ToInt32(p, 8);
            int ibDatabase = BitConverter.ToUInt16(p, 68), cchDatabase = BitConverter.ToUInt16(p, 70);
            string db = cchDatabase == 0 ? "master" : Encoding.Unicode.GetString(p, ibDatabase, cchDatabase * 2);
            try
            {
                if (Databases.Trace) Console.Error.WriteLine("login " + db);
                engine = Databases.Open(db);
            }
            catch (Exception e)
            {
                reply.Error(e is TsqlError te ? te.Number : 4060, e.Message, 14);
                reply.DoneToken(TokenWriter.Done, TokenWriter.DoneError, 0, 0);
                return;
            }
            if (packetSize < 512 || packetSize > 32767) packetSize = 4096;
            reply.EnvChange(1, db, "master");
            reply.Collation7();
            reply.LoginAck();
            reply.EnvChange(4, packetSize.ToString(), "4096");
            reply.DoneToken(TokenWriter.Done, 0, 0, 0);
            tds.PacketSize = packetSize;
        }

        void Batch(byte[] p, TokenWriter reply)
        {
            var r = new TdsReader(p);
            r.SkipAllHeaders();
            string sql = Encoding.Unicode.GetString(p, r.Pos, p.Length - r.Pos);
            Results(engine.Execute(sql), reply, TokenWriter.Done);
        }

        void Rpc(byte[] p, TokenWriter reply)
        {
            var r = new TdsReader(p);
            r.SkipAllHeaders();
            while (r.More)
            {
                int nameLen = r.U16();
                string proc = nameLen == 0xFFFF ? "#" + r.U16() : r.Unicode(nameLen);
                r.U16(); // option flags
                var args = new List<(string name, object value)>();
                while (r.More && p[r.Pos] != 0x80 && p[r.Pos] != 0xFF)
                {
                    string name = r.BVarchar();
                    r.Byte(); // status flags
                    args.Add((name, r.Value()));
                }
                if (r.More) r.Byte(); // batch separator
                // Only sp_executesql, by name or as procedure ID 10, is run; any other procedure,
                // including system procedures SQL Server provides, gets error 2812.
                if (proc != "#10" && !proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                {
                    reply.Error(2812, "Could not find stored procedure '" + proc + "'.");
                    reply.DoneToken(TokenWriter.DoneProc, TokenWriter.DoneError, 0, 0);
                    continue;
                }
                var prms = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                // The second argument, the parameter definition string, is skipped, unlike SQL
                // Server, which declares the parameters' types from it; only arguments from the
                // third on become parameters.
                for (int i = 2; i < args.Count; i++) prms[args[i].name] = args[i].value;
                var results = engine.Execute(args.Count > 0 ? args[0].value as string ?? "" : "", prms);
                bool failed = Results(results, reply, TokenWriter.DoneInProc);
                if (!failed) reply.ReturnStatus(0);
                reply.DoneToken(TokenWriter.DoneProc, (ushort)((failed ? TokenWriter.DoneError : 0) | (r.More ? TokenWriter.DoneMore : 0)), 0, 0);
            }
        }

        // Writes each statement's tokens; returns true when a statement failed.
        bool Results(List<Result> results, TokenWriter reply, byte doneToken)
        {
            foreach (var res in results)
            {
                if (res.Columns != null)
                {
                    try { reply.Rows(res); }
                    catch (TsqlError e) { res.Error = e; }
                }
                if (res.Error != null)
                {
                    reply.Error(ErrorNumber(res.Error), res.Error.Message);
                    if (doneToken == TokenWriter.Done) reply.DoneToken(TokenWriter.Done, TokenWriter.DoneError, 0, 0);
                    return true;
                }
                if (res.TranEvent != null) TransactionChange(res.TranEvent, reply);
                ushort count = engine.NoCount ? (ushort)0 : TokenWriter.DoneCount;
                if (res.Columns != null)
                {
                    reply.DoneToken(doneToken, (ushort)(TokenWriter.DoneMore | count), 0xC1, res.Rows.Count);
                }
                else if (res.Verb is "INSERT" or "UPDATE" or "DELETE")
                    reply.DoneToken(doneToken, (ushort)(TokenWriter.DoneMore | count), (ushort)(res.Verb == "INSERT" ? 0xC3 : res.Verb == "DELETE" ? 0xC4 : 0xC5), Math.Max(0, res.RowsAffected));
                else
                    reply.DoneToken(doneToken, TokenWriter.DoneMore, 0, 0);
            }
            return false;
        }

        static int ErrorNumber(Exception e)
        {
            if (e is TsqlError te) return te.Number;
            string m = e.Message;
            if (m.Contains("no such table")) return 208;
            if (m.Contains("no such column")) return 207;
            if (m.Contains("UNIQUE constraint failed")) return 2627;
            if (m.Contains("NOT NULL constraint failed")) return 515;
            if (m.Contains("Conversion failed when converting date")) return 241;
            if (m.Contains("Conversion failed")) return 245;
            if (m.Contains("syntax error")) return 102;
            if (m.Contains("database is locked")) return 1222;
            return 50000;
        }

        void TransactionChange(string what, TokenWriter reply)
        {
            if (what == "begin")
            {
                transaction = BitConverter.GetBytes(Interlocked.Increment(ref nextTransaction));
                reply.EnvChangeBytes(8, transaction, new byte[0]);
            }
            else reply.EnvChangeBytes((byte)(what == "commit" ? 9 : 10), new byte[0], transaction);
        }

        // Transaction-manager request: begin (5), commit (7), rollback (8), save (9).
        void Transaction(byte[] p, TokenWriter reply)
        {
            var r = new TdsReader(p);
            r.SkipAllHeaders();
            int kind = r.U16();
            try
            {
                switch (kind)
                {
                    case 5:
                        engine.Begin();
                        TransactionChange("begin", reply);
                        break;
                    case 7:
                    case 8:
                        if (kind == 7) engine.Commit(); else engine.Rollback();
                        TransactionChange(kind == 7 ? "commit" : "rollback", reply);
                        if (r.More) { r.BVarchar(); if (r.More && (r.Byte() & 1) != 0) { engine.Begin(); TransactionChange("begin", reply); } }
                        break;
                    case 9:
                        engine.Sql("SAVEPOINT \"" + r.BVarchar() + "\"");
                        break;
                    default:
                        // Distributed-transaction requests, which SQL Server can serve, fail here
                        // with error 8525.
                        throw new TsqlError(8525, "Distributed transactions are not supported.");
                }
                reply.DoneToken(TokenWriter.Done, 0, 0, 0);
            }
            catch (Exception e)
            {
                reply.Error(ErrorNumber(e), e.Message);
                reply.DoneToken(TokenWriter.Done, TokenWriter.DoneError, 0, 0);
            }
        }
    }
}
