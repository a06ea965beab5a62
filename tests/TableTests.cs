using System.Data;
using Tdo.Common.Helper;
using Tdo.Common.TdoSqlExpressionDom;
using Xunit;

namespace Tdo.Tests
{
    [Collection("StandIn")]
    public class TableTests
    {
        private readonly StandInFixture standIn;

        public TableTests(StandInFixture standIn)
        {
            this.standIn = standIn;
        }

        [Fact]
        public void InsertReadsIdentityUpdateAndDeletePickRowsByWhere()
        {
            TdoHelperBase helper = new TdoHelperBase(standIn.ConnectionString);
            helper.ExecuteNonQuery("CREATE TABLE dbo.People (Id int IDENTITY(1,1) PRIMARY KEY, Name nvarchar(50) NULL)");
            PeopleTable people = new PeopleTable();
            people.TdoHelper = helper;
            people.Name.Value = "ann";
            Assert.Equal(1, people.Insert());
            Assert.Equal(1, people.Id.Value);
            people.Name.Value = "bob";
            people.Insert();
            Assert.Equal(2, people.Id.Value);
            people.Name.Value = "ben";
            Assert.Equal(1, people.Update(Clause.Where(people.Id == 2)));
            Assert.Equal(1, people.Delete(Clause.Where(people.Name == "ann")));
            DataTable rows = people.SelectDataTable(Clause.Where(people.Name % "b%"));
            Assert.Equal(1, rows.Rows.Count);
            Assert.Equal("ben", rows.Rows[0]["Name"]);
        }
    }
}
