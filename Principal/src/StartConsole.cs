/*
 * Console entry point: constructs a Servidor, then prints a startup message.
 */
using System;

namespace Principal
{
    public class StartConsole
    {
        static void Main(string[] args)
        {
            new Servidor();
            Console.WriteLine("Servidor SiseaSrv iniciado via console...");
        }      
    }
}
