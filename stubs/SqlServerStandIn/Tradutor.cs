// Stands in for Microsoft SQL Server (part of SqlServerStandIn): turns the T-SQL that the project
// sends into SQLite statements. Batches are split into statements, TOP becomes LIMIT, + and - go
// through functions that add text, numbers and datetimes as SQL Server does, CAST AS INT follows
// SQL Server's conversion, and CREATE TABLE gets SQLite types and the SQL Server collation.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    enum Tipo { Palavra, Texto, Numero, Param, Variavel, Op, Virgula, Grupo, Seq }

    class No
    {
        public Tipo T;
        public string S;
        public List<No> Filhos;

        public No(Tipo t, string s) { T = t; S = s; }
        public No(Tipo t, List<No> filhos) { T = t; Filhos = filhos; }

        public bool E(string palavra)
        {
            return (T == Tipo.Palavra || T == Tipo.Op) && string.Equals(S, palavra, StringComparison.OrdinalIgnoreCase);
        }

        public override string ToString()
        {
            if (T == Tipo.Grupo) return "(" + Tradutor.Junta(Filhos) + ")";
            if (T == Tipo.Seq) return Tradutor.Junta(Filhos);
            return S;
        }
    }

    enum TipoComando { Select, Insert, Update, Backup, Outro }

    class Comando
    {
        public TipoComando Tipo;
        public string Sql;
        public List<No> Nos;
        public HashSet<string> Params = new HashSet<string>();

        public void JuntaParams(List<No> nos)
        {
            foreach (No n in nos)
            {
                if (n.T == SqlServerStandIn.Tipo.Param) Params.Add(n.S);
                if (n.Filhos != null) JuntaParams(n.Filhos);
            }
        }
    }

    static class Tradutor
    {
        static readonly HashSet<string> Chaves = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "FROM", "WHERE", "AND", "OR", "NOT", "ON", "JOIN", "LEFT", "RIGHT", "INNER", "OUTER", "CROSS",
            "WHEN", "THEN", "ELSE", "CASE", "SET", "BY", "AS", "LIKE", "IN", "IS", "BETWEEN", "HAVING", "VALUES",
            "DISTINCT", "TOP", "EXISTS", "ESCAPE", "ORDER", "GROUP", "INTO", "INSERT", "UPDATE",
            "WITH", "ASC", "DESC", "COLLATE", "LIMIT", "RETURN"
        };

        static readonly string[] Comparacoes = { "=", "<>", "<", ">", "<=", ">=" };

        public static string Junta(List<No> nos)
        {
            StringBuilder sb = new StringBuilder();
            foreach (No n in nos)
            {
                if (sb.Length > 0) sb.Append(' ');
                sb.Append(n.ToString());
            }
            return sb.ToString();
        }

        // ---------------------------------------------------------------- tokens and tree
        static List<No> Tokens(string sql)
        {
            List<No> r = new List<No>();
            int i = 0, n = sql.Length;
            while (i < n)
            {
                char c = sql[i];
                char d = i + 1 < n ? sql[i + 1] : '\0';
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && d == '-') { while (i < n && sql[i] != '\n') i++; continue; }
                if (c == '/' && d == '*') { int e = sql.IndexOf("*/", i + 2, StringComparison.Ordinal); i = e < 0 ? n : e + 2; continue; }
                if ((c == 'N' || c == 'n') && d == '\'') { i++; c = '\''; }
                int j = i + 1;
                if (c == '\'')
                {
                    while (j < n && (sql[j] != '\'' || (j + 1 < n && sql[j + 1] == '\''))) j += sql[j] == '\'' ? 2 : 1;
                    if (j >= n) throw new ErroSql(105, "Unclosed quotation mark after the character string '" + sql.Substring(i + 1) + "'.");
                    r.Add(new No(Tipo.Texto, sql.Substring(i, j + 1 - i)));
                    i = j + 1;
                }
                else if (c == '[' || c == '"')
                {
                    int e = sql.IndexOf(c == '[' ? ']' : '"', j);
                    if (e < 0) throw new ErroSql(105, "Unclosed quotation mark after the character string '" + sql.Substring(j) + "'.");
                    r.Add(new No(Tipo.Palavra, "\"" + sql.Substring(j, e - j).Replace("\"", "\"\"") + "\""));
                    i = e + 1;
                }
                else if (c == '@')
                {
                    while (j < n && (char.IsLetterOrDigit(sql[j]) || "_@#$".IndexOf(sql[j]) >= 0)) j++;
                    string s = sql.Substring(i, j - i);
                    r.Add(new No(s.StartsWith("@@") ? Tipo.Variavel : Tipo.Param, s.ToLowerInvariant()));
                    i = j;
                }
                else if (char.IsDigit(c) || (c == '.' && char.IsDigit(d)))
                {
                    while (j < n && (char.IsLetterOrDigit(sql[j]) || sql[j] == '.' ||
                        ((sql[j] == '+' || sql[j] == '-') && (sql[j - 1] == 'e' || sql[j - 1] == 'E')))) j++;
                    r.Add(new No(Tipo.Numero, sql.Substring(i, j - i)));
                    i = j;
                }
                else if (char.IsLetter(c) || c == '_' || c == '#')
                {
                    while (j < n && (char.IsLetterOrDigit(sql[j]) || "_@#$".IndexOf(sql[j]) >= 0)) j++;
                    r.Add(new No(Tipo.Palavra, sql.Substring(i, j - i)));
                    i = j;
                }
                else if (c == ',') { r.Add(new No(Tipo.Virgula, ",")); i++; }
                else
                {
                    string dois = sql.Substring(i, Math.Min(2, n - i));
                    string op = Array.IndexOf(new[] { "<=", ">=", "<>" }, dois) >= 0 ? dois : c.ToString();
                    r.Add(new No(Tipo.Op, op));
                    i += op.Length;
                }
            }
            return r;
        }

        static List<No> Arvore(List<No> tokens, ref int pos, bool dentro)
        {
            List<No> r = new List<No>();
            while (pos < tokens.Count)
            {
                No t = tokens[pos++];
                if (t.E("(")) r.Add(new No(Tipo.Grupo, Arvore(tokens, ref pos, true)));
                else if (t.E(")"))
                {
                    if (dentro) return r;
                    throw new ErroSql(102, "Incorrect syntax near ')'.");
                }
                else r.Add(t);
            }
            if (dentro) throw new ErroSql(102, "Incorrect syntax near '('.");
            return r;
        }

        // ---------------------------------------------------------------- batch
        public static List<Comando> Traduz(string lote, string catalogo)
        {
            int pos = 0;
            List<No> nos = Arvore(Tokens(lote), ref pos, false);
            List<Comando> r = new List<Comando>();
            foreach (List<No> inst in Divide(nos))
            {
                Comando c = new Comando { Nos = inst, Tipo = TipoDe(inst) };
                if (c.Tipo == TipoComando.Outro && inst[0].E("CREATE") && inst.Count > 2 && inst[1].E("TABLE"))
                    CriaTabela(inst);
                else if (c.Tipo != TipoComando.Backup)
                    Reescreve(inst, catalogo);
                c.Sql = Junta(inst);
                c.JuntaParams(inst);
                r.Add(c);
            }
            return r;
        }

        // T-SQL needs no ';' between statements: a statement keyword at the top level starts a new one.
        static List<List<No>> Divide(List<No> nos)
        {
            string[] inicios = { "SELECT", "INSERT", "UPDATE", "WITH", "CREATE", "BACKUP" };
            List<List<No>> r = new List<List<No>>();
            List<No> atual = new List<No>();
            bool values = false, cte = false;
            for (int i = 0; i < nos.Count; i++)
            {
                No n = nos[i];
                if (n.E(";")) { Fecha(r, ref atual); continue; }
                bool inicio = n.T == Tipo.Palavra && inicios.Contains(n.S.ToUpperInvariant()) && atual.Count > 0;
                if (inicio)
                {
                    string primeiro = (atual[0].S ?? "").ToUpperInvariant();
                    if (primeiro == "WITH" && cte && !n.E("WITH")) { inicio = false; cte = false; }
                    else if (primeiro == "INSERT" && n.E("SELECT") && !values) inicio = false;
                }
                if (inicio) Fecha(r, ref atual);
                if (atual.Count == 0) { values = false; cte = n.E("WITH"); }
                if (n.E("VALUES")) values = true;
                atual.Add(n);
            }
            Fecha(r, ref atual);
            return r;
        }

        static void Fecha(List<List<No>> r, ref List<No> atual)
        {
            if (atual.Count > 0) r.Add(atual);
            atual = new List<No>();
        }

        static TipoComando TipoDe(List<No> inst)
        {
            No p = inst[0];
            if (p.E("WITH"))
                p = inst.FirstOrDefault(n => n.E("SELECT") || n.E("INSERT") || n.E("UPDATE")) ?? p;
            if (p.E("SELECT")) return TipoComando.Select;
            if (p.E("INSERT")) return TipoComando.Insert;
            if (p.E("UPDATE")) return TipoComando.Update;
            if (p.E("BACKUP")) return TipoComando.Backup;
            return TipoComando.Outro;
        }

        // ---------------------------------------------------------------- rewrites
        static void Reescreve(List<No> L, string catalogo)
        {
            JuntaCase(L);
            foreach (No n in L)
                if (n.T == Tipo.Grupo || n.T == Tipo.Seq) Reescreve(n.Filhos, catalogo);
            Funcoes(L, catalogo);
            OrdemEClassificacao(L);
            Top(L);
            Aritmetica(L);
        }

        // CASE ... END becomes one node, so + and - see it as one operand.
        static void JuntaCase(List<No> L)
        {
            Stack<int> abertos = new Stack<int>();
            for (int i = 0; i < L.Count; i++)
            {
                if (L[i].E("CASE")) abertos.Push(i);
                else if (L[i].E("END") && abertos.Count > 0)
                {
                    int a = abertos.Pop();
                    if (a == 0 && i == L.Count - 1) return;
                    No seq = new No(Tipo.Seq, L.GetRange(a, i - a + 1));
                    L.RemoveRange(a, i - a + 1);
                    L.Insert(a, seq);
                    i = a;
                }
            }
        }

        static void Funcoes(List<No> L, string catalogo)
        {
            for (int i = 0; i < L.Count; i++)
            {
                No n = L[i];
                if (n.T == Tipo.Variavel)
                {
                    string v = n.S.ToUpperInvariant();
                    if (v == "@@IDENTITY") L[i] = Chamada("last_insert_rowid");
                    else throw new ErroSql(137, "Must declare the scalar variable \"" + n.S + "\".");
                    continue;
                }
                if (n.T != Tipo.Palavra) continue;
                string nome = n.S.ToUpperInvariant();
                if (i + 1 >= L.Count || L[i + 1].T != Tipo.Grupo || (i > 0 && L[i - 1].E("."))) continue;
                List<No> args = L[i + 1].Filhos;
                switch (nome)
                {
                    case "DB_NAME": L[i] = new No(Tipo.Texto, "'" + catalogo.Replace("'", "''") + "'"); L.RemoveAt(i + 1); break;
                    case "SUBSTRING": n.S = "SUBSTR"; break;
                    case "DATEADD": case "DATEDIFF":
                        if (args.Count > 0 && args[0].T == Tipo.Palavra) args[0] = new No(Tipo.Texto, "'" + args[0].S.ToLowerInvariant() + "'");
                        break;
                    case "CAST":
                        int a = args.FindLastIndex(x => x.E("AS"));
                        if (a > 0) Converte(L, i, args.GetRange(0, a), args.GetRange(a + 1, args.Count - a - 1));
                        break;
                }
            }
        }

        static No Chamada(string nome, params No[] args)
        {
            return new No(Tipo.Seq, new List<No> { new No(Tipo.Palavra, nome), new No(Tipo.Grupo, args.ToList()) });
        }

        // CAST(x AS INT), the one CAST the project sends: through a function that fails as SQL Server does.
        static void Converte(List<No> L, int i, List<No> valor, List<No> tipo)
        {
            string t = tipo.Count > 0 ? tipo[0].S.Trim('"').ToUpperInvariant() : "";
            if (!t.Contains("INT")) return;
            L[i] = Chamada("TSQL_INT", new No(Tipo.Seq, valor));
            L.RemoveAt(i + 1);
        }

        // ORDER BY: a bare name is bound to the select list (SQL Server does; SQLite calls it
        // ambiguous), and an expression is sorted under the SQL Server collation.
        static void OrdemEClassificacao(List<No> L)
        {
            int o = L.FindIndex(n => n.E("ORDER"));
            if (o < 0 || o + 1 >= L.Count || !L[o + 1].E("BY")) return;
            List<List<No>> selecao = ListaSelecao(L);
            int i = o + 2;
            while (i < L.Count)
            {
                int f = i;
                while (f < L.Count && L[f].T != Tipo.Virgula && !L[f].E("LIMIT") && !L[f].E("OPTION")) f++;
                int fim = f;
                if (fim > i && (L[fim - 1].E("ASC") || L[fim - 1].E("DESC"))) fim--;
                int tam = fim - i;
                if (tam == 1 && L[i].T == Tipo.Palavra)
                {
                    foreach (List<No> item in selecao)
                        if (item.Count == 3 && item[1].E(".") && string.Equals(item[2].S, L[i].S, StringComparison.OrdinalIgnoreCase))
                        {
                            L.InsertRange(i, new[] { item[0], item[1] });
                            f += 2;
                            break;
                        }
                }
                else if (tam > 0 && !(tam == 1 && L[i].T == Tipo.Numero) && !(tam == 3 && L[i + 1].E(".")))
                {
                    L.InsertRange(fim, new[] { new No(Tipo.Palavra, "COLLATE"), new No(Tipo.Palavra, "SQLSRV") });
                    f += 2;
                }
                if (f >= L.Count || L[f].T != Tipo.Virgula) break;
                i = f + 1;
            }
        }

        static List<List<No>> ListaSelecao(List<No> L)
        {
            List<List<No>> r = new List<List<No>>();
            int s = L.FindIndex(n => n.E("SELECT"));
            if (s < 0) return r;
            List<No> item = new List<No>();
            for (int i = s + 1; i < L.Count && !L[i].E("FROM"); i++)
            {
                if (L[i].T == Tipo.Virgula) { r.Add(item); item = new List<No>(); }
                else item.Add(L[i]);
            }
            r.Add(item);
            return r;
        }

        // TOP (n) / TOP n becomes LIMIT n at the end of the same SELECT.
        static void Top(List<No> L)
        {
            int s = L.FindIndex(x => x.E("SELECT"));
            if (s < 0) return;
            int t = s + 1;
            if (t < L.Count && (L[t].E("DISTINCT") || L[t].E("ALL"))) t++;
            if (t + 1 >= L.Count || !L[t].E("TOP")) return;
            No n = L[t + 1];
            L.RemoveRange(t, 2);
            L.Add(new No(Tipo.Palavra, "LIMIT"));
            L.Add(n);
        }

        static bool Valor(No n)
        {
            if (n.T == Tipo.Palavra) return !Chaves.Contains(n.S) || n.E("END");
            return n.T != Tipo.Op && n.T != Tipo.Virgula || n.E(")");
        }

        static bool Fronteira(No n)
        {
            return n.T == Tipo.Virgula || (n.T == Tipo.Palavra && Chaves.Contains(n.S)) ||
                (n.T == Tipo.Op && (Comparacoes.Contains(n.S) || n.S == ";"));
        }

        static int FimPrimario(List<No> L, int k)
        {
            while (k < L.Count && (L[k].E("-") || L[k].E("+") || L[k].E("~"))) k++;
            if (k >= L.Count) return k;
            if (L[k].T == Tipo.Palavra && !Chaves.Contains(L[k].S))
            {
                k++;
                while (k + 1 < L.Count && L[k].E(".")) k += 2;
                if (k < L.Count && L[k].T == Tipo.Grupo) k++;
                return k;
            }
            return Fronteira(L[k]) || L[k].T == Tipo.Op ? k : k + 1;
        }

        // Binary + and - go through TSQL_ADD / TSQL_SUB, which concatenate text, add numbers and
        // add days to datetimes, as SQL Server does from the operand types.
        static void Aritmetica(List<No> L)
        {
            int inicio = 0;
            for (int i = 0; i < L.Count; i++)
            {
                No n = L[i];
                if ((n.E("+") || n.E("-")) && i > inicio && Valor(L[i - 1]))
                {
                    int fim = FimPrimario(L, i + 1);
                    while (fim < L.Count && (L[fim].E("*") || L[fim].E("/") || L[fim].E("%"))) fim = FimPrimario(L, fim + 1);
                    if (fim == i + 1) continue;
                    No esq = new No(Tipo.Seq, L.GetRange(inicio, i - inicio));
                    No dir = new No(Tipo.Seq, L.GetRange(i + 1, fim - i - 1));
                    No c = Chamada(n.S == "+" ? "TSQL_ADD" : "TSQL_SUB", esq, new No(Tipo.Virgula, ","), dir);
                    L.RemoveRange(inicio, fim - inicio);
                    L.Insert(inicio, c);
                    i = inicio;
                }
                else if (Fronteira(n)) inicio = i + 1;
            }
        }

        // ---------------------------------------------------------------- CREATE TABLE
        static readonly string[] TiposTexto = { "NVARCHAR" };
        static readonly string[] TiposData = { "DATETIME" };

        static void CriaTabela(List<No> inst)
        {
            No grupo = inst.FirstOrDefault(n => n.T == Tipo.Grupo);
            if (grupo == null) return;
            List<No> novo = new List<No>();
            List<No> def = new List<No>();
            foreach (No n in grupo.Filhos.Concat(new[] { new No(Tipo.Virgula, ",") }))
            {
                if (n.T != Tipo.Virgula) { def.Add(n); continue; }
                if (novo.Count > 0) novo.Add(n);
                novo.AddRange(Coluna(def));
                def = new List<No>();
            }
            grupo.Filhos = novo;
        }

        static List<No> Coluna(List<No> def)
        {
            if (def.Count < 2)
                return def;
            string tipo = def[1].S.Trim('"').ToUpperInvariant();
            List<No> r = new List<No> { def[0] };
            int k = 2;
            if (def.Any(n => n.E("IDENTITY")))
            {
                r.AddRange(new[] { "INTEGER", "PRIMARY", "KEY", "AUTOINCREMENT" }.Select(s => new No(Tipo.Palavra, s)));
                for (; k < def.Count; k++)
                {
                    if (def[k].E("IDENTITY") || def[k].E("PRIMARY") || def[k].E("KEY")) continue;
                    if (def[k].T == Tipo.Grupo && def[k - 1].E("IDENTITY")) continue;
                    r.Add(def[k]);
                }
                return r;
            }
            r.Add(new No(Tipo.Palavra, tipo));
            if (k < def.Count && def[k].T == Tipo.Grupo)
            {
                if (!def[k].Filhos.Any(n => n.E("MAX"))) r.Add(def[k]);
                k++;
            }
            string col = TiposTexto.Contains(tipo) ? "SQLSRV" : TiposData.Contains(tipo) ? "DT" : null;
            if (col != null) r.AddRange(new[] { new No(Tipo.Palavra, "COLLATE"), new No(Tipo.Palavra, col) });
            r.AddRange(def.Skip(k));
            return r;
        }
    }
}
