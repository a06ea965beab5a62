using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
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
            pParameters = new SqlParameter[]
            {
                new SqlParameter("@RETURN_VALUE", SqlDbType.Int) { Direction = ParameterDirection.ReturnValue },
                new SqlParameter("@Body", SqlDbType.NVarChar, 50),
                new SqlParameter("@Total", SqlDbType.Int) { Direction = ParameterDirection.Output }
            };
            AssignParameterValues(new SqlString(body));
        }

        public SqlParameter[] Parameters
        {
            get { return pParameters; }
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
            Assert.Equal(1, procedure.ExecuteNonQuery());
            Assert.Equal(1, procedure.Parameters[2].Value);
            Assert.Equal(7, procedure.Parameters[0].Value);
            Assert.Equal("first", helper.ExecuteScalar("SELECT Body FROM dbo.ProcNotes"));
        }
    }
}
