/*
 * Holds between one and five join conditions for a select, each made of a join kind, a left
 * column, a comparison operator and a right column. Every constructor first calls Initialize with
 * its number of conditions, which sizes four parallel arrays, and then fills them slot by slot.
 * Condition i keeps its join kind and operator at index i, and its two columns, with the entity
 * each column belongs to, at indexes 2i and 2i+1. Nothing in this class changes the arrays after
 * construction, so count matches the number of conditions passed in.
 */
using System;
using Tdo.Common.TdoTypes;
using Tdo.Common.TdoSqlExpressionDom;
using Tdo.Common.Entities;
using Tdo.Common.Entities.Tables;

namespace Tdo.Common.TdoSqlExpressionDom
{
    /// <summary>
    /// Helper for constructing a Join object. 
    /// This class could be used when we want to specify all Join Expression for the TDOSQL select operation.
    /// </summary>
    /// <example>
    /// This example is based on the example proposed from MSDN for explain 
    /// the Project, Restriction and Join SQL operations. 
    /// Example of typical join between two tables:
    /// <code>
    /// table TdoTdoTypePhoneTypeEntity<table> = TdoTdoTypePhoneTypeEntity.CreateInstance();
    /// table TdoStateProvinceEntity<table> = TdoStateProvinceEntity.CreateInstance();
    /// 
    ///// create a Join expression like SQL shows like this:
    /// SELECT DISTINCT UPPER(CommonNames.Phone_Number),TdoStateProvinceEntity.StateProvince_Code
    /// FROM [TdoTdoTypePhoneTypeEntity<table>APTD2].PhoneType INNER JOIN [Person].[StateProvince] ON 
    /// TdoStateProvinceEntity<table>.CountryRegion_Code = TdoStateProvinceEntity<table>.CountryRegion_Code
    /// 
    /// // now create the Join expression by using Join, JoinOperation and JoinHelperClass:
    ///JoinHelper leftInnerJoin = new JoinHelper(Join.InnerJoin,
    ///                            TdoTdoTypePhoneTypeEntity<table>[TdoPhoneTypeColumnsTdoDefinedValue.Tdt_Id],   
    ///                            JoinOperator.Equal,
    ///                            TdoStateProvinceEntity<table>[TdoStateProvinceColumnsTdoDefinedValue.Tdt_Id]);
    /// 
    /// // Report the SELECT operation as
    /// System.Data.IDbDataParameter[] parameterCollection = DataAccessLogic.Select(TdoTdoTypePhoneTypeEntity<table>, 
    ///                                                                       PERSON.UPPER(TdoTdoTypePhoneTypeEntity<table>[TdoPhoneTypeColumnsTdoDefinedValue.Phone_Number]), 
    ///             TdoStateProvinceEntity<table>[TdoStateProvinceColumnsTdoDefinedValue.StateProvince_Code], 
    ///             SelectOperator.DistinctAll, OrderTdoBy.NoTdoOrder,
    ///             leftInnerJoin);
    /// </code></example>
    /// <seealso cref="TdoSqlExpressionDom.Join">Join class.</seealso>
    /// <seealso cref="TdoSqlExpressionDom.JoinOperator">JoinOperator class.</seealso>
    [CLSCompliant(true)]
    public class JoinHelper
    {
        #region Internal fields
        /// <summary>
        /// Owning entity of each column in fields, read from that column's TdoEntity and stored at
        /// the same index; entries 2i and 2i+1 belong to condition i.
        /// </summary>
        internal ITdoEntity[]		tables;
        /// <summary>
        /// Join kind for each condition, one entry per condition, so its length equals count.
        /// </summary>
        internal Join[]	joins;
        /// <summary>
        /// Columns compared in the conditions, two per condition: the left one at index 2i and the
        /// right one at index 2i+1.
        /// </summary>
        internal ITdoColumn[]	fields;
        /// <summary>
        /// Comparison operator for each condition, applied between fields[2i] and fields[2i+1].
        /// </summary>
        internal JoinOperator[] sqlOperators;
        /// <summary>
        /// Number of conditions held, from 1 to 5 in the shown constructors; it is the length of
        /// joins and sqlOperators and half the length of tables and fields.
        /// </summary>
        internal int		count;
        #endregion

        #region Private members
        /// <summary>
        /// Must run before any slot is written, because every array is created here with all of its
        /// elements empty; a count of 3 gives joins and sqlOperators of length 3, and tables and
        /// fields of length 6.
        /// </summary>
        void Initialize( int count )
        {
            this.count = count;

            // The array is created as TdoTableBase[] although the field is typed ITdoEntity[], so
            // by array covariance, storing an entity that is not a TdoTableBase throws
            // ArrayTypeMismatchException at runtime.
            tables = new TdoTableBase[count * 2];
            joins = new Join[count];
            fields = new ITdoColumn[count * 2];
            sqlOperators = new JoinOperator[count];
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor of JoinHelper class.
        /// </summary>
        public JoinHelper(Join	 join1,
            ITdoColumn	 fieldON11,
            JoinOperator		sqlOperator1,
            ITdoColumn	 fieldON12)
        {
            // One condition: join1 and sqlOperator1 go to index 0, and the two columns with their
            // entities go to indexes 0 and 1. A null column throws NullReferenceException when its
            // TdoEntity is read.
            Initialize( 1 );

            joins[0] = join1;
            fields[0] = fieldON11;
            // The entity is taken from the column itself rather than passed in separately, so each
            // tables entry always pairs with the fields entry at the same index.
            tables[0] = fieldON11.TdoEntity;
            sqlOperators[0] = sqlOperator1;
            fields[1] = fieldON12;
            tables[1] = fieldON12.TdoEntity;
        }
		
        /// <summary>
        /// Constructor of JoinHelper class.
        /// </summary>
        public JoinHelper(Join	 join1,
            ITdoColumn	 fieldON11,
            JoinOperator		sqlOperator1,
            ITdoColumn	 fieldON12,
            Join	 join2,
            ITdoColumn	 fieldON21,
            JoinOperator		sqlOperator2,
            ITdoColumn	 fieldON22)
        {
            // Two conditions, filled in order; the second one uses joins[1] and sqlOperators[1],
            // with its columns at slots 2 and 3.
            Initialize( 2 );

            joins[0] = join1;
            fields[0] = fieldON11;
            tables[0] = fieldON11.TdoEntity;
            sqlOperators[0] = sqlOperator1;
            fields[1] = fieldON12;
            tables[1] = fieldON12.TdoEntity;
            joins[1] = join2;
            fields[2] = fieldON21;
            tables[2] = fieldON21.TdoEntity;
            sqlOperators[1] = sqlOperator2;
            fields[3] = fieldON22;
            tables[3] = fieldON22.TdoEntity;
        }

        /// <summary>
        /// Constructor of JoinHelper class.
        /// </summary>
        public JoinHelper(Join	 join1,
            ITdoColumn	 fieldON11,
            JoinOperator		sqlOperator1,
            ITdoColumn	 fieldON12,
            Join	 join2,
            ITdoColumn	 fieldON21,
            JoinOperator		sqlOperator2,
            ITdoColumn	 fieldON22,
            Join	 join3,
            ITdoColumn	 fieldON31,
            JoinOperator		sqlOperator3,
            ITdoColumn	 fieldON32)
        {
            // Three conditions; for example, the third lands in joins[2] and sqlOperators[2], with
            // fieldON31 at fields[4] and fieldON32 at fields[5], each stored beside its entity in
            // tables.
            Initialize( 3 );

            joins[0] = join1;
            fields[0] = fieldON11;
            tables[0] = fieldON11.TdoEntity;
            sqlOperators[0] = sqlOperator1;
            fields[1] = fieldON12;
            tables[1] = fieldON12.TdoEntity;
            joins[1] = join2;
            fields[2] = fieldON21;
            tables[2] = fieldON21.TdoEntity;
            sqlOperators[1] = sqlOperator2;
            fields[3] = fieldON22;
            tables[3] = fieldON22.TdoEntity;
            joins[2] = join3;
            fields[4] = fieldON31;
            tables[4] = fieldON31.TdoEntity;
            sqlOperators[2] = sqlOperator3;
            fields[5] = fieldON32;
            tables[5] = fieldON32.TdoEntity;
        }

        /// <summary>
        /// Constructor of JoinHelper class.
        /// </summary>
        public JoinHelper(Join	 join1,
            ITdoColumn	 fieldON11,
            JoinOperator		sqlOperator1,
            ITdoColumn	 fieldON12,
            Join	 join2,
            ITdoColumn	 fieldON21,
            JoinOperator		sqlOperator2,
            ITdoColumn	 fieldON22,
            Join	 join3,
            ITdoColumn	 fieldON31,
            JoinOperator		sqlOperator3,
            ITdoColumn	 fieldON32,
            Join	 join4,
            ITdoColumn	 fieldON41,
            JoinOperator		sqlOperator4,
            ITdoColumn	 fieldON42)
        {
            // Four conditions; the fourth takes the last column slots, fields[6] and fields[7], so
            // the arrays of columns and entities hold eight entries each.
            Initialize( 4 );

            joins[0] = join1;
            fields[0] = fieldON11;
            tables[0] = fieldON11.TdoEntity;
            sqlOperators[0] = sqlOperator1;
            fields[1] = fieldON12;
            tables[1] = fieldON12.TdoEntity;
            joins[1] = join2;
            fields[2] = fieldON21;
            tables[2] = fieldON21.TdoEntity;
            sqlOperators[1] = sqlOperator2;
            fields[3] = fieldON22;
            tables[3] = fieldON22.TdoEntity;
            joins[2] = join3;
            fields[4] = fieldON31;
            tables[4] = fieldON31.TdoEntity;
            sqlOperators[2] = sqlOperator3;
            fields[5] = fieldON32;
            tables[5] = fieldON32.TdoEntity;
            joins[3] = join4;
            fields[6] = fieldON41;
            tables[6] = fieldON41.TdoEntity;
            sqlOperators[3] = sqlOperator4;
            fields[7] = fieldON42;
            tables[7] = fieldON42.TdoEntity;
        }

        /// <summary>
        /// Constructor of JoinHelper class.
        /// </summary>
        public JoinHelper(Join	 join1,
            ITdoColumn	 fieldON11,
            JoinOperator		sqlOperator1,
            ITdoColumn	 fieldON12,
            Join	 join2,
            ITdoColumn	 fieldON21,
            JoinOperator		sqlOperator2,
            ITdoColumn	 fieldON22,
            Join	 join3,
            ITdoColumn	 fieldON31,
            JoinOperator		sqlOperator3,
            ITdoColumn	 fieldON32,
            Join	 join4,
            ITdoColumn	 fieldON41,
            JoinOperator		sqlOperator4,
            ITdoColumn	 fieldON42,
            Join	 join5,
            ITdoColumn	 fieldON51,
            JoinOperator		sqlOperator5,
            ITdoColumn	 fieldON52)
        {
            // Five conditions, the most any overload accepts; the arrays hold five join kinds,
            // five operators, ten columns and ten entities.
            Initialize( 5 );

            joins[0] = join1;
            fields[0] = fieldON11;
            tables[0] = fieldON11.TdoEntity;
            sqlOperators[0] = sqlOperator1;
            fields[1] = fieldON12;
            tables[1] = fieldON12.TdoEntity;
            joins[1] = join2;
            fields[2] = fieldON21;
            tables[2] = fieldON21.TdoEntity;
            sqlOperators[1] = sqlOperator2;
            fields[3] = fieldON22;
            tables[3] = fieldON22.TdoEntity;
            joins[2] = join3;
            fields[4] = fieldON31;
            tables[4] = fieldON31.TdoEntity;
            sqlOperators[2] = sqlOperator3;
            fields[5] = fieldON32;
            tables[5] = fieldON32.TdoEntity;
            joins[3] = join4;
            fields[6] = fieldON41;
            tables[6] = fieldON41.TdoEntity;
            sqlOperators[3] = sqlOperator4;
            fields[7] = fieldON42;
            tables[7] = fieldON42.TdoEntity;

            // The fifth condition follows the same rule as the others: i = 4 gives joins[4] and
            // sqlOperators[4], with column slots 2·4 = 8 and 2·4+1 = 9.
            joins[4] = join5;
            fields[8] = fieldON51;
            tables[8] = fieldON51.TdoEntity;
            sqlOperators[4] = sqlOperator5;
            fields[9] = fieldON52;
            tables[9] = fieldON52.TdoEntity;
        }
        #endregion
    }
}
