using System;
using System.Collections.Generic;
using System.Data;
using CamadaMetadados;

namespace CamadaDados
{
    public class DBEventosCobr
    {
        private ConnectionManager objConnManager = new ConnectionManager();

        /// <summary>
        /// With total true the query returns one summed row, otherwise one row per instalment due
        /// today. Any error returns null rather than throwing.
        /// </summary>
        public List<EventosCobr> ConsultaParcelas(bool total)
        {
            string sql = "SELECT ";
            if (total)
                sql += "SUM(E.Valor) Valor ";
            else
                sql += "E.Idaut, PE.Id, C.Nome, E.Vencimento, E.NrParcela, (SELECT MAX(NrParcela) " +
                        "FROM EventosCobr WHERE IdRegraC = E.IdRegraC) TotalParcela, E.UsaCheque, E.NrCheque, T.Descricao Banco, E.Valor ";
            
            sql += "FROM EventosCobr E " +
                "LEFT OUTER JOIN Partidos PA ON PA.Idaut = E.IdRegraC " +
                "LEFT OUTER JOIN Pessoas PE ON PE.Idaut = PA.IdCliente " +
                "LEFT OUTER JOIN Contatos C ON C.IdPessoa = PE.Idaut " +
                "LEFT OUTER JOIN TabelasC T ON T.Idaut = E.IdBanco AND T.Tipo = 'BC' " +
                "WHERE PA.Status = 0 AND DAY(E.Vencimento) = DAY(getdate()) " +
                "AND MONTH(E.Vencimento) = MONTH(getdate()) " +
                "AND YEAR(E.Vencimento) = YEAR(getdate()) ";

            if (!total)
                sql += "ORDER BY LTRIM(C.Nome)";

            try
            {
                DataTable dt = objConnManager.retornarTabela(sql, "EventosCobr");
                List<EventosCobr> lista = new List<EventosCobr>();

                if (total)
                {
                    // SUM always returns one row. With nothing due its value is NULL, which
                    // Conversores.Double turns into 0.
                    DataRow row = dt.Rows[0];
                    EventosCobr objEventosCobr = new EventosCobr();
                    objEventosCobr.Valor = Conversores.Double(row["Valor"].ToString());
                    lista.Add(objEventosCobr);
                }
                else
                {
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            EventosCobr objEventosCobr = new EventosCobr();
                            objEventosCobr.Idaut = Conversores.Inteiro(row["Idaut"].ToString());
                            objEventosCobr.Id = row["Id"].ToString();
                            objEventosCobr.Nome = row["Nome"].ToString();
                            objEventosCobr.Vencimento = Conversores.Data(row["Vencimento"].ToString());
                            objEventosCobr.NrParcela = Conversores.Inteiro(row["NrParcela"].ToString());
                            objEventosCobr.TotalParcela = Conversores.Inteiro(row["TotalParcela"].ToString());
                            objEventosCobr.UsaCheque = Conversores.Inteiro(row["UsaCheque"].ToString());
                            objEventosCobr.NrCheque = Conversores.Inteiro(row["NrCheque"].ToString());
                            objEventosCobr.Banco = row["Banco"].ToString();
                            objEventosCobr.Valor = Conversores.Double(row["Valor"].ToString());
                            lista.Add(objEventosCobr);
                        }
                    }
                }
                return lista;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
