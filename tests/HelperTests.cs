using System;
using System.Data;
using System.Data.SqlClient;
using Tdo.Common.Helper;
using Xunit;

namespace Tdo.Tests
{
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
            Assert.Equal(2, helper.ExecuteNonQuery("INSERT INTO dbo.Notes (Body) VALUES (N'a'); INSERT INTO dbo.Notes (Body) VALUES (N'b')"));
            Assert.Equal(2, helper.ExecuteScalar("SELECT COUNT(*) FROM dbo.Notes"));
            SqlException error = Assert.Throws<SqlException>(() => helper.ExecuteScalar("SELECT * FROM dbo.Missing"));
            Assert.Contains("Missing", error.Message);
        }
        [Fact]
        public void CommitKeepsRowsAndRollbackTakesThemBack()
        {
            TdoHelperBase helper = new TdoHelperBase(standIn.ConnectionString);
            helper.ExecuteNonQuery("CREATE TABLE dbo.Ledger (Id int IDENTITY(1,1) PRIMARY KEY, Amount int NOT NULL)");
            helper.OpenConnection();
            helper.BeginTransaction(IsolationLevel.ReadCommitted, "keep");
            helper.ExecuteNonQuery("INSERT INTO dbo.Ledger (Amount) VALUES (1)");
            helper.CommitTransaction();
            helper.BeginTransaction();
            helper.ExecuteNonQuery("INSERT INTO dbo.Ledger (Amount) VALUES (2)");
            helper.RollBackTransaction();
            Assert.Equal(1, helper.ExecuteScalar("SELECT SUM(Amount) FROM dbo.Ledger"));
            helper.CloseConnection();
            Assert.Equal(ConnectionState.Closed, helper.Connection.State);
        }

        [Fact]
        public void ReaderFillAndXmlReaderReturnTheRows()
        {
            TdoHelperBase helper = new TdoHelperBase(standIn.ConnectionString);
            helper.ExecuteNonQuery("CREATE TABLE dbo.Colors (Id int NOT NULL PRIMARY KEY, Name nvarchar(20) NULL)");
            helper.ExecuteNonQuery("INSERT INTO dbo.Colors (Id, Name) VALUES (1, N'red'); INSERT INTO dbo.Colors (Id, Name) VALUES (2, NULL)");
            DataTable table = helper.Fill("SELECT Id, Name FROM dbo.Colors ORDER BY Id", "Colors");
            Assert.Equal("red", table.Rows[0]["Name"]);
            Assert.Equal(DBNull.Value, table.Rows[1]["Name"]);
            helper.OpenConnection();
            using (SqlDataReader reader = helper.ExecuteReader("SELECT Name FROM dbo.Colors WHERE Id = 1"))
            {
                Assert.True(reader.Read());
                Assert.Equal("red", reader.GetString(0));
            }
            System.Xml.XmlReader xml = helper.ExecuteXmlReader("SELECT Id, Name FROM dbo.Colors WHERE Id = 1 FOR XML AUTO");
            xml.Read();
            Assert.Equal("red", xml.GetAttribute("Name"));
            xml.Close();
            helper.CloseConnection();
        }
    }
}
