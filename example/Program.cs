/*
 * Sets up a Products table and a CountAbove procedure with raw SQL through one ExampleHelper, then
 * drives them through the mapped ProductsTable and CountAboveProcedure classes. It inserts four
 * rows and selects some of them. It then updates and deletes rows inside a connection and
 * transaction opened explicitly on that helper. Finally it runs the procedure and reads its output
 * and return value. Both mapped classes are built on the same helper instance. Each step prints
 * its result; Main returns 1 without a Tdo connection string, returns 0 after a full run, and lets
 * any exception escape.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Globalization;
using Tdo.Common;
using Tdo.Common.Entities.Tables;
using Tdo.Common.Helper;
using Tdo.Common.Programmability;
using Tdo.Common.TdoSqlExpressionDom;
using Tdo.Common.TdoTypes;

namespace Tdo.Example
{
    /// <summary>
    /// The example's helper: it owns the one connection and its transactions.
    /// </summary>
    public class ExampleHelper : TdoHelperBase
    {
        public ExampleHelper(string connectionString) : base(connectionString)
        {
        }
    }

    /// <summary>
    /// dbo.Products: an identity key, a name, a price and a stock flag.
    /// </summary>
    public class ProductsTable : TdoTableBase
    {
        public TdoInt32 Id;
        public TdoString Name;
        public TdoMoney Price;
        public TdoBoolean InStock;

        public ProductsTable(ExampleHelper helper)
        {
            SchemaName = "dbo";
            EntityName = "Products";
            Id = new TdoInt32(false, true, 1, 1, "", "Id", 0, true, true, this);
            Name = new TdoString(false, false, 0, 0, "", "Name", 50, false, false, this);
            Price = new TdoMoney(false, false, 0, 0, "", "Price", 0, false, false, this);
            InStock = new TdoBoolean(false, false, 0, 0, "", "InStock", 0, false, false, this);
            // Columns are listed in the same order as in the CREATE TABLE statement in Main.
            pTdoColumns = new ITdoColumn[] { Id, Name, Price, InStock };
            TdoHelper = helper;
        }
    }

    /// <summary>
    /// dbo.CountAbove: counts the products priced above @MinPrice into the output @Count and
    /// returns the number of all products as its return value.
    /// </summary>
    public class CountAboveProcedure : TdoStoredProcedureBase
    {
        public CountAboveProcedure(ExampleHelper helper, decimal minPrice)
        {
            pSchemaName = "dbo";
            procedurename = "CountAbove";
            pTdoHelper = helper;
            // ReturnValue and Count below read this array by position, at indexes 0 and 2, so
            // reordering it breaks them.
            pParameters = new SqlParameter[]
            {
                new SqlParameter("@RETURN_VALUE", SqlDbType.Int) { Direction = ParameterDirection.ReturnValue },
                new SqlParameter("@MinPrice", SqlDbType.Money),
                new SqlParameter("@Count", SqlDbType.Int) { Direction = ParameterDirection.Output }
            };
            // Only @MinPrice is given a value; ADO.NET fills the return value and @Count once the
            // command has run, so read those properties only after ExecuteNonQuery.
            AssignParameterValues(new SqlMoney(minPrice));
        }

        public object ReturnValue
        {
            get { return pParameters[0].Value; }
        }

        public object Count
        {
            get { return pParameters[2].Value; }
        }
    }

    /// <summary>
    /// Creates dbo.Products and dbo.CountAbove, inserts, selects, updates and deletes rows, and
    /// calls the procedure, printing what comes back at each step.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string connectionString = Utility.ReadConnectionStringIfExists("Tdo");
            if (connectionString.Length == 0)
            {
                Console.Error.WriteLine("App.config has no connection string named Tdo.");
                return 1;
            }
            ExampleHelper helper = new ExampleHelper(connectionString);
            // Dropping first gives every run an empty table whose identity starts again at 1, so
            // the values printed below repeat from run to run.
            helper.ExecuteNonQuery("DROP TABLE IF EXISTS dbo.Products");
            helper.ExecuteNonQuery("CREATE TABLE dbo.Products (Id int IDENTITY(1,1) PRIMARY KEY, Name nvarchar(50) NOT NULL, Price money NOT NULL, InStock bit NOT NULL)");
            helper.ExecuteNonQuery("CREATE OR ALTER PROCEDURE dbo.CountAbove @MinPrice money, @Count int OUTPUT AS SELECT @Count = COUNT(*) FROM dbo.Products WHERE Price > @MinPrice; DECLARE @All int; SELECT @All = COUNT(*) FROM dbo.Products; RETURN @All");
            Console.WriteLine("Created dbo.Products and dbo.CountAbove.");

            ProductsTable products = new ProductsTable(helper);
            // Each row is name, price, in-stock. The m suffix keeps prices decimal, since the
            // unboxing casts below throw InvalidCastException on any other type, such as the
            // double that 2.50 would be.
            object[,] rows = { { "tea", 2.50m, true }, { "coffee", 3.20m, true }, { "cocoa", 1.80m, false }, { "juice", 2.90m, false } };
            for (int i = 0; i < rows.GetLength(0); i++)
            {
                // The one ProductsTable instance is reused: each pass overwrites its column values
                // and inserts them as a new row.
                products.Name.Value = (string)rows[i, 0];
                products.Price.Value = (decimal)rows[i, 1];
                products.InStock.Value = (bool)rows[i, 2];
                products.Insert();
                Console.WriteLine("Inserted {0} with Id {1}.", products.Name.Value, products.Id.Value);
            }

            Console.WriteLine("Products with Price > 2.00:");
            // Of the four rows, tea (2.50), coffee (3.20) and juice (2.90) print in Id order;
            // cocoa (1.80) is left out.
            Print(products.SelectDataTable(Clause.Where(products.Price > 2m) + Clause.OrderBy(products.Id)));

            helper.OpenConnection();
            helper.BeginTransaction();
            try
            {
                // Insert leaves the columns marked modified; BeginEdit clears the marks, so
                // Update sets only Price.
                products.BeginEdit();
                products.Price.Value = 3.50m;
                int updated = products.Update(Clause.Where(products.Name == "coffee"));
                // Only cocoa is both sold out and under 2.00, since juice costs 2.90. So, like the
                // coffee update, this touches one row, as the message below assumes.
                int deleted = products.Delete(Clause.Where(products.InStock == false & products.Price < 2m));
                helper.CommitTransaction();
                Console.WriteLine("Committed: updated {0} row (coffee to 3.50), deleted {1} row (sold out, under 2.00).", updated, deleted);
            }
            catch
            {
                // Rollback runs only while the helper still holds a transaction; throw then
                // rethrows the original exception, so Main does not go on to the later steps.
                if (helper.Transaction != null)
                {
                    helper.RollBackTransaction();
                }
                throw;
            }
            finally
            {
                helper.CloseConnection();
            }
            Console.WriteLine("All products now:");
            Print(products.SelectDataTable(Clause.OrderBy(products.Id)));

            CountAboveProcedure countAbove = new CountAboveProcedure(helper, 2.80m);
            countAbove.ExecuteNonQuery();
            // With 2.80, coffee (3.50) and juice (2.90) lie above it, so @Count is 2, and the
            // return value is 3, the number of rows left.
            Console.WriteLine("dbo.CountAbove @MinPrice = 2.80: @Count = {0}, return value = {1}.", countAbove.Count, countAbove.ReturnValue);
            return 0;
        }

        private static void Print(DataTable table)
        {
            foreach (DataRow row in table.Rows)
            {
                // Invariant culture keeps a dot as the decimal point; Id is right-aligned in 2
                // characters, Name left-aligned in 8, and Price shown in 5 with two decimals.
                Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "  {0,2}  {1,-8} {2,5:0.00}  {3}",
                    row["Id"], row["Name"], row["Price"], (bool)row["InStock"] ? "in stock" : "sold out"));
            }
        }
    }
}
