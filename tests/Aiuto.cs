using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using MagicCrypto;
using Newtonsoft.Json;
using SqlServerStandIn;
using Xunit;

// Credential reads ConnList.apb from the current folder: the tests that write it must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.Tests
{
    static class Aiuto
    {
        // Writes ConnList.apb as Credential reads it: rows of Nome, dbName, catalog, username, password.
        public static void ScriviConnList(params string[][] connessioni)
        {
            DataTable t = new DataTable();
            foreach (string colonna in new[] { "Nome", "dbName", "catalog", "username", "password" })
            {
                t.Columns.Add(colonna);
            }
            foreach (string[] riga in connessioni)
            {
                t.Rows.Add(riga);
            }
            string cifrato = new Crypto().EncryptStringAES(JsonConvert.SerializeObject(t), "<AES_PASSPHRASE>");
            // EncryptStringAES returns base64, and the file holds the decoded raw bytes.
            File.WriteAllBytes("ConnList.apb", Convert.FromBase64String(cifrato));
        }

        public static string Avvia(string dateformat)
        {
            Server server = new Server(0, dateformat);
            server.Start();
            // Port is read after Start. SqlClient takes "host,port" as a TCP address.
            return "127.0.0.1," + server.Port;
        }

        public static void Sql(string sorgente, string sql)
        {
            // With no Initial Catalog, the statements run in the login's default database.
            using (SqlConnection conn = new SqlConnection("Data Source=" + sorgente + ";user=sa;password=pw;"))
            {
                conn.Open();
                new SqlCommand(sql, conn).ExecuteNonQuery();
            }
        }
    }
}
