/*
 * Holds one SQL Server xml column value as a SqlXml inside the shared TdoTypeBase container, and
 * turns comparisons on it into query expressions. Constructors that take an alias build constants
 * from strings, readers, streams, documents or nodes. The document, node and node-list forms route
 * through the string constructor, which parses with fragment conformance so several top-level
 * nodes are allowed. Copies are made by re-parsing the value's text, both in Clone and for SqlXml
 * values assigned through ObjectValue. GetXmlNodes and GetXmlDocument turn the stored text back
 * into DOM objects, and the operators return TdoSqlExpression objects rather than booleans.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Text;
using System.Data.SqlTypes;
using System.IO;
using System.Data;
using Tdo.Common.TdoSqlExpressionDom;
using Tdo.Common.Entities;

namespace Tdo.Common.TdoTypes
{
	/// <summary>
	/// Xml Data container. Represents Tdo.OPF TdoXml data type.
	/// <para>Extends TdoTypeBase&lt;SqlXml&gt;, implementing ITdoColumn and INullable.</para>
	/// </summary>
	[Serializable()]
	[System.CLSCompliant(true)]
	public sealed class TdoXml : TdoTypeBase<SqlXml>, ITdoColumn
	{
		#region Static helper method

		/// <summary>
		/// Converts a string holding a valid xml fragment into a SqlXml instance, that can be assigned directly to a TdoXml instance Value property.
		/// <para>Will throw an exception if the xmlFragment is not a valid XML fragment.</para>
		/// </summary>
		/// <param name="xmlFragment"></param>
		/// <returns></returns>
		public static SqlXml ToSqlXml(string xmlFragment)
		{
			// Default reader settings mean document conformance, so unlike the string constructor
			// further down, text with several top-level elements such as "<a/><b/>" is not
			// accepted here.
			return new SqlXml(XmlReader.Create(new StringReader(xmlFragment)));
		}

		#endregion

		#region Constructors
		/// <summary>
		/// Constructor. Sets the internal SqlXml to SqlXml.Null.
		/// <para>The ColumnName and Caption properties are set to String.Empty.</para>
		/// </summary>
		public TdoXml()
		{
			// A new non-constant column starts out Null, not as an empty XML document.
			actualValue = System.Data.SqlTypes.SqlXml.Null;
		}

		/// <summary>
		/// Constructor.
		/// <para>The ColumnName and Caption properties are set to the columnAlias parameter.</para>
		/// <para>IsConstant is set to true, indicating that the TdoXml instance must be treated as a constant in SQL statements.</para>
		/// </summary>
		/// <param name="value"></param>
		/// <param name="columnAlias"></param>
		public TdoXml(SqlXml value, string columnAlias)
		{
			// The SqlXml is stored as passed, with no copy, so this instance and the caller hold
			// the same object.
			this.Caption = this.ColumnName = columnAlias;
			actualValue = value;
			this.IsConstant = true;
		}

		/// <summary>
		/// Constructor.
		/// <para>The ColumnName and Caption properties are set to the columnAlias parameter.</para>
		/// <para>IsConstant is set to true, indicating that the TdoXml instance must be treated as a constant in SQL statements.</para>
		/// </summary>
		/// <param name="value"></param>
		/// <param name="columnAlias"></param>
		public TdoXml(XmlReader xmlReader, string columnAlias)
		{
			// Unlike the string constructor, the caller's reader settings govern parsing here, so
			// its conformance level is whatever the caller configured.
			this.actualValue = new SqlXml(xmlReader);
			this.Caption = this.ColumnName = columnAlias;
			this.IsConstant = true;
		}

		/// <summary>
		/// Constructor.
		/// <para>The ColumnName and Caption properties are set to the columnAlias parameter.</para>
		/// <para>IsConstant is set to true, indicating that the TdoXml instance must be treated as a constant in SQL statements.</para>
		/// </summary>
		/// <param name="value"></param>
		/// <param name="columnAlias"></param>
		public TdoXml(Stream stream, string columnAlias)
		{
			// The stream goes straight to SqlXml, and no reader settings from this class apply to
			// it.
			this.actualValue = new SqlXml(stream);
			this.Caption = this.ColumnName = columnAlias;
			this.IsConstant = true;
		}

		/// <summary>
		/// Constructor.
		/// <para>The internal SqlXml is attempted to be constructed using an XmlReader, derived from the xmlFragment parameter and the ConformanceLevel parameter.</para>
		/// <para>The ColumnName and Caption properties are set to the columnAlias parameter.</para>
		/// <para>IsConstant is set to true, indicating that the TdoXml instance must be treated as a constant in SQL statements.</para>
		/// </summary>
		/// <param name="value"></param>
		/// <param name="columnAlias"></param>
		public TdoXml(string xmlFragment, ConformanceLevel conformanceLevel, string columnAlias)
		{
			XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();

			// The caller's conformance level is used: Fragment or Auto lets input with several
			// top-level elements or bare text parse, e.g. "<a/><b/>"; the string branch of
			// ObjectValue and the static ClonedValue also come through this constructor.
			xmlReaderSettings.ConformanceLevel = conformanceLevel;
			actualValue = new SqlXml(XmlReader.Create(new StringReader(xmlFragment), xmlReaderSettings));
			this.Caption = this.ColumnName = columnAlias;
			this.IsConstant = true;
		}

		/// <summary>
		/// Constructor.
		/// <para>The internal SqlXml is constructed by accessing the OuterXml property of the xmlDocument parameter, and then using the overloaded version.</para>
		/// <para>The ColumnName and Caption properties are set to the columnAlias parameter.</para>
		/// <para>IsConstant is set to true, indicating that the TdoXml instance must be treated as a constant in SQL statements.</para>
		/// </summary>
		/// <param name="value"></param>
		/// <param name="columnAlias"></param>
		public TdoXml(XmlDocument xmlDocument, string columnAlias)
			:
			this(xmlDocument.OuterXml, ConformanceLevel.Document, columnAlias)
		{
		}

		/// <summary>
		/// Constructor.
		/// <para>The internal SqlXml is constructed by concatenating the OuterXml properties of nodes in the xmlNodeList parameter, and then using the overloaded version.</para>
		/// <para>The ColumnName and Caption properties are set to the columnAlias parameter.</para>
		/// <para>IsConstant is set to true, indicating that the TdoXml instance must be treated as a constant in SQL statements.</para>
		/// </summary>
		/// <param name="value"></param>
		/// <param name="columnAlias"></param>
		public TdoXml(XmlNodeList xmlNodeList, string columnAlias)
		{
			StringBuilder sb = new StringBuilder();

			foreach (XmlNode xmlNode in xmlNodeList)
			{
				// Each node's OuterXml is appended in list order, e.g. nodes <a/> and <b/> give
				// "<a/><b/>"; an empty list gives an empty string.
				sb = sb.Append(xmlNode.OuterXml);
			}

			// A temporary TdoXml parses the joined text as a fragment and only its Value is kept;
			// its empty alias is discarded.
			this.actualValue = new TdoXml(sb.ToString(), System.Xml.ConformanceLevel.Fragment, string.Empty).Value;
			this.Caption = this.ColumnName = columnAlias;
			this.IsConstant = true;
		}

		/// <summary>
		/// Constructor.
		/// <para>The internal SqlXml is constructed by accessing the OuterXml property of the xmlNode parameter, and then using the overloaded version.</para>
		/// <para>The ColumnName and Caption properties are set to the columnAlias parameter.</para>
		/// <para>IsConstant is set to true, indicating that the TdoXml instance must be treated as a constant in SQL statements.</para>
		/// </summary>
		/// <param name="value"></param>
		/// <param name="columnAlias"></param>
		public TdoXml(XmlNode xmlNode, string columnAlias)
			:
			this(xmlNode.OuterXml, ConformanceLevel.Fragment, columnAlias)
		{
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
		public TdoXml(bool allowDBNull, bool autoIncrement, long autoIncrementSeed, long autoIncrementStep, string caption, string columnName, int maxLength, bool readOnly, bool unique, ITdoEntity tdoEntity)
			:
			base(allowDBNull, autoIncrement, autoIncrementSeed, autoIncrementStep, caption, columnName, maxLength, readOnly, unique, tdoEntity)
		{
			// Metadata comes from the base constructor and the value starts Null; Clone relies on
			// this and sets the value afterwards.
			actualValue = System.Data.SqlTypes.SqlXml.Null;
		}
		#endregion

		#region Properties

		/// <summary>
		/// Attempts to convert the supplied object into a TdoXml compatible data container. 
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
				if (value == null ||
					value == DBNull.Value ||
					value == System.Data.SqlTypes.SqlXml.Null)
				{
					actualValue = System.Data.SqlTypes.SqlXml.Null;
				}
				// A string is parsed as a fragment into a new SqlXml, so "<a/><b/>" is accepted as
				// well as a single element.
				if (value is string)
				{
					actualValue = new TdoXml((string)value, ConformanceLevel.Auto, string.Empty).Value;
					pModified = !ReadOnly;
					return;
				}
				// A SqlXml is copied through ClonedValue, so the column holds its own SqlXml
				// object rather than the caller's; a Null input stays Null.
				if (value is SqlXml)
				{
					actualValue = ClonedValue((SqlXml)value);
					pModified = !ReadOnly;
					return;
				}

				pModified = !ReadOnly;
			}
		}

		/// <summary>
		/// Gets the Sql type the TdoXml instance represents.
		/// <para> Returns SqlDbType.Xml.</para>
		/// <para>The Caption and ColumnName is used as column name and alias in case of TdoXml instance is used as a return column in a TdoSqlQuery.</para>
		/// </summary>
		[XmlAttribute()]
		public override SqlDbType SqlDbType
		{
			get { return SqlDbType.Xml; }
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

		internal override SqlXml ClonedValue(bool actualValue)
		{
			// false selects the previous value held in oldValue, true the current one; both are
			// copied through the static ClonedValue.
			if (!actualValue)
			{
				return ClonedValue(oldValue);
			}
			return ClonedValue(base.actualValue);
		}

		/// <summary>
		/// Static utility method (called from Clone method) used to clone a value of the type this instance represents in a field specific manner.
		/// </summary>
		public static SqlXml ClonedValue(SqlXml toClone)
		{
			SqlXml result = null;

			// A Null input gives SqlXml.Null without touching Value, which would throw on Null.
			if (toClone.IsNull)
			{
				result = System.Data.SqlTypes.SqlXml.Null;
			}
			else
			{
				// The text is re-parsed as a fragment into a new SqlXml, e.g. "<a>1</a>" yields a
				// separate object with the same text.
				result = new TdoXml(toClone.Value, ConformanceLevel.Auto, string.Empty).Value;
			}
			return result;
		}

		/// <summary>
		/// Clones the ITdoType instance.
		/// <para>Internally creates a new ITdoType instance, and sets all non-readonly properties equal to those in this instance. 
		/// <para>The new ITdoType instance will have IsDirty set to true and IsNew set to true.</para> 
		/// <para>The value of the new ITdoType instance will be set to the value of this instance, by using the static utility method ClonedValue(SqlXml ToClone)</para>
		/// </summary>
		public override ITdoType<SqlXml> Clone()
		{
			// The factory constructor copies every metadata field and leaves the value Null; the
			// value is copied separately afterwards.
			TdoXml result =
				new TdoXml(base.pAllowDBNull, base.pAutoIncrement, base.pAutoIncrementSeed, base.pAutoIncrementStep, base.pCaption, base.pColumnName, base.pMaxLength, base.pReadOnly, base.pUnique, base.pTdoEntity);

			result.Value = this.ClonedValue();
			return result;
		}

		/// <summary>
		/// Converts the Value.Value property(String) to a String.
		/// </summary>
		public override string ToString()
		{
			// Returns the raw XML text, or "Null" for a Null value as the other types print it.
			return base.Value.IsNull ? "Null" : base.Value.Value;
		}

		#endregion

		#region Xml manipulation methods

		/// <summary>
		/// Returns the XmlNode array held by the TdoXml instance. 
		/// </summary>
		/// <returns></returns>
		public XmlNode[] GetXmlNodes()
		{
			if (this.Value == null || this.Value == System.Data.SqlTypes.SqlXml.Null)
			{
				return null;
			}

			XmlDocument xmlDocument = new XmlDocument();
			// Wrapping the text in a TdoRoot element lets fragments with several top-level nodes
			// load as one document, e.g. "<a/><b/>" yields an array of two nodes, a and b. The
			// nodes belong to this temporary document, so adding them to another XmlDocument needs
			// ImportNode.
			xmlDocument.LoadXml("<TdoRoot>" + this.Value.Value + "</TdoRoot>");

			// Note that it is the childnodenodes of the TdoRoot element that is returned, not the TdoRoot element itself.
			XmlNode[] xmlNodes = new XmlNode[xmlDocument.ChildNodes[0].ChildNodes.Count];
			for (int i = 0; i < xmlDocument.ChildNodes[0].ChildNodes.Count; i++)
			{
				xmlNodes[i] = xmlDocument.ChildNodes[0].ChildNodes[i];
			}

			return xmlNodes;
		}

		/// <summary>
		/// Returns an XmlDocument representation of the Value property.
		/// </summary>
		/// <returns></returns>
		public XmlDocument GetXmlDocument()
		{
			if (this.Value == System.Data.SqlTypes.SqlXml.Null)
			{
				return null;
			}

			XmlDocument xmlDocument = new XmlDocument();
			// With no resolver, LoadXml does not fetch external resources such as a referenced
			// DTD.
			xmlDocument.XmlResolver = null;

			// Text that is not one well-formed document, such as "<a/><b/>", raises XmlException,
			// which is caught here; the document object is returned either way, so check
			// DocumentElement before use.
			try
			{
				xmlDocument.LoadXml(this.Value.Value);
			}
			catch (XmlException)
			{ }
			return xmlDocument;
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
		public static TdoSqlExpression operator ==(TdoXml left, string right)
		{
			// Builds rather than evaluates: the result is a TdoSqlExpression with this column on
			// the left and the string on the right, so it cannot be used as a bool in an if.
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
		public static TdoSqlExpression operator ==(TdoXml left, ITdoType<SqlXml> right)
		{
			// Compares against another xml-typed container, column or constant, giving an Equal
			// expression between the two.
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
		public static TdoSqlExpression operator ==(TdoXml left, DBNull right)
		{
			// DBNull.Value on the right gives an Equal expression whose right operand is DBNull.
			return new TdoSqlExpression(left, SqlOperator.Equal, right);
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
		public static TdoSqlExpression operator !=(TdoXml left, ITdoType<SqlXml> right)
		{
			// The != overloads mirror the == ones with NotEqual for the same three right-hand
			// types; this type declares no ordering, range or set operators.
			return new TdoSqlExpression(left, SqlOperator.NotEqual, right);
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
		public static TdoSqlExpression operator !=(TdoXml left, string right)
		{
			return new TdoSqlExpression(left, SqlOperator.NotEqual, right);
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
		public static TdoSqlExpression operator !=(TdoXml left, DBNull right)
		{
			return new TdoSqlExpression(left, SqlOperator.NotEqual, right);
		}
		#endregion

		#endregion
	}
}
