using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Data.OleDb;
using System.IO;

namespace CamadaDados
{
    /// <summary>
    /// This mirrors ConnectionManager over OleDb. The connection settings come from a .udl file
    /// placed next to the executing assembly.
    /// </summary>
    class ConnectionManagerOLEDB
    {
        public OleDbConnection objConn;
        public string strFileConn;
        public ConnectionManagerOLEDB()
        {
            // The path is built from the assembly location, not the working directory, so the .udl
            // file has to be deployed beside the DLL.
            strFileConn = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\DBSISEA.udl";
            objConn = new OleDbConnection("File Name = " + strFileConn);
        }

        public bool conectar()
        {
            // A new connection object is created on every connect, because desconectar disposes
            // the previous one.
            objConn = new OleDbConnection("File Name = " + strFileConn);
            try
            {
                objConn.Open();
                return true;
            }
            catch (Exception)
            {
                // Unlike the SqlClient version, a failed open is reported as false instead of
                // throwing. retornarTabela then returns null and executarComando returns -1.
                return false;
            }
        }

        public bool desconectar()
        {
            try
            {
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

        public DataTable retornarTabela(string p_strSql, List<OleDbParameter> p_obParams, string p_strNmTabelaRetorno)
        {
            if (!this.conectar())
            {
                return null;
            }
            else
            {
                OleDbDataAdapter objAdapter;
                DataSet objDs;

                // OleDb binds parameters by position, not by name. The list order must therefore
                // match the order of the ? placeholders in p_strSql.
                objAdapter = new OleDbDataAdapter(p_strSql, objConn);
                if (p_obParams != null)
                {
                    foreach (OleDbParameter objParam in p_obParams)
                    {
                        objAdapter.SelectCommand.Parameters.Add(objParam);
                    }
                }
                objDs = new DataSet();
                try
                {
                    objAdapter.Fill(objDs, p_strNmTabelaRetorno);
                    objAdapter.Dispose();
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
                OleDbDataAdapter objAdapter = new OleDbDataAdapter(p_strSql, objConn);
                DataSet objDs = new DataSet();

                try
                {
                    objAdapter.Fill(objDs, p_strNmTabelaRetorno);
                    objAdapter.Dispose();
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

        public int executarComando(string p_strSql, List<OleDbParameter> p_objParams)
        {
            int intRetorno = 0;
            if (!this.conectar())
            {
                intRetorno = -1;
            }
            else
            {
                OleDbCommand objSqlComm = new OleDbCommand(p_strSql, objConn);
                // p_objParams must not be null. Positional binding applies here as well.
                foreach (OleDbParameter objParam in p_objParams)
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
