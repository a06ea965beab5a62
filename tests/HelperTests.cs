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
    }
}
