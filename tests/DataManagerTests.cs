using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MagicAccess;
using MagicData;
using MagicResponse;
using Xunit;

namespace Backend.Tests
{
    public class DataManagerTests
    {
        /// <summary>
        /// Its property names match the Articolo table's columns, so it can be passed to the insert
        /// and update calls and read back with dataTo.
        /// </summary>
        public class Articolo
        {
            public int Id { get; set; }
            public string Nome { get; set; }
            public double Prezzo { get; set; }
            public DateTime Arrivo { get; set; }
        }

        /// <summary>
        /// It has no Id, matching the Nota table, which has no identity column.
        /// </summary>
        public class Nota
        {
            public string Testo { get; set; }
            public decimal Importo { get; set; }
        }

        /// <summary>
        /// Supplies server, catalog, user and password for the DataManager constructor that takes
        /// an ICredentialToken.
        /// </summary>
        class Token : ICredentialToken
        {
            public string DatabaseInstance { get; set; }
            public string CatalogName { get; set; }
            public string Username { get; set; }
            public string Password { get; set; }
        }

        string sorgente;

        DataManager Prepara(string dateformat = "mdy")
        {
            sorgente = Aiuto.Avvia(dateformat);
            Aiuto.Sql(sorgente, "CREATE TABLE Articolo (Id int IDENTITY(1,1) PRIMARY KEY, Nome nvarchar(50), Prezzo float, Arrivo datetime)");
            return new DataManager(sorgente, "Negozio", "sa", "pw");
        }

        /// <summary>
        /// Id stays 0; the identity column assigns the real value on insert, as the consecutive ids
        /// in the CRUD test show.
        /// </summary>
        static Articolo Nuovo(string nome)
        {
            return new Articolo { Nome = nome, Prezzo = 1.5, Arrivo = new DateTime(2021, 2, 3) };
        }

        [Fact]
        public void EachConstructorReachesTheServer()
        {
            Prepara();
            // Points the default row at this test's server so the parameterless constructor
            // reaches it.
            Aiuto.ScriviConnList(new[] { "default", sorgente, "Negozio", "sa", "pw" });
            Credential credential = new Credential(sorgente, "Negozio", "sa", "pw");
            // Covers three forms: parameterless (reads the default row), token, and explicit
            // Response, credential and DataAccess.
            DataManager[] managers =
            {
                new DataManager(),
                new DataManager(new Token { DatabaseInstance = sorgente, CatalogName = "Negozio", Username = "sa", Password = "pw" }),
                new DataManager(new Response(), credential, new DataAccess(credential))
            };
            foreach (DataManager dm in managers)
            {
                dm.insRecord("Articolo", Nuovo("Penna"));
            }
            // One insert per manager gives three rows in one table, so all three reached the same
            // server.
            Assert.Equal(3, managers[0].getAllRecords("Articolo").Rows.Count);
            // Default now points at port 1, where nothing listens, while the "negozio" row points
            // at the live server.
            Aiuto.ScriviConnList(new[] { "default", "127.0.0.1,1", "Negozio", "sa", "pw" }, new[] { "negozio", sorgente, "Negozio", "sa", "pw" });
            // Succeeds because the named constructor picks the "negozio" row, not the default one.
            new DataManager("negozio");
            // The parameterless constructor now reads the unreachable default row and throws.
            Assert.Throws<Exception>(() => new DataManager());
        }

        [Fact]
        public void UnreachableServerMakesTheConstructorThrow()
        {
            Exception e = Assert.Throws<Exception>(() => new DataManager("127.0.0.1,1", "Negozio", "sa", "pw"));
            // The constructor fails while reading the server's date format, before any table is
            // touched.
            Assert.StartsWith("Error reading date format", e.Message);
        }

        [Fact]
        public void SpGeneratorPreparesTheNamedTablesOrEveryTable()
        {
            Prepara();
            Aiuto.Sql(sorgente, "CREATE TABLE Cliente (Codice int IDENTITY(1,1), Nome nvarchar(20))");
            ICredential credential = new Credential(sorgente, "Negozio", "sa", "pw");
            // An empty list makes SpGenerator prepare procedures for every table, which is why
            // sp_SCU_Cliente exists for Cliente.
            new SpGenerator(credential, new List<string>());
            // The generated procedure takes @Ope, an output @newId and one parameter per
            // non-identity column.
            SqlCommand cmd = new DataAccess(credential).connect("sp_SCU_Cliente");
            cmd.Parameters.AddWithValue("@Ope", "create");
            cmd.Parameters.Add("@newId", SqlDbType.Int).Direction = ParameterDirection.Output;
            cmd.Parameters.AddWithValue("@Nome", "Anna");
            cmd.Connection.Open();
            cmd.ExecuteNonQuery();
            cmd.Connection.Close();
            // The first row in a fresh IDENTITY(1,1) table gets 1.
            Assert.Equal(1, cmd.Parameters["@newId"].Value);
            // Naming a table that does not exist throws, and the message carries that name.
            Exception e = Assert.Throws<Exception>(() => new SpGenerator(credential, new List<string> { "Manca" }));
            Assert.Contains("Manca", e.Message);
        }

        [Fact]
        public void PlainCrudChangesTheRecords()
        {
            DataManager dm = Prepara();
            int penna = dm.insRecord("Articolo", Nuovo("Penna"));
            int matita = dm.insRecord("Articolo", Nuovo("Matita"));
            // Two inserts in a row take consecutive identity values.
            Assert.Equal(penna + 1, matita);
            Assert.Equal("Penna", dm.getRecord("Id", penna.ToString(), "Articolo").Rows[0]["Nome"]);
            Articolo cambiato = Nuovo("Penna rossa");
            cambiato.Id = penna;
            cambiato.Prezzo = 2.5;
            // updRecord matches the row by the object's Id and returns 0 on success.
            Assert.Equal(0, dm.updRecord("Articolo", cambiato));
            DataRow riga = dm.getRecord("Id", penna.ToString(), "Articolo").Rows[0];
            Assert.Equal("Penna rossa", riga["Nome"]);
            Assert.Equal(2.5, riga["Prezzo"]);
            // Arguments are key column, key value, column to set, new value as text, then table;
            // "3.25" lands as float 3.25.
            Assert.Equal(0, dm.updRecord("Id", matita.ToString(), "Prezzo", "3.25", "Articolo"));
            Assert.Equal(3.25, dm.getRecord("Nome", "Matita", "Articolo").Rows[0]["Prezzo"]);
            Assert.Equal(0, dm.delRecord("Id", penna.ToString(), "Articolo"));
            // Only matita's row remains after penna is deleted.
            Assert.Equal(new object[] { matita }, dm.getAllRecords("Articolo").Rows.Cast<DataRow>().Select(r => r["Id"]));
        }

        [Fact]
        public void ResponseCrudChangesTheRecords()
        {
            DataManager dm = Prepara();
            IResponse r = dm.insRecordM("Articolo", Nuovo("Penna"));
            Assert.True(r.success());
            // After an insert, data carries the new identity value.
            int penna = r.dataTo<int>();
            int matita = dm.insRecordM("Articolo", Nuovo("Matita")).dataTo<int>();
            Articolo cambiato = Nuovo("Penna rossa");
            cambiato.Id = penna;
            Assert.True(dm.updRecordM("Articolo", cambiato).success());
            // dataTo<Articolo> maps the single returned row back onto an object.
            Assert.Equal("Penna rossa", dm.getRecordM("Id", penna.ToString(), "Articolo").dataTo<Articolo>().Nome);
            Assert.True(dm.updRecordM("Id", matita.ToString(), "Nome", "Matita blu", "Articolo").success());
            Assert.Equal(1, ((DataTable)dm.getRecordM("Nome", "Matita blu", "Articolo").data()).Rows.Count);
            Assert.True(dm.delRecordM("Id", penna.ToString(), "Articolo").success());
            List<Articolo> tutti = dm.getAllRecordsM("Articolo").dataTo<List<Articolo>>();
            Assert.Equal(new[] { "Matita blu" }, tutti.Select(a => a.Nome));
        }

        [Fact]
        public void ATableWithoutIdentityTakesRowsAndKeepsDecimals()
        {
            DataManager dm = Prepara();
            Aiuto.Sql(sorgente, "CREATE TABLE Nota (Testo nvarchar(20), Importo decimal(5, 2))");
            // Without an identity column insRecord returns -1 instead of an id.
            Assert.Equal(-1, dm.insRecord("Nota", new Nota { Testo = "uno", Importo = 1.75m }));
            IResponse r = dm.insRecordM("Nota", new Nota { Testo = "due", Importo = 0.5m });
            Assert.True(r.success());
            Assert.Equal(-1, (int)r.dataTo<int>());
            List<Nota> note = dm.getAllRecordsM("Nota").dataTo<List<Nota>>();
            // decimal(5,2) values come back exactly, 1.75 then 0.5, in insertion order.
            Assert.Equal(new[] { 1.75m, 0.5m }, note.Select(n => n.Importo));
        }

        [Fact]
        public void FailuresComeBackAsFailedResponses()
        {
            DataManager dm = Prepara();
            IResponse r = dm.getAllRecordsM("Manca");
            Assert.True(r.fail());
            // A missing table gives this fixed message rather than the server's text.
            Assert.Equal("Table Manca connection fail", r.message());
            r = dm.getRecordM("Colore", "rosso", "Articolo");
            Assert.True(r.fail());
            // An unknown column passes the server's error text through in the message.
            Assert.Contains("Invalid column name 'Colore'.", r.message());
        }

        [Theory]
        [InlineData("dmy")]
        [InlineData("mdy")]
        public void ADateIsStoredAsTheSameDateUnderEachDateFormat(string dateformat)
        {
            // Under dmy, month 2 and day 3 written ambiguously would be read as 2 March; equality
            // here, seconds included, shows the stored date matches under both formats.
            DataManager dm = Prepara(dateformat);
            Articolo articolo = Nuovo("Penna");
            articolo.Arrivo = new DateTime(2021, 2, 3, 14, 5, 9);
            dm.insRecord("Articolo", articolo);
            Assert.Equal(articolo.Arrivo, dm.getAllRecords("Articolo").Rows[0]["Arrivo"]);
        }
    }
}
