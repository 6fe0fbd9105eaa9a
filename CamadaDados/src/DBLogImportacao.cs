/*
 * Writes one summary record of an import run into LogImportacao and hands back the new record's
 * id, which can serve as the IdLogImp of that run's log items.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using CamadaMetadados;
using System.Data;
namespace CamadaDados
{
    public class DBLogImportacao
    {
        private ConnectionManager objConnManager = new ConnectionManager();

        /// <summary>
        /// Função que gravar o log da importacao
        /// </summary>
        /// <param name="p_objLogImportacao"></param>
        /// <returns></returns>
        public int incluir(LogImportacao p_objLogImportacao)
        {
            // The trailing SELECT @@Identity makes the insert return one row holding the identity
            // value created in this session, which is read back below.
            string query = "INSERT INTO LogImportacao (Executor, Fonte_Dados, Data, Duracao, TProc_Erros, TProc_Importados, TProc_Alertas, TAnd_Importados, TAnd_Alertas, Observacao) VALUES (@pExecutor, @pFonte_Dados, @pData, @pDuracao, @pTProc_Erros, @pTProc_Importados, @pTProc_Alertas, @pTAnd_Importados, @pTAnd_Alertas, @pObservacao) SELECT @@Identity";//Sql para Log no log importação
            //Lista de parâmetros a serem incluidos no log importação
            List<SqlParameter> listParam = new List<SqlParameter>();
            listParam.Add(new SqlParameter("@pExecutor", p_objLogImportacao.Executor));
            listParam.Add(new SqlParameter("@pFonte_Dados", p_objLogImportacao.Fonte_Dados));
            listParam.Add(new SqlParameter("@pData", p_objLogImportacao.Data));
            listParam.Add(new SqlParameter("@pDuracao", p_objLogImportacao.Duracao));
            listParam.Add(new SqlParameter("@pTProc_Erros", p_objLogImportacao.TProc_Erros));
            listParam.Add(new SqlParameter("@pTProc_Importados", p_objLogImportacao.TProc_Importados));
            listParam.Add(new SqlParameter("@pTProc_Alertas", p_objLogImportacao.TProc_Alertas));
            listParam.Add(new SqlParameter("@pTAnd_Importados", p_objLogImportacao.TAnd_Importados));
            listParam.Add(new SqlParameter("@pTAnd_Alertas", p_objLogImportacao.TAnd_Alertas));
            listParam.Add(new SqlParameter("@pObservacao", p_objLogImportacao.Observacao));

            try
            {
                //Executa a Query
                DataTable tabelaConsulta = objConnManager.retornarTabela(query, listParam, "LogImportacao");
                // Zero stands for no id both when no row comes back and, through the catch below,
                // when the insert or conversion fails. Callers therefore cannot tell the two cases
                // apart and never get an exception.
                if (tabelaConsulta.Rows.Count == 0)
                    return 0;
                //Pega o Id do Log Importado e o retorna
                DataRow linha = tabelaConsulta.Rows[0];
                // The identity comes back as a numeric value; going through its string form lets
                // Convert.ToInt32 parse it.
                return Convert.ToInt32(linha[0].ToString());
            }
            catch (Exception)
            {
                //Trata qualquer exceção
                return 0;
            }
        }
    }
}
