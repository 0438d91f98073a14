/*
 * Tests Response as a holder of outcome, message and data, and its dataTo<T> conversions. These
 * run between DataTable, typed lists, single objects and simple values, including nulls, empty
 * tables and refused pairs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MagicResponse;
using Xunit;

namespace Backend.Tests
{
    public class ResponseTests
    {
        public class Persona
        {
            public int Id { get; set; }
            public string Nome { get; set; }
        }

        /// <summary>
        /// It shares Nome with Persona but has a nullable Eta, to test mapping across types and an
        /// absent value.
        /// </summary>
        public class Contatto
        {
            public string Nome { get; set; }
            public int? Eta { get; set; }
        }

        static DataTable Tabella()
        {
            DataTable t = new DataTable();
            t.Columns.Add("Id", typeof(int));
            t.Columns.Add("Nome", typeof(string));
            t.Rows.Add(1, "Anna");
            t.Rows.Add(2, "Bruno");
            return t;
        }

        [Fact]
        public void AssignSetsOutcomeMessageAndData()
        {
            IResponse r = new Response();
            // A new Response counts as failed until it is assigned.
            Assert.True(r.fail());
            r.Assign(true, "fatto", 5);
            Assert.True(r.success());
            Assert.False(r.fail());
            Assert.Equal("fatto", r.message());
            // error() returns the same text as message().
            Assert.Equal("fatto", r.error());
            Assert.Equal(5, r.data());
            // Assigning only the flag switches the outcome back to failed.
            r.Assign(false);
            Assert.True(r.fail());
        }

        [Fact]
        public void DataToHandsATableOn()
        {
            DataTable t = Tabella();
            IResponse r = new Response(true, "", t);
            // Asking for a DataTable when data already is one returns the same instance.
            Assert.Same(t, (DataTable)r.dataTo<DataTable>());
            List<Persona> lista = r.dataTo<List<Persona>>();
            Assert.Equal(new[] { "Anna", "Bruno" }, lista.Select(p => p.Nome));
            // A table converted to a single object takes the first row, so Id is 1.
            Persona prima = r.dataTo<Persona>();
            Assert.Equal(1, prima.Id);
            // An empty table gives null rather than an empty list.
            Assert.Null(new Response(true, "", new DataTable()).dataTo<List<Persona>>());
            t.Rows[0]["Nome"] = DBNull.Value;
            // A DBNull cell maps to a null string, both in lists and in single objects.
            Assert.Null(r.dataTo<List<Persona>>()[0].Nome);
            Assert.Null(((Persona)r.dataTo<Persona>()).Nome);
        }

        [Fact]
        public void DataToHandsObjectsAndValuesOn()
        {
            IResponse r = new Response(true, "", new Persona { Id = 3, Nome = "Carla" });
            // A single object becomes a table with one row and one column per property.
            DataTable t = r.dataTo<DataTable>();
            Assert.Equal("Carla", t.Rows[0]["Nome"]);
            List<Persona> lista = r.dataTo<List<Persona>>();
            Assert.Equal(3, lista.Single().Id);
            // A list asked for as its own type is returned as the same instance.
            Assert.Same(lista, (List<Persona>)new Response(true, "", lista).dataTo<List<Persona>>());
            // Converting to a different class copies properties that share a name, here Nome.
            Contatto c = r.dataTo<Contatto>();
            Assert.Equal("Carla", c.Nome);
            // A null Eta becomes a DBNull cell.
            Assert.True(((DataTable)new Response(true, "", c).dataTo<DataTable>()).Rows[0].IsNull("Eta"));
            // "42" converts to int 42, and 7 converts to "7".
            Assert.Equal(42, (int)new Response(true, "", "42").dataTo<int>());
            Assert.Equal("7", (string)new Response(true, "", 7).dataTo<string>());
        }

        [Fact]
        public void DataToRefusesABindingItDoesNotAllow()
        {
            Exception e = Assert.Throws<Exception>(() => new Response(true, "", 7).dataTo<List<Persona>>());
            // The message names the source type and the generic target with its argument.
            Assert.Equal("Binding not allowed between Int32 and type List`1 of Persona", e.Message);
            // A table cannot be turned into a string.
            Assert.Throws<Exception>(() => new Response(true, "", Tabella()).dataTo<string>());
        }
    }
}
