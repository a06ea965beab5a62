/*
 * Wraps a nullable SqlMoney column value, either as a schema-bound column or as a named constant,
 * and overloads comparison operators to return TdoSqlExpression filter nodes instead of booleans.
 * The current value sits in actualValue and the prior one in oldValue, both inherited from
 * TdoTypeBase. ClonedValue copies either of them, and Clone rebuilds the column from its stored
 * schema fields before copying the value. Besides decimal, column and DBNull operands, most
 * comparisons also accept a SqlMoney, which is unwrapped to its decimal before the node is built.
 */
namespace Tdo.Common.TdoTypes
{
	using System;
	using System.Data;
	using System.Data.SqlTypes;
	using System.Xml.Serialization;
	using Tdo.Common.Entities;
	using Tdo.Common.TdoSqlExpressionDom;

    #region TdoMoney
	/// <summary>
	/// A "Typed Datum Object" that represents a Db column of typeof SqlTypes.SqlMoney.
	/// Implements proper Cloning interface to be used within a TdoRow object.
	/// You can use this object in two ways:
	/// (1) As an accessor to a Db Column -  in this sense you don't instantiate this object, rather it is created automatically for you
	///     as part of the TdoEntityCache object.
	/// (2) In a Sql|Row projection model (i.e. a TdoSqlQuery object), or as a projized constant value in a Where Expression.
	/// </summary>
	[CLSCompliant(true), Serializable()]
	public sealed class TdoMoney : TdoTypeBase <SqlMoney>, ITdoApproximatelNumericColumn
	{
        #region ctor's
		/// <summary>
		/// Initializes the TdoDatabaseColumn to Null.
		/// </summary>
		public TdoMoney() : base()
		{
			// Starts as SqlMoney.Null, so a new column reads as database NULL until a value is
			// assigned.
			actualValue = SqlMoney.Null;
		}

        /// <summary>
        /// Constant operand: the alias becomes both caption and column name, the value is copied
        /// through ClonedValue, and IsConstant is set so the instance stands for a value rather
        /// than a table column.
        /// </summary>
        public TdoMoney(SqlMoney value, string columnAlias) : this()
        {
            Caption = ColumnName = columnAlias;
            actualValue = ClonedValue(value);
            this.IsConstant = true;
        }

		/// <summary>
		/// Schema constructor used by Clone: metadata goes to the base and the value starts as
		/// SqlMoney.Null.
		/// </summary>
		public TdoMoney(bool allowDBNull, bool autoIncrement, long autoIncrementSeed, long autoIncrementStep, string caption, string columnName, int maxLength, bool readOnly
			, bool unique, ITdoEntity tdoEntity)
			:base(allowDBNull, autoIncrement, autoIncrementSeed, autoIncrementStep, caption, columnName, maxLength, readOnly, unique, tdoEntity)
		{
			actualValue = SqlMoney.Null;
		}
		#endregion
		#region public constants
		#endregion
		#region public methods
        [XmlIgnore]
        public override object ObjectValue
        {
            get
            {
                // Returns the boxed SqlMoney, so an empty column gives SqlMoney.Null rather than
                // DBNull.Value.
                return actualValue;
            }
            set
            {
                // Both null and DBNull.Value clear the column; any other value is unboxed as
                // decimal, so a boxed int throws InvalidCastException, and a decimal
                // outside SqlMoney's range makes the SqlMoney constructor throw OverflowException.
                // A SqlMoney, as the getter gives, is taken as its value.
                if (value is SqlMoney) value = ((SqlMoney)value).IsNull ? null : (object)((SqlMoney)value).Value;
                if (value != null && value != System.DBNull.Value)
                {
                    this.actualValue = new SqlMoney((decimal)value);
                }
                else
                {
                    this.actualValue = SqlMoney.Null;
                }
                // Flagged on every assignment, including one that stores an unchanged value;
                // read-only columns never become modified.
                pModified = !ReadOnly;
            }
        }

        /// <summary>
        /// Returns the SqlDbType value that is expected for the current object.
        /// </summary>
		[XmlAttribute()]
		public override SqlDbType SqlDbType
		{
			get{return SqlDbType.Money;}
        }

        /// <summary>
        /// Equality is left to the base because == here yields a TdoSqlExpression, so comparing two
        /// instances must use Equals.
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
        /// The parameter hides the field of the same name: false copies oldValue, true copies the
        /// current value through this.actualValue.
        /// </summary>
        internal override SqlMoney ClonedValue(bool actualValue)
        {
            //If the user requests the old value we just clone it and return it..
            if (!actualValue)
				return ClonedValue(this.oldValue);

            //if the user wants the actual value stored we clone it and return it .. 

            return ClonedValue(this.actualValue);
        }

        /// <summary>
        /// Null stays SqlMoney.Null; otherwise the copy is rebuilt from the decimal Value, which
        /// already lies within SqlMoney's range, so this constructor call does not overflow.
        /// </summary>
        public static SqlMoney ClonedValue(SqlMoney toClone)
        {
             return (toClone.IsNull 
                        ? SqlMoney.Null
                            : new SqlMoney(toClone.Value));
        }

        public override ITdoType<SqlMoney> Clone()
		{
			// Copies metadata from the p-prefixed fields, keeping the same entity reference, then
			// assigns a separate copy of the value.
			TdoMoney retVal = new TdoMoney(pAllowDBNull, pAutoIncrement, pAutoIncrementSeed, pAutoIncrementStep, pCaption, pColumnName, pMaxLength, pReadOnly, pUnique, pTdoEntity);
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
        /// Returns a filter node, not a bool: amount == 5m yields a node with left amount,
        /// SqlOperator.Equal and right 5m.
        /// </summary>
        public static TdoSqlExpression operator == (TdoMoney left, decimal right)
        {
            return new TdoSqlExpression(left, SqlOperator.Equal, right);
        }

        public static TdoSqlExpression operator == (TdoMoney left, SqlMoney right)
        {
            // right.Value unwraps the decimal, so a SqlMoney.Null operand throws
            // SqlNullValueException here; comparing with DBNull.Value is the way to test for NULL.
            return new TdoSqlExpression(left, SqlOperator.Equal, right.Value);
        }

        public static TdoSqlExpression operator == (TdoMoney left, ITdoColumn right)
        {
            return new TdoSqlExpression(left, SqlOperator.Equal, right);
        }

        public static TdoSqlExpression operator == (TdoMoney left, DBNull right)
        {
            // The DBNull operand is kept unchanged under Equal, which puts a NULL comparison into
            // the filter.
            return new TdoSqlExpression(left, SqlOperator.Equal, right);
        }

        /// <summary>
        /// Handling of: Column1 BETWEEN Value1 AND Value2;
        /// </summary>
        public static TdoSqlExpression operator == (TdoMoney left, TdoWhereRange range)
        {
            return new TdoSqlExpression(left, SqlOperator.Between, range);
        }

        /// <summary>
        /// Handling of: Column1 IN (Value1, Value2, ... , ValueN);
        /// </summary>
        public static TdoSqlExpression operator == (TdoMoney left, TdoWheresetOfValues setOfValues)
        {
            //We create a new TdoWheresetOfValues object with the reference of the original TdoWheresetOfValues.
            return new TdoSqlExpression
                (
                left
                , SqlOperator.In
                , new TdoWheresetOfValues(setOfValues.setOfValues));
        }

        /// <summary>
        /// Handling of: Column1 IN (Value1, Value2, ... , ValueN);
        /// </summary>
        public static TdoSqlExpression operator == (TdoMoney left, Object[] setOfValues)
        {
            // The raw array is wrapped in a new TdoWheresetOfValues; amount == new object[] { 1m,
            // 2m } gives an In node over those two values.
            return new TdoSqlExpression
                (
                left
                , SqlOperator.In
                , new TdoWheresetOfValues(setOfValues)
                );
        }

        ///<summary>
        /// Handles "Column1 > Value"
        ///</summary>
        public static TdoSqlExpression operator > (TdoMoney left, decimal right)
        {
            return new TdoSqlExpression(left, SqlOperator.Greater, right);
        }

        public static TdoSqlExpression operator > (TdoMoney left, SqlMoney right)
        {
            // As with ==, the SqlMoney is unwrapped first, so the node holds a decimal constant
            // and a null SqlMoney throws SqlNullValueException.
            return new TdoSqlExpression(left, SqlOperator.Greater, right.Value);
        }

        public static TdoSqlExpression operator > (TdoMoney left, ITdoColumn right)
        {
            return new TdoSqlExpression(left, SqlOperator.Greater, right);
        }

        public static TdoSqlExpression operator >= (TdoMoney left, decimal right)
        {
            return new TdoSqlExpression(left, SqlOperator.GreaterOrEqual, right);
        }

        public static TdoSqlExpression operator >= (TdoMoney left, SqlMoney right)
        {
            return new TdoSqlExpression(left, SqlOperator.GreaterOrEqual, right.Value);
        }

        public static TdoSqlExpression operator >= (TdoMoney left, ITdoColumn right)
        {
            return new TdoSqlExpression(left, SqlOperator.GreaterOrEqual, right);
        }

        public static TdoSqlExpression operator < (TdoMoney left, decimal right)
        {
            return new TdoSqlExpression(left, SqlOperator.Lower, right);
        }

        public static TdoSqlExpression operator < (TdoMoney left, SqlMoney right)
        {
            return new TdoSqlExpression(left, SqlOperator.Lower, right.Value);
        }

        public static TdoSqlExpression operator < (TdoMoney left, ITdoColumn right)
        {
            return new TdoSqlExpression(left, SqlOperator.Lower, right);
        }

        public static TdoSqlExpression operator <= (TdoMoney left, decimal right)
        {
            return new TdoSqlExpression(left, SqlOperator.LowerOrEqual, right);
        }

        public static TdoSqlExpression operator <= (TdoMoney left, SqlMoney right)
        {
            return new TdoSqlExpression(left, SqlOperator.LowerOrEqual, right.Value);
        }

        public static TdoSqlExpression operator <= (TdoMoney left, ITdoColumn right)
        {
            return new TdoSqlExpression(left, SqlOperator.LowerOrEqual, right);
        }

        /// <summary>
        /// Each != overload mirrors an == overload with the negated operator: sets give NotIn,
        /// ranges NotBetween, and decimals, SqlMoney values, columns and DBNull give NotEqual.
        /// </summary>
        public static TdoSqlExpression operator != (TdoMoney left, TdoWheresetOfValues setOfValues)
        {
            return new TdoSqlExpression
					(
					left
					, SqlOperator.NotIn
					, new TdoWheresetOfValues(setOfValues.setOfValues)
					);
        }

        public static TdoSqlExpression operator != (TdoMoney left, ITdoColumn right)
        {
            return new TdoSqlExpression(left, SqlOperator.NotEqual, right);
        }

        public static TdoSqlExpression operator != (TdoMoney left, Object[] setOfValues)
        {
            return new TdoSqlExpression(left, SqlOperator.NotIn, new TdoWheresetOfValues(setOfValues));
        }

        public static TdoSqlExpression operator != (TdoMoney left, TdoWhereRange range)
        {
            return new TdoSqlExpression(left, SqlOperator.NotBetween, range);
        }

        public static TdoSqlExpression operator != (TdoMoney left, decimal right)
        {
            return new TdoSqlExpression(left, SqlOperator.NotEqual, right);
        }

        public static TdoSqlExpression operator != (TdoMoney left, SqlMoney right)
        {
            // Same unwrapping as the SqlMoney == overload, so amount != new SqlMoney(5m) builds
            // the same NotEqual node as amount != 5m.
            return new TdoSqlExpression(left, SqlOperator.NotEqual, right.Value);
        }

        public static TdoSqlExpression operator != (TdoMoney left, DBNull right)
        {
            return new TdoSqlExpression(left, SqlOperator.NotEqual, right);
        }
        #endregion
	}
	#endregion
}
