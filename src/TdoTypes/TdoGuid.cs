namespace Tdo.Common.TdoTypes {
    using System;
    using System.Data.SqlTypes;
    using Tdo.Common;
    using System.Data;
    using Tdo.Common.TdoSqlExpressionDom;
    using System.Xml.Serialization;
    
    /// <summary>
    /// Identify a Sql Guid object
    /// </summary>
    [CLSCompliant(true)]
    [Serializable()]
    public sealed class TdoGuid : TdoTypeBase<SqlGuid>, ITdoColumn {

        #region Constructor

        /// <summary>
        /// Default Costructor. Initializes the class with default values
        /// </summary>
        public TdoGuid():base() {
            actualValue = SqlGuid.Null;
        }

        /// <summary>
        /// Constructor. Initializes a new instance of TdoGuid class with a specified value and alias.
        /// </summary>
        public TdoGuid(SqlGuid value, string columnAlias):base(){
        	this.Caption = this.ColumnName = columnAlias;
        	this.actualValue = TdoGuid.ClonedValue(value);
        	this.IsConstant = true;
        }

        /// <summary>
        /// Costructor
        /// </summary>
        /// <param name="allowDBNull">Setting this property to True enables the Value property to be set to a null value in all the rows.</param>
        /// <param name="autoIncrement">Setting this property to True enables the column to automatically assign a unique integer value to the column for each new inserted row.</param>
        /// <param name="autoIncrementSeed">The initial value assigned to the first row of a column when an AutoIncrement is enabled.</param>
        /// <param name="autoIncrementStep">Increasing values for each row when an AutoIncrement is enabled.</param>
        /// <param name="caption">Caption of the current object that appear in the DataGrid</param>
        /// <param name="columnName">The name of the column that you need to refers to</param>
        /// <param name="maxLength">The maximum number of characters for a text column. For numeric columns, indicates maximum number of digits.</param>
        /// <param name="readOnly">setting this property to True you unable to modified column Value</param>
        /// <param name="unique">Setting this property to True causes Tdo to leave index instruction that the columns value has to be unique in all rows of the same table.</param>
        /// <param name="tdoEntity">The class that the column points it.</param>
        public TdoGuid( Boolean allowDBNull, Boolean autoIncrement, Int64 autoIncrementSeed, Int64 autoIncrementStep, String caption, String columnName, Int32 maxLength, Boolean readOnly, Boolean unique, Tdo.Common.Entities.ITdoEntity tdoEntity ) : base(allowDBNull, autoIncrement, autoIncrementSeed, autoIncrementStep,caption,columnName, maxLength, readOnly, unique, tdoEntity) {
            this.actualValue = SqlGuid.Null;
        }

        #endregion

        #region Public properties


        /// <summary>
        /// Sets an object value for this TdoType.
        /// If the object is of type DBNull then this is mapped to corresponding SqlClrType.Null property (for example if SqlDbType is NVarChar then NVarChar.Null will be assigned).
        /// </summary>
        [XmlIgnore()]
        public override object ObjectValue {
            get { return this.actualValue; }
            set {

                // A SqlGuid, as the getter gives, is taken as its value.
                if (value is SqlGuid) value = ((SqlGuid)value).IsNull ? null : (object)((SqlGuid)value).Value;
                if ((value != null) && (value != DBNull.Value)) {
                    this.actualValue = new SqlGuid((Guid)value);
                } else {
                    this.actualValue = SqlGuid.Null;
                }

                pModified = !this.ReadOnly;

            }
        }

        /// <summary>
        /// Get the type of column, using the system-supplied SqlDbType enumeration
        /// </summary>
        [XmlAttribute()]
        public override SqlDbType SqlDbType {
            get { return SqlDbType.UniqueIdentifier; }
        }
        #endregion

        #region Public functions

        /// <summary>
        /// Indicates whether this instance and a specified object are equal.
        /// WARNIG: This method behavior differ from SqlString.Equals method behavior which throws
        /// a NotImplementedException when the input parameter type doesn't match with SqlString type.
        /// </summary>
        /// <param name="obj">The object to compare with the current instance.</param>
        /// <returns>true if obj and this instance are the same type and represent the same value; otherwise, false</returns>
        public override bool Equals(object obj) {
            return base.Equals(obj);
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>A 32-bit signed integer that is the hash code for this instance.</returns>
        public override int GetHashCode() {
            return base.GetHashCode();
        }

        /// <summary>
        /// Gets a cloned value of this field. The value returned depends by "actualValue" parameter.
        /// </summary>
        /// <param name="actualValue">Uses Actual value (true) or Old value (false) to retrive the cloned value.</param>
        /// <returns>A cloned object of the default value."</returns>
        internal override SqlGuid ClonedValue(bool actualValue) {

            if (actualValue == false) {
                return ClonedValue(oldValue);
            } else {
                return ClonedValue(this.actualValue);
            }
        }

        /// <summary>
        /// Gets a cloned value.
        /// </summary>
        /// <param name="toClone">The object to clone</param>
        /// <returns>A cloned object of the parameter."</returns>
        public static SqlGuid ClonedValue(SqlGuid toClone) {
            SqlGuid cloned ;
            if (toClone.IsNull) {
                cloned = SqlGuid.Null;
            } else {
                cloned = new SqlGuid(toClone.Value);
            }
            return cloned;
        }

        /// <summary>
        /// Clones the instance of current object value.
        /// </summary>
        /// <returns>A cloned instance of current SqlGuid</returns>
        public override ITdoType<SqlGuid> Clone() {
            TdoGuid copy = new TdoGuid(this.pAllowDBNull, this.pAutoIncrement, this.pAutoIncrementSeed, this.pAutoIncrementStep,
                this.pCaption, this.pColumnName, this.pMaxLength, this.pReadOnly, this.pUnique, this.pTdoEntity);
            copy.Value = this.ClonedValue();
            return copy;
        }

        /// <summary>
        /// Gets a humanly readable version of value of this object.
        /// </summary>
        /// <returns>A string that represents the current Value</returns>
        public override string ToString() {
            return this.Value.ToString();
        }

        #endregion

        #region Operator Overload

        /// <summary>
        /// If left was previously assigned, returns a new TdoExpression which compare two expressions, otherwise this expression will be an 'IsNull' comparer.
        /// </summary>
        /// <param name="left">The left expression</param>
        /// <param name="right">The right expression</param>
        /// <returns>A Tdo boolean expression</returns>
        public static TdoSqlExpression operator ==(TdoGuid left, System.Guid right) {
            return new TdoSqlExpression(left, SqlOperator.Equal, right);
        }

        /// <summary>
        /// If left was previously assigned, returns a new TdoExpression which compare two expressions, otherwise this expression will be an 'IsNull' comparer.
        /// </summary>
        /// <param name="left">The left expression</param>
        /// <param name="right">The right expression</param>
        /// <returns>A Tdo boolean expression</returns>
        public static TdoSqlExpression operator ==(TdoGuid left, ITdoColumn right) {
            return new TdoSqlExpression(left, SqlOperator.Equal, right);
        }

        /// <summary>
        /// If left was previously assigned, returns a new TdoExpression which compare two expressions, otherwise this expression will be an 'IsNull' comparer.
        /// </summary>
        /// <param name="left">The left expression</param>
        /// <param name="right">The right expression</param>
        /// <returns>A Tdo boolean expression</returns>
        public static TdoSqlExpression operator ==(TdoGuid left, DBNull right) {
            return new TdoSqlExpression(left, SqlOperator.Equal, right);
        }

        /// <summary>
        /// Returns a new TdoSqlExpression which compare two expressions
        /// </summary>
        /// <param name="left">The left expression</param>
        /// <param name="right">The right expression</param>
        /// <returns>A Tdo boolean expression</returns>
        public static TdoSqlExpression operator >(TdoGuid left, System.Guid right) {
            return new TdoSqlExpression(left, SqlOperator.Greater, right);
        }

        /// <summary>
        /// Returns a new TdoSqlExpression which compare two expressions
        /// </summary>
        /// <param name="left">The left expression</param>
        /// <param name="right">The right expression</param>
        /// <returns>A Tdo boolean expression</returns>
        public static TdoSqlExpression operator >(TdoGuid left, ITdoColumn right) {
            return new TdoSqlExpression(left, SqlOperator.Greater, right);
        }

        /// <summary>
        /// Returns a new TdoSqlExpression which compare two expressions
        /// </summary>
        /// <param name="left">The left expression</param>
        /// <param name="right">The right expression</param>
        /// <returns>A Tdo boolean expression</returns>
        public static TdoSqlExpression operator >=(TdoGuid left, System.Guid right) {
            return new TdoSqlExpression(left, SqlOperator.GreaterOrEqual, right);
        }

        /// <summary>
        /// Returns a new TdoSqlExpression which compare two expressions
        /// </summary>
        /// <param name="left">The left expression</param>
        /// <param name="right">The right expression</param>
        /// <returns>A Tdo boolean expression</returns>
        public static TdoSqlExpression operator >=(TdoGuid left, ITdoColumn right) {
            return new TdoSqlExpression(left, SqlOperator.GreaterOrEqual, right);
        }

        /// <summary>
        /// Returns a new TdoSqlExpression which compare two expressions
        /// </summary>
        /// <param name="left">The left expression</param>
        /// <param name="right">The right expression</param>
        /// <returns>A Tdo boolean expression</returns>
        public static TdoSqlExpression operator <(TdoGuid left, System.Guid right) {
            return new TdoSqlExpression(left, SqlOperator.Lower, right);
        }

        /// <summary>
        /// Returns a new TdoSqlExpression which compare two expressions
        /// </summary>
        /// <param name="left">The left expression</param>
        /// <param name="right">The right expression</param>
        /// <returns>A Tdo boolean expression</returns>
        public static TdoSqlExpression operator <(TdoGuid left, ITdoColumn right) {
            return new TdoSqlExpression(left, SqlOperator.Lower, right);
        }

        /// <summary>
        /// Returns a new TdoSqlExpression which compare two expressions
        /// </summary>
        /// <param name="left">The left expression</param>
        /// <param name="right">The right expression</param>
        /// <returns>A Tdo boolean expression</returns>
        public static TdoSqlExpression operator <=(TdoGuid left, System.Guid right) {
            return new TdoSqlExpression(left, SqlOperator.LowerOrEqual, right);
        }

        /// <summary>
        /// Returns a new TdoSqlExpression which compare two expressions
        /// </summary>
        /// <param name="left">The left expression</param>
        /// <param name="right">The right expression</param>
        /// <returns>A Tdo boolean expression</returns>
        public static TdoSqlExpression operator <=(TdoGuid left, ITdoColumn right) {
            return new TdoSqlExpression(left, SqlOperator.LowerOrEqual, right);
        }

        /// <summary>
        /// If left was previously assigned, returns a new TdoExpression which compare two expressions, otherwise this expression will be an 'IsNull' comparer.
        /// </summary>
        /// <param name="left">The left expression</param>
        /// <param name="right">The right expression</param>
        /// <returns>A Tdo boolean expression</returns>
        public static TdoSqlExpression operator !=(TdoGuid left, ITdoColumn right) {
            return new TdoSqlExpression(left, SqlOperator.NotEqual, right);
        }

        /// <summary>
        /// If left was previously assigned, returns a new TdoExpression which compare two expressions, otherwise this expression will be an 'IsNull' comparer.
        /// </summary>
        /// <param name="left">The left expression</param>
        /// <param name="right">The right expression</param>
        /// <returns>A Tdo boolean expression</returns>
        public static TdoSqlExpression operator !=(TdoGuid left, System.Guid right) {
            return new TdoSqlExpression(left, SqlOperator.NotEqual, right);
        }

        /// <summary>
        /// If left was previously assigned, returns a new TdoExpression which compare two expressions, otherwise this expression will be an 'IsNull' comparer.
        /// </summary>
        /// <param name="left">The left expression</param>
        /// <param name="right">The right expression</param>
        /// <returns>A Tdo boolean expression</returns>
        public static TdoSqlExpression operator !=(TdoGuid left, DBNull right) {
            return new TdoSqlExpression(left, SqlOperator.NotEqual, right);
        }

        #endregion

    }
}
