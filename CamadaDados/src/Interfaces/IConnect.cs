using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;

namespace CamadaDados.Interfaces
{
    /// <summary>
    /// Connection contract. retornarTabela runs parameterized SQL and names the returned DataTable.
    /// </summary>
    public interface IConnect
    {
        // Conecta ao banco de dados
        bool conectar();

        // Desconecta do banco de dados
        bool desconectar();

        // Retorna uma tabela
        DataTable retornarTabela(string p_strSql, List<SqlParameter> p_obParams, string p_strNmTabelaRetorno);

        // Executa um comando no banco de dados
        int executarComando(string p_strSql, List<SqlParameter> p_obParams);
    }
}
