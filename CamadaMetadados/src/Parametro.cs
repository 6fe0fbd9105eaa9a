/*
 * Holds one set of settings: mail server and accounts for ordinary, billing and marketing mail,
 * recipient lists for several alerts, backup counters and dates, import and message-server
 * settings, a documents folder and cloud access. The constructor sets every string to empty and
 * every int to 0. Four dates get defaults: two are fixed at 1 January 1900 and two are worked out
 * from the clock at construction.
 */
using System;

namespace CamadaMetadados
{
    public class Parametro
    {
        public int      CodCliente { get; set; }
        public string   EmailHost {get; set;}
        /// <summary>
        /// EmailPorta starts at 0, so a settings object that never had a port set carries 0 into
        /// any SMTP setup.
        /// </summary>
        public int      EmailPorta { get; set; }
        public int      EmailAutenticacao { get; set; }
        public string   EmailConta { get; set; }
        public string   EmailSenha { get; set; }
        public string   EmailContaRem { get; set; }
        public string   EmailNomeRem { get; set; }
        public string   SenhaCobr { get; set; }
        public string   EmailContaResp { get; set; }
        public string   EmailNomeResp { get; set; }
        public string   EmailNomeEMkt { get; set; }
        public string   EmailContaEMkt { get; set; }
        public string   SenhaEMkt { get; set; }
        public string   EmailContaRespEMkt { get; set; }
        public string   DestAtraso { get; set; }
        public string   DestImpressao { get; set; }
        public int      DiasAtraso { get; set; }
        /// <summary>
        /// DiasEnvioAtraso is a string, while DiasAtraso is an int, so the two need different
        /// handling when read or compared.
        /// </summary>
        public string   DiasEnvioAtraso {get; set;}
        public string   DestAniv { get; set; }
        public string   HoraImport { get; set; }
        public string   DestImport { get; set; }
        public int      CcDestImport { get; set; }
        public string   DestFluxoC { get; set; }
        public DateTime DataIniAndam { get; set; }
        public int      DiasAtrsAndam { get; set; }
        public string   NM_Pasta { get; set; }
        public int      DiasBackup { get; set; }
        public int      LembrImpTel { get; set; }
        public int      ContBackup { get; set; }
        public int      ImportaIdFin { get; set; }
        public string   ServMens { get; set; }
        /// <summary>
        /// PortMens is a string, unlike the int EmailPorta, so it must be parsed before use as a
        /// port number.
        /// </summary>
        public string   PortMens { get; set; }
        public int      ConsAndAutom { get; set; }
        public DateTime DataUEAniv { get; set; }
        public int      TipoBackup { get; set; }
        public DateTime UltBackup { get; set; }
        public DateTime UltBackupWS { get; set; }
        public int      EMailCompr { get; set; }
        public string   DirDocumentos { get; set; }
        public int      GeraAudiencia { get; set; }
        public int      DiasAtrsEmpr { get; set; }
        public string   DestEmprestimos { get; set; }
        public string   URLCloud { get; set; }
        public string   UsuarioCloud { get; set; }
        public string   SenhaCloud { get; set; }


        public Parametro()
        {
            CodCliente = 0;
            EmailHost = string.Empty;
            EmailPorta = 0;
            EmailAutenticacao = 0;
            EmailConta = string.Empty;
            EmailSenha = string.Empty;
            EmailContaRem = string.Empty;
            EmailNomeRem = string.Empty;
            SenhaCobr = string.Empty;
            EmailContaResp = string.Empty;
            EmailNomeResp = string.Empty;
            EmailNomeEMkt = string.Empty;
            EmailContaEMkt = string.Empty;
            SenhaEMkt = string.Empty;
            EmailContaRespEMkt = string.Empty;
            DestAtraso = string.Empty;
            DestImpressao = string.Empty;
            DiasAtraso = 0;
            DiasEnvioAtraso = string.Empty;
            DestAniv = string.Empty;
            HoraImport = string.Empty;
            DestImport = string.Empty;
            CcDestImport = 0;
            DestFluxoC = string.Empty;
            // DataIniAndam starts 30 days before construction; for example, an object built on day
            // 31 of a month starts with day 1 of that month.
            DataIniAndam = DateTime.Now.AddDays(-30);
            DiasAtrsAndam = 0;
            NM_Pasta = string.Empty;
            DiasBackup = 0;
            LembrImpTel = 0;
            ContBackup = 0;
            ImportaIdFin = 0;
            ServMens = string.Empty;
            PortMens = string.Empty;
            ConsAndAutom = 0;
            // DataUEAniv starts one day before construction, so code comparing it to today sees a
            // date that has already passed.
            DataUEAniv = DateTime.Now.AddDays(-1);
            TipoBackup = 0;
            // UltBackup and UltBackupWS start at the fixed 1900 default, not the clock, so any
            // backup interval measured from them is large until a real date is stored.
            UltBackup = new DateTime(1900, 1, 1);
            UltBackupWS = new DateTime(1900, 1, 1);
            EMailCompr = 0;
            DirDocumentos = String.Empty;
            GeraAudiencia = 0;
            DiasAtrsEmpr = 0;
            DestEmprestimos = String.Empty;
            URLCloud = string.Empty;
            UsuarioCloud = string.Empty;
            SenhaCloud = string.Empty;
        }
    }
}
