/*
 * Holds an alert text tied to a process number and a log id; every field starts empty or zero.
 */
using System;

namespace CamadaMetadados
{
    public class ItemLogImp
    {
        public int IdLogImp { get; set; }
        public string NrProcesso { get; set; }
        public string Alerta { get; set; }
        public ItemLogImp()
        {
            IdLogImp = 0;
            NrProcesso = String.Empty;
            Alerta = String.Empty;
        }
    }
}
