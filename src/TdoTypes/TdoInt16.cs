using System;
using System.Xml.Serialization;
using System.Data;
using System.Data.SqlTypes;
using Tdo.Common.Entities;
using Tdo.Common.TdoSqlExpressionDom;

namespace Tdo.Common.TdoTypes
{
    /// <summary>
    /// Represents the Int16 data types of TDO.
    /// </summary>
    [Serializable, CLSCompliant(true)]
    public sealed class TdoInt16 : TdoTypeBase< SqlInt16 > , ITdoExactNumericColumn, ITdoNumericColumn, ITdoNoBlobColumn, ITdoColumn
    {
        /// <summary>
        /// Default ctor
        /// </summary>
        public TdoInt16() : base()
        {
            this.actualValue = SqlInt16.Null;
        }

        /// <summary>
        /// Default ctor
        /// </summary>
        /// <param name="value"></param>
        /// <param name="columnAlias"></param>
        public TdoInt16(SqlInt16 value, string columnAlias)
        {
            this.Caption = this.ColumnName = columnAlias;
            this.actualValue = TdoInt16.ClonedValue(value);
            this.IsConstant = true;
        }

        /// <summary>
        /// Default ctor 
        /// </summary>
        /// <param name="allowDBNull"></param>
        /// <param name="autoIncrement"></param>
        /// <param name="autoIncrementSeed"></param>
        /// <param name="autoIncrementStep"></param>
        /// <param name="caption"></param>
        /// <param name="columnName"></param>
        /// <param name="maxLength"></param>
        /// <param name="readOnly"></param>
        /// <param name="unique"></param>
        /// <param name="tdoEntity"></param>
        public TdoInt16(bool allowDBNull, bool autoIncrement, long autoIncrementSeed, long autoIncrementStep, string caption, string columnName, int maxLength, bool readOnly, bool unique, ITdoEntity tdoEntity)
            : base(allowDBNull, autoIncrement, autoIncrementSeed, autoIncrementStep, caption, columnName, maxLength, readOnly, unique, tdoEntity)
        {
            this.actualValue = SqlInt16.Null;
        }

        #region Public Methods and Properties
        ///<summary>
        /// Overriden Proerty: Sets/gets the value stored in the TdoInt16 object.
        /// <remarks> The ObjectValue as well as the Value property to get or set the actual Int16.
        /// </remarks>
        ///</summary>
        [XmlIgnore]
        public override object ObjectValue
        {
            get { return this.actualValue; }
            set
            {
                // A SqlInt16, as the getter gives, is taken as its value.
                if (value is SqlInt16) value = ((SqlInt16)value).IsNull ? null : (object)((SqlInt16)value).Value;
                if (value != null && value != DBNull.Value) this.actualValue = new SqlInt16((Int16)value);
                else this.actualValue = SqlInt16.Null;

                this.pModified = !this.ReadOnly;
            }
        }

        /// <summary>
        /// Returns the enum SQLDbtype for this table
        /// </summary>
        [XmlAttribute()]
        public override SqlDbType SqlDbType
        {
            get { return System.Data.SqlDbType.SmallInt; }
        }

        /// <summary>
        /// Overrides the base Equals method
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);            
        }

        /// <summary>
        /// Overrides the base GetHashCode method
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Performs the conversion from the stored value to the platform independent one.
        /// </summary>
        /// <param name="actualValue">True to clone the actual Value, false to clone the oldValue.</param>
        /// <returns>The cloned value as a platform independent type.</returns>
        internal override SqlInt16 ClonedValue(bool actualValue)
        {
            return (actualValue ? TdoInt16.ClonedValue(this.actualValue) : TdoInt16.ClonedValue(this.oldValue));
        }

        /// <summary>
        /// Returns a copy of the given value.
        /// </summary>
        /// <param name="toClone"></param>
        /// <returns></returns>
        public static SqlInt16 ClonedValue(SqlInt16 toClone)
        {
            if (toClone.IsNull) return SqlInt16.Null;

            return new SqlInt16(toClone.Value);
        }

        ///<summary>
        /// Overriden method from ICloneable interface, clones the entire TdoInt16 type.
        /// <returns>A cloned TdoInt16 object.</returns>
        ///</summary>
        public override ITdoType< SqlInt16> Clone()
        {
            TdoInt16 retVal =
                new TdoInt16(
                this.pAllowDBNull,
                this.pAutoIncrement,
                this.pAutoIncrementSeed,
                this.pAutoIncrementStep,
                this.pCaption,
                this.pColumnName,
                this.pMaxLength,
                this.pReadOnly,
                this.pUnique,
                this.pTdoEntity);

            retVal.Value = this.ClonedValue();

            return retVal;
        }

        /// <summary>
        /// Overrides the default ToString() method
        /// </summary>
        public override string ToString()
        {
            return this.Value.ToString();
        }
        #endregion

        #region Public Operators
        /// <summary>
        /// Creates an equality expression for a SQL WHERE clause object.
        /// </summary>
        /// <param name="left">The left operand value.</param>
        /// <param name="right">The right operator: to be compared against the left side operand.</param>
        /// <returns></returns>
        public static TdoSqlExpression operator ==(TdoInt16 left, Int16 right)
        {
            return new TdoSqlExpression(left, SqlOperator.Equal, right);
        }

        /// <summary>
        /// Creates an equality expression for a SQL WHERE clause object.
        /// </summary>
        /// <param name="left">The left operand value.</param>
        /// <param name="right">The right operator: to be compared against the left side operand.</param>
        /// <returns></returns>
        public static TdoSqlExpression operator ==(TdoInt16 left, ITdoColumn right)
        {
            return new TdoSqlExpression(left, SqlOperator.Equal, right);
        }

        /// <summary>
        /// Creates an equality expression for a SQL WHERE clause object.
        /// </summary>
        /// <param name="left">The left operand value.</param>
        /// <param name="right">The right operator: to be compared against the left side operand.</param>
        /// <returns></returns>
        public static TdoSqlExpression operator ==(TdoInt16 left, DBNull right)
        {
            return new TdoSqlExpression(left, SqlOperator.Equal, right);
        }

        /// <summary>
        /// Creates an BETWEEN expression for a WHERE clause.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator ==(TdoInt16 left, TdoWhereRange range)
        {
            return new TdoSqlExpression(left, SqlOperator.Between, range);
        }

        /// <summary>
        /// Creates an IN expression for a WHERE clause.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator ==(TdoInt16 left, TdoWheresetOfValues setOfValues)
        {
            return new TdoSqlExpression(left, SqlOperator.In, new TdoWheresetOfValues(setOfValues.setOfValues));
        }

        /// <summary>
        /// Creates an IN expression for a WHERE clause.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator ==(TdoInt16 left, object[] setOfValues)
        {
            return new TdoSqlExpression(left, SqlOperator.In, new TdoWheresetOfValues(setOfValues));
        }

        /// <summary>
        /// Creates an greater expression for a WHERE clause.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator >(TdoInt16 left, Int16  right)
        {
            return new TdoSqlExpression(left, SqlOperator.Greater, right);
        }

        /// <summary>
        /// Creates an greater expression for a WHERE clause.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator >(TdoInt16 left, ITdoColumn right)
        {
            return new TdoSqlExpression(left, SqlOperator.Greater, right);
        }

        /// <summary>
        /// Creates a greater or equal expression for a WHERE clause.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator >=(TdoInt16 left, Int16 right)
        {
            return new TdoSqlExpression(left, SqlOperator.GreaterOrEqual, right);
        }

        /// <summary>
        /// Creates a greater or equal expression for a WHERE clause.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator >=(TdoInt16 left, ITdoColumn right)
        {
            return new TdoSqlExpression(left, SqlOperator.GreaterOrEqual, right);
        }

        /// <summary>
        /// Creates an lower expression for a WHERE clause.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator <(TdoInt16 left, Int16 right)
        {
            return new TdoSqlExpression(left, SqlOperator.Lower, right);
        }

        /// <summary>
        /// Creates a Lower expression for a WHERE clause.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator <(TdoInt16 left, ITdoColumn right)
        {
            return new TdoSqlExpression(left, SqlOperator.Lower, right);
        }

        /// <summary>
        /// Creates a Lower or equal expression for a WHERE clause.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator <=(TdoInt16 left, Int16 right)
        {
            return new TdoSqlExpression(left, SqlOperator.LowerOrEqual, right);
        }

        /// <summary>
        /// Creates a Lower or equal expression for a WHERE clause.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator <=(TdoInt16 left, ITdoColumn right)
        {
            return new TdoSqlExpression(left, SqlOperator.LowerOrEqual, right);
        }

        /// <summary>
        /// Creates a Not in TdoSqlExpression.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator !=(TdoInt16 left, TdoWheresetOfValues setOfValues)
        {
            return new TdoSqlExpression(left, SqlOperator.NotIn, new TdoWheresetOfValues(setOfValues.setOfValues));
        }

        /// <summary>
        /// Creates an expression where right is not equal to left.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator !=(TdoInt16 left, ITdoColumn right)
        {
            return new TdoSqlExpression(left, SqlOperator.NotEqual, right);
        }

        /// <summary>
        /// Creates a Not in TdoSqlExpression.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator !=(TdoInt16 left, Object[] setOfValues)
        {
            return new TdoSqlExpression(left, SqlOperator.NotIn, new TdoWheresetOfValues(setOfValues));
        }

        /// <summary>
        /// Creates a Not in TdoSqlExpression. <seealso cref="TdoWhereRange"/>
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        public static TdoSqlExpression operator !=(TdoInt16 left, TdoWhereRange range)
        {
            return new TdoSqlExpression(left, SqlOperator.NotBetween, range);
        }

        /// <summary>
        /// Creates an expression where right is not equal to left.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator !=(TdoInt16 left, Int16 right)
        {
            return new TdoSqlExpression(left, SqlOperator.NotEqual, right);
        }

        /// <summary>
        /// Creates an expression where right is not equal to 
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator !=(TdoInt16 left, DBNull right)
        {
            return new TdoSqlExpression(left, SqlOperator.NotEqual, right);
        }
        #endregion
    }
}
