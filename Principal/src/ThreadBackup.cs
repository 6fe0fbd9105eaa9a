/*
 * Makes a full SQL Server backup of the connected database on a background thread started by the
 * constructor, using SMO with the server and login taken from the connection string. After a
 * successful backup it works out a rotating file name from the day count and saves the backup time
 * and counter. When TipoBackup is 0, CaminhoLocal then moves or copies the file to its final place
 * and reports to the web service. The documents folder can also be zipped.
 * Servidor.executandoBackup is true from construction until GravarBackup ends, and
 * Servidor.contBackup carries the rotation counter between runs.
 */
using System;
using System.Threading;
using System.Data;
using CamadaDados;
using CamadaMetadados;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using System.IO;
using Ionic.Zip;
using Principal.Sisea;

namespace Principal
{
	public class ThreadBackup
	{
        ConnectionManager cn = new ConnectionManager();
		private int diasBackup;

		private SiseaWS objSiseaWS = new SiseaWS();

        /// <summary>
        /// The working backup file is dirBackup/&lt;database&gt;_&lt;CodCliente&gt;.bak, before it
        /// is renamed or copied.
        /// </summary>
        string nomeArqAtual = "";
        private int tamanhoArqAtual = 0;
		string dbNome = "Sisea";
        /// <summary>
        /// This name is kept when diasBackup is 0, so each run reuses it.
        /// </summary>
        private string nomeArqFinal = "SiseaBackup.bak";
        private string pathAtual = "";
        /// <summary>
        /// CaminhoLocal reads this to choose between the error alert and the success message.
        /// </summary>
        string erro = "";
        private string pathArqFinal = "";
        /// <summary>
        /// Backslashes become the platform separator, so the path also works on systems that use
        /// "/".
        /// </summary>
        private string dirRaiz = "C:\\Sisea".Replace('\\', Path.DirectorySeparatorChar);
        private string dirBackup = "C:\\Sisea\\Backup".Replace('\\', Path.DirectorySeparatorChar);

        /// <summary>
        /// Set when the object is built, and sent as the alert timestamp.
        /// </summary>
        private DateTime agora = DateTime.Now;

		/// <summary>
		/// The counter and flag are set before the thread starts, so other code sees the backup as
		/// running at once.
		/// </summary>
		public ThreadBackup(int _diasBackup, int _contBackup)
		{
			this.diasBackup = _diasBackup;
            Servidor.contBackup = _contBackup;
            Servidor.executandoBackup = true;

            Thread ThBackup = new Thread(this.GravarBackup);
            ThBackup.Start();
		}

        #region Gerar Backup
        private void GravarBackup()
		{
            //===========================================
			//GERAR O BACKUP DO BANCO DE DADOS
            try
            {
                // If no row comes back, nothing is backed up, but the flag is still cleared at the
                // end.
                DataTable _dt = cn.retornarTabela("SELECT DB_Name() AS NomeDB", "NomeDB");
                if (_dt.Rows.Count > 0)
                {
                    DataRow _dr = _dt.Rows[0];  //Objeto de leitura (row)
                    dbNome = _dr["NomeDB"].ToString();
                    nomeArqAtual = dbNome + "_" + Servidor.parametro.CodCliente + ".bak";
                    pathAtual = Path.Combine(dirBackup, nomeArqAtual);

                    //Dados da conexão extraídos da string de conexão
                    string strConexao = ConnectionManager.strConnStr + ";";
                    // The ";" added above makes the last key end at a semicolon too. 12, 8 and 9
                    // are the lengths of "Data Source=", "User ID=" and "Password=". "Data
                    // Source=SRV;User ID=u;Password=p" gives server "SRV" and user "u".
                    int pos = strConexao.IndexOf("Data Source=");
                    string servidorSql = strConexao.Substring(pos + 12, strConexao.IndexOf(";", pos) - (pos + 12));
                    string usuario = "";
                    string senha = "";
                    pos = strConexao.IndexOf("User ID=");
                    ServerConnection conexao = null;
                    if (pos >= 0)
                    {
                        usuario = strConexao.Substring(pos + 8, strConexao.IndexOf(";", pos) - (pos + 8));
                        pos = strConexao.IndexOf("Password=");
                        if (pos >= 0)
                        {
                            senha = strConexao.Substring(pos + 9, strConexao.IndexOf(";", pos) - (pos + 9));
                        }
                        conexao = new ServerConnection(servidorSql, usuario, senha);
                    }
                    else
                    {
                        // Without "User ID=", the one-argument constructor is used, which logs in
                        // with Windows authentication.
                        conexao = new ServerConnection(servidorSql);
                    }
                    // 0 means no statement time limit. The SMO context is then given 65534 seconds
                    // for the long backup command.
                    conexao.StatementTimeout = 0;
                    Server servidorSmo = new Server(conexao);
                    servidorSmo.ConnectionContext.StatementTimeout = 65534;

                    // The backup runs only if the server knows a database by that name.
                    if (servidorSmo.Databases[dbNome] != null)
                    {
                        if (!System.IO.Directory.Exists(dirRaiz))
                        {
                            System.IO.Directory.CreateDirectory(dirRaiz);
                        }
                        if (!System.IO.Directory.Exists(dirBackup))
                        {
                            System.IO.Directory.CreateDirectory(dirBackup);
                        }
                        // An old working file is deleted so the new backup set is not appended to
                        // it.
                        if (File.Exists(pathAtual))
                        {
                            File.Delete(pathAtual);
                        }

                        Backup backup = new Backup();
                        backup.Action = BackupActionType.Database;
                        backup.BackupSetDescription = "Full backup of Sisea";
                        backup.BackupSetName = dbNome + "_BackupFull";
                        backup.Database = dbNome;
                        backup.Checksum = true;
                        BackupDeviceItem dispositivo = new BackupDeviceItem(pathAtual, DeviceType.File);
                        backup.Devices.Add(dispositivo);
                        backup.Incremental = false;
                        backup.LogTruncation = BackupTruncateLogType.TruncateOnly;
                        backup.RetainDays = 1;

                        try
                        {
                            backup.SqlBackup(servidorSmo);
                            ControleLog.GravaLog("Backup do DB-MSSQL do Sisea gerado com sucesso! Caminho: " + pathAtual, 1001);
                            FileInfo infoArq = new FileInfo(pathAtual);
                            // Size in whole megabytes of 1048576 bytes, so 5,500,000 bytes gives
                            // 5.
                            tamanhoArqAtual = Convert.ToInt32(infoArq.Length / 1048576L);

                            if (File.Exists(pathAtual))
                            {
                                //Rodízio dos arquivos de backup pela quantidade de dias
                                if (diasBackup > 0)
                                {
                                    // With diasBackup 7, the counter goes 5→6, 6→7, then 7→1. A
                                    // counter of 0 becomes 1. The name then looks like
                                    // "Sisea_3_de_7.bak".
                                    if (Servidor.contBackup + 1 == diasBackup)
                                        Servidor.contBackup = diasBackup;
                                    else if (Servidor.contBackup + 1 > diasBackup)
                                        Servidor.contBackup = 1;
                                    else
                                        Servidor.contBackup++;
                                    nomeArqFinal = dbNome + "_" + Servidor.contBackup + "_de_" + diasBackup + ".bak";
                                }
                                ControleLog.GravaLog("Nome final do arquivo de destinho: " + nomeArqFinal, 1001);

                                // The time and counter are saved so the next run continues the
                                // rotation.
                                Servidor.parametro.UltBackup = DateTime.Now;
                                DBParametro objDBParametro = new DBParametro();
                                objDBParametro.atualizarSiseaSrv(Servidor.parametro.UltBackup, Servidor.contBackup);

                                // With any other TipoBackup, the file stays at pathAtual under its
                                // working name.
                                if (Servidor.parametro.TipoBackup == 0)
                                {
                                    CaminhoLocal();
                                }
                            }

                            // The document zip is written to the same folder as the database copy
                            // (dirBackup when no destination is set, as in CaminhoLocal),
                            // overwriting DocsSisea.zip on every run.
                            if (Servidor.geraBackupDocsTxt.Equals("S"))
                            {
                                ControleLog.GravaLog("Gerando backup dos arquivos externos do Sisea.", 1011);
                                string destinoDocs = Servidor.caminhoBackupTxt.Trim().Equals("") ? dirBackup : Servidor.caminhoBackupTxt;
                                if (!System.IO.Directory.Exists(destinoDocs))
                                {
                                    System.IO.Directory.CreateDirectory(destinoDocs);
                                }
                                using (ZipFile zip = new ZipFile())
                                {
                                    // Zips the whole DirDocumentos folder.
                                    zip.AddDirectory(Servidor.parametro.DirDocumentos);
                                    zip.Comment = "Backup Docs Sisea - " + System.DateTime.Now.ToString("G");
                                    zip.Save(destinoDocs + "\\DocsSisea.zip");
                                }
                                ControleLog.GravaLog("Concluído backup dos arquivos externos do Sisea.", 1012);
                            }
                        }
                        catch (Exception erroBackup)
                        {
                            // Errors from the backup, the rename or the zip are only logged here,
                            // with the assembly version.
                            erro = "Erro: Ocorreu algum erro ao gerar backup do Sisea. | <i>SiseaSrv Vs. " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString() + "</i> | Detalhes: " + erroBackup.ToString();
                            ControleLog.GravaErro(erro, 20);
                        }
                    }
                }
            }
            catch (Exception objErro)
            {
                erro = "ERRO GERAL AO GERAR O BACKUP | <i>SiseaSrv Vs. " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString() + "</i> | Detalhes: " + objErro.ToString();
                ControleLog.GravaErro(erro, 20);
            }
            // Reached on every path, including both failure branches.
            Servidor.executandoBackup = false;
        }//fim da rotina: gravarBackup()
        #endregion
        #region + CaminhoLocal()
        //Copia o backup para o destino final e informa o resultado ao WebService
        private bool CaminhoLocal()
        {
            // Returns true only when an error alert was sent, and false in every other case.
            // caminhoDestino stays empty if the failure comes before it is set.
            string caminhoDestino = "";
            string backupRede = Servidor.caminhoBackupTxt;
            try
            {
                // With a destination folder set, the file is copied with overwrite and the working
                // file is kept. Otherwise it is moved and renamed inside dirBackup.
                if (!backupRede.Trim().Equals(""))
                {
                    ControleLog.GravaLog("Iniciando cópia do arquivo para o destino final que é: " + backupRede + "\\" + nomeArqFinal, 1001);
                    if (!Directory.Exists(backupRede))
                    {
                        Directory.CreateDirectory(backupRede);
                    }
                    caminhoDestino = backupRede + @"\" + nomeArqFinal;

                    File.Copy(pathAtual, caminhoDestino, true);
                }
                else
                {
                    caminhoDestino = dirBackup + @"\" + nomeArqFinal;
                    // File.Move fails if the target exists, so a file left under the same rotation
                    // or default name by an earlier run is removed first.
                    if (File.Exists(caminhoDestino))
                        File.Delete(caminhoDestino);
                    File.Move(pathAtual, caminhoDestino);
                }
                ControleLog.GravaLog("Backup copiado para: " + caminhoDestino, 1001);
            }
            catch (Exception objErro)
            {
                erro = "Erro: Ocorreu algum erro ao copiar o arquivo de backup do Sisea. | <i>SiseaSrv Vs. " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString() + "</i> | Origem: " + pathAtual + " - Destino: " + caminhoDestino + " (" + tamanhoArqAtual + " MB) | Detalhes: " + objErro.ToString();
                ControleLog.GravaErro(erro, 20);
            }
            try
            {
                // This message is built even after a failure, but it is sent only when erro is
                // empty.
                string mensagem = "Backup do banco de dados do sistema Sisea gerado com sucesso.  O mesmo foi gravado no seguinte caminho: \"" + caminhoDestino + "\". Tamanho original: " + tamanhoArqAtual + " MB | <i>SiseaSrv Vs. " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString() + "</i>";
                objSiseaWS.Timeout = 120000;
                // An error is sent at most once per calendar day. On later runs the same day an
                // error sends nothing; the success message goes out only when erro is empty.
                if (!erro.Trim().Equals("") && Servidor.DataHoraAlertaBackup.Date < DateTime.Now.Date)
                {
                    objSiseaWS.AlertaBackup(Servidor.parametro.CodCliente.ToString(), erro, agora.ToString(), "Information");
                    Servidor.DataHoraAlertaBackup = DateTime.Now;
                    return true;
                }
                if (erro.Trim().Equals(""))
                    objSiseaWS.AlertaBackup(Servidor.parametro.CodCliente.ToString(), mensagem, agora.ToString(), "Information");
                return false;
            }
            catch (Exception erroWS)
            {
                ControleLog.GravaErro("Erro ao acessar o WebService para informar sobre o backup. Detalhes: " + erroWS.ToString(), 43);
                return false;
            }
        }
        #endregion
    }//end-of: classe ThreadBackup
}//end-of: Principal
