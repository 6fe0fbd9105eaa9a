/*
 * Reads and updates court-case entries (DesdProc rows linked to Processos) for import, notices and
 * export, and maps the rows onto Processo and Andamento objects. baixarProcessos picks the entries
 * that are due for import. complementaDados matches an incoming case number to a stored entry.
 * atualizaProcesso stamps the import time, which removes the entry from baixarProcessos for half a
 * day. processosParados and processosComAndamentos list stalled cases and recently updated cases,
 * grouped by team order. processosExportacao lists entries whose FlagExportacao is not 2, and
 * AtualizaFlagExportacao sets it to 2 so they drop out of that list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using CamadaMetadados;

namespace CamadaDados
{
    public class DBProcesso
    {
        /// <summary>
        /// Each DBProcesso owns one ConnectionManager, and every query and update in the class goes
        /// through it.
        /// </summary>
        private ConnectionManager objConnManager = new ConnectionManager();

        public List<Processo> baixarProcessos(string tipoImportacao)
        {
            // An entry qualifies when it is not closed (Encerrado 0 or null) and its case Situacao
            // is 0, 3 or null. Situacao is also null when the entry has no Processos row, because
            // of the LEFT JOIN.
            string txtComando = "SELECT D.Idaut, D.IdProcesso, D.NrUnificado, D.NrProcesso, O.CodCNJ, (SELECT MAX(CAST(Codigo AS Int)) FROM AcomProc WHERE IdDesdProc = D.Idaut AND Origem <> 9 and ISNUMERIC(Codigo) > 0) AS UltControle, D. PInstancia, D.UltImportacao FROM DesdProc D LEFT OUTER JOIN Processos P ON P.Idaut = D.IdProcesso LEFT OUTER JOIN SecoesOrg S ON S.Idaut = D.IdSecaoOrg LEFT OUTER JOIN Orgaos O ON O.Idaut = S.IdOrgao WHERE (D.Encerrado = 0 OR D.Encerrado IS NULL) AND (P.Situacao = 0 OR P.Situacao = 3 OR P.Situacao IS NULL) ";
            // In SQL Server date arithmetic, GETDATE() - 0.5 means twelve hours ago. For a run at
            // 18:00, an entry last imported at 05:30 qualifies and one imported at 06:30 does not.
            txtComando += "AND (D.UltImportacao IS NULL OR D.UltImportacao < GETDATE() - 0.5) ";
            txtComando += "AND D.RealizaImp = 1 ";
            // Entries sharing characters 17 to 20 of NrUnificado come together, with the highest
            // Idaut first within each group. SQL SUBSTRING counts from 1.
            txtComando += "ORDER BY SUBSTRING(NrUnificado, 17, 4) ASC, Idaut DESC";

            DataTable tblProc = objConnManager.retornarTabela(txtComando, "DesdProc");
            List<Processo> lstProcessos = new List<Processo>();

            // An empty table skips the loop and returns an empty list, never null.
            if (tblProc.Rows.Count > 0)
            {
                foreach (DataRow drwProc in tblProc.Rows)
                {
                    Processo objProcesso = new Processo();
                    objProcesso.Idaut = Conversores.Inteiro(drwProc["Idaut"].ToString());
                    objProcesso.IdProcesso = Conversores.Inteiro(drwProc["IdProcesso"].ToString());
                    objProcesso.NrUnificado = drwProc["NrUnificado"].ToString();
                    objProcesso.NrProcesso = drwProc["NrProcesso"].ToString();
                    // Tribunal receives the CodCNJ of the organ reached through SecoesOrg.
                    // DBNull.ToString gives an empty string when the section or organ is missing.
                    objProcesso.Tribunal = drwProc["CodCNJ"].ToString();
                    // UltControle is the highest numeric Codigo already stored for the entry,
                    // origin 9 rows and non-numeric codes left out so the CAST does not fail; a
                    // null from an entry with no such updates goes through Conversores.Inteiro.
                    objProcesso.UltControle = Conversores.Inteiro(drwProc["UltControle"].ToString());
                    objProcesso.Instancia = Conversores.Inteiro(drwProc["PInstancia"].ToString());
                    objProcesso.UltImportacao = Conversores.Data(drwProc["UltImportacao"].ToString());

                    lstProcessos.Add(objProcesso);
                }
            }

            return lstProcessos;
        }

        /// <summary>
        /// Fills Idaut, IdProcesso, UltControle and Encerrado on the given object from the first
        /// stored entry that matches its number. When both numbers are blank or nothing matches,
        /// nothing changes. Any exception from the checks or the query is swallowed by the outer
        /// catch, which leaves the object as it was and sets no Erro.
        /// </summary>
        public void complementaDados(Processo p_processo, int p_origem)
        {
            try
            {
                // Both numbers are trimmed before the test, so a number made only of spaces counts
                // as blank.
                if (!p_processo.NrUnificado.Trim().Equals("") || !p_processo.NrProcesso.Trim().Equals(""))
                {
                    string txtComando = "SELECT D.Idaut, D.IdProcesso, P.Situacao, D.Encerrado, ";
                    // For origin 9, UltControle is the Codigo of the newest AcomProc row (the
                    // highest Idaut), taken as text whatever its content. Other origins use the
                    // same numeric maximum as baixarProcessos.
                    if (p_origem == 9)
                        txtComando += "(SELECT TOP(1) Codigo FROM AcomProc WHERE IdDesdProc = D.Idaut ORDER BY Idaut DESC) AS UltControle ";
                    else
                        txtComando += "(SELECT MAX(CAST(Codigo AS Int)) FROM AcomProc WHERE IdDesdProc = D.Idaut AND Origem <> 9 and ISNUMERIC(Codigo) > 0) AS UltControle ";
                    txtComando += "FROM DesdProc D LEFT OUTER JOIN Processos P ON P.Idaut = D.IdProcesso ";

                    List<SqlParameter> lstParametros = new List<SqlParameter>();
                    // When both numbers are filled, NrUnificado decides the match and NrProcesso
                    // is ignored.
                    if (!p_processo.NrUnificado.Trim().Equals(""))
                    {
                        // Dots and hyphens are removed from the stored number only. For example, a
                        // stored "0001234-56.2020.8.26.0100" is compared as
                        // "00012345620208260100", which matches that unpunctuated parameter or any
                        // part of it. A punctuated parameter can match only by exact equality.
                        txtComando += "WHERE (D.NrUnificado = @pNrUnificado OR REPLACE(REPLACE(D.NrUnificado, '.', ''), '-', '') LIKE '%' + @pNrUnificado + '%')";
                        lstParametros.Add(new SqlParameter("@pNrUnificado", p_processo.NrUnificado));
                    }
                    else
                    {
                        txtComando += "WHERE (D.NrProcesso = @pNrProcesso OR REPLACE(REPLACE(D.NrProcesso, '.', ''), '-', '') LIKE '%' + @pNrProcesso + '%')";
                        lstParametros.Add(new SqlParameter("@pNrProcesso", p_processo.NrProcesso));
                    }

                    DataTable tblProcesso = objConnManager.retornarTabela(txtComando, lstParametros, "DesdProc");

                    if (tblProcesso.Rows.Count > 0)
                    {
                        try
                        {
                            // Because the LIKE test can match several entries and the query has no
                            // ORDER BY, the row picked here is simply whichever one comes first.
                            DataRow drwProcesso = tblProcesso.Rows[0];
                            p_processo.Idaut = Conversores.Inteiro(drwProcesso["Idaut"].ToString());
                            p_processo.IdProcesso = Conversores.Inteiro(drwProcesso["IdProcesso"].ToString());
                            p_processo.UltControle = Conversores.Inteiro(drwProcesso["UltControle"].ToString());
                            // The entry counts as closed when the case Situacao is 1 or 2 or the
                            // entry's own Encerrado is 1. Null columns become empty strings, so
                            // they count as open.
                            p_processo.Encerrado = drwProcesso["Situacao"].ToString().Equals("1") || drwProcesso["Situacao"].ToString().Equals("2") || drwProcesso["Encerrado"].ToString().Equals("1");
                        }
                        catch (Exception ex)
                        {
                            // Fields assigned before the failing line keep their new values, and
                            // the exception text is stored in Erro.
                            p_processo.Erro = ex.ToString();
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                return;
            }
        }

        /// <summary>
        /// Returns true whenever the UPDATE runs without an exception, even when no row has that
        /// Idaut, and false on any exception. Writing UltImportacao keeps the entry out of
        /// baixarProcessos for the next twelve hours.
        /// </summary>
        public bool atualizaProcesso(int idaut, DateTime ultimaImportacao)
        {
            string txtComando = "UPDATE DesdProc SET UltImportacao = @pUltImportacao WHERE Idaut = @pIdaut";

            List<SqlParameter> lstParametros = new List<SqlParameter>();
            lstParametros.Add(new SqlParameter("@pIdaut", idaut));
            lstParametros.Add(new SqlParameter("@pUltImportacao", ultimaImportacao));

            try
            {
                objConnManager.retornarTabela(txtComando, lstParametros, "DesdProc");
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Lists cases whose entry has had no update in the last numeroDias days, for teams with
        /// Referencia1 equal to 1 and for cases with no team.
        /// </summary>
        public List<Processo> processosParados(int numeroDias)
        {
            //Selecionar os processos não encerrados e com situação ativa ou aguardando operacional onde a equipe marcada para acompanhar os processos parados e os processos sem andamentos há alguns dias, definidos na tela de parametros do Sisea
            string txtComando = "SELECT P.Idaut, C.Nome AS Cliente, D.NrProcesso, D.NrUnificado, T.Idaut AS IdEquipe, T.Descricao AS Equipe, L.NrPasta, P.Titulo, (SELECT MAX(Data) FROM Acomproc WHERE IdDesdProc = D.Idaut) AS UltAndam FROM DesdProc AS D LEFT OUTER JOIN Processos P ON P.Idaut = D.IdProcesso LEFT OUTER JOIN LitisCons AS L ON L.IdProcesso = P.Idaut AND L.Principal = 1 LEFT OUTER JOIN Contatos AS C ON C.IdPessoa = L.IdCliente LEFT OUTER JOIN TabelasC AS T ON T.Idaut = P.IdEquipe WHERE (P.Idaut IS NOT NULL) AND (D.Encerrado = 0 AND (P.Situacao = 0 OR P.Situacao = 3)) AND (T.Referencia1 = 1 OR T.Idaut IS NULL) AND L.Principal = 1 AND (T.Tipo = 'EP' OR T.Idaut IS NULL) AND (NOT D.Idaut IN (SELECT IdDesdProc from AcomProc WHERE Data >= (GETDATE() - @pNrDias))) ORDER BY T.Idaut, L.NrPasta";

            // GETDATE() - @pNrDias subtracts whole days. With 30 at noon, an entry is left out if
            // it has any update dated from noon thirty days ago onward.
            List<SqlParameter> lstParametros = new List<SqlParameter>();
            lstParametros.Add(new SqlParameter("@pNrDias", numeroDias));

            // Here Idaut is the Processos key (P.Idaut), not the DesdProc entry key that the other
            // queries return.
            DataTable tblProcessos = objConnManager.retornarTabela(txtComando, lstParametros, "Processo");
            List<Processo> lstProcessos = new List<Processo>();

            foreach (DataRow drwProcesso in tblProcessos.Rows)
            {
                Processo objProcesso = new Processo();
                // Idaut is converted outside the try block, so a failure here aborts the whole
                // call. The WHERE clause keeps P.Idaut non-null.
                objProcesso.Idaut = Convert.ToInt32(drwProcesso["Idaut"].ToString());
                try
                {
                    objProcesso.Cliente = drwProcesso["Cliente"].ToString();
                    objProcesso.NrProcesso = drwProcesso["NrProcesso"].ToString();
                    objProcesso.NrUnificado = drwProcesso["NrUnificado"].ToString();
                    // UltAndam is the latest update date on any row of the entry, or null when the
                    // entry has none.
                    objProcesso.UltAndam = Conversores.Data(drwProcesso["UltAndam"].ToString());
                    objProcesso.IdEquipe = Conversores.Inteiro(drwProcesso["IdEquipe"].ToString());
                    objProcesso.Equipe = drwProcesso["Equipe"].ToString();
                    objProcesso.NrPasta = drwProcesso["NrPasta"].ToString();
                    objProcesso.Titulo = drwProcesso["Titulo"].ToString();
                }
                catch (Exception ex)
                {
                    // The row is still added to the list, with the fields set before the failure
                    // and the error text.
                    objProcesso.Erro = "ERRO: " + ex.ToString();
                }
                lstProcessos.Add(objProcesso);
            }

            return lstProcessos;
        }

        /// <summary>
        /// Lists cases with updates since yesterday: imported updates (Origem not 0) by their own
        /// date, manual ones (Origem 0) by the audit insert time, each from midnight yesterday on
        /// (DATEADD(dd, -1, DATEDIFF(dd, 0, GETDATE()))). Rows are grouped into one case per
        /// entry, each with its updates.
        /// </summary>
        public List<Processo> processosComAndamentos()
        {
            //Selecionar os processos não encerrados, com situação ativa ou aguardando operacional, onde a equipe é autorizada a notificar alteração de equipe(sim/nao) e não encerrados físicamente(físico) e que possuam andamentos registrados no dia
            string txtComando = "SELECT D.Idaut, C.Nome AS Cliente, P.Titulo, L.NrPasta, D.NrUnificado, D.NrProcesso, AC.NrProcesso AS NrProcessoAcomp, T1.Idaut AS IdEquipe, T1.Descricao AS Equipe, AC.Data, AC.Historico, T.Descricao AS TipoAcomp, AC.Origem FROM AcomProc AC LEFT OUTER JOIN Auditoria A ON A.IdTabela = AC.Idaut AND A.Tabela = 'ACP' AND A.Operacao = 'I' LEFT OUTER JOIN DesdProc D ON D.Idaut = AC.IdDesdProc LEFT OUTER JOIN Processos P ON P.Idaut = D.IdProcesso LEFT OUTER JOIN LitisCons L ON L.IdProcesso = P.Idaut AND L.Principal = 1 LEFT OUTER JOIN Contatos C ON C.IdPessoa = L.IdCliente LEFT OUTER JOIN TabelasC T ON T.Idaut = AC.IdTpAcomp AND T.Tipo = 'AC' LEFT OUTER JOIN TabelasC AS T1 ON T1.Idaut = P.IdEquipe AND T1.Tipo = 'EP' WHERE ((AC.Data >= DATEADD(dd, -1, DATEDIFF(dd, 0, GETDATE())) AND AC.Origem <> 0) OR (A.DataHora >= DATEADD(dd, -1, DATEDIFF(dd, 0, GETDATE())) AND AC.Origem = 0)) AND (D.NotEEquipe = 1 OR D.NotEEquipe IS NULL) AND P.Idaut > 0 ORDER BY P.IdEquipe DESC, D.Idaut, AC.NrProcesso, AC.Data DESC";

            DataTable tblProcessos = objConnManager.retornarTabela(txtComando, "Processo");
            List<Processo> lstProcessos = new List<Processo>();

            // The value -1 means no case has been started yet, so the first row always opens a new
            // Processo.
            int idautatu = -1;
            Processo objProcessoAtu = new Processo();
            foreach (DataRow drwProcesso in tblProcessos.Rows)
            {
                Andamento objAndam = new Andamento();
                try
                {
                    int idautant = Conversores.Inteiro(drwProcesso["Idaut"].ToString());
                    // A new case starts whenever Idaut differs from the previous row's. This
                    // relies on the ORDER BY putting all rows of one entry next to each other. For
                    // example, rows with Idaut 5, 5, 8 give two cases, the first with two updates.
                    if (idautatu == -1 || idautatu != idautant)
                    {
                        if (idautant >= 0)
                        {
                            objProcessoAtu = new Processo();
                        }
                        idautatu = idautant;
                        objProcessoAtu.Idaut = idautant;
                        objProcessoAtu.Cliente = drwProcesso["Cliente"].ToString();
                        objProcessoAtu.Titulo = drwProcesso["Titulo"].ToString();
                        objProcessoAtu.NrUnificado = drwProcesso["NrUnificado"].ToString();
                        objProcessoAtu.NrProcesso = drwProcesso["NrProcesso"].ToString();
                        objProcessoAtu.IdEquipe = Conversores.Inteiro(drwProcesso["IdEquipe"].ToString());
                        objProcessoAtu.Equipe = drwProcesso["Equipe"].ToString();
                        objProcessoAtu.NrPasta = drwProcesso["NrPasta"].ToString();
                        // The case is added to the list at once, and later rows append their
                        // updates to it through this same reference.
                        lstProcessos.Add(objProcessoAtu);
                    }

                    objAndam.NrProcesso = drwProcesso["NrProcessoAcomp"].ToString();
                    objAndam.Data = Conversores.Data(drwProcesso["Data"].ToString());
                    objAndam.Historico = drwProcesso["Historico"].ToString();
                    objAndam.TipoAndamento = drwProcesso["TipoAcomp"].ToString();
                    objAndam.Origem = Conversores.Inteiro(drwProcesso["Origem"].ToString());
                    // Each row, including the one that opened the case, contributes one Andamento,
                    // in the query's descending date order.
                    objProcessoAtu.Andamentos.Add(objAndam);
                }
                catch (Exception ex)
                {
                    // If the failure happens before a new case is opened, such as in the Idaut
                    // conversion, the error is stored on the previous entry's case.
                    objProcessoAtu.Erro = "ERRO: " + ex.ToString();
                }
            }

            return lstProcessos;
        }

        /// <summary>
        /// Lists every entry whose FlagExportacao is not 2, with client, folder, action type,
        /// organ, court section and parties. IdPessoa takes the principal litigant's IdCliente.
        /// Tribunal here holds the organ's name, whereas baixarProcessos fills it with CodCNJ.
        /// </summary>
        public List<Processo> processosExportacao()
        {
            // selecionar os processos novos ou atualizados com informações complementares
            string txtComando = "SELECT D.Idaut, L.IdCliente, L.NrPasta, P.Titulo, D.NrProcesso, D.NrUnificado, T1.Descricao AS TpAcao, O.Nome As Orgao, S.Nome As Vara, D.Autor, D.PteContr AS Reu FROM DesdProc AS D LEFT OUTER JOIN Processos P ON P.Idaut = D.IdProcesso LEFT OUTER JOIN LitisCons AS L ON L.IdProcesso = P.Idaut AND L.Principal = 1 LEFT OUTER JOIN TabelasC AS T1 ON T1.Idaut = D.IdTpAcao LEFT OUTER JOIN SecoesOrg AS S ON S.Idaut = D.IdSecaoOrg LEFT OUTER JOIN Orgaos AS O ON O.Idaut = S.IdOrgao WHERE D.FlagExportacao <> 2 OR D.FlagExportacao IS NULL";

            DataTable tblProcessos = objConnManager.retornarTabela(txtComando, "DesdProc");
            List<Processo> lstProcessos = new List<Processo>();

            foreach (DataRow drwProcesso in tblProcessos.Rows)
            {
                Processo objProcesso = new Processo();
                // Idaut is the DesdProc key, the value AtualizaFlagExportacao expects. It is
                // converted outside the try block, so a failure here ends the call.
                objProcesso.Idaut = Convert.ToInt32(drwProcesso["Idaut"].ToString());
                try
                {
                    objProcesso.IdPessoa = Conversores.Inteiro(drwProcesso["IdCliente"].ToString());
                    objProcesso.NrProcesso = drwProcesso["NrProcesso"].ToString();
                    objProcesso.NrUnificado = drwProcesso["NrUnificado"].ToString();
                    objProcesso.NrPasta = drwProcesso["NrPasta"].ToString();
                    objProcesso.Titulo = drwProcesso["Titulo"].ToString();
                    objProcesso.TipoAcao = drwProcesso["TpAcao"].ToString();
                    objProcesso.Tribunal = drwProcesso["Orgao"].ToString();
                    objProcesso.Vara = drwProcesso["Vara"].ToString();
                    objProcesso.Autor = drwProcesso["Autor"].ToString();
                    objProcesso.Reu = drwProcesso["Reu"].ToString();
                }
                catch (Exception ex)
                {
                    // The entry is still added to the list, carrying the error text and any fields
                    // set before the failure.
                    objProcesso.Erro = "ERRO: " + ex.ToString();
                }
                lstProcessos.Add(objProcesso);
            }

            return lstProcessos;
        }

        /// <summary>
        /// The parameter is matched against DesdProc.Idaut, so it takes the Idaut from
        /// processosExportacao. Setting the flag to 2 removes the entry from that list. The return
        /// value follows the same rule as atualizaProcesso.
        /// </summary>
        public bool AtualizaFlagExportacao(int idProcesso)
        {
            string txtComando = "UPDATE DesdProc SET FlagExportacao = 2 WHERE Idaut = @pIdaut";

            List<SqlParameter> lstParametros = new List<SqlParameter>();
            lstParametros.Add(new SqlParameter("@pIdaut", idProcesso));

            try
            {
                objConnManager.retornarTabela(txtComando, lstParametros, "DesdProc");
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the entry's IdProcesso, or 0 when no row matches or the conversion throws.
        /// Exceptions from the query itself are not caught and reach the caller.
        /// </summary>
        public int BuscaIdCaso(int idDesdProc)
        {
            string txtComando = "SELECT IdProcesso FROM DesdProc WHERE Idaut = @pIdDesdProc";

            List<SqlParameter> lstParametros = new List<SqlParameter>();
            lstParametros.Add(new SqlParameter("@pIdDesdProc", idDesdProc));

            DataTable tblProcesso = objConnManager.retornarTabela(txtComando, lstParametros, "Processo");

            if (tblProcesso.Rows.Count > 0)
            {
                try
                {
                    DataRow drwProcesso = tblProcesso.Rows[0];
                    return Conversores.Inteiro(drwProcesso["IdProcesso"].ToString());
                }
                catch { return 0; }
            }
            else
                return 0;
        }
    }
}
