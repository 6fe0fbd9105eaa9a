// Stands in for Microsoft SQL Server (part of SqlServerStandIn): one client connection speaking
// TDS 7.4 as System.Data.SqlClient does: PRELOGIN (no encryption), LOGIN7, SQL batches and RPC
// sp_executesql; answers with ENVCHANGE, LOGINACK, COLMETADATA, ROW, DONE and ERROR tokens.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
    class Sessao
    {
        // SQL_Latin1_General_CP1_CI_AS: LCID 0x0409, case-insensitive, sort id 52 (code page 1252).
        static readonly byte[] Colacao = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        static readonly DateTime Base = new DateTime(1900, 1, 1);
        static readonly object Ausente = new object();

        readonly TcpClient cliente;
        readonly Stream rede;
        int tamPacote = 4096;
        Catalogo catalogo;

        public Sessao(TcpClient c) { cliente = c; rede = c.GetStream(); }

        public void Roda()
        {
            try
            {
                byte tipo;
                byte[] msg;
                while ((msg = Le(out tipo)) != null)
                {
                    // Other packet types, transaction manager requests (0x0E) among them, get a
                    // bare DONE, unlike SQL Server.
                    if (tipo == 0x12) PreLogin();
                    else if (tipo == 0x10) { if (!Login(msg)) break; }
                    else if (tipo == 0x01) Lote(msg);
                    else if (tipo == 0x03) Rpc(msg);
                    else if (tipo == 0x06) Envia(Done(0xFD, 0x20, 0, 0));
                    else Envia(Done(0xFD, 0, 0, 0));
                }
            }
            catch (IOException) { }
            catch (Exception e) { Console.Error.WriteLine(e); }
            finally { cliente.Close(); }
        }

        // ------------------------------------------------------------ packets
        byte[] Le(out byte tipo)
        {
            MemoryStream m = new MemoryStream();
            byte[] cab = new byte[8];
            tipo = 0;
            do
            {
                if (!LeTudo(cab, 8)) return null;
                tipo = cab[0];
                int tam = (cab[2] << 8 | cab[3]) - 8;
                byte[] corpo = new byte[tam];
                if (!LeTudo(corpo, tam)) return null;
                m.Write(corpo, 0, tam);
            } while ((cab[1] & 1) == 0);
            return m.ToArray();
        }

        bool LeTudo(byte[] b, int n)
        {
            for (int lido = 0; lido < n; )
            {
                int k = rede.Read(b, lido, n - lido);
                if (k <= 0) return false;
                lido += k;
            }
            return true;
        }

        void Envia(byte[] corpo, byte tipo = 0x04)
        {
            int max = tamPacote - 8, pos = 0;
            byte id = 1;
            do
            {
                int n = Math.Min(max, corpo.Length - pos);
                bool ultimo = pos + n >= corpo.Length;
                byte[] p = new byte[n + 8];
                p[0] = tipo; p[1] = (byte)(ultimo ? 1 : 0); p[2] = (byte)((n + 8) >> 8); p[3] = (byte)(n + 8); p[5] = 1; p[6] = id++;
                Buffer.BlockCopy(corpo, pos, p, 8, n);
                rede.Write(p, 0, p.Length);
                pos += n;
            } while (pos < corpo.Length);
            rede.Flush();
        }

        // ------------------------------------------------------------ login
        void PreLogin()
        {
            // VERSION 12.0.2000, ENCRYPTION 2 (not supported), INSTOPT, THREADID (empty), MARS off.
            byte[] r = { 0, 0, 26, 0, 6, 1, 0, 32, 0, 1, 2, 0, 33, 0, 1, 3, 0, 34, 0, 0, 4, 0, 34, 0, 1, 0xFF,
                12, 0, 0x07, 0xD0, 0, 0, 2, 0, 0 };
            // The client's PRELOGIN is not read, so a client that demands encryption refuses this
            // answer, where SQL Server would offer encryption.
            Envia(r);
        }

        bool Login(byte[] m)
        {
            int pedido = BitConverter.ToInt32(m, 8);
            string nome = Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, 68), 2 * BitConverter.ToUInt16(m, 70));
            Escritor w = new Escritor();
            try
            {
                // A login with no database name fails here with 4060, while SQL Server would use
                // the login's default database.
                catalogo = Catalogo.Abre(nome, true);
            }
            catch (ErroSql e)
            {
                w.Erro(e, 14);
                w.Write(Done(0xFD, 0x02, 0, 0));
                Envia(w.Bytes());
                return false;
            }
            tamPacote = pedido >= 512 && pedido <= 32767 ? pedido : 4096;
            w.EnvChange(1, Ucs(catalogo.Nome, 1), Ucs("master", 1));
            w.EnvChange(7, new byte[] { 5 }.Concat(Colacao).ToArray(), new byte[] { 0 });
            w.EnvChange(2, Ucs("us_english", 1), Ucs("", 1));
            byte[] prog = Ucs("Microsoft SQL Server", 1);
            w.Write((byte)0xAD);
            w.Write((ushort)(1 + 4 + prog.Length + 4));
            // TDS 7.4 is acknowledged whatever version LOGIN7 asked for, while SQL Server answers
            // with the version it agrees to.
            w.Write(new byte[] { 1, 0x74, 0, 0, 4 });
            w.Write(prog);
            w.Write(new byte[] { 12, 0, 0x07, 0xD0 });
            w.EnvChange(4, Ucs(tamPacote.ToString(), 1), Ucs("4096", 1));
            w.Write(Done(0xFD, 0, 0, 0));
            Envia(w.Bytes());
            return true;
        }

        static byte[] Ucs(string s, int prefixo)
        {
            byte[] b = Encoding.Unicode.GetBytes(s);
            byte[] r = new byte[b.Length + prefixo];
            r[0] = (byte)s.Length;
            if (prefixo == 2) r[1] = (byte)(s.Length >> 8);
            Buffer.BlockCopy(b, 0, r, prefixo, b.Length);
            return r;
        }

        // ------------------------------------------------------------ requests
        void Lote(byte[] m)
        {
            int ini = BitConverter.ToInt32(m, 0);
            string sql = Encoding.Unicode.GetString(m, ini, m.Length - ini);
            Responde(sql, new Dictionary<string, object>(), false);
        }

        void Rpc(byte[] m)
        {
            Leitor r = new Leitor(m, BitConverter.ToInt32(m, 0));
            int tam = r.U16();
            string proc = tam == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "?") : r.Ucs(tam);
            r.U16();
            List<KeyValuePair<string, object>> ps = new List<KeyValuePair<string, object>>();
            Dictionary<string, object> d = new Dictionary<string, object>();
            try
            {
                while (r.Pos < m.Length && m[r.Pos] < 0x80)
                {
                    string nome = r.Ucs(r.U8()).ToLowerInvariant();
                    byte estado = r.U8();
                    object v = r.Valor();
                    // The output flag (status bit 1) is ignored and no RETURNVALUE token is sent
                    // back, unlike SQL Server.
                    ps.Add(new KeyValuePair<string, object>(nome, (estado & 2) != 0 ? Ausente : v));
                }
                // Only sp_executesql runs, so any other procedure gives 2812 here even where SQL
                // Server has it.
                if (!string.Equals(proc, "sp_executesql", StringComparison.OrdinalIgnoreCase) || ps.Count == 0 || !(ps[0].Value is string))
                    throw new ErroSql(2812, "Could not find stored procedure '" + proc + "'.");
                foreach (KeyValuePair<string, object> p in ps.Skip(2))
                {
                    if (p.Value == Ausente)
                        throw new ErroSql(8178, "The parameterized query '(" + ps[1].Value + ")" + ps[0].Value + "' expects the parameter '" + p.Key + "', which was not supplied.");
                    d[p.Key] = p.Value;
                }
            }
            catch (Exception e)
            {
                Escritor w = new Escritor();
                w.Erro(e as ErroSql ?? new ErroSql(50000, e.Message), 16);
                w.Write(Done(0xFE, 0x02, 0, 0));
                Envia(w.Bytes());
                return;
            }
            Responde((string)ps[0].Value, d, true);
        }

        void Responde(string sql, Dictionary<string, object> ps, bool rpc)
        {
            List<Resultado> rs;
            ErroSql erro = catalogo.Executa(sql, ps, out rs);
            if (erro != null) Console.Error.WriteLine("SqlServerStandIn: error " + erro.Numero + ": " + erro.Message + "\n  in: " + sql);
            Escritor w = new Escritor();
            byte done = rpc ? (byte)0xFF : (byte)0xFD;
            for (int i = 0; i < rs.Count; i++)
            {
                Resultado r = rs[i];
                if (r.Colunas != null) w.Tabela(r);
                ushort cmd = r.Tipo == TipoComando.Select ? (ushort)0xC1 : r.Tipo == TipoComando.Insert ? (ushort)0xC3 :
                    r.Tipo == TipoComando.Update ? (ushort)0xC5 : (ushort)0;
                bool ultimo = i == rs.Count - 1 && erro == null && !rpc;
                w.Write(Done(done, (ushort)((r.Afetadas >= 0 ? 0x10 : 0) | (ultimo ? 0 : 1)), cmd, r.Afetadas < 0 ? 0 : r.Afetadas));
            }
            if (erro != null) w.Erro(erro, 16);
            if (rpc)
            {
                w.Write((byte)0x79);
                w.Write(erro == null ? 0 : -6);
                w.Write(Done(0xFE, (ushort)(erro == null ? 0 : 2), 0, 0));
            }
            else if (erro != null || rs.Count == 0) w.Write(Done(0xFD, (ushort)(erro == null ? 0 : 2), 0, 0));
            Envia(w.Bytes());
        }

        static byte[] Done(byte token, ushort estado, ushort cmd, long linhas)
        {
            byte[] b = new byte[13];
            b[0] = token;
            BitConverter.GetBytes(estado).CopyTo(b, 1);
            BitConverter.GetBytes(cmd).CopyTo(b, 3);
            BitConverter.GetBytes(linhas).CopyTo(b, 5);
            return b;
        }

        // ------------------------------------------------------------ token writer
        class Escritor : BinaryWriter
        {
            public Escritor() : base(new MemoryStream(), Encoding.Unicode) { }

            public byte[] Bytes() { return ((MemoryStream)BaseStream).ToArray(); }

            public void EnvChange(byte tipo, byte[] novo, byte[] velho)
            {
                Write((byte)0xE3);
                Write((ushort)(1 + novo.Length + velho.Length));
                Write(tipo);
                Write(novo);
                Write(velho);
            }

            public void Erro(ErroSql e, byte classe)
            {
                byte[] msg = Ucs(e.Message, 2), srv = Ucs("SqlServerStandIn", 1);
                Write((byte)0xAA);
                Write((ushort)(4 + 1 + 1 + msg.Length + srv.Length + 1 + 4));
                Write(e.Numero);
                Write((byte)1);
                Write(classe);
                Write(msg);
                Write(srv);
                Write((byte)0);
                Write(1);
            }

            public void Tabela(Resultado r)
            {
                Write((byte)0x81);
                Write((ushort)r.Colunas.Count);
                foreach (Coluna c in r.Colunas)
                {
                    // Every column is sent as nullable with user type 0, while SQL Server sends
                    // each column's own nullability.
                    Write(0);
                    Write((ushort)1);
                    Write(c.Tipo);
                    if (c.Tipo == TipoTds.NVarChar) { Write((ushort)0xFFFF); Write(Colacao); }
                    else if (c.Tipo == TipoTds.VarBinary) Write((ushort)0xFFFF);
                    else if (c.Tipo == TipoTds.NumericN) { Write(c.Tam); Write(c.Precisao); Write(c.Escala); }
                    else Write(c.Tam);
                    Write(Ucs(c.Nome, 1));
                }
                foreach (object[] l in r.Linhas)
                {
                    Write((byte)0xD1);
                    for (int i = 0; i < l.Length; i++) Valor(r.Colunas[i], l[i]);
                }
            }

            void Valor(Coluna c, object v)
            {
                bool plp = c.Tipo == TipoTds.NVarChar || c.Tipo == TipoTds.VarBinary;
                if (v is DBNull)
                {
                    if (plp) Write(ulong.MaxValue); else Write((byte)0);
                    return;
                }
                if (plp)
                {
                    byte[] b = v as byte[] ?? Encoding.Unicode.GetBytes((string)v);
                    Write((ulong)b.Length);
                    if (b.Length > 0) { Write(b.Length); Write(b); }
                    Write(0);
                    return;
                }
                Write(c.Tam);
                switch (c.Tipo)
                {
                    case TipoTds.IntN:
                        if (c.Tam == 4) Write((int)(long)v); else Write((long)v);
                        break;
                    case TipoTds.FltN: Write((double)v); break;
                    case TipoTds.DateTimeN:
                        DateTime d = (DateTime)v;
                        long t = (long)Math.Round(d.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
                        int dias = (d.Date - Base).Days;
                        if (t >= 300L * 86400) { t = 0; dias++; }
                        Write(dias);
                        Write((uint)t);
                        break;
                    case TipoTds.NumericN:
                        decimal m = Math.Round((decimal)(double)v, c.Escala);
                        for (int k = 0; k < c.Escala; k++) m *= 10;
                        int[] bits = decimal.GetBits(Math.Abs(decimal.Truncate(m)));
                        Write((byte)(m < 0 ? 0 : 1));
                        Write(bits[0]); Write(bits[1]); Write(bits[2]); Write(0);
                        break;
                }
            }
        }

        // ------------------------------------------------------------ RPC parameter reader
        // SqlClient infers the types from the project's values: int INTN, double FLTN, DateTime DATETIMN,
        // decimal NUMERICN, string (and DBNull) NVARCHAR, byte[] BIGVARBINARY.
        class Leitor
        {
            readonly byte[] b;
            public int Pos;

            public Leitor(byte[] dados, int pos) { b = dados; Pos = pos; }

            public byte U8() { return b[Pos++]; }
            public int U16() { Pos += 2; return BitConverter.ToUInt16(b, Pos - 2); }
            public string Ucs(int chars) { Pos += 2 * chars; return Encoding.Unicode.GetString(b, Pos - 2 * chars, 2 * chars); }
            byte[] Bytes(long n) { byte[] r = new byte[n]; Buffer.BlockCopy(b, Pos, r, 0, (int)n); Pos += (int)n; return r; }

            public object Valor()
            {
                byte t = U8();
                switch (t)
                {
                    case 0x26: case 0x6D: case 0x6F:
                        U8();
                        return Converte(t, Bytes(U8()), 0);
                    case 0x6C:
                        U8(); U8();
                        byte escala = U8();
                        return Converte(t, Bytes(U8()), escala);
                    case 0xE7: case 0xA5:
                        int max = U16();
                        if (t == 0xE7) Pos += 5;
                        byte[] v = max == 0xFFFF ? Plp() : Curto();
                        return v == null ? DBNull.Value : t == 0xE7 ? Encoding.Unicode.GetString(v) : (object)v;
                }
                // Other parameter types, bit or money for instance, end the call with error 50000
                // here, while SQL Server accepts them.
                throw new NotSupportedException("TDS type 0x" + t.ToString("X2") + " in an RPC parameter");
            }

            byte[] Curto()
            {
                int n = U16();
                return n == 0xFFFF ? null : Bytes(n);
            }

            byte[] Plp()
            {
                ulong total = BitConverter.ToUInt64(b, Pos);
                Pos += 8;
                if (total == ulong.MaxValue) return null;
                MemoryStream m = new MemoryStream();
                for (int n; (n = BitConverter.ToInt32(b, Pos)) > 0; ) { Pos += 4; m.Write(b, Pos, n); Pos += n; }
                Pos += 4;
                return m.ToArray();
            }

            static object Converte(byte t, byte[] v, byte escala)
            {
                if (v.Length == 0) return DBNull.Value;
                switch (t)
                {
                    case 0x6D:
                        return BitConverter.ToDouble(v, 0);
                    case 0x6F:
                        return Datas.Texto(Base.AddDays(BitConverter.ToInt32(v, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(v, 4) / 0.3)));
                    case 0x6C:
                        double x = 0;
                        for (int i = v.Length - 1; i >= 1; i--) x = x * 256 + v[i];
                        // Going through double keeps about 15 significant digits, while SQL Server
                        // keeps the numeric exact.
                        return (v[0] == 1 ? 1 : -1) * x / Math.Pow(10, escala);
                }
                long r = 0;
                for (int i = v.Length - 1; i >= 0; i--) r = r << 8 | v[i];
                if (v.Length > 1 && v.Length < 8 && (v[v.Length - 1] & 0x80) != 0) r -= 1L << (8 * v.Length);
                return r;
            }
        }
    }
}
