using AlroVo.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace AlroVo.Helpers
{
    public class XmlHelper
    {
        public static String Serialize<T>(T value, XmlWriterSettings xmlWriterSettings = null)
        {
            if (value == null)
            {
                throw new System.ArgumentException("value");
            }

            XmlSerializer serializer = new XmlSerializer(typeof(T));

            XmlWriterSettings settings = xmlWriterSettings ?? new XmlWriterSettings()
            {
                Encoding = new UnicodeEncoding(false, false), // no BOM in a .NET string
                Indent = false,
                OmitXmlDeclaration = false
            };

            using (var textWriter = new StringWriter())
            {
                using (var xmlWriter = XmlWriter.Create(textWriter, settings))
                {
                    serializer.Serialize(xmlWriter, value);
                }
                return textWriter.ToString();
            }
        }

        public static T Deserialize<T>(string xml, XmlReaderSettings xmlReaderSettings = null)
        {
            if (String.IsNullOrEmpty(xml))
            {
                throw new System.ArgumentException("xml");
            }

            XmlSerializer _serializer = new XmlSerializer(typeof(T));
            XmlReaderSettings _settings = xmlReaderSettings ?? new XmlReaderSettings();

            using (var textReader = new StringReader(xml))
            {
                using (var xmlReader = XmlReader.Create(textReader, _settings))
                {
                    var result = _serializer.Deserialize(xmlReader);
                    return (T)result;
                }
            }
        }

        public static void WriteXML(List<VersionHistory> versionHistory, String path)
        {
            XmlSerializer mySerializer = new XmlSerializer(typeof(List<VersionHistory>));

            StreamWriter myWriter = new StreamWriter(path);
            mySerializer.Serialize(myWriter, versionHistory);
            myWriter.Close();
        }

        public static List<VersionHistory> ReadXML(String path)
        {
            XmlSerializer _serializer = new XmlSerializer(typeof(List<VersionHistory>));

            List<VersionHistory> result = new List<VersionHistory>();
            using (var reader = new StreamReader(path))
            {
                result = (List<VersionHistory>)_serializer.Deserialize(reader);
            }

            return result;
        }

        public static List<VersionHistory> Deserialize()
        {
            XmlSerializer _serializer = new XmlSerializer(typeof(List<VersionHistory>));

            using (XmlReader reader = XmlReader.Create(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "versiondata.xml")))
            {
                return (List<VersionHistory>)_serializer.Deserialize(reader);
            }
        }
    }
}
