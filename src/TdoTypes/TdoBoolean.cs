/*
 * Holds a nullable SqlBoolean value for a column mapped to Bit, and turns == and != against a bool
 * or DBNull into SQL expression nodes. The constructors and the ObjectValue setter turn null,
 * DBNull and SqlBoolean.Null into SqlBoolean.Null. ClonedValue and Clone produce copies of the
 * current or old value for use elsewhere.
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
    public sealed class TdoBoolean : TdoTypeBase<SqlBoolean>
    {
        #region · Constructors ·
        /// <summary>
        /// Starts as SQL NULL with no metadata set here.
        /// </summary>
        public TdoBoolean()
        {
            actualValue = SqlBoolean.Null;
        }
        /// <summary>
        /// Constant operand: the alias becomes both caption and column name, the value is copied,
        /// and then the instance is flagged constant through IsConstant.
        /// </summary>
        public TdoBoolean(SqlBoolean value, string columnAlias)
        {
            Caption = ColumnName = columnAlias;
            actualValue = ClonedValue(value);
            IsConstant = true;
        }
        /// <summary>
        /// Metadata passes to the base unchanged, and the value starts as SQL NULL.
        /// </summary>
        public TdoBoolean(bool allowDBNull,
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
            actualValue = SqlBoolean.Null;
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
                // A SqlBoolean, as the getter gives, is taken as its value.
                if (value is SqlBoolean) value = ((SqlBoolean)value).IsNull ? null : (object)((SqlBoolean)value).Value;
                // Any other non-null input must be a boxed bool. Anything else, even the string
                // "true", throws InvalidCastException before any state changes.
                if (value != null && value != DBNull.Value)
                    actualValue = new SqlBoolean((Boolean)value);
                else
                    actualValue = SqlBoolean.Null;

                // Modified is set only on a writable column. A read-only column still gets the new
                // value, but pModified is cleared.
                pModified = !ReadOnly;
            }
        }

        [XmlAttribute]
        public override SqlDbType SqlDbType
        {
            get
            {
                return SqlDbType.Bit;
            }
        }

        #endregion
        #region · Methods ·
        /// <summary>
        /// Both defer to the base, so object equality stays apart from the operators that build
        /// expressions.
        /// </summary>
        public override bool Equals(object obj) { return base.Equals(obj); }
        public override int GetHashCode() { return base.GetHashCode(); }
        /// <summary>
        /// The parameter shadows the field. True copies the current value and false copies
        /// oldValue.
        /// </summary>
        internal override SqlBoolean ClonedValue(bool actualValue)
        {
            return actualValue ? ClonedValue(this.actualValue) : ClonedValue(oldValue);
        }
        /// <summary>
        /// SQL NULL stays SqlBoolean.Null; any other value gives a fresh SqlBoolean with the same
        /// true or false.
        /// </summary>
        public static SqlBoolean ClonedValue(SqlBoolean toClone)
        {
            SqlBoolean clone;
            
            if (toClone.IsNull)
            {
                clone = SqlBoolean.Null;
                
            }
            else
            {
                clone = new SqlBoolean(toClone.Value);
                
            }
            
            return clone;
        }
        /// <summary>
        /// Rebuilds the column with the same metadata and owning entity, then assigns the value
        /// through Value.
        /// </summary>
        public override ITdoType<SqlBoolean> Clone()
        {
            TdoBoolean clone = new TdoBoolean(pAllowDBNull, pAutoIncrement, pAutoIncrementSeed, pAutoIncrementStep,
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
        /// Each operator builds a TdoSqlExpression with this column on the left; for example, flag
        /// == true gives an Equal node with true on the right. C# requires every == overload to
        /// have a matching !=.
        /// </summary>
        public static TdoSqlExpression operator ==(TdoBoolean left, bool right)
        { return new TdoSqlExpression(left, SqlOperator.Equal, right); }
        /// <summary>
        /// DBNull gives the NULL test: flag == DBNull.Value gives Equal, and != gives NotEqual.
        /// </summary>
        public static TdoSqlExpression operator ==(TdoBoolean left, DBNull right)
        { return new TdoSqlExpression(left, SqlOperator.Equal, right); }
        public static TdoSqlExpression operator !=(TdoBoolean left, bool right)
        { return new TdoSqlExpression(left, SqlOperator.NotEqual, right); }
        public static TdoSqlExpression operator !=(TdoBoolean left, DBNull right)
        { return new TdoSqlExpression(left, SqlOperator.NotEqual, right); }
        #endregion
    }
}
