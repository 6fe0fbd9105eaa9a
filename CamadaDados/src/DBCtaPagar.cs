using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using CamadaMetadados;

namespace CamadaDados
{
    public class DBCtaPagar
    {
        private ConnectionManager objConnManager = new ConnectionManager();

        /// <summary>
        /// This returns payables due within 10 days, or overdue, that are unpaid or partly paid
        /// ('P') with payments below the instalment value.
        /// </summary>
        public List<CtaPagar> BuscaCtaPagarPendentes()
        {
            List<CtaPagar> listaCtaPagar = new List<CtaPagar>();

            // ValPag is only summed for partial payments. The same CASE is repeated in WHERE
            // because a column alias cannot be used there.
            string sql = "SELECT V.Vencimento, C.Idaut, CO.Nome, PL.DESCRICAO AS TipoDespesa, " +
                "C.Historico, V.NrParcela, T.Descricao AS Moeda, V.Valor, V.Quitado, " +
                "(CASE WHEN V.Quitado = 'P' THEN " +
                    "(SELECT SUM(Valor) FROM MovFinan WHERE IdVencimento = V.Idaut) " +
                    "ELSE 0 END) AS ValPag " +
                "FROM CtaPagar AS C " +
                "LEFT OUTER JOIN Vencimentos V ON V.IdTabela = C.Idaut AND V.TpTabela = 'P' " +
                "LEFT OUTER JOIN Pessoas P ON P.Idaut = C.IdFornecedor " +
                "LEFT OUTER JOIN Contatos CO ON CO.IdPessoa = P.Idaut " +
                "LEFT OUTER JOIN PlContas PL ON PL.Idaut = C.IdConta " +
                "LEFT OUTER JOIN TabelasC T ON T.Idaut = C.IdMoeda " +
                "WHERE (V.Quitado = '' OR V.Quitado IS NULL OR V.Quitado = 'P') " +
                "AND (V.Vencimento <= GETDATE() + 10) " +
                "AND (CASE WHEN V.Quitado = 'P' THEN " +
                    "(SELECT SUM(Valor) FROM MovFinan WHERE IdVencimento = V.Idaut) ELSE 0 END) " +
                "< V.Valor " +
                "AND (C.Status = '' OR C.Status IS NULL) ORDER BY V.Vencimento, V.NrParcela";

            DataTable objDataTable = objConnManager.retornarTabela(sql, "CtaPagar");

            foreach (DataRow row in objDataTable.Rows)
            {
                CtaPagar objCtaPagar = new CtaPagar();
                try
                {
                    // An instalment whose parent record is missing still produces a row, with Erro
                    // set when Idaut cannot be converted.
                    objCtaPagar.Idaut = Convert.ToInt32(row["Idaut"].ToString());
                    objCtaPagar.Nome = row["Nome"].ToString();
                    objCtaPagar.TipoDespesa = row["TipoDespesa"].ToString();
                    objCtaPagar.Historico = row["Historico"].ToString();
                    objCtaPagar.Vencimento = Conversores.Data(row["Vencimento"].ToString());
                    objCtaPagar.NrParcela = Conversores.Inteiro(row["NrParcela"].ToString());
                    objCtaPagar.Moeda = row["Moeda"].ToString();
                    objCtaPagar.Valor = Conversores.Double(row["Valor"].ToString());
                    objCtaPagar.ValPag = Conversores.Double(row["ValPag"].ToString());
                    objCtaPagar.Quitado = row["Quitado"].ToString();
                }
                catch (Exception ex)
                {
                    objCtaPagar.Erro = "ERRO: " + ex.ToString();
                }
                listaCtaPagar.Add(objCtaPagar);
            }
            return listaCtaPagar;
        }

    }
}
