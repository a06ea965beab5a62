/*
 * Holds a SQL Server int column value as a SqlInt32 inside TdoTypeBase and turns comparisons on it
 * into where-clause expressions. The alias constructor makes a constant, while the factory
 * constructor makes a Null column carrying entity metadata, which Clone reuses to copy itself.
 * ObjectValue accepts a boxed Int32, null or DBNull, and marks the column modified unless it is
 * read-only. Every operator overload returns a new TdoSqlExpression with this column on the left.
 * Scalars, columns and DBNull give plain comparisons, a TdoWhereRange gives Between or NotBetween,
 * and arrays or value sets give In or NotIn.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Data.SqlTypes;
using System.Data;
using Tdo.Common.TdoSqlExpressionDom;
using Tdo.Common.Entities;

namespace Tdo.Common.TdoTypes
{
    /// <summary>
    /// Int32 data container. Represents Tdo.OPF TdoInt32 data type.
    /// <para>Extends TdoTypeBase&lt;SqlInt32&gt;, implementing ITdoExactNumericColumn and INullable.</para>
    /// </summary>
    [Serializable()]
    [System.CLSCompliant(true)]
    public sealed class TdoInt32 : TdoTypeBase<SqlInt32>, ITdoExactNumericColumn
    {
        #region Constructors
        /// <summary>
        /// Constructor. Sets the internal SqlInt32 to SqlInt32.Null.
        /// <para>The ColumnName and Caption properties are set to String.Empty.</para>
        /// </summary>
        public TdoInt32()
        {
            // A plain instance starts Null and non-constant, the state a column has before any
            // value is read or assigned.
            actualValue = System.Data.SqlTypes.SqlInt32.Null;
        }

        /// <summary>
        /// Constructor.
        /// <para>The ColumnName and Caption properties are set to the columnAlias parameter.</para>
        /// <para>IsConstant is set to true, indicating that the TdoInt32 instance must be treated as a constant in SQL statements.</para>
        /// </summary>
        /// <param name="value"></param>
        /// <param name="columnAlias"></param>
        public TdoInt32(SqlInt32 value, string columnAlias)
        {
            this.Caption =
                this.ColumnName = columnAlias;

            actualValue = ClonedValue(value);
            // IsConstant makes Utility.ColumnOrValue write the value itself, e.g. 5 as "5",
            // instead of a qualified column name.
            this.IsConstant = true;
        }

        /// <summary>
        /// Constructor used in factory methods.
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
        public TdoInt32(bool allowDBNull, bool autoIncrement, long autoIncrementSeed, long autoIncrementStep, string caption, string columnName, int maxLength, bool readOnly, bool unique, ITdoEntity tdoEntity)
            :
            base(allowDBNull, autoIncrement, autoIncrementSeed, autoIncrementStep, caption, columnName, maxLength, readOnly, unique, tdoEntity)
        {
            // Starts Null; Clone uses this constructor to copy metadata and sets the value
            // afterwards.
            actualValue = System.Data.SqlTypes.SqlInt32.Null;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Attempts to convert the supplied object into a TdoInt32 compatible data container. 
        /// <para>If succesful, the actualValue will be updated, and the Modified and Null properties will be set to true.</para>
        /// </summary>
        /// <remarks>
        /// Implemented to support type safe data access layer usage, for example with Tdo.OPF.Xml and BaseSchema.Helper.xsd.
        /// </remarks>
        [XmlIgnore()]
        public override object ObjectValue
        {
            get
            {
                return actualValue;
            }

            set
            {
                // Only a boxed Int32 unboxes with the cast below; a boxed long, short or string
                // throws InvalidCastException, e.g. (object)5 works but (object)5L does not. A
                // SqlInt32, as the getter gives, is taken as its value.
                if (value is SqlInt32) value = ((SqlInt32)value).IsNull ? null : (object)((SqlInt32)value).Value;
                if (value != null &&
                    value != DBNull.Value)
                {
                    actualValue = new SqlInt32((int)value);

                }
                else
                {
                    // null and DBNull.Value both map to SqlInt32.Null.
                    actualValue = System.Data.SqlTypes.SqlInt32.Null;
                }

                // Modified is raised on every assignment, even of an equal value or of Null,
                // except on read-only columns, where it is set to false.
                pModified = !ReadOnly;
            }
        }

        /// <summary>
        /// Gets the Sql type the TdoInt32 instance represents.
        /// <para> Returns SqlDbType.Int.</para>
        /// <para>The Caption and ColumnName is used as column name and alias in case of TdoInt32 instance is used as a return column in a TdoSqlQuery.</para>
        /// </summary>
        [XmlAttribute()]
        public override SqlDbType SqlDbType
        {
            get { return SqlDbType.Int; }
        }

        #region Equals and GetHashCode implementation
        /// <summary>
        /// Will return true if the underlying values are equal. (Does not compare metadata fields.)
        /// </summary>
        public override bool Equals(object obj)
        {
            // C# warns when a type declares == and != without overriding Equals and GetHashCode;
            // both overrides defer to TdoTypeBase.
            return base.Equals(obj);
        }

        /// <summary>
        /// Gets the hash code for this object.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion

        #endregion

        #region Overrides

        /// <summary>
        /// false copies the previous value from oldValue, true the current one; both go through the
        /// static ClonedValue.
        /// </summary>
        internal override SqlInt32 ClonedValue(bool actualValue)
        {
            if (!actualValue)
            {
                return ClonedValue(oldValue);
            }
            return ClonedValue(base.actualValue);
        }

        /// <summary>
        /// Static utility method (called from Clone method) used to clone a value of the type this instance represents in a field specific manner.
        /// </summary>
        public static SqlInt32 ClonedValue(System.Data.SqlTypes.SqlInt32 toClone)
        {
            SqlInt32 result;

            // Null stays Null; otherwise a new SqlInt32 holds the same integer, e.g. 42 gives 42.
            if (toClone.IsNull)
            {
                result = System.Data.SqlTypes.SqlInt32.Null;
            }
            else
            {
                result = new SqlInt32(toClone.Value);
            }
            return result;
        }

        /// <summary>
        /// Clones the ITdoType instance.
        /// <para>Internally creates a new ITdoType instance, and sets all non-readonly properties equal to those in this instance. 
        /// <para>The new ITdoType instance will have IsDirty set to true and IsNew set to true.</para> 
        /// <para>The value of the new ITdoType instance will be set to the value of this instance, by using the static utility method ClonedValue(SqlInt32 ToClone)</para>
        /// </summary>
        public override ITdoType<SqlInt32> Clone()
        {
            // Metadata is copied through the factory constructor, which leaves the value Null, and
            // the value is copied separately.
            TdoInt32 result =
                new TdoInt32(base.pAllowDBNull, base.pAutoIncrement, base.pAutoIncrementSeed, base.pAutoIncrementStep,
                             base.pCaption, base.pColumnName, base.pMaxLength, base.pReadOnly, base.pUnique, base.pTdoEntity);

            result.Value = this.ClonedValue();
            return result;
        }

        /// <summary>
        /// Converts the Value.ToString() property to a String.
        /// </summary>
        public override string ToString()
        {
            // SqlInt32.ToString gives the number's text, e.g. "42", and "Null" for a Null value,
            // so unlike TdoXml.ToString it does not throw.
            return this.Value.ToString();
        }
        #endregion

        #region Exposed TDO operator methods

        #region ==
        /// <summary>
        /// Returns a TdoSqlExpression instance that can be used to specify a TDO where clause expression.
        /// </summary>
        /// <remarks>
        /// Note that if you intentionally use the 'natural' methods like x == null, the compiled code will resolve to default==, which will return false for all x. In this case, you must explicitly use x == (TdoType)null.
        /// </remarks>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator ==(TdoInt32 left, Int32 right)
        {
            // An int on the right picks this overload, e.g. col == 5 gives an Equal expression
            // with 5 as the right operand; the result is an expression object, not a bool.
            return new TdoSqlExpression(left, SqlOperator.Equal, right);
        }

        /// <summary>
        /// Returns a TdoSqlExpression instance that can be used to specify a TDO where clause expression.
        /// </summary>
        /// <remarks>
        /// Note that if you intentionally use the 'natural' methods like x == null, the compiled code will resolve to default==, which will return false for all x. In this case, you must explicitly use x == (TdoType)null.
        /// </remarks>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator ==(TdoInt32 left, ITdoColumn right)
        {
            // Any ITdoColumn fits, so col == otherCol compares two columns, including columns of
            // other container types.
            return new TdoSqlExpression(left, SqlOperator.Equal, right);
        }

        /// <summary>
        /// Returns a TdoSqlExpression instance that can be used to specify a TDO where clause expression.
        /// </summary>
        /// <remarks>
        /// Note that if you intentionally use the 'natural' methods like x == null, the compiled code will resolve to default==, which will return false for all x. In this case, you must explicitly use x == (TdoType)null.
        /// </remarks>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator ==(TdoInt32 left, DBNull right)
        {
            // DBNull.Value on the right gives an Equal expression against DBNull.
            return new TdoSqlExpression(left, SqlOperator.Equal, right);
        }
        #endregion

        #region >
        /// <summary>
        /// Returns a TdoSqlExpression instance that can be used to specify a TDO where clause expression.
        /// </summary>
        /// <remarks>
        /// Note that if you intentionally use the 'natural' methods like x == null, the compiled code will resolve to default==, which will return false for all x. In this case, you must explicitly use x == (TdoType)null.
        /// </remarks>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator >(TdoInt32 left, Int32 right)
        {
            // The ordering operators come in pairs like this one, one for an int and one for any
            // column, and map to Greater, GreaterOrEqual, Lower and LowerOrEqual; e.g. col > 10
            // gives Greater with 10 on the right.
            return new TdoSqlExpression(left, SqlOperator.Greater, right);
        }

        /// <summary>
        /// Returns a TdoSqlExpression instance that can be used to specify a TDO where clause expression.
        /// </summary>
        /// <remarks>
        /// Note that if you intentionally use the 'natural' methods like x == null, the compiled code will resolve to default==, which will return false for all x. In this case, you must explicitly use x == (TdoType)null.
        /// </remarks>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator >(TdoInt32 left, ITdoColumn right)
        {
            return new TdoSqlExpression(left, SqlOperator.Greater, right);
        }
        #endregion

        #region >=
        /// <summary>
        /// Returns a TdoSqlExpression instance that can be used to specify a TDO where clause expression.
        /// </summary>
        /// <remarks>
        /// Note that if you intentionally use the 'natural' methods like x == null, the compiled code will resolve to default==, which will return false for all x. In this case, you must explicitly use x == (TdoType)null.
        /// </remarks>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator >=(TdoInt32 left, Int32 right)
        {
            return new TdoSqlExpression(left, SqlOperator.GreaterOrEqual, right);
        }

        /// <summary>
        /// Returns a TdoSqlExpression instance that can be used to specify a TDO where clause expression.
        /// </summary>
        /// <remarks>
        /// Note that if you intentionally use the 'natural' methods like x == null, the compiled code will resolve to default==, which will return false for all x. In this case, you must explicitly use x == (TdoType)null.
        /// </remarks>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator >=(TdoInt32 left, ITdoColumn right)
        {
            return new TdoSqlExpression(left, SqlOperator.GreaterOrEqual, right);
        }
        #endregion

        #region <
        /// <summary>
        /// Returns a TdoSqlExpression instance that can be used to specify a TDO where clause expression.
        /// </summary>
        /// <remarks>
        /// Note that if you intentionally use the 'natural' methods like x == null, the compiled code will resolve to default==, which will return false for all x. In this case, you must explicitly use x == (TdoType)null.
        /// </remarks>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator <(TdoInt32 left, Int32 right)
        {
            // C# requires < to be declared alongside > and <= alongside >=, so each ordering
            // operator here has its partner.
            return new TdoSqlExpression(left, SqlOperator.Lower, right);
        }

        /// <summary>
        /// Returns a TdoSqlExpression instance that can be used to specify a TDO where clause expression.
        /// </summary>
        /// <remarks>
        /// Note that if you intentionally use the 'natural' methods like x == null, the compiled code will resolve to default==, which will return false for all x. In this case, you must explicitly use x == (TdoType)null.
        /// </remarks>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator <(TdoInt32 left, ITdoColumn right)
        {
            return new TdoSqlExpression(left, SqlOperator.Lower, right);
        }
        #endregion

        #region <=
        /// <summary>
        /// Returns a TdoSqlExpression instance that can be used to specify a TDO where clause expression.
        /// </summary>
        /// <remarks>
        /// Note that if you intentionally use the 'natural' methods like x == null, the compiled code will resolve to default==, which will return false for all x. In this case, you must explicitly use x == (TdoType)null.
        /// </remarks>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator <=(TdoInt32 left, Int32 right)
        {
            return new TdoSqlExpression(left, SqlOperator.LowerOrEqual, right);
        }

        /// <summary>
        /// Returns a TdoSqlExpression instance that can be used to specify a TDO where clause expression.
        /// </summary>
        /// <remarks>
        /// Note that if you intentionally use the 'natural' methods like x == null, the compiled code will resolve to default==, which will return false for all x. In this case, you must explicitly use x == (TdoType)null.
        /// </remarks>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator <=(TdoInt32 left, ITdoColumn right)
        {
            return new TdoSqlExpression(left, SqlOperator.LowerOrEqual, right);
        }
        #endregion

        #region ==
        /// <summary>
        /// Returns a TdoSqlExpression instance that can be used to specify a TDO where clause expression.
        /// </summary>
        /// <remarks>
        /// Note that if you intentionally use the 'natural' methods like x == null, the compiled code will resolve to default==, which will return false for all x. In this case, you must explicitly use x == (TdoType)null.
        /// </remarks>
        /// <param name="left"></param>
        /// <param name="range"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator ==(TdoInt32 left, TdoWhereRange range)
        {
            // Example: col == new TdoWhereRange(1, 10) gives a Between expression whose range has
            // From 1 and To 10.
            return new TdoSqlExpression(left, SqlOperator.Between, range);
        }

        /// <summary>
        /// Returns a TdoSqlExpression instance that can be used to specify a TDO where clause expression.
        /// </summary>
        /// <remarks>
        /// Note that if you intentionally use the 'natural' methods like x == null, the compiled code will resolve to default==, which will return false for all x. In this case, you must explicitly use x == (TdoType)null.
        /// </remarks>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator ==(TdoInt32 left, object[] setOfValues)
        {
            // Example: col == new object[] { 1, 2, 3 } gives an In expression over those three
            // values, with the array wrapped in a new TdoWheresetOfValues.
            return new TdoSqlExpression(left, SqlOperator.In, new TdoWheresetOfValues(setOfValues));
        }

        /// <summary>
        /// Returns a TdoSqlExpression instance that can be used to specify a TDO where clause expression.
        /// </summary>
        /// <remarks>
        /// Note that if you intentionally use the 'natural' methods like x == null, the compiled code will resolve to default==, which will return false for all x. In this case, you must explicitly use x == (TdoType)null.
        /// </remarks>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator ==(TdoInt32 left, TdoWheresetOfValues setOfValues)
        {
            // The caller's wrapper is not kept: a new TdoWheresetOfValues is built over its
            // setOfValues member.
            return new TdoSqlExpression(left, SqlOperator.In, new TdoWheresetOfValues(setOfValues.setOfValues));
        }
        #endregion

        #region !=
        /// <summary>
        /// Returns a TdoSqlExpression instance that can be used to specify a TDO where clause expression.
        /// </summary>
        /// <remarks>
        /// Note that if you intentionally use the 'natural' methods like x == null, the compiled code will resolve to default==, which will return false for all x. In this case, you must explicitly use x == (TdoType)null.
        /// </remarks>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator !=(TdoInt32 left, TdoWheresetOfValues setOfValues)
        {
            // NotIn counterpart of the value-set ==, rewrapping setOfValues the same way.
            return new TdoSqlExpression(left, SqlOperator.NotIn, new TdoWheresetOfValues(setOfValues.setOfValues));
        }

        /// <summary>
        /// Returns a TdoSqlExpression instance that can be used to specify a TDO where clause expression.
        /// </summary>
        /// <remarks>
        /// Note that if you intentionally use the 'natural' methods like x == null, the compiled code will resolve to default==, which will return false for all x. In this case, you must explicitly use x == (TdoType)null.
        /// </remarks>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator !=(TdoInt32 left, ITdoColumn right)
        {
            // C# requires each == overload to have a != with the same operand types; the six !=
            // overloads here match the six == overloads one for one.
            return new TdoSqlExpression(left, SqlOperator.NotEqual, right);
        }
        #endregion

		#region !=
		/// <summary>
		/// Returns a TdoSqlExpression instance that can be used to specify a TDO where clause expression.
		/// </summary>
		/// <remarks>
		/// Note that if you intentionally use the 'natural' methods like x == null, the compiled code will resolve to default==, which will return false for all x. In this case, you must explicitly use x == (TdoType)null.
		/// </remarks>
		/// <param name="left"></param>
		/// <param name="right"></param>
		/// <returns></returns>
		public static TdoSqlExpression operator !=(TdoInt32 left, object[] setOfValues)
		{
			// Example: col != new object[] { 1, 2 } gives a NotIn expression over 1 and 2.
			return new TdoSqlExpression(left, SqlOperator.NotIn, new TdoWheresetOfValues(setOfValues));
		}
		#endregion

        #region !=
        /// <summary>
        /// Returns a TdoSqlExpression instance that can be used to specify a TDO where clause expression.
        /// </summary>
        /// <remarks>
        /// Note that if you intentionally use the 'natural' methods like x == null, the compiled code will resolve to default==, which will return false for all x. In this case, you must explicitly use x == (TdoType)null.
        /// </remarks>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator !=(TdoInt32 left, TdoWhereRange range)
        {
            // A != on a range means outside it: col != new TdoWhereRange(1, 10) gives NotBetween
            // with From 1 and To 10.
            return new TdoSqlExpression(left, SqlOperator.NotBetween, range);
        }
        #endregion

		#region !=
		/// <summary>
		/// Returns a TdoSqlExpression instance that can be used to specify a TDO where clause expression.
		/// </summary>
		/// <remarks>
		/// Note that if you intentionally use the 'natural' methods like x == null, the compiled code will resolve to default==, which will return false for all x. In this case, you must explicitly use x == (TdoType)null.
		/// </remarks>
		/// <param name="left"></param>
		/// <param name="right"></param>
		/// <returns></returns>
		public static TdoSqlExpression operator !=(TdoInt32 left, Int32 right)
		{
			// col != 5 gives NotEqual with 5 on the right.
			return new TdoSqlExpression(left, SqlOperator.NotEqual, right);
		}
		#endregion

		#region !=
		/// <summary>
		/// Returns a TdoSqlExpression instance that can be used to specify a TDO where clause expression.
		/// </summary>
		/// <remarks>
		/// Note that if you intentionally use the 'natural' methods like x == null, the compiled code will resolve to default==, which will return false for all x. In this case, you must explicitly use x == (TdoType)null.
		/// </remarks>
		/// <param name="left"></param>
		/// <param name="right"></param>
		/// <returns></returns>
		public static TdoSqlExpression operator !=(TdoInt32 left, DBNull right)
		{
			// DBNull.Value on the right gives NotEqual against DBNull.
			return new TdoSqlExpression(left, SqlOperator.NotEqual, right);
		}
		#endregion
        #endregion


    }
}
