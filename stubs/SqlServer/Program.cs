// Stands in for Microsoft SQL Server for this project's tests and runs. No SQL Server can be had here, so
// this small TDS server speaks what System.Data.SqlClient sends (PRELOGIN without encryption, LOGIN7,
// SQL batches, sp_executesql RPCs, transaction requests, attention) and hands the SQL to SQLite through
// Microsoft.Data.Sqlite: one SQLite file <data>/<database>.db per database name (lower case), created on first login
// by running <schema>/*.sql in name order. A token-level rewriter turns the T-SQL forms the project sends
// (ISNULL, GETDATE, CONVERT styles, TOP, NOLOCK, string +, DATEADD, ...) into SQLite's; a statement it
// cannot handle comes back as a SqlException carrying SQLite's error and the SQL it was given.
//
//   dotnet SqlServer.dll [--port 1433] [--data <dir>] [--schema <repo>/db] [--trace] [--until-stdin-closes]
//
// --port 0 picks a free port. The first line written to standard output is "listening on 127.0.0.1:PORT".
// --trace prints every statement and its SQLite form to standard error. --until-stdin-closes stops the
// server when its standard input closes (so a test run that dies does not leave it running).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    static class Program
    {
        static int Main(string[] args)
        {
            int port = 1433;
            string data = "sqldata", schema = "db";
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[++i]); break;
                    case "--data": data = args[++i]; break;
                    case "--schema": schema = args[++i]; break;
                    case "--trace": Databases.Trace = true; break;
                    case "--until-stdin-closes":
                        new Thread(() => { while (Console.In.ReadLine() != null) { } Environment.Exit(0); }) { IsBackground = true }.Start();
                        break;
                    default:
                        Console.Error.WriteLine("usage: SqlServer [--port N] [--data DIR] [--schema DIR] [--trace] [--until-stdin-closes]");
                        return 2;
                }
            }
            Directory.CreateDirectory(data);
            Databases.DataDir = Path.GetFullPath(data);
            Databases.SchemaDir = Path.GetFullPath(schema);
            SQLitePCL.Batteries_V2.Init();

            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("listening on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            Console.Out.Flush();
            while (true)
            {
                var client = listener.AcceptTcpClient();
                client.NoDelay = true;
                new Thread(() => new Session(client).Run()) { IsBackground = true }.Start();
            }
        }
    }
}
