using System;
using System.Collections.Generic;
using CamadaMetadados;
using System.Data;
using System.Data.SqlClient;
namespace CamadaDados
{
    public class DBAndamento
    {
        private ConnectionManager objConnManager = new ConnectionManager();

        /// <summary>
        /// Função que inclui no banco de dados um objeto da classe Andamento
        /// </summary>
        /// <param name="p_objAndamento"></param>
        /// <returns></returns>
        public int incluir(Andamento p_objAndamento)
        {
            string query = "INSERT INTO AcomProc (IdProcesso, IdDesdProc, NrProcesso, Data, IdTpAcomp, Interno, Historico, Obsv, Codigo, Origem, Diario, IdServico) " +
                           "VALUES (@pIdProcesso, @pIdDesdProc, @pNrProcesso, @pData, @pIdTpAcomp, @pInterno, @pHistorico, @pObservacoes, @pCodigo, @pOrigem, @pDiario, @pIdServico) " + 
                           "SELECT @@Identity";//Sql para Insert

            List<SqlParameter> listParam = new List<SqlParameter>();//Lista de parâmetros a serem preenchidos de acordo com o objeto que chegou a função
            //Vai preenchendo a lista de acordo com os campos da classe
            listParam.Add(new SqlParameter("@pIdProcesso",p_objAndamento.IdProcesso));
            listParam.Add(new SqlParameter("@pIdDesdProc",p_objAndamento.IdDesdProc));
            listParam.Add(new SqlParameter("@pNrProcesso", p_objAndamento.NrProcesso));
            listParam.Add(new SqlParameter("@pData",p_objAndamento.Data));
            listParam.Add(new SqlParameter("@pIdTpAcomp", p_objAndamento.IdTpAcomp));
            listParam.Add(new SqlParameter("@pInterno", p_objAndamento.Interno));
            listParam.Add(new SqlParameter("@pHistorico", p_objAndamento.Historico));
            listParam.Add(new SqlParameter("@pObservacoes", p_objAndamento.Observacoes));
            // The text hash is saved in Codigo only when it isn't blank and Controle is 0;
            // otherwise Controle is saved. consultaCodigoHash looks these up to avoid adding a
            // duplicate update.
            if (!p_objAndamento.CodigoHash.Trim().Equals("") && p_objAndamento.Controle == 0)
                listParam.Add(new SqlParameter("@pCodigo", p_objAndamento.CodigoHash));
            else
                listParam.Add(new SqlParameter("@pCodigo", p_objAndamento.Controle));
            listParam.Add(new SqlParameter("@pOrigem", p_objAndamento.Origem));
            listParam.Add(new SqlParameter("@pDiario", p_objAndamento.Diario));
            listParam.Add(new SqlParameter("@pIdServico", p_objAndamento.IdServico));
            
            try
            {
                //Executa a Query
                DataTable tabelaConsulta = objConnManager.retornarTabela(query, listParam, "Andamento");
                // 0 means the insert gave back no id. SQL errors are thrown again to the caller.
                if (tabelaConsulta.Rows.Count == 0)
                    return 0;
                //Pega o Id retornado pela sql e o retorna
                DataRow linha = tabelaConsulta.Rows[0];
                return Convert.ToInt32(linha[0].ToString());
            }
            catch (Exception)
            {
                //Trata qualquer exceção
                throw;
            }
        }

        /// <summary>
        /// Função que consulta se um código de Hash existe na tabela AcomProc
        /// </summary>
        /// <param name="codigoHash"></param>
        /// <returns></returns>
        public bool consultaCodigoHash(string codigoHash, int origem)
        {
            // The duplicate check uses both Origem and Codigo, so the same code under a different
            // origin counts as new.
            string query = "SELECT Idaut FROM AcomProc WHERE Origem = @pOrigem AND Codigo = @pCodigo";
            //As informações que serão passadas como parâmetro
            List<SqlParameter> listParam = new List<SqlParameter>();
            listParam.Add(new SqlParameter("@pOrigem", origem));
            listParam.Add(new SqlParameter("@pCodigo", codigoHash));
            //Executa a consulta no banco de dados
            DataTable tabelaConsulta = objConnManager.retornarTabela(query, listParam, "Andamento");
            if (tabelaConsulta.Rows.Count > 0) //verifica se a consulta teve algum retorno
                return true; //Retorna que existe algo
            else
                return false; //Retorna que não existe nada
        }

    }
}
