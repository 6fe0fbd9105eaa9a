using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using CamadaMetadados;

namespace CamadaDados
{
    public class DBCotacao
    {
        private ConnectionManager objConnManager = new ConnectionManager();

        /// <summary>
        /// Função que devolve as moedas cadastradas, na ordem em que foram incluídas
        /// </summary>
        /// <returns></returns>
        public List<Cotacao> consultaMoedas()
        {
            List<Cotacao> retorno = new List<Cotacao>();
            // Order by Idaut sets each currency's position, and that position becomes the ValorN
            // column number used by incluir and atualizar.
            string query = "SELECT Referencia1 FROM TabelasC WHERE Tipo = 'MD' ORDER BY Idaut";//Consulta de moedas
            try
            {
                DataTable tabelaConsulta = objConnManager.retornarTabela(query, "TabelasC");//Executa a consulta
                int i = 0;
                //Percorre todo o datatable que foi retornado pela consulta
                foreach (DataRow linha in tabelaConsulta.Rows)
                {
                    Cotacao cotacao = new Cotacao();//Cria um novo objeto de cotação
                    // NrValor is the zero-based position in this result, not an id from the
                    // database.
                    cotacao.NrValor = i;//Muda o número da cotação no objeto cotação
                    //Verifica se blank
                    if (!linha["Referencia1"].ToString().Equals(""))
                        cotacao.Referencia = Convert.ToInt16(linha["Referencia1"].ToString());//Muda a Referência
                    else
                        cotacao.Referencia = 0;//Caso contrário coloca 0
                    retorno.Add(cotacao);//Adiciona o elemento a lista de retorno
                    i++;
                }

            }
            catch (Exception)
            {
                //Trata os erros
                throw;
            }
            return retorno;//Retorna a lista de cotações
        }

        /// <summary>
        /// Função para dar Insert na cotação
        /// </summary>
        /// <param name="p_objCotacoes"></param>
        /// <param name="p_dataCotacao"></param>
        public void incluir(List<Cotacao> p_objCotacoes, string p_dataCotacao)
        {
            List<SqlParameter> listaParam = new List<SqlParameter>();
            string query = "INSERT INTO Cotacoes (Data";
            // Column names come from NrValor and are joined into the SQL text, while the values go
            // in as parameters. Only currencies with Referencia > 0 get a column; with none, the
            // row holds the date alone.
            foreach (Cotacao cot in p_objCotacoes)
            {
                if (cot.Referencia > 0)
                {
                    query += ", Valor" + cot.NrValor;
                }
            }
            query += ") ";
            query += "VALUES (@pData";
            listaParam.Add(new SqlParameter("@pData", Conversores.Data(p_dataCotacao)));
            // This loop must use the same filter and order as the column loop above, so each value
            // lines up with its column.
            foreach (Cotacao cot in p_objCotacoes)
            {
                if (cot.Referencia > 0)
                {
                    query += ",  @pValor" + cot.NrValor;
                    listaParam.Add(new SqlParameter("@pValor" + cot.NrValor, cot.Valor));
                }
            }            
            query += ")";

            try
            {
                objConnManager.retornarTabela(query, listaParam, "Cotacoes");
            }
            catch (Exception)
            {
                //Trata os erros
                throw;
            }
        }

        /// <summary>
        /// Função para atualizar uma cotação ja incluida
        /// </summary>
        /// <param name="p_objCotacoes"></param>
        /// <param name="p_dataCotacao"></param>
        public void atualizar(List<Cotacao> p_objCotacoes, string p_dataCotacao)
        {
            List<SqlParameter> listaParam = new List<SqlParameter>();
            string query = "UPDATE Cotacoes SET ";
            string virgData = "";
            foreach (Cotacao cot in p_objCotacoes)
            {
                if (cot.Referencia > 0)
                {
                    query += virgData + "Valor" + cot.NrValor + " = @pValor" + cot.NrValor;
                    virgData = ", ";
                    listaParam.Add(new SqlParameter("@pValor" + cot.NrValor, cot.Valor));
                }
            }
            // When no currency has Referencia > 0 nothing is run, because "UPDATE Cotacoes SET"
            // with no columns would be invalid SQL.
            if (!virgData.Equals(""))
            {
                // This changes every row whose Data equals the date given.
                query += " WHERE Data = @pData";
                listaParam.Add(new SqlParameter("@pData", Conversores.Data(p_dataCotacao)));
                try
                {
                    objConnManager.retornarTabela(query, listaParam, "Cotacoes");
                }
                catch (Exception)
                {
                    //Trata os erros
                    throw;
                }
            }
        }

        /// <summary>
        /// Função que ver se já existe uma cotação na data informada ou não
        /// </summary>
        /// <param name="p_dataCotacao"></param>
        public bool consultaData(string p_dataCotacao)
        {
            string query = "SELECT Data FROM Cotacoes WHERE Data = @pData";//Consulta de cotação na data
            List<SqlParameter> listaParam = new List<SqlParameter>();
            listaParam.Add(new SqlParameter("@pData", Conversores.Data(p_dataCotacao)));
            try
            {
                DataTable tabelaConsulta = objConnManager.retornarTabela(query, listaParam, "Cotacoes");//Executa a consulta
                // Any row on that date counts as existing; the caller picks between incluir and
                // atualizar with this.
                if (tabelaConsulta.Rows.Count > 0)//Verifica se algo foi retornado da consulta
                    return true;//Se sim, deu match
                return false;//Caso contrário, não deu match
            }
            catch (Exception)
            {
                //Trata os erros
                throw;
            }
        }
    }
}
