/*
 * Stores print-job log entries in LogPrinter and looks up the highest Id logged on a given day for
 * a given print server. Both methods share one static connection manager, so every instance of the
 * class uses the same object. A caller can read the last Id with retornaUltimoLogId and then write
 * entries with gravarLogPrinter, which takes the Id from the LogPrinter object rather than
 * generating it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using CamadaMetadados;

namespace CamadaDados
{
    public class DBLogPrinter
    {
        private static ConnectionManager objConnManager = new ConnectionManager();

        /// <summary>
        /// Função que grava um log printer no banco de dados
        /// </summary>
        /// <param name="p_LogPrinter"></param>
        /// <returns></returns>
        public int gravarLogPrinter(LogPrinter p_LogPrinter)
        {
            try
            {
                // Id is inserted as given; the value returned is whatever the trailing SELECT
                // @@Identity yields for this session.
                string query = "INSERT INTO LogPrinter(Id, Impressora, Usuario, Maquina, Documento, DataHoraT, NrVias, IdUsuario, IdProcesso, FlagTransf, PaginasImpr, ServidorImpNr) VALUES(@pId, @pImpressora, @pUsuario, @pMaquina, @pDocumento, @pDataHoraT, @pNrVias, @pIdUsuario, @pIdProcesso, @pFlagTransf, @pPaginasImpr, @pServidorImpNr) SELECT @@Identity";
                List<SqlParameter> listParam = new List<SqlParameter>();
                listParam.Add(new SqlParameter("@pId", p_LogPrinter.Id));
                listParam.Add(new SqlParameter("@pImpressora", p_LogPrinter.Impressora));
                listParam.Add(new SqlParameter("@pUsuario", p_LogPrinter.Usuario));
                listParam.Add(new SqlParameter("@pMaquina", p_LogPrinter.Maquina));
                listParam.Add(new SqlParameter("@pDocumento", p_LogPrinter.Documento));
                listParam.Add(new SqlParameter("@pDataHoraT", p_LogPrinter.DataHoraT));
                listParam.Add(new SqlParameter("@pNrVias", p_LogPrinter.NrVias));
                listParam.Add(new SqlParameter("@pIdUsuario", p_LogPrinter.IdUsuario));
                listParam.Add(new SqlParameter("@pIdProcesso", p_LogPrinter.IdProcesso));
                listParam.Add(new SqlParameter("@pFlagTransf", p_LogPrinter.FlagTransf));
                listParam.Add(new SqlParameter("@pPaginasImpr", p_LogPrinter.PaginasImpr));
                listParam.Add(new SqlParameter("@pServidorImpNr", p_LogPrinter.ServidorImpNr));
                DataTable datatable = objConnManager.retornarTabela(query, listParam, "LogPrinter");
                //Retorna o Id do LogPrinter que foi incluso
                DataRow linha = datatable.Rows[0];
                return Convert.ToInt32(linha[0].ToString());
            }catch (Exception)
            {
                throw;
            }
        }
        public int retornaUltimoLogId(DateTime data, int servidorImpNr)
        {
            try
            {
                // Comparing year, month and day separately ignores the time of day, so an entry at
                // any hour of the date in data matches. MAX gives a single row even when nothing
                // matches, with a null Id.
                string query = "SELECT MAX(Id) AS Id FROM LogPrinter WHERE YEAR(DataHoraT) = @pAno AND MONTH(DataHoraT) = @pMes AND DAY(DataHoraT) = @pDia AND ServidorImpNr = @pServidorImpNr";
                List<SqlParameter> listParam = new List<SqlParameter>();
                listParam.Add(new SqlParameter("@pAno",data.Date.Year));
                listParam.Add(new SqlParameter("@pMes", data.Date.Month));
                listParam.Add(new SqlParameter("@pDia", data.Date.Day));
                listParam.Add(new SqlParameter("@pServidorImpNr", servidorImpNr));
                DataTable datatable = objConnManager.retornarTabela(query, listParam, "LogPrinter");
                if (datatable != null && datatable.Rows.Count > 0)
                {
                    //Retorna do número do ultimo Id
                    DataRow linha = datatable.Rows[0];
                    // A null MAX turns into an empty string, so a day with no entries for that
                    // server yields 0.
                    if (!linha[0].ToString().Equals(""))
                    {
                        return Convert.ToInt32(linha[0].ToString());
                    }
                    else
                        return 0;
                }
                return 0;
            }
            catch (Exception)
            {
                // Returns -1 on any failure, keeping it apart from 0, which means there was no
                // entry that day.
                return -1;
            }
        }
    }
}
