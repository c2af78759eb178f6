// Stand-in for the application server: starts the stand-in on 127.0.0.1 at the port given on the
// command line and runs until it is stopped (Ctrl+C).
namespace AppServer
{
    using System;
    using System.Threading;

    class Program
    {
        static void Main(string[] args)
        {
            Server server = new Server(int.Parse(args[0]));
            Console.WriteLine("Escuchando en net.tcp://127.0.0.1:" + server.Port + "/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
