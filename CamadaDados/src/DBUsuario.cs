/*
 * Looks up user accounts in Usuarios, joined where needed to their contact and person records, and
 * adds pages to a user's print counter. Each method sends its SQL and parameters through the
 * instance's ConnectionManager and maps the returned DataTable into Usuario objects. Single-result
 * lookups return a fresh Usuario whose fields stay unset when nothing matches. On a conversion
 * failure they return that object with the error text in Id. List lookups instead leave out any
 * row whose columns fail to convert.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using CamadaMetadados;

namespace CamadaDados
{
    public class DBUsuario
    {
        /// <summary>
        /// Each DBUsuario has its own ConnectionManager, shared by all of its methods.
        /// </summary>
        ConnectionManager objConnManager = new ConnectionManager();

        public List<Usuario> buscarPorId(string id)
        {
            string strQuery = "SELECT * FROM Usuarios WHERE Id = @pId";

            List<SqlParameter> lsParameters = new List<SqlParameter>();
            lsParameters.Add(new SqlParameter("@pId", id));
            DataTable tabela = this.objConnManager.retornarTabela(strQuery, lsParameters, "Usuario");

            List<Usuario> lsUsuarios = new List<Usuario>();
            // The Add comes after the conversions, so a row whose conversion throws is left out of
            // the list. The error text written to Id goes onto an object that is then discarded.
            foreach (DataRow dr in tabela.Rows)
            {
                Usuario objUsuario = new Usuario();
                try
                {
                    objUsuario.Idaut = Conversores.Inteiro(dr["Idaut"].ToString());
                    objUsuario.Id = dr["Id"].ToString();
                    objUsuario.IdContato = Conversores.Inteiro(dr["IdContato"].ToString());

                    lsUsuarios.Add(objUsuario);
                }
                catch (Exception e)
                {
                    objUsuario.Id = "ERRO: " + e.ToString();
                }
            }

            return lsUsuarios;
        }

        public Usuario buscarId(string usuario)
        {
            // Matches the network name against active users whose linked person is also active.
            // Because P.Status = 0 is in the WHERE clause, users with no linked person are
            // excluded. ORDER BY U.Idaut DESC makes the highest-numbered matching user the one
            // read from Rows[0].
            string strQuery = "SELECT * " +
                              "FROM Usuarios U " +
                              "LEFT OUTER JOIN Contatos C ON C.Idaut = U.IdContato " +
                              "LEFT OUTER JOIN Pessoas P ON P.Idaut = C.IdPessoa " +
                              "WHERE NomeRede = @pUsuario AND U.Status = 0 AND P.Status = 0 " +
                              "ORDER BY U.Idaut DESC";

            List<SqlParameter> lsParameters = new List<SqlParameter>();
            // The name is trimmed before matching, so leading or trailing spaces from the caller
            // don't block a match.
            lsParameters.Add(new SqlParameter("@pUsuario", usuario.Trim()));
            DataTable tabela = this.objConnManager.retornarTabela(strQuery, lsParameters, "Usuario");

            Usuario objUsuario = new Usuario();
            if (tabela.Rows.Count > 0)
            {
                DataRow dr = tabela.Rows[0];
                try
                {
                    objUsuario.Idaut = Conversores.Inteiro(dr["Idaut"].ToString());
                    // Id is returned upper-cased and trimmed, unlike in buscarPorId, which returns
                    // it as stored.
                    objUsuario.Id = dr["Id"].ToString().ToUpper().Trim();
                    objUsuario.QtImpAdm = Conversores.Inteiro(dr["QtImpAdm"].ToString());
                }
                catch (Exception e)
                {
                    objUsuario.Id = "ERRO: " + e.ToString();
                }
            }

            return objUsuario;
        }

        public void atualizaImpressaoAdm(int idUsuario, int nrPaginas)
        {
            // The addition happens inside the UPDATE, so the current count is never read in C#.
            // Example: 40 stored and nrPaginas 5 leaves 45. Under SQL arithmetic, a NULL QtImpAdm
            // stays NULL.
            string strQuery = "UPDATE Usuarios SET QtImpAdm = QtImpAdm + @pNrPaginas WHERE Idaut = @pIdUsuario";

            List<SqlParameter> lsParameters = new List<SqlParameter>();
            lsParameters.Add(new SqlParameter("@pNrPaginas", nrPaginas));
            lsParameters.Add(new SqlParameter("@pIdUsuario", idUsuario));

            try
            {
                this.objConnManager.retornarTabela(strQuery, lsParameters, "Usuario");
            }
            catch (Exception)
            {
                throw;
            }
        }

        public List<Usuario> buscarPorRamal(string ramal)
        {
            // RamalInt is matched as a substring, so ramal "12" matches "123" and "312". Joining
            // persons through VinculoCont or IdPessoa can return the same user more than once.
            string strQuery = "SELECT U.* " +
                              "FROM Usuarios U " +
                              "LEFT OUTER JOIN Contatos C ON C.Idaut = U.IdContato " +
                              "LEFT OUTER JOIN VinculoCont AS V ON V.IdContato = C.Idaut " +
                              "LEFT OUTER JOIN Pessoas AS P ON V.IdTab = P.Idaut OR C.IdPessoa = P.Idaut " +
                              "WHERE U.Status = 0 AND C.Status = 0 AND P.Status = 0 AND U.RamalInt LIKE '%' + @pRamal + '%'";

            List<SqlParameter> lsParameters = new List<SqlParameter>();
            lsParameters.Add(new SqlParameter("@pRamal", ramal));

            DataTable tabela = this.objConnManager.retornarTabela(strQuery, lsParameters, "Usuario");

            List<Usuario> lsUsuarios = new List<Usuario>();
            foreach (DataRow dr in tabela.Rows)
            {
                Usuario objUsuario = new Usuario();
                try
                {
                    objUsuario.Idaut = Conversores.Inteiro(dr["Idaut"].ToString());
                    objUsuario.Id = dr["Id"].ToString().Trim();
                    lsUsuarios.Add(objUsuario);
                }
                catch (Exception e)
                {
                    objUsuario.Id = "ERRO: " + e.ToString();
                }
            }

            return lsUsuarios;
        }

        public Usuario buscarPorIdUsuario(int idUsuario)
        {
            // Adds the contact's name, email and SMTP account fields to the user's own columns. A
            // user without a contact gets these as empty strings.
            string strQuery = "SELECT U.*, C.Nome, C.Email, C.ContaSMTP, C.SenhaSMTP " +
                              "FROM Usuarios U " +
                              "LEFT OUTER JOIN Contatos C ON C.Idaut = U.IdContato " + 
                              "WHERE U.Idaut = @pIdUsuario";


            List<SqlParameter> lsParameters = new List<SqlParameter>();
            lsParameters.Add(new SqlParameter("@pIdUsuario", idUsuario));

            DataTable tabela = this.objConnManager.retornarTabela(strQuery, lsParameters, "Usuario");

            Usuario objUsuario = new Usuario();
            // With no matching row, an untouched Usuario is returned. A conversion failure returns
            // the partly filled object with the exception text in Id.
            if (tabela.Rows.Count > 0)
            {
                try
                {
                    DataRow dr = tabela.Rows[0];
                    objUsuario.Idaut = Conversores.Inteiro(dr["Idaut"].ToString());
                    objUsuario.Id = dr["Id"].ToString();
                    objUsuario.Nome = dr["Nome"].ToString();
                    objUsuario.IdContato = Conversores.Inteiro(dr["IdContato"].ToString());
                    objUsuario.Email = dr["Email"].ToString();
                    objUsuario.ContaSMTP = dr["ContaSMTP"].ToString();
                    objUsuario.SenhaSMTP = dr["SenhaSMTP"].ToString();
                }
                catch (Exception e)
                {
                    objUsuario.Id = "ERRO: " + e.ToString();
                }
            }

            return objUsuario;
        }
    }
}
