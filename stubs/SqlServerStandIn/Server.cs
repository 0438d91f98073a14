// Stand-in for Microsoft SQL Server, for this library's runs and tests only: it is not SQL Server.
// It speaks as much TDS 7.4 as Mono's System.Data.SqlClient needs (no encryption, any login),
// keeps its tables in memory and understands only what the library sends: the date format query,
// CREATE TABLE, the catalog queries and procedure definitions of SpGenerator, and calls of
// sp_SUD and sp_SCU_<table>. Start: mono SqlServerStandIn.exe <port> [mdy|dmy|ymd]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace SqlServerStandIn
{
    public class Server
    {
        class Colonna
        {
            public string Nome, Tipo;
            // Lunghezza: the length, or for decimal the precision
            public int Lunghezza, Scala;
            public bool Identity;
        }

        class Tabella
        {
            public List<Colonna> Colonne = new List<Colonna>();
            public List<object[]> Righe = new List<object[]>();
            public int Prossimo = 1;
        }

        class Parametro
        {
            public string Nome;
            public bool Output;
            public object Valore;
        }

        class SqlErrore : Exception
        {
            public int Numero;
            public SqlErrore(int numero, string messaggio) : base(messaggio) { Numero = numero; }
        }

        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        static readonly DateTime Base = new DateTime(1900, 1, 1);
        static readonly Colonna Intero = new Colonna { Tipo = "int" };
        const RegexOptions Opzioni = RegexOptions.IgnoreCase | RegexOptions.Singleline;

        readonly TcpListener listener;
        readonly string dateformat;
        readonly object sync = new object();
        readonly Dictionary<string, Tabella> tabelle = new Dictionary<string, Tabella>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Dictionary<string, Colonna>> procedure = new Dictionary<string, Dictionary<string, Colonna>>(StringComparer.OrdinalIgnoreCase);

        public Server(int port, string dateformat)
        {
            // Listens only on the loopback address, unlike SQL Server, whose listening addresses
            // come from its configuration.
            listener = new TcpListener(IPAddress.Loopback, port);
            this.dateformat = dateformat;
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Servi(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            Server server = new Server(int.Parse(args[0]), args.Length > 1 ? args[1] : "mdy");
            server.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + server.Port + " (dateformat " + server.dateformat + ")");
            Thread.Sleep(Timeout.Infinite);
        }

        void Servi(TcpClient client)
        {
            using (client)
            using (NetworkStream ns = client.GetStream())
            {
                try
                {
                    byte tipo;
                    byte[] richiesta;
                    while ((richiesta = Leggi(ns, out tipo)) != null)
                    {
                        MemoryStream ms = new MemoryStream();
                        BinaryWriter w = new BinaryWriter(ms);
                        switch (tipo)
                        {
                            case 0x12: PreLogin(w); break;
                            case 0x10: Login(w); break;
                            case 0x01: Batch(w, richiesta); break;
                            case 0x03: Rpc(w, richiesta); break;
                            default: Done(w, 0xFD, 0x20, 0); break;
                        }
                        Invia(ns, ms.ToArray());
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        static byte[] Leggi(Stream s, out byte tipo)
        {
            MemoryStream messaggio = new MemoryStream();
            byte[] header = new byte[8];
            tipo = 0;
            while (true)
            {
                if (!LeggiTutto(s, header))
                {
                    return null;
                }
                tipo = header[0];
                byte[] dati = new byte[(header[2] << 8 | header[3]) - 8];
                if (!LeggiTutto(s, dati))
                {
                    return null;
                }
                messaggio.Write(dati, 0, dati.Length);
                if ((header[1] & 0x01) != 0)
                {
                    return messaggio.ToArray();
                }
            }
        }

        static bool LeggiTutto(Stream s, byte[] buffer)
        {
            for (int letti = 0, n; letti < buffer.Length; letti += n)
            {
                if ((n = s.Read(buffer, letti, buffer.Length - letti)) == 0)
                {
                    return false;
                }
            }
            return true;
        }

        static void Invia(Stream s, byte[] dati)
        {
            int offset = 0, id = 1;
            do
            {
                int n = Math.Min(4088, dati.Length - offset);
                byte[] pacchetto = new byte[n + 8];
                pacchetto[0] = 0x04;
                pacchetto[1] = (byte)(offset + n == dati.Length ? 0x01 : 0x00);
                pacchetto[2] = (byte)((n + 8) >> 8);
                pacchetto[3] = (byte)(n + 8);
                pacchetto[6] = (byte)id++;
                Array.Copy(dati, offset, pacchetto, 8, n);
                s.Write(pacchetto, 0, pacchetto.Length);
                offset += n;
            }
            while (offset < dati.Length);
        }

        static void PreLogin(BinaryWriter w)
        {
            // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS
            byte[] lunghezze = { 6, 1, 1, 0, 1 };
            int offset = lunghezze.Length * 5 + 1;
            for (int i = 0; i < lunghezze.Length; i++)
            {
                w.Write(new byte[] { (byte)i, (byte)(offset >> 8), (byte)offset, 0, lunghezze[i] });
                offset += lunghezze[i];
            }
            w.Write((byte)0xFF);
            w.Write(new byte[] { 16, 0, 0, 0, 0, 0, 0x02, 0x00, 0x00 });
        }

        /// <summary>
        /// Every login is answered with success without reading the user, password or database,
        /// unlike SQL Server, which checks the credentials and can refuse the login.
        /// </summary>
        static void Login(BinaryWriter w)
        {
            w.Write((byte)0xE3);
            w.Write((ushort)(3 + Collation.Length));
            w.Write((byte)7);
            w.Write((byte)Collation.Length);
            w.Write(Collation);
            w.Write((byte)0);
            string nome = "SqlServerStandIn";
            w.Write((byte)0xAD);
            w.Write((ushort)(1 + 4 + 1 + nome.Length * 2 + 4));
            w.Write(new byte[] { 0x01, 0x74, 0x00, 0x00, 0x04 });
            BVarChar(w, nome);
            w.Write(new byte[] { 16, 0, 0, 0 });
            Done(w, 0xFD, 0, 0);
        }

        static void Done(BinaryWriter w, byte token, ushort status, long righe)
        {
            w.Write(token);
            w.Write(status);
            w.Write((ushort)0);
            w.Write(righe);
        }

        static void BVarChar(BinaryWriter w, string s)
        {
            w.Write((byte)s.Length);
            w.Write(Encoding.Unicode.GetBytes(s));
        }

        /// <summary>
        /// Every error goes out with severity 16 and state 1, whereas SQL Server reports each
        /// error's own level, for example level 15 for syntax error 102.
        /// </summary>
        static void Errore(BinaryWriter w, SqlErrore e)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter b = new BinaryWriter(ms);
            b.Write(e.Numero);
            b.Write((byte)1);
            b.Write((byte)16);
            b.Write((ushort)e.Message.Length);
            b.Write(Encoding.Unicode.GetBytes(e.Message));
            BVarChar(b, "SqlServerStandIn");
            BVarChar(b, "");
            b.Write(1);
            w.Write((byte)0xAA);
            w.Write((ushort)ms.Length);
            w.Write(ms.ToArray());
        }

        static int SaltaHeaders(byte[] richiesta)
        {
            return BitConverter.ToInt32(richiesta, 0);
        }

        void Batch(BinaryWriter w, byte[] richiesta)
        {
            int inizio = SaltaHeaders(richiesta);
            string sql = Encoding.Unicode.GetString(richiesta, inizio, richiesta.Length - inizio);
            MemoryStream ms = new MemoryStream();
            try
            {
                long righe = Esegui(new BinaryWriter(ms), sql, new List<Parametro>());
                w.Write(ms.ToArray());
                Done(w, 0xFD, (ushort)(righe >= 0 ? 0x10 : 0), Math.Max(righe, 0));
            }
            catch (SqlErrore e)
            {
                Errore(w, e);
                Done(w, 0xFD, 0x02, 0);
            }
        }

        void Rpc(BinaryWriter w, byte[] richiesta)
        {
            try
            {
                BinaryReader r = new BinaryReader(new MemoryStream(richiesta));
                r.BaseStream.Position = SaltaHeaders(richiesta);
                int lunghezza = r.ReadUInt16();
                string nome = lunghezza == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : "?") : Encoding.Unicode.GetString(r.ReadBytes(lunghezza * 2));
                nome = Regex.Replace(nome, @"^(\[?dbo\]?\.)?\[?(.*?)\]?$", "$2");
                r.ReadUInt16();
                List<Parametro> parametri = new List<Parametro>();
                while (r.BaseStream.Position < r.BaseStream.Length)
                {
                    parametri.Add(LeggiParametro(r));
                }
                MemoryStream ms = new MemoryStream();
                long righe = Procedura(new BinaryWriter(ms), nome, parametri);
                w.Write(ms.ToArray());
                Done(w, 0xFF, (ushort)(righe >= 0 ? 0x11 : 0x01), Math.Max(righe, 0));
                w.Write((byte)0x79);
                w.Write(0);
                for (int i = 0; i < parametri.Count; i++)
                {
                    if (parametri[i].Output)
                    {
                        w.Write((byte)0xAC);
                        w.Write((ushort)i);
                        BVarChar(w, parametri[i].Nome);
                        w.Write((byte)0x01);
                        w.Write(0);
                        w.Write((ushort)0x0001);
                        ScriviTipo(w, Intero);
                        ScriviValore(w, Intero, parametri[i].Valore);
                    }
                }
                Done(w, 0xFE, 0, 0);
            }
            catch (SqlErrore e)
            {
                Errore(w, e);
                Done(w, 0xFE, 0x02, 0);
            }
        }

        static Parametro LeggiParametro(BinaryReader r)
        {
            Parametro p = new Parametro();
            p.Nome = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
            p.Output = (r.ReadByte() & 0x01) != 0;
            byte tipo = r.ReadByte();
            if (tipo == 0xE7)
            {
                int massimo = r.ReadUInt16();
                r.ReadBytes(5);
                if (massimo != 0xFFFF)
                {
                    int n = r.ReadUInt16();
                    p.Valore = n == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(n));
                    return p;
                }
                if (r.ReadUInt64() == ulong.MaxValue)
                {
                    return p;
                }
                MemoryStream testo = new MemoryStream();
                for (int n; (n = r.ReadInt32()) != 0; )
                {
                    testo.Write(r.ReadBytes(n), 0, n);
                }
                p.Valore = Encoding.Unicode.GetString(testo.ToArray());
                return p;
            }
            r.ReadByte();
            byte[] dati = r.ReadBytes(r.ReadByte());
            if (dati.Length == 0)
            {
                return p;
            }
            switch (tipo)
            {
                case 0x26: p.Valore = dati.Length == 8 ? BitConverter.ToInt64(dati, 0) : (object)BitConverter.ToInt32(dati, 0); break;
                case 0x6D: p.Valore = BitConverter.ToDouble(dati, 0); break;
                case 0x6F: p.Valore = Base.AddDays(BitConverter.ToInt32(dati, 0)).AddMilliseconds(BitConverter.ToUInt32(dati, 4) * 10 / 3.0); break;
                default: throw new SqlErrore(8016, "The incoming parameter " + p.Nome + " has a type that the stand-in does not know (0x" + tipo.ToString("X2") + ").");
            }
            return p;
        }

        static void Risultato(BinaryWriter w, List<Colonna> colonne, IEnumerable<object[]> righe)
        {
            w.Write((byte)0x81);
            w.Write((ushort)colonne.Count);
            foreach (Colonna c in colonne)
            {
                w.Write(0);
                w.Write((ushort)0x0009);
                ScriviTipo(w, c);
                BVarChar(w, c.Nome);
            }
            foreach (object[] riga in righe)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < colonne.Count; i++)
                {
                    ScriviValore(w, colonne[i], riga[i]);
                }
            }
        }

        static void ScriviTipo(BinaryWriter w, Colonna c)
        {
            switch (c.Tipo)
            {
                case "int": w.Write(new byte[] { 0x26, 4 }); break;
                case "float": w.Write(new byte[] { 0x6D, 8 }); break;
                case "datetime": w.Write(new byte[] { 0x6F, 8 }); break;
                case "decimal": w.Write(new byte[] { 0x6A, 17, (byte)c.Lunghezza, (byte)c.Scala }); break;
                default:
                    w.Write((byte)0xE7);
                    w.Write((ushort)(c.Lunghezza * 2));
                    w.Write(Collation);
                    break;
            }
        }

        static void ScriviValore(BinaryWriter w, Colonna c, object valore)
        {
            if (valore == null)
            {
                if (c.Tipo == "nvarchar") w.Write((ushort)0xFFFF); else w.Write((byte)0);
                return;
            }
            switch (c.Tipo)
            {
                case "int":
                    w.Write((byte)4);
                    w.Write((int)valore);
                    break;
                case "float":
                    w.Write((byte)8);
                    w.Write((double)valore);
                    break;
                case "datetime":
                    DateTime data = (DateTime)valore;
                    w.Write((byte)8);
                    w.Write((data.Date - Base).Days);
                    w.Write((uint)Math.Round(data.TimeOfDay.TotalMilliseconds * 3 / 10));
                    break;
                case "decimal":
                    // sign, then the value times 10^scale as a 128-bit integer
                    int[] bits = decimal.GetBits(decimal.Truncate((decimal)valore * (decimal)Math.Pow(10, c.Scala)));
                    w.Write((byte)17);
                    w.Write((byte)((decimal)valore < 0 ? 0 : 1));
                    w.Write(bits[0]);
                    w.Write(bits[1]);
                    w.Write(bits[2]);
                    w.Write(0);
                    break;
                default:
                    byte[] testo = Encoding.Unicode.GetBytes((string)valore);
                    w.Write((ushort)testo.Length);
                    w.Write(testo);
                    break;
            }
        }

        static object Valore(List<Parametro> parametri, string nome)
        {
            Parametro p = parametri.FirstOrDefault(x => string.Equals(x.Nome, "@" + nome, StringComparison.OrdinalIgnoreCase));
            return p == null ? null : p.Valore;
        }

        // Returns the row count, or -1 when the statement counts no rows.
        long Esegui(BinaryWriter w, string sql, List<Parametro> parametri)
        {
            lock (sync)
            {
                Match m;
                // Any batch naming syslanguages gets one dateformat row with the value given at
                // start, whatever the query selects. The INFORMATION_SCHEMA.TABLES branch likewise
                // ignores its WHERE clause and lists every table created here.
                if (Regex.IsMatch(sql, @"\bsyslanguages\b", Opzioni))
                {
                    Risultato(w, new List<Colonna> { new Colonna { Nome = "dateformat", Tipo = "nvarchar", Lunghezza = 3 } }, new[] { new object[] { dateformat } });
                    return 1;
                }
                if (Regex.IsMatch(sql, @"\bINFORMATION_SCHEMA\.TABLES\b", Opzioni))
                {
                    Risultato(w, new List<Colonna> { new Colonna { Nome = "TABLE_NAME", Tipo = "nvarchar", Lunghezza = 128 } }, tabelle.Keys.Select(t => new object[] { t }));
                    return tabelle.Count;
                }
                if (Regex.IsMatch(sql, @"\bINFORMATION_SCHEMA\.COLUMNS\b", Opzioni))
                {
                    Tabella t;
                    tabelle.TryGetValue(Valore(parametri, "TableName") as string ?? "", out t);
                    List<Colonna> colonne = t == null ? new List<Colonna>() : t.Colonne;
                    Risultato(w, new List<Colonna>
                    {
                        new Colonna { Nome = "COLUMN_NAME", Tipo = "nvarchar", Lunghezza = 128 },
                        new Colonna { Nome = "DATA_TYPE", Tipo = "nvarchar", Lunghezza = 128 },
                        new Colonna { Nome = "CHARACTER_MAXIMUM_LENGTH", Tipo = "int" },
                        new Colonna { Nome = "NUMERIC_PRECISION", Tipo = "int" },
                        new Colonna { Nome = "NUMERIC_SCALE", Tipo = "int" },
                        new Colonna { Nome = "IsIdentity", Tipo = "int" }
                    }, colonne.Select(c => new object[] { c.Nome, c.Tipo, c.Tipo == "nvarchar" ? (object)c.Lunghezza : null,
                        c.Tipo == "decimal" ? (object)c.Lunghezza : null, c.Tipo == "decimal" ? (object)c.Scala : null, c.Identity ? 1 : 0 }));
                    return colonne.Count;
                }
                if ((m = Regex.Match(sql, @"^\s*CREATE\s+TABLE\s+(?:\[?dbo\]?\.)?\[?(\w+)\]?\s*\((.*)\)[\s;]*$", Opzioni)).Success)
                {
                    CreaTabella(m.Groups[1].Value, m.Groups[2].Value);
                    return -1;
                }
                if ((m = Regex.Match(sql, @"^\s*CREATE\s+OR\s+ALTER\s+PROCEDURE\s+(?:\[?dbo\]?\.)?\[?(\w+)\]?(.*?)\sAS\s", Opzioni)).Success)
                {
                    // Only the procedure's parameter list is kept and its body is discarded. What
                    // sp_SUD and sp_SCU_ procedures do is fixed in SUD and SCU, so a changed body
                    // has no effect here, unlike SQL Server.
                    procedure[m.Groups[1].Value] = Regex.Matches(m.Groups[2].Value, @"@(\w+)\s+(\w+)(?:\(\s*\w+\s*(?:,\s*(\d+)\s*)?\))?").Cast<Match>().ToDictionary(
                        p => "@" + p.Groups[1].Value,
                        p => new Colonna { Tipo = p.Groups[2].Value.ToLowerInvariant(), Scala = p.Groups[3].Success ? int.Parse(p.Groups[3].Value) : 0 },
                        StringComparer.OrdinalIgnoreCase);
                    return -1;
                }
                throw new SqlErrore(102, "Incorrect syntax: the stand-in does not understand '" + sql.Trim() + "'.");
            }
        }

        void CreaTabella(string nome, string definizione)
        {
            if (tabelle.ContainsKey(nome))
            {
                throw new SqlErrore(2714, "There is already an object named '" + nome + "' in the database.");
            }
            Tabella t = new Tabella();
            // Constraint entries are skipped, and NOT NULL, PRIMARY KEY and UNIQUE are never
            // enforced on later rows, unlike SQL Server. Only int, nvarchar, float, datetime and
            // decimal columns are accepted.
            foreach (string parte in Regex.Split(definizione, @",(?![^()]*\))"))
            {
                Match m = Regex.Match(parte, @"^\s*\[?(\w+)\]?\s+(\w+)\s*(?:\(\s*(\d+)\s*(?:,\s*(\d+)\s*)?\))?(.*)$", Opzioni);
                if (Regex.IsMatch(m.Groups[1].Value, "^(PRIMARY|CONSTRAINT|UNIQUE)$", RegexOptions.IgnoreCase))
                {
                    continue;
                }
                string tipo = m.Groups[2].Value.ToLowerInvariant();
                if (!m.Success || !new[] { "int", "nvarchar", "float", "datetime", "decimal" }.Contains(tipo))
                {
                    throw new SqlErrore(2715, "Column, parameter, or variable #" + (t.Colonne.Count + 1) + ": Cannot find data type " + m.Groups[2].Value + ".");
                }
                t.Colonne.Add(new Colonna
                {
                    Nome = m.Groups[1].Value,
                    Tipo = tipo,
                    Lunghezza = m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : tipo == "decimal" ? 18 : 1,
                    Scala = m.Groups[4].Success ? int.Parse(m.Groups[4].Value) : 0,
                    Identity = Regex.IsMatch(m.Groups[5].Value, @"\bIDENTITY\b", RegexOptions.IgnoreCase)
                });
            }
            tabelle[nome] = t;
        }

        long Procedura(BinaryWriter w, string nome, List<Parametro> parametri)
        {
            if (nome == "sp_executesql")
            {
                // The parameter definition string that sp_executesql receives second is ignored;
                // the parameters after it are matched only by name.
                return Esegui(w, (string)parametri[0].Valore, parametri.Skip(2).ToList());
            }
            lock (sync)
            {
                Dictionary<string, Colonna> dichiarati;
                if (!procedure.TryGetValue(nome, out dichiarati))
                {
                    throw new SqlErrore(2812, "Could not find stored procedure '" + nome + "'.");
                }
                Parametro estraneo = parametri.FirstOrDefault(p => !dichiarati.ContainsKey(p.Nome));
                if (estraneo != null)
                {
                    throw new SqlErrore(8145, estraneo.Nome + " is not a parameter for procedure " + nome + ".");
                }
                foreach (Parametro p in parametri)
                {
                    p.Valore = Converti(dichiarati[p.Nome], p.Valore);
                }
                if (nome.Equals("sp_SUD", StringComparison.OrdinalIgnoreCase))
                {
                    return SUD(w, parametri);
                }
                if (nome.StartsWith("sp_SCU_", StringComparison.OrdinalIgnoreCase))
                {
                    return SCU(TrovaTabella(nome.Substring(7)), parametri);
                }
                // Any other defined procedure is accepted and does nothing, where SQL Server would
                // run its body.
                return -1;
            }
        }

        Tabella TrovaTabella(string nome)
        {
            Tabella t;
            if (nome == null || !tabelle.TryGetValue(nome, out t))
            {
                throw new SqlErrore(208, "Invalid object name '" + nome + "'.");
            }
            return t;
        }

        static int Indice(Tabella t, object nome)
        {
            int i = t.Colonne.FindIndex(c => c.Nome.Equals(nome as string, StringComparison.OrdinalIgnoreCase));
            if (i < 0)
            {
                throw new SqlErrore(207, "Invalid column name '" + nome + "'.");
            }
            return i;
        }

        long SUD(BinaryWriter w, List<Parametro> parametri)
        {
            Tabella t = TrovaTabella(Valore(parametri, "TableName") as string);
            string ope = Valore(parametri, "Ope") as string;
            if (ope == "select")
            {
                Risultato(w, t.Colonne, t.Righe);
                return t.Righe.Count;
            }
            if (ope != "selectWhere" && ope != "deleteWhere" && ope != "updateWhere")
            {
                return -1;
            }
            int sel = Indice(t, Valore(parametri, "NomeCampoSel"));
            object valore = Converti(t.Colonne[sel], Valore(parametri, "ValoreSel"));
            List<object[]> righe = t.Righe.Where(r => Uguale(r[sel], valore)).ToList();
            if (ope == "selectWhere")
            {
                Risultato(w, t.Colonne, righe);
            }
            else if (ope == "deleteWhere")
            {
                t.Righe.RemoveAll(righe.Contains);
            }
            else
            {
                int up = Indice(t, Valore(parametri, "NomeCampoUp"));
                object nuovo = Converti(t.Colonne[up], Valore(parametri, "ValoreUp"));
                righe.ForEach(r => r[up] = nuovo);
            }
            return righe.Count;
        }

        long SCU(Tabella t, List<Parametro> parametri)
        {
            string ope = Valore(parametri, "Ope") as string;
            int id = t.Colonne.FindIndex(c => c.Identity);
            if (ope == "create")
            {
                object[] riga = new object[t.Colonne.Count];
                for (int i = 0; i < riga.Length; i++)
                {
                    // Identity values count up by 1 from 1 in each table, ignoring any seed and
                    // increment written after IDENTITY, which SQL Server honours.
                    riga[i] = i == id ? t.Prossimo++ : Converti(t.Colonne[i], Valore(parametri, t.Colonne[i].Nome));
                }
                t.Righe.Add(riga);
                foreach (Parametro p in parametri.Where(p => p.Nome.Equals("@newId", StringComparison.OrdinalIgnoreCase)))
                {
                    p.Valore = id < 0 ? null : riga[id];
                }
                return 1;
            }
            if (ope != "updateWhereId" || id < 0)
            {
                return -1;
            }
            object chiave = Converti(t.Colonne[id], Valore(parametri, t.Colonne[id].Nome));
            List<object[]> righe = t.Righe.Where(r => Uguale(r[id], chiave)).ToList();
            foreach (object[] riga in righe)
            {
                for (int i = 0; i < riga.Length; i++)
                {
                    if (i != id)
                    {
                        riga[i] = Converti(t.Colonne[i], Valore(parametri, t.Colonne[i].Nome));
                    }
                }
            }
            return righe.Count;
        }

        static bool Uguale(object a, object b)
        {
            return a is string ? string.Equals((string)a, b as string, StringComparison.OrdinalIgnoreCase) : a != null && a.Equals(b);
        }

        object Converti(Colonna c, object valore)
        {
            if (valore == null)
            {
                return null;
            }
            try
            {
                switch (c.Tipo)
                {
                    case "int": return Convert.ToInt32(valore, CultureInfo.InvariantCulture);
                    case "float": return Convert.ToDouble(valore, CultureInfo.InvariantCulture);
                    case "datetime": return valore is DateTime ? valore : LeggiData((string)valore);
                    case "decimal": return Math.Round(Convert.ToDecimal(valore, CultureInfo.InvariantCulture), c.Scala, MidpointRounding.AwayFromZero);
                    default: return Convert.ToString(valore, CultureInfo.InvariantCulture);
                }
            }
            catch (FormatException)
            {
                throw new SqlErrore(245, "Conversion failed when converting the nvarchar value '" + valore + "' to data type " + c.Tipo + ".");
            }
        }

        // Reads a date sent as text in the order of the DATEFORMAT setting; a four-digit first number is the year,
        // followed by day and month in the setting's order, as SQL Server reads datetime.
        DateTime LeggiData(string testo)
        {
            // Only digit runs are read, so month names in the text are ignored, unlike SQL Server,
            // which accepts them in datetime strings.
            int[] n = Regex.Matches(testo, @"\d+").Cast<Match>().Select(x => int.Parse(x.Value)).Concat(new int[4]).ToArray();
            string ordine = Regex.IsMatch(testo, @"^\s*\d{4}") ? "y" + dateformat.Replace("y", "") : dateformat;
            int y = n[ordine.IndexOf('y')], mo = n[ordine.IndexOf('m')], d = n[ordine.IndexOf('d')];
            try
            {
                return new DateTime(y, mo, d, n[3], n[4], n[5]);
            }
            catch (ArgumentOutOfRangeException)
            {
                throw new SqlErrore(241, "Conversion failed when converting date and/or time from character string.");
            }
        }
    }
}
