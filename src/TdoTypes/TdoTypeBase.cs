/*
 * Provides the generic base for typed SQL column wrappers. It holds the current SqlTypes value, a
 * snapshot for rolling back an edit, a modified flag and column metadata such as name, caption,
 * nullability and auto-increment settings. Writing through Value opens an edit on first use, and
 * the subclass's ClonedValue snapshots the prior value so CancelEdit can restore it; EndEdit only
 * closes the edit. Setting ColumnName also derives the parameter name used in SQL statements.
 * NameIfModified and ColumnOrValue turn the column state into SQL text fragments, and the
 * IComponent members let instances sit on a design surface.
 */
using System;
using System.Data.SqlTypes;
using Tdo.Common.Entities;
using System.Xml.Serialization;
using Tdo.Common.TdoSqlExpressionDom;
using System.Data;
using System.ComponentModel;

namespace Tdo.Common.TdoTypes
{

	#region TDO Base Type: TdoTypeBase

	/// <summary>
	/// Base class for all TDO types.
	/// TDO types are similar to the .NET framework SQL Types.  They are however specific to the
	/// TDO framework.
	/// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/cpref/html/cpref_start.asp
	/// </summary>
	[Serializable]
	[Browsable(false)]
	[System.ComponentModel.DesignTimeVisible(false)]
	[CLSCompliant(true)]
	public abstract class TdoTypeBase<T> : IComponent, ITdoType<T>, ITdoColumn, ITdoClonableValue<T>, INullable where T : INullable, IXmlSerializable, new()
	{
		/// <summary>
		/// Internal reference to the site on which this component is placed on.
		/// </summary>
		[NonSerialized]
		ISite iSite; // ISite reference.

		/// <summary>
		/// Tells if the BeginEdit function has already have been invoked.
		/// </summary>
		protected bool beginEditInvoked;

		/// <summary>
		/// Internal variable where the value is stored.
		/// </summary>
		protected T actualValue; // Internal variable where the value is stored.

		/// <summary>
		/// Use with edit mode.  Contains the old value.
		/// </summary>
		protected T oldValue; // Contains the old value.

		/// <summary>
		/// Reference ITdoEntity for this type.
		/// </summary>
		protected ITdoEntity pTdoEntity; // Reference ITdoEntity for this type.

		/// <summary>
		/// Tells if this type has been modified since its instantiation.
		/// </summary>
		protected internal bool pModified; // Tells if this type has been modified since its instantiation.

		/// <summary>
		/// Tells if this type can receive a NULL value.
		/// </summary>
		protected bool pAllowDBNull; // Tells if this type can receive a NULL value.

		/// <summary>
		/// Tells if this type is a autoincrement field.  Auto increment fields are only allowed
		/// for integer fields.
		/// </summary>
		protected bool pAutoIncrement; // Tells if this type is a autoincrement field.  Auto increment fields are only allowed for integer fields.

		/// <summary>
		/// Tells the starting value for the increment.  Only valid for integer fields.
		/// </summary>
		protected long pAutoIncrementSeed; // Tells the starting value for the increment.  Only valid for integer fields.

		/// <summary>
		/// Tells the incremental value for the autoincrement fields. Only valid for integer fields.
		/// </summary>
		protected long pAutoIncrementStep; // Tells the incremental value for the autoincrement fields.  Only valid for integer fields.

		/// <summary>
		/// Internal variable for storing the caption.
		/// </summary>
		protected string pCaption; // Internal variable for storing the caption.

		/// <summary>
		/// Internal variable for storing the column name.
		/// </summary>
		protected string pColumnName; // Internal variable for storing the column name.

		/// <summary>
		/// Tells the column name for when used in parameter or varaible definition.
		/// </summary>
		protected internal string pColumnNameForParameter; // Tells the column name for when used in parameter or varaible definition.

		/// <summary>
		/// Tells what the maximum length this field can contain.
		/// </summary>
		protected int pMaxLength; // Tells what the maximum length this field can contain.

		/// <summary>
		/// Tells if this TDO type is read only.
		/// </summary>
		protected bool pReadOnly; // Tells if this TDO type is read only.

		/// <summary>
		/// Tells if this TDO type has unique value.
		/// </summary>
		protected bool pUnique; // Tells if this TDO type has unique value.

		/// <summary>
		/// IsConstant.
		/// </summary>
		protected bool pIsConstant;

		/// <summary>
		/// When implemented, returns the value casted as an object
		/// </summary>
		[Browsable(false)]
		[XmlIgnore]
		public abstract object ObjectValue { get; set; }

		/// <summary>
		/// When implemented, creates a clone of the reference type and returns it.
		/// </summary>
		/// <returns>Cloned version of the this object instance.</returns>
		public abstract ITdoType<T> Clone();

		/// <summary>
		/// When implemented, creates a clone of the value of this type and returns it.
		/// </summary>
		/// <returns>Cloned version of the this object instance.</returns>
		internal abstract T ClonedValue(bool actualValue);

		/// <summary>
		/// Initializes a new instance ofthe <see cref="TdoTypeBase"/> class.
		/// This constructor sets all necessary members to their dfault value
		/// and creates a new ITdoEntity reference.
		/// </summary>
		protected TdoTypeBase()
		{
			// Defaults are nullable, no auto-increment, empty names and MaxLength -1, which the
			// MaxLength property documents as a length adequate for the type. A fresh
			// TdoEntityBase is also created, so an instance built only by this constructor has an
			// entity to read EntityName from.
			this.pAllowDBNull = true;
			this.pAutoIncrement = false;
			this.pAutoIncrementSeed = 0;
			this.pAutoIncrementStep = 0;
			this.pColumnName = string.Empty;
			this.pCaption = string.Empty;
			this.pColumnNameForParameter = string.Empty;
			this.pMaxLength = -1;
			this.TdoEntity = new Tdo.Common.Entities.TdoEntityBase();
			this.pModified = false;
			this.pReadOnly = false;
			this.pUnique = false;
			this.pIsConstant = false;
			this.beginEditInvoked = false;
		}

		/// <summary>
		/// Initializes a new instance ofthe <see cref="TdoTypeBase"/> class.
		/// Uses the parameters to define the instance.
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
		protected TdoTypeBase(bool allowDBNull, bool autoIncrement, long autoIncrementSeed, long autoIncrementStep, string caption, string columnName, int maxLength, bool readOnly, bool unique, ITdoEntity tdoEntity) : this()
		{
			// Runs after the parameterless constructor, so any field not passed here keeps its
			// default. The tdoEntity argument replaces the TdoEntityBase created there, even when
			// the argument is null.
			this.pAllowDBNull = allowDBNull;
			this.pAutoIncrement = autoIncrement;
			this.pAutoIncrementSeed = autoIncrementSeed;
			this.pAutoIncrementStep = autoIncrementStep;
			this.pCaption = caption;
			// Assigned through the property rather than the field so pColumnNameForParameter is
			// derived as well. The caption, by contrast, goes straight to its field.
			this.ColumnName = columnName;
			this.pMaxLength = maxLength;
			this.pReadOnly = readOnly;
			this.pUnique = unique;
			this.pModified = false;
			this.pTdoEntity = tdoEntity;
			this.pIsConstant = false;
		}

		#region Properties

		/// <summary>
		/// Tells if the user can fill this TDO type with values.
		/// </summary>
		[Browsable(false)]
		[XmlAttribute]
		public bool AllowDBNull
		{
			set { this.pAllowDBNull = value; }
			get { return this.pAllowDBNull; }
		}

		/// <summary>
		/// If set to anything other than '0', indicates that the column is a auto incrementing column.
		/// Autoincrementing columns are only applicable to integer type columns.
		/// </summary>
		[Browsable(false)]
		[XmlAttribute]
		public bool AutoIncrement
		{
			set { this.pAutoIncrement = value; }
			get { return this.pAutoIncrement; }
		}

		/// <summary>
		/// If set to a value other than 0, indicates the starting value for the autoincrement column.
		/// Only applicable to integer type columns.
		/// </summary>
		[Browsable(false)]
		[XmlAttribute]
		public long AutoIncrementSeed
		{
			set { this.pAutoIncrementSeed = value; }
			get { return this.pAutoIncrementSeed; }
		}

		/// <summary>
		/// If set to a value other than 0, indicates the incremental value for the autoincrement column.
		/// Only applicable to integer type columns.
		/// </summary>
		[XmlAttribute]
		[Browsable(false)]
		public long AutoIncrementStep
		{
			set { this.pAutoIncrementStep = value; }
			get { return this.pAutoIncrementStep; }
		}

		/// <summary>
		/// Personalized caption data.  Only valid for field definition.  This data is ignored when the field
		/// comes back from the SQL results.
		/// </summary>
		[Browsable(false)]
		[XmlAttribute]
		public string Caption
		{
			set { this.pCaption = value; }
			get { return this.pCaption; }
		}

		/// <summary>
		/// Tells what the column name is for the field definition.
		/// </summary>
		[XmlAttribute]
		[Browsable(false)]
		public string ColumnName
		{
			set 
			{ 
				this.pColumnName = value;
				// Brackets are stripped before the name is transformed: "[Unit Price]" becomes
				// "Unit Price", then "Unit_Price", giving "@Unit_Price". The value must not be
				// null, because Replace is called on it.
				this.pColumnNameForParameter = "@" + TransformToVariable(this.pColumnName.Replace("[", "").Replace("]", ""));
			}
			get { return this.pColumnName; }
		}

		/// <summary>
		/// Sets the prefix to the column name (Use to support mulptiple level queries).
		/// </summary>
		[Browsable(false)]
		string Tdo.Common.TdoTypes.ITdoColumn.ColumnNameForParameter
		{
			// Lets callers replace the derived parameter name, for instance to add a prefix. The
			// next ColumnName assignment overwrites it again.
			set { this.pColumnNameForParameter = value; }
			get { return this.pColumnNameForParameter; }
		}

		/// <summary>
		/// Tells the maximum length of data.  Only valid for char and other string type.  Specify -1 for a
		/// maximum length adequate for .NET framework and numeric fields.
		/// </summary>
		[Browsable(false)]
		[XmlAttribute]
		public int MaxLength
		{
			set { this.pMaxLength = value; }
			get { return this.pMaxLength; }
		}

		/// <summary>
		/// Tells if this field is read only (no data will be sent to the database)
		/// </summary>
		[Browsable(false)]
		[XmlAttribute]
		public bool ReadOnly
		{
			set { this.pReadOnly = value; }
			get { return this.pReadOnly; }
		}

		/// <summary>
		/// When implemented, tells what the type is.
		/// </summary>
		[XmlAttribute]
		[Browsable(false)]
		public virtual SqlDbType SqlDbType { get { return SqlDbType.Variant; } }

		/// <summary>
		/// Tells if this field needs to contain a unique value
		/// </summary>
		[XmlAttribute]
		[Browsable(false)]
		public bool Unique
		{
			set { this.pUnique = value; }
			get { return this.pUnique; }
		}

		/// <summary>
		/// Gets the ITdoEntity associated with this TDO type.
		/// </summary>
		[Browsable(false)]
		[XmlIgnore]
		public ITdoEntity TdoEntity
		{
			set { this.pTdoEntity = value; }
			get { return this.pTdoEntity; }
		}

		/// <summary>
		/// Gets or set the value associated with this TDO type.
		/// </summary>
		[Browsable(false)]
		public T Value
		{
			get { return actualValue; }
			set
			{
				// Read-only columns reject the write before any edit state changes.
				if (ReadOnly)
					throw new InvalidOperationException("Field is read only");
				// The first write outside an edit opens one, so BeginEdit snapshots the value
				// being replaced into oldValue and CancelEdit can bring it back. Later writes in
				// the same edit keep that first snapshot.
				if (!beginEditInvoked)
					BeginEdit();
				actualValue = value;
				// Set after BeginEdit because BeginEdit clears the flag.
				pModified = true;
			}
		}

		/// <summary>
		/// Gets whether or not this TDO type has been modified.
		/// </summary>
		[Browsable(false)]
		[XmlAttribute]
		public bool Modified
		{
			get { return pModified; }
		}

		/// <summary>
		/// Tells whether or not this TDO type is a constant.  This property will be set by the framework
		/// once it is passed to a Select, Update or Insert clause.  The default value is false.
		/// </summary>
		[XmlIgnore]
		[Browsable(false)]
		public virtual bool IsConstant
		{
			set { this.pIsConstant = value; }
			get { return this.pIsConstant; }
		}

		#endregion Properties

		#region Support Operational Methods

		/// <summary>
		/// Converts a variable name to a .NET compliant name.
		/// </summary>
		/// <param name="name">Name to transform.</param>
		/// <returns>The transformed name.</returns>
		protected static string TransformToVariable(string name)
		{
			// Builds the name one character at a time: ASCII letters, digits and underscore are
			// kept, and any other character becomes an underscore.
			string resultName = string.Empty;
			if (string.IsNullOrEmpty(name))
			{
				return resultName;
			}
			char[] chars = name.ToCharArray();
			for (int i = 0; i < chars.Length; i++)
			{
				if (!(((chars[i] >= 'a') && (chars[i] <= 'z')) || ((chars[i] >= 'A') && (chars[i] <= 'Z')) || ((chars[i] >= '0') && (chars[i] <= '9')) || (chars[i] == '_')))
				{
					resultName += "_";
				}
				else
				{
					resultName += chars[i].ToString();
				}
			}
			// A leading digit gets an underscore prefix, e.g. "2nd col" becomes "2nd_col" and then
			// "_2nd_col".
			if ((resultName.ToCharArray()[0] >= '0') && (resultName.ToCharArray()[0] <= '9'))
			{
				resultName = "_" + resultName;
			}
			// Trailing underscores are trimmed, e.g. "Total %" becomes "Total__" and then "Total".
			while (resultName.Substring(resultName.Length - 1, 1) == "_")
			{
				resultName = resultName.Substring(0, resultName.Length - 1);
			}
			return resultName;
		}

		#endregion Support Operational Methods

		#region Data Set like interfaces

		/// <summary>
		/// Defines an alias for the column.  It is the equivalent to the calling the
		/// Caption property.
		/// </summary>
		/// <param name="columnAlias">Column alias to be used</param>
		/// <returns>Returns the instance of this class.</returns>
		public ITdoType<T> Alias(string columnAlias)
		{
			// Overwrites Caption, which ColumnOrValue renders as "as [alias]", and returns this so
			// the call can be chained.
			this.pCaption = columnAlias;
			return this;
		}

		/// <summary>
		/// Allows the user to edit a value.
		/// </summary>
		public virtual void BeginEdit()
		{
			// Clears pModified and snapshots the current value. Calling it again during an edit
			// replaces the snapshot with the value at that moment.
			if (ReadOnly)
				throw new InvalidOperationException("Field is read only");
			this.beginEditInvoked = true;
			this.pModified = false;
			oldValue = this.ClonedValue(true);
		}

		/// <summary>
		/// Close the edit mode.  Causes the modify mode to be set to false.
		/// </summary>
		public virtual void EndEdit()
		{
			// Only leaves edit mode: the value and the modified flag are kept, and the next Value
			// write takes a new snapshot.
			this.beginEditInvoked = false;
		}

		/// <summary>
		/// Causes the edit mode to be closed.  Resets the value to the state value.
		/// </summary>
		public virtual void CancelEdit()
		{
			this.beginEditInvoked = false;
			// Restores a clone of the snapshot taken by the last BeginEdit and clears the modified
			// flag.
			this.actualValue = this.ClonedValue(false);
			this.pModified = false;
		}
		#endregion Data Set like interfaces

		#region Class Modified Friend functions

		internal string NameIfModified(string suffix)
		{
			// Unmodified columns yield an empty string, so only changed columns contribute to a
			// list. This overload uses the column name, e.g. "Price" with suffix ", " gives
			// "Price, ".
			if (pModified == false)
				return string.Empty;
			return ColumnName + suffix;
		}

		internal string NameIfModified(string prefix, string suffix)
		{
			if (pModified == false)
				return string.Empty;
			// Uses the derived parameter name instead, e.g. column "[Unit Price]" with an empty
			// prefix and suffix ", " gives "@Unit_Price, ".
			return prefix + this.pColumnNameForParameter + suffix;
		}

		#endregion Class Modified Friend functions

		#region Overloads

		/// <summary>
		/// Indicates whether this instance and a specified object are equal.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns>True, if both are considered equal; false otherwise.</returns>
		public override bool Equals(object obj)
		{
			// Defers to object, so equality and hashing stay reference-based even though
			// subclasses overload == to build SQL expressions.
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

		/// <summary>
		/// Returns a String that represents the current object. 
		/// </summary>
		/// <returns>String that represents the current object.</returns>
		public virtual string ToString()
		{
			// Relies on the wrapped SqlTypes value's own text form.
			return Value.ToString();
		}

		public T ClonedValue()
		{
			// Returns a clone of the current value, not of the edit snapshot.
			return ClonedValue(true);
		}

		#endregion Overloads

		#region INullable members

		/// <summary>
		/// Used by interface INullable to tell whether or not the actual value associated with the
		/// underlying value type is Null.
		/// </summary>
		[Browsable(false)]
		public bool IsNull
		{
			// The null state comes from the wrapped SqlTypes value, not from AllowDBNull.
			get { return this.Value.IsNull; }
		}

		#endregion

		#region Static methods

		public static string ColumnOrValue(ITdoColumn column)
		{
			// A constant column is rendered as its value's text. Otherwise the column name is
			// qualified by the entity name when one is set and followed by an alias when Caption
			// is set. For example, entity "Orders", column "Price" and caption "P" give
			// "Orders.Price as [P] ", trailing space included.
			if (column.IsConstant)
				return column.ObjectValue.ToString();
			return (!string.IsNullOrEmpty(column.TdoEntity.EntityName) ? column.TdoEntity.EntityName + "." : string.Empty)
				+ column.ColumnName
				+ (!string.IsNullOrEmpty(column.Caption) ? " as [" + column.Caption + "] " : string.Empty);
		}
		#endregion Static methods

		#region Implementation of IComponent

		/// <summary>
		/// Event arised when component is dispyaced.
		/// </summary>
		public event EventHandler Disposed;

		/// <summary>
		/// Gets or sets the ISite reference
		/// </summary>
		[XmlIgnore]
		public ISite Site
		{
			get { return this.iSite; }
			set { this.iSite = value; }
		}

		/// <summary>
		/// Performs the freeing, releasing, or resetting of resources.
		/// This method is used to invoke the Disposed event.
		/// </summary>
		public void Dispose()
		{
			// Raises Disposed only when handlers are attached, then suppresses finalization.
			if (Disposed != null)
				Disposed(this, System.EventArgs.Empty);
			GC.SuppressFinalize(this);
		}

		#endregion
	}

	#endregion TDO Base Type: TdoTypeBase

}
