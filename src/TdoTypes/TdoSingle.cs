/*
 * Represents a nullable real column holding a SqlSingle and turns comparisons on it into
 * TdoSqlExpression nodes instead of booleans. The constructors and ObjectValue turn null, DBNull
 * and SqlSingle.Null into SqlSingle.Null, and ClonedValue and Clone copy the current or old value.
 * The operators cover equality, ordering, ranges and value lists against a float, another column,
 * DBNull, a TdoWhereRange or a set of values, and the class implements
 * ITdoApproximatelNumericColumn.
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
    public sealed class TdoSingle : TdoTypeBase<SqlSingle>,
        ITdoApproximatelNumericColumn
    {
        #region · Constructors ·
        /// <summary>
        /// Starts as SQL NULL with no metadata set here.
        /// </summary>
        public TdoSingle()
        {
            actualValue = SqlSingle.Null;
        }
        /// <summary>
        /// Constant operand: the alias becomes both caption and column name, the value is copied,
        /// and the instance is flagged constant.
        /// </summary>
        public TdoSingle(SqlSingle value, string columnAlias)
        {
            Caption = ColumnName = columnAlias;
            actualValue = ClonedValue(value);
            IsConstant = true;
        }
        /// <summary>
        /// Metadata passes to the base unchanged, and the value starts as SQL NULL.
        /// </summary>
        public TdoSingle(bool allowDBNull,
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
            actualValue = SqlSingle.Null;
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
                // A SqlSingle, as the getter gives, is taken as its value.
                if (value is SqlSingle) value = ((SqlSingle)value).IsNull ? null : (object)((SqlSingle)value).Value;
                // Any other input must be exactly a boxed float. A boxed 1.5f gives SqlSingle 1.5,
                // while a boxed double 1.5 fails the unboxing cast with InvalidCastException and
                // leaves the state unchanged.
                if (value != null && value != DBNull.Value)
                    actualValue = new SqlSingle((Single)value);
                else
                    actualValue = SqlSingle.Null;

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
                return SqlDbType.Real;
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
        internal override SqlSingle ClonedValue(bool actualValue)
        {
            return actualValue ? ClonedValue(this.actualValue) : ClonedValue(oldValue);
        }
        /// <summary>
        /// SQL NULL stays SqlSingle.Null; any other value gives a fresh SqlSingle with the same
        /// float.
        /// </summary>
        public static SqlSingle ClonedValue(SqlSingle toClone)
        {
            SqlSingle clone;
            
            if (toClone.IsNull)
            {
                clone = SqlSingle.Null;
                
            }
            else
            {
                clone = new SqlSingle(toClone.Value);
                
            }
            
            return clone;
        }
        /// <summary>
        /// Rebuilds the column with the same metadata and owning entity, then assigns the value
        /// through Value.
        /// </summary>
        public override ITdoType<SqlSingle> Clone()
        {
            TdoSingle clone = new TdoSingle(pAllowDBNull, pAutoIncrement, pAutoIncrementSeed, pAutoIncrementStep,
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
        /// == 2.5f gives an Equal node. A double literal such as 2.5 has no implicit conversion to
        /// float, so it matches none of these overloads. C# requires == and != to come in pairs.
        /// </summary>
        public static TdoSqlExpression operator ==(TdoSingle left, float right)
        { return new TdoSqlExpression(left, SqlOperator.Equal, right); }
        public static TdoSqlExpression operator ==(TdoSingle left, ITdoColumn right)
        { return new TdoSqlExpression(left, SqlOperator.Equal, right); }
        /// <summary>
        /// DBNull gives the NULL test, and the != counterpart below gives NOT NULL through
        /// NotEqual.
        /// </summary>
        public static TdoSqlExpression operator ==(TdoSingle left, DBNull right)
        { return new TdoSqlExpression(left, SqlOperator.Equal, right); }
        /// <summary>
        /// With a range, == maps to BETWEEN; the matching != maps to NOT BETWEEN.
        /// </summary>
        public static TdoSqlExpression operator ==(TdoSingle left, TdoWhereRange range)
        { return new TdoSqlExpression(left, SqlOperator.Between, range); }
        /// <summary>
        /// The set's inner values are wrapped again in a new TdoWheresetOfValues for IN. A null set
        /// throws NullReferenceException when its field is read.
        /// </summary>
        public static TdoSqlExpression operator ==(TdoSingle left, TdoWheresetOfValues setOfValues)
        {
            return new TdoSqlExpression(left, SqlOperator.In, 
                new Tdo.Common.TdoSqlExpressionDom.TdoWheresetOfValues(setOfValues.setOfValues));
        }
        /// <summary>
        /// A plain object array becomes an IN list; for example, col == new object[] { 1f, 2f }
        /// gives an In node over both values.
        /// </summary>
        public static TdoSqlExpression operator ==(TdoSingle left, object[] setOfValues)
        {
            return new TdoSqlExpression(left, SqlOperator.In, new TdoWheresetOfValues(setOfValues));
        }
        /// <summary>
        /// Each ordering operator takes either a float constant or another column, so one column
        /// can be compared with another.
        /// </summary>
        public static TdoSqlExpression operator >(TdoSingle left, float right)
        { return new TdoSqlExpression(left, SqlOperator.Greater, right); }
        public static TdoSqlExpression operator >(TdoSingle left, ITdoColumn right)
        { return new TdoSqlExpression(left, SqlOperator.Greater, right); }
        public static TdoSqlExpression operator >=(TdoSingle left, float right)
        { return new TdoSqlExpression(left, SqlOperator.GreaterOrEqual, right); }
        public static TdoSqlExpression operator >=(TdoSingle left, ITdoColumn right)
        { return new TdoSqlExpression(left, SqlOperator.GreaterOrEqual, right); }
        /// <summary>
        /// Lower and LowerOrEqual are the less-than and less-than-or-equal operators of
        /// SqlOperator.
        /// </summary>
        public static TdoSqlExpression operator <(TdoSingle left, float right)
        { return new TdoSqlExpression(left, SqlOperator.Lower, right); }
        public static TdoSqlExpression operator <(TdoSingle left, ITdoColumn right)
        { return new TdoSqlExpression(left, SqlOperator.Lower, right); }
        public static TdoSqlExpression operator <=(TdoSingle left, float right)
        { return new TdoSqlExpression(left, SqlOperator.LowerOrEqual, right); }
        public static TdoSqlExpression operator <=(TdoSingle left, ITdoColumn right)
        { return new TdoSqlExpression(left, SqlOperator.LowerOrEqual, right); }
        /// <summary>
        /// The != overloads mirror ==: sets and arrays give NOT IN, ranges give NOT BETWEEN, and
        /// values or columns give NotEqual.
        /// </summary>
        public static TdoSqlExpression operator !=(TdoSingle left, TdoWheresetOfValues setOfValues)
        {
            return new TdoSqlExpression(left, SqlOperator.NotIn, 
                new Tdo.Common.TdoSqlExpressionDom.TdoWheresetOfValues(setOfValues.setOfValues));
        }
        public static TdoSqlExpression operator !=(TdoSingle left, ITdoColumn right)
        { return new TdoSqlExpression(left, SqlOperator.NotEqual, right); }
        /// <summary>
        /// The array is wrapped as is, so an empty array gives a NOT IN node with no values.
        /// </summary>
        public static TdoSqlExpression operator !=(TdoSingle left, object[] setOfValues)
        {
            return new TdoSqlExpression(left, SqlOperator.NotIn, new TdoWheresetOfValues(setOfValues));
        }
        public static TdoSqlExpression operator !=(TdoSingle left, TdoWhereRange range)
        { return new TdoSqlExpression(left, SqlOperator.NotBetween, range); }
        /// <summary>
        /// Comparing against a float constant puts the float itself on the right of a NotEqual
        /// node.
        /// </summary>
        public static TdoSqlExpression operator !=(TdoSingle left, float right)
        { return new TdoSqlExpression(left, SqlOperator.NotEqual, right); }
        public static TdoSqlExpression operator !=(TdoSingle left, DBNull right)
        { return new TdoSqlExpression(left, SqlOperator.NotEqual, right); }
        #endregion
    }
}
