/*
 * Wraps a nullable SqlBinary column value for the entity layer and turns comparisons on it into
 * SQL expression nodes instead of booleans. Values enter through the constructors or the
 * ObjectValue setter, which turn null, DBNull and SqlBinary.Null into SqlBinary.Null. Copies come
 * from the static ClonedValue and from Clone. Each operator builds a TdoSqlExpression with this
 * column on the left, covering only null tests, byte-array equality and LIKE or NOT LIKE.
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
    public sealed class TdoBinary : TdoTypeBase<SqlBinary>
    {
        #region · Constructors ·
        /// <summary>
        /// Starts as SQL NULL and sets no column metadata here.
        /// </summary>
        public TdoBinary()
        {
            actualValue = SqlBinary.Null;
        }
        /// <summary>
        /// Builds a constant operand for an expression: the caption and the column name both take
        /// the alias, and the value is copied through ClonedValue.
        /// </summary>
        public TdoBinary(SqlBinary value, string columnAlias)
        {
            Caption = ColumnName = columnAlias;
            actualValue = ClonedValue(value);
            // The flag is set through base because the IsConstant setter declared below throws on
            // true.
            base.IsConstant = true;
        }
        /// <summary>
        /// Column metadata goes to the base constructor unchanged, and the value starts as SQL
        /// NULL.
        /// </summary>
        public TdoBinary(bool allowDBNull,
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
            actualValue = SqlBinary.Null;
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
                // A SqlBinary, as the getter gives, is taken as its value.
                if (value is SqlBinary) value = ((SqlBinary)value).IsNull ? null : (object)((SqlBinary)value).Value;
                // Any other non-null input must be a byte[]. Otherwise the cast throws
                // InvalidCastException before the value or the modified flag changes.
                if (value != null && value != DBNull.Value)
                    actualValue = new SqlBinary((Byte[])value);
                else
                    actualValue = SqlBinary.Null;

                // The flag is raised only on a writable column. On a read-only one the value is
                // still replaced, but pModified is set to false.
                pModified = !ReadOnly;
            }
        }

        [XmlAttribute]
        public override SqlDbType SqlDbType
        {
            get
            {
                return SqlDbType.Binary;
            }
        }

        /// <summary>
        /// Hides the base IsConstant. Reading gives the shared flag, setting true always throws,
        /// and false is passed on to the base.
        /// </summary>
        [XmlIgnore]
        public bool IsConstant
        {
            get
            {
                return pIsConstant;
            }
            set
            {
                if (value) throw new InvalidOperationException("Blob types cannot be constant values.");

                base.IsConstant = value;
            }
        }

        #endregion
        #region · Methods ·
        /// <summary>
        /// Both defer to the base, which keeps object equality apart from the == and != overloads
        /// that build expressions.
        /// </summary>
        public override bool Equals(object obj) { return base.Equals(obj); }
        public override int GetHashCode() { return base.GetHashCode(); }
        /// <summary>
        /// The parameter shadows the field, so this.actualValue is needed. True copies the current
        /// value and false copies oldValue.
        /// </summary>
        internal override SqlBinary ClonedValue(bool actualValue)
        {
            return actualValue ? ClonedValue(this.actualValue) : ClonedValue(oldValue);
        }
        /// <summary>
        /// SQL NULL stays SqlBinary.Null; any other value gives a new SqlBinary built from the
        /// source's bytes.
        /// </summary>
        public static SqlBinary ClonedValue(SqlBinary toClone)
        {
            SqlBinary clone;
            
            if (toClone.IsNull)
            {
                clone = SqlBinary.Null;
                
            }
            else
            {
                clone = new SqlBinary(toClone.Value);
                
            }
            
            return clone;
        }
        /// <summary>
        /// The full constructor carries every metadata field over, including the owning entity
        /// reference, and then the value is assigned through Value.
        /// </summary>
        public override ITdoType<SqlBinary> Clone()
        {
            TdoBinary clone = new TdoBinary(pAllowDBNull, pAutoIncrement, pAutoIncrementSeed, pAutoIncrementStep,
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
        /// The DBNull overloads give NULL tests; for example, col != DBNull.Value gives a NotEqual
        /// node with DBNull on the right.
        /// </summary>
        public static TdoSqlExpression operator !=(TdoBinary left, DBNull right)
        { return new TdoSqlExpression(left, SqlOperator.NotEqual, right); }
        public static TdoSqlExpression operator ==(TdoBinary left, DBNull right)
        { return new TdoSqlExpression(left, SqlOperator.Equal, right); }
        /// <summary>
        /// % maps to LIKE and - maps to NOT LIKE against a byte-array pattern, as in col % pattern.
        /// </summary>
        public static TdoSqlExpression operator %(TdoBinary left, Byte[] right)
        { return new TdoSqlExpression(left, SqlOperator.Like, right); }
        public static TdoSqlExpression operator -(TdoBinary left, Byte[] right)
        { return new TdoSqlExpression(left, SqlOperator.NotLike, right); }
        public static TdoSqlExpression operator ==(TdoBinary left, Byte[] right)
        { return new TdoSqlExpression(left, SqlOperator.Equal, right); }
        public static TdoSqlExpression operator !=(TdoBinary left, Byte[] right)
        { return new TdoSqlExpression(left, SqlOperator.NotEqual, right); }
        #endregion
    }
}
