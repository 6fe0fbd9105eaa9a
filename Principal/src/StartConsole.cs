using System;

namespace Principal
{
    public class StartConsole
    {
        static void Main(string[] args)
        {
            Servidor obj = new Servidor();
            Console.WriteLine("Servidor SiseaSrv iniciado via console...");
        }      
    }
}
