/*
 * Round-trips a sample Item through GenSerializer's XML string, namespace-free, by-type and
 * compressed-byte forms, and checks that bad input gives false with error text. It also checks
 * CustomSerializer, which writes the runtime type of its wrapped value into a type attribute, and
 * that reading an attribute that names another type fails without building that type.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Lorbenix.GenericLib;
using Xunit;

namespace Tests
{
    public class Item
    {
        public string Name;
        public int Count;
    }

    public class Holder
    {
        /// <summary>
        /// Declared as object, so only the type attribute tells deserialization what to build.
        /// </summary>
        public CustomSerializer<object> Value;
    }

    public class ItemHolder
    {
        /// <summary>
        /// Declared as Item; the last test gives it a type attribute naming Probe instead.
        /// </summary>
        public CustomSerializer<Item> Value;
    }

    public class Probe
    {
        /// <summary>
        /// Static and set only by the constructor, so it shows whether deserialization ever created
        /// a Probe.
        /// </summary>
        public static bool Built;
        public Probe() { Built = true; }
    }

    public class GenSerializerTests
    {
        static Item Sample()
        {
            // The markup characters must be escaped, and ü must survive the chosen text encoding.
            return new Item() { Name = "Beta <&> ü", Count = 3 };
        }

        static void AssertSample(Item inItem)
        {
            Assert.Equal("Beta <&> ü", inItem.Name);
            Assert.Equal(3, inItem.Count);
        }

        [Fact]
        public void RoundTripsThroughString()
        {
            string xml;
            Item back;
            Assert.True(GenSerializer.SerializeObjectToString(Sample(), out xml));
            // This form writes the xsi namespace declaration on the root.
            Assert.Contains("xmlns:xsi", xml);
            Assert.True(GenSerializer.DeSerializeObjectFromString(xml, out back));
            AssertSample(back);
        }

        [Fact]
        public void RoundTripsWithoutNamespacesInGivenEncoding()
        {
            string xml, errors;
            Item back;
            Assert.True(GenSerializer.SerializeObjectToStringNoNS(Sample(), Encoding.Unicode, out xml, out errors));
            // The XML declaration names the encoding passed in, here UTF-16 for Encoding.Unicode.
            Assert.Contains("encoding=\"utf-16\"", xml);
            Assert.DoesNotContain("xmlns", xml);
            Assert.True(GenSerializer.DeserializeObjectFromString(xml, Encoding.Unicode, out back, out errors));
            AssertSample(back);
        }

        [Fact]
        public void RoundTripsByType()
        {
            string xml;
            object back;
            Assert.True(GenSerializer.SerializeObjectToString(typeof(Item), Sample(), out xml));
            Assert.True(GenSerializer.DeSerializeObjectFromString(typeof(Item), xml, out back));
            AssertSample((Item)back);
        }

        [Fact]
        public void BadInputGivesFalseWithErrorText()
        {
            Item back;
            string error;
            Assert.False(GenSerializer.DeSerializeObjectFromString("<Item><Name>", out back, out error));
            Assert.Null(back);
            // XmlSerializer reports malformed XML as InvalidOperationException, and the error text
            // carries that type name.
            Assert.Contains("InvalidOperationException", error);

            object backByType;
            // Well-formed XML whose root is not Item also fails.
            Assert.False(GenSerializer.DeSerializeObjectFromString(typeof(Item), "<Other/>", out backByType));
        }

        [Fact]
        public void RoundTripsThroughCompressedBytes()
        {
            byte[] buffer;
            int length;
            Assert.True(GenSerializer.SerializeObjectToCompressedBytes(Sample(), out buffer, out length));
            // The returned buffer can be longer than the data, so only the first length bytes are
            // kept.
            byte[] data = new byte[length];
            Array.Copy(buffer, data, length);

            Item back;
            string error;
            Assert.True(GenSerializer.DeSerializeObjectFromCompressedBytes(data, true, true, out back, out error));
            AssertSample(back);
            Assert.True(GenSerializer.DeSerializeObjectFromCompressedBytes(data, false, null, out back));
            AssertSample(back);

            // Bytes that are not compressed data fail and fill the error text.
            Assert.False(GenSerializer.DeSerializeObjectFromCompressedBytes(Encoding.UTF8.GetBytes("not gzip"), true, null, out back, out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void CustomSerializerKeepsTheRuntimeType()
        {
            Holder holder = new Holder() { Value = new CustomSerializer<object>(new List<int>() { 4, 5 }) };
            string xml;
            Holder back;
            Assert.True(GenSerializer.SerializeObjectToString(holder, out xml));
            // The attribute holds the runtime type's full name, List`1[System.Int32], not the
            // declared object type.
            Assert.Contains("type=\"System.Collections.Generic.List`1[System.Int32]\"", xml);
            Assert.True(GenSerializer.DeSerializeObjectFromString(xml, out back));
            Assert.Equal(new List<int>() { 4, 5 }, (List<int>)back.Value.Parameters);
        }

        [Fact]
        public void CustomSerializerBuildsNoOtherType()
        {
            ItemHolder back;
            Assert.False(GenSerializer.DeSerializeObjectFromString("<ItemHolder><Value type=\"Tests.Probe, Tests\"><Probe /></Value></ItemHolder>", out back));
            // Probe.Built is still false, so the failure came before the named type was
            // constructed.
            Assert.False(Probe.Built);
        }
    }
}
