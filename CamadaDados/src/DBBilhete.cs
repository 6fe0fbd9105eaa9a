/*
 * Reads and writes call records in the Bilhetes table through a ConnectionManager held per
 * instance, copying each DataRow onto a Bilhete field by field. The two lookups, the pending list
 * and the previous-call search, report conversion or query failures in the Erro property instead
 * of throwing. The insert and update methods let exceptions reach the caller. gravarBilhetes hands
 * back the new Idaut, and that is the key atualizaBilhete later matches on.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using CamadaMetadados;

namespace CamadaDados
{
    public class DBBilhete
    {
        private ConnectionManager objConnManager = new ConnectionManager();
        
        /// <summary>
        /// Returns every record with FlagTransf = -1 and Tipo = 0, or an empty list when none
        /// match. A row whose columns fail to convert is still returned, carrying the exception
        /// text in Erro.
        /// </summary>
        public List<Bilhete> buscaBilhetesWS()
        {
            List<Bilhete> objBilhetes = new List<Bilhete>();
            string strComm = "SELECT Idaut, Tipo, DataHora, Ramal, Numero, Duracao, Valor, IdPessoa, IdProcesso, Justificativa, FlagTransf, IdMovFinan FROM Bilhetes WHERE FlagTransf = -1 AND Tipo = 0";
            DataTable objDT = objConnManager.retornarTabela(strComm, "Bilhete");
            foreach (DataRow objDR in objDT.Rows)
            {
                Bilhete objBilhete = new Bilhete();
                try
                {
                    // Fields are assigned in column order, so an exception at DataHora, for
                    // example, leaves Ramal and every later field at its default.
                    objBilhete.Idaut = Conversores.Inteiro(objDR["Idaut"].ToString());
                    objBilhete.Tipo = Conversores.Inteiro(objDR["Tipo"].ToString());
                    objBilhete.DataHora = Convert.ToDateTime(objDR["DataHora"].ToString());
                    objBilhete.Ramal = objDR["Ramal"].ToString();
                    objBilhete.Numero = objDR["Numero"].ToString();
                    objBilhete.Duracao = Conversores.Inteiro(objDR["Duracao"].ToString());
                    objBilhete.Valor = Conversores.Double(objDR["Valor"].ToString());
                    objBilhete.IdPessoa = Conversores.Inteiro(objDR["IdPessoa"].ToString());
                    objBilhete.IdProcesso = Conversores.Inteiro(objDR["IdProcesso"].ToString());
                    objBilhete.Justificativa = objDR["Justificativa"].ToString();
                    objBilhete.FlagTransf = Conversores.Inteiro(objDR["FlagTransf"].ToString());
                }
                catch (Exception e)
                {
                    objBilhete.Erro = e.ToString();
                }
                objBilhetes.Add(objBilhete);
            }
            return objBilhetes;
        }
        
        public int gravarBilhetes(Bilhete p_bilhete)
        {
            string strComm = "INSERT INTO Bilhetes(Tipo,DataHora,Ramal,Numero,Duracao,Valor,IdPessoa,IdProcesso,FlagTransf) " +
                                          "VALUES(@pTipo,@pDataHora,@pRamal,@pNumero,@pDuracao,@pValor,@pIdPessoa,@pIdProcesso,@pFlagTransf) SELECT @@Identity";
            
            List<SqlParameter> lstParametros = new List<SqlParameter>();
            
            lstParametros.Add(new SqlParameter("@pTipo", p_bilhete.Tipo));
            lstParametros.Add(new SqlParameter("@pDataHora", p_bilhete.DataHora));
            lstParametros.Add(new SqlParameter("@pRamal", p_bilhete.Ramal));
            lstParametros.Add(new SqlParameter("@pNumero", p_bilhete.Numero));
            lstParametros.Add(new SqlParameter("@pDuracao", p_bilhete.Duracao));
            lstParametros.Add(new SqlParameter("@pValor", p_bilhete.Valor));
            lstParametros.Add(new SqlParameter("@pIdPessoa", p_bilhete.IdPessoa));
            lstParametros.Add(new SqlParameter("@pIdProcesso", p_bilhete.IdProcesso));
            lstParametros.Add(new SqlParameter("@pFlagTransf", p_bilhete.FlagTransf));

            try
            {
                DataTable dtbDados = objConnManager.retornarTabela(strComm, lstParametros, "Bilhete");

                // If the batch returns no row, Rows[0] throws and the exception is rethrown to the
                // caller.
                DataRow drwDados = dtbDados.Rows[0];

                return Convert.ToInt32(drwDados[0].ToString());
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Finds the most recent record (highest Idaut) of Tipo 0 with the same Numero but a
        /// different Ramal. It returns a Bilhete with Idaut 0 when none exists. On a failure it
        /// returns a Bilhete with Erro set instead of throwing, so callers need to check both.
        /// </summary>
        public Bilhete buscaBilheteAnterior(string numero, string ramal)
        {
            Bilhete objBilhete = new Bilhete();
            // The inner MAX(Idaut) yields a single id, so the outer query returns at most one row.
            // With no match MAX is NULL, the outer WHERE matches nothing, and the else branch sets
            // Idaut to 0.
            string strComm = "SELECT Idaut, Tipo, DataHora, Ramal, Numero, Duracao, Valor, IdPessoa, IdProcesso, Justificativa, FlagTransf, IdMovFinan FROM Bilhetes WHERE Idaut = " +
                                     "(SELECT MAX(Idaut) FROM Bilhetes WHERE Numero = @pNumero AND Ramal <> @pRamal AND Tipo = 0)";
            List<SqlParameter> lstParametros = new List<SqlParameter>();

            lstParametros.Add(new SqlParameter("@pNumero", numero));
            lstParametros.Add(new SqlParameter("@pRamal", ramal));

            try
            {
                DataTable dtbDados = objConnManager.retornarTabela(strComm, lstParametros, "Bilhete");
                if (dtbDados.Rows.Count > 0)
                {
                    DataRow drwDados = dtbDados.Rows[0];
                    objBilhete.Idaut = Conversores.Inteiro(drwDados["Idaut"].ToString());
                    objBilhete.Tipo = Conversores.Inteiro(drwDados["Tipo"].ToString());
                    objBilhete.DataHora = Convert.ToDateTime(drwDados["DataHora"].ToString());
                    objBilhete.Ramal = drwDados["Ramal"].ToString();
                    objBilhete.Numero = drwDados["Numero"].ToString();
                    objBilhete.Duracao = Conversores.Inteiro(drwDados["Duracao"].ToString());
                    objBilhete.Valor = Conversores.Double(drwDados["Valor"].ToString());
                    objBilhete.IdPessoa = Conversores.Inteiro(drwDados["IdPessoa"].ToString());
                    objBilhete.IdProcesso = Conversores.Inteiro(drwDados["IdProcesso"].ToString());
                    objBilhete.Justificativa = drwDados["Justificativa"].ToString();
                    objBilhete.FlagTransf = Conversores.Inteiro(drwDados["FlagTransf"].ToString());
                }
                else
                    objBilhete.Idaut = 0;
            }
            catch (Exception e)
            {
                objBilhete.Erro = e.ToString();
            }

            return objBilhete;
        }

        /// <summary>
        /// Updates one record by Idaut in one of two modes. With p_flagTransf true, only FlagTransf
        /// is written. Otherwise Duracao, Justificativa and Valor are written and FlagTransf is
        /// left as it is. Parameters are added only for the columns used, so the list always
        /// matches the chosen SET clause.
        /// </summary>
        public void atualizaBilhete(Bilhete p_bilhete, bool p_flagTransf)
        {
            List<SqlParameter> lstParametros = new List<SqlParameter>();
            string strComm = "UPDATE Bilhetes SET ";
            if (p_flagTransf)
            {
                // Each SET fragment ends in a space so the WHERE appended below joins correctly,
                // e.g. "UPDATE Bilhetes SET FlagTransf = @pFlagTransf WHERE Idaut = @pIdBilhete".
                strComm = strComm + "FlagTransf = @pFlagTransf ";
                lstParametros.Add(new SqlParameter("@pFlagTransf", p_bilhete.FlagTransf));
            }
            else
            {
                strComm = strComm + "Duracao = @pDuracao, Justificativa = @pJustificativa, Valor = @pValor ";
                lstParametros.Add(new SqlParameter("@pDuracao", p_bilhete.Duracao));
                lstParametros.Add(new SqlParameter("@pJustificativa", p_bilhete.Justificativa));
                lstParametros.Add(new SqlParameter("@pValor", p_bilhete.Valor));
            }
            strComm = strComm + "WHERE Idaut = @pIdBilhete";
            lstParametros.Add(new SqlParameter("@pIdBilhete", p_bilhete.Idaut));

            try
            {
                // The statement runs through retornarTabela and the returned table is discarded.
                // An Idaut that matches no row updates nothing and raises no error here.
                objConnManager.retornarTabela(strComm, lstParametros, "Bilhete");
            }
            catch (Exception)
            {
                throw;
            }
        }

    }
}
