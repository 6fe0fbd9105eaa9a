/*
 * Holds one recipient of an email: its ids, name, address, body and send status, with an error
 * message. It starts with empty strings and zero ids.
 */
using System;

namespace CamadaMetadados
{
    public class DestEmailM
    {
        public int Idaut { get; set; }
        public int IdEmail { get; set; }
        public int IdContato { get; set; }
        public string Nome { get; set; }
        public string Destinat { get; set; }
        public string Corpo { get; set; }
        public int StatusEnv { get; set; }
        public string MensErro { get; set; }

        public DestEmailM()
        {
            Idaut = 0;
            IdEmail = 0;
            IdContato = 0;
            Nome = String.Empty;
            Destinat = String.Empty;
            Corpo = String.Empty;
            // StatusEnv starts at 0, and MensErro starts empty, so a new recipient has no recorded
            // send result or error.
            StatusEnv = 0;
            MensErro = String.Empty;
        }
    }
}
