using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;

namespace CamadaDados
{
    /// <summary>
    /// Each public method opens its own connection, runs one statement and closes it again, so no
    /// connection outlives a call. One instance holds a single connection field, so it must not be
    /// shared by calls running at the same time.
    /// </summary>
    public class ConnectionManager
    {
        private SqlConnection objConn = null;

        /// <summary>
        /// This is static and shared by every instance. It must be set before the first query, or
        /// opening the connection fails.
        /// </summary>
        public static string strConnStr;

        public bool conectar()
        {
            try
            {
                objConn = new SqlConnection(strConnStr);
                objConn.Open();
                return true;
            }
            catch (Exception ex)
            {
                // Rethrowing with "throw ex" resets the stack trace to this line. Callers never
                // see the false return, because every failure surfaces as an exception.
                throw ex;
            }
        }
        
        public bool desconectar()
        {
            try
            {
                // Only a connection that is not closed gets closed and disposed. If this runs
                // before any connect, the field is still null and the call throws.
                if (objConn.State != ConnectionState.Closed)
                {
                    objConn.Close();
                    objConn.Dispose();
                }
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public DataTable retornarTabela(string p_strSql, List<SqlParameter> p_obParams, string p_strNmTabelaRetorno)
        {
            if (!this.conectar())
            {
                return null;
            }
            else
            {
                try
                {
                    // The parameter objects are added to this command. An SqlParameter belongs to
                    // one collection at a time, so a list passed in here cannot be reused on
                    // another command unchanged.
                    SqlCommand objSqlComm = new SqlCommand(p_strSql, objConn);
                    if (p_obParams != null)
                    {
                        foreach (SqlParameter objParam in p_obParams)
                        {
                            objSqlComm.Parameters.Add(objParam);
                        }
                    }

                    SqlDataAdapter objAdapter = new SqlDataAdapter(objSqlComm);
                    DataSet objDs = new DataSet();

                    objAdapter.Fill(objDs, p_strNmTabelaRetorno);
                    // The table is fully buffered in the DataSet before the connection closes, so
                    // the returned DataTable stays readable afterwards.
                    this.desconectar();
                    return objDs.Tables[p_strNmTabelaRetorno];
                }
                catch (Exception ex)
                {
                    this.desconectar();
                    throw ex;
                }
            }
        }
        public DataTable retornarTabela(string p_strSql, string p_strNmTabelaRetorno)
        {
            if (!this.conectar())
            {
                return null;
            }
            else
            {
                SqlCommand objSqlComm = new SqlCommand(p_strSql, objConn);

                SqlDataAdapter objAdapter = new SqlDataAdapter(objSqlComm);
                DataSet objDs = new DataSet();

                try
                {
                    objAdapter.Fill(objDs, p_strNmTabelaRetorno);
                    this.desconectar();
                    return objDs.Tables[p_strNmTabelaRetorno];
                }
                catch (Exception ex)
                {
                    this.desconectar();
                    throw ex;
                }
            }
        }

        public int executarComando(string p_strSql, List<SqlParameter> p_objParams)
        {
            // A return of -1 means either the connection failed or the command threw. The
            // exception itself is swallowed, so the caller cannot tell which of the two happened.
            int intRetorno = 0;
            if (!this.conectar())
            {
                intRetorno = -1;
            }
            else
            {
                SqlCommand objSqlComm = new SqlCommand(p_strSql, objConn);
                // p_objParams must not be null here, unlike in retornarTabela.
                foreach (SqlParameter objParam in p_objParams)
                {
                    objSqlComm.Parameters.Add(objParam);
                }

                try
                {
                    intRetorno = objSqlComm.ExecuteNonQuery();
                }
                catch
                {
                    intRetorno = -1;
                }
            }
            this.desconectar();
            return intRetorno;
        }
    }
}
