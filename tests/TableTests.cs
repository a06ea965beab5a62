using System.Data;
using Tdo.Common.Entities.Views;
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
            Name = new TdoString(true, false, 0, 0, "", "Name", 50, true, false, this);
            pTdoColumns = new ITdoColumn[] { Id, Name };
        }
    }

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
            helper.ExecuteNonQuery("DROP TABLE IF EXISTS dbo.People; CREATE TABLE dbo.People (Id int IDENTITY(1,1) PRIMARY KEY, Name nvarchar(50) NULL)");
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

        [Fact]
        public void ViewIsSelectedLikeATable()
        {
            TdoHelperBase helper = new TdoHelperBase(standIn.ConnectionString);
            helper.ExecuteNonQuery("CREATE TABLE dbo.Staff (Id int NOT NULL PRIMARY KEY, Name nvarchar(50) NULL)");
            helper.ExecuteNonQuery("INSERT INTO dbo.Staff (Id, Name) VALUES (1, N'al'); INSERT INTO dbo.Staff (Id, Name) VALUES (2, N'alexandra'); INSERT INTO dbo.Staff (Id, Name) VALUES (3, N'christopher')");
            helper.ExecuteNonQuery("CREATE VIEW dbo.LongNames AS SELECT Id, Name FROM dbo.Staff WHERE LEN(Name) > 5");
            LongNamesView view = new LongNamesView();
            view.TdoHelper = helper;
            Assert.True(view.SelectFirstRow(Clause.Where(view.Id > 2)));
            Assert.Equal("christopher", view.Name.Value.Value);
            Assert.False(view.Exists(Clause.Where(view.Id == 1)));
        }
    }
}
