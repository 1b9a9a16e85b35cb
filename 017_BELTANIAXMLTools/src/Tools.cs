/*
 * Converts between strings, UTF-8 bytes and memory streams, and uses these conversions to turn an
 * object of type T into an XML string and back with XmlSerializer. Serialization writes into a
 * MemoryStream, rewinds it and reads it back as UTF-8 text. Deserialization encodes the string to
 * UTF-8 bytes and reads the object from a stream over them. Failures while serializing, or while
 * reading the XML, are rethrown as a plain Exception carrying only the inner message.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace BELTANIA.XMLTools
{
    public class Tools
    {
        public static MemoryStream StringToMemoryStreamUTF8Encoding(string S)
        {
            return new MemoryStream(StringToByteArrayUTF8Encoding(S));
        }

        public static string MemoryStreamToStringUTF8Encoding(
          MemoryStream MS,
          bool CloseMemoryStream)
        {
            string str = StreamReaderToString(MemoryStreamToStreamReaderUTF8Encoding(MS), true);
            if (CloseMemoryStream)
                MS.Close();
            return str;
        }

        public static byte[] StringToByteArrayUTF8Encoding(string str)
        {
            return new UTF8Encoding().GetBytes(str);
        }

        public static StreamReader MemoryStreamToStreamReaderUTF8Encoding(MemoryStream MS)
        {
            // Rewinds to position 0 so reading starts at the first byte; right after Serialize the
            // position sits at the end and ReadToEnd would return nothing.
            MS.Seek(0L, SeekOrigin.Begin);
            return new StreamReader((Stream)MS, Encoding.UTF8);
        }

        public static string StreamReaderToString(StreamReader SR, bool CloseStreamReader)
        {
            string end = SR.ReadToEnd();
            if (CloseStreamReader)
                SR.Close();
            return end;
        }

        public static string SerializeToXML<T>(T data)
        {
            try
            {
                // The nested types of T are passed as extra types so the serializer can handle
                // them.
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(T), typeof(T).GetNestedTypes());
                MemoryStream MS = new MemoryStream();
                xmlSerializer.Serialize((Stream)MS, (object)data);
                return Tools.MemoryStreamToStringUTF8Encoding(MS, true);
            }
            catch (Exception ex)
            {
                throw new Exception("Cannot serialize the data to XML\n" + ex.Message);
            }
        }

        public static T DeSerializeFromXML<T>(string s)
        {
            object fromXml = Activator.CreateInstance(typeof(T));
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T), typeof(T).GetNestedTypes());
            MemoryStream memoryStream = Tools.StringToMemoryStreamUTF8Encoding(s);
            try
            {
                fromXml = (T)xmlSerializer.Deserialize((Stream)memoryStream);
                return (T)fromXml;
            }
            catch (Exception ex)
            {
                throw new Exception("Cannot deserialize the xml-format information\n" + ex.Message);
            }
            finally
            {
                // The stream is closed whether deserialization succeeds or throws.
                memoryStream.Close();
            }
        }
    }
}
