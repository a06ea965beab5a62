using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlTypes;
using System.Xml.Schema;
using System.Xml.Serialization;
using Tdo.Common;
using Tdo.Common.Entities;
using y = Tdo.Common.TdoSqlExpressionDom;

/// <summary>
/// Base Type for all typed dataobject types
/// </summary>
namespace Tdo.Common.TdoTypes
{
    #region TdoTypeBase<T>

    /// <summary>
    /// Base Class that implements <see cref="ITdoType<T>"/>
    /// </summary>
    [Serializable]
    [DesignTimeVisible(false)]
    [Browsable(false)]
    [CLSCompliant(true)]
    public abstract class TdoTypeBase<T> : IComponent, ITdoType<T> where T : INullable, IXmlSerializable, new()
    {
        #region Attributes

        [NonSerialized]
        private ISite iSite;
        /// <summary>
        /// Indicates that the <see cref="BeginEdit"/> command was succesfully invoked by the <see cref="Tdo.Common.Entities.TdoEntityBase"/> object
        /// </summary>
        protected bool beginEditInvoked;
        /// <summary>
        /// The real content of the column
        /// </summary>
        protected T actualValue;
        /// <summary>
        /// The old value of <see cref="TdoTypeBase<T>.actualValue"/>
        /// </summary>
        protected T oldValue;
        /// <summary>
        /// The <see cref="Tdo.Common.Entities.TdoEntityBase"/> object, that owns this column
        /// </summary>
        protected ITdoEntity pTdoEntity;
        /// <summary>
        /// Indicates, that the column's value has been modified since the last <see cref="CancelEdit"/>, <see cref="EndEdit"/> or <see cref="BeginEdit"/> command.
        /// </summary>
        protected internal bool pModified;
        /// <summary>
        /// Indicates that the column allows <see cref="System.DBNull"/> as a value
        /// </summary>
        protected bool pAllowDBNull = true;
        /// <summary>
        /// Indicates that the column's value is identity
        /// </summary>
        protected bool pAutoIncrement;
        /// <summary>
        /// The seed, from which the identity starts its raise
        /// </summary>
        protected long pAutoIncrementSeed;
        /// <summary>
        /// The step, by which evry new identity is increased
        /// </summary>
        protected long pAutoIncrementStep;
        /// <summary>
        /// The column name's alias
        /// </summary>
        protected string pCaption;
        /// <summary>
        /// The original column name
        /// </summary>
        protected string pColumnName;
        /// <summary>
        /// The column's name that is used in the Query, described by the following syntax: "@" + transformed <see cref="pColumnName"/> of the following pattern: {[alpha_numeric_character]|^_}
        /// </summary>
        protected internal string pColumnNameForParameter;
        /// <summary>
        /// Indicates the max length for e.g. varchar types
        /// </summary>
        protected int pMaxLength;
        /// <summary>
        /// Indicates that the column is read-only, meaning, that it cannot be written
        /// </summary>
        protected bool pReadOnly;
        /// <summary>
        /// Indicates that the column is unique
        /// </summary>
        protected bool pUnique;
        /// <summary>
        /// Indicates that the <see cref="TdoTypeBase<T>"/> is constant
        /// </summary>
        protected bool pIsConstant;

        #endregion //Attributes

        #region C'tors

        /// <summary>
        /// Common default C'tor. Will set default values inside the object
        /// </summary>
        /// <example>
        /// <code language="C#">
        /// <![CDATA[
        /// TdoBoolean First = new TdoBoolean();
        /// ]]>
        /// </code>
        /// </example>
        protected TdoTypeBase()
        {
            TdoEntity = new TdoEntityBase();
            pModified = false;
            pAllowDBNull = true;
            pAutoIncrement = false;
            pAutoIncrementSeed = 0;
            pAutoIncrementStep = 0;
            pColumnName = string.Empty;
            pCaption = string.Empty;
            pColumnNameForParameter = string.Empty;
            pMaxLength = -1;
            pReadOnly = false;
            pUnique = false;
            pIsConstant = false;
            beginEditInvoked = false;
        }

        /// <summary>
        /// C'tor that sets all attributes of the dataType
        /// </summary>
        /// <param name="allowDBNull">Boolean that indicates whether the <see cref="TdoTypeBase<T>"/> can contain a <see cref="System.DBNull"/> value</param>
        /// <param name="autoIncrement">Boolean that indicates whether the <see cref="TdoTypeBase<T>"/> is an identity column</param>
        /// <param name="autoIncrementSeed">Seed that is the initial value for the first row touched from the insert</param>
        /// <param name="autoIncrementStep">Step by which the identity is increasing with every new row touched from the insert</param>
        /// <param name="caption">The <see cref="TdoTypeBase<T>"/>'s alias</param>
        /// <param name="columnName">The original column name of the data type</param>
        /// <param name="maxLength">the <see cref="TdoTypeBase<T>"/>'s maximum length for valtype <see cref="ITdoAlphaNumericColumn"/></param>
        /// <param name="readOnly">Boolean that indicates whether the column is read only</param>
        /// <param name="unique">boolean that indicates whether the column is unique</param>
        /// <param name="tdoEntity">the parent <see cref="Tdo.Common.Entities.ITdoEntity"/></param>
        /// <example>
        /// <code language="C#">
        /// <![CDATA[
        /// TdoBoolean myCaption = new TdoBoolean(
        ///		false /*allowDBNull*/,
        ///		false /*autoIncrement*/,
        ///		0 /*seed*/,
        ///		1 /*step*/, 
        ///		"" /*caption*/, //not used here, so leave it empty
        ///		"myCaption" /*columnName*/, 
        ///		-1 /*unlimited lenght*/, 
        ///		false /*not read only*/, 
        ///		false /*not unique*/, 
        ///		new TdoEntity("person") /*the corresponding entity type*/
        ///		);
        /// ]]>
        /// </code>
        /// </example>
        protected TdoTypeBase(bool allowDBNull, bool autoIncrement, long autoIncrementSeed, long autoIncrementStep, string caption, string columnName, int maxLength, bool readOnly, bool unique, ITdoEntity tdoEntity)
            :this()
        {
            pAllowDBNull = allowDBNull;
            pAutoIncrement = autoIncrement;
            pAutoIncrementSeed = autoIncrementSeed;
            pAutoIncrementStep = autoIncrementStep;
            pCaption = caption;
            ColumnName = columnName;
            pMaxLength = maxLength;
            pReadOnly = readOnly;
            pUnique = unique;
            pModified = false;
            pTdoEntity = tdoEntity;
            pIsConstant = false;
        }

        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the actual .NET object value of the column. Should be accessed by <see cref="Value"/> instead, because <see cref="Value"/> is typesafe.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public abstract object ObjectValue { get; set; }

        /// <summary>
        /// Clones this instance with its settings.
        /// </summary>
        /// <returns></returns>
        public abstract ITdoType<T> Clone();

        /// <summary>
        /// Clones either the actual value or the old value stored by <see cref="BeginEdit"/>.
        /// </summary>
        /// <param name="actualValue"><c>true</c> to clone the actual value; <c>false</c> to clone the old value.</param>
        /// <returns></returns>
        internal abstract T ClonedValue(bool actualValue);

        /// <summary>
        /// Indicates that the column allows such : <seealso cref="T:System.DBNull"/> value
        /// </summary>
        /// <value><c>true</c> if [allow db null]; otherwise, <c>false</c>.</value>
        /// <example>
        /// <code language="C#">
        /// <![CDATA[
        /// // Should be a automatically generated TdoEntity type (aka <code>SqlType</code>)
        /// // with properties already defined
        ///	
        ///	// create and instance of the Person object
        ///	Person myPerson = new Person();
        ///	
        ///	// get the FirstName property, that is allowed to get the DBNull, because the db column allowes it
        ///	TdoAlphaNumeric firstName = myPerson.FirstName;
        ///	
        ///	// check that the property allows the value DBNull
        ///	//Per default the FirstName is empty
        ///	if(firstName.AllowDBNull && firstName.IsNull )
        ///	{
        ///		// yes it is empty, because the database column is allowed to have DBNulls and the first name is empty at all
        ///		// set a new valid FirstName
        ///		firstName = "Darth";
        ///	}
        /// ]]>
        /// </code>
        /// </example>
        [XmlAttribute]
        [Browsable(false)]
        public bool AllowDBNull
        {
            get { return pAllowDBNull; }
            set { pAllowDBNull = value; }
        }

        /// <summary>
        /// Indicates that the <see cref="TdoTypeBase<T>"/>'s value is identity
        /// </summary>
        /// <value><c>true</c> if [auto increment]; otherwise, <c>false</c>.</value>
        [XmlAttribute]
        [Browsable(false)]
        public bool AutoIncrement
        {
            get { return pAutoIncrement; }
            set { pAutoIncrement = value; }
        }

        /// <summary>
        /// The seed, (aka first value) of the identity. All followers are raised by the <see cref="TdoTypeBase<T>"/>'s <see cref="AutoIncrementStep"/> value
        /// </summary>
        /// <value>The auto increment seed value.</value>
        [XmlAttribute]
        [Browsable(false)]
        public long AutoIncrementSeed
        {
            get { return pAutoIncrementSeed; }
            set { pAutoIncrementSeed = value; }
        }

        /// <summary>
        /// The identity's <see cref="AutoIncrementStep"/> factor. All values will be <b>seed + nextvalue * step</b>
        /// </summary>
        /// <value>The auto increment step factor.</value>
        [XmlAttribute]
        [Browsable(false)]
        public long AutoIncrementStep
        {
            get { return pAutoIncrementStep; }
            set { pAutoIncrementStep = value; }
        }

        /// <summary>
        /// The alias for a column name. Internal and mainly used for update, create or join statements
        /// </summary>
        /// <value>The caption.</value>
        [XmlAttribute]
        [Browsable(false)]
        public string Caption
        {
            get { return pCaption; }
            set { pCaption = value; }
        }

        /// <summary>
        /// Gets or sets the name of the column.
        /// </summary>
        /// <value>The name of the column.</value>
        [XmlAttribute]
        [Browsable(false)]
        public string ColumnName
        {
            get { return pColumnName; }
            set
            {
                pColumnName = value;
                pColumnNameForParameter = "@" + TransformToVariable(pColumnName.Replace("[", "").Replace("]", ""));
            }
        }

        /// <summary>
        /// Gets or sets the column name for parameter.
        /// </summary>
        /// <value>The column name for parameter.</value>
        [Browsable(false)]
        string ITdoColumn.ColumnNameForParameter
        {
            get { return pColumnNameForParameter; }
            set { pColumnNameForParameter = value; }
        }

        /// <summary>
        /// Indicates the maximum length for the value, e.g varchar
        /// </summary>
        /// <value>The max length of the value</value>
        [XmlAttribute]
        [Browsable(false)]
        public int MaxLength
        {
            get { return pMaxLength; }
            set { pMaxLength = value; }
        }

        /// <summary>
        /// Indicates that the data type is read only and cannot be modified
        /// </summary>
        /// <value><c>true</c> if [read only]; otherwise, <c>false</c>.</value>
        [XmlAttribute]
        [Browsable(false)]
        public bool ReadOnly
        {
            get { return pReadOnly; }
            set { pReadOnly = value; }
        }

        /// <summary>
        /// Gets the SQL database type of the associated value.
        /// </summary>
        /// <value>The SQL db type.</value>
        [XmlAttribute]
        [Browsable(false)]
        public virtual SqlDbType SqlDbType
        {
            get { return SqlDbType.Variant; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="TdoTypeBase<T>"/> is unique.
        /// </summary>
        /// <value><c>true</c> if unique; otherwise, <c>false</c>.</value>
        [XmlAttribute]
        [Browsable(false)]
        public bool Unique
        {
            get { return pUnique; }
            set { pUnique = value; }
        }

        /// <summary>
        /// Gets or sets the <see cref="Tdo.Common.Entities.TdoEntityBase"/> object that owns the object
        /// </summary>
        /// <value>The tdo entity.</value>
        /// <see cref="Tdo.Common.Entities.TdoEntityBase"/>
        [Browsable(false)]
        [XmlIgnore]
        public ITdoEntity TdoEntity
        {
            get { return pTdoEntity; }
            set { pTdoEntity = value; }
        }

        /// <summary>
        /// Gets or sets the object's (the associated data type's) value. This property is strongly typed.
        /// </summary>
        /// <value>The value.</value>
        [Browsable(false)]
        public T Value
        {
            get{return actualValue;}
            set
            {
                if (ReadOnly)
                    throw new InvalidOperationException("Field is read only");

                if (!beginEditInvoked)
                {
                    //invokes BeginEdit implicitly
                    BeginEdit();
                }

                actualValue = value;
                pModified = true;
            }
        }

        /// <summary>
        /// Gets a value, indicating whether the column has been modified.
        /// </summary>
        /// <value><c>true</c> if modified; otherwise, <c>false</c>.</value>
        [Browsable(false)]
        [XmlAttribute]
        public bool Modified
        {
            get { return pModified; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the column is
        /// a constant, mainly used for select statements
        /// </summary>
        /// <example>
        /// <code language="C#">
        /// <![CDATA[
        /// TdoInteger firstArgument = new TdoInteger();
        /// TdoInteger secondArgument = new TdoInteger();
        /// firstArgument.Value = 123;
        /// secondArgument.Value = 456;
        /// firstArgument.IsConstant = true;
        /// secondArgument.IsConstant = true;
        /// 
        /// TdoSqlExpression expr = firstArgument - secondArgument;
        /// Console.WriteLine(expr.Value); //shows -333
        ///]]>
        /// </code>
        /// </example>
        /// <value><c>true</c> if constant; otherwise, <c>false</c>.</value>
        [Browsable(false)]
        [XmlIgnore]
        public virtual bool IsConstant
        {
            get { return pIsConstant; }
            set { pIsConstant = value; }
        }


        #endregion //Properties

        #region Methods

        /// <summary>
        /// Transforms the <see cref="System.String"/> to a valid SQL variable name
        /// </summary>
        /// <param name="name">The name to transform.</param>
        /// <returns></returns>
        protected static string TransformToVariable(string name)
        {
            string variable = string.Empty;
            if (string.IsNullOrEmpty(name))
                return variable;

            char[] chars = name.ToCharArray();

            for (int i = 0; i < chars.Length; i++)
            {
                if ((chars[i] < 'a' || chars[i] > 'z') &&
                    (chars[i] < 'A' || chars[i] > 'Z') &&
                    (chars[i] < '0' || chars[i] > '9') &&
                     chars[i] != '_'
                   )
                {
                    variable += "_";
                }
                else
                {
                    variable += chars[i].ToString();
                }
            }

            if (variable.ToCharArray()[0] >= '0' && variable.ToCharArray()[0] <= '9')
            {
                variable = "_" + variable;
            }

            while (variable.Substring(variable.Length - 1, 1) == "_")
            {
                variable = variable.Substring(0, variable.Length - 1);
            }
            
            return variable;
        }

        /// <summary>
        /// Sets the alias <see cref="Caption"/>
        /// </summary>
        /// <param name="columnAlias">the alias the column name shall be replaced with.</param>
        /// <returns></returns>
        public ITdoType<T> Alias(string columnAlias)
        {
            pCaption = columnAlias;
            return this;
        }

        /// <summary>
        /// Begins the edit. Invoked by the <see cref="Tdo.Common.Entities.TdoEntityBase"/> object that owns the column.
        /// Enables editing the column's value. Value is not yet saved however.
        /// </summary>
        public virtual void BeginEdit()
        {
            if (ReadOnly)
                throw new InvalidOperationException("Field is read only");

            beginEditInvoked = true;
            pModified = false;
            oldValue = ClonedValue(true);
        }

        /// <summary>
        /// Ends the edit.
        /// It is obsolete to invoke this method. It is used internally by <see cref="Tdo.Common.Entities.TdoEntityBase"/> object,
        /// that owns this column.
        /// </summary>
        public virtual void EndEdit()
        {
            beginEditInvoked = false;
        }

        /// <summary>
        /// Stops editing the column. After invoking this method, the <see cref="Value"/> is switched to the original state 
        /// from when the <see cref="BeginEdit"/> was called. 
        /// </summary>
        public virtual void CancelEdit()
        {
            beginEditInvoked = false;
            actualValue = ClonedValue(false);
            pModified = false;
        }

        /// <summary>
        /// Returns a the <see cref="ColumnName"/> plus the <paramref name="suffix"/> when the column is <see cref="Modified"/>.
        /// </summary>
        /// <param name="suffix">The suffix.</param>
        /// <returns></returns>
        internal string NameIfModified(string suffix)
        {
            return pModified ? ColumnName + suffix : string.Empty;
        }

        /// <summary>
        /// Returns a the <see cref="ColumnName"/> plus the <paramref name="suffix"/> including <paramref name="prefix"/> when the column is <see cref="Modified"/>.
        /// </summary>
        /// <param name="prefix">The prefix.</param>
        /// <param name="suffix">The suffix.</param>
        /// <returns></returns>
        internal string NameIfModified(string prefix, string suffix)
        {
            return pModified ? prefix + pColumnNameForParameter + suffix : string.Empty;
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/>, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object"/> to compare with this instance.</param>
        /// <returns>
        /// 	<c>true</c> if the specified <see cref="System.Object"/> is equal to this instance; otherwise, <c>false</c>.
        ///	</returns>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        ///	</returns>
        public virtual string ToString()
        {
            return Value.ToString();
        }

        /// <summary>
        /// Clones the value that've been just set. This value can be changed and the original value is stored separately.
        /// This is not same as cloning (aka creating a new but equal object) of the entire object. Only cloning the values.
        /// </summary>
        /// <returns></returns>
        public T ClonedValue()
        {
            return ClonedValue(true);
        }

        /// <summary>
        /// Indicates whether this instance is <see cref="System.DBNull"/> value
        /// </summary>
        /// <value><c>true</c> if this instance is null; otherwise, <c>false</c>.</value>
        [Browsable(false)]
        public bool IsNull
        {
            get { return Value.IsNull; }
        }
        #endregion //Methods
        #region Static stuff

        /// <summary>
        /// A static method that gives you the SQL string castom for the colum column. Similar to <see cref="TdoTypeBase<T>|Caption"/> property
        /// </summary>
        /// <param name="column">The column.</param>
        /// <returns></returns>
        public static string ColumnOrValue(ITdoColumn column)
        {
            if (column.IsConstant)
                return column.ObjectValue.ToString();
            else
                return (!string.IsNullOrEmpty(column.TdoEntity.EntityName) ? column.TdoEntity.EntityName + "." : string.Empty) + column.ColumnName + (!string.IsNullOrEmpty(column.Caption) ? " as [" + column.Caption + "] " : string.Empty);
        }

        #endregion Static stuff

        #region IComponent implementations

        /// <summary>
        /// Occurs when the component is disposed by a call to the
        /// <see cref="M:System.ComponentModel.IComponent.Dispose"/> method.
        /// </summary>
        public event EventHandler Disposed;
        /// <summary>
        /// Gets or sets the <see cref="ISite"/> associated with the <see cref="T:System.ComponentModel.IComponent"/>.
        /// </summary>
        /// <value>The <see cref="ISite"/> object that binds the component to the owning component, if any, in the container.</value>
        /// <returns>The <see cref="ISite"/> associated with the component; or null, if the component does not have a site.
        /// </returns>
        [XmlIgnore]
        public ISite Site
        {
            get { return iSite; }
            set { iSite = value; }
        }
        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            if (Disposed != null)
                Disposed(this, EventArgs.Empty);

            GC.SuppressFinalize(this);
        }
        #endregion // IComponent implementations

    }
    #endregion //TdoTypeBase

}
