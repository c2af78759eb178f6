// Does the calling program's part: Example <host> <port> <user> <password>
namespace Example
{
    using System;
    using KNmIprerBD;

    /// <summary>
    /// Reads host, port, user and password from args[0] to args[3] in that order.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            KNmIprer iprer = new KNmIprer();
            iprer.Set_Appserver(args[0], args[1]);
            // User and password go to ProgramLogin as one object array, and its out data is
            // discarded.
            int result = iprer.ProgramLogin(new object[] { args[2], args[3] }, out _, out string error);
            Console.WriteLine("ProgramLogin: " + result);
            // A result of 1 prints the error text and exits with code 1. The server date is asked
            // for only after any other result.
            if (result == 1)
            {
                Console.WriteLine(error);
                return 1;
            }
            Console.WriteLine("BuscarFechaServidor: " + iprer.BuscarFechaServidor());
            iprer.Dispose();
            return 0;
        }
    }
}
