/*
 * Static helpers shared by the layer: a connection-string lookup, text builders that render a
 * column either as its constant value or as an optionally entity-qualified name, and XmlSerializer
 * wrappers that save and load entities and helpers. The column builders read ITdoColumn's
 * IsConstant, ObjectValue, TdoEntity, ColumnName and Caption, as containers such as TdoXml and
 * TdoInt32 set them. Each serializer call builds a new XmlSerializer for the generic type
 * argument. The file overloads open and close their own FileStream, while the stream, reader and
 * writer overloads leave closing to the caller.
 */
using System.Configuration;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.IO;
using Tdo.Common.Entities;
using Tdo.Common.Helper;
using Tdo.Common.TdoTypes;
using Tdo.Common.TdoSqlExpressionDom;

namespace Tdo.Common
{
    /// <summary>
    /// Various utility functions used by Tdo.OPF.
    /// </summary>
    static public class Utility
    {
        /// <summary>
        /// Returns the connection string specified by connectionStringName parameter. 
        /// </summary>
        /// <returns></returns>
        public static string ReadConnectionStringIfExists(string connectionStringName)
        {
            // A missing name gives an empty string rather than null; the indexer is looked up
            // twice, once to test and once to read.
            if (ConfigurationManager.ConnectionStrings[connectionStringName] != null)
            {
                return ConfigurationManager.ConnectionStrings[connectionStringName].ConnectionString;
            }
            return string.Empty;
        }

		public static string ColumnOrValue(ITdoColumn column)
		{
			// Constants, such as containers built with a value and an alias, render as their
			// value's ToString text with no quoting, e.g. a TdoInt32 constant 5 renders as "5".
			if (column.IsConstant)
			{
				return column.ObjectValue.ToString();
			}

			// Example: entity Orders, column Id and caption OrderId give "Orders.Id as [OrderId] "
			// with a trailing space; an empty entity name drops the prefix and an empty caption
			// drops the alias. TdoEntity must be set for non-constant columns, or reading
			// EntityName throws NullReferenceException.
			return 
				(!string.IsNullOrEmpty(column.TdoEntity.EntityName) ? column.TdoEntity.EntityName + "." : string.Empty) +
				 column.ColumnName +
				(!string.IsNullOrEmpty(column.Caption) ? " as [" + column.Caption + "] " : string.Empty);
		}

		public static string ColumnOrValueWithoutAlias(ITdoColumn column)
		{
			if (column.IsConstant)
			{
				return column.ObjectValue.ToString();
			}

			// Same prefixing as ColumnOrValue but with no alias, e.g. entity Orders and column Id
			// give "Orders.Id".
			return
				(!string.IsNullOrEmpty(column.TdoEntity.EntityName) ? column.TdoEntity.EntityName + "." : string.Empty) +
				 column.ColumnName;
		}



		/// <summary>
		/// Writes the TdoEntity instance to an XML file.
		/// </summary>
		/// <param name="tdoEntityToSerialize"></param>
		/// <param name="fileName"></param>
		public static void WriteTdoEntityXml<TdoEntityType>(TdoEntityType tdoEntityToSerialize, string fileName) where TdoEntityType : ITdoEntity
		{
			// FileMode.Create replaces an existing file; the using block closes it even if
			// serialization throws.
			using (FileStream fileStream = new FileStream(fileName, FileMode.Create))
			{
				WriteTdoEntityXml<TdoEntityType>(tdoEntityToSerialize, fileStream);
			}
		}

		/// <summary>
		/// Writes the TdoEntity instance to a Stream.
		/// </summary>
		/// <param name="tdoEntityToSerialize"></param>
		/// <param name="stream"></param>
		public static void WriteTdoEntityXml<TdoEntityType>(TdoEntityType tdoEntityToSerialize, Stream stream) where TdoEntityType : ITdoEntity
		{
			// The serializer is built for TdoEntityType, the type argument, not the object's
			// runtime type, and the root element follows that type; the stream is written from its
			// current position and left open.
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(TdoEntityType));
			xmlSerializer.Serialize(stream, tdoEntityToSerialize);
		}

		/// <summary>
		/// Writes the TdoEntity instance to a TextWriter.
		/// </summary>
		/// <param name="tdoEntityToSerialize"></param>
		/// <param name="textWriter"></param>
		public static void WriteTdoEntityXml<TdoEntityType>(TdoEntityType tdoEntityToSerialize, TextWriter textWriter) where TdoEntityType : ITdoEntity
		{
			// Same as the stream form; the writer's own encoding applies to the output.
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(TdoEntityType));
			xmlSerializer.Serialize(textWriter, tdoEntityToSerialize);
		}

		/// <summary>
		/// Writes the TdoEntity instance to an XmlWriter.
		/// </summary>
		/// <param name="tdoEntityToSerialize"></param>
		/// <param name="xmlWriter"></param>
		public static void WriteTdoEntityXml<TdoEntityType>(TdoEntityType tdoEntityToSerialize, XmlWriter xmlWriter) where TdoEntityType : ITdoEntity
		{
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(TdoEntityType));
			xmlSerializer.Serialize(xmlWriter, tdoEntityToSerialize);
		}

		/// <summary>
		/// Reads and returns the TdoEntity instance from an Xml file.
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public static TdoEntityType ReadTdoEntityFromXml<TdoEntityType>(string fileName) where TdoEntityType : ITdoEntity
		{
			// FileMode.Open throws FileNotFoundException when the file is missing; the result is
			// returned from inside the using block, so the file is closed before the caller gets
			// it.
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(TdoEntityType));
			using (FileStream fileStream = new FileStream(fileName, FileMode.Open))
			{
				return (TdoEntityType)xmlSerializer.Deserialize(fileStream);
			}
		}

		/// <summary>
		/// Reads and returns the TdoEntity instance from a Stream.
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public static TdoEntityType ReadTdoEntityFromXml<TdoEntityType>(Stream stream) where TdoEntityType : ITdoEntity
		{
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(TdoEntityType));
			// Reads from the stream's current position; XML that does not match TdoEntityType
			// makes Deserialize throw InvalidOperationException.
			return (TdoEntityType)xmlSerializer.Deserialize(stream);
		}

		/// <summary>
		/// Reads and returns the TdoEntity instance from a TextReader.
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public static TdoEntityType ReadTdoEntityFromXml<TdoEntityType>(TextReader textReader) where TdoEntityType : ITdoEntity
		{
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(TdoEntityType));
			return (TdoEntityType)xmlSerializer.Deserialize(textReader);
		}

		/// <summary>
		/// Reads and returns the TdoEntity instance from an XmlReader.
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public static TdoEntityType ReadTdoEntityFromXml<TdoEntityType>(XmlReader xmlReader) where TdoEntityType : ITdoEntity
		{
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(TdoEntityType));
			return (TdoEntityType)xmlSerializer.Deserialize(xmlReader);
		}

		/// <summary>
		/// Writes the TdoHelper instance to an Xml file.
		/// </summary>
		/// <param name="tdoHelperToSerialize"></param>
		/// <param name="fileName"></param>
		public static void WriteTdoHelperToXml<TdoHelperType>(TdoHelperType tdoHelperToSerialize, string fileName) where TdoHelperType : ITdoHelper
		{
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(TdoHelperType));
			// Same pattern as the entity file writer: Create mode replaces any existing file, and
			// the using block closes it.
			using (FileStream fileStream = new FileStream(fileName, FileMode.Create))
			{
				xmlSerializer.Serialize(fileStream, tdoHelperToSerialize);
				fileStream.Close();
			}
		}

		/// <summary>
		/// Writes the TdoHelper instance to a Stream.
		/// </summary>
		/// <param name="tdoHelperToSerialize"></param>
		/// <param name="stream"></param>
		public static void WriteTdoHelperToXml<TdoHelperType>(TdoHelperType tdoHelperToSerialize, Stream stream) where TdoHelperType : ITdoHelper
		{
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(TdoHelperType));
			xmlSerializer.Serialize(stream, tdoHelperToSerialize);
		}

		/// <summary>
		/// Writes the TdoHelper instance to a TextWriter.
		/// </summary>
		/// <param name="tdoHelperToSerialize"></param>
		/// <param name="textWriter"></param>
		public static void WriteTdoHelperToXml<TdoHelperType>(TdoHelperType tdoHelperToSerialize, TextWriter textWriter) where TdoHelperType : ITdoHelper
		{
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(TdoHelperType));
			xmlSerializer.Serialize(textWriter, tdoHelperToSerialize);
		}

		/// <summary>
		/// Writes the TdoHelper instance to an XmlWriter.
		/// </summary>
		/// <param name="tdoHelperToSerialize"></param>
		/// <param name="xmlWriter"></param>
		public static void WriteTdoHelperToXml<TdoHelperType>(TdoHelperType tdoHelperToSerialize, XmlWriter xmlWriter) where TdoHelperType : ITdoHelper
		{
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(TdoHelperType));
			xmlSerializer.Serialize(xmlWriter, tdoHelperToSerialize);
		}

		/// <summary>
		/// Reads and returns the TdoHelper instance from an Xml file.
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public static TdoHelperType ReadTdoHelperFromXml<TdoHelperType>(string fileName) where TdoHelperType : ITdoHelper
		{
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(TdoHelperType));
			// Open mode needs an existing file; the stream is closed once deserialization returns
			// or throws.
			using (FileStream fileStream = new FileStream(fileName, FileMode.Open))
			{
				return (TdoHelperType)xmlSerializer.Deserialize(fileStream);
			}
		}

		/// <summary>
		/// Reads and returns the TdoHelper instance from a Stream.
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public static TdoHelperType ReadTdoHelperFromXml<TdoHelperType>(Stream stream) where TdoHelperType : ITdoHelper
		{
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(TdoHelperType));
			// Reads from the stream's current position and leaves the stream open for the caller.
			return (TdoHelperType)xmlSerializer.Deserialize(stream);
		}

		/// <summary>
		/// Reads and returns the TdoHelper instance from an XmlReader.
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public static TdoHelperType ReadTdoHelperFromXml<TdoHelperType>(XmlReader xmlReader) where TdoHelperType : ITdoHelper
		{
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(TdoHelperType));
			return (TdoHelperType)xmlSerializer.Deserialize(xmlReader);
		}

		/// <summary>
		/// Reads and returns the TdoHelper instance from a TextReader.
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public static TdoHelperType ReadTdoHelperFromXml<TdoHelperType>(TextReader textReader) where TdoHelperType : ITdoHelper
		{
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(TdoHelperType));
			return (TdoHelperType)xmlSerializer.Deserialize(textReader);
		}
	}
}
