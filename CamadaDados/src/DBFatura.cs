/*
 * Reads receivable invoices whose expected payment date is overdue, either as one object per
 * invoice installment or as totals per currency. Both methods widen the day threshold on Monday
 * and Tuesday and run a parameterized query through the connection manager. Each result row is
 * mapped onto a Fatura, and conversion errors are recorded in its Erro field instead of failing
 * the whole list. The two queries use the same joins and filters, so a change to one filter has to
 * be carried to the other for the totals to match the list.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using CamadaMetadados;

namespace CamadaDados
{
    public class DBFatura
    {
        private ConnectionManager objConnManager = new ConnectionManager();
        /// <summary>
        /// Função para buscar as faturas pendentes
        /// </summary>
        /// <returns></returns>
        public List<Fatura> BuscaFatPendentes(int numeroDias)
        {
            // On Monday or Tuesday two days are added, so an input of 5 becomes 7 and the cut-off
            // moves two days further back.
            if (DateTime.Now.DayOfWeek == DayOfWeek.Monday || DateTime.Now.DayOfWeek == DayOfWeek.Tuesday)
            {
                numeroDias = numeroDias + 2;
            }
            List<Fatura> retorno = new List<Fatura>(); //Lista Retorno
            // Keeps installments with TpTabela 'R' whose Quitado is not 'T' or 'S', on invoices
            // with Status 'P', empty or null, whose PrevPag is earlier than now minus the day
            // count. ValPag sums the MovFinan payments only for partly paid ('P') installments and
            // is 0 otherwise. Cliente takes the branch name when IdFilial is set, otherwise the
            // contact name.
            string comandoSQL = "SELECT F.Idaut, F.TipoFatura, F.NrFatura, F.NrNFSe, F.Emissao, V.Valor, V.Vencimento, F.PrevPag, F.Status, V.Quitado, T.Descricao AS MoedaFat, P.Id AS IdCliente, C.CNPJ_CPF, C.Telefone, C.Email, (CASE WHEN V.Quitado = 'P' THEN (SELECT SUM(Valor) FROM MovFinan WHERE IdVencimento = V.Idaut) ELSE 0 END) AS ValPag, (CASE WHEN (F.IdFilial = 0 OR F.IdFilial IS NULL) THEN C.Nome ELSE (SELECT Nome FROM Filiais WHERE Idaut = F.IdFilial) END) AS Cliente FROM Faturas F LEFT OUTER JOIN TabelasC T ON F.IdMoedaF = T.Idaut LEFT OUTER JOIN Pessoas P ON P.Idaut = F.IdCliente LEFT OUTER JOIN Contatos C ON C.IdPessoa = F.IdCliente LEFT OUTER JOIN Vencimentos V ON V.IdTabela = F.Idaut WHERE ((V.Quitado <> 'T' AND V.Quitado <> 'S') OR V.Quitado IS NULL) AND V.TpTabela = 'R' AND (F.Status = 'P' OR F.Status = '' OR F.Status IS NULL) AND F.PrevPag < GETDATE() - @pNrDias ORDER BY V.Vencimento DESC, F.IdMoedaF, F.PrevPag";
            List<SqlParameter> sqlParam = new List<SqlParameter>();
            sqlParam.Add(new SqlParameter("@pNrDias", numeroDias));
            DataTable datatable = objConnManager.retornarTabela(comandoSQL, sqlParam, "Fatura");
            foreach (DataRow linha in datatable.Rows)
            {
                Fatura fatura = new Fatura();
                // Idaut is converted outside the try, so a row without a numeric Idaut throws out
                // of the method and no list is returned.
                fatura.Idaut = Convert.ToInt32(linha["Idaut"].ToString());
                try
                {
                    fatura.TipoFatura = linha["TipoFatura"].ToString();
                    fatura.NrFatura = linha["NrFatura"].ToString();
                    fatura.NrNFSe = linha["NrNFSe"].ToString();
                    fatura.Emissao = Conversores.Data(linha["Emissao"].ToString());
                    fatura.Valor = Conversores.Double(linha["Valor"].ToString());
                    fatura.Vencimento = Conversores.Data(linha["Vencimento"].ToString());
                    fatura.PrevPag = Conversores.Data(linha["PrevPag"].ToString());
                    fatura.Status = linha["Status"].ToString();
                    fatura.Quitado = linha["Quitado"].ToString();
                    fatura.MoedaFat = linha["MoedaFat"].ToString();
                    fatura.IdCliente = linha["IdCliente"].ToString();
                    fatura.CNPJ_CPF = linha["CNPJ_CPF"].ToString();
                    fatura.ValPag = Conversores.Double(linha["ValPag"].ToString());
                    fatura.Cliente = linha["Cliente"].ToString().Trim();
                    fatura.Telefone = linha["Telefone"].ToString();
                    fatura.Email = linha["Email"].ToString();
                }
                catch (Exception exc)
                {
                    // The row is still added, with the fields set before the failure; the later
                    // fields keep their defaults.
                    fatura.Erro = "ERRO: " + exc.ToString();
                }
                retorno.Add(fatura);
            }
            return retorno;
        }

        /// <summary>
        /// Função para buscar o valor total da fatura
        /// </summary>
        /// <returns></returns>
        public List<Fatura> TotalFatPendentes(int numeroDias)
        {

            // Same Monday and Tuesday widening as BuscaFatPendentes, so both reports use the same
            // cut-off.
            if (DateTime.Now.DayOfWeek == DayOfWeek.Monday || DateTime.Now.DayOfWeek == DayOfWeek.Tuesday)
            {
                numeroDias = numeroDias + 2;
            }

            List<Fatura> retorno = new List<Fatura>(); //Lista Retorno
            // Per installment, ValorDevido is Valor minus the paid sum and ValorPago is that sum;
            // both are then summed per currency description. For example, an installment of 100 in
            // state 'P' with payments of 30 and 20 adds 50 to each total.
            string comandoSQL = @"WITH TotalFaturas(MoedaFat, ValorDevido, ValorPago) AS (SELECT T.Descricao AS MoedaFat, (V.Valor - (CASE WHEN V.Quitado = 'P' THEN (SELECT SUM(Valor) FROM MovFinan WHERE IdVencimento = V.Idaut) ELSE 0 END)) AS Valor, (CASE WHEN V.Quitado = 'P' THEN (SELECT SUM(Valor) FROM MovFinan WHERE IdVencimento = V.Idaut) ELSE 0 END) AS ValPag FROM Faturas F LEFT OUTER JOIN TabelasC T ON F.IdMoedaF = T.Idaut LEFT OUTER JOIN Pessoas P ON P.Idaut = F.IdCliente LEFT OUTER JOIN Contatos C ON C.IdPessoa = F.IdCliente LEFT OUTER JOIN Vencimentos V ON V.IdTabela = F.Idaut WHERE ((V.Quitado <> 'T' AND V.Quitado <> 'S') OR V.Quitado IS NULL) AND V.TpTabela = 'R' AND (F.Status = 'P' OR F.Status = '' OR F.Status IS NULL) AND F.PrevPag < GETDATE() - @pNrDias) SELECT MoedaFat, SUM(ValorDevido) AS ValorDevido, SUM(ValorPago) AS ValorPago FROM TotalFaturas GROUP BY MoedaFat";
            List<SqlParameter> sqlParam = new List<SqlParameter>();
            sqlParam.Add(new SqlParameter("@pNrDias", numeroDias));
            DataTable datatable = objConnManager.retornarTabela(comandoSQL, sqlParam, "Fatura");
            foreach (DataRow linha in datatable.Rows)
            {
                // Each result object carries only MoedaFat, Valor (the amount still owed) and
                // ValPag; the other Fatura fields stay at their defaults.
                Fatura fatura = new Fatura();
                try
                {
                    fatura.MoedaFat = linha["MoedaFat"].ToString();
                    fatura.Valor = Conversores.Double(linha["ValorDevido"].ToString());
                    fatura.ValPag = Conversores.Double(linha["ValorPago"].ToString());
                    
                }
                catch (Exception exc)
                {
                    fatura.Erro = "ERRO: " + exc.ToString();
                }
                retorno.Add(fatura);
            }
            return retorno;
        }

    }
}
