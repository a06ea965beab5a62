/*
 * Wraps a nullable SqlDecimal either as a column of an entity or as a named constant, and turns
 * comparison operators into SQL filter expressions instead of boolean results. The constructors
 * set the metadata and start the value, ObjectValue converts untyped input and sets the modified
 * flag, and the ClonedValue helpers copy values for the constructors and Clone. Each operator
 * pairs this column with a SqlOperator and a right-hand side inside a TdoSqlExpression.
 */
using System;
using System.Xml.Serialization;

using System.Data;
using System.Data.SqlTypes;

using Tdo.Common.Entities;
using Tdo.Common.TdoSqlExpressionDom;

namespace Tdo.Common.TdoTypes
{
	/// <summary>
	/// Dotnet and C# like variable
	/// </summary>
	[Serializable()]
	[CLSCompliant(true)]
	public sealed class TdoDecimal : TdoTypeBase<SqlDecimal>, ITdoApproximatelNumericColumn
	{
		/// <summary>
		/// default constructor
		/// </summary>
		public TdoDecimal()
		{
			actualValue = SqlDecimal.Null;
		}

		/// <summary>
		/// constructor used to construct a column reference tu used in a where clause without any TdoEntity
		/// </summary>
		/// <param name="value">retained value</param>
		/// <param name="columnAlias">retained column name</param>
		public TdoDecimal(SqlDecimal value, string columnAlias)
		{
			// With no owning entity, the alias is both caption and column name, the value is
			// copied, and IsConstant marks the column as a literal for where clauses.
			Caption = ColumnName = columnAlias;
			actualValue = ClonedValue(value);
			IsConstant = true;
		}

		/// <summary>
		/// Binds the column to tdoEntity, passes all metadata to the base, and starts at SQL NULL.
		/// </summary>
		public TdoDecimal
			(
				bool allowDBNull,
				bool autoIncrement,
				long autoIncrementSeed,
				long autoIncrementStep,
				string caption,
				string columnName,
				int maxLength,
				bool readOnly,
				bool unique,
				ITdoEntity tdoEntity
			)
			:
			base(
				allowDBNull,
				autoIncrement,
				autoIncrementSeed,
				autoIncrementStep,
				caption,
				columnName,
				maxLength,
				readOnly,
				unique,
				tdoEntity
				)
		{
			actualValue = SqlDecimal.Null;
		}

		/// <summary>
		/// this object is assignable (all usualy types)
		/// </summary>
		[XmlIgnore()]
		public override object ObjectValue
		{
			get
			{
				return actualValue;
			}
			set
			{
				// A SqlDecimal, as the getter gives, is taken as its value.
				if (value is SqlDecimal) value = ((SqlDecimal)value).IsNull ? null : (object)((SqlDecimal)value).Value;
				// Only a boxed decimal gets past here, because unboxing needs the exact type: a
				// boxed int or double throws InvalidCastException. Null, DBNull and a null
				// SqlDecimal all become SqlDecimal.Null.
				if (value != null && value != System.DBNull.Value)
					actualValue = new SqlDecimal((decimal)value);
				else
					actualValue = SqlDecimal.Null;
				// Any assignment, even of an equal value, counts as a change unless the column is
				// read-only.
				pModified = !ReadOnly;
			}
		}

		/// <summary>
		/// Returns sql Column type
		/// </summary>
		[XmlAttribute()]
		public override System.Data.SqlDbType SqlDbType
		{
			get { return System.Data.SqlDbType.Decimal; }
		}

		/// <summary>
		/// These keep base behaviour; since == and != build expressions, comparing two instances
		/// for equality must use Equals.
		/// </summary>
		public override bool Equals(object obj)
		{
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		internal override SqlDecimal ClonedValue(bool actualValue)
		{
			// The parameter hides the field, so this.actualValue is the current value and false
			// selects oldValue.
			return actualValue ? ClonedValue(this.actualValue) : ClonedValue(oldValue);
		}

		public static SqlDecimal ClonedValue(SqlDecimal toClone)
		{
			// Null stays Null; otherwise a new SqlDecimal is built from the decimal value, so
			// 12.50 becomes a separate SqlDecimal of 12.50.
			if (toClone.IsNull)
				return SqlDecimal.Null;
			else
				return new SqlDecimal(toClone.Value);
		}

		public override ITdoType<SqlDecimal> Clone()
		{
			// The copy shares the entity reference and metadata, starts at Null, then takes a copy
			// of this column's value.
			TdoDecimal result = new TdoDecimal(
				pAllowDBNull,
				pAutoIncrement,
				pAutoIncrementSeed,
				pAutoIncrementStep,
				pCaption,
				pColumnName,
				pMaxLength,
				pReadOnly,
				pUnique,
				pTdoEntity
			);
			result.Value = this.ClonedValue();
			
			return result;
		}

		public override string ToString()
		{
			return Value.ToString();
		}

		#region Unary Operators

		/// <summary>
		/// Each overload yields an expression: price == 10m gives Equal 10, a range gives Between,
		/// and a set or array gives In.
		/// </summary>
		public static TdoSqlExpression operator ==(TdoDecimal left, decimal right)
		{
			return new TdoSqlExpression(left, SqlOperator.Equal, right);
		}

		public static TdoSqlExpression operator ==(TdoDecimal left, ITdoColumn right)
		{
			return new TdoSqlExpression(left, SqlOperator.Equal, right);
		}

		public static TdoSqlExpression operator ==(TdoDecimal left, System.DBNull right)
		{
			return new TdoSqlExpression(left, SqlOperator.Equal, right);
		}

		public static TdoSqlExpression operator ==(TdoDecimal left, TdoWhereRange range)
		{
			return new TdoSqlExpression(left, SqlOperator.Between, range);
		}

		public static TdoSqlExpression operator ==(TdoDecimal left, TdoWheresetOfValues setOfValues)
		{
			return new TdoSqlExpression(left, SqlOperator.In, new TdoWheresetOfValues(setOfValues.setOfValues));
		}

		public static TdoSqlExpression operator ==(TdoDecimal left, object[] setOfValues)
		{
			return new TdoSqlExpression(left, SqlOperator.In, new TdoWheresetOfValues(setOfValues));
		}

		public static TdoSqlExpression operator >(TdoDecimal left, decimal right)
		{
			return new TdoSqlExpression(left, SqlOperator.Greater, right);
		}

		public static TdoSqlExpression operator >(TdoDecimal left, ITdoColumn right)
		{
			return new TdoSqlExpression(left, SqlOperator.Greater, right);
		}

		public static TdoSqlExpression operator >=(TdoDecimal left, decimal right)
		{
			return new TdoSqlExpression(left, SqlOperator.GreaterOrEqual, right);
		}

		public static TdoSqlExpression operator >=(TdoDecimal left, ITdoColumn right)
		{
			return new TdoSqlExpression(left, SqlOperator.GreaterOrEqual, right);
		}

		public static TdoSqlExpression operator <(TdoDecimal left, decimal right)
		{
			return new TdoSqlExpression(left, SqlOperator.Lower, right);
		}

		public static TdoSqlExpression operator <(TdoDecimal left, ITdoColumn right)
		{
			return new TdoSqlExpression(left, SqlOperator.Lower, right);
		}

		public static TdoSqlExpression operator <=(TdoDecimal left, decimal right)
		{
			return new TdoSqlExpression(left, SqlOperator.LowerOrEqual, right);
		}

		public static TdoSqlExpression operator <=(TdoDecimal left, ITdoColumn right)
		{
			return new TdoSqlExpression(left, SqlOperator.LowerOrEqual, right);
		}

		/// <summary>
		/// The != overloads mirror ==: a set or array maps to NotIn, a range to NotBetween, and a
		/// value, column or DBNull to NotEqual.
		/// </summary>
		public static TdoSqlExpression operator !=(TdoDecimal left, TdoWheresetOfValues setOfValues)
		{
			return new TdoSqlExpression(left, SqlOperator.NotIn, new TdoWheresetOfValues(setOfValues.setOfValues));
		}

		public static TdoSqlExpression operator !=(TdoDecimal left, ITdoColumn right)
		{
			return new TdoSqlExpression(left, SqlOperator.NotEqual, right);
		}

		public static TdoSqlExpression operator !=(TdoDecimal left, object[] setOfValues)
		{
			return new TdoSqlExpression(left, SqlOperator.NotIn, new TdoWheresetOfValues(setOfValues));
		}

		public static TdoSqlExpression operator !=(TdoDecimal left, TdoWhereRange range)
		{
			return new TdoSqlExpression(left, SqlOperator.NotBetween, range);
		}

		public static TdoSqlExpression operator !=(TdoDecimal left, decimal right)
		{
			return new TdoSqlExpression(left, SqlOperator.NotEqual, right);
		}

		public static TdoSqlExpression operator !=(TdoDecimal left, System.DBNull right)
		{
			return new TdoSqlExpression(left, SqlOperator.NotEqual, right);
		}

		#endregion
	}
}
