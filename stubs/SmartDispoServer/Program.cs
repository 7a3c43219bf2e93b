// Stand-in for the SmartDispo server, which cannot be had. Start it with the port and the data
// folder: SmartDispoServer.exe 8734 ~/smartdispo-data
using System;
using System.Threading;

namespace ElneRel.SmartDispo.StandInServer
{
    static class Program
    {
        static int Main(string[] args)
        {
            int port;
            if (args.Length != 2 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: SmartDispoServer <port> <data folder>");
                return 2;
            }
            using (var server = new Server(port, args[1]))
            {
                server.Start();
                Console.WriteLine("SmartDispo stand-in server on http://127.0.0.1:" + port + "/, data in " + args[1]);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
