/*
 * Builds stored-procedure commands whose connection string an ICredential supplies for the stored
 * connection name; each command carries a new, unopened SqlConnection that the caller opens and
 * disposes.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace MagicAccess {
    public class DataAccess : IDataAccess {
        ICredential Credential;
        string ConnectionName;

        /// <summary>
        /// With this constructor ConnectionName stays null, so getConnectionString receives null.
        /// </summary>
        public DataAccess(ICredential credential) {
            this.Credential = credential;
        }

        public DataAccess(string ConnectionName) {

            this.ConnectionName = ConnectionName;
            this.Credential = new Credential();
        }

        public SqlCommand connect(string storedProcedure) {
            if (string.IsNullOrEmpty(storedProcedure)) {
                throw new ArgumentNullException("il nome della stored procedure non può essere vuoto");
            }

            // Brackets with any closing bracket doubled quote the name as one identifier, so a]b
            // becomes [a]]b].
            return new SqlCommand {
                CommandText = "[" + storedProcedure.Replace("]", "]]") + "]", 
                CommandType = CommandType.StoredProcedure, 
                Connection = new SqlConnection(Credential.getConnectionString(ConnectionName))
            };
        }

    }
    
    public interface ICredential {
        String getConnectionString(string connectionName);
        String Catalog();
    }


}
