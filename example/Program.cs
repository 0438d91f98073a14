// Example: what a caller of the library does, run against the SQL Server stand-in (stubs/).
// The stand-in's address and port are a setting of ConnList.apb, which the example writes in its folder.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using MagicAccess;
using MagicCrypto;
using MagicData;
using MagicFile;
using MagicResponse;
using Newtonsoft.Json;

namespace Example
{
    /// <summary>
    /// Property names match the columns of the Persona table that Main creates; Elenca reads rows
    /// back as Persona objects.
    /// </summary>
    public class Persona
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public double Altezza { get; set; }
        public DateTime Nascita { get; set; }
    }

    class Program
    {
        static void Main()
        {
            // Builds a one-row connection table, serializes it to JSON and stores it encrypted in
            // ConnList.apb, before any connection string is requested.
            DataTable connessioni = new DataTable();
            foreach (string colonna in new[] { "Nome", "dbName", "catalog", "username", "password" })
            {
                connessioni.Columns.Add(colonna);
            }
            connessioni.Rows.Add("default", "127.0.0.1,14330", "Esempio", "sa", "password");
            string json = JsonConvert.SerializeObject(connessioni);
            // Base64 decoding the Crypto output stores the raw salt, IV and cipher bytes; a reader
            // must Base64-encode them again before calling DecryptStringAES.
            File.WriteAllBytes("ConnList.apb", Convert.FromBase64String(new Crypto().EncryptStringAES(json, "<AES_PASSPHRASE>")));
            Console.WriteLine("ConnList.apb written: " + json);

            // The table is created with plain SqlClient so it exists before DataManager is used;
            // CREATE TABLE fails if Persona already exists, so the run needs a fresh database.
            using (SqlConnection conn = new SqlConnection(new Credential().getConnectionString(null)))
            {
                conn.Open();
                // Id is IDENTITY(1,1), so inserts leave it to the server and the first row gets 1
                // in an empty table.
                new SqlCommand("CREATE TABLE Persona (Id int IDENTITY(1,1) PRIMARY KEY, Nome nvarchar(50), Altezza float, Nascita datetime)", conn).ExecuteNonQuery();
                Console.WriteLine("table Persona created");
            }

            DataManager dm = new DataManager();
            IResponse r = dm.insRecordM("Persona", new Persona { Nome = "Mario", Altezza = 1.75, Nascita = new DateTime(1980, 2, 3) });
            // primo keeps the first row's id for the update and delete that follow.
            int primo = r.dataTo<int>();
            Console.WriteLine("insRecordM: " + r.message() + ", new id " + primo);
            int id = dm.insRecord("Persona", new Persona { Nome = "Luigi", Altezza = 1.82, Nascita = new DateTime(1983, 11, 25) });
            Console.WriteLine("insRecord: new id " + id);
            Elenca(dm.getAllRecordsM("Persona"));

            r = dm.updRecordM("Persona", new Persona { Id = primo, Nome = "Mario Rossi", Altezza = 1.76, Nascita = new DateTime(1980, 2, 3) });
            Console.WriteLine("updRecordM by object: " + r.message());
            // Key values travel as strings in this overload, hence id.ToString().
            r = dm.updRecordM("Id", id.ToString(), "Nome", "Luigi Verdi", "Persona");
            Console.WriteLine("updRecordM by field: " + r.message());
            DataTable record = dm.getRecord("Nome", "Mario Rossi", "Persona");
            // Rows[0] throws if no row matched, so this depends on the update above having renamed
            // Mario to Mario Rossi.
            Console.WriteLine("getRecord Nome = Mario Rossi: " + string.Join(", ", record.Rows[0].ItemArray));
            r = dm.delRecordM("Id", primo.ToString(), "Persona");
            Console.WriteLine("delRecordM Id = " + primo + ": " + r.message());
            Elenca(dm.getAllRecordsM("Persona"));

            // Each label in modi names the FileManager at the same index, so both arrays must keep
            // the same order and length.
            string[] modi = { "encrypted", "binary", "text lines" };
            IFileManager[] files = { new FileManager(), new FileManager(false, false), new FileManager(false, true) };
            for (int i = 0; i < files.Length; i++)
            {
                Console.WriteLine("FileManager " + modi[i] + " write: " + files[i].write(".", "esempio", "txt", "prima riga" + Environment.NewLine + "seconda riga").message());
                r = files[i].read(".", "esempio", "txt");
                // read may return a list of lines or a single string; both are shown joined with "
                // | ", and any other type makes the string cast throw.
                object dati = r.data() is IList<string> ? string.Join(" | ", (IList<string>)r.data()) : ((string)r.data()).Replace(Environment.NewLine, " | ");
                Console.WriteLine("FileManager " + modi[i] + " read: " + dati);
                Console.WriteLine("FileManager " + modi[i] + " erase: " + files[i].erase(".", "esempio", "txt").message());
            }
        }

        /// <summary>
        /// Prints the response message, then one line per Persona, with the birth date as
        /// yyyy-MM-dd, e.g. 1980-02-03.
        /// </summary>
        static void Elenca(IResponse r)
        {
            Console.WriteLine("getAllRecordsM: " + r.message());
            foreach (Persona p in r.dataTo<List<Persona>>())
            {
                Console.WriteLine("  " + p.Id + " " + p.Nome + " " + p.Altezza + " " + p.Nascita.ToString("yyyy-MM-dd"));
            }
        }
    }
}
