using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using CamadaMetadados;

namespace CamadaDados
{
    /// <summary>
    /// This reads queued e-mails and their per-recipient rows, and records the send result.
    /// </summary>
    public class DBEmail
    {
        private ConnectionManager objConnManager = new ConnectionManager();

        public List<Email> BuscaEmails() 
        {
            string sql = "SELECT Idaut, IdUsuario, TpTab, Tipo, Titulo, DeNome, DeEmail, RespPara, Para, CCopia, CCO, Prioridade, DataHora, Formato, Corpo, StatusEnv, DataHoraEnv, MensErro, NomeAnexo, Anexo " +
                         "FROM EMails WHERE StatusEnv = 0";

            DataTable objDataTable = objConnManager.retornarTabela(sql, null, "Email");

            List<Email> listaEmails = new List<Email>();
            foreach (DataRow row in objDataTable.Rows)
            {
                Email objEmail = new Email();
                try
                {
                    objEmail.Idaut = Conversores.Inteiro(row["Idaut"].ToString());
                    objEmail.IdUsuario = Conversores.Inteiro(row["IdUsuario"].ToString());
                    objEmail.TpTab = row["TpTab"].ToString().Trim();
                    objEmail.Tipo = row["Tipo"].ToString();
                    objEmail.Titulo = row["Titulo"].ToString();
                    objEmail.DeNome = row["DeNome"].ToString();
                    objEmail.DeEmail = row["DeEmail"].ToString();
                    objEmail.RespPara = row["RespPara"].ToString();
                    objEmail.Para = row["Para"].ToString();
                    objEmail.CCopia = row["CCopia"].ToString();
                    objEmail.CCO = row["CCO"].ToString();
                    objEmail.Prioridade = Conversores.Inteiro(row["Prioridade"].ToString());
                    objEmail.DataHora = Conversores.Data(row["DataHora"].ToString());
                    objEmail.Formato = row["Formato"].ToString();
                    objEmail.Corpo = row["Corpo"].ToString();
                    objEmail.StatusEnv = Conversores.Inteiro(row["StatusEnv"].ToString());
                    objEmail.DataHoraEnv = Conversores.Data(row["DataHoraEnv"].ToString());
                    objEmail.MensErro = row["MensErro"].ToString();
                    objEmail.NomeAnexo = row["NomeAnexo"].ToString();
                    // A DBNull attachment turns into "", which maps to null. Otherwise the column
                    // is cast to a byte array.
                    objEmail.Anexo = row["Anexo"].ToString().Trim() == "" ? null : (byte[])row["Anexo"];
                }
                catch (Exception ex) 
                {
                    // A mapping failure is stored in Titulo, not in an error field. A sender would
                    // go on to use that text as the subject.
                    objEmail.Titulo = "ERRO: " + ex.ToString();
                }
                listaEmails.Add(objEmail);
            }

            return listaEmails;
        }

        public List<DestEmailM> BuscaDestEmailM(int IdEmail)
        {
            string sql = "SELECT D.Idaut, C.Nome, D.IdEmail, D.IdContato, D.Destinat, D.Corpo, D.StatusEnv, D.MensErro " +
                            "FROM DestEmailM D " +
                            "LEFT OUTER JOIN Contatos C ON C.Idaut = D.IdContato WHERE D.IdEmail = @pIdEmail";

            List<SqlParameter> objSqlParams = new List<SqlParameter>();
            objSqlParams.Add(new SqlParameter("@pIdEmail", IdEmail));

            DataTable objDataTable = objConnManager.retornarTabela(sql, objSqlParams, "DestEmailM");

            List<DestEmailM> listaDestEmailM = new List<DestEmailM>();
            foreach (DataRow row in objDataTable.Rows)
            {
                DestEmailM objDest = new DestEmailM();
                try
                {
                    objDest.Idaut = Conversores.Inteiro(row["Idaut"].ToString());
                    objDest.IdEmail = Conversores.Inteiro(row["IdEmail"].ToString());
                    objDest.IdContato = Conversores.Inteiro(row["IdContato"].ToString());
                    objDest.Nome = row["Nome"].ToString();
                    objDest.Destinat = row["Destinat"].ToString();
                    objDest.Corpo = row["Corpo"].ToString();
                    objDest.StatusEnv = Conversores.Inteiro(row["StatusEnv"].ToString());
                    objDest.MensErro = row["MensErro"].ToString();
                }
                catch (Exception ex)
                {
                    // The exception text overwrites MensErro for the failed row.
                    objDest.MensErro = ex.ToString();
                }

                listaDestEmailM.Add(objDest);
            }
            return listaDestEmailM;
        }

        public Boolean atualizaStatusEnv(int idEmail, int StatusEnv, DateTime dataHoraEnv, string mensErro, string TpTab)
        {
            string sql = "";
            List<SqlParameter> objSqlParams = new List<SqlParameter>();
            // TpTab "C" means the id refers to a DestEmailM recipient row, where no send time is
            // stored. Every other value updates EMails. In both cases the attachment is cleared
            // once a result is recorded.
            if (TpTab.Trim().Equals("C"))
                sql = "UPDATE DestEmailM SET StatusEnv = @pStatusEnv, MensErro = @pMensErro, Anexo = NULL WHERE Idaut = @pIdaut";
            else
            {
                sql = "UPDATE EMails SET StatusEnv = @pStatusEnv, DataHoraEnv = @pdataHoraEnv, MensErro = @pMensErro, Anexo = NULL WHERE Idaut = @pIdaut";
                // SQL Server matches parameter names case-insensitively by default, so
                // @pDataHoraEnv binds @pdataHoraEnv.
                objSqlParams.Add(new SqlParameter("@pDataHoraEnv", dataHoraEnv));
            }
            objSqlParams.Add(new SqlParameter("@pStatusEnv", StatusEnv));
            objSqlParams.Add(new SqlParameter("@pMensErro", mensErro));
            objSqlParams.Add(new SqlParameter("@pIdaut", idEmail));
            // True only if at least one row changed. A connection or SQL error gives -1 and so
            // returns false.
            return objConnManager.executarComando(sql, objSqlParams) > 0;
        }


        public void IncluirEmail(Email objEmail)
        {
            try
            {
                string sql = "INSERT INTO EMails(IdUsuario,TpTab,IdTabela,Tipo,Titulo,Para,CCopia,DataHora,Formato,Corpo,StatusEnv) " +
                        "VALUES(@pIdUsuario,@pTpTab,@pIdTabela,@pTipo,@pTitulo,@pPara,@pCCopia,@pDataHora,@pFormato,@pCorpo,@pStatusEnv) " +
                        "SELECT @@Identity";

                List<SqlParameter> objSqlParams = new List<SqlParameter>();
                objSqlParams.Add(new SqlParameter("@pIdUsuario", objEmail.IdUsuario));
                objSqlParams.Add(new SqlParameter("@pTpTab", objEmail.TpTab));
                objSqlParams.Add(new SqlParameter("@pIdTabela", objEmail.IdTabela));
                objSqlParams.Add(new SqlParameter("@pTipo", objEmail.Tipo));
                objSqlParams.Add(new SqlParameter("@pTitulo", objEmail.Titulo));
                objSqlParams.Add(new SqlParameter("@pPara", objEmail.Para));
                objSqlParams.Add(new SqlParameter("@pCCopia", objEmail.CCopia));
                objSqlParams.Add(new SqlParameter("@pDataHora", objEmail.DataHora));
                objSqlParams.Add(new SqlParameter("@pFormato", objEmail.Formato));
                // The body is cut to 100000 characters before insert.
                if (objEmail.Corpo.Length <= 100000)
                    objSqlParams.Add(new SqlParameter("@pCorpo", objEmail.Corpo));
                else 
                    objSqlParams.Add(new SqlParameter("@pCorpo", objEmail.Corpo.Substring(0,100000)));
                objSqlParams.Add(new SqlParameter("@pStatusEnv", objEmail.StatusEnv));

                // The INSERT and SELECT @@Identity run as one batch, so the fill returns the new
                // id in the first row. Corpo must not be null here.
                DataTable dt = objConnManager.retornarTabela(sql, objSqlParams, "Lembrete");
                DataRow row = dt.Rows[0];

                int intRetorno = Convert.ToInt32(row[0].ToString());
            }
            catch (Exception)
            {
                throw;
            }
        }

    }
}
