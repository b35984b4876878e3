// Stand-in for SQL Server, so that the library can run and be tested here.
// Usage: SqlServer PORT [SCRIPT ...]   (PORT 0 takes any free port)
using System;
using System.Linq;
using System.Threading;
using Syvetix.EFP.Stubs;

var server = SqlServerStandIn.Start(int.Parse(args[0]), args.Skip(1).ToArray());
Console.WriteLine("Listening on 127.0.0.1," + server.Port);
Thread.Sleep(Timeout.Infinite);
