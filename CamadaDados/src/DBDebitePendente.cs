/*
 * Reads paid but unconcluded debit requests from Debites and maps each row to a DebitePendente.
 * The query joins the payment, the main litigant's folder, the requesting person and contact, the
 * currency and the user. It runs once through the connection manager, with the day threshold as
 * its only parameter. Rows come back sorted by person and then payment date, so a caller can group
 * them per person by walking the list in order.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using CamadaMetadados;

namespace CamadaDados
{
    public class DBDebitePendente
    {

        private ConnectionManager objConnManager = new ConnectionManager();

        /// <summary>
        /// Função para buscar os debit pendentes e transformar em uma lista de debite pendente
        /// </summary>
        /// <returns></returns>
        public List<DebitePendente> debitesPendentes(int numeroDias)
        {
            // Keeps rows that have a linked payment and no DataConcl, and whose contact's user has
            // not turned alerts off (null or 0). The payment date must fall between 365 days ago
            // and numeroDias days ago: with numeroDias 10, a payment made 30 days ago is kept and
            // one made 5 days ago is not.
            string comandoSQL = @"SELECT P.Idaut AS IdPessoa, C.Nome, C.Email, D.Idaut AS IdDebite, L.NrPasta, D.Data AS DataSol, M.Data AS DataPag, T.Descricao AS Moeda, D.Valor FROM Debites D LEFT OUTER JOIN MovFinan M ON M.Idaut = D.IdPagamento LEFT OUTER JOIN LitisCons L ON L.IdProcesso = D.IdProcesso AND L.Principal = 1 LEFT OUTER JOIN Pessoas P ON P.Idaut = D.IdPesSol LEFT OUTER JOIN Contatos C ON C.IdPessoa = P.Idaut LEFT OUTER JOIN TabelasC T ON T.Idaut = D.IdMoeda LEFT OUTER JOIN Usuarios U ON U.IdContato = C.Idaut WHERE (U.InibeAlertas IS NULL OR U.InibeAlertas = 0) AND (NOT M.Idaut IS NULL) AND (DataConcl IS NULL) AND (M.Data < GETDATE() - @pNrDias) AND (M.Data > GETDATE() - 365) ORDER BY P.Idaut, M.Data";
            List<SqlParameter> pListaParametros = new List<SqlParameter>();
            pListaParametros.Add(new SqlParameter("@pNrDias", numeroDias));
            DataTable datatable = objConnManager.retornarTabela(comandoSQL, pListaParametros, "Debites");

            List<DebitePendente> retorno = new List<DebitePendente>();

            foreach (DataRow linha in datatable.Rows)
            {
                DebitePendente debitePendente = new DebitePendente();
                // A row with no person (the LEFT join gives an empty IdPessoa) gets person 0.
                debitePendente.IdPessoa = Conversores.Inteiro(linha["IdPessoa"].ToString());
                // A field that fails to convert does not stop the loop: the message goes into Erro
                // and the half-filled object is still added, so callers should check Erro.
                try
                {                    
                    debitePendente.Nome = linha["Nome"].ToString();
                    debitePendente.Email = linha["Email"].ToString().TrimStart().TrimEnd();
                    debitePendente.IdDebite = Conversores.Inteiro(linha["IdDebite"].ToString());
                    debitePendente.NrPasta = linha["NrPasta"].ToString();
                    debitePendente.DataSol = Conversores.Data(linha["DataSol"].ToString());
                    debitePendente.DataPag = Conversores.Data(linha["DataPag"].ToString());
                    debitePendente.Moeda = linha["Moeda"].ToString();
                    debitePendente.Valor = Conversores.Double(linha["Valor"].ToString());
                }
                catch (Exception exc)
                {
                    debitePendente.Erro = "ERRO: " + exc.ToString();
                }
                retorno.Add(debitePendente);
            }

            return retorno;
        }

    }
}
