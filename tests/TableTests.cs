/*
 * Integration tests run the library's table, view and table-function classes against a live
 * database reached through the fixture's connection string. Each test first creates its schema
 * objects with raw SQL, then checks what the generated statements return. The three entity classes
 * at the top map dbo objects by schema name, entity name and a column array. Every test builds its
 * own helper. Some open the connection by hand and close it at the end, while others leave it to
 * the helper and assert that it is closed after each statement.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Threading;
using System.Xml;
using Tdo.Common.Entities;
using Tdo.Common.Entities.Tables;
using Tdo.Common.Entities.Views;
using Tdo.Common.Programmability;
using Tdo.Common.Helper;
using Tdo.Common.TdoSqlExpressionDom;
using Tdo.Common.TdoTypes;
using Xunit;

namespace Tdo.Tests
{
    /// <summary>A caller's view over the long names of dbo.Staff.</summary>
    public class LongNamesView : TdoViewBase
    {
        public TdoInt32 Id;
        public TdoString Name;

        public LongNamesView()
        {
            SchemaName = "dbo";
            EntityName = "LongNames";
            Id = new TdoInt32(false, false, 0, 0, "", "Id", 0, true, true, this);
            // Name is built with true as its first argument, unlike Id, and dbo.Staff declares
            // Name as its only NULL column.
            Name = new TdoString(true, false, 0, 0, "", "Name", 50, true, false, this);
            pTdoColumns = new ITdoColumn[] { Id, Name };
        }
    }

    /// <summary>A caller's orders table with a column of each kind the library types.</summary>
    public class OrdersTable : TdoTableBase
    {
        public TdoInt32 Id;
        public TdoString Customer;
        public TdoMoney Total;
        public TdoDateTime Placed;
        public TdoBoolean Paid;
        public TdoString Note;

        public OrdersTable()
        {
            SchemaName = "dbo";
            EntityName = "Orders";
            // Id is the only Orders column built with true as its second argument followed by 1,
            // 1. The same pair of ones appears as IDENTITY(1,1) on Id in the table that
            // CreateOrders creates.
            Id = new TdoInt32(false, true, 1, 1, "", "Id", 0, true, true, this);
            Customer = new TdoString(false, false, 0, 0, "", "Customer", 20, false, false, this);
            Total = new TdoMoney(false, false, 0, 0, "", "Total", 0, false, false, this);
            Placed = new TdoDateTime(false, false, 0, 0, "", "Placed", 0, false, false, this);
            Paid = new TdoBoolean(false, false, 0, 0, "", "Paid", 0, false, false, this);
            // Note is the only Orders column built with true as its first argument, and the
            // created table declares Note as its only NULL column. The tests read it back as
            // IsNull or DBNull.
            Note = new TdoString(true, false, 0, 0, "", "Note", 50, false, false, this);
            pTdoColumns = new ITdoColumn[] { Id, Customer, Total, Placed, Paid, Note };
        }
    }

    /// <summary>A caller's table-valued function over dbo.Orders with one table parameter.</summary>
    public class BigOrdersFunction : TdoTableFunctionBase
    {
        public TdoInt32 Id;
        public TdoString Customer;

        public BigOrdersFunction()
        {
            SchemaName = "dbo";
            EntityName = "BigOrders";
            Id = new TdoInt32(false, false, 0, 0, "", "Id", 0, true, false, this);
            Customer = new TdoString(false, false, 0, 0, "", "Customer", 20, true, false, this);
            pTdoColumns = new ITdoColumn[] { Id, Customer };
            // One money parameter is declared here. That is why AssignTableParameters in the last
            // test takes one value and throws ArgumentException for two.
            pTableParameters = new SqlParameter[] { new SqlParameter("@Min", SqlDbType.Money) };
        }
    }

    [Collection("StandIn")]
    public class TableTests
    {
        /// <summary>
        /// Drops and recreates dbo.Orders so identities restart, then seeds three rows. They are
        /// ann, bob and cy with Ids 1, 2 and 3 and Totals 10, 25.5 and 40. Only bob is unpaid and
        /// only bob has a Note. The tests' expected values all derive from these rows, so changing
        /// the seed breaks their assertions.
        /// </summary>
        private static OrdersTable CreateOrders(TdoHelperBase helper)
        {
            helper.ExecuteNonQuery("DROP TABLE IF EXISTS dbo.Orders; CREATE TABLE dbo.Orders (Id int IDENTITY(1,1) PRIMARY KEY, Customer nvarchar(20) NOT NULL, Total money NOT NULL, Placed datetime NOT NULL, Paid bit NOT NULL, Note nvarchar(50) NULL)");
            helper.ExecuteNonQuery("INSERT INTO dbo.Orders (Customer, Total, Placed, Paid, Note) VALUES (N'ann', 10, '2026-01-02', 1, NULL); INSERT INTO dbo.Orders (Customer, Total, Placed, Paid, Note) VALUES (N'bob', 25.5, '2026-02-03', 0, N'rush'); INSERT INTO dbo.Orders (Customer, Total, Placed, Paid, Note) VALUES (N'cy', 40, '2026-03-04', 1, NULL)");
            OrdersTable orders = new OrdersTable();
            orders.TdoHelper = helper;
            return orders;
        }

        private readonly StandInFixture standIn;

        /// <summary>
        /// xUnit supplies the shared collection fixture through this constructor, and the tests
        /// read only its ConnectionString.
        /// </summary>
        public TableTests(StandInFixture standIn)
        {
            this.standIn = standIn;
        }

        [Fact]
        public void InsertReadsIdentityUpdateAndDeletePickRowsByWhere()
        {
            TdoHelperBase helper = new TdoHelperBase(standIn.ConnectionString);
            // Dropping People first makes the select below fail on a missing table.
            helper.ExecuteNonQuery("DROP TABLE IF EXISTS dbo.People");
            PeopleTable people = new PeopleTable();
            people.TdoHelper = helper;
            // The failing select throws SqlException. The next line shows the helper still closes
            // the connection it opened for that statement.
            Assert.Throws<SqlException>(() => people.SelectDataTable(Clause.Where(people.Id > 0)));
            Assert.Equal(ConnectionState.Closed, helper.Connection.State);
            helper.ExecuteNonQuery("CREATE TABLE dbo.People (Id int IDENTITY(1,1) PRIMARY KEY, Name nvarchar(50) NULL, Badge xml NULL)");
            people.Name.Value = "ann";
            // Insert returns the affected row count and writes the new identity back into Id, so
            // the first row gets 1.
            Assert.Equal(1, people.Insert());
            Assert.Equal(1, people.Id.Value);
            people.Name.Value = "bob";
            people.Badge.Value = new SqlXml(XmlReader.Create(new StringReader("<b lang=\"en\"/>")));
            people.Insert();
            Assert.Equal(2, people.Id.Value);
            // Only Name changes before this update, and the Where clause limits it to the row with
            // Id 2, so exactly one row is affected.
            people.Name.Value = "ben";
            Assert.Equal(1, people.Update(Clause.Where(people.Id == 2)));
            Assert.Equal(1, people.Delete(Clause.Where(people.Name == "ann")));
            // The % operator is used as a LIKE pattern here. After ann is deleted, only ben starts
            // with b.
            DataTable rows = people.SelectDataTable(Clause.Where(people.Name % "b%"));
            Assert.Equal(1, rows.Rows.Count);
            Assert.Equal("ben", rows.Rows[0]["Name"]);
            Assert.True(people.SelectFirstRow(Clause.Where(people.Id == 2)));
            // The xml comes back from the server re-serialized with a space before the
            // self-closing slash, so the string differs from the one inserted.
            Assert.Equal("<b lang=\"en\" />", people.Badge.Value.Value);
        }

        [Fact]
        public void ViewIsSelectedLikeATable()
        {
            TdoHelperBase helper = new TdoHelperBase(standIn.ConnectionString);
            helper.ExecuteNonQuery("CREATE TABLE dbo.Staff (Id int NOT NULL PRIMARY KEY, Name nvarchar(50) NULL)");
            helper.ExecuteNonQuery("INSERT INTO dbo.Staff (Id, Name) VALUES (1, N'al'); INSERT INTO dbo.Staff (Id, Name) VALUES (2, N'alexandra'); INSERT INTO dbo.Staff (Id, Name) VALUES (3, N'christopher')");
            // The view keeps names longer than five characters: alexandra (Id 2) and christopher
            // (Id 3), but not al (Id 1).
            helper.ExecuteNonQuery("CREATE VIEW dbo.LongNames AS SELECT Id, Name FROM dbo.Staff WHERE LEN(Name) > 5");
            LongNamesView view = new LongNamesView();
            view.TdoHelper = helper;
            // Of the rows the view keeps, only Id 3 passes Id > 2, so SelectFirstRow loads
            // christopher into the fields. The Exists check on Id 1 is false because al is
            // filtered out.
            Assert.True(view.SelectFirstRow(Clause.Where(view.Id > 2)));
            Assert.Equal("christopher", view.Name.Value.Value);
            Assert.False(view.Exists(Clause.Where(view.Id == 1)));
        }
    
        [Fact]
        public void SelectsFilterSortAndReadValuesBack()
        {
            TdoHelperBase helper = new TdoHelperBase(standIn.ConnectionString);
            OrdersTable orders = CreateOrders(helper);
            // The connection is opened by hand and closed only at the end of the test, so the
            // reader below is read on a connection this test controls.
            helper.OpenConnection();
            List<string> names = new List<string>();
            // The range matches Ids 1 and 2, and the list matches cy, so all three rows qualify.
            // Sorting by Total descending gives 40, 25.5 and 10, which is cy, bob, ann. Only
            // Customer is selected, so it is ordinal 0.
            using (SqlDataReader reader = orders.SelectDataReader(Clause.Where(orders.Id == new TdoWhereRange(1, 2) | orders.Customer == new object[] { "cy" }) + Clause.OrderBy(orders.Total, OrderByOperator.Desc), orders.Customer))
            {
                while (reader.Read())
                {
                    names.Add(reader.GetString(0));
                }
            }
            Assert.Equal(new[] { "cy", "bob", "ann" }, names.ToArray());
            SqlDataAdapter adapter;
            // ann is paid but only 10 and bob is unpaid, so only cy passes. The out adapter's
            // SelectCommand is checked further down.
            DataTable paid = orders.SelectDataTable(Clause.Where(orders.Paid == true & orders.Total > 20m), out adapter);
            Assert.Equal("cy", Assert.Single(paid.Rows.Cast<DataRow>())["Customer"]);
            // Negating Total > 20 keeps ann. OR-ing Customer == cy adds cy, and ordering by Id
            // gives ann then cy.
            DataTable notBig = orders.SelectDataTable(Clause.Where(!(orders.Total > 20m) | orders.Customer == "cy") + Clause.OrderBy(orders.Id, OrderByOperator.Asc));
            Assert.Equal(new[] { "ann", "cy" }, notBig.Rows.Cast<DataRow>().Select(row => (string)row["Customer"]).ToArray());
            Assert.NotNull(adapter.SelectCommand);
            Assert.Equal(25.5m, orders.SelectScalar(Clause.Where(orders.Customer % "b%"), orders.Total));
            // The range and the list are given as uint, sbyte and ulong values. The range 1 to 2
            // AND-ed with the list {2, 3} leaves only Id 2, bob.
            Assert.Equal("bob", orders.SelectScalar(Clause.Where(orders.Id == new TdoWhereRange(1u, 2u) & orders.Id == new object[] { (sbyte)2, 3UL }), orders.Customer));
            Assert.Equal(2, orders.SelectIdentity(Clause.Where(orders.Customer == "bob")).Value);
            // The for xml auto text is appended to the select, and the selected column comes back
            // as an attribute of the element.
            XmlReader xml = orders.SelectXmlReader(Clause.Where(orders.Id == 3), "for xml auto", orders.Customer);
            xml.Read();
            Assert.Equal("cy", xml.GetAttribute("Customer"));
            xml.Close();
            // A Where that matches nothing returns false. A match loads the row into the fields,
            // including null Note as an IsNull value.
            Assert.False(orders.SelectFirstRow(Clause.Where(orders.Customer == "zed")));
            Assert.True(orders.SelectFirstRow(Clause.Where(orders.Customer == "ann")));
            Assert.Equal(10m, orders.Total.Value.Value);
            Assert.Equal(new DateTime(2026, 1, 2), orders.Placed.Value.Value);
            Assert.True(orders.Note.Value.IsNull);
            helper.CloseConnection();
        }

        [Fact]
        public void AsyncCallsEndThroughTheirCallbacks()
        {
            TdoHelperBase helper = new TdoHelperBase(standIn.ConnectionString);
            OrdersTable orders = CreateOrders(helper);
            List<object> states = new List<object>();
            AutoResetEvent called = new AutoResetEvent(false);
            IAsyncResult last = null;
            // The callback records each call's state and the last result, then signals the event.
            // Each Begin call is followed by a wait of up to ten seconds for it.
            AsyncCallback done = result => { states.Add(result.AsyncState); last = result; called.Set(); };
            orders.Customer.Value = "dee";
            orders.Total.Value = 5m;
            orders.Placed.Value = new DateTime(2026, 4, 5);
            orders.Paid.Value = false;
            // With three seeded rows, the inserted dee row gets identity 4, which EndInsert writes
            // back into Id.
            IAsyncResult insert = orders.BeginInsert(done, "insert");
            Assert.True(called.WaitOne(10000));
            Assert.Equal(1, orders.EndInsert(insert));
            Assert.Equal(4, orders.Id.Value.Value);
            orders.BeginEdit();
            orders.Paid.Value = true;
            IAsyncResult update = orders.BeginUpdate(done, "update", Clause.Where(orders.Id == 4));
            Assert.True(called.WaitOne(10000));
            Assert.Equal(1, orders.EndUpdate(update));
            // After the update dee is paid, so Paid == false matches bob alone and one row is
            // deleted.
            IAsyncResult delete = orders.BeginDelete(done, "delete", Clause.Where(orders.Paid == false));
            Assert.True(called.WaitOne(10000));
            Assert.Equal(1, orders.EndDelete(delete));
            Assert.Equal(ConnectionState.Closed, helper.Connection.State);
            // The bad column in the raw Where text does not throw here. The callback still fires,
            // and the SqlException surfaces from EndDelete on the recorded result, with the
            // connection closed afterwards.
            orders.BeginDelete(done, "bad", " WHERE NoSuchColumn = 1");
            Assert.True(called.WaitOne(10000));
            Assert.Throws<SqlException>(() => orders.EndDelete(last));
            Assert.Equal(ConnectionState.Closed, helper.Connection.State);
            // bob is gone, so Id > 2 returns cy and dee in that order.
            orders.BeginSelectDataReader(done, "select", Clause.Where(orders.Id > 2), orders.Customer);
            Assert.True(called.WaitOne(10000));
            using (SqlDataReader reader = orders.EndSelectDataReader(last))
            {
                Assert.True(reader.Read());
                Assert.Equal("cy", reader.GetString(0));
                Assert.True(reader.Read());
                Assert.Equal("dee", reader.GetString(0));
            }
            IAsyncResult xmlSelect = orders.BeginSelectXmlReader(done, "xml", Clause.Where(orders.Id == 4), "for xml auto", orders.Paid);
            Assert.True(called.WaitOne(10000));
            XmlReader xml = orders.EndSelectXmlReader(xmlSelect);
            xml.Read();
            Assert.Equal("1", xml.GetAttribute("Paid"));
            xml.Close();
            // Every callback ran once, in call order, including the one for the failed delete.
            Assert.Equal(new object[] { "insert", "update", "delete", "bad", "select", "xml" }, states.ToArray());
            // The helper's store of pending async commands is empty once every call has been
            // ended, and ending an already ended call throws InvalidOperationException.
            Assert.Equal(0, ((ITdoHelper)helper).SqlCommandAsyncStore.Count);
            Assert.Throws<InvalidOperationException>(() => orders.EndDelete(delete));
            helper.CloseConnection();
        }

        [Fact]
        public void AutomaticConnectionAndTransactionAreReleasedAfterEachStatement()
        {
            TdoHelperBase helper = new TdoHelperBase(standIn.ConnectionString);
            OrdersTable orders = CreateOrders(helper);
            helper.AutomaticTransaction = true;
            // Used after every statement to check that the automatic connection and transaction
            // are closed and cleared, whether the statement succeeded or threw.
            Action released = () => { Assert.Equal(ConnectionState.Closed, helper.Connection.State); Assert.Null(helper.Transaction); };
            Assert.Equal("bob", orders.SelectScalar(Clause.Where(orders.Id == 2), orders.Customer));
            released();
            Assert.True(orders.Exists(Clause.Where(orders.Id == 2)));
            released();
            Assert.Throws<SqlException>(() => orders.SelectIdentity(" WHERE NoSuchColumn = 1"));
            released();
            // Customer, Total, Placed and Paid are never given values in this test, and the table
            // declares them NOT NULL. This insert is expected to throw SqlException.
            orders.Note.Value = "no customer";
            Assert.Throws<SqlException>(() => orders.Insert());
            released();
            orders.Note.Value = "late";
            Assert.Throws<SqlException>(() => orders.Update(" WHERE NoSuchColumn = 1"));
            released();
            Assert.Throws<SqlException>(() => orders.Delete(" WHERE NoSuchColumn = 1"));
            released();
            orders.Note.Value = "late";
            Assert.Equal(1, orders.Update(Clause.Where(orders.Id == 2)));
            Assert.Equal(1, orders.Delete(Clause.Where(orders.Id == 1)));
            released();
            // Reading Note back through a separate query shows the automatic transaction around
            // the update was committed, not rolled back.
            Assert.Equal("late", helper.ExecuteScalar("SELECT Note FROM dbo.Orders WHERE Id = 2"));
        }

        [Fact]
        public void EditingLoadsCancelsAndFillsRows()
        {
            TdoHelperBase helper = new TdoHelperBase(standIn.ConnectionString);
            OrdersTable orders = CreateOrders(helper);
            helper.OpenConnection();
            using (SqlDataReader reader = orders.SelectDataReader(Clause.Where(orders.Id == 2)))
            {
                reader.Read();
                // LoadFromDataReader copies the reader's current row into the fields, so Read must
                // be called first.
                Assert.True(orders.LoadFromDataReader(reader));
            }
            Assert.Equal("rush", orders.Note.Value.Value);
            DataTable table = orders.SelectDataTable(Clause.Where(orders.Id == 3));
            orders.LoadFromDataRow(table.Rows[0]);
            Assert.Equal("cy", orders.Customer.Value.Value);
            orders.BeginEdit();
            orders.Customer.Value = "zed";
            // CancelEdit restores the values held at BeginEdit, so Customer returns to cy.
            orders.CancelEdit();
            Assert.Equal("cy", orders.Customer.Value.Value);
            orders.BeginEdit();
            orders.Total.Value = 41m;
            // EndEdit keeps the edit, so the update below writes Total 41 to row 3.
            orders.EndEdit();
            Assert.Equal(1, orders.Update(Clause.Where(orders.Id == 3)));
            // FillDataRow builds a row in the DataTable's schema from the current fields, turning
            // the null Note into DBNull.
            DataRow row = orders.FillDataRow(table);
            Assert.Equal(41m, row["Total"]);
            Assert.Equal(DBNull.Value, row["Note"]);
            Assert.Equal("cy", helper.ExecuteScalar("SELECT Customer FROM dbo.Orders WHERE Total = 41"));
            helper.CloseConnection();
        }

        [Fact]
        public void TableFunctionTakesItsParametersByPosition()
        {
            TdoHelperBase helper = new TdoHelperBase(standIn.ConnectionString);
            CreateOrders(helper);
            helper.ExecuteNonQuery("CREATE FUNCTION dbo.BigOrders(@Min money) RETURNS TABLE AS RETURN (SELECT Id, Customer FROM dbo.Orders WHERE Total >= @Min)");
            BigOrdersFunction function = new BigOrdersFunction();
            function.TdoHelper = helper;
            ITdoTableFunction tableFunction = function;
            // Values are matched to pTableParameters by position, so 20 becomes @Min. The function
            // then returns bob (25.5) and cy (40), and the Where keeps bob, whose Id is 2.
            tableFunction.AssignTableParameters(new SqlMoney(20m));
            DataTable rows = function.SelectDataTable(Clause.Where(function.Customer == "bob"));
            Assert.Equal(2, Assert.Single(rows.Rows.Cast<DataRow>())["Id"]);
            Assert.Throws<ArgumentException>(() => tableFunction.AssignTableParameters(new SqlMoney(1m), new SqlMoney(2m)));
        }
    }
}
