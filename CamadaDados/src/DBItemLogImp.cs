using System.Collections.Generic;
using CamadaMetadados;
using System.Data;
using System.Data.SqlClient;
namespace CamadaDados
{
    public class DBItemLogImp
    {
        private ConnectionManager objConnManager = new ConnectionManager();

        /// <summary>
        /// Função que inclui um item log da importação
        /// </summary>
        /// <param name="p_objItemLogImp"></param>
        /// <returns></returns>
        public void incluir(ItemLogImp p_objItemLogImp)
        {
            string query = "INSERT INTO ItemLogImp (IdLogImp, NrProcesso, Alerta) VALUES (@pIdLogImp, @pNrProcesso, @pAlerta)";//Sql para incluir o item log

            List<SqlParameter> listParam = new List<SqlParameter>();//Lista de parâmetros a serem incluidos no item log
            listParam.Add(new SqlParameter("@pIdLogImp", p_objItemLogImp.IdLogImp));
            listParam.Add(new SqlParameter("@pNrProcesso", p_objItemLogImp.NrProcesso));
            listParam.Add(new SqlParameter("@pAlerta", p_objItemLogImp.Alerta));

            // Any failure while saving an item is swallowed, so the import keeps going and the
            // caller is never told.
            try
            {
                //Executa a Query
                objConnManager.retornarTabela(query, listParam, "ItemLogImp");
            }
            catch
            {
                //Ignora qualquer exceção
            }
        }
    }
}
