/*
 * Declares sample types carrying RpFramework metaschema attributes and checks what they produce.
 * PropertyMetadata and SchemaNode turn the attributes into per-property validation, defaults,
 * choice and range checks, and the XML metaschema text.
 */
using System.Xml;
using Ixlevik.RpFramework.Metaschema;
using MultiValue;
using Xunit;

namespace Tests.RpFramework
{
    public class MetaschemaSample
    {
        /// <summary>
        /// Count must lie in 1..10.
        /// </summary>
        [ValidationMinMax(1L, 10L, null)]
        public long Count { get; set; }

        [SerializableProperty, ValidationRegEx(@"[a-z]+"), ValidationMaxLength(5)]
        public string Name { get; set; }

        [Choices(true, "one", 1L, "first", "two", 2L, "second")]
        public long Pick { get; set; }

        /// <summary>
        /// Values defaults to a one-item sequence holding 3 and accepts items in 1..5.
        /// </summary>
        [DefaultValue("3", 32, MVValueFormat.kDecimal), ValidationMinMax("1", "5", 32, MVValueFormat.kDecimal, null)]
        public MVValueSequence Values { get; set; }
    }

    public class MetaschemaOuter
    {
        public MetaschemaSample Child { get; set; }
    }

    public class MetaschemaTests
    {
        [Fact]
        public void MetadataValidatesEachPropertyWithItsAttributes()
        {
            var map = PropertyMetadata.GetPropertiesMetadata(typeof(MetaschemaSample));
            Assert.Equal(new[] { "Count", "Name", "Pick", "Values" }, new System.Collections.Generic.SortedSet<string>(map.Keys));
            Assert.Equal(typeof(long), map["Count"].Property.PropertyType);

            Assert.True(map["Count"].Validate(10L, false));
            // With true the failure is returned as false; with false, on the next line, it throws.
            Assert.False(map["Count"].Validate(11L, true));
            var ex = Assert.Throws<SchemaValidationException>(() => map["Count"].Validate(11L, false));
            Assert.Equal("Value 11 for MetaschemaSample Count is greater than maximal value 10", ex.Message);
            // CorrectValue is the bound that was crossed, here 10 for the value 11.
            Assert.Equal(10L, ex.CorrectValue);

            Assert.True(map["Name"].Validate("abc", false));
            // The value is rejected even though it begins with letters, so the pattern must match
            // the whole string.
            Assert.False(map["Name"].Validate("abc1", true));
            // Six letters exceed the maximum length of 5.
            Assert.False(map["Name"].Validate("abcdef", true));

            Assert.True(map["Pick"].Validate(2L, false));
            Assert.Throws<SchemaValidationException>(() => map["Pick"].Validate(3L, false));
        }

        [Fact]
        public void SequenceDefaultAndRangeComeFromTheAttributes()
        {
            var values = PropertyMetadata.GetPropertiesMetadata(typeof(MetaschemaSample))["Values"];
            var def = (DefaultValueAttribute)values.GetAttribute(typeof(DefaultValueAttribute));
            MVValueSequence three = def.MVSequenceValue;
            Assert.Equal(1UL, three.GetCount());
            Assert.Equal("3", three.GetValue(0).Format(MVValueFormat.kDecimal));
            Assert.True(values.Validate(three, false));

            MVValueSequence nine = new DefaultValueAttribute("9", 0, MVValueFormat.kDecimal).MVSequenceValue;
            var ex = Assert.Throws<SchemaValidationException>(() => values.Validate(nine, false));
            // The message has the same form as for a scalar property, and names the item value 9.
            Assert.Equal("Value 9 for MetaschemaSample Values is greater than maximal value 5", ex.Message);
        }

        [Fact]
        public void NodeSchemaFindsPropertiesChoicesAndDescribesItself()
        {
            var node = new SchemaNode(typeof(MetaschemaSample), PropertyMetadata.GetPropertiesMetadata(typeof(MetaschemaSample)));
            // Creating the node registers it under its type name; the lookup returns that same
            // object.
            Assert.Same(node, Schema.GetMetaSchemaNode("MetaschemaSample"));
            Assert.Equal(Schema.eType.kInt, node.FindProperty("Count").SchemaType);
            Assert.Equal(Schema.eType.kMVSequence, node.FindProperty("Values").SchemaType);
            // An empty string means the value passes: 0 is below the minimum of 1, while 1 is
            // allowed.
            Assert.NotEqual("", node.GetValidationError("Count", 0L));
            Assert.Equal("", node.GetValidationError("Count", 1L));
            // A dotted path is validated by the node of the property's type.
            var outer = new SchemaNode(typeof(MetaschemaOuter), PropertyMetadata.GetPropertiesMetadata(typeof(MetaschemaOuter)));
            // The message names MetaschemaSample, the node that validated the value, not
            // MetaschemaOuter.
            Assert.Equal("Value 11 for MetaschemaSample Count is greater than maximal value 10", outer.GetValidationError("Child.Count", 11L));

            // The choice names pass; numbers outside the range are reported.
            string errors = Verifier.VerifyMultipleChoicesAndIntegerRanges(node.FindProperty("Pick"), "one; 5; 0x10-20", 0, 15);
            // "one" is a choice name and 5 lies in 0..15. 0x10 is 16 and, like 20, falls outside,
            // so each gives one line preceded by CRLF.
            Assert.Equal("\r\nValue 0x10 is not in the range 0..15.\r\nValue 20 is not in the range 0..15.", errors);

            var doc = new XmlDocument();
            doc.LoadXml(node.MetaSchema);
            Assert.Equal("MetaschemaSample", doc.DocumentElement.GetAttribute("type"));
            var name = (XmlElement)doc.SelectSingleNode("/metaschema/property[@name='Name']");
            Assert.Equal("kString", name.GetAttribute("type"));
            // Name carries SerializableProperty and appears in the XML; Count has no such
            // attribute and is absent.
            Assert.Null(doc.SelectSingleNode("/metaschema/property[@name='Count']"));
        }
    }
}
