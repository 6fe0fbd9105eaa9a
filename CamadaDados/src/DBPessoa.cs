/*
 * Reads and updates person records in SQL Server and maps the rows into Pessoa objects. Every
 * method builds a SQL string and a SqlParameter list, passes both to the instance's
 * ConnectionManager through retornarTabela, and copies columns from the returned DataTable. The
 * list-returning methods map rows the same way. The numeric key is converted first. The other
 * columns are set inside a try whose catch writes the exception text into Nome and still adds the
 * row. BuscaExportacao and AtualizaFlagExportacao work as a pair: once FlagExportacao is set to 2,
 * that person no longer appears in the export query.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using CamadaMetadados;

namespace CamadaDados
{
    public class DBPessoa
    {
        /// <summary>
        /// Created with each DBPessoa and used by every query in this class; no method creates
        /// another ConnectionManager.
        /// </summary>
        ConnectionManager objConnManager = new ConnectionManager();

        /// <summary>
        /// Returns active people (Status = 0) with time control on and a class containing A or E,
        /// whose latest 'I' audit entry on table 'SER' is older than numeroDias days.
        /// </summary>
        public List<Pessoa> BuscaAtrasos(int numeroDias)
        {
            // Se hj segunda ou terça, já prepara o filtro para 3 dias de atraso
            if (DateTime.Now.DayOfWeek == DayOfWeek.Monday || DateTime.Now.DayOfWeek == DayOfWeek.Tuesday)
                numeroDias += 2;

            List<Pessoa> lsPessoas = new List<Pessoa>();
            // The CTE keeps, for each person named as IdAdvogadoE of a service, the newest time an
            // 'I' audit entry on table 'SER' points at that service. The outer SELECT keeps people
            // whose newest entry is earlier than now minus @pNrDias days, because subtracting an
            // integer from a datetime in SQL Server subtracts days. Example: numeroDias 1 on a
            // Monday becomes 3, so a person last entered four days ago is returned and one entered
            // yesterday is not.
            string strQuery = "WITH UltimosServ(Idaut, Classe, Id, Nome, UltTime) " +
                              "AS (SELECT P.Idaut, P.Classe, P.Id, C.Nome, " +
                                  "MAX (A.DataHora) " +
                                  "FROM Auditoria A " +
                                  "LEFT OUTER JOIN Servicos S ON S.Idaut = A.IdTabela " +
                                  "LEFT OUTER JOIN Pessoas P ON P.Idaut = S.IdAdvogadoE " +
                                  "LEFT OUTER JOIN Contatos C ON C.IdPessoa = P.Idaut " +
                                  "WHERE A.Tabela = 'SER' AND A.Operacao = 'I' AND " +
                                  "P.ControleTime = 1 AND P.Status = 0 AND (Classe LIKE '%A%' OR Classe LIKE '%E%') " +
                                  "GROUP BY P.Idaut, P.Classe, P.Id, C.Nome) " +
                              "SELECT * FROM UltimosServ WHERE UltTime < GETDATE() - @pNrDias ORDER BY Nome";

            List<SqlParameter> lsParameters = new List<SqlParameter>();
            lsParameters.Add(new SqlParameter("@pNrDias", numeroDias));

            DataTable tabela = this.objConnManager.retornarTabela(strQuery, lsParameters, "Pessoa");

            foreach (DataRow dr in tabela.Rows)
            {
                Pessoa objPessoa = new Pessoa();
                // Idaut is parsed outside the try. A value that doesn't parse therefore ends the
                // whole call with an exception instead of marking just one row.
                objPessoa.Idaut = Convert.ToInt32(dr["Idaut"].ToString());

                try
                {
                    objPessoa.Classe = (dr["Classe"]).ToString();
                    objPessoa.Id = (dr["Id"]).ToString();
                    objPessoa.Nome = (dr["Nome"]).ToString();
                    // Columns assigned before a failure keep their values, so a row marked "ERRO"
                    // may still carry Classe, Id or Nome text from the database.
                    objPessoa.UltimoServ = Conversores.Data(dr["UltTime"].ToString());
                }
                catch (Exception e)
                {
                    objPessoa.Nome = "ERRO: " + e.ToString();
                }

                lsPessoas.Add(objPessoa);
            }
            return lsPessoas;
        }
        
        public List<Pessoa> BuscaEquipe(int IdEquipe)
        {
            // Keeps only members of team @pIdEquipe that meet all of these conditions: their
            // TabelasC entry exists with Referencia1 above zero, their person is active or absent,
            // their user, if any, doesn't have InibeAlertas set, and their contact email isn't
            // blank. A NULL Email also fails the <> '' test, so every returned row has an address.
            string strQuery = "SELECT C.IdPessoa, T.Descricao AS Equipe, C.Nome, C.Email " +
                              "FROM Equipes AS E " +
                              "LEFT OUTER JOIN TabelasC AS T ON T.Idaut = E.IdEquipe " +
                              "LEFT OUTER JOIN Contatos AS C ON C.IdPessoa = E.IdPessoa " +
                              "LEFT OUTER JOIN Pessoas AS P ON P.Idaut = E.IdPessoa " +
                              "LEFT OUTER JOIN Usuarios U ON U.IdContato = C.Idaut " +
                              "WHERE (U.InibeAlertas IS NULL OR U.InibeAlertas = 0) " + 
                              "AND (P.Status = 0 OR P.Status IS NULL) " +
                              "AND RTRIM(C.Email) <> '' " +
                              "AND (NOT T.Idaut IS NULL) AND E.IdPessoa > 0 " +
                              "AND E.IdEquipe = @pIdEquipe " +
                              "AND (T.Referencia1 > 0)";

            List<SqlParameter> lsParameters = new List<SqlParameter>();
            lsParameters.Add(new SqlParameter("@pIdEquipe", IdEquipe));

            DataTable tabela = this.objConnManager.retornarTabela(strQuery, lsParameters, "Pessoa");
            List<Pessoa> lsPessoas = new List<Pessoa>();
            
            foreach (DataRow dr in tabela.Rows)
            {
                Pessoa objPessoa = new Pessoa();
                objPessoa.Idaut = Convert.ToInt32(dr["IdPessoa"].ToString());
                try
                {
                    objPessoa.Nome = (dr["Nome"]).ToString();
                    // The SQL trims Email only for the blank check, so the value is trimmed on
                    // both ends again here before it is stored.
                    objPessoa.Email = (dr["Email"]).ToString().TrimStart().TrimEnd();
                }
                catch (Exception e)
                {
                    objPessoa.Nome = "ERRO: " + e.ToString();
                }
                lsPessoas.Add(objPessoa);
            }

            return lsPessoas;
        }

        public List<Pessoa> BuscaPessoa(int idPessoa)
        {
            // Returns one row per contact of the person. A person with several Contatos rows
            // yields several entries. A person with none yields one entry whose Nome and Email are
            // empty strings, because DBNull converts to an empty string.
            string strQuery = "SELECT P.Idaut AS IdPessoa, C.Nome, C.Email " +
                              "FROM Pessoas P " +
                              "LEFT OUTER JOIN Contatos C ON C.IdPessoa = P.Idaut " +
                              "WHERE P.Idaut = @pIdPessoa";

            List<SqlParameter> lsParameters = new List<SqlParameter>();
            lsParameters.Add(new SqlParameter("@pIdPessoa", idPessoa));

            DataTable tabela = this.objConnManager.retornarTabela(strQuery, lsParameters, "Pessoa");
            List<Pessoa> lsPessoas = new List<Pessoa>();

            foreach (DataRow dr in tabela.Rows)
            {
                Pessoa objPessoa = new Pessoa();
                objPessoa.Idaut = Convert.ToInt32(dr["IdPessoa"].ToString());
                try
                {
                    objPessoa.Nome = (dr["Nome"]).ToString();
                    objPessoa.Email = (dr["Email"]).ToString().TrimStart().TrimEnd();
                }
                catch (Exception e)
                {
                    objPessoa.Nome = "ERRO: " + e.ToString();
                }
                lsPessoas.Add(objPessoa);
            }
            return lsPessoas;
        }

        /// <summary>
        /// Em todosMes retorna os aniversariantes a partir do dia
        /// </summary>
        public List<Pessoa> BuscaAniversariantes(int dia, int mes, bool todosMes)
        {
            List<SqlParameter> lsParameters = new List<SqlParameter>();

            // A contact is linked to a person either through VinculoCont or through its own
            // IdPessoa, and CO is that person's contact, whose name becomes DescOrig. One contact
            // can therefore return several rows. Because P.Status = 0 sits in the WHERE clause,
            // contacts with no active linked person are excluded.
            string strQuery = "SELECT C.Idaut, P.Id, C.Nome, V.IdTab, P.Classe, CO.Nome AS DescOrig, C.Email, C.EmailP, C.Telefone, C.Celular, " +
                              "C.DiaNasc, C.MesNasc FROM Contatos AS C " +
                              "LEFT OUTER JOIN VinculoCont AS V ON V.IdContato = C.Idaut " +
                              "LEFT OUTER JOIN Pessoas AS P ON V.IdTab = P.Idaut OR C.IdPessoa = P.Idaut " +
                              "LEFT OUTER JOIN Contatos AS CO ON P.Idaut = CO.IdPessoa ";
            if (!todosMes)
                strQuery += "WHERE C.DiaNasc = @pDia AND C.MesNasc = @pMes AND P.Status = 0 AND C.Status = 0 ";
            else
                strQuery += "WHERE C.DiaNasc > @pDia AND C.MesNasc = @pMes AND P.Status = 0 AND C.Status = 0 ";
            
            strQuery += "ORDER BY C.DiaNasc, C.MesNasc, C.Nome";

            lsParameters.Add(new SqlParameter("@pDia", dia));
            lsParameters.Add(new SqlParameter("@pMes", mes));
            
            DataTable tabela = this.objConnManager.retornarTabela(strQuery, lsParameters, "Pessoa");
            List<Pessoa> lsPessoas = new List<Pessoa>();
            
            foreach (DataRow dr in tabela.Rows)
            {
                Pessoa objPessoa = new Pessoa();
                // Idaut here is the contact's key, C.Idaut, not the person's key as in the other
                // Pessoa lookups.
                objPessoa.Idaut = Convert.ToInt32(dr["Idaut"].ToString());
                try
                {
                    objPessoa.Classe = (dr["Classe"]).ToString();
                    objPessoa.Id = (dr["Id"]).ToString();
                    objPessoa.Nome = (dr["Nome"]).ToString();
                    objPessoa.Origem = (dr["DescOrig"]).ToString();
                    objPessoa.Email = (dr["Email"]).ToString().TrimStart().TrimEnd();
                    objPessoa.EmailP = (dr["EmailP"]).ToString();
                    objPessoa.Telefone = (dr["Telefone"]).ToString();
                    objPessoa.Celular = (dr["Celular"]).ToString();
                    objPessoa.DiaNasc = (dr["DiaNasc"]).ToString();
                    objPessoa.MesNasc = (dr["MesNasc"]).ToString();

                }
                catch (Exception e)
                {
                    objPessoa.Nome = "ERRO: " + e.ToString();
                }
                lsPessoas.Add(objPessoa);
            }
            return lsPessoas;
        }
        
        public List<Pessoa> BuscaExportacao()
        {
            List<SqlParameter> lsParameters = new List<SqlParameter>();

            // Keeps only persons whose Classe contains C, S or F and whose FlagExportacao isn't 2.
            // The C.Idaut > 1 test also drops persons with no contact, since a NULL Idaut fails
            // the comparison.
            string strQuery = "SELECT P.Idaut, P.Id, C.Nome, P.Apelido, P.Classe, P.Tipo, C.CNPJ_CPF, C.Email, C.EmailP, C.Telefone, C.Celular, C.DiaNasc, C.MesNasc, P.Status " +
                              "FROM Pessoas AS P " +
                              "LEFT OUTER JOIN Contatos AS C ON C.IdPessoa = P.Idaut " +
                              "WHERE(P.Classe LIKE '%C%' OR P.Classe LIKE '%S%' OR P.Classe LIKE '%F%') " +
                              "AND (P.FlagExportacao <> 2 OR P.FlagExportacao IS NULL) " +
                              "AND C.Idaut > 1";

            // The query takes no parameters, so an empty list is passed.
            DataTable tabela = objConnManager.retornarTabela(strQuery, lsParameters, "Pessoa");
            List<Pessoa> lsPessoas = new List<Pessoa>();
            
            foreach(DataRow dr in tabela.Rows)
            {
                Pessoa objPessoa = new Pessoa();
                objPessoa.Idaut = Convert.ToInt32(dr["Idaut"].ToString());
                try
                {
                    objPessoa.Classe = dr["Classe"].ToString();
                    objPessoa.Tipo = Conversores.Inteiro(dr["Tipo"].ToString());
                    objPessoa.Id = dr["Id"].ToString();
                    objPessoa.Nome = dr["Nome"].ToString();
                    objPessoa.Apelido = dr["Apelido"].ToString();
                    objPessoa.CNPJ_CPF = dr["CNPJ_CPF"].ToString();
                    objPessoa.Email = dr["Email"].ToString().TrimStart().TrimEnd();
                    objPessoa.EmailP = dr["EmailP"].ToString();
                    objPessoa.Telefone = dr["Telefone"].ToString();
                    objPessoa.Celular = dr["Celular"].ToString();
                    objPessoa.DiaNasc = dr["DiaNasc"].ToString();
                    objPessoa.MesNasc = dr["MesNasc"].ToString();
                    objPessoa.Status = Conversores.Inteiro(dr["Status"].ToString());

                }
                catch (Exception e)
                {
                    objPessoa.Nome = "ERRO: " + e.ToString();
                }
                lsPessoas.Add(objPessoa);
            }
            return lsPessoas;
        }

        public Pessoa buscarPorTelefone(string numero)
        {
            try
            {
                // Only the last eight characters are searched; for example "551133334444" becomes
                // "33334444". A number shorter than eight characters makes Substring throw
                // ArgumentOutOfRangeException, and null throws NullReferenceException. Both reach
                // the caller.
                numero = numero.Substring(numero.Length - 8, 8);
            }
            catch (Exception)
            {
                throw;
            }

            string formato1 = "%" + numero + "%";
            // The three patterns match the eight characters stored together, split by a hyphen, or
            // split by a space. For "33334444" they are "%33334444%", "%3333-4444%" and "%3333
            // 4444%".
            string formato2 = "%" + numero.Substring(0, 4) + "-" + numero.Substring(4, 4) + "%";
            string formato3 = "%" + numero.Substring(0, 4) + " " + numero.Substring(4, 4) + "%";

            // Each pattern is tried against Telefone, TelAlter, Fax, Celular and TelResid, so a
            // match in any of the five columns counts.
            string strQuery = "SELECT P.Idaut FROM Pessoas P " +
                              "LEFT OUTER JOIN Contatos C ON C.IdPessoa = P.Idaut " +
                              "WHERE C.Telefone LIKE @pNumero1 OR C.Telefone LIKE @pNumero2 OR C.Telefone LIKE @pNumero3 OR " +
                              "C.TelAlter LIKE @pNumero1 OR C.TelAlter LIKE @pNumero2 OR C.TelAlter LIKE @pNumero3 OR " +
                              "C.Fax LIKE @pNumero1 OR C.Fax LIKE @pNumero2 OR C.Fax LIKE @pNumero3 OR " +
                              "C.Celular LIKE @pNumero1 OR C.Celular LIKE @pNumero2 OR C.Celular LIKE @pNumero3 OR " +
                              "C.TelResid LIKE @pNumero1 OR C.TelResid LIKE @pNumero2 OR C.TelResid LIKE @pNumero3";

            List<SqlParameter> lsParameters = new List<SqlParameter>();

            lsParameters.Add(new SqlParameter("@pNumero1", formato1));
            lsParameters.Add(new SqlParameter("@pNumero2", formato2));
            lsParameters.Add(new SqlParameter("@pNumero3", formato3));

            DataTable tabela = this.objConnManager.retornarTabela(strQuery, lsParameters, "Pessoa");
            Pessoa pess = new Pessoa();
            DataRow dr;
            
            // The query has no ORDER BY, so which of several matching people is taken is not
            // defined. When nothing matches, the returned Pessoa keeps its Idaut unset, and
            // callers have to check it.
            if (tabela.Rows.Count > 0)
            {
                try
                {
                    dr = tabela.Rows[0];
                    pess.Idaut = Conversores.Inteiro(dr["Idaut"].ToString());
                }
                catch
                {
                    throw;
                }
            }
            return pess;
        }

        public bool AtualizaFlagExportacao(int idPessoa)
        {
            // The value 2 is the one BuscaExportacao filters out, so a person marked here is
            // skipped by later exports.
            string strQuery = "UPDATE Pessoas SET FlagExportacao = 2 WHERE Idaut = @pIdaut";
            List<SqlParameter> lsParameters = new List<SqlParameter>();
            lsParameters.Add(new SqlParameter("@pIdaut", idPessoa));

            // The update runs through retornarTabela. A true result only means no exception was
            // raised, not that a row with that Idaut existed.
            try
            {
                this.objConnManager.retornarTabela(strQuery, lsParameters, "Pessoa");
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public int BuscaIdPessoa(int idProcesso)
        {
            // Picks the client marked Principal in LitisCons for the process. TOP(1) without ORDER
            // BY means that when several principals exist, one is returned with no fixed
            // preference.
            string strQuery = "SELECT TOP(1) IdCliente FROM LitisCons WHERE IdProcesso = @pIdProcesso AND Principal = 1";
            List<SqlParameter> lsParameters = new List<SqlParameter>();
            lsParameters.Add(new SqlParameter("@pIdProcesso", idProcesso));

            DataTable tabela = this.objConnManager.retornarTabela(strQuery, lsParameters, "Pessoa");
            
            // Returns 0 both when no row exists and when IdCliente fails to convert, so callers
            // can't tell these cases apart.
            if (tabela.Rows.Count > 0)
            {
                try
                {
                    DataRow dr = tabela.Rows[0];
                    return Conversores.Inteiro(dr["IdCliente"].ToString());
                }
                catch
                {
                    return 0;
                }
            }
            else
                return 0;
        }
    }
}
