/*
 * Wraps XmlSerializer to turn objects into XML strings and back, and to read and write
 * VersionHistory lists as files. The generic pair works on in-memory strings, while ReadXML and
 * WriteXML take a file path. The parameterless Deserialize reads versiondata.xml from an App_Data
 * folder under the application base directory. UpdateHelper uses ReadXML on its downloaded version
 * file.
 */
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

            // Without caller settings the declaration is kept, and because the output goes to a
            // StringWriter it names UTF-16.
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
                // The XmlWriter is disposed first so all buffered output reaches the StringWriter
                // before it is read.
                return textWriter.ToString();
            }
        }

        public static T Deserialize<T>(string xml, XmlReaderSettings xmlReaderSettings = null)
        {
            // Null or empty input throws ArgumentException with the parameter name as its message;
            // malformed XML throws InvalidOperationException from the serializer.
            if (String.IsNullOrEmpty(xml))
            {
                throw new System.ArgumentException("xml");
            }

            XmlSerializer serializer = new XmlSerializer(typeof(T));
            XmlReaderSettings settings = xmlReaderSettings ?? new XmlReaderSettings();

            using (var textReader = new StringReader(xml))
            {
                using (var xmlReader = XmlReader.Create(textReader, settings))
                {
                    return (T)serializer.Deserialize(xmlReader);
                }
            }
        }

        public static void WriteXML(List<VersionHistory> versionHistory, String path)
        {
            XmlSerializer mySerializer = new XmlSerializer(typeof(List<VersionHistory>));

            // Overwrites any existing file at path, writing UTF-8.
            StreamWriter myWriter = new StreamWriter(path);
            mySerializer.Serialize(myWriter, versionHistory);
            myWriter.Close();
        }

        public static List<VersionHistory> ReadXML(String path)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(List<VersionHistory>));

            using (var reader = new StreamReader(path))
            {
                return (List<VersionHistory>)serializer.Deserialize(reader);
            }
        }

        public static List<VersionHistory> Deserialize()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(List<VersionHistory>));

            // The path is fixed relative to the base directory, so a missing
            // App_Data\versiondata.xml throws when the reader is created.
            using (XmlReader reader = XmlReader.Create(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "versiondata.xml")))
            {
                return (List<VersionHistory>)serializer.Deserialize(reader);
            }
        }
    }
}
