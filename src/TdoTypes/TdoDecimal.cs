/*
 * Wraps one nullable SqlDecimal column value, either as a schema-bound column of an entity or as a
 * named constant, and turns C# comparison operators into TdoSqlExpression filter nodes instead of
 * boolean results. The current value lives in actualValue and the prior one in oldValue, both
 * inherited from TdoTypeBase. ClonedValue copies either of them, and Clone builds a new column
 * from the stored schema fields before copying the value into it. ObjectValue is the untyped entry
 * point, and it also flags the column as modified.
 */
namespace Tdo.Common.TdoTypes
{
	using System;
	using System.Data;
	using System.Data.SqlTypes;
	using System.Xml.Serialization;
	using Tdo.Common.Entities;
	using Tdo.Common.TdoSqlExpressionDom;

    #region TdoDecimal
	/// <summary>
	/// A "Typed Datum Object" that represents a Db column of typeof SqlTypes.SqlDecimal.
	/// Implements proper Cloning interface to be used within a TdoRow object.
	/// You can use this object in two ways:
	/// (1) As an accessor to a Db Column -  in this sense you don't instantiate this object, rather it is created automatically for you
	///     as part of the TdoEntityCache object.
	/// (2) In a Sql|Row projection model (i.e. a TdoSqlQuery object), or as a projized constant value in a Where Expression.
	/// </summary>
	[CLSCompliant(true), Serializable()]
	public sealed class TdoDecimal : TdoTypeBase <SqlDecimal>, ITdoApproximatelNumericColumn
	{
        #region ctor's
        /// <summary>
        /// Initializes the TdoDatabaseColumn to Null.
        /// </summary>
        public TdoDecimal()
            : base()
        {
            // Starts as SqlDecimal.Null, so a fresh column reads as database NULL until a value is
            // assigned.
            actualValue = SqlDecimal.Null;
        }

        /// <summary>
        /// Builds a constant operand: the alias serves as both caption and column name, the value
        /// is copied through ClonedValue, and IsConstant is set to mark the instance as a value
        /// rather than a table column.
        /// </summary>
        public TdoDecimal(SqlDecimal value, string columnAlias)
            : this()
        {
            Caption = ColumnName = columnAlias;
            actualValue = ClonedValue(value);
            this.IsConstant = true;
        }

		/// <summary>
		/// Schema constructor: all column metadata goes to the base and the value starts as
		/// SqlDecimal.Null; Clone uses this overload to reproduce a column's metadata.
		/// </summary>
		public TdoDecimal(bool allowDBNull, bool autoIncrement, long autoIncrementSeed, long autoIncrementStep, string caption, string columnName, int maxLength, bool readOnly
			, bool unique, ITdoEntity tdoEntity)
			:base(allowDBNull, autoIncrement, autoIncrementSeed, autoIncrementStep, caption, columnName, maxLength, readOnly, unique, tdoEntity)
		{
            actualValue = SqlDecimal.Null;
		}
        #endregion
        #region public constants
        #endregion
        #region public methods
        /// <summary>
        /// The getter returns the boxed SqlDecimal itself, so an empty column yields
        /// SqlDecimal.Null, not DBNull.Value.
        /// </summary>
        [XmlIgnore]
        public override object ObjectValue
        {
            get
            {
                return actualValue;
            }
            set
            {
                // Both null and DBNull.Value clear the column; anything else is unboxed as
                // decimal, so it must be a boxed decimal, and a boxed int or double throws
                // InvalidCastException.
                // A SqlDecimal, as the getter gives, is taken as its value.
                if (value is SqlDecimal) value = ((SqlDecimal)value).IsNull ? null : (object)((SqlDecimal)value).Value;
                if (value != null && value != System.DBNull.Value)
                {
                    this.actualValue = new SqlDecimal((decimal)value);
                }
                else
                {
                    this.actualValue = SqlDecimal.Null;
                }
                // Set after every assignment, even one that stores an unchanged value; a read-only
                // column is never flagged as modified.
                pModified = !ReadOnly;
            }
        }

        /// <summary>
        /// Returns the SqlDbType value that is expected for the current object.
        /// </summary>
		[XmlAttribute()]
		public override SqlDbType SqlDbType
		{
			get{return SqlDbType.Decimal;}
        }

        /// <summary>
        /// Equality stays with the base because == on this type builds a TdoSqlExpression rather
        /// than comparing, so instance comparisons must go through Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        /// <summary>
        /// The parameter hides the field of the same name: false returns a copy of oldValue, true
        /// returns a copy of the current value, read through this.actualValue.
        /// </summary>
        internal override SqlDecimal ClonedValue(bool actualValue)
        {
            //If the user requests the old value we just clone it and return it..
            if (!actualValue)
				return ClonedValue(this.oldValue);

            //if the user wants the actual value stored we clone it and return it .. 

            return ClonedValue(this.actualValue);
        }

        /// <summary>
        /// A null input stays SqlDecimal.Null; otherwise the value round-trips through decimal, so
        /// a SqlDecimal outside decimal's range makes Value throw OverflowException, and the copy's
        /// precision and scale are recomputed from that decimal.
        /// </summary>
        public static SqlDecimal ClonedValue(SqlDecimal toClone)
        {
             return (toClone.IsNull 
                        ? SqlDecimal.Null
                            : new SqlDecimal(toClone.Value));
        }

        public override ITdoType<SqlDecimal> Clone()
		{
			// Metadata is passed back from the p-prefixed fields, so the copy describes the same
			// column and points at the same entity object; the value is then set from a separate
			// copy.
			TdoDecimal retVal = new TdoDecimal(pAllowDBNull, pAutoIncrement, pAutoIncrementSeed, pAutoIncrementStep, pCaption, pColumnName, pMaxLength, pReadOnly, pUnique, pTdoEntity);
			retVal.Value = this.ClonedValue();
			return retVal;
		}
        public override string ToString()
        {
            return this.Value.ToString();
        }
        #endregion
        #region static operators

        /// <summary>
        /// Builds a filter node rather than a bool: price == 10m gives a node with left price,
        /// SqlOperator.Equal and right 10m.
        /// </summary>
        public static TdoSqlExpression operator == (TdoDecimal left, decimal right)
        {
            return new TdoSqlExpression(left, SqlOperator.Equal, right);
        }

        public static TdoSqlExpression operator == (TdoDecimal left, ITdoColumn right)
        {
            return new TdoSqlExpression(left, SqlOperator.Equal, right);
        }

        public static TdoSqlExpression operator == (TdoDecimal left, DBNull right)
        {
            // Keeps DBNull as the right operand under Equal, which is how col == DBNull.Value puts
            // a NULL comparison into the filter.
            return new TdoSqlExpression(left, SqlOperator.Equal, right);
        }

        /// <summary>
        /// Handling of: Column1 BETWEEN Value1 AND Value2;
        /// </summary>
        public static TdoSqlExpression operator == (TdoDecimal left, TdoWhereRange range)
        {
            return new TdoSqlExpression(left, SqlOperator.Between, range);
        }

        /// <summary>
        /// Handling of: Column1 IN (Value1, Value2, ... , ValueN);
        /// </summary>
        public static TdoSqlExpression operator == (TdoDecimal left, TdoWheresetOfValues setOfValues)
        {
            //We create a new TdoWheresetOfValues object with the reference of the original TdoWheresetOfValues.
            return new TdoSqlExpression(
                left
                , SqlOperator.In
                , new TdoWheresetOfValues(setOfValues.setOfValues));
        }

        /// <summary>
        /// Handling of: Column1 IN (Value1, Value2, ... , ValueN);
        /// </summary>
        public static TdoSqlExpression operator == (TdoDecimal left, Object[] setOfValues)
        {
            // Wraps the raw array in a new TdoWheresetOfValues for an In node; col == new object[]
            // { 1m, 2m } produces an In node over those two values.
            return new TdoSqlExpression(
                left
                , SqlOperator.In
                , new TdoWheresetOfValues(setOfValues));
        }

        ///<summary>
        /// Handles "Column1 > Value"
        ///</summary>
        public static TdoSqlExpression operator > (TdoDecimal left, decimal right)
        {
            // The decimal constant goes into the node unchanged; > and < are declared in pairs
            // with matching right-hand types, as are >= and <=.
            return new TdoSqlExpression(left, SqlOperator.Greater, right);
        }

        public static TdoSqlExpression operator > (TdoDecimal left, ITdoColumn right)
        {
            return new TdoSqlExpression(left, SqlOperator.Greater, right);
        }

        public static TdoSqlExpression operator >= (TdoDecimal left, decimal right)
        {
            return new TdoSqlExpression(left, SqlOperator.GreaterOrEqual, right);
        }

        public static TdoSqlExpression operator >= (TdoDecimal left, ITdoColumn right)
        {
            return new TdoSqlExpression(left, SqlOperator.GreaterOrEqual, right);
        }

        public static TdoSqlExpression operator < (TdoDecimal left, decimal right)
        {
            return new TdoSqlExpression(left, SqlOperator.Lower, right);
        }

        public static TdoSqlExpression operator < (TdoDecimal left, ITdoColumn right)
        {
            return new TdoSqlExpression(left, SqlOperator.Lower, right);
        }

       public static TdoSqlExpression operator <= (TdoDecimal left, decimal right)
        {
            return new TdoSqlExpression(left, SqlOperator.LowerOrEqual, right);
        }

        public static TdoSqlExpression operator <= (TdoDecimal left, ITdoColumn right)
        {
            return new TdoSqlExpression(left, SqlOperator.LowerOrEqual, right);
        }

        /// <summary>
        /// Each != overload mirrors an == overload with the negated operator: sets map to NotIn,
        /// ranges to NotBetween, and columns, constants and DBNull to NotEqual.
        /// </summary>
        public static TdoSqlExpression operator != (TdoDecimal left, TdoWheresetOfValues setOfValues)
        {
            return new TdoSqlExpression
					(
					left
					, SqlOperator.NotIn
					, new TdoWheresetOfValues(setOfValues.setOfValues)
					);
        }

        public static TdoSqlExpression operator != (TdoDecimal left, ITdoColumn right)
        {
            return new TdoSqlExpression(left, SqlOperator.NotEqual, right);
        }

        public static TdoSqlExpression operator != (TdoDecimal left, Object[] setOfValues)
        {
            return new TdoSqlExpression(left, SqlOperator.NotIn, new TdoWheresetOfValues(setOfValues));
        }

        public static TdoSqlExpression operator != (TdoDecimal left, TdoWhereRange range)
        {
            return new TdoSqlExpression(left, SqlOperator.NotBetween, range);
        }

        public static TdoSqlExpression operator != (TdoDecimal left, decimal right)
        {
            return new TdoSqlExpression(left, SqlOperator.NotEqual, right);
        }

        public static TdoSqlExpression operator != (TdoDecimal left, DBNull right)
        {
            return new TdoSqlExpression(left, SqlOperator.NotEqual, right);
        }
#endregion
	}
	#endregion
}
