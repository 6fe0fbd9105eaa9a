using System;
using System.Collections.Generic;
using System.Data;
using CamadaMetadados;

namespace CamadaDados
{
    /// <summary>
    /// This builds one list of print logs (Tipo "I") and phone calls (Tipo "T") from the last 30
    /// days that are not yet flagged as transferred. Only users with active person, contact and
    /// user records, alerts not inhibited, and a non-empty e-mail are included.
    /// </summary>
    public class DBClassificacaoPend
    {
        private ConnectionManager objConnManager = new ConnectionManager();

        public List<ClassificacaoPend> classificacoesPend()
        {
            // The LEFT JOINs act as inner joins, because the WHERE clause tests columns from U, C
            // and P. GETDATE() - 30 subtracts days.
            string sqlPrint = "SELECT L.IdUsuario, C.Nome, C.Email, L.DataHoraT, L.Impressora, " +
                              " L.Documento, L.PaginasImpr " +
                              " FROM LogPrinter L " +
                              " LEFT OUTER JOIN Usuarios U ON U.Idaut = L.IdUsuario " +
                              " LEFT OUTER JOIN Contatos C ON C.Idaut = U.IdContato " +
                              " LEFT OUTER JOIN Pessoas P ON P.Idaut = C.IdPessoa " +
                              " WHERE (NOT U.Idaut IS NULL) " +
                              " AND (U.InibeAlertas IS NULL OR U.InibeAlertas = 0) " +
                              " AND (P.Status = 0) " +
                              " AND (C.Status = 0) " +
                              " AND (U.Status = 0) " +
                              " AND (L.DataHoraT >= GETDATE() - 30) " +
                              " AND (L.FlagTransf = 0 OR L.FlagTransf IS NULL) " +
                              " AND (C.Email <> '') " +
                              " ORDER BY L.IdUsuario, L.DataHoraT";

            // This overload returns null only if connecting fails, and the SqlClient manager
            // throws instead, so dt is not null in practice.
            DataTable dt = objConnManager.retornarTabela(sqlPrint, "LogPrinter");

            List<ClassificacaoPend> listaClassifPend = new List<ClassificacaoPend>();
            
            foreach (DataRow row in dt.Rows)
            {
                ClassificacaoPend objClassifPend = new ClassificacaoPend();

                // This conversion sits outside the try, so a row with a bad IdUsuario aborts the
                // whole method instead of being marked with Erro.
                objClassifPend.IdUsuario = Convert.ToInt32(row["IdUsuario"].ToString());

                try
                {
                    objClassifPend.Tipo = "I";
                    objClassifPend.Nome = row["Nome"].ToString();
                    objClassifPend.Email = row["Email"].ToString().TrimStart().TrimEnd();
                    objClassifPend.DataHora = Conversores.Data(row["DataHoraT"].ToString());
                    objClassifPend.Impressora = row["Impressora"].ToString();
                    objClassifPend.Documento = row["Documento"].ToString();
                    objClassifPend.Paginas = Conversores.Inteiro(row["PaginasImpr"].ToString());
                }
                catch (Exception ex)
                {
                    // A row that fails partway is still added, with the fields filled so far plus
                    // Erro, so callers should check Erro.
                    objClassifPend.Erro = "ERRO: " + ex.ToString();
                }
                listaClassifPend.Add(objClassifPend);
            }

            // Calls are matched to users by extension number (RamalInt = Ramal). An extension
            // shared by several users therefore repeats the call once per user.
            string sqlLigacoes =  "SELECT U.Idaut AS IdUsuario, C.Nome, C.Email, B.DataHora, B.Ramal, B.Numero, B.Duracao, B.Valor " +
                                  " FROM Bilhetes B " +
                                  " LEFT OUTER JOIN Usuarios U ON U.RamalInt = B.Ramal " +
                                  " LEFT OUTER JOIN Contatos C ON C.Idaut = U.IdContato " +
                                  " LEFT OUTER JOIN Pessoas P ON P.Idaut = C.IdPessoa " +
                                  " WHERE (NOT U.Idaut IS NULL) " +
                                  " AND (U.InibeAlertas IS NULL OR U.InibeAlertas = 0) " +
                                  " AND (P.Status = 0) " +
                                  " AND (C.Status = 0) " +
                                  " AND (U.Status = 0) " +
                                  " AND (B.DataHora >= GETDATE() - 30) " +
                                  " AND (B.FlagTransf = 0 OR B.FlagTransf IS NULL) " +
                                  " AND (B.Tipo = 0) " +
                                  " AND (C.Email <> '') " +
                                  " ORDER BY U.Idaut, B.DataHora";

            dt = objConnManager.retornarTabela(sqlLigacoes, "Bilhetes");
            
            foreach (DataRow row in dt.Rows)
            {
                ClassificacaoPend objClassifPend = new ClassificacaoPend();

                objClassifPend.IdUsuario = Convert.ToInt32(row["IdUsuario"].ToString());

                try
                {
                    objClassifPend.Tipo = "T";
                    objClassifPend.Nome = row["Nome"].ToString();
                    objClassifPend.Email = row["Email"].ToString().TrimStart().TrimEnd();
                    objClassifPend.DataHora = Conversores.Data(row["DataHora"].ToString());
                    objClassifPend.Ramal = row["Ramal"].ToString();
                    objClassifPend.Numero = row["Numero"].ToString();

                    int duracao = Conversores.Inteiro(row["Duracao"].ToString());
                    // Duration is in seconds and shown as "m:ss", so 125 gives "2:05".
                    // Convert.ToInt16 throws above 32767 minutes, which lands in Erro.
                    int mns = Convert.ToInt16(duracao / 60);
                    int seg = duracao - (mns * 60);
                    
                    objClassifPend.Duracao = mns.ToString() + ":" + seg.ToString().PadLeft(2,'0');

                    objClassifPend.Valor = Conversores.Double(row["Valor"].ToString());
                }
                catch (Exception ex)
                {
                    objClassifPend.Erro = "ERRO: " + ex.ToString();
                }
                listaClassifPend.Add(objClassifPend);
            }

            return listaClassifPend;
        }
    }
}
