using System;
using System.Data.SqlTypes;
using System.Data;
using Tdo.Common.TdoTypes;
using Tdo.Common.Entities;
using Tdo.Common.TdoSqlExpressionDom;
using System.Xml.Serialization;


namespace Tdo.Common.TdoTypes
{
    /// <summary>
    /// Serialzable Sql int type
    /// </summary>
    [Serializable()]
    [System.CLSCompliant(true)]
    public sealed class TdoInt32
        : TdoTypeBase<SqlInt32>, ITdoExactNumericColumn
    {
        /// <summary>
        /// Creates a constant with Null as the value.
        /// </summary>
        public TdoInt32()
        {
            this.actualValue = SqlInt32.Null;
        }

        /// <summary>
        /// Creates a constant TdoInt from the specified value
        /// </summary>
        /// <param name="value"></param>
        /// <param name="columnAlias">Column alias</param>
        public TdoInt32(SqlInt32 value, string columnAlias)
        {
            this.Caption = this.ColumnName = columnAlias;
            this.actualValue = TdoInt32.ClonedValue(value);
            this.IsConstant = true;
        }

        /// <summary>
        /// Creates a column TdoInt from the specified parameters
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
        public TdoInt32(bool allowDBNull, bool autoIncrement, long autoIncrementSeed, long autoIncrementStep,
            string caption, string columnName, int maxLength, bool readOnly, bool unique, ITdoEntity tdoEntity)
            :base(allowDBNull, autoIncrement, autoIncrementSeed, autoIncrementStep, caption,
                   columnName, maxLength, readOnly, unique, tdoEntity)
        {
            this.actualValue = SqlInt32.Null;
        }

        /// <summary>
        /// Gets/Sets the value of this column as an object
        /// </summary>
        [XmlIgnore()]
        public override object ObjectValue
        {
            get{return actualValue;}
            set
            {
                // A SqlInt32, as the getter gives, is taken as its value.
                if (value is SqlInt32) value = ((SqlInt32)value).IsNull ? null : (object)((SqlInt32)value).Value;
                if (value != null && value != DBNull.Value)
                    actualValue = new SqlInt32((Int32)value);
                else
                    actualValue = SqlInt32.Null;
                pModified = !this.ReadOnly;
            }
        }

        /// <summary>
        /// Gets the sql data type of this column
        /// </summary>
        [XmlAttribute()]
        public override SqlDbType SqlDbType
        {
            get{return SqlDbType.Int;}
        }


        /// <summary>
        /// Indicates whether the specified object is "equl to" this object by comparing the this.Value property
        /// to the specified object
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        /// <summary>
        /// Get the hash code which is the this.Value hash code
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Clone the specified actual or old value based on the actualValue parameter
        /// </summary>
        /// <param name="actualValue"></param>
        /// <returns></returns>
        internal override SqlInt32 ClonedValue(bool actualValue)
        {
            return (actualValue) ? TdoInt32.ClonedValue(this.actualValue) : TdoInt32.ClonedValue(this.oldValue);
        }


        /// <summary>
        /// Clones the toClone parameter into a new independent SqlInt32
        /// </summary>
        /// <param name="toClone"></param>
        /// <returns></returns>
        public static SqlInt32 ClonedValue(SqlInt32 toClone)
        {
            SqlInt32 retVal;
            if (toClone.IsNull)
            {
                retVal = SqlInt32.Null;
            }
            else
            {
                retVal = new SqlInt32(toClone.Value);
            }
            return retVal;
        }

        /// <summary>
        /// Clone this object
        /// </summary>
        /// <returns></returns>
        public override ITdoType<SqlInt32> Clone()
        {
            TdoInt32 retVal = new TdoInt32(this.pAllowDBNull, this.pAutoIncrement, this.pAutoIncrementSeed,this.pAutoIncrementStep,
                this.pCaption, this.pColumnName, this.pMaxLength, this.pReadOnly, this.pUnique, this.pTdoEntity);
            retVal.Value = this.ClonedValue();
            return retVal;
        }

        /// <summary>
        /// Calls ToString on the SqlInt32 value
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return this.Value.ToString();
        }


        #region Overloaded operators
        /// <summary>
        /// Constructs an equality comparison
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator ==(TdoInt32 left, int right)
        {
            return new TdoSqlExpression(left, SqlOperator.Equal, right);
        }


        /// <summary>
        /// Constructs an equality comparison
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator ==(TdoInt32 left, ITdoColumn right)
        {
            return new TdoSqlExpression(left, SqlOperator.Equal, right);
        }

        /// <summary>
        /// Constructs an equality comparison with null value
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator ==(TdoInt32 left, System.DBNull right)
        {
            return new TdoSqlExpression(left, SqlOperator.Equal, right);
        }

        /// <summary>
        /// Constructs an equality comparison with a range
        /// </summary>
        /// <param name="left"></param>
        /// <param name="range"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator ==(TdoInt32 left, TdoWhereRange range)
        {
            return new TdoSqlExpression(left, SqlOperator.Between, range);
        }

        /// <summary>
        /// Constructs an equality comparison with a set of values
        /// </summary>
        /// <param name="left"></param>
        /// <param name="setOfValues"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator ==(TdoInt32 left, TdoWheresetOfValues setOfValues)
        {
            return new TdoSqlExpression(left, SqlOperator.In, new TdoWheresetOfValues(setOfValues.setOfValues));
        }

        /// <summary>
        /// Constructs an equality comparison with a set of values
        /// </summary>
        /// <param name="left"></param>
        /// <param name="setOfValues"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator ==(TdoInt32 left, object[] setOfValues)
        {
            return new TdoSqlExpression(left, SqlOperator.In, new TdoWheresetOfValues(setOfValues));
        }

        /// <summary>
        /// Constructs an greater than comparison
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator >(TdoInt32 left, int right)
        {
            return new TdoSqlExpression(left, SqlOperator.Greater, right);
        }

        /// <summary>
        /// Constructs an greater than comparison
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator >(TdoInt32 left, ITdoColumn right)
        {
            return new TdoSqlExpression(left, SqlOperator.Greater, right);
        }

        /// <summary>
        /// Constructs an greater than or equal comparison
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator >=(TdoInt32 left, int right)
        {
            return new TdoSqlExpression(left, SqlOperator.GreaterOrEqual, right);
        }

        /// <summary>
        /// Constructs an greater than or equal comparison
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator >=(TdoInt32 left, ITdoColumn right)
        {
            return new TdoSqlExpression(left, SqlOperator.GreaterOrEqual, right);
        }

        /// <summary>
        /// Constructs a less than comparison
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator <(TdoInt32 left, int right)
        {
            return new TdoSqlExpression(left, SqlOperator.Lower, right);
        }

        /// <summary>
        /// Constructs a less than comparison
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator <(TdoInt32 left, ITdoColumn right)
        {
            return new TdoSqlExpression(left, SqlOperator.Lower, right);
        }

        /// <summary>
        /// Constructs a less than or equal comparison
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator <=(TdoInt32 left, int right)
        {
            return new TdoSqlExpression(left, SqlOperator.LowerOrEqual, right);
        }

        /// <summary>
        /// Constructs a less than or equal comparison
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator <=(TdoInt32 left, ITdoColumn right)
        {
            return new TdoSqlExpression(left, SqlOperator.LowerOrEqual, right);
        }

        public static TdoSqlExpression operator !=(TdoInt32 left, TdoWheresetOfValues setOfValues)
        {
            return new TdoSqlExpression(left, SqlOperator.NotIn, new TdoWheresetOfValues(setOfValues.setOfValues));
        }

        public static TdoSqlExpression operator !=(TdoInt32 left, ITdoColumn right)
        {
            return new TdoSqlExpression(left, SqlOperator.NotEqual, right);
        }


        public static TdoSqlExpression operator !=(TdoInt32 left, object[] setOfValues)
        {
            return new TdoSqlExpression(left, SqlOperator.NotIn, new TdoWheresetOfValues(setOfValues));
        }


        public static TdoSqlExpression operator !=(TdoInt32 left, TdoWhereRange range)
        {
            return new TdoSqlExpression(left, SqlOperator.NotBetween, range);
        }

        /// <summary>
        /// Constructs a non equality comparison with an int
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator !=(TdoInt32 left, int right)
        {
            return new TdoSqlExpression(left, SqlOperator.NotEqual, right);
        }


        /// <summary>
        /// Constructs a non equality comparison with a null value
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator !=(TdoInt32 left, System.DBNull right)
        {
            return new TdoSqlExpression(left, SqlOperator.NotEqual, right);
        }
        #endregion//Overloaded operators
    }
}
