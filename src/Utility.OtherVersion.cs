using System.Xml.Serialization;
using System.Xml;
using Tdo.Common.TdoTypes;
using System.Data.SqlTypes;
using Tdo.Common.Entities;
using Tdo.Common.Helper;

namespace Tdo.Common
{
    /// <summary>
    /// Tdo utility class which offers some free functions
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// Reads the connection string from the configuration file
        /// </summary>
        /// <param name="connectionStringName"></param>
        /// <returns></returns>
        public static string ReadConnectionStringIfExists(string connectionStringName)
        {
            if (System.Configuration.ConfigurationManager.ConnectionStrings[connectionStringName] != null)
                return System.Configuration.ConfigurationManager.ConnectionStrings[connectionStringName].ConnectionString;
            else
                return string.Empty;
        }

        /// <summary>
        /// Gets the column name or value depending the ITdoColumn.IsConstant property
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        public static string ColumnOrValue(ITdoColumn column)
        {
            if (column.IsConstant)
                return column.ObjectValue.ToString();
            else
            {
                return ((!string.IsNullOrEmpty(column.TdoEntity.EntityName))? column.TdoEntity.EntityName + "." : string.Empty) + column.ColumnName + ((!string.IsNullOrEmpty(column.Caption)) ? " as [" + column.Caption + "] " : string.Empty);
            }
        }


        /// <summary>
        /// Gets the column name or value depending the ITdoColumn.IsConstant property
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        public static string ColumnOrValueWithoutAlias(ITdoColumn column)
        {
            if (column.IsConstant)
                return column.ObjectValue.ToString();
            else
            {
                return ((!string.IsNullOrEmpty(column.TdoEntity.EntityName)) ? column.TdoEntity.EntityName + "." : string.Empty) + column.ColumnName;
            }
        }

        /// <summary>
        /// Serializes the TdoEntityType derived object to xml child and writes it to the xml file given
        /// </summary>
        /// <typeparam name="TdoEntityType"></typeparam>
        /// <param name="tdoEntityToSerialize"></param>
        /// <param name="fileName"></param>
        public static void WriteTdoEntityXml<TdoEntityType>(TdoEntityType tdoEntityToSerialize, string fileName) where TdoEntityType : ITdoEntity
        {
            using (System.IO.FileStream stream = new System.IO.FileStream(fileName, System.IO.FileMode.Create))
            {
                WriteTdoEntityXml<TdoEntityType>(tdoEntityToSerialize, stream);
            }
        }

        /// <summary>
        /// Serializes the TdoEntityType derived object to xml child and writes it to the stream given
        /// </summary>
        /// <typeparam name="TdoEntityType"></typeparam>
        /// <param name="tdoEntityToSerialize"></param>
        /// <param name="stream"></param>
        public static void WriteTdoEntityXml<TdoEntityType>(TdoEntityType tdoEntityToSerialize, System.IO.Stream stream) where TdoEntityType : ITdoEntity
        {
            System.Xml.Serialization.XmlSerializer serializer = new XmlSerializer(typeof(TdoEntityType));
            serializer.Serialize(stream, tdoEntityToSerialize);
        }

        /// <summary>
        /// Serializes the TdoEntityType derived object to xml child and writes it to the TextWriter given
        /// </summary>
        /// <typeparam name="TdoEntityType"></typeparam>
        /// <param name="tdoEntityToSerialize"></param>
        /// <param name="textWriter"></param>
        public static void WriteTdoEntityXml<TdoEntityType>(TdoEntityType tdoEntityToSerialize, System.IO.TextWriter textWriter) where TdoEntityType : ITdoEntity
        {
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(TdoEntityType));
            serializer.Serialize(textWriter, tdoEntityToSerialize);
        }

        /// <summary>
        /// Serializes the TdoEntityType derived object to xml child and writes it to the XmlWriter given
        /// </summary>
        /// <typeparam name="TdoEntityType"></typeparam>
        /// <param name="tdoEntityToSerialize"></param>
        /// <param name="xmlWriter"></param>
        public static void WriteTdoEntityXml<TdoEntityType>(TdoEntityType tdoEntityToSerialize, System.Xml.XmlWriter xmlWriter) where TdoEntityType : ITdoEntity
        {
            System.Xml.Serialization.XmlSerializer serializer = new XmlSerializer(typeof(TdoEntityType));
            serializer.Serialize(xmlWriter, tdoEntityToSerialize);
        }




        /// <summary>
        /// Deserializes and creates the instance of TdoEntityType from the xml file given
        /// </summary>
        /// <typeparam name="TdoEntityType"></typeparam>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static TdoEntityType ReadTdoEntityFromXml<TdoEntityType>(string fileName) where TdoEntityType : ITdoEntity
        {
            System.Xml.Serialization.XmlSerializer serializer = new XmlSerializer(typeof(TdoEntityType));
            using (System.IO.FileStream stream = new System.IO.FileStream(fileName, System.IO.FileMode.Open))
            {
                TdoEntityType objRet = (TdoEntityType)serializer.Deserialize(stream);
                return  objRet;
            }
        }


        /// <summary>
        /// Deserializes and creates the instance of TdoEntityType from the stream given
        /// </summary>
        /// <typeparam name="TdoEntityType"></typeparam>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static TdoEntityType ReadTdoEntityFromXml<TdoEntityType>(System.IO.Stream stream) where TdoEntityType : ITdoEntity
        {
            System.Xml.Serialization.XmlSerializer serializer = new XmlSerializer(typeof(TdoEntityType));
            return (TdoEntityType)serializer.Deserialize(stream);
        }

        /// <summary>
        /// Deserializes and creates the instance of TdoEntityType from the TextReader given
        /// </summary>
        /// <typeparam name="TdoEntityType"></typeparam>
        /// <param name="textReader"></param>
        /// <returns></returns>
        public static TdoEntityType ReadTdoEntityFromXml<TdoEntityType>(System.IO.TextReader textReader) where TdoEntityType : ITdoEntity
        {
            System.Xml.Serialization.XmlSerializer serializer = new XmlSerializer(typeof(TdoEntityType));
            return (TdoEntityType)serializer.Deserialize(textReader);
        }

        /// <summary>
        /// Deserializes and creates the instance of TdoEntityType from the XmlReader given
        /// </summary>
        /// <typeparam name="TdoEntityType"></typeparam>
        /// <param name="xmlReader"></param>
        /// <returns></returns>
        public static TdoEntityType ReadTdoEntityFromXml<TdoEntityType>(System.Xml.XmlReader xmlReader) where TdoEntityType : ITdoEntity
        {
            System.Xml.Serialization.XmlSerializer serializer = new XmlSerializer(typeof(TdoEntityType));
            return (TdoEntityType)serializer.Deserialize(xmlReader);
        }


        /// <summary>
        /// Serializes the TdoHelperType derived object to xml child and writes it to the xml file given
        /// </summary>
        /// <typeparam name="TdoHelperType"></typeparam>
        /// <param name="tdoHelperToSerialize"></param>
        /// <param name="fileName"></param>
        public static void WriteTdoHelperToXml<TdoHelperType>(TdoHelperType tdoHelperToSerialize, string fileName) where TdoHelperType : ITdoHelper
        {
            System.Xml.Serialization.XmlSerializer serializer = new XmlSerializer(typeof(TdoHelperType));
            using (System.IO.FileStream stream = new System.IO.FileStream(fileName, System.IO.FileMode.Create))
            {
                serializer.Serialize(stream, tdoHelperToSerialize);
            }
        }

        /// <summary>
        /// Serializes the TdoHelperType derived object to xml child and writes it to the stream given
        /// </summary>
        /// <typeparam name="TdoHelperType"></typeparam>
        /// <param name="tdoHelperToSerialize"></param>
        /// <param name="stream"></param>
        public static void WriteTdoHelperToXml<TdoHelperType>(TdoHelperType tdoHelperToSerialize, System.IO.Stream stream) where TdoHelperType : ITdoHelper
        {
            System.Xml.Serialization.XmlSerializer serializer = new XmlSerializer(typeof(TdoHelperType));
            serializer.Serialize(stream, tdoHelperToSerialize);
        }

        /// <summary>
        /// Serializes the TdoHelperType derived object to xml child and writes it to the TextWriter given
        /// </summary>
        /// <typeparam name="TdoHelperType"></typeparam>
        /// <param name="tdoHelperToSerialize"></param>
        /// <param name="textWriter"></param>
        public static void WriteTdoHelperToXml<TdoHelperType>(TdoHelperType tdoHelperToSerialize, System.IO.TextWriter textWriter) where TdoHelperType : ITdoHelper
        {
            System.Xml.Serialization.XmlSerializer serializer = new XmlSerializer(typeof(TdoHelperType));
            serializer.Serialize(textWriter, tdoHelperToSerialize);
        }

        /// <summary>
        /// Serializes the TdoHelperType derived object to xml child and writes it to the XmlWriter given
        /// </summary>
        /// <typeparam name="TdoHelperType"></typeparam>
        /// <param name="tdoHelperToSerialize"></param>
        /// <param name="xmlWriter"></param>
        public static void WriteTdoHelperToXml<TdoHelperType>(TdoHelperType tdoHelperToSerialize, System.Xml.XmlWriter xmlWriter) where TdoHelperType : ITdoHelper
        {
            System.Xml.Serialization.XmlSerializer serializer = new XmlSerializer(typeof(TdoHelperType));
            serializer.Serialize(xmlWriter, tdoHelperToSerialize);
        }


        /// <summary>
        /// Deserializes and creates the instance of TdoHelperType from the xml file given
        /// </summary>
        /// <typeparam name="TdoHelperType"></typeparam>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static TdoHelperType ReadTdoHelperFromXml<TdoHelperType>(string fileName) where TdoHelperType : ITdoHelper
        {
            System.Xml.Serialization.XmlSerializer serializer = new XmlSerializer(typeof(TdoHelperType));
            using (System.IO.FileStream stream = new System.IO.FileStream(fileName, System.IO.FileMode.Open))
            {
                TdoHelperType objRet = (TdoHelperType)serializer.Deserialize(stream);
                return objRet;
            }
        }


        /// <summary>
        /// Deserializes and creates the instance of TdoHelperType from the stream given
        /// </summary>
        /// <typeparam name="TdoHelperType"></typeparam>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static TdoHelperType ReadTdoHelperFromXml<TdoHelperType>(System.IO.Stream stream) where TdoHelperType : ITdoHelper
        {
            System.Xml.Serialization.XmlSerializer serializer = new XmlSerializer(typeof(TdoHelperType));
            return (TdoHelperType)serializer.Deserialize(stream);
        }

        /// <summary>
        /// Deserializes and creates the instance of TdoHelperType from the XmlReader given
        /// </summary>
        /// <typeparam name="TdoHelperType"></typeparam>
        /// <param name="xmlReader"></param>
        /// <returns></returns>
        public static TdoHelperType ReadTdoHelperFromXml<TdoHelperType>(System.Xml.XmlReader xmlReader) where TdoHelperType : ITdoHelper
        {
            System.Xml.Serialization.XmlSerializer serializer = new XmlSerializer(typeof(TdoHelperType));
            return (TdoHelperType)serializer.Deserialize(xmlReader);
        }

        /// <summary>
        /// Deserializes and creates the instance of TdoHelperType from the TextReader given
        /// </summary>
        /// <typeparam name="TdoHelperType"></typeparam>
        /// <param name="textReader"></param>
        /// <returns></returns>
        public static TdoHelperType ReadTdoHelperFromXml<TdoHelperType>(System.IO.TextReader textReader) where TdoHelperType : ITdoHelper
        {
            System.Xml.Serialization.XmlSerializer serializer = new XmlSerializer(typeof(TdoHelperType));
            return (TdoHelperType)serializer.Deserialize(textReader);
        }

    }
}
