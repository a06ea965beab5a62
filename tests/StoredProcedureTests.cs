/*
 * Integration tests for TdoStoredProcedureBase subclasses, run through TdoHelperBase on the shared
 * server. AddNoteProcedure and ItemProcedure fill in the base's schema, procedure name, helper and
 * parameter array, with the return value first, and set inputs through AssignParameterValues. The
 * tests run the procedures synchronously, asynchronously through Begin/End pairs, with
 * StatementCompleted and with an error. They then read output and return values back from the same
 * parameter array, so AssertOutputs depends on the array's order. Create uses a per-test prefix so
 * each test's tables and procedures stay apart.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Threading;
using System.Xml;
using Tdo.Common.Helper;
using Tdo.Common.Programmability;
using Xunit;

namespace Tdo.Tests
{
    /// <summary>A caller's procedure: adds a note, returns the count as an output parameter and 7 as its return value.</summary>
    public class AddNoteProcedure : TdoStoredProcedureBase
    {
        public AddNoteProcedure(TdoHelperBase helper, string body)
        {
            pSchemaName = "dbo";
            procedurename = "AddNote";
            pTdoHelper = helper;
            // Index 0 is the return value, 1 the input and 2 the output; the test reads
            // Parameters[0] and Parameters[2] by these positions.
            pParameters = new SqlParameter[]
            {
                new SqlParameter("@RETURN_VALUE", SqlDbType.Int) { Direction = ParameterDirection.ReturnValue },
                new SqlParameter("@Body", SqlDbType.NVarChar, 50),
                new SqlParameter("@Total", SqlDbType.Int) { Direction = ParameterDirection.Output }
            };
            // Values are given in order. The tests show they skip the return-value and output-only
            // parameters, so this single value lands on @Body.
            AssignParameterValues(new SqlString(body));
        }

        public SqlParameter[] Parameters
        {
            get { return pParameters; }
        }
    }

    /// <summary>A caller's procedure over a test's own table: @Name in, @Step in/out (plus one), @Total out (row count), return value 5.</summary>
    public class ItemProcedure : TdoStoredProcedureBase
    {
        public ItemProcedure(TdoHelperBase helper, string name)
        {
            pSchemaName = "dbo";
            procedurename = name;
            pTdoHelper = helper;
            pParameters = new SqlParameter[]
            {
                new SqlParameter("@RETURN_VALUE", SqlDbType.Int) { Direction = ParameterDirection.ReturnValue },
                new SqlParameter("@Name", SqlDbType.NVarChar, 50),
                new SqlParameter("@Step", SqlDbType.Int) { Direction = ParameterDirection.InputOutput },
                new SqlParameter("@Total", SqlDbType.Int) { Direction = ParameterDirection.Output }
            };
        }

        public SqlParameter[] Parameters
        {
            get { return pParameters; }
        }

        /// <summary>Sets @Name and @Step; a null name leaves @Name as it is.</summary>
        public ItemProcedure With(string name, int step)
        {
            // The cast lets both branches share one type. A null entry leaves @Name holding its
            // previous value, which is why With(null, 40) inserts "c" a second time.
            AssignParameterValues(name == null ? null : (INullable)new SqlString(name), new SqlInt32(step));
            return this;
        }
    }

    [Collection("StandIn")]
    public class StoredProcedureTests
    {
        private readonly StandInFixture standIn;

        public StoredProcedureTests(StandInFixture standIn)
        {
            this.standIn = standIn;
        }

        [Fact]
        public void ExecuteNonQueryCopiesOutputAndReturnValues()
        {
            TdoHelperBase helper = new TdoHelperBase(standIn.ConnectionString);
            helper.ExecuteNonQuery("CREATE TABLE dbo.ProcNotes (Id int IDENTITY(1,1) PRIMARY KEY, Body nvarchar(50) NULL)");
            helper.ExecuteNonQuery("CREATE PROCEDURE dbo.AddNote @Body nvarchar(50), @Total int OUTPUT AS INSERT INTO dbo.ProcNotes (Body) VALUES (@Body); SELECT @Total = COUNT(*) FROM dbo.ProcNotes; RETURN 7");
            AddNoteProcedure procedure = new AddNoteProcedure(helper, "first");
            // Reports the one inserted row and copies the output @Total (1) and the return value 7
            // back into the parameter array.
            Assert.Equal(1, procedure.ExecuteNonQuery());
            Assert.Equal(1, procedure.Parameters[2].Value);
            Assert.Equal(7, procedure.Parameters[0].Value);
            Assert.Equal("first", helper.ExecuteScalar("SELECT Body FROM dbo.ProcNotes"));
        }

        /// <summary>Creates dbo.{p}Items and the procedures dbo.{p}Add (insert, two selects, outputs, RETURN 5), dbo.{p}Xml (FOR XML) and dbo.{p}Fail (RAISERROR).</summary>
        private TdoHelperBase Create(string p)
        {
            TdoHelperBase helper = new TdoHelperBase(standIn.ConnectionString);
            string args = " @Name nvarchar(50), @Step int OUTPUT, @Total int OUTPUT AS ";
            // Shared tail of the procedures: @Total becomes the row count, @Step grows by one, and
            // the return value is 5.
            string outs = "SELECT @Total = COUNT(*) FROM dbo." + p + "Items; SET @Step = @Step + 1; RETURN 5";
            helper.ExecuteNonQuery("CREATE TABLE dbo." + p + "Items (Id int IDENTITY(1,1) PRIMARY KEY, Name nvarchar(50) NULL)");
            helper.ExecuteNonQuery("CREATE PROCEDURE dbo." + p + "Add" + args + "INSERT INTO dbo." + p + "Items (Name) VALUES (@Name); SELECT Id, Name FROM dbo." + p + "Items ORDER BY Id; SELECT COUNT(*) AS N FROM dbo." + p + "Items; " + outs);
            helper.ExecuteNonQuery("CREATE PROCEDURE dbo." + p + "Xml" + args + "SELECT Id, Name FROM dbo." + p + "Items ORDER BY Id FOR XML RAW('Item'); " + outs);
            // Inserts before RAISERROR. Severity 16 makes the error reach the client as a
            // SqlException whose text contains @Name.
            helper.ExecuteNonQuery("CREATE PROCEDURE dbo." + p + "Fail" + args + "INSERT INTO dbo." + p + "Items (Name) VALUES (@Name); RAISERROR('no more %s', 16, 1, @Name); RETURN 9");
            return helper;
        }

        private static void AssertOutputs(ItemProcedure procedure, int step, int total)
        {
            Assert.Equal(5, procedure.Parameters[0].Value);
            // @Step is compared through its string form, so the comparison does not depend on the
            // boxed type of the returned value.
            Assert.Equal(step, Convert.ToInt32(procedure.Parameters[2].Value.ToString()));
            Assert.Equal(total, procedure.Parameters[3].Value);
        }

        private static string ReadXml(XmlReader reader)
        {
            string names = "";
            // Disposing the reader closes it before the caller's next command uses the same
            // connection.
            using (reader)
            {
                while (reader.Read())
                {
                    names += reader.GetAttribute("Name") + ";";
                }
            }
            return names;
        }

        [Fact]
        public void SynchronousFormsReturnDataAndOutputs()
        {
            TdoHelperBase helper = Create("SpSync");
            ItemProcedure add = new ItemProcedure(helper, "SpSyncAdd").With("a", 10);
            // FillDataTable keeps the first result set, the Id/Name rows, and copies back @Step 10
            // + 1 = 11 and @Total 1.
            DataTable table = add.FillDataTable();
            Assert.Equal("a", table.Rows[0]["Name"]);
            AssertOutputs(add, 11, 1);
            // FillDataSet keeps both result sets: the rows, then the count N.
            DataSet set = add.With("b", 20).FillDataSet();
            Assert.Equal(2, set.Tables.Count);
            Assert.Equal("b", set.Tables[0].Rows[1]["Name"]);
            Assert.Equal(2, set.Tables[1].Rows[0]["N"]);
            AssertOutputs(add, 21, 2);
            Assert.Equal(1, add.With("c", 30).ExecuteNonQuery());
            AssertOutputs(add, 31, 3);
            // ExecuteScalar returns the first column of the first row, Id 1, while the outputs
            // still reach the parameter array.
            Assert.Equal(1, add.With(null, 40).ExecuteScalar());
            AssertOutputs(add, 41, 4);

            SqlParameterCollection outputs;
            helper.OpenConnection();
            // With the connection held open, the outputs come through the out collection and are
            // read after the reader is disposed. @Total is 5 after the fifth insert.
            using (SqlDataReader reader = add.With("e", 50).ExecuteReader(CommandBehavior.Default, out outputs))
            {
                Assert.True(reader.Read());
                Assert.Equal("a", reader["Name"]);
            }
            Assert.Equal(5, outputs["@Total"].Value);
            using (SqlDataReader reader = add.With("f", 60).ExecuteReader())
            {
                Assert.True(reader.Read());
            }
            ItemProcedure xml = new ItemProcedure(helper, "SpSyncXml").With("x", 1);
            // The Xml procedure inserts nothing, so both calls list the same six names in Id order
            // and @Total stays 6.
            Assert.Equal("a;b;c;c;e;f;", ReadXml(xml.ExecuteXmlReader(out outputs)));
            Assert.Equal(6, outputs["@Total"].Value);
            Assert.Equal("a;b;c;c;e;f;", ReadXml(xml.ExecuteXmlReader()));
            helper.CloseConnection();

            // Copies the collected outputs into add: @Step is 2, from the Xml call's 1 + 1, and
            // @Total is 6.
            add.AssignOutputParameterValues(outputs);
            AssertOutputs(add, 2, 6);
            // Sets every parameter value to null, the return value included.
            add.ClearParameterValues();
            Assert.All(add.Parameters, parameter => Assert.Null(parameter.Value));
        }

        [Fact]
        public void AsynchronousFormsEndThroughTheAsyncStore()
        {
            TdoHelperBase helper = Create("SpAsync");
            // The async store is reached through the ITdoHelper interface. It holds an entry while
            // a command is pending, and the End call removes it.
            Hashtable store = ((ITdoHelper)helper).SqlCommandAsyncStore;
            ItemProcedure add = new ItemProcedure(helper, "SpAsyncAdd").With("a", 1);
            ManualResetEvent called = new ManualResetEvent(false);
            IAsyncResult seen = null;
            // The connection is closed here. After EndExecuteNonQuery it is closed again, as the
            // later state check shows.
            add.BeginExecuteNonQuery(r => { seen = r; called.Set(); }, "state");
            Assert.Equal(1, store.Count);
            // Waits up to ten seconds for the callback, which receives the IAsyncResult carrying
            // "state".
            Assert.True(called.WaitOne(10000));
            Assert.Equal("state", seen.AsyncState);
            Assert.Equal(1, add.EndExecuteNonQuery(seen));
            Assert.Empty(store);
            Assert.Equal(ConnectionState.Closed, helper.Connection.State);
            // EndExecuteNonQuery copied the outputs back into add: step 1 + 1 = 2, total 1.
            AssertOutputs(add, 2, 1);
            helper.OpenConnection();

            IAsyncResult result;

            SqlParameterCollection outputs;
            // The out collection is handed over at Begin time, but its values are read only after
            // the reader returned by End has been disposed.
            result = add.With("b", 1).BeginExecuteReader(null, null, out outputs);
            using (SqlDataReader reader = add.EndExecuteReader(result))
            {
                Assert.True(reader.Read());
                Assert.Equal("a", reader["Name"]);
            }
            Assert.Equal(2, outputs["@Total"].Value);
            ItemProcedure xml = new ItemProcedure(helper, "SpAsyncXml").With("x", 1);
            Assert.Equal("a;b;", ReadXml(xml.EndExecuteXmlReader(xml.BeginExecuteXmlReader(null, null))));
            // Both Begin overloads are paired with EndExecuteXmlReader, and the store is empty
            // afterwards.
            Assert.Equal("a;b;", ReadXml(xml.EndExecuteXmlReader(xml.BeginExecuteXmlReader(out outputs))));
            Assert.Equal(2, outputs["@Total"].Value);
            Assert.Empty(store);
            helper.CloseConnection();
        }

        [Fact]
        public void StatementCompletedIsRaisedAndAnErrorReleasesTheHelper()
        {
            TdoHelperBase helper = Create("SpEvent");
            ItemProcedure add = new ItemProcedure(helper, "SpEventAdd").With("a", 1);
            string counts = "";
            // After one insert into the empty table, the insert, the row select and the count
            // select each report 1.
            add.StatementCompleted += (sender, e) => counts += e.RecordCount + ";";
            add.ExecuteNonQuery();
            Assert.StartsWith("1;1;1;", counts);
            // Turned on before the failing call, so the test can check that the error leaves no
            // transaction and a closed connection behind.
            helper.AutomaticTransaction = true;
            ItemProcedure fail = new ItemProcedure(helper, "SpEventFail").With("b", 1);
            SqlException error = Assert.Throws<SqlException>(() => fail.ExecuteNonQuery());
            Assert.Contains("no more b", error.Message);
            Assert.Null(helper.Transaction);
            Assert.Equal(ConnectionState.Closed, helper.Connection.State);
        }
    }
}
