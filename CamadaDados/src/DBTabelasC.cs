using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using CamadaMetadados;

namespace CamadaDados
{
    public class DBTabelasC 
    {
        private ConnectionManager objConnManager = new ConnectionManager();
        
        /// <summary>
        /// Função para incluir um objeto TabelasC no banco de dados
        /// </summary>
        /// <param name="p_objTabelaC"></param>
        /// <returns>Id da tabela incluida</returns>
        public int incluir(TabelasC p_objTabelaC)
        {
            // The new Idaut comes from @@Identity, and 0 is returned on any failure.
            string query = "INSERT INTO TabelasC (Tipo, Descricao) VALUES (@pTipo, @pDescricao) SELECT @@Identity";
            //Cria a lista de parâmetros com base no objeto TabelasC que recebeu
            List<SqlParameter> listParam = new List<SqlParameter>();
            listParam.Add(new SqlParameter("@pTipo", p_objTabelaC.Tipo));
            listParam.Add(new SqlParameter("@pDescricao", p_objTabelaC.Descricao));
            try
            {
                //Executa a query com os parâmetros previamente feitos
                DataTable tabelaC = objConnManager.retornarTabela(query, listParam, "TabelasC");
                //Retorna o id do objeto TabelaC que foi incluso
                DataRow linha = tabelaC.Rows[0];
                return Convert.ToInt32(linha[0].ToString());
            }catch{
                return 0;
            }
        }
        /// <summary>
        /// Função que pesquisa por um Acervo
        /// </summary>
        /// <param name="descricao"></param>
        /// <returns></returns>
        public TabelasC buscarPorDescricao(string descricao)
        {
            // Searches only type 'AC', with an exact match on Descricao.
            string query = "SELECT * FROM TabelasC T WHERE T.Tipo = 'AC' AND T.Descricao = @pDescricao";
            List<SqlParameter> listParam = new List<SqlParameter>();//Parâmetros que serão utilizados
            listParam.Add(new SqlParameter("@pDescricao", descricao));
            // When nothing is found, a default TabelasC (Idaut 0) is returned and not null, so
            // callers have to test its fields; a failed query throws its error to the caller.
            TabelasC tabelasC = new TabelasC();//Objeto que será retornado
            try
            {
                DataTable tabelaC = objConnManager.retornarTabela(query, listParam, "TabelasC");//Executa a consulta
                //Caso algo seja retornado pela consulta regula o Objeto TabelasC que será retornado
                if (tabelaC.Rows.Count > 0)
                {
                    try
                    {
                        DataRow linha = tabelaC.Rows[0];
                        tabelasC.Idaut = Conversores.Inteiro(linha["Idaut"].ToString());//Pega o Idaut do Acervo filtrado pelo usuário
                        tabelasC.Tipo = linha["Tipo"].ToString();//Pega o Tipo do Acervo filtrado pelo usuário
                        tabelasC.Descricao = linha["Descricao"].ToString();//Pega a descrição do Acervo filtrado pelo usuário
                    }
                    catch { }
                }
            }
            catch { throw; }
            return tabelasC;//Retorna
        }
    }
}
