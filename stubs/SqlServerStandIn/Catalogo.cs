// Stands in for Microsoft SQL Server (part of SqlServerStandIn): one SQLite file per catalog
// (database) in the data folder, created from the schema script on first login. Runs translated
// batches and gives each result column one SQL Server type.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    class ErroSql : Exception
    {
        public int Numero;
        public ErroSql(int numero, string mensagem) : base(mensagem) { Numero = numero; }
    }

    // TDS types sent for result columns.
    static class TipoTds
    {
        public const byte IntN = 0x26, FltN = 0x6D, DateTimeN = 0x6F, NumericN = 0x6C, NVarChar = 0xE7, VarBinary = 0xA5;
    }

    class Coluna
    {
        public string Nome;
        public byte Tipo;
        public byte Tam, Precisao = 18, Escala;
    }

    class Resultado
    {
        public TipoComando Tipo;
        public List<Coluna> Colunas;
        public List<object[]> Linhas = new List<object[]>();
        public long Afetadas = -1;
    }

    class Catalogo
    {
        public static string Pasta, Esquema;
        static readonly Dictionary<string, Catalogo> abertos = new Dictionary<string, Catalogo>(StringComparer.OrdinalIgnoreCase);
        static readonly Regex DataCanonica = new Regex(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d(\.\d+)?$");
        static readonly Regex Identificador = new Regex(@"^[\p{L}_#@][\p{L}\d_#@$]*$");

        public string Nome, Arquivo;
        SqliteConnection con;

        public static Catalogo Abre(string nome, bool criar)
        {
            lock (abertos)
            {
                Catalogo c;
                if (abertos.TryGetValue(nome, out c)) return c;
                if (!Identificador.IsMatch(nome) || nome.Length > 128)
                    throw new ErroSql(4060, "Cannot open database \"" + nome + "\" requested by the login. The login failed.");
                string arquivo = Directory.GetFiles(Pasta, "*.db")
                    .FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), nome, StringComparison.OrdinalIgnoreCase));
                // A login with criar true creates a missing catalog from the schema script,
                // whereas SQL Server fails a login to a database that does not exist with 4060.
                if (arquivo == null && !criar) throw new ErroSql(911, "Database '" + nome + "' does not exist. Make sure that the name is entered correctly.");
                bool novo = arquivo == null;
                c = new Catalogo { Nome = novo ? nome : Path.GetFileNameWithoutExtension(arquivo), Arquivo = arquivo ?? Path.Combine(Pasta, nome + ".db") };
                c.con = new SqliteConnection("Data Source=" + c.Arquivo);
                c.con.Open();
                if (novo)
                {
                    List<Resultado> r;
                    ErroSql erro = c.Executa("BEGIN TRANSACTION " + File.ReadAllText(Esquema) + " ; COMMIT", new Dictionary<string, object>(), out r);
                    if (erro != null)
                    {
                        c.con.Close();
                        File.Delete(c.Arquivo);
                        throw new ErroSql(erro.Numero, "Schema script: " + erro.Message);
                    }
                }
                abertos[nome] = c;
                return c;
            }
        }

        // Runs a batch; the results before a failing statement are kept and the error returned.
        public ErroSql Executa(string lote, Dictionary<string, object> parametros, out List<Resultado> resultados)
        {
            resultados = new List<Resultado>();
            try
            {
                List<Comando> comandos = Tradutor.Traduz(lote, Nome);
                lock (this)
                {
                    foreach (Comando c in comandos)
                        resultados.Add(Executa(c, parametros));
                }
                return null;
            }
            catch (ErroSql e)
            {
                return e;
            }
            catch (Exception e)
            {
                return Erro(e.Message);
            }
        }

        static ErroSql Erro(string m)
        {
            m = m.Replace("SQLite error", "").Trim();
            Match x = Regex.Match(m, @"^(\d+)\|(.*)$", RegexOptions.Singleline);
            if (x.Success) return new ErroSql(int.Parse(x.Groups[1].Value), x.Groups[2].Value);
            x = Regex.Match(m, @"no such (table|column): (.*)");
            if (x.Success)
                return x.Groups[1].Value == "table" ? new ErroSql(208, "Invalid object name '" + x.Groups[2].Value + "'.")
                    : new ErroSql(207, "Invalid column name '" + x.Groups[2].Value + "'.");
            if (m.Contains("syntax error")) return new ErroSql(102, "Incorrect syntax: " + m);
            return new ErroSql(50000, m);
        }

        Resultado Executa(Comando c, Dictionary<string, object> parametros)
        {
            Resultado r = new Resultado { Tipo = c.Tipo };
            if (c.Tipo == TipoComando.Backup) { Backup(c.Nos, parametros); return r; }
            using (SqliteCommand cmd = new SqliteCommand(c.Sql, con))
            {
                foreach (string p in c.Params)
                {
                    object v;
                    if (!parametros.TryGetValue(p, out v))
                        throw new ErroSql(137, "Must declare the scalar variable \"" + p + "\".");
                    cmd.Parameters.Add(new SqliteParameter(p, v));
                }
                using (SqliteDataReader dr = cmd.ExecuteReader())
                {
                    if (dr.FieldCount == 0)
                    {
                        if (c.Tipo != TipoComando.Outro) r.Afetadas = dr.RecordsAffected;
                        return r;
                    }
                    while (dr.Read())
                    {
                        object[] linha = new object[dr.FieldCount];
                        for (int i = 0; i < linha.Length; i++)
                        {
                            try { linha[i] = dr.GetValue(i); }
                            catch (FormatException) { linha[i] = DBNull.Value; }
                        }
                        r.Linhas.Add(linha);
                    }
                    r.Colunas = new List<Coluna>();
                    for (int i = 0; i < dr.FieldCount; i++)
                    {
                        string decl = dr.GetDataTypeName(i) ?? "";
                        string nome = dr.GetName(i);
                        Coluna col = Declarada(decl.ToUpperInvariant()) ?? PelosValores(r.Linhas.Select(l => l[i]).Where(v => !(v is DBNull)).ToList());
                        col.Nome = decl != "" || Identificador.IsMatch(nome) ? nome : "";
                        // SQL Server fixes a column's type from the query, but here an int column
                        // widens to 8 bytes when a value is outside the int range.
                        if (col.Tipo == TipoTds.IntN && r.Linhas.Any(l => !(l[i] is DBNull) && Math.Abs(Convert.ToDouble(Valor(l[i], col))) > int.MaxValue))
                            col.Tam = 8;
                        foreach (object[] l in r.Linhas) l[i] = Valor(l[i], col);
                        r.Colunas.Add(col);
                    }
                    r.Afetadas = r.Linhas.Count;
                }
            }
            return r;
        }

        static Coluna Declarada(string d)
        {
            if (d == "") return null;
            if (d.Contains("NVARCHAR")) return new Coluna { Tipo = TipoTds.NVarChar };
            if (d.Contains("INT")) return new Coluna { Tipo = TipoTds.IntN, Tam = 4 };
            if (d.Contains("DATETIME")) return new Coluna { Tipo = TipoTds.DateTimeN, Tam = 8 };
            if (d.Contains("FLOAT")) return new Coluna { Tipo = TipoTds.FltN, Tam = 8 };
            if (d.Contains("VARBINARY")) return new Coluna { Tipo = TipoTds.VarBinary };
            if (d.Contains("DECIMAL"))
            {
                Match m = Regex.Match(d, @"\(\s*(\d+)\s*(,\s*(\d+)\s*)?\)");
                return new Coluna { Tipo = TipoTds.NumericN, Tam = 17, Precisao = m.Success ? byte.Parse(m.Groups[1].Value) : (byte)18,
                    Escala = m.Success && m.Groups[3].Success ? byte.Parse(m.Groups[3].Value) : (byte)0 };
            }
            return null;
        }

        // An expression column has no declared type: its values decide.
        static Coluna PelosValores(List<object> vs)
        {
            if (vs.Count > 0 && vs.All(v => v is long || v is int)) return new Coluna { Tipo = TipoTds.IntN, Tam = 4 };
            if (vs.Count > 0 && vs.All(v => v is long || v is int || v is double || v is decimal)) return new Coluna { Tipo = TipoTds.FltN, Tam = 8 };
            if (vs.Count > 0 && vs.All(v => v is DateTime || (v is string && DataCanonica.IsMatch((string)v)))) return new Coluna { Tipo = TipoTds.DateTimeN, Tam = 8 };
            if (vs.Count > 0 && vs.All(v => v is byte[])) return new Coluna { Tipo = TipoTds.VarBinary };
            return new Coluna { Tipo = TipoTds.NVarChar };
        }

        // Brings a value to the .NET type of its column (SQL Server would have converted it on write).
        static object Valor(object v, Coluna c)
        {
            if (v is DBNull || v == null) return DBNull.Value;
            CultureInfo inv = CultureInfo.InvariantCulture;
            switch (c.Tipo)
            {
                case TipoTds.IntN:
                    // Text that is not a number gives 0 here, where SQL Server would have refused
                    // the write with a conversion error.
                    if (v is string) { double d; return double.TryParse((string)v, NumberStyles.Float, inv, out d) ? (long)d : 0L; }
                    return Convert.ToInt64(v is double ? Math.Truncate((double)v) : v);
                case TipoTds.FltN:
                case TipoTds.NumericN:
                    if (v is string) { double d; return double.TryParse((string)v, NumberStyles.Float, inv, out d) ? d : 0.0; }
                    return Convert.ToDouble(v);
                case TipoTds.DateTimeN:
                    DateTime dt;
                    if (v is DateTime) return v;
                    return Datas.Tenta(v, out dt) ? (object)dt : DBNull.Value;
                case TipoTds.VarBinary:
                    return v as byte[] ?? System.Text.Encoding.UTF8.GetBytes(Convert.ToString(v, inv));
                default:
                    if (v is DateTime) return Datas.Texto((DateTime)v);
                    return Convert.ToString(v, inv);
            }
        }

        // BACKUP DATABASE name TO DISK = 'path': a copy of the catalog's file at that path.
        void Backup(List<No> nos, Dictionary<string, object> parametros)
        {
            Func<No, string> valor = n =>
            {
                object v;
                if (n.T == Tipo.Param) return parametros.TryGetValue(n.S, out v) ? Convert.ToString(v) : "";
                if (n.T == Tipo.Texto) return n.S.Substring(1, n.S.Length - 2).Replace("''", "'");
                return n.S.Trim('"');
            };
            int b = nos.FindIndex(n => n.E("DATABASE"));
            int d = nos.FindIndex(n => n.E("DISK"));
            if (b < 0 || d < 0 || d + 2 >= nos.Count || b + 1 >= nos.Count)
                throw new ErroSql(102, "Incorrect syntax near 'BACKUP'.");
            string caminho = valor(nos[d + 2]);
            Catalogo c = Abre(valor(nos[b + 1]), false);
            lock (c)
            {
                try
                {
                    // The copy is an SQLite file, not a SQL Server backup set, and it replaces an
                    // existing file where BACKUP without INIT would append.
                    File.Copy(c.Arquivo, caminho, true);
                }
                catch (Exception e)
                {
                    throw new ErroSql(3201, "Cannot open backup device '" + caminho + "'. Operating system error (" + e.Message + ").");
                }
            }
        }
    }
}
