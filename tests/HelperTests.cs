/*
 * Integration tests that run TdoHelperBase against the server process started by StandInFixture.
 * The Collection attribute gives every test one shared fixture and its connection string. Each
 * test makes its own helper, creates the tables or functions it needs with ExecuteNonQuery, then
 * checks transactions, connection state changes, events, command and adapter creation, schema
 * reading, joins, scalar functions, readers and XML round trips. By default the helper opens and
 * closes the connection around each call, so tests that keep readers or several commands on one
 * connection call OpenConnection first and CloseConnection at the end.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Tdo.Common;
using Tdo.Common.Entities.Tables;
using Tdo.Common.Helper;
using Tdo.Common.TdoSqlExpressionDom;
using Tdo.Common.TdoTypes;
using Xunit;

namespace Tdo.Tests
{
    /// <summary>A caller's second table, whose rows point at People through OwnerId.</summary>
    public class PetsTable : TdoTableBase
    {
        public TdoInt32 Id;
        public TdoInt32 OwnerId;
        public TdoString PetName;

        public PetsTable()
        {
            SchemaName = "dbo";
            EntityName = "Pets";
            Id = new TdoInt32(false, true, 1, 1, "", "Id", 0, false, true, this);
            OwnerId = new TdoInt32(true, false, 0, 0, "", "OwnerId", 0, false, false, this);
            PetName = new TdoString(true, false, 0, 0, "", "PetName", 50, false, false, this);
            // The column order matches the dbo.Pets table that JoinKindsGiveTheirRows creates: Id,
            // OwnerId, PetName.
            pTdoColumns = new ITdoColumn[] { Id, OwnerId, PetName };
        }
    }

    /// <summary>
    /// Tests in the StandIn collection share one StandInFixture instance and run one after another
    /// rather than in parallel with each other.
    /// </summary>
    [Collection("StandIn")]
    public class HelperTests
    {
        private readonly StandInFixture standIn;

        public HelperTests(StandInFixture standIn)
        {
            this.standIn = standIn;
        }

        [Fact]
        public void HelperRunsStatementsOnTheServer()
        {
            TdoHelperBase helper = new TdoHelperBase(standIn.ConnectionString);
            helper.ExecuteNonQuery("CREATE TABLE dbo.Notes (Id int IDENTITY(1,1) PRIMARY KEY, Body nvarchar(50) NULL)");
            // The count is summed over both INSERT statements in the batch: 1 + 1 = 2.
            Assert.Equal(2, helper.ExecuteNonQuery("INSERT INTO dbo.Notes (Body) VALUES (N'a'); INSERT INTO dbo.Notes (Body) VALUES (N'b')"));
            // COUNT(*) comes back boxed as an int, so it compares equal to the literal 2.
            Assert.Equal(2, helper.ExecuteScalar("SELECT COUNT(*) FROM dbo.Notes"));
            // Server errors surface as SqlException, and the message names the missing object.
            SqlException error = Assert.Throws<SqlException>(() => helper.ExecuteScalar("SELECT * FROM dbo.Missing"));
            Assert.Contains("Missing", error.Message);
        }
        [Fact]
        public void CommitKeepsRowsAndRollbackTakesThemBack()
        {
            TdoHelperBase helper = new TdoHelperBase(standIn.ConnectionString);
            helper.ExecuteNonQuery("CREATE TABLE dbo.Ledger (Id int IDENTITY(1,1) PRIMARY KEY, Amount int NOT NULL)");
            // Opening the connection explicitly keeps one connection open across the transaction
            // calls that follow, instead of one connection per statement.
            helper.OpenConnection();
            helper.BeginTransaction(IsolationLevel.ReadCommitted, "keep");
            helper.ExecuteNonQuery("INSERT INTO dbo.Ledger (Amount) VALUES (1)");
            helper.CommitTransaction();
            helper.BeginTransaction();
            helper.ExecuteNonQuery("INSERT INTO dbo.Ledger (Amount) VALUES (2)");
            // The row with Amount 2 is rolled back and never counts.
            helper.RollBackTransaction();
            helper.BeginTransaction("outer");
            helper.ExecuteNonQuery("INSERT INTO dbo.Ledger (Amount) VALUES (4)");
            // The savepoint sits inside the "outer" transaction. Rolling back to it undoes only
            // the 8, and the commit keeps the 4.
            helper.SaveTransaction("point");
            helper.ExecuteNonQuery("INSERT INTO dbo.Ledger (Amount) VALUES (8)");
            helper.RollBackTransaction("point");
            helper.CommitTransaction();
            // The sum traces as 1 committed plus 4 kept = 5; the 2 and the 8 were undone.
            Assert.Equal(5, helper.ExecuteScalar("SELECT SUM(Amount) FROM dbo.Ledger"));
            helper.CloseConnection();
            Assert.Equal(ConnectionState.Closed, helper.Connection.State);
            // With AutomaticTransaction on and the connection closed, each call leaves no
            // Transaction behind and closes the connection again. Both rows are kept, so the total
            // becomes 5 + 16 + 32 = 53.
            helper.AutomaticTransaction = true;
            helper.ExecuteNonQuery("INSERT INTO dbo.Ledger (Amount) VALUES (16)");
            helper.ExecuteNonQuery("INSERT INTO dbo.Ledger (Amount) VALUES (32)");
            Assert.Null(helper.Transaction);
            Assert.Equal(ConnectionState.Closed, helper.Connection.State);
            Assert.Equal(53, helper.ExecuteScalar("SELECT SUM(Amount) FROM dbo.Ledger"));
        }

        [Fact]
        public void ConnectionOpensClosesAndReportsItsState()
        {
            // Reads a connection string by name from the test configuration. A name with no entry
            // yields string.Empty rather than null or an exception.
            Assert.Equal("Data Source=127.0.0.1,14330;Initial Catalog=tdo", Utility.ReadConnectionStringIfExists("Tdo"));
            Assert.Equal(string.Empty, Utility.ReadConnectionStringIfExists("Missing"));
            TdoHelperBase helper = new TdoHelperBase(standIn.ConnectionString);
            List<ConnectionState> states = new List<ConnectionState>();
            // Recording every state transition lets the test see the automatic open and close
            // around a single call.
            helper.ConnectionStateChange += (sender, e) => states.Add(e.CurrentState);
            Assert.Equal(3, helper.ExecuteScalar("SELECT 3"));
            // One ExecuteScalar on a closed connection raises exactly Open, then Closed.
            Assert.Equal(new[] { ConnectionState.Open, ConnectionState.Closed }, states.ToArray());
            helper.OpenConnection();
            helper.ExecuteScalar("SELECT 3");
            // After an explicit OpenConnection, the helper leaves the connection open after each
            // call.
            Assert.Equal(ConnectionState.Open, helper.Connection.State);
            // SqlConnection.ServerVersion needs an open connection, so it is read before
            // CloseConnection.
            Assert.StartsWith("1", helper.ServerVersion);
            helper.CloseConnection();
            Assert.Equal(ConnectionState.Closed, states[states.Count - 1]);
            // OpenConnection does not switch AutomaticOpenCloseConnection off, even though the
            // connection stayed open.
            Assert.True(helper.AutomaticOpenCloseConnection);
        }

        [Fact]
        public void CommandsAdaptersAndEventsCarryTheirResults()
        {
            TdoHelperBase helper = new TdoHelperBase(standIn.ConnectionString);
            List<int> counts = new List<int>();
            List<string> messages = new List<string>();
            // StatementCompleted reports each statement's record count, and InfoMessage carries
            // PRINT output.
            helper.StatementCompleted += (sender, e) => counts.Add(e.RecordCount);
            helper.InfoMessage += (sender, e) => messages.Add(e.Message);
            helper.ExecuteNonQuery("CREATE TABLE dbo.Tools (Id int NOT NULL PRIMARY KEY, Name nvarchar(20) NULL)");
            helper.ExecuteNonQuery("INSERT INTO dbo.Tools (Id, Name) VALUES (1, N'saw'); INSERT INTO dbo.Tools (Id, Name) VALUES (2, N'axe')");
            helper.ExecuteNonQuery("PRINT 'hello'");
            // Only the last two counts are checked: one per INSERT in the batch, each affecting
            // one row. The PRINT that follows adds no count.
            Assert.Equal(new[] { 1, 1 }, counts.GetRange(counts.Count - 2, 2));
            // Assert.Single shows that exactly one info message arrived in this test, the PRINT
            // text.
            Assert.Contains("hello", Assert.Single(messages));
            helper.OpenConnection();
            // A parameter whose value is null is left off the command, so only @Id is attached.
            SqlCommand text = helper.CreateCommand("SELECT Name FROM dbo.Tools WHERE Id = @Id", new SqlParameter("@Id", 2), new SqlParameter("@Skipped", null));
            Assert.Single(text.Parameters);
            // Commands from CreateCommand are executed directly on the connection, so
            // OpenConnection has to come before them.
            Assert.Equal("axe", text.ExecuteScalar());
            SqlCommand typed = helper.CreateCommand("SELECT COUNT(*) FROM dbo.Tools", CommandType.Text);
            Assert.Equal(2, typed.ExecuteScalar());
            // The notification request travels with the command; the test only checks that its
            // UserData can be read back from Notification.
            SqlCommand notified = helper.CreateCommand("SELECT COUNT(*) FROM dbo.Tools", CommandType.Text, new System.Data.Sql.SqlNotificationRequest("tools", "service=Tools", 60), true);
            Assert.Equal(2, notified.ExecuteScalar());
            Assert.Equal("tools", notified.Notification.UserData);
            helper.CloseConnection();
            DataTable table = new DataTable();
            // A data adapter's Fill opens and closes a closed connection itself, so it works after
            // CloseConnection.
            helper.CreateDataAdapter("SELECT Id, Name FROM dbo.Tools WHERE Name = @Name", new SqlParameter("@Name", "saw")).Fill(table);
            Assert.Equal(1, table.Rows[0]["Id"]);
            Assert.Equal(1, table.Rows.Count);
        }

        [Fact]
        public void FillSchemaReadsColumnsTypesAndKey()
        {
            TdoHelperBase helper = new TdoHelperBase(standIn.ConnectionString);
            helper.ExecuteNonQuery("DROP TABLE IF EXISTS dbo.People; CREATE TABLE dbo.People (Id int IDENTITY(1,1) PRIMARY KEY, Name nvarchar(50) NULL)");
            // Returns an empty table whose name, column types and primary key come from the
            // server's schema. The column types are SqlTypes rather than CLR types.
            DataTable schema = helper.FillSchema(new PeopleTable(), SchemaType.Source);
            Assert.Equal("People", schema.TableName);
            Assert.Equal(typeof(SqlInt32), schema.Columns["Id"].DataType);
            Assert.Equal(typeof(SqlString), schema.Columns["Name"].DataType);
            Assert.Equal(new[] { schema.Columns["Id"] }, schema.PrimaryKey);
            Assert.Equal(0, schema.Rows.Count);
        }

        [Fact]
        public void JoinKindsGiveTheirRows()
        {
            TdoHelperBase helper = new TdoHelperBase(standIn.ConnectionString);
            helper.ExecuteNonQuery("DROP TABLE IF EXISTS dbo.People; CREATE TABLE dbo.People (Id int IDENTITY(1,1) PRIMARY KEY, Name nvarchar(50) NULL)");
            helper.ExecuteNonQuery("CREATE TABLE dbo.Pets (Id int IDENTITY(1,1) PRIMARY KEY, OwnerId int NULL, PetName nvarchar(50) NULL)");
            helper.ExecuteNonQuery("INSERT INTO dbo.People (Name) VALUES (N'ann'); INSERT INTO dbo.People (Name) VALUES (N'bob')");
            // Pet tom has OwnerId 9, which matches no person. So ann and rex match, bob has no
            // pet, and tom has no owner.
            helper.ExecuteNonQuery("INSERT INTO dbo.Pets (OwnerId, PetName) VALUES (1, N'rex'); INSERT INTO dbo.Pets (OwnerId, PetName) VALUES (9, N'tom')");
            PeopleTable people = new PeopleTable();
            PetsTable pets = new PetsTable();
            Func<Join, int> count = kind => helper.SelectJoin(new JoinHelper(kind, people.Id, JoinOperator.Equal, pets.OwnerId), people.Name, pets.PetName).Rows.Count;
            // The counts follow from that data: inner 1 (ann–rex), left 2 (adds bob), right 2
            // (adds tom), full 3 (all three), cross 2 × 2 = 4.
            Assert.Equal(1, count(Join.InnerJoin));
            Assert.Equal(2, count(Join.LeftOuterJoin));
            Assert.Equal(2, count(Join.RightOuterJoin));
            Assert.Equal(3, count(Join.FullOuterJoin));
            Assert.Equal(4, count(Join.CrossJoin));
            // This overload takes a clause, which narrows the inner join to the rex row.
            DataTable inner = helper.SelectJoin(new JoinHelper(Join.InnerJoin, people.Id, JoinOperator.Equal, pets.OwnerId), Clause.Where(pets.PetName == "rex"), people.Name, pets.PetName);
            Assert.Equal("ann", inner.Rows[0]["Name"]);
            helper.OpenConnection();
            // The reader form needs the connection open for as long as the reader is read.
            // Ordering by People.Id descending puts bob first, and his pet column is NULL.
            using (SqlDataReader reader = helper.SelectJoinReader(new JoinHelper(Join.LeftOuterJoin, people.Id, JoinOperator.Equal, pets.OwnerId), Clause.OrderBy(people.Id, OrderByOperator.Desc), people.Name, pets.PetName))
            {
                Assert.True(reader.Read());
                Assert.Equal("bob", reader.GetString(0));
                Assert.True(reader.IsDBNull(1));
            }
            helper.CloseConnection();
        }

        [Fact]
        public void ScalarFunctionsAreCalledWithTheirCaptions()
        {
            TdoHelperBase helper = new TdoHelperBase(standIn.ConnectionString);
            helper.ExecuteNonQuery("CREATE FUNCTION dbo.Twice(@n int) RETURNS int AS BEGIN RETURN @n * 2 END");
            helper.ExecuteNonQuery("CREATE FUNCTION dbo.Greet(@s nvarchar(20)) RETURNS nvarchar(30) AS BEGIN RETURN N'hi ' + @s END");
            // The second constructor argument is the function call that gets executed, and Caption
            // names the result column; 21 doubled gives 42.
            Assert.Equal(42, helper.ExecuteScalarFunction(new TdoInt32(21, "dbo.Twice(21)") { Caption = "Doubled" }));
            // Several functions come back as a single row, with one column per function named
            // after its Caption.
            DataTable row = helper.ExecuteScalarFunctions(new TdoInt32(0, "dbo.Twice(4)") { Caption = "Eight" }, new TdoString("", "dbo.Greet(N'al')") { Caption = "Greeting" });
            Assert.Equal(8, row.Rows[0]["Eight"]);
            Assert.Equal("hi al", row.Rows[0]["Greeting"]);
        }

        [Fact]
        public void EntitiesAndHelpersRoundTripThroughXml()
        {
            PetsTable pet = new PetsTable();
            pet.OwnerId.Value = 7;
            pet.PetName.Value = "rex";
            TdoHelperBase helper = new TdoHelperBase(standIn.ConnectionString);
            // These are non-default settings, so reading the helper back shows whether they are
            // restored.
            helper.AutomaticOpenCloseConnection = false;
            helper.AutomaticTransaction = true;
            // Each write/read pair below uses one form: a file path, a stream, a
            // TextWriter/TextReader, then an XmlWriter/XmlReader.
            string file = Path.GetTempFileName();
            Utility.WriteTdoEntityXml(pet, file);
            AssertPet(Utility.ReadTdoEntityFromXml<PetsTable>(file));
            Utility.WriteTdoHelperToXml(helper, file);
            AssertHelper(Utility.ReadTdoHelperFromXml<TdoHelperBase>(file));
            File.Delete(file);
            MemoryStream stream = new MemoryStream();
            Utility.WriteTdoEntityXml(pet, stream);
            // The stream is rewound before reading, because writing leaves the position at the
            // end.
            stream.Position = 0;
            AssertPet(Utility.ReadTdoEntityFromXml<PetsTable>(stream));
            stream = new MemoryStream();
            Utility.WriteTdoHelperToXml(helper, stream);
            stream.Position = 0;
            AssertHelper(Utility.ReadTdoHelperFromXml<TdoHelperBase>(stream));
            StringWriter text = new StringWriter();
            Utility.WriteTdoEntityXml(pet, text);
            AssertPet(Utility.ReadTdoEntityFromXml<PetsTable>(new StringReader(text.ToString())));
            text = new StringWriter();
            Utility.WriteTdoHelperToXml(helper, text);
            AssertHelper(Utility.ReadTdoHelperFromXml<TdoHelperBase>(new StringReader(text.ToString())));
            text = new StringWriter();
            // The XmlWriter is disposed before ToString is called, so its buffered output is
            // flushed into the StringWriter.
            using (XmlWriter writer = XmlWriter.Create(text))
            {
                Utility.WriteTdoEntityXml(pet, writer);
            }
            AssertPet(Utility.ReadTdoEntityFromXml<PetsTable>(XmlReader.Create(new StringReader(text.ToString()))));
            text = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(text))
            {
                Utility.WriteTdoHelperToXml(helper, writer);
            }
            AssertHelper(Utility.ReadTdoHelperFromXml<TdoHelperBase>(XmlReader.Create(new StringReader(text.ToString()))));
        }

        /// <summary>
        /// Checks only the two values set before writing; Value.Value unwraps the SQL type.
        /// </summary>
        private static void AssertPet(PetsTable pet)
        {
            Assert.Equal(7, pet.OwnerId.Value.Value);
            Assert.Equal("rex", pet.PetName.Value.Value);
        }

        private static void AssertHelper(TdoHelperBase helper)
        {
            Assert.False(helper.AutomaticOpenCloseConnection);
            Assert.True(helper.AutomaticTransaction);
        }

        [Fact]
        public void ReaderFillAndXmlReaderReturnTheRows()
        {
            TdoHelperBase helper = new TdoHelperBase(standIn.ConnectionString);
            helper.ExecuteNonQuery("CREATE TABLE dbo.Colors (Id int NOT NULL PRIMARY KEY, Name nvarchar(20) NULL)");
            helper.ExecuteNonQuery("INSERT INTO dbo.Colors (Id, Name) VALUES (1, N'red'); INSERT INTO dbo.Colors (Id, Name) VALUES (2, NULL)");
            DataTable table = helper.Fill("SELECT Id, Name FROM dbo.Colors ORDER BY Id", "Colors");
            Assert.Equal("red", table.Rows[0]["Name"]);
            // A NULL column comes back in the DataTable as DBNull.Value.
            Assert.Equal(DBNull.Value, table.Rows[1]["Name"]);
            helper.OpenConnection();
            // The reader keeps reading from the connection, so the connection is held open around
            // it.
            using (SqlDataReader reader = helper.ExecuteReader("SELECT Name FROM dbo.Colors WHERE Id = 1"))
            {
                Assert.True(reader.Read());
                Assert.Equal("red", reader.GetString(0));
            }
            System.Xml.XmlReader xml = helper.ExecuteXmlReader("SELECT Id, Name FROM dbo.Colors WHERE Id = 1 FOR XML AUTO");
            // With FOR XML AUTO, the first Read lands on the row element, whose columns appear as
            // attributes.
            xml.Read();
            Assert.Equal("red", xml.GetAttribute("Name"));
            // The XmlReader is closed before CloseConnection, since it reads from that connection.
            xml.Close();
            helper.CloseConnection();
        }
    }
}
