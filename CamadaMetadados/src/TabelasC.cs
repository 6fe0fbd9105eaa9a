/*
 * Holds one typed description entry with an int id, a type string and a description, all starting
 * empty or zero.
 */
using System;

namespace CamadaMetadados
{
    public class TabelasC
    {
        public int Idaut { get; set; }
        public string Tipo { get; set; }
        public string Descricao { get; set; }

        public TabelasC()
        {
            Idaut = 0;
            Tipo = String.Empty;
            Descricao = String.Empty;
        }
    }
}
