/*
 * Wraps table reads and writes against SQL Server behind stored procedures, turning caller values
 * and plain objects into command parameters. Every constructor first builds its Response,
 * Credential and DataAccess fields and then queries the server's date format, so creating an
 * instance needs a reachable database. Each public operation first runs ConnectTable, which builds
 * an SpGenerator for the table. It then gets a command from DataAccess.connect for either the
 * shared "sp_SUD" procedure or a per-table "sp_SCU_" procedure, fills parameters through
 * PrepareParameter and converti, and closes the connection in a finally block. Plain methods
 * return data or an int and raise exceptions on database errors. The methods ending in M report
 * the outcome through the shared Response field instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Data;
using System.Data.SqlClient;
using Credential = MagicAccess.Credential;
using DataAccess = MagicAccess.DataAccess;
using ICredential = MagicAccess.ICredential;
using IDataAccess = MagicAccess.IDataAccess;
using IResponse = MagicResponse.IResponse;
using Response = MagicResponse.Response;

using System.Reflection;

namespace MagicData
{
    /// <summary>
    /// Data Manager class is the header class of DataLib, inside it is possible choose the right initialze constructor,
    /// which lead the overloaded execution.
    /// Data Manager assume to be the data layer middleware.
    /// </summary>
    public class DataManager : IDataManager, IDataManagerBase, IDataManagerExtended
    {
        /// <summary>
        /// Connection string name handed to Credential.getConnectionString in sp_Exec. Only the
        /// single-string constructor sets it; every other constructor leaves it empty.
        /// </summary>
        string ConnectionName = string.Empty;
        /// <summary>
        /// Server date order read once by GetDateFormat in the constructor. converti uses it to lay
        /// out DateTime parameter text.
        /// </summary>
        string dateformat;
        IDataAccess DataAccess;
        /// <summary>
        /// Shared result object. The M methods assign their outcome into it and return this same
        /// instance, so each call overwrites what the previous call stored.
        /// </summary>
        IResponse Response;
        ICredential Credential;

        /// <summary>
        /// Maps a type name to the value placed in a SQL parameter. The integer aliases return a
        /// boxed Int32, and Convert.ToInt32 throws on text such as "" or "abc". Every other branch
        /// returns the value as a string. A type name not listed, "System.String" included, falls
        /// through and returns the input unchanged.
        /// </summary>
        object converti(string value, string tipo)
        {
            switch (tipo)
            {
                case "integer":
                case "Integer":
                case "Int":
                case "Numero":
                case "Number":
                case "numero":
                case "number":
                case "Num":
                case "num":
                case "int":
                case "Int32":
                case "int32":
                case "System.Int32":
                case "intero":
                case "Intero":
					return Convert.ToInt32(value);
				case "String":
                case "string":
                case "Stringa":
                case "stringa":
                    value = Convert.ToString(value);
                    break;
                // Reparses the text and rebuilds it in the server's day/month order without zero
                // padding. A minute of 5 prints as "5", not "05".
                case ("System.DateTime"):
					DateTime mydt = Convert.ToDateTime(value);
                    // With "dmy" the pattern "{2}/{1}/{0}" writes day/month/year, and with "mdy"
                    // it writes month/day/year. Any other setting, or no setting, gives
                    // year/month/day.
                    switch (dateformat)
                    {
                        case "mdy":
                            value = string.Format("{1}/{2}/{0} {3}:{4}:{5}", mydt.Year, mydt.Month, mydt.Day, mydt.Hour, mydt.Minute, mydt.Second);
                            break;
                        case "dmy":
                            value = string.Format("{2}/{1}/{0} {3}:{4}:{5}", mydt.Year, mydt.Month, mydt.Day, mydt.Hour, mydt.Minute, mydt.Second);
                            break;
                        default:
                            value = string.Format("{0}/{1}/{2} {3}:{4}:{5}", mydt.Year, mydt.Month, mydt.Day, mydt.Hour, mydt.Minute, mydt.Second);
                            break;
                    }
                    break;
                case ("System.Double"):
                case ("System.Single"):
                case ("Single"):
                case ("single"):
                case ("Double"):
                case ("double"):
                case ("float"):
                    // Turns a decimal comma into a point, so "3,5" becomes "3.5". The value stays
                    // a string.
                    value = Convert.ToString(value).Replace(",",".");
                    break;
            }
            return value;
        }

        /// <summary>
        /// Sets one parameter on the command. If the command already holds a parameter with that
        /// name, only its value is overwritten; otherwise a new one is added with AddWithValue.
        /// When bNullable is true and Valore is "", DBNull is stored and converti is skipped. With
        /// bNullable false, "" goes through converti and can throw for integer types.
        /// </summary>
        private void PrepareParameter(ref SqlCommand sqlCmd,
                                      string sParam,
                                      string Valore,
                                      string TipoVal,
                                      bool bNullable)
        {
            bool bFlag = false;
            if (bNullable && Valore == "")
            {
                bFlag = true;
            }
            if (sqlCmd.Parameters.Contains(sParam))
            {
                if (bFlag)
                {
                    sqlCmd.Parameters[sParam].Value = System.DBNull.Value;
                }
                else
                {
                    sqlCmd.Parameters[sParam].Value = converti(Valore, TipoVal);
                }
            }
            else
            {
                if (bFlag)
                {
                    sqlCmd.Parameters.AddWithValue(sParam, System.DBNull.Value);
                }
                else
                {
                    sqlCmd.Parameters.AddWithValue(sParam, converti(Valore, TipoVal)); 
                }
            }
        }

        void ObjectParameter(object param, SqlCommand sql)
        {
            PropertyInfo[] filtri = param.GetType().GetProperties();
            foreach (PropertyInfo filtro in filtri)
            {
                string val = "";
                if (filtro.GetValue(param, null) != null)
                {
                    val = filtro.GetValue(param, null).ToString(); 
                }
                // PropertyType.ToString() gives full type names such as "System.Int32" or
                // "System.DateTime", which are the forms converti matches.
                this.PrepareParameter(ref sql, "@" + filtro.Name, val, filtro.PropertyType.ToString(), false);
            }
        }

        /// <summary>
        /// Reports success only when the SpGenerator constructor completes without throwing. All
        /// its work happens in that constructor, and the instance is not kept.
        /// </summary>
        IResponse ConnectTable(IList<string> TablesList)
        {
            IResponse Response = new Response();
            try
            {
                SpGenerator spGenerator = new SpGenerator(Credential, TablesList);
                Response.Assign(true, "Connection generation success");
            }
            catch (Exception e)
            {
                Response.Assign(false, "Connection generation error : " + e.Message);
            }
            return Response;
        }

        /// <summary>
        /// Same as the list overload but passes an empty table list to SpGenerator.
        /// </summary>
        IResponse ConnectTable()
        {
            IResponse Response = new Response();
            IList<string> TablesList = new List<string>();
            try
            {
                SpGenerator spGenerator = new SpGenerator(Credential, TablesList);
                Response.Assign(true, "Connections generation success");
            }
            catch (Exception e)
            {
                Response.Assign(false, "Connections generation error : " + e.Message);
            }
            return Response;
        }

        /// <summary>
        /// Wraps one table name in a list and delegates to the list overload. It keeps that
        /// overload's success flag but replaces the message with a table-specific one.
        /// </summary>
        IResponse ConnectTable(string TableName)
        {
            IResponse Response = new Response();
            IList<string> TablesList = new List<string>();
            TablesList.Add(TableName);
            Response = ConnectTable(TablesList);
            if (Response.success())
            {
                Response.message("Table " + TableName + " connection success");
            }
            else
            {
                Response.message("Table " + TableName + " connection fail");
            }
            return Response;
        }

        /// <summary>
        /// Runs the given SQL text on a new connection built from ConnectionName and returns the
        /// rows in a new local Response, not the shared field. An open failure returns a failed
        /// Response before any fill. A fill failure is caught, and the connection is closed in
        /// finally either way.
        /// </summary>
        IResponse sp_Exec(string sp)
        {
            IResponse Response = new Response();
            DataTable datatable = new DataTable();

            SqlCommand sqlCmd = new SqlCommand();
            SqlConnection i_SqlConn = new SqlConnection(Credential.getConnectionString(ConnectionName));

            sqlCmd.Connection = i_SqlConn;
            // Timeout in seconds. The public operations set the same 120.
            sqlCmd.CommandTimeout = 120;

            SqlDataAdapter da = new SqlDataAdapter(sqlCmd);
            sqlCmd.CommandText = sp;
            try
            {
                i_SqlConn.Open();
            }
            catch (SqlException e)
            {
                Response.Assign(false, e.Message);
                return Response;
            }
            try
            {
                da.Fill(datatable);
                Response.Assign(true, "esecuzione stored avvenuta con successo", datatable);
            }
            catch (Exception e) 
            {
                Response.Assign(false, "errore esecuzione stored : " + e.Message);
            }
            finally
            {
                i_SqlConn.Close();
            }

            Response.fail();
            return Response;
        }

        /// <summary>
        /// Asks SQL Server for the date order of the session language, such as "mdy" or "dmy". It
        /// throws if the query fails, and it reads Rows[0], so it expects the query to return at
        /// least one row.
        /// </summary>
        string GetDateFormat()
        {
            IResponse Response = sp_Exec("SELECT DATEFORMAT from syslanguages where name = @@LANGUAGE");
            if (Response.fail())
            {
                throw new Exception("Error reading date format: " + Response.error());
            }
            return Response.dataTo<DataTable>().Rows[0]["dateformat"].ToString();
        }

        #region Constructors

        /// <summary>
        /// Default constructor, fallback on the default data constructor which use the App.Config
        /// the DefaultAccessConnection ConnectionString Tag be present.
        /// </summary>
        public DataManager()
        {
            this.Response = new Response();
            this.Credential = new Credential();
            this.DataAccess = new DataAccess(this.Credential);
            // The constructors end with this query, so a connection failure here surfaces as an
            // exception out of the constructor.
            dateformat = GetDateFormat();
        }

        /// <summary>
        /// Initialize constructor, use the explicit database parameter values.
        /// allow the implementation into code of different ConnectionString.
        /// </summary>
        /// <param name="dbName">Database Instance name</param>
        /// <param name="catalog">Database Catalog name</param>
        /// <param name="username">Database Login name</param>
        /// <param name="password">Database Password name</param>
        public DataManager(string dbName, string catalog, string username, string password)
        {
            this.Response = new Response();
            this.Credential = new Credential(dbName, catalog, username, password);
            this.DataAccess = new DataAccess(this.Credential);
            dateformat = GetDateFormat();
        }

        /// <summary>
        /// Initialize constructor to provide a simple credential filler.
        /// </summary>
        /// <param name="credentialToken">ICredentialToken token to pass connection values</param>
        public DataManager(ICredentialToken credentialToken)
        {
            this.Response = new Response();
            this.Credential = new Credential(credentialToken.DatabaseInstance, credentialToken.CatalogName, credentialToken.Username, credentialToken.Password);
            this.DataAccess = new DataAccess(this.Credential);
            dateformat = GetDateFormat();
        }

        /// <summary>
        /// Initialize constructor usable to configure a different connection string
        /// in the App.Config and allow multi connection.
        /// </summary>
        /// <param name="ConnectionName">Connection String tag</param>
        public DataManager(string ConnectionName)
        {
            this.Response = new Response();
            this.Credential = new Credential();
            this.DataAccess = new DataAccess(this.Credential);
            // Set before GetDateFormat so the date format query already runs through this named
            // connection.
            this.ConnectionName = ConnectionName;
            dateformat = GetDateFormat();
        }

        /// <summary>
        /// Initialize constructor.
        /// This constructor allow usage of configuration token for all main object
        /// in order to execute the data lib tasks.
        /// </summary>
        /// <param name="Response">Response token is usually usefull if you desire to pass different configured MagicResponse</param>
        /// <param name="Credential">Credential token allow the usage of different database connection.</param>
        /// <param name="DataAccess">DataAccess token allow to pass ready data layer token.</param>
        public DataManager(IResponse Response, ICredential Credential, IDataAccess DataAccess)
        {
            this.Response = Response;
            this.Credential = Credential;
            this.DataAccess = DataAccess;
            // Uses the caller's objects as given, so this Response instance is the one every M
            // method fills.
            dateformat = GetDateFormat();
        }
        #endregion

        #region Methods
        // 1) Single CRUD method expose

        public DataTable getRecord(string IdField, string IdFieldValue, string TableName)
        {
            // The ConnectTable result is ignored here. A generation failure does not stop the
            // query, which then depends on "sp_SUD" already existing.
            ConnectTable(TableName);
            DataTable datatable = new DataTable();

            SqlCommand sqlCmd = DataAccess.connect("sp_SUD");

            this.PrepareParameter(ref sqlCmd, "@TableName", TableName, "string", false);
            // "selectWhere" together with @NomeCampoSel and @ValoreSel asks "sp_SUD" for the rows
            // whose named column equals the value. All four parameters are sent as strings.
            this.PrepareParameter(ref sqlCmd, "@Ope", "selectWhere", "string", false);
            this.PrepareParameter(ref sqlCmd, "@NomeCampoSel", IdField, "string", false);
            this.PrepareParameter(ref sqlCmd, "@ValoreSel", IdFieldValue, "string", false);
            sqlCmd.CommandTimeout = 120;

            SqlDataAdapter da = new SqlDataAdapter(sqlCmd);
            try
            {
                // Fill opens the closed connection itself. A SqlException is rethrown as a plain
                // Exception that carries only its message, and other exceptions pass through
                // unchanged.
                da.Fill(datatable);
            }
            catch (SqlException e) 
            {
                throw new Exception(e.Message);
            }
            finally
            {
                sqlCmd.Connection.Close();
            }

            return datatable;
        }

        public int insRecord(string TableName, object data)
        {
            ConnectTable(TableName);
            SqlCommand sqlCmd = DataAccess.connect("sp_SCU_" + TableName);

            this.PrepareParameter(ref sqlCmd, "@Ope", "create", "string", false);
            // Declared before ObjectParameter runs, so a data property named newId would find it
            // through Parameters.Contains and overwrite its value rather than add a second
            // parameter.
            sqlCmd.Parameters.Add(new SqlParameter("@newId", SqlDbType.Int));
            sqlCmd.Parameters["@newId"].Direction = ParameterDirection.Output;
            ObjectParameter(data, sqlCmd);
            sqlCmd.CommandTimeout = 120;

            int myOut = -1;

            // Opened outside the try, so an open failure propagates as the original exception and
            // skips the finally.
            sqlCmd.Connection.Open();
            try
            {
                sqlCmd.ExecuteNonQuery();
                if (sqlCmd.Parameters["@newId"].Value is int)
                {
                    myOut = (int)sqlCmd.Parameters["@newId"].Value;
                }
            }
            catch (SqlException e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
                sqlCmd.Connection.Close();
            }
            return myOut;
        }

        /// <summary>
        /// Delete a record of a database table.
        /// </summary>
        /// <param name="IdField">Name of the column which contain the primary key eg. "les_id".</param>
        /// <param name="IdFieldValue">Value of the column eg. "12456".</param>
        /// <param name="TableName">Name of a valid table in database eg. "external_lesson".</param>
        /// <returns>0 when the delete is executed; an exception is raised on database error.</returns>
        public int delRecord(string IdField, string IdFieldValue, string TableName)
        {
            // Returns 0 once ExecuteNonQuery completes, whatever the number of rows deleted,
            // including none. Database errors reach the caller as an Exception.
            ConnectTable(TableName);
            int myOut = 0;

            SqlCommand sqlCmd = DataAccess.connect("sp_SUD");

            this.PrepareParameter(ref sqlCmd, "@TableName", TableName, "string", false);
            this.PrepareParameter(ref sqlCmd, "@Ope", "deleteWhere", "string", false);
            this.PrepareParameter(ref sqlCmd, "@NomeCampoSel", IdField, "string", false);
            this.PrepareParameter(ref sqlCmd, "@ValoreSel", IdFieldValue, "string", false);
            sqlCmd.CommandTimeout = 120;

            sqlCmd.Connection.Open();
            try
            {
                sqlCmd.ExecuteNonQuery();
            }
            catch (SqlException e)
            {
                myOut = -1; // delete esito negativo
                throw new Exception(e.Message);
            }
            finally
            {
                sqlCmd.Connection.Close();
            }
            return myOut;
        }

        public int updRecord(string TableName, object data)
        {
            ConnectTable(TableName);
            int myOut = 0;

            SqlCommand sqlCmd = DataAccess.connect("sp_SCU_" + TableName);

            this.PrepareParameter(ref sqlCmd, "@Ope", "updateWhereId", "string", false);
            ObjectParameter(data, sqlCmd);
            sqlCmd.CommandTimeout = 120;

            sqlCmd.Connection.Open();
            try
            {
                sqlCmd.ExecuteNonQuery();
            }
            catch (SqlException e)
            {
                myOut = -1;
                throw new Exception(e.Message);
            }
            finally
            {
                sqlCmd.Connection.Close();
            }

            return myOut;
        }
        
        /// <summary>
        /// Update a single row by column.
        /// </summary>
        public int updRecord(string IdField, string IdFieldValue, string FieldToUpdate, string UpdateValue, string TableName)
        {
            ConnectTable(TableName);
            int myOut = 0;

            SqlCommand sqlCmd = DataAccess.connect("sp_SUD");

            this.PrepareParameter(ref sqlCmd, "@TableName", TableName, "string", false);
            this.PrepareParameter(ref sqlCmd, "@Ope", "updateWhere", "string", false);
            this.PrepareParameter(ref sqlCmd, "@NomeCampoSel", IdField, "string", false);
            this.PrepareParameter(ref sqlCmd, "@ValoreSel", IdFieldValue, "string", false);
            this.PrepareParameter(ref sqlCmd, "@NomeCampoUp", FieldToUpdate, "string", false);
            this.PrepareParameter(ref sqlCmd, "@ValoreUp", UpdateValue, "string", false);
            sqlCmd.CommandTimeout = 120;

            sqlCmd.Connection.Open();
            try
            {
                sqlCmd.ExecuteNonQuery();
            }
            catch (SqlException e)
            {
                myOut = -1;
                throw new Exception(e.Message);
            }
            finally
            {
                sqlCmd.Connection.Close();
            }

            return myOut;
        }

        /// <summary>
        /// Fetch all the records from target table and returns the whole DataTable enumeration as result. 
        /// </summary>
        /// <param name="TableName">Name of the target table based on a valid index database eg. "lesson".</param>
        /// <returns>DataTable which represent the set of information in target table.</returns>
        public DataTable getAllRecords(string TableName)
        {
            ConnectTable(TableName);
            DataTable datatable = new DataTable();

            SqlCommand sqlCmd = DataAccess.connect("sp_SUD");

            this.PrepareParameter(ref sqlCmd, "@TableName", TableName, "string", false);
            this.PrepareParameter(ref sqlCmd, "@Ope", "select", "string", false);
            sqlCmd.CommandTimeout = 120;

            SqlDataAdapter da = new SqlDataAdapter(sqlCmd);
            try
            {
                da.Fill(datatable);
            }
            catch (SqlException e) 
            {
                throw new Exception(e.Message);
            }
            finally
            {
                sqlCmd.Connection.Close();
            }

            return datatable;
        }

        // 2) Serie di metodi CRUD che restituiscono sempre un oggetto MagicResponse in caso di esecuzione con errore, messaggio
        // di errore valorizzato, campo datatable null in caso contario verrà restituito un MagicResponse esecizione riuscita con messaggio
        // di riuscita valvalorizzato e campo datatable popolato, MagicResponse è uno standard service layer

        public IResponse getRecordM(string IdField, string IdFieldValue, string TableName)
        {
            IResponse connection;
            connection = ConnectTable(TableName);
            if (connection.fail())
            {
                return connection;
            }
            DataTable datatable = new DataTable();

            SqlCommand sqlCmd = DataAccess.connect("sp_SUD");

            this.PrepareParameter(ref sqlCmd, "@TableName",   TableName, "string", false);
            this.PrepareParameter(ref sqlCmd, "@Ope",         "selectWhere", "string", false);
            this.PrepareParameter(ref sqlCmd, "@NomeCampoSel", IdField, "string", false);
            this.PrepareParameter(ref sqlCmd, "@ValoreSel",    IdFieldValue, "string", false);
            sqlCmd.CommandTimeout = 120;

            SqlDataAdapter da = new SqlDataAdapter(sqlCmd);
            try
            {
                da.Fill(datatable);
                Response.Assign(true, "fetch single record success", datatable);
            }
            catch (SqlException e)
            {
                Response.Assign(false, e.Message);
            }
            finally
            {
                sqlCmd.Connection.Close();
            }

            return Response;
        }

        public IResponse insRecordM(string TableName, object data)
        {
            IResponse connection;
            connection = ConnectTable(TableName);
            if (connection.fail())
            {
                return connection;
            }
            SqlCommand sqlCmd = DataAccess.connect("sp_SCU_" + TableName);

            this.PrepareParameter(ref sqlCmd, "@Ope",   "create",     "string", false);
            sqlCmd.Parameters.Add(new SqlParameter("@newId", SqlDbType.Int));
            sqlCmd.Parameters["@newId"].Direction = ParameterDirection.Output;
            ObjectParameter(data, sqlCmd);
            sqlCmd.CommandTimeout = 120;

            int myOut = -1;

            // Open is wrapped separately so a connection failure yields a failed Response and
            // returns before ExecuteNonQuery. Only a SqlException is turned into a Response; other
            // exceptions still propagate.
            try
            {
                sqlCmd.Connection.Open();
            }
            catch (SqlException e)
            {
                Response.Assign(false, e.Message);
                return Response;
            }
            try
            {
                sqlCmd.ExecuteNonQuery();
                if (sqlCmd.Parameters["@newId"].Value is int)
                {
                    myOut = (int)sqlCmd.Parameters["@newId"].Value;
                }
                Response.Assign(true, "insert success", myOut);
            }
            catch (SqlException e)
            {
                Response.Assign(false, e.Message);
            }
            finally
            {
                sqlCmd.Connection.Close();
            }
            return Response;
        }

        /// <summary>
        /// Delete a record of a database table.
        /// </summary>
        /// <param name="IdField">Name of the column which contain the primary key eg. "les_id".</param>
        /// <param name="IdFieldValue">Value of the column eg. "12456".</param>
        /// <param name="TableName">Name of a valid table in database eg. "external_lesson".</param>
        /// <returns>Response token with the outcome of the delete.</returns>
        public IResponse delRecordM(string IdField, string IdFieldValue, string TableName)
        {
            IResponse connection;
            connection = ConnectTable(TableName);
            if (connection.fail())
            {
                return connection;
            }

            SqlCommand sqlCmd = DataAccess.connect("sp_SUD");

            this.PrepareParameter(ref sqlCmd, "@TableName", TableName, "string", false);
            this.PrepareParameter(ref sqlCmd, "@Ope", "deleteWhere", "string", false);
            this.PrepareParameter(ref sqlCmd, "@NomeCampoSel", IdField, "string", false);
            this.PrepareParameter(ref sqlCmd, "@ValoreSel", IdFieldValue, "string", false);
            sqlCmd.CommandTimeout = 120;

            try
            {
                sqlCmd.Connection.Open();
            }
            catch (SqlException e)
            {
                Response.Assign(false, e.Message);
                return Response;
            }
            try
            {
                sqlCmd.ExecuteNonQuery();
                Response.Assign(true, "delete success");
            }
            catch (SqlException e)
            {
                Response.Assign(false, e.Message);
            }
            finally
            {
                sqlCmd.Connection.Close();
            }
            
            return Response;
        }

        /// <summary>
        /// Returns a failed Response for ConnectTable, open or execution errors. Otherwise it
        /// reports success without any affected-row count.
        /// </summary>
        public IResponse updRecordM(string TableName, object data)
        {
            IResponse connection;
            connection = ConnectTable(TableName);
            if (connection.fail())
            {
                return connection;
            }

            SqlCommand sqlCmd = DataAccess.connect("sp_SCU_" + TableName);

            this.PrepareParameter(ref sqlCmd, "@Ope", "updateWhereId", "string", false);
            ObjectParameter(data, sqlCmd);
            sqlCmd.CommandTimeout = 120;

            try
            {
                sqlCmd.Connection.Open();
            }
            catch (SqlException e)
            {
                Response.Assign(false, e.Message);
                return Response;
            }
            try
            {
                sqlCmd.ExecuteNonQuery();
                Response.Assign(true, "update record success");
            }
            catch (SqlException e)
            {
                Response.Assign(false, e.Message);
            }
            finally
            {
                sqlCmd.Connection.Close();
            }
            return Response;
        }

        /// <summary>
        /// Update a single row by column.
        /// </summary>
        public IResponse updRecordM(string IdField, string IdFieldValue, string FieldToUpdate, string UpdateValue, string TableName)
        {
            IResponse connection;
            connection = ConnectTable(TableName);
            if (connection.fail())
            {
                return connection;
            }

            SqlCommand sqlCmd = DataAccess.connect("sp_SUD");

            this.PrepareParameter(ref sqlCmd, "@TableName", TableName, "string", false);
            this.PrepareParameter(ref sqlCmd, "@Ope", "updateWhere", "string", false);
            this.PrepareParameter(ref sqlCmd, "@NomeCampoSel", IdField, "string", false);
            this.PrepareParameter(ref sqlCmd, "@ValoreSel", IdFieldValue, "string", false);
            this.PrepareParameter(ref sqlCmd, "@NomeCampoUp", FieldToUpdate, "string", false);
            this.PrepareParameter(ref sqlCmd, "@ValoreUp", UpdateValue, "string", false);
            sqlCmd.CommandTimeout = 120;

            try
            {
                sqlCmd.Connection.Open();
            }
            catch (SqlException e)
            {
                Response.Assign(false, e.Message);
                return Response;
            }
            try 
            {
                sqlCmd.ExecuteNonQuery();
                Response.Assign(true, "field update success");
            }
            catch (SqlException e)
            {
                Response.Assign(false, e.Message);
            }
            finally
            {
                sqlCmd.Connection.Close();
            }
            return Response;
        }

        /// <summary>
        /// Fetch all the records from target table and returns the whole DataTable enumeration as result. 
        /// </summary>
        /// <param name="TableName">Name of the target table based on a valid index database eg. "lesson".</param>
        /// <returns>Response token holding the DataTable which represent the set of information in target table.</returns>
        public IResponse getAllRecordsM(string TableName)
        {
            IResponse connection;
            connection = ConnectTable(TableName);
            if (connection.fail())
            {
                return connection;
            }

            DataTable datatable = new DataTable();

            SqlCommand sqlCmd = DataAccess.connect("sp_SUD");

            this.PrepareParameter(ref sqlCmd, "@TableName", TableName, "string", false);
            this.PrepareParameter(ref sqlCmd, "@Ope", "select", "string", false);
            sqlCmd.CommandTimeout = 120;

            SqlDataAdapter da = new SqlDataAdapter(sqlCmd);

            try
            {
                da.Fill(datatable);
                Response.Assign(true, "fetch success", datatable);
            }
            catch (SqlException e)
            {
                Response.Assign(false, e.Message);
            }
            finally
            {
                sqlCmd.Connection.Close();
            }
            return Response;
        }
        #endregion
    }
}
