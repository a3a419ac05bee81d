// Does the Delphi host's part: creates KPePevre, points it at the application server and logs in.
// Use: mono Ejemplo.exe <host> <port> <user> <password>
using System;
using System.Runtime.InteropServices;
using KPePevreBD;

namespace Ejemplo
{
    class Program
    {
        static void Main(string[] args)
        {
            var kpevre = new KPePevre();
            // args must hold host, port, user and password; a shorter list throws before any call.
            kpevre.Set_Appserver(args[0], args[1]);
            object datos;
            string error;
            var resultado = kpevre.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error);
            // A nonzero result means the login failed, and error then holds the reason.
            Console.WriteLine("ProgramLogin: " + (resultado == 0 ? resultado.ToString() : error));
            try
            {
                Console.WriteLine("BuscarFechaServidor: " + kpevre.BuscarFechaServidor());
            }
            catch (COMException ex)
            {
                Console.WriteLine(ex.Message);
            }
            finally
            {
                kpevre.Dispose();
            }
        }
    }
}
