/*
 * Builds a SQL connection string from four fields. The four-argument constructor takes the values
 * directly. The parameterless one makes getConnectionString read ConnList.apb from the web root,
 * decrypt it with AES, deserialize the JSON into a DataTable and copy the row whose Nome matches.
 * Catalog() returns whatever the last lookup stored.
 */
using System;
using System.Data;
using System.IO;

namespace MagicAccess {

    public class Credential : ICredential {
        public string dbName = "";
        public string catalog = "";
        public string username = "";
        public string password = "";
        /// <summary>
        /// Only the four-argument constructor clears this, so those values skip the file lookup.
        /// </summary>
        private bool encrypted = true;

        public Credential() {

        }

        public Credential(string dbName, string catalog, string username, string password) {
            this.dbName = dbName;
            this.catalog = catalog;
            this.username = username;
            this.password = password;
            encrypted = false;
        }

        private string composeString() {
            
            // Example: "srv", "db", "u", "p" gives "Data Source=srv;Initial
            // Catalog=db;user=u;password=p;".
            return "Data Source=" + dbName + ";" + "Initial Catalog=" + catalog + ";" + "user=" + username + ";" + "password=" + password + ";";
        }

        private DataTable getTable(string filepath) {

            String s = string.Empty;
            DataTable t = new DataTable();
            FileStream dataFile;
            byte[] bin;

            try {
                dataFile = new FileStream(filepath, FileMode.Open);
            } catch (Exception exception) {
                // Open failures are rethrown with the inner message kept in the new text.
                throw (new Exception("errore lettura file: " + exception.Message));
            }

            bin = new byte[dataFile.Length];
            dataFile.Read(bin, 0, (int)dataFile.Length);
            dataFile.Close();
            // The raw bytes are turned into base64 because DecryptStringAES takes a string.
            String b64 = System.Convert.ToBase64String(bin);

            s = new MagicCrypto.Crypto().DecryptStringAES(b64, "<AES_PASSPHRASE>");
            
            // An empty decryption result yields an empty table.
            if (s.Length == 0)
            {
                return t;
            }

            t = Newtonsoft.Json.JsonConvert.DeserializeObject<DataTable>(s);
            
            return t;
        }

        private string getConn(string nomeConnessione, DataTable tabella) {
            
            // Quotes are doubled so the name stays one literal, e.g. O'Neil becomes 'O''Neil'.
            // Only the first match is used.
            DataRow[] rr = tabella.Select("Nome = '" + nomeConnessione.Replace("'", "''") + "'");
            
            if (rr.Length == 0)
            {
                // With no match, the fields are left unchanged.
                return composeString();
            }
            
            // A match overwrites the fields, which Catalog() then reports.
            dbName = rr[0]["dbName"].ToString();
            catalog = rr[0]["catalog"].ToString();
            username = rr[0]["username"].ToString();
            password = rr[0]["password"].ToString();
            
            return composeString();
        }

        private string getConn() {
            return composeString();
        }

        public string getConnectionString(string connectionName) {
            // A null or empty name falls back to "default".
            connectionName = string.IsNullOrEmpty(connectionName) ? "default" : connectionName;

            if (!encrypted)
            {
                return getConn();
            }

            string path = System.Web.Hosting.HostingEnvironment.MapPath("~/");
            // Outside a hosted app the combined path is just the bare file name.
            path = string.IsNullOrEmpty(path) ? "" : path;

            string filepath = Path.Combine(path, "ConnList.apb");

            DataTable t = getTable(filepath);
            return getConn(connectionName, t);
        }

        public string Catalog() {
            
            return catalog;
        }


    }
}
