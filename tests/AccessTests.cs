/*
 * Tests that Credential builds SQL Server connection strings, either from explicit values or from
 * the encrypted ConnList.apb written by Aiuto. Also tests that DataAccess turns a procedure name
 * into a stored-procedure SqlCommand bound to that credential's connection.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using MagicAccess;
using Xunit;

namespace Backend.Tests
{
    public class AccessTests
    {
        [Fact]
        public void CredentialComposesExplicitValues()
        {
            // With explicit values, the name given to getConnectionString is ignored: "altro"
            // still yields srv, cat, u, p.
            Assert.Equal("Data Source=srv;Initial Catalog=cat;user=u;password=p;", new Credential("srv", "cat", "u", "p").getConnectionString("altro"));
        }

        [Fact]
        public void CredentialReadsConnListByNameAndByDefault()
        {
            Aiuto.ScriviConnList(new[] { "default", "srv1", "cat1", "u1", "p1" }, new[] { "altro", "srv2", "cat2", "u2", "p2" });
            // A null name selects the row called "default".
            Assert.Equal("Data Source=srv1;Initial Catalog=cat1;user=u1;password=p1;", new Credential().getConnectionString(null));
            Assert.Equal("Data Source=srv2;Initial Catalog=cat2;user=u2;password=p2;", new Credential().getConnectionString("altro"));
        }

        [Fact]
        public void ConnectCallsTheStoredProcedureOnTheCredentialConnection()
        {
            SqlCommand cmd = new DataAccess(new Credential("srv", "cat", "u", "p")).connect("sp_x]y");
            // The name is wrapped in brackets and an inner "]" is doubled, so "sp_x]y" becomes
            // "[sp_x]]y]".
            Assert.Equal("[sp_x]]y]", cmd.CommandText);
            Assert.Equal(CommandType.StoredProcedure, cmd.CommandType);
            Assert.Equal("srv", cmd.Connection.DataSource);
            Aiuto.ScriviConnList(new[] { "default", "srv1", "cat1", "u1", "p1" }, new[] { "altro", "srv2", "cat2", "u2", "p2" });
            // A DataAccess built from a name looks that row up in ConnList.apb, here the srv2 row.
            Assert.Equal("srv2", new DataAccess("altro").connect("sp_x").Connection.DataSource);
            // An empty procedure name throws ArgumentNullException instead of returning a command.
            Assert.Throws<ArgumentNullException>(() => new DataAccess("altro").connect(""));
        }
    }
}
