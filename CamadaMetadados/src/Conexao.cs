/*
 * Pairs a TcpClient with an int status flag; clientSocket starts null and status starts inactive.
 */
using System.Net.Sockets;

namespace CamadaMetadados
{
    public class Conexao
    {
        public TcpClient clientSocket { get; set; }
        // 0 - inativo
        // 1 - em uso
        public int status;

        public Conexao()
        {
            this.clientSocket = null;
            this.status = 0;
        }
    }
}
