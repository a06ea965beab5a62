using System;
using System.Data;
using System.Data.SqlTypes;
using System.Xml.Serialization;
using Tdo.Common.TdoSqlExpressionDom;

namespace Tdo.Common.TdoTypes
{
	/// <summary>
	/// Description of field type DATE in the database.
	/// </summary>
	/// <seealso cref="TdoField">TdoField base class.</seealso>
	/// <seealso cref="ITdoType">TDO datatype interface.</seealso>
	/// <example>This example shows how use this class into a generate TDO 
    /// plus a little of the power from this class.
    /// <p>Generate a TDO like this:
	/// <code>
	/// [CLSCompliant(true)]
	/// public class TdoNextTicketPrimaryKeyProvider_NextTicketPrimaryKeyProvider_NEXTTICKETEntity : TdoEntityBase
	/// {
	/// 	//instantiation of TDO fields
	/// 	private Tdo.Common.TdoTypes.TdoInt64 pAn_Id;
	/// 	private Tdo.Common.TdoTypes.TdoDateTime pCreate_Date;
	/// 
	/// 	//initialization of the internal structures of TDO
	/// 	public TdoNextTicketPrimaryKeyProvider_NextTicketPrimaryKeyProvider_NEXTTICKETEntity()
	/// 	{      
	/// 		// instantiate "pAn_Id" TDO field as ITdoType
	/// 		pAn_Id = new TdoInt64(false, false, 1, 1, "An_Id", "An_Id", 0, false, false, (ITdoEntity) this);
	/// 		RegisterColumn(this.pAn_Id);
	/// 		// instantiate "pCreate_Date" TDO field as ITdoType
	/// 		pCreate_Date = new TdoDateTime(true, false, 0, 0, "Create_Date", "Create_Date", 0, false, false, (ITdoEntity) this);
	///     // If the max length is -1 this will mean that the field has a UNLIMITED number of characters
	/// 		RegisterColumn(this.pCreate_Date);
	/// 		// assign primary key
	/// 		// use queryFirst model for getting sequence value
	/// 		pAn_Id.PrimaryKeyId = new TdoTicketSqlPrimaryKeyProvider("NEXTTICKET",TdoTicketSqlPrimaryKeyProvider.ConnTypes.SQL,1, 1, 0);
	/// 		PrimaryKey = pAn_Id;
	/// 	}
	///     . . .
	///     // The second form of the constructor is used to clone the actual TDO table entity.
	///     // IMPORTANT: static constructors don't seems to work with decendents of TdoEntityBase class,
	///     // Static constructors are valid only if they are on .Net 2.0, 
	/// 	public TdoNextTicketPrimaryKeyProvider_NextTicketPrimaryKeyProvider_NEXTTICKETEntity(bool deepClone):this()
	/// 	{
	/// 	if(deepClone)
	/// 	{
	/// 	this.Tables[0].ColumnCollection[0].ObjectValue = pAn_Id.ObjectValue;
	/// 	this.Tables[0].ColumnCollection[1].ObjectValue = pCreate_Date.ObjectValue;
	/// 	}
	/// 	}
	///     // the following method is useful for get the actual table entity instance
	///     public override Tdo.Common.Entities.ITdoEntity Clone(bool deepClone)
	/// 	{
	/// 		return new TdoNextTicketPrimaryKeyProvider_NextTicketPrimaryKeyProvider_NEXTTICKETEntity(deepClone);
	/// 	}
	/// 
	/// 	// the following methods are useful for get or set columns with indexer method
	/// 	[System.Runtime.CompilerServices.IndexerName("Column")]
	/// 	public Tdo.Common.TdoTypes.TdoInt64 this[TdoColumnsTdoDefinedValue pColumn]
	/// 	{
	/// 		get {return (Tdo.Common.TdoTypes.TdoInt64)((Tables[0]).ColumnCollection[(int)pColumn]);}
	/// 	}
	/// 	[System.Runtime.CompilerServices.IndexerName("Column")]
	/// 	public Tdo.Common.TdoTypes.TdoDateTime this[TdoColumnsTdoDefinedValue pColumn]
	/// 	{
	/// 		get {return (Tdo.Common.TdoTypes.TdoDateTime)((Tables[0]).ColumnCollection[(int)pColumn]);}
	/// 	}
	/// 
	/// 	//a table entity can have many namespace
	/// 	public Tdo.Common.Entities.Namespaces.SqlNamespaceBase GetNamespaceBase(TdoColumnsTdoDefinedValue pColumn)
	/// 	{
	/// 		switch(pColumn)
	///         {
	/// 			case TdoColumnsTdoDefinedValue.An_Id: return SqlNamespace;
	/// 			case TdoColumnsTdoDefinedValue.Create_Date: return SqlNamespace;
	/// 			default: return null;
	/// 		}
	/// 	}
	///  }
	///  public enum TdoColumnsTdoDefinedValue
    ///  {
    /// 	An_Id,
    /// 	Create_Date
    ///  }
	/// </code>
	/// </p>
	/// <p>This is how to use in a more complex manner this A TDO with a 
    /// Data Access Logic extended from TdoDALBase class:
    /// <code>
    /// // initialize a TDO Table Entity object
    /// TdoNextTicketPrimaryKeyProvider_NextTicketPrimaryKeyProvider_NEXTTICKETEntity tableEntity = new TdoNextTicketPrimaryKeyProvider_NextTicketPrimaryKeyProvider_NEXTTICKETEntity();
    /// // Report the WHERE clause expression to TDO DAL Select() method
    /// IDbDataParameter[] parameterCollection = DataAccessLogic.Select(tableEntity,
    ///                                                                    tableEntity[TableEntityColumns.Create_Date] == new DateTime(2004,12,17,0,0,0,0));
    /// </code></p>
    /// <p>This is more continuation of the above example but if we want to report the results 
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
	public sealed class TdoDateTime : TdoTypeBase<SqlDateTime>
	{
		#region Constructors
		/// <summary>
		/// Constructor for type DATE with all parameters unfullfilled.
		/// </summary>
		public TdoDateTime() : base() 
		{
			actualValue = SqlDateTime.Null;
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
		/// TdoDateTime tdodatetime = new TdoDateTime(new SqlDateTime(DateTime.Now), "Create_Date");
		/// // This expression is valid
		/// tableEntity[TableEntityColumns.Create_Date] != tdodatetime
		/// </code></example>
		public TdoDateTime(SqlDateTime value, string columnAlias)
		{
			this.Caption = this.ColumnName = columnAlias;
			actualValue = ClonedValue(value);
			IsConstant = true;
		}
		/// <summary>
		/// Constructor for type DATE instantiation with all parameters and pending parameter boolean false.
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
		public TdoDateTime(bool allowDBNull, bool autoIncrement, long autoIncrementSeed,
			long autoIncrementStep, string caption, string columnName, int maxLength, bool readOnly,
			bool unique, Entities.ITdoEntity tdoEntity)
			:base(allowDBNull, autoIncrement, autoIncrementSeed,
			autoIncrementStep, caption, columnName, maxLength, readOnly,
			unique, tdoEntity)
		{
			actualValue = SqlDateTime.Null;
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Value for type DATE object.
		/// </summary>
		[XmlIgnore] 
		public override object ObjectValue
		{
			get {return actualValue;}
			set
			{
				// A SqlDateTime, as the getter gives, is taken as its value.
				if (value is SqlDateTime) value = ((SqlDateTime)value).IsNull ? null : (object)((SqlDateTime)value).Value;
				if(value != null && value != DBNull.Value)
					actualValue = new SqlDateTime((DateTime)value);
				else
					actualValue = SqlDateTime.Null;
				this.pModified = !this.ReadOnly;
			}
		}

		/// <summary>
		/// Return the type of the datatype in the bases class abstract member.
		/// </summary>
		[XmlAttribute]
		public override SqlDbType SqlDbType
		{
			get {return SqlDbType.DateTime;}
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
		internal override SqlDateTime ClonedValue(bool actualValue)
		{
			return (actualValue) ?
				TdoDateTime.ClonedValue(this.actualValue) : TdoDateTime.ClonedValue(this.oldValue);			
		}
		#endregion

		#region Public static methods
		/// <summary>
		/// Assign the value of a TdoDateTime to another TdoDateTime.
		/// </summary>
		/// <param name="toClone">The TDO for extract a clone of its value.</param> 
		public static SqlDateTime ClonedValue(SqlDateTime toClone)
		{						
			return (toClone.IsNull) ? SqlDateTime.Null : new SqlDateTime(toClone.Value);
		}
		/// <summary>
		/// Clone the TDO instance
		/// </summary>
		public override ITdoType<SqlDateTime> Clone()
		{
			TdoDateTime clone = new TdoDateTime(this.pAllowDBNull, this.pAutoIncrement, this.pAutoIncrementSeed,
				this.pAutoIncrementStep, this.pCaption, this.pColumnName, this.pMaxLength, this.pReadOnly,
				this.pUnique, pTdoEntity);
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
        public static TdoSqlExpression operator ==(TdoDateTime left, DateTime right)
        {
            return new TdoSqlExpression(left, SqlOperator.Equal, right);
        }

        /// <summary>
        /// Operator for equal comparision.
        /// </summary>
        public static TdoSqlExpression operator ==(TdoDateTime left, ITdoColumn right)
        {
            return new TdoSqlExpression(left, SqlOperator.Equal, right);
        }

        /// <summary>
        /// Operator for equal comparision with a null value.
        /// </summary>
        public static TdoSqlExpression operator ==(TdoDateTime left, DBNull right)
        {
            return new TdoSqlExpression(left, SqlOperator.Equal, right);
        }
		
		/// <summary>
		/// Operator for IN comparision.
		/// This operator is prepared for dealing with TdoWheresetOfValues instance.
		/// </summary>
		public static TdoSqlExpression operator == (TdoDateTime left, TdoWheresetOfValues setOfValues)
		{
			return new TdoSqlExpression(left, SqlOperator.In, new TdoWheresetOfValues(setOfValues.setOfValues));
		}

		/// <summary>
		/// Operator for IN comparision.
		/// This operator is prepared for dealing with object array instance.
		/// </summary>
		public static TdoSqlExpression operator == (TdoDateTime left, object[] setOfValues)
		{
			return new TdoSqlExpression(left, SqlOperator.In, new TdoWheresetOfValues(setOfValues));
		}

		/// <summary>
		/// operator for BETWEEN comparision.
		/// </summary>
		public static TdoSqlExpression operator == (TdoDateTime left, TdoWhereRange range)
		{
			return new TdoSqlExpression(left, SqlOperator.Between, range);
		}
		
		/// <summary>
		/// operator for greater comparision.
		/// </summary>
		public static TdoSqlExpression operator >  (TdoDateTime left, DateTime right)
		{
			return new TdoSqlExpression(left, SqlOperator.Greater, right);
		}

		/// <summary>
		/// operator for greater comparision.
		/// </summary>
		public static TdoSqlExpression operator > (TdoDateTime left, ITdoColumn right)
		{
			return new TdoSqlExpression(left, SqlOperator.Greater, right);
		}

		/// <summary>
		/// operator for greater or equal comparision.
		/// </summary>
		public static TdoSqlExpression operator >= (TdoDateTime left, DateTime right)
		{
			return new TdoSqlExpression(left, SqlOperator.GreaterOrEqual, right);
		}

		/// <summary>
		/// operator for greater or equal comparision.
		/// </summary>
		public static TdoSqlExpression operator >= (TdoDateTime left, ITdoColumn right)
		{
			return new TdoSqlExpression(left, SqlOperator.GreaterOrEqual, right);
		}

		/// <summary>
		/// operator for lower comparision.
		/// </summary>
		public static TdoSqlExpression operator <  (TdoDateTime left, DateTime right)
		{
			return new TdoSqlExpression(left, SqlOperator.Lower, right);
		}

		/// <summary>
		/// operator for lower comparision.
		/// </summary>
		public static TdoSqlExpression operator <  (TdoDateTime left, ITdoColumn right)
		{
			return new TdoSqlExpression(left, SqlOperator.Lower, right);
		}
		
		/// <summary>
		/// operator for lower or equal comparision.
		/// </summary>
		public static TdoSqlExpression operator <= (TdoDateTime left, DateTime right)
		{
			return new TdoSqlExpression(left, SqlOperator.LowerOrEqual, right);
		}

		/// <summary>
		/// operator for lower or equal comparision.
		/// </summary>
		public static TdoSqlExpression operator <= (TdoDateTime left, ITdoColumn right)
		{
			return new TdoSqlExpression(left, SqlOperator.LowerOrEqual, right);
		}

        /// <summary>
        /// operator for NOT IN comparision.
        /// This operator is prepared for dealing with TdoWheresetOfValues instance.
        /// </summary>
        public static TdoSqlExpression operator !=(TdoDateTime left, TdoWheresetOfValues setOfValues)
        {
            return new TdoSqlExpression(left, SqlOperator.NotIn, new TdoWheresetOfValues(setOfValues.setOfValues));
        }

        /// <summary>
        /// operator for not equal comparision.
        /// </summary>
        public static TdoSqlExpression operator !=(TdoDateTime left, ITdoColumn right)
        {
            return new TdoSqlExpression(left, SqlOperator.NotEqual, right);
        }

        /// <summary>
        /// operator for NOT IN comparision.
        /// This operator is prepared to dealing with object array instance.
        /// </summary>
        public static TdoSqlExpression operator !=(TdoDateTime left, object[] setOfValues)
        {
            return new TdoSqlExpression(left, SqlOperator.NotIn, new TdoWheresetOfValues(setOfValues));
        }

        /// <summary>
        /// operator for NOT BETWEEN comparision.
        /// </summary>
        public static TdoSqlExpression operator !=(TdoDateTime left, TdoWhereRange range)
        {
            return new TdoSqlExpression(left, SqlOperator.NotBetween, range);
        }

        /// <summary>
        /// operator for not equal comparision.
        /// </summary>
        public static TdoSqlExpression operator !=(TdoDateTime left, DateTime right)
        {
            return new TdoSqlExpression(left, SqlOperator.NotEqual, right);
        }

        /// <summary>
        /// operator for not equal comparision with a null value.
        /// </summary>
        public static TdoSqlExpression operator !=(TdoDateTime left, DBNull right)
        {
            return new TdoSqlExpression(left, SqlOperator.NotEqual, right);
        }
		#endregion
	}
}
