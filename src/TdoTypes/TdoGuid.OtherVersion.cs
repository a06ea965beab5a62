using System;
using System.Data;
using System.Data.SqlTypes;
using System.Xml.Serialization;

using Tdo.Common.Helpers;
using Tdo.Common.TdoSqlExpressionDom;
using Tdo.Common.Entities;

namespace Tdo.Common.TdoTypes
{
	[Serializable]
	[CLSCompliant(true)]
	public sealed class TdoGuid: TdoTypeBase<SqlGuid>, ITdoColumn, INullable
	{
		#region ctors
		/// <summary>
		/// Default contructor
		/// </summary>
		public TdoGuid(): base()
		{
			this.actualValue = SqlGuid.Null;
		}

		/// <summary>
		/// Constant value column ctor
		/// </summary>
        /// <param name="value">Value to assign to the column</param>
		/// <param name="columnAlias">Column alias into the TDO select query</param>
		public TdoGuid(SqlGuid value, string columnAlias)
		{
			this.Caption = this.ColumnName = columnAlias;
			this.actualValue = ClonedValue(value);
			this.IsConstant = true;
		}

		public TdoGuid(bool allowDBNull,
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
			this.actualValue = SqlGuid.Null;
		}

		#endregion

		#region interface implementation

		#region Properties
		/// <summary>
		/// CLR Object column data
		/// </summary>
		[XmlIgnore]
		public override object ObjectValue
		{
			get	{	return this.actualValue;	}
			set
			{
				// A SqlGuid, as the getter gives, is taken as its value.
				if (value is SqlGuid) value = ((SqlGuid)value).IsNull ? null : (object)((SqlGuid)value).Value;
				if(value != null && value != System.DBNull.Value)
				{
					this.actualValue = new SqlGuid((Guid)value);
				}
				else
				{
					this.actualValue = SqlGuid.Null;
				}
				this.pModified = (!this.ReadOnly);
			}
		}

		/// <summary>
		/// Sql Server related type for this column
		/// </summary>
		[XmlAttribute]
		public override SqlDbType SqlDbType { get { return SqlDbType.UniqueIdentifier; } }
		#endregion

		#region Methods

		/// <summary>
		/// Overrides Object.Equals
		/// </summary>
		/// <param name="obj">Object to compare</param>
		/// <returns>Is the object equals this instance</returns>
		public override bool Equals(object obj) { return base.Equals (obj); }
		/// <summary>
		/// Overrides Object.GetHashCode
		/// </summary>
		/// <returns>Hash code of this instance</returns>
		public override int GetHashCode() { return base.GetHashCode (); }
		#endregion

		#region class (static) Helpers
		
		/// <summary>
		/// Clone helper 
		/// </summary>
        /// <param name="actualValue">If true, clone ActualValue, OldValue else.</param>
        /// <returns>The cloned value</returns>
		internal override SqlGuid ClonedValue(bool actualValue)
		{
			return (actualValue ? ClonedValue(this.actualValue) : ClonedValue(this.oldValue));
		}

		/// <summary>
		/// Cloning helper
		/// </summary>
		/// <param name="toClone">SqlGuid object to clone</param>
		/// <returns>Cloned object</returns>
		public static SqlGuid ClonedValue(SqlGuid toClone)
		{
			SqlGuid clone;
			if (toClone.IsNull)
			     clone = SqlGuid.Null;
			else
     		   clone = new SqlGuid(toClone.Value);
			return clone;
		}								

		#endregion

		/// <summary>
		/// Generates a clone of a TdoGuid instance
		/// </summary>
        /// <returns>Cloned column</returns>
        public override ITdoType<SqlGuid> Clone()
		{
			TdoGuid clone = new TdoGuid(this.pAllowDBNull,
				this.pAutoIncrement,
				this.pAutoIncrementSeed,
				this.pAutoIncrementStep,
				this.pCaption,
				this.pColumnName,
				this.pMaxLength,
				this.pReadOnly,
				this.pUnique,
				this.pTdoEntity);
			clone.Value = this.ClonedValue();
			return clone;
		}

		/// <summary>
		/// Text value of the column
		/// </summary>
		/// <returns>The text value of the column</returns>
		public override string ToString()
		{
			return this.Value.ToString();
		}
		#endregion

		#region SQL expression operators
			
		/// <summary>
		/// Expression operator for TdoExpression construction (Equal to)
		/// </summary>
		/// <param name="left">The column to compare</param>
		/// <param name="right">The value to compare to</param>
		/// <returns>TdoExpression instance</returns>
		public static TdoSqlExpression operator ==(TdoGuid left, Guid right) { return new TdoSqlExpression(left, SqlOperator.Equal, right); }

		/// <summary>
		/// Expression operator for TdoExpression construction (Equal to)
		/// </summary>
		/// <param name="left">The column to compare</param>
		/// <param name="right">The value to compare to</param>
		/// <returns>TdoExpression instance</returns>
		public static TdoSqlExpression operator ==(TdoGuid left, ITdoColumn right) { return new TdoSqlExpression(left, SqlOperator.Equal, right); }

      /// <summary>
		/// Expression operator for TdoExpression construction (Equal to)
		/// </summary>
		/// <param name="left">The column to compare</param>
		/// <param name="right">DBNull.Value in this case</param>
		/// <returns>TdoExpression instance</returns>
      public static TdoSqlExpression operator ==(TdoGuid left, DBNull right) { return new TdoSqlExpression(left, SqlOperator.Equal, right); }

      /// <summary>
      /// Expression operator for TdoExpression construction (Greater than)
		/// </summary>
		/// <param name="left">The column to compare</param>
        /// <param name="right">The value to compare to</param>
      /// <returns>TdoExpression instance</returns>
      public static TdoSqlExpression operator >(TdoGuid left, Guid right) { return new TdoSqlExpression(left, SqlOperator.Greater, right); }

      /// <summary>
      /// Expression operator for TdoExpression construction (Greater than)
		/// </summary>
		/// <param name="left">The column to compare</param>
		/// <param name="right">The column to compare to</param>
      /// <returns>TdoExpression instance</returns>
      public static TdoSqlExpression operator >(TdoGuid left, ITdoColumn right) { return new TdoSqlExpression(left, SqlOperator.Greater, right); }

      /// <summary>
      /// Expression operator for TdoExpression construction (Greater or equal than)
		/// </summary>
		/// <param name="left">The column to compare</param>
        /// <param name="right">The value to compare to</param>
      /// <returns>TdoExpression instance</returns>
      public static TdoSqlExpression operator >=(TdoGuid left, Guid right) { return new TdoSqlExpression(left, SqlOperator.GreaterOrEqual, right); }

      /// <summary>
      /// Expression operator for TdoExpression construction (Greater or equal than)
		/// </summary>
		/// <param name="left">The column to compare</param>
        /// <param name="right">The column to compare to</param>
      /// <returns>TdoExpression instance</returns>
      public static TdoSqlExpression operator >=(TdoGuid left, ITdoColumn right) { return new TdoSqlExpression(left, SqlOperator.GreaterOrEqual, right); }

      /// <summary>
      /// Expression operator for TdoExpression construction (Lower)
		/// </summary>
		/// <param name="left">The column to compare</param>
		/// <param name="right">The value to compare to</param>
      /// <returns>TdoExpression instance</returns>
      public static TdoSqlExpression operator <(TdoGuid left, Guid right) { return new TdoSqlExpression(left, SqlOperator.Lower, right); }

      /// <summary>
      /// Expression operator for TdoExpression construction (Lower)
		/// </summary>
		/// <param name="left">The column to compare</param>
        /// <param name="right">The column to compare to</param>
      /// <returns>TdoExpression instance</returns>
      public static TdoSqlExpression operator <(TdoGuid left, ITdoColumn right) { return new TdoSqlExpression(left, SqlOperator.Lower, right); }

      /// <summary>
      /// Expression operator for TdoExpression construction (Lower or equal)
		/// </summary>
		/// <param name="left">The column to compare</param>
		/// <param name="right">The value to compare to</param>
      /// <returns>TdoExpression instance</returns>
      public static TdoSqlExpression operator <=(TdoGuid left, Guid right) { return new TdoSqlExpression(left, SqlOperator.LowerOrEqual, right); }

      /// <summary>
      /// Expression operator for TdoExpression construction (Lower or equal)
		/// </summary>
		/// <param name="left">The column to compare</param>
		/// <param name="right">The column to compare to</param>
      /// <returns>TdoExpression instance</returns>
      public static TdoSqlExpression operator <=(TdoGuid left, ITdoColumn right) { return new TdoSqlExpression(left, SqlOperator.LowerOrEqual, right); }

      /// <summary>
      /// Expression operator for TdoExpression construction (Different)
		/// </summary>
		/// <param name="left">The column to compare</param>
		/// <param name="right">The column to compare to</param>
      /// <returns>TdoExpression instance</returns>
      public static TdoSqlExpression operator !=(TdoGuid left, ITdoColumn right) { return new TdoSqlExpression(left, SqlOperator.NotEqual, right); }

      /// <summary>
      /// Expression operator for TdoExpression construction (Different)
		/// </summary>
		/// <param name="left">The column to compare</param>
		/// <param name="right">The value to compare to</param>
      /// <returns>TdoExpression instance</returns>
      public static TdoSqlExpression operator !=(TdoGuid left, Guid right) { return new TdoSqlExpression(left, SqlOperator.NotEqual, right); }

      /// <summary>
      /// Expression operator for TdoExpression construction (Different)
		/// </summary>
		/// <param name="left">The column to compare</param>
		/// <param name="right">DBNull.Value in this case</param>
      /// <returns>TdoExpression instance</returns>
      public static TdoSqlExpression operator !=(TdoGuid left, DBNull right) { return new TdoSqlExpression(left, SqlOperator.NotEqual, right); }
		#endregion
	}
}
