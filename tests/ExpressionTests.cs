/*
 * Unit tests that turn column operator expressions into SQL clause text and check how column
 * objects hold values, with no database involved. Each test builds a fresh PeopleTable, whose
 * three columns are bound to it. Clause.Where and Clause.OrderBy turn the operator expressions
 * into text, and AssertSql matches that text with regexes because parameter names are not fixed.
 * TypeTests sets and reads values through Value and ObjectValue and checks IsNull, Modified,
 * SqlDbType and the EndEdit/CancelEdit pair.
 */
using System;
using System.Data;
using System.Data.SqlTypes;
using System.Text.RegularExpressions;
using Tdo.Common.Entities.Tables;
using Tdo.Common.TdoSqlExpressionDom;
using Tdo.Common.TdoTypes;
using Xunit;

namespace Tdo.Tests
{
    /// <summary>A caller's table with a key and a name column, built as the library's users build theirs.</summary>
    public class PeopleTable : TdoTableBase
    {
        public TdoInt32 Id;
        public TdoString Name;
        public TdoXml Badge;

        public PeopleTable()
        {
            SchemaName = "dbo";
            EntityName = "People";
            // The column names given here, "Id", "Name" and "Badge", are what the generated SQL
            // prints after the entity name, as in People.Id.
            Id = new TdoInt32(false, true, 1, 1, "", "Id", 0, true, true, this);
            Name = new TdoString(true, false, 0, 0, "", "Name", 50, false, false, this);
            Badge = new TdoXml(true, false, 0, 0, "", "Badge", 0, false, false, this);
            // The array is built after the fields are assigned, so it holds the constructed column
            // objects; built earlier, it would hold nulls.
            pTdoColumns = new ITdoColumn[] { Id, Name, Badge };
        }
    }

    public class ExpressionTests
    {
        /// <summary>
        /// Matches one generated parameter name, an @ followed by word characters, so the tests do
        /// not depend on the exact names produced.
        /// </summary>
        private const string P = @"@\w+";

        private static void AssertSql(string pattern, string sql)
        {
            // Anchors the pattern at both ends and prefixes a space, so the whole clause must
            // match, including its leading space and the trailing space each expected pattern ends
            // with.
            Assert.Matches("^ " + pattern + "$", sql);
        }

        [Fact]
        public void WhereCombinesComparisonsWithAndOr()
        {
            PeopleTable t = new PeopleTable();
            // In C#, & binds tighter than |, and the parentheses here group the first two
            // comparisons. The expected text shows that each operator wraps its operands in
            // another pair of parentheses, which is why the nesting is so deep.
            string sql = Clause.Where((t.Id > 3 & t.Name == "a") | t.Id <= 9);
            AssertSql(@"WHERE \(\(\(\(\(People\.Id > " + P + @"\) AND \(People\.Name = " + P + @"\)\)\) OR \(People\.Id <= " + P + @"\)\)\) ", sql);
            // Logical not on a comparison prints as " NOT" inside its own wrapping parentheses.
            AssertSql(@"WHERE \(\( NOT \(People\.Id = " + P + @"\)\)\) ", Clause.Where(!(t.Id == 2)));
            AssertSql(@"WHERE \(\(\(\( NOT \(People\.Id = " + P + @"\)\)\) AND \(People\.Name = " + P + @"\)\)\) ", Clause.Where(!(t.Id == 2) & t.Name == "a"));
            (TdoSqlExpression.Empty & TdoSqlExpression.Empty).Dispose();
        }

        [Fact]
        public void RangeSetLikeAndNullBecomeTheirOperators()
        {
            PeopleTable t = new PeopleTable();
            // Comparing with a TdoWhereRange or an object array gives BETWEEN or IN instead of =,
            // and != gives NOT BETWEEN. Each bound or element becomes its own parameter.
            AssertSql(@"WHERE \(People\.Id BETWEEN " + P + " AND " + P + @"\) ", Clause.Where(t.Id == new TdoWhereRange(1, 5)));
            AssertSql(@"WHERE \(People\.Id NOT BETWEEN " + P + " AND " + P + @"\) ", Clause.Where(t.Id != new TdoWhereRange(1, 5)));
            AssertSql(@"WHERE \(People\.Id IN \(" + P + "," + P + @"\)\) ", Clause.Where(t.Id == new object[] { 1, 2 }));
            // The % operator produces LIKE, and the pattern travels as a parameter rather than as
            // literal text.
            AssertSql(@"WHERE \(People\.Name LIKE " + P + @"\) ", Clause.Where(t.Name % "a%"));
            // DBNull.Value is never bound as a parameter: == and != become IS NULL and IS NOT
            // NULL, with no @ name in the text.
            AssertSql(@"WHERE \(People\.Name IS NULL\) ", Clause.Where(t.Name == DBNull.Value));
            AssertSql(@"WHERE \(People\.Name IS NOT NULL\) ", Clause.Where(t.Name != DBNull.Value));
        }

        [Fact]
        public void OrderByListsColumnsWithDirections()
        {
            PeopleTable t = new PeopleTable();
            // Trim removes the surrounding spaces so the clause can be compared exactly.
            // Directions print as Asc and Desc, and several column/direction pairs are joined by
            // commas with no space.
            Assert.Equal("ORDER BY People.Id Desc", Clause.OrderBy(t.Id, OrderByOperator.Desc).Trim());
            Assert.Equal("ORDER BY People.Name Asc,People.Id Desc",
                Clause.OrderBy(t.Name, OrderByOperator.Asc, t.Id, OrderByOperator.Desc).Trim());
        }

        [Fact]
        public void ParametersAreNamedApart()
        {
            PeopleTable t = new PeopleTable();
            // Two comparisons on the same column must still get two different parameter names;
            // with one shared name, one value would override the other when bound.
            MatchCollection names = Regex.Matches(Clause.Where(t.Id > 1 & t.Id < 2), P);
            Assert.Equal(2, names.Count);
            Assert.NotEqual(names[0].Value, names[1].Value);
        }
    }

    public class TypeTests
    {
        [Fact]
        public void ColumnKeepsValueNullAndSqlType()
        {
            PeopleTable t = new PeopleTable();
            // A new nullable column starts null. Setting Value marks it Modified, and Value.Value
            // unwraps the SQL value to the plain string.
            Assert.True(t.Name.IsNull);
            t.Name.Value = "Ann";
            Assert.Equal("Ann", t.Name.Value.Value);
            Assert.True(t.Name.Modified);
            // Assigning DBNull through ObjectValue makes the column null again.
            t.Name.ObjectValue = DBNull.Value;
            Assert.True(t.Name.IsNull);
            // The SQL type comes from the column class itself, even for a TdoMoney built with the
            // parameterless constructor.
            Assert.Equal(SqlDbType.Int, t.Id.SqlDbType);
            Assert.Equal(SqlDbType.Money, new TdoMoney().SqlDbType);
        }

        [Fact]
        public void ObjectValueTakesWhatAnotherColumnsObjectValueGives()
        {
            // Each pair is a source column and a target of the same type. Most sources hold a
            // value and most targets are empty; the TdoInt64 pair goes the other way, a null
            // source and a target holding 9, so the copy must turn a value back into null.
            ITdoColumn[][] pairs =
            {
                new ITdoColumn[] { new TdoBinary(new SqlBinary(new byte[] { 1, 2 }), "b"), new TdoBinary() },
                new ITdoColumn[] { new TdoDateTime(new SqlDateTime(2026, 1, 2), "d"), new TdoDateTime() },
                new ITdoColumn[] { new TdoGuid(new SqlGuid(Guid.NewGuid()), "g"), new TdoGuid() },
                new ITdoColumn[] { new TdoInt16(new SqlInt16(7), "s"), new TdoInt16() },
                new ITdoColumn[] { new TdoInt32(new SqlInt32(8), "i"), new TdoInt32() },
                new ITdoColumn[] { new TdoInt64(SqlInt64.Null, "l"), new TdoInt64(new SqlInt64(9), "m") },
                new ITdoColumn[] { new TdoDouble(new SqlDouble(1.5), "f"), new TdoDouble() },
            };
            foreach (ITdoColumn[] pair in pairs)
            {
                // Checks that whatever each type's ObjectValue getter returns is accepted by its
                // own setter and reads back equal.
                pair[1].ObjectValue = pair[0].ObjectValue;
                Assert.Equal(pair[0].ObjectValue, pair[1].ObjectValue);
            }
            PeopleTable t = new PeopleTable();
            // A plain string is accepted as the value of the XML column and marks it Modified.
            t.Badge.ObjectValue = "<b/>";
            Assert.True(t.Badge.Modified);
        }

        [Fact]
        public void CancelEditRestoresTheValueBeforeTheEdit()
        {
            PeopleTable t = new PeopleTable();
            t.Name.Value = "a";
            // EndEdit fixes "a" as the committed value, so CancelEdit after the second assignment
            // returns to "a", not to the null the column started with.
            t.Name.EndEdit();
            t.Name.Value = "b";
            t.Name.CancelEdit();
            Assert.Equal("a", t.Name.Value.Value);
        }
    }
}
