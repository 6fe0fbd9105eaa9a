/*
 * Reads and writes Calendario entries and the Atividades or Tarefas rows they point to, producing
 * Calendario objects for reminder and agenda e-mails. Each Calendario row refers through IdEvento
 * to an activity (TipoEvento 'A') or a task (TipoEvento 'T'), so the reading queries join both
 * tables and take subject and notes from whichever matched. VerificaLembretes and BuscaLembretes
 * share one pending-reminder filter, and descartar stamps EnvioEmail so a handled reminder falls
 * out of it. Rows with no usable address are dropped in code, and per-row conversion errors travel
 * inside the returned object's Assunto. IncluirCompromisso writes an activity first and then the
 * Calendario row linking to it.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using CamadaMetadados;

namespace CamadaDados
{
    public class DBCalendario
    {
        private ConnectionManager objConnManager = new ConnectionManager();

        /// <summary>
        /// Returns true when at least one reminder matches the same conditions BuscaLembretes uses,
        /// without its Atribuido option. Those conditions are: Lembrete above 1, ProximoAviso
        /// already reached, EnvioEmail null or equal to the fixed value in the query, the user not
        /// suppressing alerts, and the contact having an e-mail. Any exception also yields false,
        /// so a failed query looks the same as having nothing to send.
        /// </summary>
        public bool VerificaLembretes()
        {
            try
            {
                string strComm = "SELECT COUNT(*) FROM Calendario C " +
                "LEFT OUTER JOIN Usuarios U ON U.Idaut = C.IdUsuario LEFT OUTER JOIN Contatos CO ON CO.Idaut = U.IdContato " +
                "WHERE(C.Lembrete > 1) AND C.ProximoAviso <= GETDATE() AND(C.EnvioEmail IS NULL OR C.EnvioEmail = '1900-01-01') " +
                "AND(U.InibeAlertas IS NULL OR U.InibeAlertas = 0) AND(CO.Email <> '' OR CO.EmailP <> '')";

                DataTable objDT = objConnManager.retornarTabela(strComm, null, "Calendario");
                // COUNT(*) always produces one row, so the Rows.Count test only guards against an
                // empty table; the count is parsed with Conversores.Inteiro before being compared
                // with zero.
                if (objDT.Rows.Count > 0 && Conversores.Inteiro(objDT.Rows[0][0].ToString()) > 0)
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
        
        /// <summary>
        /// Returns the reminders that are due now. When alertaCompr trims to "1", only entries with
        /// Atribuido = 1 are included; any other text includes all of them, and a null argument
        /// throws at Trim. Results are ordered by the activity id, and task rows carry a null
        /// A.Idaut.
        /// </summary>
        public List<Calendario> BuscaLembretes(string alertaCompr)
        {
            // Both LEFT JOINs onto Atividades and Tarefas include the TipoEvento test, so per row
            // at most one of them matches and the other's columns are null. Every join hanging off
            // A (process, client, company, creator, assignee) is therefore null for task rows.
            // EmailContato takes the activity contact's Email unless it is blank after RTRIM, and
            // EmailP otherwise.
            string strComm = "SELECT C.Idaut, A.Idaut AS IdAtividade, A.Subject AS AssuntoA, A.Notes AS NotasA, A.StartDate AS DataA, A.StartTime AS HoraA, A.IdPessoa, A.IdProcesso, A.IdDesdProc, " +
                "T.Subject AS AssuntoT, T.Notes AS NotesT, C.IdUsuario, C.TipoEvento, C.ProximoAviso, C.Lembrete AS TipoAlerta, CO.Nome AS Destinatario, CO.Email, CO.EmailP, E.Razao_Soc AS Empresa, " +
                "CL.Nome AS Cliente, L.NrPasta, P.Titulo, D.NrUnificado, D.NrProcesso, D.Autor, D.PteContr AS Reu, (CASE WHEN RTRIM(CC.Email) = '' THEN CC.EmailP ELSE CC.Email END) AS EmailContato, " +
                "UU.Id AS Criador, UA.ID AS NomeAtribuido " +
                "FROM Calendario C LEFT OUTER JOIN Usuarios U ON U.Idaut = C.IdUsuario LEFT OUTER JOIN Contatos CO ON CO.Idaut = U.IdContato " +
                "LEFT OUTER JOIN Atividades A ON(A.Idaut = C.IdEvento AND C.TipoEvento = 'A') " +
                "LEFT OUTER JOIN Tarefas T ON(T.Idaut = C.IdEvento AND C.TipoEvento = 'T') " +
                "LEFT OUTER JOIN Usuarios UA ON UA.Idaut = A.IdUsuAtribuido LEFT OUTER JOIN DesdProc D ON D.Idaut = A.IdDesdProc LEFT OUTER JOIN Processos P ON P.Idaut = A.IdProcesso LEFT OUTER JOIN LitisCons L ON L.IdProcesso = A.IdProcesso AND L.Principal = 1 " +
                "LEFT OUTER JOIN Contatos CL ON CL.IdPessoa = A.IdPessoa LEFT OUTER JOIN Pessoas PE ON PE.Idaut = A.IdPessoa LEFT OUTER JOIN Empresas E ON E.Idaut = PE.IdEmpresa LEFT OUTER JOIN Contatos CC ON CC.Idaut = A.ContactId " +
                "LEFT OUTER JOIN Usuarios UU ON UU.Idaut = A.CreatedBy " +
                "WHERE(C.Lembrete > 1) AND C.ProximoAviso <= GETDATE() AND(C.EnvioEmail IS NULL OR C.EnvioEmail = '1900-01-01') " +
                             "AND(U.InibeAlertas IS NULL OR U.InibeAlertas = 0) AND(CO.Email <> '' OR CO.EmailP <> '') ";
            // This filter is appended before ORDER BY, so any new condition must also go before it.
            if (alertaCompr.Trim().Equals("1"))
            {
                strComm = strComm + "AND C.Atribuido = 1 ";
            }
            strComm = strComm + "ORDER BY A.Idaut";

            DataTable objDT = objConnManager.retornarTabela(strComm, null, "Calendario");
            List<Calendario> objLembretes = new List<Calendario>();

            foreach (DataRow objDR in objDT.Rows)
            {
                Calendario objLembrete = new Calendario();
                // Idaut is read before the try, so even an entry that fails later keeps its id and
                // can still be passed to descartar.
                objLembrete.Idaut = Conversores.Inteiro(objDR["Idaut"].ToString());
                try
                {
                    objLembrete.IdPessoa = Conversores.Inteiro(objDR["IdPessoa"].ToString());
                    objLembrete.IdProcesso = Conversores.Inteiro(objDR["IdProcesso"].ToString());
                    objLembrete.IdDesdProc = Conversores.Inteiro(objDR["IdDesdProc"].ToString());
                    objLembrete.NomeAtribuido = objDR["NomeAtribuido"].ToString();
                    objLembrete.IdAtividade = Conversores.Inteiro(objDR["IdAtividade"].ToString());
                    objLembrete.IdUsuario = Conversores.Inteiro(objDR["IdUsuario"].ToString());
                    objLembrete.TipoAlerta = Conversores.Inteiro(objDR["TipoAlerta"].ToString());
                    objLembrete.ProximoAviso = Conversores.Data(objDR["ProximoAviso"].ToString());
                    DateTime dtAux;
                    // object.Equals compares the boxed column value with the string "A"; a DBNull
                    // TipoEvento fails the test and is handled as a task.
                    if (objDR["TipoEvento"].Equals("A"))
                    {
                        // For activities, DataHora is StartDate with the Conversores.Minuto result
                        // added as minutes; a result of 90, for instance, moves the date forward
                        // by one hour and thirty minutes.
                        dtAux = Conversores.Data(objDR["DataA"].ToString());
                        dtAux = dtAux.AddMinutes(Conversores.Minuto(objDR["HoraA"].ToString()));
                        objLembrete.Assunto = objDR["AssuntoA"].ToString();
                        objLembrete.Notas = objDR["NotasA"].ToString();
                    }
                    else
                    {
                        // Task rows have no start time in this query, so their DataHora is the
                        // ProximoAviso moment.
                        dtAux = objLembrete.ProximoAviso;
                        objLembrete.Assunto = objDR["AssuntoT"].ToString();
                        objLembrete.Notas = objDR["NotesT"].ToString();
                    }
                    objLembrete.DataHora = dtAux;
                    objLembrete.Empresa = objDR["Empresa"].ToString();
                    objLembrete.Cliente = objDR["Cliente"].ToString();
                    objLembrete.NrPasta = objDR["NrPasta"].ToString();
                    objLembrete.Titulo = objDR["Titulo"].ToString();
                    objLembrete.NrUnificado = objDR["NrUnificado"].ToString();
                    objLembrete.NrProcesso = objDR["NrProcesso"].ToString();
                    objLembrete.Autor = objDR["Autor"].ToString();
                    objLembrete.Reu = objDR["Reu"].ToString();
                    objLembrete.Criador = objDR["Criador"].ToString();
                    objLembrete.EmailContato = objDR["EmailContato"].ToString();
                    objLembrete.Destinatario = objDR["Destinatario"].ToString();
                    // Email is preferred over EmailP, and the chosen one is trimmed. When both are
                    // blank after Trim, continue skips the Add below. An address made only of
                    // spaces, for example, passes the SQL filter but is dropped here, and its
                    // EnvioEmail stays unset.
                    if (!objDR["Email"].ToString().Trim().Equals(""))
                    {
                        objLembrete.Email = objDR["Email"].ToString().TrimStart().TrimEnd();
                    }
                    else if (!objDR["EmailP"].ToString().Trim().Equals(""))
                    {
                        objLembrete.Email = objDR["EmailP"].ToString().TrimStart().TrimEnd();
                    }
                    else
                        continue;

                }
                catch (Exception e)
                {
                    // On a conversion failure the entry is still added, with Assunto replaced by
                    // "ERRO: " and the exception text. Fields after the failing one keep their
                    // defaults.
                    objLembrete.Assunto = "ERRO: " + e.ToString();
                }
                objLembretes.Add(objLembrete);
            }
            return objLembretes;
        }

        /// <summary>
        /// Marks one reminder as handled by setting EnvioEmail to the server's current time, which
        /// removes it from the pending filter of VerificaLembretes and BuscaLembretes. Returns true
        /// only when executarComando returns a value above zero.
        /// </summary>
        public bool descartar(int idaut)
        {
            string strComm = "UPDATE Calendario SET EnvioEmail = GETDATE()WHERE Idaut = @pIdaut";
            List<SqlParameter> lstParametros = new List<SqlParameter>();
            lstParametros.Add(new SqlParameter("@pIdaut", idaut));

            return (objConnManager.executarComando(strComm, lstParametros) > 0);
        }

        /// <summary>
        /// Lists open activities (Status 0 or null) for users who allow alerts and whose contact
        /// has an e-mail. It covers today when modo is anything but 2, and a seven-day window when
        /// modo is 2. Rows are sorted by recipient contact and then start time, so each recipient's
        /// items come out together in time order. IdUsuario here holds the contact's Idaut
        /// (CO.Idaut), not the Calendario user id.
        /// </summary>
        public List<Calendario> BuscaCompromissos(int modo)
        {
            // The CASE turns the activity's numeric Modo into a label; any value outside 0 to 3,
            // including the null of a row without an activity, becomes 'Atv. Externa'. Both date
            // filters appended below compare A.StartDate, so a row needs a non-null activity
            // StartDate to be returned.
            string strComm = "SELECT C.Idaut, CO.Idaut AS IdUsuario, C.TipoEvento, CO2.Nome AS Criador, CO.Nome AS Destinatario, CO.Email, CO.EmailP, CL.Nome AS Cliente, L.NrPasta, P.Titulo, D.NrUnificado, D.NrProcesso, D.Autor, D.PteContr AS Reu, A.Subject AS AssuntoA, A.Notes AS NotasA, " + 
                "A.StartDate AS DataA, A.StartTime AS HoraA, T.Subject AS AssuntoT, T.Notes AS NotesT, (CASE WHEN A.Modo = 0 THEN 'Normal' WHEN A.Modo = 1 THEN 'Particular' WHEN A.Modo = 2 THEN 'Providência' WHEN A.Modo = 3 THEN 'Prazo' ELSE 'Atv. Externa' END) AS Modo, TC.Descricao AS Tipo " +
                "FROM Calendario C LEFT OUTER JOIN Atividades A ON (A.Idaut = C.IdEvento AND C.TipoEvento = 'A') LEFT OUTER JOIN Tarefas T ON (T.Idaut = C.IdEvento AND C.TipoEvento = 'T') and C.EnvioEmail IS NULL " + 
                "LEFT OUTER JOIN Usuarios U ON U.Idaut = C.IdUsuario LEFT OUTER JOIN Contatos CO ON CO.Idaut = U.IdContato LEFT OUTER JOIN Usuarios U2 ON U2.Idaut = A.CreatedBy LEFT OUTER JOIN Contatos CO2 ON CO2.Idaut = U2.IdContato " +
                "LEFT OUTER JOIN DesdProc D ON D.Idaut = A.IdDesdProc LEFT OUTER JOIN Processos P ON P.Idaut = A.IdProcesso LEFT OUTER JOIN LitisCons L ON L.IdProcesso = A.IdProcesso AND L.Principal = 1 " + 
                "LEFT OUTER JOIN Contatos CL ON CL.IdPessoa = A.IdPessoa LEFT OUTER JOIN TabelasC TC ON TC.Idaut = A.IdTipoCompr " +
                "WHERE (U.InibeAlertas IS NULL OR U.InibeAlertas = 0) AND (A.Status = 0 OR A.Status IS NULL) AND (CO.Email <> '' OR CO.EmailP <> '') ";
            if (modo == 2)
            {
                // DATEDIFF(dd, 0, GETDATE()) counts whole days since the base date, and DATEADD
                // adds back 0 or 6 days, giving today's midnight and midnight six days later. If
                // today is a Monday, the range runs from Monday 00:00 to the following Sunday
                // 00:00 inclusive.
                strComm = strComm + "AND (A.StartDate >= DATEADD(dd, 0, DATEDIFF(dd, 0, GETDATE())) AND A.StartDate <= DATEADD(dd, 6, DATEDIFF(dd, 0, GETDATE()))) ";
            }
            else
            {
                // Comparing day, month and year separately matches any StartDate on the server's
                // current calendar date, whatever its time part.
                strComm = strComm + "AND DAY(A.StartDate) = DAY(GETDATE()) AND MONTH(A.StartDate) = MONTH(GETDATE()) AND YEAR(A.StartDate) = YEAR(GETDATE()) ";
            }
            strComm = strComm + "ORDER BY CO.Idaut, A.StartTime";

            DataTable objDT = objConnManager.retornarTabela(strComm, null, "Calendario");
            List<Calendario> objCompromissos = new List<Calendario>();

            foreach (DataRow objDR in objDT.Rows)
            {
                Calendario objCompromisso = new Calendario();
                // As in BuscaLembretes, Idaut and IdUsuario are set before the try, so an entry
                // that fails later still carries both ids.
                objCompromisso.Idaut = Conversores.Inteiro(objDR["Idaut"].ToString());
                objCompromisso.IdUsuario = Conversores.Inteiro(objDR["IdUsuario"].ToString());
                try
                {
                    if (objDR["TipoEvento"].Equals("A"))
                    {
                        objCompromisso.Assunto = objDR["AssuntoA"].ToString();
                        objCompromisso.Notas = objDR["NotasA"].ToString();
                    }
                    else
                    {
                        objCompromisso.Assunto = objDR["AssuntoT"].ToString();
                        objCompromisso.Notas = objDR["NotesT"].ToString();
                    }
                    objCompromisso.DataHora = Conversores.Data(objDR["DataA"].ToString());
                    // Hora keeps the raw StartTime text; BuscaLembretes instead folds the time
                    // into DataHora.
                    objCompromisso.Hora = objDR["HoraA"].ToString();
                    
                    objCompromisso.Cliente = objDR["Cliente"].ToString();
                    objCompromisso.NrPasta = objDR["NrPasta"].ToString();
                    objCompromisso.Titulo = objDR["Titulo"].ToString();
                    objCompromisso.NrUnificado = objDR["NrUnificado"].ToString();
                    objCompromisso.NrProcesso = objDR["NrProcesso"].ToString();
                    objCompromisso.Autor = objDR["Autor"].ToString();
                    objCompromisso.Reu = objDR["Reu"].ToString();
                    objCompromisso.Criador = objDR["Criador"].ToString();
                    objCompromisso.Destinatario = objDR["Destinatario"].ToString();
                    // Same address rule as BuscaLembretes. Modo and Tipo are assigned only after
                    // this check, so rows skipped by continue never reach them.
                    if (!objDR["Email"].ToString().Trim().Equals(""))
                    {
                        objCompromisso.Email = objDR["Email"].ToString().TrimStart().TrimEnd();
                    }
                    else if (!objDR["EmailP"].ToString().Trim().Equals(""))
                    {
                        objCompromisso.Email = objDR["EmailP"].ToString().TrimStart().TrimEnd();
                    }
                    else
                        continue;
                    objCompromisso.Modo = objDR["Modo"].ToString();
                    objCompromisso.Tipo = objDR["Tipo"].ToString();
                }
                catch (Exception e)
                {
                    objCompromisso.Assunto = "ERRO: " + e.ToString();
                }
                objCompromissos.Add(objCompromisso);
            }
            return objCompromissos;
        }

        /// <summary>
        /// Finds open activities created during the previous calendar day whose Subject matches the
        /// LIKE pattern texto, on processes with IdEquipe above zero, ordered by team. texto is
        /// passed unchanged, so the caller supplies any wildcards: "%audiência%" matches subjects
        /// containing that word, while a pattern without % needs an exact match. Unlike
        /// BuscaCompromissos, the SQL here does not check InibeAlertas or the presence of an
        /// e-mail.
        /// </summary>
        public List<Calendario> CompPossivelAudiencia(string texto)
        {
            // The CreatedOn range runs from yesterday's midnight (DATEADD with -1) inclusive to
            // today's midnight exclusive, so only activities created yesterday qualify. P.IdEquipe
            // > 0 also excludes activities with no process, because a NULL comparison is not true.
            string strComm = "SELECT C.Idaut, CO.Idaut AS IdUsuario, P.IdEquipe, C.TipoEvento, CO2.Nome AS Criador, CO.Nome AS Destinatario, CO.Email, CO.EmailP, CL.Nome AS Cliente, L.NrPasta, P.Titulo, D.NrUnificado, D.NrProcesso, D.Autor, D.PteContr AS Reu, A.Subject AS AssuntoA, A.Notes AS NotasA, " +
                "A.StartDate AS DataA, A.StartTime AS HoraA, T.Subject AS AssuntoT, T.Notes AS NotesT, (CASE WHEN A.Modo = 0 THEN 'Normal' WHEN A.Modo = 1 THEN 'Particular' WHEN A.Modo = 2 THEN 'Providência' WHEN A.Modo = 3 THEN 'Prazo' ELSE 'Atv. Externa' END) AS Modo, TC.Descricao AS Tipo " +
                "FROM Calendario C LEFT OUTER JOIN Atividades A ON (A.Idaut = C.IdEvento AND C.TipoEvento = 'A') LEFT OUTER JOIN Tarefas T ON (T.Idaut = C.IdEvento AND C.TipoEvento = 'T') and C.EnvioEmail IS NULL " +
                "LEFT OUTER JOIN Usuarios U ON U.Idaut = C.IdUsuario LEFT OUTER JOIN Contatos CO ON CO.Idaut = U.IdContato LEFT OUTER JOIN Usuarios U2 ON U2.Idaut = A.CreatedBy LEFT OUTER JOIN Contatos CO2 ON CO2.Idaut = U2.IdContato " +
                "LEFT OUTER JOIN DesdProc D ON D.Idaut = A.IdDesdProc LEFT OUTER JOIN Processos P ON P.Idaut = A.IdProcesso LEFT OUTER JOIN LitisCons L ON L.IdProcesso = A.IdProcesso AND L.Principal = 1 " +
                "LEFT OUTER JOIN Contatos CL ON CL.IdPessoa = A.IdPessoa LEFT OUTER JOIN TabelasC TC ON TC.Idaut = A.IdTipoCompr " +
                "WHERE (A.Status = 0 OR A.Status IS NULL) " +
                "AND A.CreatedOn >= DATEADD(dd, -1, DATEDIFF(dd, 0, GETDATE())) AND A.CreatedOn < DATEADD(dd, 0, DATEDIFF(dd, 0, GETDATE())) " + 
                "AND P.IdEquipe > 0 AND A.Subject LIKE @pTexto ";
            strComm = strComm + "ORDER BY P.IdEquipe";
            
            List<SqlParameter> lstParametros = new List<SqlParameter>();
            lstParametros.Add(new SqlParameter("@pTexto", texto));

            DataTable objDT = objConnManager.retornarTabela(strComm, lstParametros, "Calendario");
            List<Calendario> objCompromissos = new List<Calendario>();

            foreach (DataRow objDR in objDT.Rows)
            {
                Calendario objCompromisso = new Calendario();
                objCompromisso.Idaut = Conversores.Inteiro(objDR["Idaut"].ToString());
                objCompromisso.IdUsuario = Conversores.Inteiro(objDR["IdUsuario"].ToString());
                try
                {
                    if (objDR["TipoEvento"].Equals("A"))
                    {
                        objCompromisso.Assunto = objDR["AssuntoA"].ToString();
                        objCompromisso.Notas = objDR["NotasA"].ToString();
                    }
                    else
                    {
                        objCompromisso.Assunto = objDR["AssuntoT"].ToString();
                        objCompromisso.Notas = objDR["NotesT"].ToString();
                    }
                    objCompromisso.DataHora = Conversores.Data(objDR["DataA"].ToString());
                    objCompromisso.Hora = objDR["HoraA"].ToString();

                    objCompromisso.Cliente = objDR["Cliente"].ToString();
                    objCompromisso.NrPasta = objDR["NrPasta"].ToString();
                    objCompromisso.Titulo = objDR["Titulo"].ToString();
                    objCompromisso.NrUnificado = objDR["NrUnificado"].ToString();
                    objCompromisso.NrProcesso = objDR["NrProcesso"].ToString();
                    objCompromisso.Autor = objDR["Autor"].ToString();
                    objCompromisso.Reu = objDR["Reu"].ToString();
                    objCompromisso.Criador = objDR["Criador"].ToString();
                    objCompromisso.Destinatario = objDR["Destinatario"].ToString();
                    if (!objDR["Email"].ToString().Trim().Equals(""))
                    {
                        objCompromisso.Email = objDR["Email"].ToString().TrimStart().TrimEnd();
                    }
                    else if (!objDR["EmailP"].ToString().Trim().Equals(""))
                    {
                        objCompromisso.Email = objDR["EmailP"].ToString().TrimStart().TrimEnd();
                    }
                    else
                        continue;
                    objCompromisso.Modo = objDR["Modo"].ToString();
                    objCompromisso.Tipo = objDR["Tipo"].ToString();
                    
                    // IdEquipe is read last inside the try, so it keeps its default when any
                    // earlier field throws.
                    objCompromisso.IdEquipe = Conversores.Inteiro(objDR["IdEquipe"].ToString());
                }
                catch (Exception e)
                {
                    objCompromisso.Assunto = "ERRO: " + e.ToString();
                }
                objCompromissos.Add(objCompromisso);
            }
            return objCompromissos;
        }

        public void IncluirCompromisso(Calendario objCalendario)
        {
            try
            {
                string strComm = "INSERT INTO Atividades(Modo,CreatedOn,CreatedBy,Subject,Contact,ContactId,BackColor,FontColor, " +
                "FontStyle,FontSize,Priority,Notes,Reminder,ReminderTime,ReminderDate,Status, IdPessoa,IdDesdProc,IdProcesso,IdTipoCompr," +
                "EntryId,FlagTransf,StartDate,ShowTimeAs,EndDate, Location,AlarmLeadIndex,AllDay,StartTime,EndTime,TpOrigem,IdOrigem) VALUES(@pModo,@pCreatedOn,@pCreatedBy,@pSubject,@pContact,@pContactId,@pBackColor,@pFontColor, " +
                "@pFontStyle,@pFontSize,@pPriority,@pNotes,@pReminder,@pReminderTime,@pReminderDate,@pStatus, " +
                "@pIdPessoa,@pIdDesdProc,@pIdProcesso,@pIdTipoCompr,@pEntryId,@pFlagTransf,@pStartDate,@pShowTimeAs,@pEndDate, " +
                "@pLocation,@pAlarmLeadIndex,@pAllDay,@pStartTime,@pEndTime,@pTpOrigem,@pIdOrigem) SELECT @@Identity";

                List<SqlParameter> lstParametros = new List<SqlParameter>();
                lstParametros.Add(new SqlParameter("@pModo", objCalendario.Modo));
                lstParametros.Add(new SqlParameter("@pCreatedOn", objCalendario.CreatedOn));
                lstParametros.Add(new SqlParameter("@pCreatedBy", objCalendario.CreatedBy));
                lstParametros.Add(new SqlParameter("@pSubject", objCalendario.Assunto));
                lstParametros.Add(new SqlParameter("@pContact", objCalendario.Contact));
                lstParametros.Add(new SqlParameter("@pContactId", objCalendario.ContactId));
                lstParametros.Add(new SqlParameter("@pBackColor", objCalendario.BackColor));
                lstParametros.Add(new SqlParameter("@pFontColor", objCalendario.FontColor));
                lstParametros.Add(new SqlParameter("@pFontStyle", objCalendario.FontStyle));
                lstParametros.Add(new SqlParameter("@pFontSize", objCalendario.FontSize));
                lstParametros.Add(new SqlParameter("@pPriority", objCalendario.Priority));
                lstParametros.Add(new SqlParameter("@pNotes", objCalendario.Notas));
                lstParametros.Add(new SqlParameter("@pReminder", objCalendario.Reminder));
                lstParametros.Add(new SqlParameter("@pReminderTime", objCalendario.ReminderTime));
                lstParametros.Add(new SqlParameter("@pReminderDate", objCalendario.ReminderDate));
                lstParametros.Add(new SqlParameter("@pStatus", objCalendario.Status));
                lstParametros.Add(new SqlParameter("@pIdPessoa", objCalendario.IdPessoa));
                lstParametros.Add(new SqlParameter("@pIdDesdProc", objCalendario.IdDesdProc));
                lstParametros.Add(new SqlParameter("@pIdProcesso", objCalendario.IdProcesso));
                lstParametros.Add(new SqlParameter("@pIdTipoCompr", objCalendario.IdTipoCompr));
                lstParametros.Add(new SqlParameter("@pEntryId", objCalendario.EntryId));
                lstParametros.Add(new SqlParameter("@pFlagTransf", objCalendario.FlagTransf));
                lstParametros.Add(new SqlParameter("@pStartDate", objCalendario.StartDate));
                lstParametros.Add(new SqlParameter("@pShowTimeAs", objCalendario.ShowTimeAs));
                lstParametros.Add(new SqlParameter("@pEndDate", objCalendario.EndDate));
                lstParametros.Add(new SqlParameter("@pLocation", objCalendario.Location));
                lstParametros.Add(new SqlParameter("@pAlarmLeadIndex", objCalendario.AlarmLeadIndex));
                lstParametros.Add(new SqlParameter("@pAllDay", objCalendario.AllDay));
                lstParametros.Add(new SqlParameter("@pStartTime", objCalendario.StartTime));
                lstParametros.Add(new SqlParameter("@pEndTime", objCalendario.EndTime));
                lstParametros.Add(new SqlParameter("@pTpOrigem", objCalendario.TpOrigem));
                lstParametros.Add(new SqlParameter("@pIdOrigem", objCalendario.IdOrigem));

                DataTable dtbDados = objConnManager.retornarTabela(strComm, lstParametros, "Atividades");
                
                // An empty result makes Rows[0] throw, which reaches the caller through the
                // rethrow.
                DataRow drwDados = dtbDados.Rows[0];

                int codigo = Convert.ToInt32(drwDados[0].ToString());
                if(codigo > 0)
                {
                    string strComm2 = "INSERT INTO Calendario(IdUsuario,TipoEvento,IdEvento,Atribuido,Lembrete,DireitosUsu,Concluido) " +
                        "VALUES(@pIdUsuario,@pTipoEvento,@pIdEvento,@pAtribuido,@pLembrete,@pDireitosUsu,@pConcluido) SELECT @@Identity";

                    List<SqlParameter> lstParametros2 = new List<SqlParameter>();
                    lstParametros2.Add(new SqlParameter("@pIdUsuario", objCalendario.IdUsuario));
                    lstParametros2.Add(new SqlParameter("@pTipoEvento", objCalendario.TipoEvento));
                    lstParametros2.Add(new SqlParameter("@pIdEvento", codigo));
                    lstParametros2.Add(new SqlParameter("@pAtribuido", objCalendario.Atribuido));
                    lstParametros2.Add(new SqlParameter("@pLembrete", objCalendario.Lembrete));
                    lstParametros2.Add(new SqlParameter("@pDireitosUsu", objCalendario.DireitosUsu));
                    lstParametros2.Add(new SqlParameter("@pConcluido", objCalendario.Concluido));

                    dtbDados = objConnManager.retornarTabela(strComm2, lstParametros2, "Calendario");
                }

            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
