/*
 * Writes messages to the server's shared event log as information, error or warning entries, each
 * tagged with the caller's event code. Any failure while writing is caught and dropped, so logging
 * never throws back into the calling thread.
 */
using System;
using System.Net.Sockets;
using CamadaDados;
using CamadaMetadados;

using System.Net.Mail;
using System.Net.Mime;

using AlnevoImp;
using System.Diagnostics;

namespace Principal
{
    public class ControleLog
    {
        public static void GravaLog(string msgLog, int codEvento)
        {
            try
            {
                // Servidor.eventoDeLog must be set up before the first call; otherwise the write
                // fails and nothing is logged.
                Servidor.eventoDeLog.WriteEntry(msgLog, EventLogEntryType.Information, codEvento);
            }
            catch (Exception)
            { }
        }
        public static void GravaErro(string msgLog, int codEvento)
        {
            try
            {
                Servidor.eventoDeLog.WriteEntry(msgLog, EventLogEntryType.Error, codEvento);
            }
            catch (Exception)
            { }
        }
        public static void GravaAviso(string msgLog, int codEvento)
        {
            try
            {
                Servidor.eventoDeLog.WriteEntry(msgLog, EventLogEntryType.Warning, codEvento);
            }
            catch (Exception)
            { }
        }
    }
}
