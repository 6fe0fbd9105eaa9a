// Stand-in for SQL Server Management Objects (SMO: Microsoft.SqlServer.Management.Common and .Smo), with only the
// members ThreadBackup.cs calls. It talks to the server through System.Data.SqlClient instead of the SMO object model,
// and declares no ConnectionManager (SMO's would clash with CamadaDados.ConnectionManager in ThreadBackup.cs).
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Microsoft.SqlServer.Management.Common;

namespace Microsoft.SqlServer.Management.Common
{
    /// <summary>Server, login and password of a SQL Server; without a login, integrated security.</summary>
    public class ServerConnection
    {
        private string servidor;
        private string usuario;
        private string senha;

        public ServerConnection(string serverInstance)
        {
            servidor = serverInstance;
        }

        public ServerConnection(string serverInstance, string login, string password)
        {
            servidor = serverInstance;
            usuario = login;
            senha = password;
        }

        /// <summary>Seconds a statement may run; 0 means no limit.</summary>
        public int StatementTimeout { get; set; }

        internal SqlConnection Abrir(string catalogo)
        {
            SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder();
            csb.DataSource = servidor;
            csb.InitialCatalog = catalogo;
            if (usuario == null)
            {
                csb.IntegratedSecurity = true;
            }
            else
            {
                csb.UserID = usuario;
                csb.Password = senha;
            }
            SqlConnection conexao = new SqlConnection(csb.ConnectionString);
            conexao.Open();
            return conexao;
        }
    }
}

namespace Microsoft.SqlServer.Management.Smo
{
    public enum BackupActionType { Database }

    public enum DeviceType { File }

    public enum BackupTruncateLogType { TruncateOnly }

    public class Server
    {
        public Server(ServerConnection serverConnection)
        {
            ConnectionContext = serverConnection;
            Databases = new DatabaseCollection(serverConnection);
        }

        public ServerConnection ConnectionContext { get; private set; }

        public DatabaseCollection Databases { get; private set; }
    }

    public class Database
    {
    }

    public class DatabaseCollection
    {
        private ServerConnection conexao;

        internal DatabaseCollection(ServerConnection serverConnection)
        {
            conexao = serverConnection;
        }

        /// <summary>The catalog of that name, or null when the server has none (error 4060 on login to it).</summary>
        public Database this[string name]
        {
            get
            {
                try
                {
                    using (SqlConnection cn = conexao.Abrir(name))
                    using (SqlCommand cmd = new SqlCommand("SELECT DB_Name()", cn))
                    {
                        string nome = Convert.ToString(cmd.ExecuteScalar());
                        return string.Equals(nome, name, StringComparison.OrdinalIgnoreCase) ? new Database() : null;
                    }
                }
                catch (SqlException ex) when (ex.Number == 4060)
                {
                    return null;
                }
            }
        }
    }

    public class BackupDeviceItem
    {
        public BackupDeviceItem(string name, DeviceType deviceType)
        {
            Name = name;
        }

        internal string Name { get; private set; }
    }

    public class Backup
    {
        public Backup()
        {
            Devices = new List<BackupDeviceItem>();
        }

        public BackupActionType Action { get; set; }
        public string BackupSetDescription { get; set; }
        public string BackupSetName { get; set; }
        public string Database { get; set; }
        public bool Checksum { get; set; }
        public List<BackupDeviceItem> Devices { get; private set; }
        public bool Incremental { get; set; }
        public BackupTruncateLogType LogTruncation { get; set; }
        public int RetainDays { get; set; }

        /// <summary>Full backup of Database to each file device, synchronously; errors come back as SqlException.</summary>
        public void SqlBackup(Server srv)
        {
            using (SqlConnection cn = srv.ConnectionContext.Abrir(Database))
            {
                foreach (BackupDeviceItem dispositivo in Devices)
                {
                    string sql = "BACKUP DATABASE [" + Database.Replace("]", "]]") + "] TO DISK = '" + dispositivo.Name.Replace("'", "''") + "'";
                    using (SqlCommand cmd = new SqlCommand(sql, cn))
                    {
                        cmd.CommandTimeout = srv.ConnectionContext.StatementTimeout;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }
    }
}
