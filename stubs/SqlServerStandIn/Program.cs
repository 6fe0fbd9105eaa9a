// Stands in for Microsoft SQL Server, which can't be had here. SqlServerStandIn listens on
// 127.0.0.1 and speaks the part of TDS 7.4 that System.Data.SqlClient uses; each catalog
// (database) is one SQLite file <catalog>.db in the data folder, made from the schema script
// (T-SQL CREATE TABLE statements) on the first login to it. Any user and password are accepted.
//   mono SqlServerStandIn.exe <port> <dataFolder> [<schema.sql>]
// Port 0 takes a free port. One line is printed when it listens; it runs until killed, or, with
// STANDIN_STOP_ON_STDIN_EOF=1 in its environment, until its standard input closes (a launcher
// that dies takes it along).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: mono SqlServerStandIn.exe <port> <dataFolder> [<schema.sql>]");
                return 2;
            }
            Catalogo.Pasta = Path.GetFullPath(args[1]);
            Catalogo.Esquema = args.Length > 2 ? args[2] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Alnevo.sql");
            Directory.CreateDirectory(Catalogo.Pasta);
            foreach (Type t in typeof(Program).Assembly.GetTypes())
                if (t.IsDefined(typeof(SqliteFunctionAttribute), false)) SqliteFunction.RegisterFunction(t);

            TcpListener escuta = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            escuta.Start();
            Console.WriteLine("SqlServerStandIn listening on 127.0.0.1:" + ((IPEndPoint)escuta.LocalEndpoint).Port + ", data in " + Catalogo.Pasta);
            Console.Out.Flush();
            if (Environment.GetEnvironmentVariable("STANDIN_STOP_ON_STDIN_EOF") == "1")
                new Thread(() => { while (Console.In.ReadLine() != null) { } Environment.Exit(0); }) { IsBackground = true }.Start();
            while (true)
            {
                TcpClient c = escuta.AcceptTcpClient();
                c.NoDelay = true;
                new Thread(new Sessao(c).Roda) { IsBackground = true }.Start();
            }
        }
    }
}
