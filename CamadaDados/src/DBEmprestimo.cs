using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using CamadaMetadados;

namespace CamadaDados
{
    public class DBEmprestimo
    {
        private ConnectionManager objConnManager = new ConnectionManager();

        public List<Emprestimo> Atrasados(int numeroDias)
        {
            // On Monday and Tuesday two days are added, so a weekend does not count toward the
            // overdue window.
            if (DateTime.Now.DayOfWeek == DayOfWeek.Monday || DateTime.Now.DayOfWeek == DayOfWeek.Tuesday)
            {
                numeroDias = numeroDias + 2;
            }

            List<Emprestimo> listaEmpAtrasado = new List<Emprestimo>();

            string sql = "SELECT E.Idaut, L.NrPasta, PR.Titulo, E.NrVolume, E.DataSEmpr, E.DataEmpr, E.DataSDev, E.DataDev, E.Urgente, E.IdUsuario AS IdPessoa, E.Observ, E.Quantidade, C.Nome AS NomePessoa " +
                "FROM Emprestimos E " +
                "LEFT OUTER JOIN Contatos C ON C.IdPessoa = E.IdUsuario " +
                "LEFT OUTER JOIN Processos PR ON PR.Idaut = E.IdTabela " +
                "LEFT OUTER JOIN LitisCons L ON L.IdProcesso = PR.Idaut AND L.Principal = 1 " +
                "WHERE (E.Status = 1 OR E.Status = 2) AND DataEmpr < GETDATE() - @pNrDias " +
                "ORDER BY E.IdUsuario";

            List<SqlParameter> objSqlParams = new List<SqlParameter>();
            objSqlParams.Add(new SqlParameter("@pNrDias", numeroDias));
             
            DataTable dt = objConnManager.retornarTabela(sql, objSqlParams, "Emprestimo");

            foreach (DataRow row in dt.Rows)
            {
                Emprestimo objEmp = new Emprestimo();
                // This conversion is outside the try, so a bad Idaut aborts the whole list.
                objEmp.Idaut = Convert.ToInt32(row["Idaut"].ToString());

                try
                {
                    objEmp.IdPessoa = Convert.ToInt32(row["IdPessoa"].ToString());
                    objEmp.NomePessoa = row["NomePessoa"].ToString();
                    objEmp.NrPasta = row["NrPasta"].ToString();
                    objEmp.Titulo = row["Titulo"].ToString();
                    objEmp.NrVolume = row["NrVolume"].ToString();
                    objEmp.DataEmpr = Conversores.Data(row["DataEmpr"].ToString());
                    objEmp.DataDev = Conversores.Data(row["DataDev"].ToString());
                }
                catch (Exception ex)
                {
                    objEmp.Erro = "ERRO: " + ex.ToString();
                }
                listaEmpAtrasado.Add(objEmp);
            }

            return listaEmpAtrasado;
        }
    }
}
