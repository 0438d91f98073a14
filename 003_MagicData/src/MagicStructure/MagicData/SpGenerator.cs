/*
 * Connects with the credential's connection string, installs a generic stored procedure that
 * selects, filters, deletes or updates rows of any table named at call time, and then generates
 * one procedure per table that inserts a row or updates it by its identity column. The constructor
 * does all of this on one open connection, in a fixed order: it resolves the table list, creates
 * sp_SUD once, then reads each table's column metadata and runs the script built from it. Leggi
 * runs the catalog queries and Esegui runs the generated scripts, both on that shared connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using ICredential = MagicAccess.ICredential;

namespace MagicData
{
    /// <summary>
    /// Stored procedure generator: creates or replaces sp_SUD (select, update, delete on any table)
    /// and sp_SCU_[table] (create, update by identity) for the tables used by DataManager.
    /// </summary>
    public class SpGenerator
    {
        const string QueryTabelle = "SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE = 'BASE TABLE'";

        /// <summary>
        /// COLUMNPROPERTY yields 1 for an identity column, and ORDER BY ORDINAL_POSITION makes the
        /// generated parameters and INSERT columns follow the table's declared column order.
        /// </summary>
        const string QueryColonne =
            "SELECT COLUMN_NAME, DATA_TYPE, CHARACTER_MAXIMUM_LENGTH, NUMERIC_PRECISION, NUMERIC_SCALE, " +
            "COLUMNPROPERTY(OBJECT_ID(QUOTENAME(TABLE_SCHEMA) + '.' + QUOTENAME(TABLE_NAME)), COLUMN_NAME, 'IsIdentity') AS IsIdentity " +
            "FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @TableName ORDER BY ORDINAL_POSITION";

        /// <summary>
        /// Table and column names pass through QUOTENAME, and the two values reach sp_executesql as
        /// nvarchar(max) parameters rather than as SQL text, so SQL Server converts them to the
        /// column's type when comparing or assigning.
        /// </summary>
        const string SpSUD = @"CREATE OR ALTER PROCEDURE [sp_SUD]
    @TableName sysname,
    @Ope nvarchar(20),
    @NomeCampoSel sysname = NULL,
    @ValoreSel nvarchar(max) = NULL,
    @NomeCampoUp sysname = NULL,
    @ValoreUp nvarchar(max) = NULL
AS
BEGIN
    DECLARE @sql nvarchar(max);
    IF @Ope = 'select'
        SET @sql = N'SELECT * FROM ' + QUOTENAME(@TableName);
    ELSE IF @Ope = 'selectWhere'
        SET @sql = N'SELECT * FROM ' + QUOTENAME(@TableName) + N' WHERE ' + QUOTENAME(@NomeCampoSel) + N' = @ValoreSel';
    ELSE IF @Ope = 'deleteWhere'
        SET @sql = N'DELETE FROM ' + QUOTENAME(@TableName) + N' WHERE ' + QUOTENAME(@NomeCampoSel) + N' = @ValoreSel';
    ELSE IF @Ope = 'updateWhere'
        SET @sql = N'UPDATE ' + QUOTENAME(@TableName) + N' SET ' + QUOTENAME(@NomeCampoUp) + N' = @ValoreUp WHERE ' + QUOTENAME(@NomeCampoSel) + N' = @ValoreSel';
    EXEC sp_executesql @sql, N'@ValoreSel nvarchar(max), @ValoreUp nvarchar(max)', @ValoreSel, @ValoreUp;
END";

        public SpGenerator(ICredential credential, IList<string> TablesList)
        {
            using (SqlConnection conn = new SqlConnection(credential.getConnectionString(null)))
            {
                conn.Open();
                IList<string> tabelle = TablesList;
                // An empty list means every base table in the database. A non-empty list is used
                // as given: a name with no columns throws, but only after sp_SUD and the
                // procedures of the tables before it have been created.
                if (tabelle.Count == 0)
                {
                    tabelle = new List<string>();
                    foreach (DataRow riga in Leggi(conn, QueryTabelle, null).Rows)
                    {
                        tabelle.Add(riga["TABLE_NAME"].ToString());
                    }
                }
                Esegui(conn, SpSUD);
                foreach (string tabella in tabelle)
                {
                    DataTable colonne = Leggi(conn, QueryColonne, tabella);
                    if (colonne.Rows.Count == 0)
                    {
                        throw new Exception("Table " + tabella + " not found");
                    }
                    Esegui(conn, SpSCU(tabella, colonne));
                }
            }
        }

        /// <summary>
        /// Brackets a name and doubles any closing bracket inside it, so a]b becomes [a]]b].
        /// </summary>
        static string Quota(string nome)
        {
            return "[" + nome.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Every column becomes a parameter defaulting to NULL, with its type rebuilt from the
        /// metadata. nvarchar with length 50 gives nvarchar(50) and length -1 gives nvarchar(max);
        /// decimal with precision 10 and scale 2 gives decimal(10, 2). The identity column gets a
        /// parameter but is left out of the INSERT and SET lists and becomes the key of
        /// updateWhereId.
        /// </summary>
        static string SpSCU(string tabella, DataTable colonne)
        {
            StringBuilder parametri = new StringBuilder("    @Ope nvarchar(20),\n    @newId int = NULL OUTPUT");
            List<string> campi = new List<string>(), valori = new List<string>(), assegna = new List<string>();
            string identity = null;
            foreach (DataRow colonna in colonne.Rows)
            {
                string nome = colonna["COLUMN_NAME"].ToString();
                string tipo = colonna["DATA_TYPE"].ToString();
                if (colonna["CHARACTER_MAXIMUM_LENGTH"] != DBNull.Value)
                {
                    int lunghezza = Convert.ToInt32(colonna["CHARACTER_MAXIMUM_LENGTH"]);
                    tipo += "(" + (lunghezza == -1 ? "max" : lunghezza.ToString()) + ")";
                }
                if (tipo == "decimal" || tipo == "numeric")
                {
                    tipo += "(" + colonna["NUMERIC_PRECISION"] + ", " + colonna["NUMERIC_SCALE"] + ")";
                }
                parametri.Append(",\n    @" + nome + " " + tipo + " = NULL");
                if (colonna["IsIdentity"] != DBNull.Value && Convert.ToInt32(colonna["IsIdentity"]) == 1)
                {
                    identity = nome;
                    continue;
                }
                campi.Add(Quota(nome));
                valori.Add("@" + nome);
                assegna.Add(Quota(nome) + " = @" + nome);
            }
            string sql = "CREATE OR ALTER PROCEDURE " + Quota("sp_SCU_" + tabella) + "\n" + parametri + "\nAS\nBEGIN\n" +
                "    IF @Ope = 'create'\n    BEGIN\n" +
                "        INSERT INTO " + Quota(tabella) + " (" + string.Join(", ", campi) + ") VALUES (" + string.Join(", ", valori) + ");\n" +
                "        SET @newId = SCOPE_IDENTITY();\n    END\n";
            // A table without an identity column gets only the create branch, since there is no
            // key to update by.
            if (identity != null)
            {
                sql += "    ELSE IF @Ope = 'updateWhereId'\n" +
                    "        UPDATE " + Quota(tabella) + " SET " + string.Join(", ", assegna) + " WHERE " + Quota(identity) + " = @" + identity + ";\n";
            }
            return sql + "END";
        }

        static DataTable Leggi(SqlConnection conn, string query, string tabella)
        {
            DataTable risultato = new DataTable();
            using (SqlCommand cmd = new SqlCommand(query, conn))
            {
                if (tabella != null)
                {
                    cmd.Parameters.AddWithValue("@TableName", tabella);
                }
                new SqlDataAdapter(cmd).Fill(risultato);
            }
            return risultato;
        }

        static void Esegui(SqlConnection conn, string sql)
        {
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                cmd.ExecuteNonQuery();
            }
        }
    }
}
