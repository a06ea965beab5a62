/*
 * Wraps a nullable SqlMoney either as a column of an entity or as a named constant, and turns
 * comparison operators into SQL filter expressions instead of boolean results. The constructors
 * set the metadata and start the value, ObjectValue converts untyped input and sets the modified
 * flag, and the ClonedValue helpers copy values for the constructors and Clone. Besides decimal,
 * column, DBNull, range and set operands, the operators accept a SqlMoney and pass its decimal
 * value into the TdoSqlExpression.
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
	public sealed class TdoMoney : TdoTypeBase<SqlMoney>, ITdoApproximatelNumericColumn
	{
		/// <summary>
		/// default constructor
		/// </summary>
		public TdoMoney()
		{
			actualValue = SqlMoney.Null;
		}

		/// <summary>
		/// constructor used to construct a column reference tu used in a where clause without any TdoEntity
		/// </summary>
		/// <param name="value">retained value</param>
		/// <param name="columnAlias">retained column name</param>
		public TdoMoney(SqlMoney value, string columnAlias)
		{
			// With no owning entity, the alias is both caption and column name, the value is
			// copied, and IsConstant marks the column as a literal.
			Caption = ColumnName = columnAlias;
			actualValue = ClonedValue(value);
			IsConstant = true;
		}

		public TdoMoney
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
			actualValue = SqlMoney.Null;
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
				// A SqlMoney, as the getter gives, is taken as its value.
				if (value is SqlMoney) value = ((SqlMoney)value).IsNull ? null : (object)((SqlMoney)value).Value;
				// Only a boxed decimal gets past here; other boxed types throw
				// InvalidCastException. Null, DBNull and a null SqlMoney become SqlMoney.Null, and
				// a decimal outside the money range makes the SqlMoney constructor throw
				// OverflowException.
				if (value != null && value != System.DBNull.Value)
					actualValue = new SqlMoney((decimal)value);
				else
					actualValue = SqlMoney.Null;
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
			get { return System.Data.SqlDbType.Money; }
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

		internal override SqlMoney ClonedValue(bool actualValue)
		{
			// The parameter hides the field, so this.actualValue is the current value and false
			// selects oldValue.
			return actualValue ? ClonedValue(this.actualValue) : ClonedValue(oldValue);
		}
		
		public static SqlMoney ClonedValue(SqlMoney toClone)
		{
			// Null stays Null; otherwise a new SqlMoney is built from the decimal value, so 9.99
			// becomes a separate SqlMoney of 9.99.
			if (toClone.IsNull)
				return SqlMoney.Null;
			else
				return new SqlMoney(toClone.Value);
		}

		public override ITdoType<SqlMoney> Clone()
		{
			// The copy shares the entity reference and metadata, starts at Null, then takes a copy
			// of this column's value.
			TdoMoney result = new TdoMoney(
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
		/// Each overload yields an expression rather than a bool: price == 10m gives Equal 10, a
		/// range gives Between, and a set or array gives In.
		/// </summary>
		public static TdoSqlExpression operator ==(TdoMoney left, decimal right)
		{
			return new TdoSqlExpression(left, SqlOperator.Equal, right);
		}

		public static TdoSqlExpression operator ==(TdoMoney left, SqlMoney right)
		{
			// The SqlMoney overloads put right.Value into the expression, so new SqlMoney(10m)
			// gives the decimal 10. SqlMoney.Null has no Value and throws SqlNullValueException,
			// so NULL tests need the DBNull overloads.
			return new TdoSqlExpression(left, SqlOperator.Equal, right.Value);
		}

		public static TdoSqlExpression operator ==(TdoMoney left, ITdoColumn right)
		{
			return new TdoSqlExpression(left, SqlOperator.Equal, right);
		}

		public static TdoSqlExpression operator ==(TdoMoney left, System.DBNull right)
		{
			return new TdoSqlExpression(left, SqlOperator.Equal, right);
		}

		public static TdoSqlExpression operator ==(TdoMoney left, TdoWhereRange range)
		{
			return new TdoSqlExpression(left, SqlOperator.Between, range);
		}

		public static TdoSqlExpression operator ==(TdoMoney left, TdoWheresetOfValues setOfValues)
		{
			// The set's values go into a new TdoWheresetOfValues, so the expression does not hold
			// the caller's set object.
			return new TdoSqlExpression(left, SqlOperator.In, new TdoWheresetOfValues(setOfValues.setOfValues));
		}

		public static TdoSqlExpression operator ==(TdoMoney left, object[] setOfValues)
		{
			return new TdoSqlExpression(left, SqlOperator.In, new TdoWheresetOfValues(setOfValues));
		}

		public static TdoSqlExpression operator >(TdoMoney left, decimal right)
		{
			return new TdoSqlExpression(left, SqlOperator.Greater, right);
		}

		public static TdoSqlExpression operator >(TdoMoney left, SqlMoney right)
		{
			// Like the other ordering operators, this accepts a decimal, a SqlMoney or a column on
			// the right.
			return new TdoSqlExpression(left, SqlOperator.Greater, right.Value);
		}

		public static TdoSqlExpression operator >(TdoMoney left, ITdoColumn right)
		{
			return new TdoSqlExpression(left, SqlOperator.Greater, right);
		}

		public static TdoSqlExpression operator >=(TdoMoney left, decimal right)
		{
			return new TdoSqlExpression(left, SqlOperator.GreaterOrEqual, right);
		}

		public static TdoSqlExpression operator >=(TdoMoney left, SqlMoney right)
		{
			return new TdoSqlExpression(left, SqlOperator.GreaterOrEqual, right.Value);
		}

		public static TdoSqlExpression operator >=(TdoMoney left, ITdoColumn right)
		{
			return new TdoSqlExpression(left, SqlOperator.GreaterOrEqual, right);
		}

		public static TdoSqlExpression operator <(TdoMoney left, decimal right)
		{
			return new TdoSqlExpression(left, SqlOperator.Lower, right);
		}

		public static TdoSqlExpression operator <(TdoMoney left, SqlMoney right)
		{
			return new TdoSqlExpression(left, SqlOperator.Lower, right.Value);
		}

		public static TdoSqlExpression operator <(TdoMoney left, ITdoColumn right)
		{
			return new TdoSqlExpression(left, SqlOperator.Lower, right);
		}

		public static TdoSqlExpression operator <=(TdoMoney left, decimal right)
		{
			return new TdoSqlExpression(left, SqlOperator.LowerOrEqual, right);
		}

		public static TdoSqlExpression operator <=(TdoMoney left, SqlMoney right)
		{
			return new TdoSqlExpression(left, SqlOperator.LowerOrEqual, right.Value);
		}

		public static TdoSqlExpression operator <=(TdoMoney left, ITdoColumn right)
		{
			return new TdoSqlExpression(left, SqlOperator.LowerOrEqual, right);
		}

		/// <summary>
		/// The != overloads mirror ==: a set or array maps to NotIn, a range to NotBetween, and a
		/// value, column or DBNull to NotEqual.
		/// </summary>
		public static TdoSqlExpression operator !=(TdoMoney left, TdoWheresetOfValues setOfValues)
		{
			return new TdoSqlExpression(left, SqlOperator.NotIn, new TdoWheresetOfValues(setOfValues.setOfValues));
		}

		public static TdoSqlExpression operator !=(TdoMoney left, ITdoColumn right)
		{
			return new TdoSqlExpression(left, SqlOperator.NotEqual, right);
		}

		public static TdoSqlExpression operator !=(TdoMoney left, object[] setOfValues)
		{
			return new TdoSqlExpression(left, SqlOperator.NotIn, new TdoWheresetOfValues(setOfValues));
		}

		public static TdoSqlExpression operator !=(TdoMoney left, TdoWhereRange range)
		{
			return new TdoSqlExpression(left, SqlOperator.NotBetween, range);
		}

		public static TdoSqlExpression operator !=(TdoMoney left, decimal right)
		{
			return new TdoSqlExpression(left, SqlOperator.NotEqual, right);
		}

		public static TdoSqlExpression operator !=(TdoMoney left, SqlMoney right)
		{
			return new TdoSqlExpression(left, SqlOperator.NotEqual, right.Value);
		}

		public static TdoSqlExpression operator !=(TdoMoney left, System.DBNull right)
		{
			return new TdoSqlExpression(left, SqlOperator.NotEqual, right);
		}

		#endregion
	}
}
