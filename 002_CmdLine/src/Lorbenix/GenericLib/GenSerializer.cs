/*
 * Wraps XmlSerializer to turn objects into XML strings or gzip-compressed byte arrays and back.
 * Each method builds a fresh XmlSerializer for the requested type, reports success through its
 * Boolean result and returns the object, text or bytes through out parameters. Most of them catch
 * every exception, and some pass the exception text out as an error string. Overloads without an
 * error parameter or with fewer options forward to a fuller version with fixed settings.
 * CustomSerializer<ItemType> is a separate wrapper that records an object's runtime type in a type
 * attribute, so a value declared as a base type can be written and read back as its derived type.
 */
using System;
using System.Text;
using System.IO;
using System.Xml.Serialization;

using System.IO.Compression;
using System.Configuration;
using System.Xml;

namespace Lorbenix.GenericLib
{
    class GenSerializer
    {

        // "true" if serialize and compress are OK. 
        public static Boolean SerializeObjectToCompressedBytes<T>(T inObject, out Byte[] outData, out Int32 outLength) where T : class        
        {
            Boolean outReturnValue = false;
            XmlSerializer xs = null;
            outData = null;
            outLength = -1;
            try
            {
                
                // The gzip stream is opened with leaveOpen true and disposed before the buffer is
                // read, which flushes the last compressed block while keeping this MemoryStream
                // usable.
                using (MemoryStream fs = new MemoryStream())
                {
                    //Serialize the object and then compress it using the GZIP stream.
                    using (GZipStream zipoutStream = new GZipStream(fs, CompressionMode.Compress, true))
                    {
                        xs = new XmlSerializer(typeof(T));
                        xs.Serialize(zipoutStream, inObject);
                    }

                    // GetBuffer returns the stream's whole internal array, which can be longer
                    // than the data, so only the first outLength bytes are valid; e.g. 300
                    // compressed bytes may sit in a 512-byte array.
                    outData = fs.GetBuffer();
                    outLength = (Int32)fs.Length;
                }
                outReturnValue = true;
            }
            catch (Exception e)
            {
                // On a serialization failure the result stays false, outData null and outLength
                // -1, and the exception is discarded.
                e.ToString();
            }

            return outReturnValue;
        }

        public static Boolean SerializeObjectToString<T>(T inObject, out String outXML) where T : class        
        {
            Boolean outReturnValue = false;
            StringWriter sw = null;
            StringBuilder sb = null;
            XmlSerializer xs = null;
            outXML = String.Empty;
            try
            {
                sb = new StringBuilder();
                sw = new StringWriter(sb);

                    
                // The XML goes into the StringBuilder through a StringWriter, whose encoding is
                // UTF-16, so the XML declaration written names utf-16.
                xs = new XmlSerializer(typeof(T));
                xs.Serialize(sw, inObject);
                sw.Flush();
                sw.Close();

                    outXML = sb.ToString();

                outReturnValue = true;
            }
            catch (Exception e)
            {
                e.ToString();
            }
            finally
            {
                // Close is repeated here so the writer is also closed when Serialize throws;
                // closing an already closed StringWriter has no further effect.
                if (sw != null)
                    sw.Close();
            }

            return outReturnValue;
        }

        // 12-8-2012 overload
        public static Boolean SerializeObjectToString(Type inType, object inObject, out String outXML)
        {
            Boolean outReturnValue = false;
            StringWriter sw = null;
            StringBuilder sb = null;
            XmlSerializer xs = null;
            outXML = String.Empty;
            try
            {
                sb = new StringBuilder();
                sw = new StringWriter(sb);


                // Same steps as the generic version, for callers that only know the type at run
                // time; inObject has to be something the serializer for inType can write.
                xs = new XmlSerializer(inType);
                xs.Serialize(sw, inObject);
                sw.Flush();
                sw.Close();

                outXML = sb.ToString();

                outReturnValue = true;
            }
            catch (Exception e)
            {
                e.ToString();
            }
            finally
            {
                if (sw != null)
                    sw.Close();
            }

            return outReturnValue;
        }

        // "true" if deserialize and decompress are OK. 
        public static Boolean DeSerializeObjectFromCompressedBytes<T>(
            Byte[] inData,
            Boolean inUseUTF8,
            Nullable<Boolean> inIgnoreWhiteSpace, 
            out T outObject) where T : class
        {
            String outError;
            // Forwards to the overload below and drops its error text.
            return DeSerializeObjectFromCompressedBytes<T>(inData, inUseUTF8, inIgnoreWhiteSpace, out outObject, out outError);
        }

        // "true" if deserialize and decompress are OK. 
        public static Boolean DeSerializeObjectFromCompressedBytes<T>(
            Byte[] inData, 
            Boolean inUseUTF8,
            Nullable<Boolean> inIgnoreWhiteSpace, 
            out T outObject, out String outError) where T : class
        {
            outError = String.Empty;
            Boolean outReturnValue = false;
            XmlSerializer xs = null;
            outObject = null;
            try
            {
                // inData is wrapped in a MemoryStream and decompressed while it is read; a null or
                // non-gzip array ends in the catch, with the exception text in outError.
                using (GZipStream outFile = new GZipStream(new MemoryStream(inData), CompressionMode.Decompress))
                {
                    xs = new XmlSerializer(typeof(T));
                    if (inUseUTF8)
                    {
                        // With inUseUTF8 the decompressed bytes are decoded as UTF-8, with no
                        // detection of other encodings from a byte order mark, and only on this
                        // path is inIgnoreWhiteSpace used.
                        using (StreamReader sr = new StreamReader(outFile, Encoding.UTF8, false))
                        {
                                // A null inIgnoreWhiteSpace leaves whitespace handling to
                                // XmlSerializer's own reader; a value builds an XmlReader with
                                // that IgnoreWhitespace setting.
                                if (inIgnoreWhiteSpace.HasValue)
                                {
                                    XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
                                    xmlReaderSettings.IgnoreWhitespace = inIgnoreWhiteSpace.Value;
                                    outObject = (T)xs.Deserialize(XmlReader.Create(sr, xmlReaderSettings));
                                }
                                else
                                {
                                    outObject = (T)xs.Deserialize(sr);
                                }
                            }
                    }
                    else
                    {
                        // Without inUseUTF8 the serializer reads the raw decompressed bytes and
                        // takes the encoding from the XML itself.
                        outObject = (T)xs.Deserialize(outFile); 
                    }
                }
                outReturnValue = true;
            }
            catch (Exception e)
            {
                // outError receives the full exception text, stack trace included.
                outError = e.ToString();

            }

            return outReturnValue;
        }

        public static Boolean SerializeObjectToStringNoNS<T>(T inObject, Encoding inEncoding, out String outXML, out String outErrors) where T : class        
        {
            Boolean outReturnValue = false;
            outErrors = String.Empty;
            MemoryStream sw = null;
            XmlSerializer xs = null;
            XmlTextWriter xtw = null;
            outXML = String.Empty;
            try
            {
                sw = new MemoryStream();
                // An empty default namespace, together with an XmlSerializerNamespaces holding
                // only the empty prefix, keeps the xsi and xsd declarations off the root, so the
                // output starts with <Item> rather than <Item xmlns:xsi=...>.
                xs = new XmlSerializer(typeof(T),String.Empty);

                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                ns.Add("", "");

                // The writer encodes into the MemoryStream with inEncoding, and the bytes are
                // decoded back with that same encoding.
                xtw = new XmlTextWriter(sw, inEncoding);

                xs.Serialize(xtw, inObject, ns);

                outXML = inEncoding.GetString(sw.ToArray());

                sw.Flush();

                outReturnValue = true;
            }
            catch (Exception e)
            {
                outErrors = e.ToString();
            }
            finally
            {
                if (sw != null)
                    sw.Close();
                if (xtw != null)
                    xtw.Close();
            }

            return outReturnValue;
        }

        public static Boolean DeserializeObjectFromString<T>(String inString, Encoding inEncoding, out T outObject, out String outErrors) where T :class
        {
            Boolean outReturnValue = false;
            outErrors = String.Empty;
            MemoryStream ms = null;
            XmlTextReader xtr = null;
            XmlSerializer xs = null;
            outObject = null;
            try
            {
                xs = new XmlSerializer(typeof(T));
                // The string is encoded with inEncoding and then parsed as bytes; the reader takes
                // its encoding from those bytes and any XML declaration, so parsing can fail when
                // inString declares an encoding different from inEncoding.
                ms = new MemoryStream(inEncoding.GetBytes(inString));
                xtr = new XmlTextReader(ms);
                // With no XmlResolver, external DTDs and entities referenced by the document are
                // not fetched.
                xtr.XmlResolver = null;

                outObject = (T)xs.Deserialize(xtr);

                outReturnValue = true;
            }
            catch (Exception e)
            {
                outErrors = e.ToString();

            }
            finally
            {
                if (ms != null)
                    ms.Close();
                if (xtr != null)
                    xtr.Close();
            }

            return outReturnValue;
        }

        public static Boolean DeSerializeObjectFromString<T>(String inString, out T outObject) where T : class
        {
            String outError;
            // Both short overloads pass true, so whitespace handling is left to XmlSerializer's
            // default reader.
            return DeSerializeObjectFromString<T>(inString, true, out outObject, out outError);
        }

        public static Boolean DeSerializeObjectFromString<T>(String inString, out T outObject, out String outError) where T : class
        {
            return DeSerializeObjectFromString<T>(inString, true, out outObject, out outError);
        }


        public static Boolean DeSerializeObjectFromString<T>(String inString, Boolean inIgnoreWhitespace,out T outObject, out String outError) where T : class
        {
            Boolean outReturnValue = false;
            StringReader sr = null;
            XmlSerializer xs = null;
            outError = String.Empty;
            outObject = null;
            try
            {
                sr = new StringReader(inString);
                xs = new XmlSerializer(typeof(T));

                // Only false takes the explicit-settings path, which keeps whitespace nodes; true
                // calls Deserialize(TextReader) directly.
                if (!inIgnoreWhitespace)
                {
                    XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
                    xmlReaderSettings.IgnoreWhitespace = inIgnoreWhitespace;
                    outObject = (T)xs.Deserialize(XmlReader.Create(sr, xmlReaderSettings));
                }
                else
                {
                    outObject = (T)xs.Deserialize(sr);
                }
                outReturnValue = true;
            }
            catch (ConfigurationException)
            {
                // A ConfigurationException is rethrown rather than turned into false, so
                // configuration errors reach the caller.
                throw;
            }
            catch (Exception e)
            {
                // Any other failure, including a null inString rejected by StringReader, returns
                // false with the exception text.
                outError = e.ToString();

            }

            return outReturnValue;
        }

        public static Boolean DeSerializeObjectFromString(Type inType, String inString, out object outObject)
        {
            Boolean outReturnValue = false;
            StringReader sr = null;
            XmlSerializer xs = null;
            outObject = null;
            try
            {
                sr = new StringReader(inString);
                xs = new XmlSerializer(inType);
                // Failures return false with outObject null and no error text.
                outObject = xs.Deserialize(sr);
                outReturnValue = true;
            }
            catch (Exception e)
            {
                e.ToString();
            }

            return outReturnValue;
        }

    }

    /// <summary>
    /// Holds one ItemType value and serializes it as an element whose type attribute carries the
    /// runtime type name, wrapped around the value's own XML. A member of this type can therefore
    /// hold a derived instance, and it converts to and from ItemType implicitly.
    /// </summary>
    public class CustomSerializer<ItemType> : IXmlSerializable
    {

        //---------------------------------
        // IXmlSerializable Members
        //---------------------------------

        System.Xml.Schema.XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        void IXmlSerializable.ReadXml(System.Xml.XmlReader reader)
        {
            // The name comes from Type.ToString, which lacks the assembly name, so Type.GetType
            // resolves it only from the calling assembly or the core library; an unresolved name
            // gives null, which IsAssignableFrom rejects, so the cast exception is thrown.
            Type t = Type.GetType(reader.GetAttribute("type"));
            // Only ItemType or a type derived from it is built.
            if (!typeof(ItemType).IsAssignableFrom(t))
                throw new InvalidCastException(reader.GetAttribute("type") + " is not a " + typeof(ItemType));

            // Steps into the wrapper element, hands the inner element to a serializer for the
            // recorded type, then consumes the wrapper's end tag so the outer reader continues
            // after it.
            reader.ReadStartElement();
            _parameters = (ItemType)new XmlSerializer(t).Deserialize(reader);
            reader.ReadEndElement();
        }

        void IXmlSerializable.WriteXml(System.Xml.XmlWriter writer)
        {
            // The attribute has to be written before the nested element, and _parameters must be
            // non-null here because its runtime type is read.
            writer.WriteAttributeString("type", _parameters.GetType().ToString());
            new XmlSerializer(_parameters.GetType()).Serialize(writer, _parameters);
        }


        // Conversions operators
        public static implicit operator CustomSerializer<ItemType>(ItemType p)
        {
            // A null value converts to a null wrapper rather than to a wrapper around null.
            if (p != null)
            {
                return new CustomSerializer<ItemType>(p);
            }
            return null;
        }

        public static implicit operator ItemType(CustomSerializer<ItemType> p)
        {
            // A null wrapper converts to default(ItemType); otherwise the wrapped value is
            // returned.
            if (!ReferenceEquals(p, null) && !p.Equals(default(ItemType)))
            {
                return p.Parameters;
            }
            return default(ItemType);
        }


        //---------------------------------
        // Initialization And Public 
        //---------------------------------

        public CustomSerializer()
        {
        }

        public CustomSerializer(ItemType parameters)
        {
            _parameters = parameters;
        }

        public ItemType Parameters
        {
            get
            {
                return _parameters;
            }
        }


        //---------------------------------
        // Private Variables
        //---------------------------------

        private ItemType _parameters;
    }
}
