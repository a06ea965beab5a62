/*
 * Specializes the column base for SqlDouble values mapped to the SQL Float type. An instance is
 * either a table column, built with metadata and a Null value, or a constant built from a value
 * and an alias, which ColumnOrValue renders as the value itself. Clone copies metadata and value
 * into a new instance. The comparison operators build TdoSqlExpression filter objects instead of
 * comparing values.
 */
using System;
using System.Data.SqlTypes;
using Tdo.Common.Entities;
using Tdo.Common.TdoSqlExpressionDom;
using System.Data;
using System.Xml.Serialization;

namespace Tdo.Common.TdoTypes
{

	#region SqlDouble

	/// <summary>
	/// Mirrors the TDO DOUBLE type.
	/// You can either create a class instance without a instance parameter, or you can instantiate it by calling the
	/// Tdo type passing to it the value that should be hold by this instance.
	/// </summary>
	[Serializable]
	[CLSCompliant(true)]
	public sealed partial class TdoDouble : TdoTypeBase<SqlDouble>, ITdoApproximatelNumericColumn
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="TdoDouble"/> class.  The instance is defined
		/// with a Null value.
		/// </summary>
		public TdoDouble()
		{
			// Uses the base parameterless constructor, so the column gets default metadata and its
			// own TdoEntityBase; the value starts as SqlDouble.Null.
			this.actualValue = System.Data.SqlTypes.SqlDouble.Null;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TdoDouble"/> class.  
		/// Defines the value of this instance from the parameter value.
		/// </summary>
		/// <param name="value"></param>
		public TdoDouble(SqlDouble value, string columnAlias)
		{
			// The alias serves as both caption and column name, and IsConstant marks the instance
			// as a literal that ColumnOrValue emits as its value. The value is stored directly
			// into the field, so no edit is opened and Modified stays false.
			this.Caption = this.ColumnName = columnAlias;
			actualValue = ClonedValue(value);
			this.IsConstant = true;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TdoDouble"/> class.  The instance is defined
		/// with a Null value.
		/// </summary>
		public TdoDouble(bool allowDBNull, bool autoIncrement, long autoIncrementSeed, long autoIncrementStep, string caption, 
			string columnName, int maxLength, bool readOnly, bool unique, ITdoEntity tdoEntity) : base(allowDBNull, autoIncrement, autoIncrementSeed, autoIncrementStep, caption, 
			columnName, maxLength, readOnly, unique, tdoEntity)
		{
			this.actualValue = System.Data.SqlTypes.SqlDouble.Null;
		}

		/// <summary>
		/// Sets or gets the instance value.  
		/// </summary>
		[XmlIgnore]
		public override object ObjectValue
		{
			get { return actualValue; }
			set
			{
				// The cast unboxes, so only a boxed double is accepted, besides the SqlDouble below.
				// Null and DBNull both map to SqlDouble.Null.
				// A SqlDouble, as the getter gives, is taken as its value.
				if (value is SqlDouble) value = ((SqlDouble)value).IsNull ? null : (object)((SqlDouble)value).Value;
				if (value != null && value != System.DBNull.Value)
					this.actualValue = new SqlDouble((double)value);
				else
					this.actualValue = SqlDouble.Null;
				// This setter writes the field directly: it opens no edit, takes no snapshot and
				// does not throw on read-only columns. A read-only column is simply left unmarked.
				this.pModified = !this.ReadOnly;
			}
		}

		/// <summary>
		/// Returns the type of this TDO type.
		/// </summary>
		[XmlAttribute]
		public override SqlDbType SqlDbType { get { return SqlDbType.Float; } }

		#region Overloads

		/// <summary>
		/// Indicates whether this instance and a specified object are equal.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns>True, if both are considered equal; false otherwise.</returns>
		public override bool Equals(object obj)
		{
			return base.Equals(obj);
		}

		/// <summary>
		/// Returns the hash code for this instance.
		/// </summary>
		/// <returns>Hash code for this instance<returns>
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		#endregion Overloads

		#region Clone

		/// <summary>
		/// Creates a clone of this value and returns it.
		/// </summary>
		/// <returns>Cloned value</returns>
		internal override SqlDouble ClonedValue(bool actualValue)
		{
			// true clones the current value; false clones the snapshot taken by BeginEdit, which
			// CancelEdit restores.
			return actualValue ? TdoDouble.ClonedValue(this.actualValue) : TdoDouble.ClonedValue(this.oldValue);
		}

		/// <summary>
		/// Creates a clone of the TdoType version of this value.
		/// </summary>
		/// <param name="toClone">Instance to clone</param>
		/// <returns>Cloned value</returns>
		public static SqlDouble ClonedValue(SqlDouble toClone)
		{
			// Null stays Null; otherwise a new SqlDouble is built from the double it holds.
			if (toClone.IsNull)
				return SqlDouble.Null;
			return new SqlDouble((double)toClone);
		}

		/// <summary>
		/// Creates a clone of this object instance.
		/// </summary>
		/// <returns>Cloned version of the this object instance.</returns>
		public override ITdoType<SqlDouble> Clone()
		{
			// The constructor copies metadata only. IsConstant is not carried over, so the clone's
			// is false, and the parameter name is rederived from the column name.
			TdoDouble clone = new TdoDouble(this.pAllowDBNull, this.pAutoIncrement, this.pAutoIncrementSeed, this.pAutoIncrementStep,
				this.pCaption, this.pColumnName, this.pMaxLength, this.pReadOnly, this.pUnique, this.pTdoEntity);
			// Assigning through Value opens an edit on the clone and marks it modified, and the
			// setter's read-only check applies here too.
			clone.Value = ClonedValue();
			return clone;
		}

		#endregion Clone
		#region Operational Overloads

		/// <summary>
		/// Returns a String that represents the current object. 
		/// </summary>
		/// <returns>String that represents the current object.</returns>
		public override string ToString()
		{
			return Value.ToString();
		}

		#endregion Operational Overloads

		#region Operational interface

		#region Argument on Left Side

		/// <summary>
		/// Each comparison operator returns a TdoSqlExpression describing the filter, not a bool,
		/// and never looks at the current value. Equality with a range becomes Between and with a
		/// set or array becomes In. Equality with DBNull gives an Equal expression holding the
		/// DBNull operand.
		/// </summary>
		public static TdoSqlExpression operator ==(TdoDouble left, double right) { return new TdoSqlExpression(left, SqlOperator.Equal, right); }
		public static TdoSqlExpression operator ==(TdoDouble left, ITdoColumn right) { return new TdoSqlExpression(left, SqlOperator.Equal, right); }
		public static TdoSqlExpression operator ==(TdoDouble left, System.DBNull right) { return new TdoSqlExpression(left, SqlOperator.Equal, right); }
		public static TdoSqlExpression operator ==(TdoDouble left, TdoWhereRange range) { return new TdoSqlExpression(left, SqlOperator.Between, range); }
		/// <summary>
		/// The set's values are wrapped in a new TdoWheresetOfValues rather than passing the
		/// argument itself on.
		/// </summary>
		public static TdoSqlExpression operator ==(TdoDouble left, TdoWheresetOfValues setOfValues) { return new TdoSqlExpression(left, SqlOperator.In, new TdoWheresetOfValues(setOfValues.setOfValues)); }
		public static TdoSqlExpression operator ==(TdoDouble left, object[] setOfValues) { return new TdoSqlExpression(left, SqlOperator.In, new TdoWheresetOfValues(setOfValues)); }

		/// <summary>
		/// The ordering operators accept only a double or another column.
		/// </summary>
		public static TdoSqlExpression operator >(TdoDouble left, double right) { return new TdoSqlExpression(left, SqlOperator.Greater, right); }
		public static TdoSqlExpression operator >(TdoDouble left, ITdoColumn right) { return new TdoSqlExpression(left, SqlOperator.Greater, right); }

		public static TdoSqlExpression operator >=(TdoDouble left, double right) { return new TdoSqlExpression(left, SqlOperator.GreaterOrEqual, right); }
		public static TdoSqlExpression operator >=(TdoDouble left, ITdoColumn right) { return new TdoSqlExpression(left, SqlOperator.GreaterOrEqual, right); }

		public static TdoSqlExpression operator <(TdoDouble left, double right) { return new TdoSqlExpression(left, SqlOperator.Lower, right); }
		public static TdoSqlExpression operator <(TdoDouble left, ITdoColumn right) { return new TdoSqlExpression(left, SqlOperator.Lower, right); }

		public static TdoSqlExpression operator <=(TdoDouble left, double right) { return new TdoSqlExpression(left, SqlOperator.LowerOrEqual, right); }
		public static TdoSqlExpression operator <=(TdoDouble left, ITdoColumn right) { return new TdoSqlExpression(left, SqlOperator.LowerOrEqual, right); }

		/// <summary>
		/// The != overloads mirror ==: a set or array gives NotIn, a range gives NotBetween, and a
		/// value, column or DBNull gives NotEqual.
		/// </summary>
		public static TdoSqlExpression operator !=(TdoDouble left, TdoWheresetOfValues setOfValues) { return new TdoSqlExpression(left, SqlOperator.NotIn, new TdoWheresetOfValues(setOfValues.setOfValues)); }
		public static TdoSqlExpression operator !=(TdoDouble left, ITdoColumn right) { return new TdoSqlExpression(left, SqlOperator.NotEqual, right); }
		public static TdoSqlExpression operator !=(TdoDouble left, object[] setOfValues) { return new TdoSqlExpression(left, SqlOperator.NotIn, new TdoWheresetOfValues(setOfValues)); }
		public static TdoSqlExpression operator !=(TdoDouble left, TdoWhereRange range) { return new TdoSqlExpression(left, SqlOperator.NotBetween, range); }
		public static TdoSqlExpression operator !=(TdoDouble left, double right) { return new TdoSqlExpression(left, SqlOperator.NotEqual, right); }
		public static TdoSqlExpression operator !=(TdoDouble left, System.DBNull right) { return new TdoSqlExpression(left, SqlOperator.NotEqual, right); }


		#endregion Argument on Left Side
		#endregion Operational interface

	}
	#endregion SqlDouble
}
