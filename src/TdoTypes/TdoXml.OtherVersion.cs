using System;
using System.Text;
using System.Data.SqlTypes;
using System.Data;
using System.Xml;
using Tdo.Common.TdoTypes;
using Tdo.Common.Entities;
using Tdo.Common.TdoSqlExpressionDom;
using System.Xml.Serialization;


namespace Tdo.Common.TdoTypes
{
    /// <summary>
    /// Serialzable Sql xmi type
    /// </summary>
    [Serializable()]
    [System.CLSCompliant(true)]
    public sealed class TdoXml : TdoTypeBase<SqlXml>, ITdoColumn, INullable
    {
        /// <summary>
        /// Convert the given xml fragment to a sqlxml
        /// </summary>
        /// <param name="xmlFragment"></param>
        /// <returns></returns>
        public static SqlXml ToSqlXml(string xmlFragment)
        {
            XmlReader xmlReader = XmlReader.Create(new System.IO.StringReader(xmlFragment));
            return new SqlXml(xmlReader);
        }


        /// <summary>
        /// Creates a constant with Null as the value.
        /// </summary>
        public TdoXml()
        {
            this.actualValue = SqlXml.Null;
        }

        /// <summary>
        /// Creates a TdoXml from a SqlXml value
        /// </summary>
        /// <param name="value"></param>
        /// <param name="columnAlias">Column alias</param>
        public TdoXml(SqlXml value, string columnAlias)
        {
            this.Caption = this.ColumnName = columnAlias;
            this.actualValue = value;
            this.IsConstant = true;
        }

        /// <summary>
        /// Creates a TdoXml from a XmlReader
        /// </summary>
        /// <param name="xmlReader"></param>
        /// <param name="columnAlias">Column alias</param>
        public TdoXml(XmlReader xmlReader, string columnAlias)
        {
            this.actualValue = new SqlXml(xmlReader);
            this.Caption = this.ColumnName = columnAlias;
            this.IsConstant = true;
        }

        /// <summary>
        /// Creates a TdoXml from a stream
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="columnAlias">Column alias</param>
        public TdoXml(System.IO.Stream stream, string columnAlias)
        {
            this.actualValue = new SqlXml(stream);
            this.Caption = this.ColumnName = columnAlias;
            this.IsConstant = true;
        }

        /// <summary>
        /// Creates a TdoXml from an xml fragment with the specified conformance level
        /// </summary>
        /// <param name="xmlFragment"></param>
        /// <param name="conformanceLevel"></param>
        /// <param name="columnAlias">Column alias</param>
        public TdoXml(string xmlFragment, ConformanceLevel conformanceLevel, string columnAlias)
        {
            XmlReader xmlReader = null;
            XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
            xmlReaderSettings.ConformanceLevel = conformanceLevel;
            xmlReader = XmlReader.Create(new System.IO.StringReader(xmlFragment), xmlReaderSettings);
            this.actualValue = new SqlXml(xmlReader);
            this.Caption = this.ColumnName = columnAlias;
            this.IsConstant = true;
        }

        /// <summary>
        /// Creates a TdoXml from an XmlDocument
        /// </summary>
        /// <param name="xmlDocument"></param>
        /// <param name="columnAlias">Column alias</param>
        public TdoXml(XmlDocument xmlDocument, string columnAlias)
            : this(xmlDocument.OuterXml, ConformanceLevel.Document, columnAlias)
        {
        }

        /// <summary>
        /// Creates a TdoXml from an XmlNodeList
        /// </summary>
        /// <param name="xmlNodeList"></param>
        /// <param name="columnAlias">Column alias</param>
        public TdoXml(XmlNodeList xmlNodeList, string columnAlias)
        {
            StringBuilder value = new StringBuilder();
            foreach (object tmpNode in xmlNodeList)
            {
                XmlNode node = tmpNode as XmlNode;
                value = value.Append(node.OuterXml);
            }
            this.actualValue = new TdoXml(value.ToString(), ConformanceLevel.Fragment, string.Empty).Value;
            this.Caption = this.ColumnName = columnAlias;
            this.IsConstant = true;
        }

        /// <summary>
        /// Creates a TdoXml from an XmlNode
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="columnAlias">Column alias</param>
        public TdoXml(XmlNode xmlNode, string columnAlias)
            : this(xmlNode.OuterXml, ConformanceLevel.Fragment, columnAlias)
        {
        }

        /// <summary>
        /// Creates a TdoXml type with the specified parameters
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
        public TdoXml(bool allowDBNull, bool autoIncrement, long autoIncrementSeed, long autoIncrementStep,
            string caption, string columnName, int maxLength, bool readOnly, bool unique, ITdoEntity tdoEntity)
            :base(allowDBNull, autoIncrement, autoIncrementSeed, autoIncrementStep, caption,
                   columnName, maxLength, readOnly, unique, tdoEntity)
        {
            this.actualValue = SqlXml.Null;
        }

        /// <summary>
        /// Gets/Sets the value of this column as an object
        /// </summary>
        [XmlIgnore()]
        public override object ObjectValue
        {
            get{return actualValue;}
            set
            {
                if (value == null || value == System.DBNull.Value || value == SqlXml.Null)
                {
                    actualValue = SqlXml.Null;
                }
                if (value as string != null)
                {
                    actualValue = new TdoXml((string)value, ConformanceLevel.Auto, string.Empty).Value;
                }
                else if (value as SqlXml != null)
                {
                    actualValue = ClonedValue((SqlXml)value);
                }
                pModified = !this.ReadOnly;
            }
        }

        /// <summary>
        /// Gets the sql data type of this column
        /// </summary>
        [XmlAttribute()]
        public override SqlDbType SqlDbType
        {
            get{return SqlDbType.Xml;}
        }


        /// <summary>
        /// Indicates whether the specified object is "equl to" this object by comparing the this.Value property
        /// to the specified object
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        /// <summary>
        /// Get the hash code which is the this.Value hash code
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Clone the specified actual or old value based on the actualValue parameter
        /// </summary>
        /// <param name="actualValue"></param>
        /// <returns></returns>
        internal override SqlXml ClonedValue(bool actualValue)
        {
            return (actualValue) ? TdoXml.ClonedValue(this.actualValue) : TdoXml.ClonedValue(this.oldValue);
        }


        /// <summary>
        /// Clones the toClone parameter into a new independent SqlXml
        /// </summary>
        /// <param name="toClone"></param>
        /// <returns></returns>
        public static SqlXml ClonedValue(SqlXml toClone)
        {
            SqlXml retVal;
            if (toClone.IsNull)
            {
                retVal = SqlXml.Null;
            }
            else
            {
                retVal = new TdoXml(toClone.Value, ConformanceLevel.Auto, string.Empty).Value;
            }
            return retVal;
        }

        /// <summary>
        /// Clone this object
        /// </summary>
        /// <returns></returns>
        public override ITdoType<SqlXml> Clone()
        {
            TdoXml retVal = new TdoXml(this.pAllowDBNull, this.pAutoIncrement, this.pAutoIncrementSeed,this.pAutoIncrementStep,
                this.pCaption, this.pColumnName, this.pMaxLength, this.pReadOnly, this.pUnique, this.pTdoEntity);
            retVal.Value = this.ClonedValue();
            return retVal;
        }

        /// <summary>
        /// Calls ToString on the SqlXml value
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return this.Value.IsNull ? "Null" : this.Value.Value;
        }


        /// <summary>
        /// Returns the Xml nodes that this xml type contains.
        /// </summary>
        /// <returns></returns>
        public XmlNode[] GetXmlNodes()
        {
            if (this.Value == null || this.Value.IsNull) return null;

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml("<TdoRoot>" + this.Value.Value + "</TdoRoot>");

            XmlNode[] xmlNodes = new XmlNode[xmlDoc.ChildNodes[0].ChildNodes.Count];
            for (int i = 0; i < xmlDoc.ChildNodes[0].ChildNodes.Count; i++)
            {
                xmlNodes[i] = xmlDoc.ChildNodes[0].ChildNodes[i];
            }

            return xmlNodes;
        }


        /// <summary>
        /// Returns the xml document of this xml type
        /// </summary>
        /// <returns></returns>
        public XmlDocument GetXmlDocument()
        {
            if (this.Value == null || this.Value.IsNull) return null;


            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            try
            {
                doc.LoadXml(this.Value.Value);
            }
            catch (XmlException)
            {
            }
            return doc;
        }


        #region Overloaded operators
        /// <summary>
        /// Constructs an equality comparison with a string
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator ==(TdoXml left, string right)
        {
            return new TdoSqlExpression(left, SqlOperator.Equal, right);
        }

        /// <summary>
        /// Constructs an equality comparison
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator ==(TdoXml left, ITdoType<SqlXml> right)
        {
            return new TdoSqlExpression(left, SqlOperator.Equal, right);
        }

        /// <summary>
        /// Constructs an equality comparison with a null value
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator ==(TdoXml left, System.DBNull right)
        {
            return new TdoSqlExpression(left, SqlOperator.Equal, right);
        }

        /// <summary>
        /// Constructs a non equality comparison
        /// </summary>
        /// <param name="right"></param>
        /// <param name="left"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator !=(TdoXml left, ITdoType<SqlXml> right)
        {
            return new TdoSqlExpression(left, SqlOperator.NotEqual, right);
        }

        /// <summary>
        /// Constructs a non equality comparison with a string
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator !=(TdoXml left, string right)
        {
            return new TdoSqlExpression(left, SqlOperator.NotEqual, right);
        }

        /// <summary>
        /// Constructs a non equality comparison with a null value
        /// </summary>
        /// <param name="right"></param>
        /// <param name="left"></param>
        /// <returns></returns>
        public static TdoSqlExpression operator !=(TdoXml left, System.DBNull right)
        {
            return new TdoSqlExpression(left, SqlOperator.NotEqual, right);
        }


        #endregion//Overloaded operators
    }
}
