// Starts the stand-in application server (see Host.cs):
// dotnet run --project stubs/AppServer -- [PORT [USER [PASSWORD]]]
using System;
using System.Threading;

int port = args.Length > 0 ? int.Parse(args[0]) : 8733;
string user = args.Length > 1 ? args[1] : "usuario";
string password = args.Length > 2 ? args[2] : "clave";

new AppServer.Host(port, user, password).Start();
Console.WriteLine("Servidor de aplicaciones (sustituto) escuchando en net.tcp://127.0.0.1:" + port + "/KNmRcNSwWCF");
Thread.Sleep(Timeout.Infinite);
