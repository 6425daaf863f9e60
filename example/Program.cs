// The start: does the desktop client's part and no more.
// mono Example.exe <address> <user> <password> [sql]
using System;
using System.Linq;
using KGnDiusuBD;

namespace Example
{
    /// <summary>
    /// Takes the application server's base address, a user and a password, plus an optional SQL
    /// statement as the fourth argument.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            KGnDiusu servidor = new KGnDiusu();
            servidor.Set_Appserver(args[0], "KGnDiusuWCF");
            object datos;
            string error;
            // The user and password travel together in one object[]; a result of 1 means the text
            // is in error, and any other result prints datos.
            int resultado = servidor.ProgramLogin(new object[] { args[1], args[2] }, out datos, out error);
            Console.WriteLine("ProgramLogin: " + resultado + " " + (resultado == 1 ? error : Texto(datos)));
            Console.WriteLine("BuscarFechaServidor: " + servidor.BuscarFechaServidor());
            if (args.Length > 3)
            {
                // On success datos is an object[] holding one object[] per row.
                resultado = servidor.EjecutarSQL(new object[] { args[3] }, out datos, out error);
                if (resultado != 0)
                    Console.WriteLine("EjecutarSQL: " + error);
                else
                    foreach (object fila in (object[])datos)
                        Console.WriteLine(Texto(fila));
            }
            servidor.Dispose();
        }

        static string Texto(object valor)
        {
            // Flattens nested arrays recursively, e.g. { 1, { 2, "b" } } prints as "1, 2, b"; any
            // other value goes through Convert.ToString.
            return valor is object[] ? string.Join(", ", ((object[])valor).Select(Texto)) : Convert.ToString(valor);
        }
    }
}
