// Stands in for Microsoft SQL Server (part of SqlServerStandIn): SQLite functions and collations
// that give SQL Server's results for the T-SQL built-ins the project uses. Datetimes are kept as
// text "yyyy-MM-dd HH:mm:ss.fff" (local time, as GETDATE gives it).
using System;
using System.Globalization;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    static class Datas
    {
        public const string Formato = "yyyy-MM-dd HH:mm:ss.fff";
        static readonly DateTime Base = new DateTime(1900, 1, 1);
        static readonly string[] Formatos = { "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-dd" };

        public static string Texto(DateTime d) { return d.ToString(Formato, CultureInfo.InvariantCulture); }

        public static bool Tenta(object v, out DateTime d)
        {
            d = Base;
            if (v is long || v is double) { d = Base.AddDays(Convert.ToDouble(v)); return true; }
            string s = v as string;
            return s != null && DateTime.TryParseExact(s.Trim(), Formatos, CultureInfo.InvariantCulture, DateTimeStyles.None, out d);
        }

        public static DateTime Le(object v)
        {
            DateTime d;
            if (Tenta(v, out d)) return d;
            throw new ErroSql(241, "Conversion failed when converting date and/or time from character string.");
        }

        // The project's DATEADD and DATEDIFF name one datepart: dd (days).
        static void Parte(string p)
        {
            // Any other datepart, month or year for instance, raises 155 here, though SQL Server
            // accepts them.
            if (p.ToLowerInvariant() != "dd")
                throw new ErroSql(155, "'" + p + "' is not a recognized datepart option.");
        }

        public static DateTime Soma(string parte, double n, DateTime d)
        {
            Parte(parte);
            return d.AddDays((int)Math.Truncate(n));
        }

        // Counts the day boundaries crossed between a and b, as DATEDIFF(dd, ...) does.
        public static long Diferenca(string parte, DateTime a, DateTime b)
        {
            Parte(parte);
            return (long)(b.Date - a.Date).TotalDays;
        }
    }

    // Base for the functions: NULL in gives NULL out, and an ErroSql becomes an SQLite error
    // whose text the session passes on to the client.
    abstract class Funcao : SqliteFunction
    {
        public override object Invoke(object[] a)
        {
            foreach (object x in a)
                if (x == null || x is DBNull) return DBNull.Value;
            try
            {
                return Calcula(a);
            }
            catch (ErroSql e)
            {
                return new Exception(e.Numero + "|" + e.Message);
            }
        }

        protected abstract object Calcula(object[] a);

        protected static double Numero(object v)
        {
            if (v is long || v is double) return Convert.ToDouble(v);
            double d;
            string s = Convert.ToString(v, CultureInfo.InvariantCulture).Trim();
            if (s == "") return 0;
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d;
            throw new ErroSql(245, "Conversion failed when converting the varchar value '" + s + "' to data type int.");
        }

        protected static object Num(double d)
        {
            if (d == Math.Floor(d) && Math.Abs(d) < 9e15) return (long)d;
            return d;
        }
    }

    [SqliteFunction(Name = "SQLSRV", FuncType = FunctionType.Collation)]
    class ColacaoSqlServer : SqliteFunction
    {
        const CompareOptions Opcoes = CompareOptions.IgnoreCase | CompareOptions.IgnoreKanaType | CompareOptions.IgnoreWidth;

        public override int Compare(string a, string b)
        {
            return CultureInfo.InvariantCulture.CompareInfo.Compare(a.TrimEnd(' '), b.TrimEnd(' '), Opcoes);
        }
    }

    [SqliteFunction(Name = "DT", FuncType = FunctionType.Collation)]
    class ColacaoData : SqliteFunction
    {
        public override int Compare(string a, string b)
        {
            DateTime x, y;
            if (Datas.Tenta(a, out x) && Datas.Tenta(b, out y)) return x.CompareTo(y);
            return string.CompareOrdinal(a, b);
        }
    }

    [SqliteFunction(Name = "GETDATE", Arguments = 0, FuncType = FunctionType.Scalar)]
    class FGetDate : Funcao { protected override object Calcula(object[] a) { return Datas.Texto(DateTime.Now); } }

    [SqliteFunction(Name = "DAY", Arguments = 1, FuncType = FunctionType.Scalar)]
    class FDay : Funcao { protected override object Calcula(object[] a) { return (long)Datas.Le(a[0]).Day; } }

    [SqliteFunction(Name = "MONTH", Arguments = 1, FuncType = FunctionType.Scalar)]
    class FMonth : Funcao { protected override object Calcula(object[] a) { return (long)Datas.Le(a[0]).Month; } }

    [SqliteFunction(Name = "YEAR", Arguments = 1, FuncType = FunctionType.Scalar)]
    class FYear : Funcao { protected override object Calcula(object[] a) { return (long)Datas.Le(a[0]).Year; } }

    [SqliteFunction(Name = "DATEADD", Arguments = 3, FuncType = FunctionType.Scalar)]
    class FDateAdd : Funcao
    {
        protected override object Calcula(object[] a) { return Datas.Texto(Datas.Soma((string)a[0], Numero(a[1]), Datas.Le(a[2]))); }
    }

    [SqliteFunction(Name = "DATEDIFF", Arguments = 3, FuncType = FunctionType.Scalar)]
    class FDateDiff : Funcao
    {
        protected override object Calcula(object[] a) { return Datas.Diferenca((string)a[0], Datas.Le(a[1]), Datas.Le(a[2])); }
    }

    // ISNUMERIC: 1 when the text converts to some numeric type (SQL Server also takes a currency sign).
    [SqliteFunction(Name = "ISNUMERIC", Arguments = 1, FuncType = FunctionType.Scalar)]
    class FIsNumeric : Funcao
    {
        public override object Invoke(object[] a) { return a[0] == null || a[0] is DBNull ? 0L : base.Invoke(a); }

        protected override object Calcula(object[] a)
        {
            if (!(a[0] is string)) return a[0] is byte[] ? 0L : 1L;
            string s = ((string)a[0]).Trim().TrimStart('$');
            double d;
            // A lone sign, a lone '.' or a lone '$' gives 0 here, while SQL Server's ISNUMERIC
            // gives 1 for them.
            return s != "" && double.TryParse(s, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out d) ? 1L : 0L;
        }
    }

    // CAST(x AS INT): text must hold an integer ('' gives 0), numbers are truncated.
    [SqliteFunction(Name = "TSQL_INT", Arguments = 1, FuncType = FunctionType.Scalar)]
    class FInt : Funcao
    {
        protected override object Calcula(object[] a)
        {
            if (a[0] is long) return a[0];
            if (a[0] is double) return (long)Math.Truncate((double)a[0]);
            string s = Convert.ToString(a[0], CultureInfo.InvariantCulture).Trim();
            long n;
            if (s == "") return 0L;
            if (long.TryParse(s, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out n)) return n;
            throw new ErroSql(245, "Conversion failed when converting the nvarchar value '" + s + "' to data type int.");
        }
    }

    // a + b and a - b: text + text concatenates, a datetime plus or minus a number moves by days,
    // text with a number converts the text to a number.
    abstract class FSoma : Funcao
    {
        protected abstract double Sinal { get; }

        protected override object Calcula(object[] a)
        {
            DateTime d;
            // Text minus text is read as numbers here, while SQL Server rejects subtraction on
            // character operands.
            if (Sinal > 0 && a[0] is string && a[1] is string) return (string)a[0] + (string)a[1];
            if (a[0] is string && !(a[1] is string) && Datas.Tenta(a[0], out d) && ((string)a[0]).Contains("-"))
                return Datas.Texto(d.AddTicks((long)Math.Round(Sinal * Numero(a[1]) * TimeSpan.TicksPerDay)));
            if (a[0] is long && a[1] is long) return Sinal > 0 ? (long)a[0] + (long)a[1] : (long)a[0] - (long)a[1];
            // Text is read as any number here, while SQL Server converts it to the other operand's
            // type, so '1.5' + 1 fails there and gives 2.5 here.
            double r = Numero(a[0]) + Sinal * Numero(a[1]);
            return a[0] is double || a[1] is double ? (object)r : Num(r);
        }
    }

    [SqliteFunction(Name = "TSQL_ADD", Arguments = 2, FuncType = FunctionType.Scalar)]
    class FAdd : FSoma { protected override double Sinal { get { return 1; } } }

    [SqliteFunction(Name = "TSQL_SUB", Arguments = 2, FuncType = FunctionType.Scalar)]
    class FSub : FSoma { protected override double Sinal { get { return -1; } } }
}
