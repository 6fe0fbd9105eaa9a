/*
 * Reads the service settings from the SiseaSrv and Parametros tables into one Parametro object,
 * and writes back two pieces of state kept in SiseaSrv: the last backup date with its counter, and
 * the last birthday e-mail date. Every method sends its SQL through the class's own
 * ConnectionManager. LerParametros maps columns by name, so a column renamed in the SELECT must
 * also be renamed in the matching indexer. The two UPDATE statements have no WHERE clause, so they
 * write every row of SiseaSrv. LerParametros later reads those same columns back as UltBackup,
 * ContBackup and DataUEAniv.
 */
using System;
using System.Collections.Generic;
using System.Data;
using CamadaMetadados;
using System.Data.SqlClient;

namespace CamadaDados
{
    public class DBParametro
    {
        /// <summary>
        /// Each DBParametro makes its own ConnectionManager, and all three methods share it.
        /// </summary>
        private ConnectionManager objConnManager = new ConnectionManager();

        /// <summary>
        /// Only the first row is mapped. Because the two tables are listed with a comma and no join
        /// condition, the query returns every SiseaSrv row paired with every Parametros row, and
        /// only the first pair is used.
        /// </summary>
        public Parametro LerParametros()
        {
            Parametro objParametro = new Parametro();
            // Columns with the S prefix come from SiseaSrv and columns with the P prefix from
            // Parametros. IdCliente, NM_Pasta, LembrImpTel, DirDocumentos and the three cloud
            // columns are the only ones read from Parametros.
            string txtComando = "SELECT P.IdCliente, S.HostSMTP, S.PortSMTP, S.AutentSMTP, S.UserSMTP, S.PasswordSMTP, S.NomeRem, S.EMailRem, S.EMailResp, S.DestAtraso, S.DestImpressao, S.DiasAtraso, S.DiasAtrsAndam, S.DiasEnvioAtraso, S.DestAniv, S.HoraImport, S.DestImport, S.CcDestImport, S.DestFluxoC, S.DiasBackup, S.ContBackup, P.NM_Pasta, S.DataIniAndam, P.LembrImpTel, S.ImportaIdFin, S.ServMens, S.PortMens, S.ConsAndAutom, S.DataUEAniv, S.TipoBackup, S.UltBackup, S.EMailCompr, S.SenhaCobr, S.NomeEMkt, S.EmailEMkt, S.SenhaEMkt, S.ERespEMkt, S.GeraAudiencia, P.DirDocumentos, S.DiasAtrsEmpr, S.DestEmprestimos, P.URLCloud, P.UsuarioCloud, P.SenhaCloud FROM SiseaSrv AS S, Parametros AS P";

            try
            {
                DataTable tblParametro = objConnManager.retornarTabela(txtComando, "SiseaSrv");
                if (tblParametro.Rows.Count > 0)
                {
                    DataRow drwParametro = tblParametro.Rows[0];
                    // Numeric settings go through Conversores.Inteiro on their text form. A DBNull
                    // column turns into an empty string through ToString before that call.
                    objParametro.CodCliente = Conversores.Inteiro(drwParametro["IdCliente"].ToString());
                    objParametro.EmailHost = drwParametro["HostSMTP"].ToString();
                    objParametro.EmailPorta = Conversores.Inteiro(drwParametro["PortSMTP"].ToString());
                    objParametro.EmailAutenticacao = Conversores.Inteiro(drwParametro["AutentSMTP"].ToString());
                    objParametro.EmailConta = drwParametro["UserSMTP"].ToString();
                    objParametro.EmailSenha = drwParametro["PasswordSMTP"].ToString();
                    objParametro.EmailNomeRem = drwParametro["NomeRem"].ToString();
                    objParametro.EmailContaRem = drwParametro["EMailRem"].ToString();
                    objParametro.SenhaCobr = drwParametro["SenhaCobr"].ToString();
                    objParametro.EmailContaResp = drwParametro["EMailResp"].ToString();
                    objParametro.EmailNomeEMkt = drwParametro["NomeEMkt"].ToString();
                    objParametro.EmailContaEMkt = drwParametro["EmailEMkt"].ToString();
                    objParametro.SenhaEMkt = drwParametro["SenhaEMkt"].ToString();
                    objParametro.EmailContaRespEMkt = drwParametro["ERespEMkt"].ToString();
                    objParametro.GeraAudiencia = Conversores.Inteiro(drwParametro["GeraAudiencia"].ToString());
                    objParametro.DestAtraso = drwParametro["DestAtraso"].ToString();
                    objParametro.DestImpressao = drwParametro["DestImpressao"].ToString();
                    objParametro.DiasAtraso = Conversores.Inteiro(drwParametro["DiasAtraso"].ToString());
                    objParametro.DiasAtrsAndam = Conversores.Inteiro(drwParametro["DiasAtrsAndam"].ToString());
                    // DiasEnvioAtraso is kept as raw text and is not converted to a number, unlike
                    // the other day counts.
                    objParametro.DiasEnvioAtraso = drwParametro["DiasEnvioAtraso"].ToString();
                    objParametro.DestAniv = drwParametro["DestAniv"].ToString();
                    // The value is trimmed here so that the length check below measures only the
                    // digits. For example, " 14 " becomes "14", which is then turned into "1400".
                    objParametro.HoraImport = drwParametro["HoraImport"].ToString().Trim();
                    // An import time shorter than four characters keeps its hour with minutes 00;
                    // one or three characters lack the hour's leading zero, so "9", "09" and
                    // "930" all become "0900".
                    if (objParametro.HoraImport.Trim().Length > 0 && objParametro.HoraImport.Trim().Length < 4)
                        objParametro.HoraImport = (objParametro.HoraImport.Length % 2 == 1 ? "0" + objParametro.HoraImport : objParametro.HoraImport).Substring(0, 2) + "00"; 
                    objParametro.DestImport = drwParametro["DestImport"].ToString();
                    objParametro.CcDestImport = Conversores.Inteiro(drwParametro["CcDestImport"].ToString());
                    objParametro.DestFluxoC = drwParametro["DestFluxoC"].ToString();
                    objParametro.NM_Pasta = drwParametro["NM_Pasta"].ToString();
                    objParametro.DiasBackup = Conversores.Inteiro(drwParametro["DiasBackup"].ToString());
                    objParametro.ContBackup = Conversores.Inteiro(drwParametro["ContBackup"].ToString());
                    // The dates DataIniAndam, DataUEAniv and UltBackup go through Conversores.Data
                    // on their text form.
                    objParametro.DataIniAndam = Conversores.Data(drwParametro["DataIniAndam"].ToString());
                    objParametro.LembrImpTel = Conversores.Inteiro(drwParametro["LembrImpTel"].ToString());
                    objParametro.ImportaIdFin = Conversores.Inteiro(drwParametro["ImportaIdFin"].ToString());
                    // The message server and port stay as trimmed strings; the port is not
                    // converted to a number.
                    objParametro.ServMens = drwParametro["ServMens"].ToString().Trim();
                    objParametro.PortMens = drwParametro["PortMens"].ToString().Trim();
                    objParametro.ConsAndAutom = Conversores.Inteiro(drwParametro["ConsAndAutom"].ToString());
                    objParametro.DataUEAniv = Conversores.Data(drwParametro["DataUEAniv"].ToString());
                    objParametro.TipoBackup = Conversores.Inteiro(drwParametro["TipoBackup"].ToString());
                    objParametro.UltBackup = Conversores.Data(drwParametro["UltBackup"].ToString());
                    objParametro.EMailCompr = Conversores.Inteiro(drwParametro["EMailCompr"].ToString());
                    objParametro.DirDocumentos = drwParametro["DirDocumentos"].ToString().Trim();
                    objParametro.DiasAtrsEmpr = Conversores.Inteiro(drwParametro["DiasAtrsEmpr"].ToString());
                    objParametro.DestEmprestimos = drwParametro["DestEmprestimos"].ToString().Trim();
                    objParametro.URLCloud = drwParametro["URLCloud"].ToString().Trim();
                    objParametro.UsuarioCloud = drwParametro["UsuarioCloud"].ToString().Trim();
                    objParametro.SenhaCloud = drwParametro["SenhaCloud"].ToString().Trim();
                }
            }
            catch (Exception ex)
            {
                // The bare throw rethrows the same exception with its stack trace, so callers see
                // any query or mapping failure unchanged.
                throw;
            }

            // When the query returns no row, the freshly created Parametro is returned with its
            // default property values instead of null.
            return objParametro;
        }

        /// <summary>
        /// Stores the backup date and counter in one statement, so the two values always change
        /// together. The values are passed as SQL parameters rather than joined into the command
        /// text.
        /// </summary>
        public void atualizarSiseaSrv(DateTime data, int contBackup)
        {
            string txtComando = "UPDATE SiseaSrv SET UltBackup = @pData, ContBackup = @pContBackup";

            List<SqlParameter> lstParametros = new List<SqlParameter>();
            lstParametros.Add(new SqlParameter("@pData", data));
            lstParametros.Add(new SqlParameter("@pContBackup", contBackup));

            objConnManager.executarComando(txtComando, lstParametros);
        }

        /// <summary>
        /// Sets DataUEAniv on every SiseaSrv row, with the date passed as a parameter.
        /// </summary>
        public void atualizarDataUEAniv(DateTime data)
        {
            string txtComando = "UPDATE SiseaSrv SET DataUEAniv = @pData";

            List<SqlParameter> lstParametros = new List<SqlParameter>();
            lstParametros.Add(new SqlParameter("@pData", data));

            objConnManager.executarComando(txtComando, lstParametros);
        }
    }
}
