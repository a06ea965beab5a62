using System;
using System.Xml.Serialization;
using System.Data;
using System.Data.SqlTypes;
using Tdo.Common.Entities;
using Tdo.Common.TdoSqlExpressionDom;

namespace Tdo.Common.TdoTypes
{
    /// <summary>
    /// Represents the VarChar data types of Tdo.
    /// </summary>
    [Serializable, CLSCompliant(true)]
    public sealed class TdoString : TdoTypeBase< SqlString > , ITdoColumn
    {
        /// <summary>
        /// Default ctor
        /// </summary>
        public TdoString() : base()
        {
            this.actualValue = SqlString.Null;
        }

        /// <summary>
        /// Default ctor
        /// </summary>
        /// <param name="value"></param>
        /// <param name="columnAlias"></param>
        public TdoString(SqlString value, String columnAlias)
        {
            this.Caption = this.ColumnName = columnAlias;
            this.actualValue = TdoString.ClonedValue(value);
            this.IsConstant = true;
            //don't set the rest of the fields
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
        public TdoString(bool allowDBNull, bool autoIncrement, long autoIncrementSeed, long autoIncrementStep, string caption, string columnName, int maxLength, bool readOnly, bool unique, ITdoEntity tdoEntity)
            : base(allowDBNull, autoIncrement, autoIncrementSeed, autoIncrementStep, caption, columnName, maxLength, readOnly, unique, tdoEntity)
        {
            this.actualValue = SqlString.Null;
        }

        #region Public Methods and Properties
        ///<summary>
        /// Overriden Proerty: Sets/gets the value stored in the TdoString object.
        /// <remarks> The ObjectValue as well as the Value property to get or set the actual string.
        /// </remarks>
        ///</summary>
        [XmlIgnore]
        public override object ObjectValue
        {
            get { return this.actualValue; }
            set 
            {                 
                // A SqlString, as the getter gives, is taken as its value.
                if (value is SqlString) value = ((SqlString)value).IsNull ? null : (object)((SqlString)value).Value;
                if (value != null && value != DBNull.Value) this.actualValue = new SqlString((string)value);
                else this.actualValue = SqlString.Null;

                this.pModified = !this.ReadOnly;
            }
        }


        /// <summary>
        /// Returns the enum SQLDbtype for this table
        /// </summary>
        [XmlAttribute()]
        public override SqlDbType SqlDbType
        {
            get { return System.Data.SqlDbType.NVarChar; }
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
        internal override SqlString ClonedValue(bool actualValue)
        {
            return (actualValue ? TdoString.ClonedValue(this.actualValue) : TdoString.ClonedValue(this.oldValue));
        }

        /// <summary>
        /// Returns a copy of the given value.
        /// </summary>
        /// <param name="toClone"></param>
        /// <returns></returns>
        public static SqlString ClonedValue(SqlString toClone)
        {
            return toClone.Clone();
        }

        ///<summary>
        /// Overriden method from ICloneable interface, clones the entire TdoString type.
        /// <returns>A cloned TdoString object.</returns>
        ///</summary>
        public override ITdoType< SqlString> Clone()
        {
            TdoString retVal =
                new TdoString(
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
        public static TdoSqlExpression operator ==(TdoString left, string right)
        {
            return new TdoSqlExpression(left, SqlOperator.Equal, right);
        }

        /// <summary>
        /// Creates an equality expression for a SQL WHERE clause object.
        /// </summary>
        /// <param name="left">The left operand value.</param>
        /// <param name="right">The right operator: to be compared against the left side operand.</param>
        /// <returns></returns>
        public static TdoSqlExpression operator ==(TdoString left, ITdoType<SqlString> right)
        {
            return new TdoSqlExpression(left, SqlOperator.Equal, right);
        }

        /// <summary>
        /// Creates an equality expression for a SQL WHERE clause object.
        /// </summary>
        /// <param name="left">The left operand value.</param>
        /// <param name="right">The right operator: to be compared against the left side operand.</param>
        /// <returns></returns>
        public static TdoSqlExpression operator ==(TdoString left, DBNull right)
        {
            return new TdoSqlExpression(left, SqlOperator.Equal, right);
        }

        /// <summary>
        /// Creates an BETWEEN expression for a WHERE clause.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator ==(TdoString left, TdoWhereRange range)
        {
            return new TdoSqlExpression(left, SqlOperator.Between, range);
        }

        /// <summary>
        /// Creates an IN expression for a WHERE clause.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator ==(TdoString left, TdoWheresetOfValues setOfValues)
        {
            return new TdoSqlExpression(left, SqlOperator.In, new TdoWheresetOfValues(setOfValues.setOfValues));
        }

        /// <summary>
        /// Creates an IN expression for a WHERE clause.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator ==(TdoString left, object[] setOfValues)
        {
            return new TdoSqlExpression(left, SqlOperator.In, new TdoWheresetOfValues(setOfValues));
        }

        /// <summary>
        /// Creates an greater expression for a WHERE clause.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator >(TdoString left, string right)
        {
            return new TdoSqlExpression(left, SqlOperator.Greater, right);
        }

        /// <summary>
        /// Creates an greater expression for a WHERE clause.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator >(TdoString left, ITdoType<SqlString> right)
        {
            return new TdoSqlExpression(left, SqlOperator.Greater, right);
        }

        /// <summary>
        /// Creates a greater or equal expression for a WHERE clause.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator >=(TdoString left, string right)
        {
            return new TdoSqlExpression(left, SqlOperator.GreaterOrEqual, right);
        }

        /// <summary>
        /// Creates a greater or equal expression for a WHERE clause.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator >=(TdoString left, ITdoType<SqlString> right)
        {
            return new TdoSqlExpression(left, SqlOperator.GreaterOrEqual, right);
        }

        /// <summary>
        /// Creates an lower expression for a WHERE clause.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator <(TdoString left, string right)
        {
            return new TdoSqlExpression(left, SqlOperator.Lower, right);
        }

        /// <summary>
        /// Creates a Lower expression for a WHERE clause.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator <(TdoString left, ITdoType<SqlString> right)
        {
            return new TdoSqlExpression(left, SqlOperator.Lower, right);
        }

        /// <summary>
        /// Creates a Lower or equal expression for a WHERE clause.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator <=(TdoString left, string right)
        {
            return new TdoSqlExpression(left, SqlOperator.LowerOrEqual, right);
        }

        /// <summary>
        /// Creates a Lower or equal expression for a WHERE clause.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator <=(TdoString left, ITdoType<SqlString> right)
        {
            return new TdoSqlExpression(left, SqlOperator.LowerOrEqual, right);
        }

        /// <summary>
        /// Creates a Not in TdoSqlExpression.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator !=(TdoString left, TdoWheresetOfValues setOfValues)
        {
            return new TdoSqlExpression(left, SqlOperator.NotIn, new TdoWheresetOfValues(setOfValues.setOfValues));
        }

        /// <summary>
        /// Creates an expression where right is not equal to left.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator !=(TdoString left, ITdoType<SqlString> right)
        {
            return new TdoSqlExpression(left, SqlOperator.NotEqual, right);
        }

        /// <summary>
        /// Creates a Not in TdoSqlExpression.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator !=(TdoString left, Object[] setOfValues)
        {
            return new TdoSqlExpression(left, SqlOperator.NotIn, new TdoWheresetOfValues(setOfValues));
        }

        /// <summary>
        /// Creates an like operator when left % right
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator %(TdoString left, String right)
        {
            return new TdoSqlExpression(left, SqlOperator.Like, right);
        }

        /// <summary>
        /// Creates an NOT like operator when left - right
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator -(TdoString left, String right)
        {
            return new TdoSqlExpression(left, SqlOperator.NotLike, right);
        }

        /// <summary>
        /// Creates a Not in TdoSqlExpression. <seealso cref="TdoWhereRange"/>
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        public static TdoSqlExpression operator !=(TdoString left, TdoWhereRange range)
        {
            return new TdoSqlExpression(left, SqlOperator.NotBetween, range);
        }

        /// <summary>
        /// Creates an expression where right is not equal to left.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator !=(TdoString left, string right)
        {
            return new TdoSqlExpression(left, SqlOperator.NotEqual, right);
        }

        /// <summary>
        /// Creates an expression where right is not equal to 
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator !=(TdoString left, DBNull right)
        {
            return new TdoSqlExpression(left, SqlOperator.NotEqual, right);
        }
        #endregion
    }
}
