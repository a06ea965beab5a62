/*
 * Represents a nullable tinyint column holding a SqlByte and lets query code write comparisons
 * that become TdoSqlExpression nodes instead of booleans. Values come in through the constructors
 * or ObjectValue, where null, DBNull and SqlByte.Null all become SqlByte.Null. ClonedValue and
 * Clone copy the current or old value. The operators cover equality, ordering, ranges and value
 * lists against a byte, another column, DBNull, a TdoWhereRange or a set of values, and the class
 * implements ITdoNumericColumn.
 */
using System;
using System.Data;
using System.Data.SqlTypes;
using System.Xml.Serialization;
using Tdo.Common.Entities;
using Tdo.Common.TdoSqlExpressionDom;

namespace Tdo.Common.TdoTypes
{
    [Serializable]
    [CLSCompliant(true)]
    public sealed class TdoByte : TdoTypeBase<SqlByte>,
        ITdoNumericColumn
    {
        #region · Constructors ·
        /// <summary>
        /// Starts as SQL NULL with no metadata set here.
        /// </summary>
        public TdoByte()
        {
            actualValue = SqlByte.Null;
        }
        /// <summary>
        /// Constant operand: the alias becomes both caption and column name, the value is copied,
        /// and the instance is flagged constant.
        /// </summary>
        public TdoByte(SqlByte value, string columnAlias)
        {
            Caption = ColumnName = columnAlias;
            actualValue = ClonedValue(value);
            IsConstant = true;
        }
        /// <summary>
        /// Metadata passes to the base unchanged, and the value starts as SQL NULL.
        /// </summary>
        public TdoByte(bool allowDBNull,
            bool autoIncrement,
            long autoIncrementSeed,
            long autoIncrementStep,
            string caption,
            string columnName,
            int maxLength,
            bool readOnly,
            bool unique,
            ITdoEntity tdoEntity)
            : base(allowDBNull,
            autoIncrement,
            autoIncrementSeed,
            autoIncrementStep,
            caption,
            columnName,
            maxLength,
            readOnly,
            unique,
            tdoEntity)
        {
            actualValue = SqlByte.Null;
        }
        #endregion
        #region · Properties ·

        [XmlIgnore]
        public override object ObjectValue
        {
            get
            {
                return actualValue;
            }
            set
            {
                // A SqlByte, as the getter gives, is taken as its value.
                if (value is SqlByte) value = ((SqlByte)value).IsNull ? null : (object)((SqlByte)value).Value;
                // Any other input must be exactly a boxed byte. A boxed (byte)5 gives SqlByte 5,
                // while a boxed int 5 fails the unboxing cast with InvalidCastException and leaves
                // the state unchanged.
                if (value != null && value != DBNull.Value)
                    actualValue = new SqlByte((Byte)value);
                else
                    actualValue = SqlByte.Null;

                // Modified is set only on a writable column. A read-only one takes the value but
                // has pModified cleared.
                pModified = !ReadOnly;
            }
        }

        [XmlAttribute]
        public override SqlDbType SqlDbType
        {
            get
            {
                return SqlDbType.TinyInt;
            }
        }

        #endregion
        #region · Methods ·
        /// <summary>
        /// Both defer to the base, so object equality stays apart from the == and != overloads that
        /// build expressions.
        /// </summary>
        public override bool Equals(object obj) { return base.Equals(obj); }
        public override int GetHashCode() { return base.GetHashCode(); }
        /// <summary>
        /// The parameter shadows the field. True copies the current value and false copies
        /// oldValue.
        /// </summary>
        internal override SqlByte ClonedValue(bool actualValue)
        {
            return actualValue ? ClonedValue(this.actualValue) : ClonedValue(oldValue);
        }
        /// <summary>
        /// SQL NULL stays SqlByte.Null; any other value gives a fresh SqlByte with the same 0 to
        /// 255 value.
        /// </summary>
        public static SqlByte ClonedValue(SqlByte toClone)
        {
            SqlByte clone;
            
            if (toClone.IsNull)
            {
                clone = SqlByte.Null;
                
            }
            else
            {
                clone = new SqlByte(toClone.Value);
                
            }
            
            return clone;
        }
        /// <summary>
        /// Rebuilds the column with the same metadata and owning entity, then assigns the value
        /// through Value.
        /// </summary>
        public override ITdoType<SqlByte> Clone()
        {
            TdoByte clone = new TdoByte(pAllowDBNull, pAutoIncrement, pAutoIncrementSeed, pAutoIncrementStep,
                                 pCaption, pColumnName, pMaxLength, pReadOnly, pUnique, pTdoEntity);
            clone.Value = ClonedValue();
            return clone;

        }
        #endregion
         #region · ToString ·
        public override string ToString() { return Value.ToString(); }
        #endregion
        #region · Operators ·
        /// <summary>
        /// Each operator returns a TdoSqlExpression with this column on the left; for example, col
        /// == (byte)3 gives an Equal node with 3 on the right. C# requires the == and != overloads
        /// to come in matching pairs.
        /// </summary>
        public static TdoSqlExpression operator ==(TdoByte left, byte right)
        { return new TdoSqlExpression(left, SqlOperator.Equal, right); }
        public static TdoSqlExpression operator ==(TdoByte left, ITdoColumn right)
        { return new TdoSqlExpression(left, SqlOperator.Equal, right); }
        /// <summary>
        /// DBNull gives the NULL test, and the != counterpart below gives NOT NULL through
        /// NotEqual.
        /// </summary>
        public static TdoSqlExpression operator ==(TdoByte left, DBNull right)
        { return new TdoSqlExpression(left, SqlOperator.Equal, right); }
        /// <summary>
        /// With a range, == maps to BETWEEN; the matching != maps to NOT BETWEEN.
        /// </summary>
        public static TdoSqlExpression operator ==(TdoByte left, TdoWhereRange range)
        { return new TdoSqlExpression(left, SqlOperator.Between, range); }
        /// <summary>
        /// The set's inner values are wrapped again in a new TdoWheresetOfValues for IN. A null set
        /// throws NullReferenceException when its field is read.
        /// </summary>
        public static TdoSqlExpression operator ==(TdoByte left, TdoWheresetOfValues setOfValues)
        {
            return new TdoSqlExpression(left, SqlOperator.In, 
                new Tdo.Common.TdoSqlExpressionDom.TdoWheresetOfValues(setOfValues.setOfValues));
        }
        /// <summary>
        /// A plain object array becomes an IN list; for example, col == new object[] { (byte)1,
        /// (byte)2 } gives an In node over both values.
        /// </summary>
        public static TdoSqlExpression operator ==(TdoByte left, object[] setOfValues)
        {
            return new TdoSqlExpression(left, SqlOperator.In, new TdoWheresetOfValues(setOfValues));
        }
        /// <summary>
        /// Each ordering operator takes either a byte constant or another column, so one column can
        /// be compared with another.
        /// </summary>
        public static TdoSqlExpression operator >(TdoByte left, byte right)
        { return new TdoSqlExpression(left, SqlOperator.Greater, right); }
        public static TdoSqlExpression operator >(TdoByte left, ITdoColumn right)
        { return new TdoSqlExpression(left, SqlOperator.Greater, right); }
        public static TdoSqlExpression operator >=(TdoByte left, byte right)
        { return new TdoSqlExpression(left, SqlOperator.GreaterOrEqual, right); }
        public static TdoSqlExpression operator >=(TdoByte left, ITdoColumn right)
        { return new TdoSqlExpression(left, SqlOperator.GreaterOrEqual, right); }
        /// <summary>
        /// Lower and LowerOrEqual are the less-than and less-than-or-equal operators of
        /// SqlOperator.
        /// </summary>
        public static TdoSqlExpression operator <(TdoByte left, byte right)
        { return new TdoSqlExpression(left, SqlOperator.Lower, right); }
        public static TdoSqlExpression operator <(TdoByte left, ITdoColumn right)
        { return new TdoSqlExpression(left, SqlOperator.Lower, right); }
        public static TdoSqlExpression operator <=(TdoByte left, byte right)
        { return new TdoSqlExpression(left, SqlOperator.LowerOrEqual, right); }
        public static TdoSqlExpression operator <=(TdoByte left, ITdoColumn right)
        { return new TdoSqlExpression(left, SqlOperator.LowerOrEqual, right); }
        /// <summary>
        /// The != overloads mirror ==: sets give NOT IN, arrays give NOT IN, ranges give NOT
        /// BETWEEN, and values or columns give NotEqual.
        /// </summary>
        public static TdoSqlExpression operator !=(TdoByte left, TdoWheresetOfValues setOfValues)
        {
            return new TdoSqlExpression(left, SqlOperator.NotIn, 
                new Tdo.Common.TdoSqlExpressionDom.TdoWheresetOfValues(setOfValues.setOfValues));
        }
        public static TdoSqlExpression operator !=(TdoByte left, ITdoColumn right)
        { return new TdoSqlExpression(left, SqlOperator.NotEqual, right); }
        /// <summary>
        /// The array is wrapped as is, so an empty array gives a NOT IN node with no values.
        /// </summary>
        public static TdoSqlExpression operator !=(TdoByte left, object[] setOfValues)
        {
            return new TdoSqlExpression(left, SqlOperator.NotIn, new TdoWheresetOfValues(setOfValues));
        }
        public static TdoSqlExpression operator !=(TdoByte left, TdoWhereRange range)
        { return new TdoSqlExpression(left, SqlOperator.NotBetween, range); }
        public static TdoSqlExpression operator !=(TdoByte left, byte right)
        { return new TdoSqlExpression(left, SqlOperator.NotEqual, right); }
        public static TdoSqlExpression operator !=(TdoByte left, DBNull right)
        { return new TdoSqlExpression(left, SqlOperator.NotEqual, right); }
        #endregion
    }
}
