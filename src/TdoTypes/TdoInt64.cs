using System;
using System.Data;
using System.Data.SqlTypes;
using System.Xml.Serialization;
using Tdo.Common.TdoSqlExpressionDom;

namespace Tdo.Common.TdoTypes
{
	/// <summary>
	/// Description of field type BIGINT in the database.
	/// </summary>
	/// <seealso cref="TdoField">TdoField base class.</seealso>
	/// <seealso cref="ITdoType">TDO datatype interface.</seealso>
	/// <example>This example shows how use this class into a generate TDO 
    /// plus a little of the power from this class.
    /// <p>Generate a TDO like this:
	/// <code>
	/// [CLSCompliant(true)]
	/// public class TdoAutoIndex_autoindex_TABLEEntity : TdoEntityBase
	/// {
	/// 	//instantiation of TDO fields
	/// 	private Tdo.Common.TdoTypes.TdoInt64 pId;
	/// 	private Tdo.Common.TdoTypes.TdoString pTest;
	/// 
	/// 	//initialization of the internal structures of TDO
	/// 	public TdoAutoIndex_autoindex_TABLEEntity()
	/// 	{      
	/// 		// instantiate "pId" TDO field as ITdoType
	/// 		pId = new TdoInt64(false, false, 1, 1, "Id", "Id", 0, false, false, (ITdoEntity) this);
	/// 		RegisterColumn(this.pId);
	/// 		// instantiate "pTest" TDO field as ITdoType
	/// 		pTest = new TdoString(true, false, 0, 0, "Test", "Test", 50, false, false, (ITdoEntity) this);
	///     // If the max length is -1 this will mean that the field has a UNLIMITED number of characters
	/// 		RegisterColumn(this.pTest);
	/// 		// assign primary key
	/// 		// use queryFirst model for getting sequence value
	/// 		pId.PrimaryKeyId = new TdoTicketSqlPrimaryKeyProvider("AUTOINCREMENT",TdoTicketSqlPrimaryKeyProvider.ConnTypes.SQL,1, 1, 0);
	/// 		PrimaryKey = pId;
	/// 	}
	///     . . .
	///     // The second form of the constructor is used to clone the actual TDO table entity.
	///     // IMPORTANT: static constructors don't seems to work with decendents of TdoEntityBase class,
	///     // Static constructors are valid only if they are on .Net 2.0, 
	/// 	public TdoAutoIndex_autoindex_TABLEEntity(bool deepClone):this()
	/// 	{
	/// 	if(deepClone)
	/// 	{
	/// 	this.Tables[0].ColumnCollection[0].ObjectValue = pId.ObjectValue;
	/// 	this.Tables[0].ColumnCollection[1].ObjectValue = pTest.ObjectValue;
	/// 	}
	/// 	}
	///     // the following method is useful for get the actual table entity instance
	///     public override Tdo.Common.Entities.ITdoEntity Clone(bool deepClone)
	/// 	{
	/// 		return new TdoAutoIndex_autoindex_TABLEEntity(deepClone);
	/// 	}
	/// 
	/// 	// the following methods are useful for get or set columns with indexer method
	/// 	[System.Runtime.CompilerServices.IndexerName("Column")]
	/// 	public Tdo.Common.TdoTypes.TdoInt64 this[TdoColumnsTdoDefinedValue pColumn]
	/// 	{
	/// 		get {return (Tdo.Common.TdoTypes.TdoInt64)((Tables[0]).ColumnCollection[(int)pColumn]);}
	/// 	}
	/// 	[System.Runtime.CompilerServices.IndexerName("Column")]
	/// 	public Tdo.Common.TdoTypes.TdoString this[TdoColumnsTdoDefinedValue pColumn]
	/// 	{
	/// 		get {return (Tdo.Common.TdoTypes.TdoString)((Tables[0]).ColumnCollection[(int)pColumn]);}
	/// 	}
	/// 
	/// 	//a table entity can have many namespace
	/// 	public Tdo.Common.Entities.Namespaces.SqlNamespaceBase GetNamespaceBase(TdoColumnsTdoDefinedValue pColumn)
	/// 	{
	/// 		switch(pColumn)
	///         {
	/// 			case TdoColumnsTdoDefinedValue.Id: return SqlNamespace;
	/// 			case TdoColumnsTdoDefinedValue.Test: return SqlNamespace;
	/// 			default: return null;
	/// 		}
	/// 	}
	///  }
	///  public enum TdoColumnsTdoDefinedValue
    ///  {
    /// 	Id,
    /// 	Test
    ///  }
	/// </code>
	/// </p>
	/// <p>This is how to use in a more complex manner this A TDO with a 
    /// Data Access Logic extended from TdoDALBase class:
    /// <code>
    /// // initialize a TDO Table Entity object
    /// TdoAutoIndex_autoindex_TABLEEntity tableEntity = new TdoAutoIndex_autoindex_TABLEEntity();
    /// // Initialize a LOV of two WHERE clause Expression for "Greater Than" != operator in a IN SQL Clause
    /// TdoWheresetOfValues lovOfValues = new TdoWheresetOfValues(0,2);
    /// // Report the WHERE clause Expression dom object in the LOV      
    /// lovOfValues[0] = tableEntity[TdoColumnsTdoDefinedValue.Id] != 0;
    /// lovOfValues[1] = tableEntity[TdoColumnsTdoDefinedValue.Id] != 1;
    /// // Report the WHERE clause expression to TDO DAL Select() method
    /// TdoParameterCollection[] parameterCollectionArray = DataAccessLogic.Select(tableEntity,
    ///                                                                            tableEntity[TableEntityColumns.Test] is IN lovOfValues);
    /// // Report the SELECT returned result using parameterCollection[0] instance member
    /// </code></p>
    /// <p>This is another way to build the same SQL expression as above but using a 
    /// TdoWheresetOfValues instance:
    /// <code>
    /// // initialize two WHERE clause Expression "Greater Than" != operator in a IN SQL Clause as array
    /// object[] valuesOfRange = new object[2]
    /// {
    /// 	tableEntity[TdoColumnsTdoDefinedValue.Id] != 0,
    /// 	tableEntity[TdoColumnsTdoDefinedValue.Id] != 1
    /// };
    /// 
    /// // Report the WHERE clause expression to TDO DAL Select() method
    /// IDbDataParameter[] parameterCollection = DataAccessLogic.Select(tableEntity,
    /// 															 tableEntity[TableEntityColumns.Amount] is IN valuesOfRange);
    /// </code></p>
    /// <p>Thats all.</p>
    /// <p></p>This is more continuation of the above example but if we want to report the results 
    /// into a WEB form we need to redirect the results in the following manner:
    /// <code> 
    /// foreach(IDataParameter parameter in new ParameterCollection[0])
    /// {
    /// 	addr.Text = addr.Text + "<BR>ColumnName:" + parameter.ParameterName + " = " + parameter.Value.ToString();
    /// }
    /// </code>
    /// This will print in a label or any resource of the WEB form the results comming from result SELECT
    /// operation into a "name => value" manner.
    /// </example>
	[Serializable()]
	[CLSCompliant(true)]
	public sealed class TdoInt64 : TdoTypeBase<SqlInt64>, ITdoExactNumericColumn, ITdoNumericColumn, ITdoNoBlobColumn
	{
		#region Constructors
		/// <summary>
		/// Constructor for type BIGINT with all parameters unfullfilled.
		/// </summary>
		public TdoInt64() : base() 
		{
			actualValue = SqlInt64.Null;
		}
		/// <summary>
		/// Constructor for create a constant TDO datatype from a literal and it is in a WHERE clause inside an SQL.
		/// it doesn't have any connection with a column in a table. This allows the developer to execute
		/// an expression with an atomic value if this datatype is compared with the other datatype
		/// that is representing a column of a real table into the database.
		/// </summary>
		/// <param name="value">Value of the expression.</param> 
		/// <example>This is a sim0ple example:
		/// <code>
		/// TdoInt64 tdoint64 = new TdoInt64((SqlInt64) 12);
		/// // This expression is valid
		/// tableEntity[TableEntityColumns.Id] != tdoint64
		/// </code></example>
		public TdoInt64(SqlInt64 value, string columnAlias)
		{
			this.Caption = this.ColumnName = columnAlias;
			actualValue = ClonedValue(value);
			IsConstant = true;
		}
		/// <summary>
		/// Constructor for type BIGINT instantiation with all parameters and pending parameter boolean false.
		/// </summary>
		/// <param name="allowDBNull">Tells if the field allow the DBNull value.</param> 
		/// <param name="autoIncrement">Tells if the field is autoincremental.</param> 
		/// <param name="autoIncrementSeed">It is a starting value for the field used for a primary key.</param> 
		/// <param name="autoIncrementStep">Increment the value to next assignation for the field used for a primary key.</param> 
		/// <param name="caption">It is the caption of the field that could be used as a header name.</param> 
		/// <param name="columnName">It is the actual field name.</param> 
		/// <param name="maxLength">Tells how long is the column.</param> 
		/// <param name="readOnly">Tells if the field is read-only never modified.</param> 
		/// <param name="unique">Tells if the field is unique in the table.</param> 
		/// <param name="tdoEntity">Reference to the entity TDO that contain this field type.</param> 
		public TdoInt64(bool allowDBNull, bool autoIncrement, long autoIncrementSeed,
			long autoIncrementStep, string caption, string columnName, int maxLength, bool readOnly,
			bool unique, Entities.ITdoEntity tdoEntity)
			:base(allowDBNull, autoIncrement, autoIncrementSeed, autoIncrementStep,
			caption, columnName, maxLength, readOnly, unique,tdoEntity)
		{
			actualValue = SqlInt64.Null;
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Value for type BIGINT object.
		/// </summary>
		[XmlIgnore]
		public override object ObjectValue
		{
			get {return actualValue;}
			set
			{
				// A SqlInt64, as the getter gives, is taken as its value.
				if (value is SqlInt64) value = ((SqlInt64)value).IsNull ? null : (object)((SqlInt64)value).Value;
				if(value != null && value != DBNull.Value)
					actualValue = new SqlInt64((long)value);
				else
					actualValue = SqlInt64.Null;
				this.pModified = !this.ReadOnly;
			}
		}

		/// <summary>
		/// Return the type of the datatype in the bases class abstract member.
		/// </summary>
		[XmlAttribute]
		public override SqlDbType SqlDbType
		{
			get {return SqlDbType.BigInt;}
		}

		/// <summary>
		/// Equal comparer
		/// </summary>
		/// <param name="obj">Other object to compare</param>
		public override bool Equals(object obj)
		{
			return base.Equals(obj);
		}

		/// <summary>
		/// Function for HashTable or any hashable object.
		/// </summary>
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
		#endregion

		#region Internal methods
		internal override SqlInt64 ClonedValue(bool actualValue)
		{
			return (actualValue) ? TdoInt64.ClonedValue(this.actualValue) : TdoInt64.ClonedValue(this.oldValue);			
		}
		#endregion

		#region Public static methods
		/// <summary>
		/// Assign the value of a TdoInt64 to another TdoInt64.
		/// </summary>
		/// <param name="toClone">The TDO for extract a clone of its value.</param> 
		public static SqlInt64 ClonedValue(SqlInt64 toClone)
		{
			return (toClone.IsNull) ? SqlInt64.Null : new SqlInt64(toClone.Value);
		}

		/// <summary>
		/// Clone the TDO instance
		/// </summary>
		public override ITdoType<SqlInt64> Clone()
		{
			TdoInt64 clone = new TdoInt64(this.pAllowDBNull, this.pAutoIncrement, this.pAutoIncrementSeed,
				this.pAutoIncrementStep, this.pCaption, this.pColumnName, this.pMaxLength, this.pReadOnly,
				this.pUnique, this.pTdoEntity);
			clone.Value = this.ClonedValue();
			return clone;
		}

		public override string ToString()
		{
			return this.Value.ToString();
		}
		#endregion

        #region Public static operators
		/// <summary>
		/// Operator for equal comparision.
		/// </summary>
		public static TdoSqlExpression operator == (TdoInt64 left, Int64 right)
		{
			return new TdoSqlExpression(left, SqlOperator.Equal, right);
		}

		/// <summary>
		/// Operator for equal comparision.
		/// </summary>
		public static TdoSqlExpression operator == (TdoInt64 left, ITdoColumn right)
		{
			return new TdoSqlExpression(left, SqlOperator.Equal, right);
		}

		/// <summary>
		/// Operator for equal comparision with a null value.
		/// </summary>
		public static TdoSqlExpression operator == (TdoInt64 left, DBNull right)
		{
			return new TdoSqlExpression(left, SqlOperator.Equal, right);
		}

		/// <summary>
		/// Operator for IN comparision.
		/// This operator is prepared for dealing with TdoWheresetOfValues instance.
		/// </summary>
		public static TdoSqlExpression operator == (TdoInt64 left, TdoWheresetOfValues setOfValues)
		{
			return new TdoSqlExpression(left, SqlOperator.In, new TdoWheresetOfValues(setOfValues.setOfValues));
		}

		/// <summary>
		/// Operator for IN comparision.
		/// This operator is prepared for dealing with object array instance.
		/// </summary>
		public static TdoSqlExpression operator == (TdoInt64 left, object[] setOfValues)
		{
			return new TdoSqlExpression(left, SqlOperator.In, new TdoWheresetOfValues(setOfValues));
		}

		/// <summary>
		/// operator for BETWEEN comparision.
		/// </summary>
		public static TdoSqlExpression operator == (TdoInt64 left, TdoWhereRange range)
		{
			return new TdoSqlExpression(left, SqlOperator.Between, range);
		}
		
		/// <summary>
		/// operator for greater comparision.
		/// </summary>
		public static TdoSqlExpression operator >  (TdoInt64 left, Int64 right)
		{
			return new TdoSqlExpression(left, SqlOperator.Greater, right);
		}

		/// <summary>
		/// operator for greater comparision.
		/// </summary>
		public static TdoSqlExpression operator > (TdoInt64 left, ITdoColumn right)
		{
			return new TdoSqlExpression(left, SqlOperator.Greater, right);
		}

		/// <summary>
		/// operator for greater or equal comparision.
		/// </summary>
		public static TdoSqlExpression operator >= (TdoInt64 left, long right)
		{
			return new TdoSqlExpression(left, SqlOperator.GreaterOrEqual, right);
		}

		/// <summary>
		/// operator for greater or equal comparision.
		/// </summary>
		public static TdoSqlExpression operator >= (TdoInt64 left, ITdoColumn right)
		{
			return new TdoSqlExpression(left, SqlOperator.GreaterOrEqual, right);
		}

		/// <summary>
		/// operator for lower comparision.
		/// </summary>
		public static TdoSqlExpression operator <  (TdoInt64 left, long right)
		{
			return new TdoSqlExpression(left, SqlOperator.Lower, right);
		}

		/// <summary>
		/// operator for lower comparision.
		/// </summary>
		public static TdoSqlExpression operator <  (TdoInt64 left, ITdoColumn right)
		{
			return new TdoSqlExpression(left, SqlOperator.Lower, right);
		}
		
		/// <summary>
		/// operator for lower or equal comparision.
		/// </summary>
		public static TdoSqlExpression operator <= (TdoInt64 left, Int64 right)
		{
			return new TdoSqlExpression(left, SqlOperator.LowerOrEqual, right);
		}

		/// <summary>
		/// operator for lower or equal comparision.
		/// </summary>
		public static TdoSqlExpression operator <= (TdoInt64 left, ITdoColumn right)
		{
			return new TdoSqlExpression(left, SqlOperator.LowerOrEqual, right);
		}

        /// <summary>
        /// operator for NOT IN comparision.
        /// This operator is prepared for dealing with TdoWheresetOfValues instance.
        /// </summary>
        public static TdoSqlExpression operator != (TdoInt64 left, TdoWheresetOfValues setOfValues)
        {
            return new TdoSqlExpression(left, SqlOperator.NotIn, new TdoWheresetOfValues(setOfValues.setOfValues));
        }

        /// <summary>
        /// operator for not equal comparision.
        /// </summary>
        public static TdoSqlExpression operator != (TdoInt64 left, ITdoColumn right)
        {
            return new TdoSqlExpression(left, SqlOperator.NotEqual, right);
        }

        /// <summary>
        /// operator for NOT IN comparision.
        /// This operator is prepared to dealing with object array instance.
        /// </summary>
        public static TdoSqlExpression operator != (TdoInt64 left, object[] setOfValues)
        {
            return new TdoSqlExpression(left, SqlOperator.NotIn, new TdoWheresetOfValues(setOfValues));
        }

        /// <summary>
        /// operator for NOT BETWEEN comparision.
        /// </summary>
        public static TdoSqlExpression operator != (TdoInt64 left, TdoWhereRange range)
        {
            return new TdoSqlExpression(left, SqlOperator.NotBetween, range);
        }

        /// <summary>
        /// operator for not equal comparision.
        /// </summary>
        public static TdoSqlExpression operator != (TdoInt64 left, Int64 right)
        {
            return new TdoSqlExpression(left, SqlOperator.NotEqual, right);
        }

        /// <summary>
        /// operator for not equal comparision with a null value.
        /// </summary>
        public static TdoSqlExpression operator != (TdoInt64 left, DBNull right)
        {
            return new TdoSqlExpression(left, SqlOperator.NotEqual, right);
        }
        #endregion
	}
}
