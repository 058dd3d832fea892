/*
 * Pins down, as exact XML text, how entities are written to and read back from XML by the entity
 * serialization library. Each test builds an entity and, where needed, an XmlSerializationConfig
 * that maps fields to attributes or elements and entity types to element names. It then compares
 * OuterXml with an expected string and usually reads the result back to check field values.
 * SerializeAndGetDocument and SerializeToStream produce an unindented document with no
 * declaration, so comparisons are character-exact. Deserialize reads a document back through the
 * static deserializer, and Clone writes and re-reads into a fresh instance through the instance
 * method. The expected strings fix formats such as Base64 binaries, invariant dates with seven
 * fractional digits, N decimals and R floating values.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;
using MDAUnitTests.Entities;
using MDAUnitTests.Entities.Test;
using NUnit.Framework;
using Vortal.CommonLibrary.Collections;
using Vortal.CommonLibrary.Entities;
using Vortal.CommonLibrary.Serialization;

namespace QuateZo.Tests
{
    /// <summary>
    /// Each test builds its own entities and configurations, and the private helpers at the end
    /// create and dispose their own streams, writers and readers, so no test reads another test's
    /// output.
    /// </summary>
    [TestFixture]
    public class XmlSerializationTests : BaseTest
    {
        /// <summary>
        /// Type code read by reflection from the BaseEntityMetaDataAttribute on
        /// PrimitiveAttributesEntity, once, during type initialisation. If that attribute were
        /// absent, GetCustomAttribute would return null and reading TypeCode would throw inside the
        /// type initializer. Other tests obtain metadata through BaseEntity.GetMetaDataAttribute
        /// instead.
        /// </summary>
        private static int _primAttEntTypeCode = ((BaseEntityMetaDataAttribute)Attribute.GetCustomAttribute(typeof(PrimitiveAttributesEntity), typeof(BaseEntityMetaDataAttribute))).TypeCode;

        /// <summary>
        /// Writing with a null XmlWriter must raise ArgumentNullException; ExpectedException makes
        /// NUnit pass the test only when that exception type escapes the method.
        /// </summary>
        [ExpectedException(typeof(ArgumentNullException))]
        [Test]
        public void SerializeNullWriterException()
        {
            PrimitiveAttributesEntity primitiveEntity = new PrimitiveAttributesEntity();
            // Casting null to XmlWriter gives the literal a type, so the call binds to the
            // writer-taking signature; the config is null as well, and only the exception type is
            // checked.
            primitiveEntity.SerializeToXml((XmlWriter)null, null);
        }

        /// <summary>
        /// Reading counterpart of the previous test: DeserializeFromXml given a null XmlReader must
        /// throw ArgumentNullException.
        /// </summary>
        [ExpectedException(typeof(ArgumentNullException))]
        [Test]
        public void DeserializeNullWriterException()
        {
            PrimitiveAttributesEntity primitiveEntity = new PrimitiveAttributesEntity();
            // The cast gives the null literal the XmlReader type, mirroring the write case above.
            primitiveEntity.DeserializeFromXml((XmlReader)null, null);
        }

        /// <summary>
        /// An empty but non-null config must make serializing TestBaseEntity throw
        /// ArgumentNullException. Compare SerializeAggregationAttributes, where a config with no
        /// AddTypeElementName call still produces a root named after the entity's full type name.
        /// </summary>
        [Test]
        [ExpectedException(typeof (ArgumentNullException))]
        public void NullElementNameException()
        {
            TestBaseEntity entity = new TestBaseEntity();
            XmlSerializationConfig config = new XmlSerializationConfig();
            // The writer and its MemoryStream are created inline and not kept, since the call is
            // expected to throw before any output is inspected.
            entity.SerializeToXml(XmlWriter.Create(new MemoryStream()), config);
        }

        /// <summary>
        /// AddTypeElementName replaces the root element name for this entity's type. No field
        /// mappings are registered, so the expected output is the bare &lt;SerializedElementName
        /// /&gt;. A non-null config therefore writes only the fields it lists, not even Id or
        /// VersionNumber.
        /// </summary>
        [Test]
        public void SerializedElementName()
        {
            PrimitiveAttributesEntity primitiveEntity = new PrimitiveAttributesEntity();
            XmlSerializationConfig config = new XmlSerializationConfig();
            config.AddTypeElementName(primitiveEntity, "SerializedElementName");
            XmlDocument doc = SerializeAndGetDocument(primitiveEntity, config);
            Assert.AreEqual("<SerializedElementName />", doc.OuterXml);
            // The returned entity is discarded; Deserialize asserts it is not null, which is
            // enough to show that a renamed root element can be read back with the same config.
            Deserialize(doc, config);
        }

        /// <summary>
        /// AddFieldSerialization must refuse a null element configuration at registration time,
        /// before anything is serialized.
        /// </summary>
        [ExpectedException(typeof(ArgumentNullException))]
        [Test]
        public void NullElementConfigException()
        {
            PrimitiveAttributesEntity primitiveEntity = new PrimitiveAttributesEntity();
            XmlSerializationConfig config = new XmlSerializationConfig();
            // The cast selects the element-config form of the call for the null argument.
            config.AddFieldSerialization("FieldName", (ElementXmlSerializationConfig)null);
        }

        /// <summary>
        /// Same rule for the attribute-config form: a null AttributeXmlSerializationConfig must be
        /// refused with ArgumentNullException.
        /// </summary>
        [ExpectedException(typeof(ArgumentNullException))]
        [Test]
        public void NullAttributeConfigException()
        {
            PrimitiveAttributesEntity primitiveEntity = new PrimitiveAttributesEntity();
            XmlSerializationConfig config = new XmlSerializationConfig();
            config.AddFieldSerialization("FieldName", (AttributeXmlSerializationConfig)null);
        }

        /// <summary>
        /// A null field name must be refused even when the accompanying attribute config is a valid
        /// instance.
        /// </summary>
        [Test]
        [ExpectedException(typeof (ArgumentNullException))]
        public void NullFieldNameException()
        {
            PrimitiveAttributesEntity primitiveEntity = new PrimitiveAttributesEntity();
            XmlSerializationConfig config = new XmlSerializationConfig();
            config.AddFieldSerialization(null, new AttributeXmlSerializationConfig());
        }

        /// <summary>
        /// An attribute mapping with no SerializedFieldName uses the field's own name for the
        /// attribute. Worked example: Id = long.MaxValue is written as
        /// &lt;SerializePrimitiveFieldAsAttributeWithDefaultName Id="9223372036854775807" /&gt;,
        /// and reading it back must restore the same 64-bit value.
        /// </summary>
        [Test]
        public void SerializePrimitiveFieldAsAttributeWithDefaultName()
        {
            PrimitiveAttributesEntity primitiveEntity = new PrimitiveAttributesEntity();
            // An extreme value: any narrowing or lossy parse on the way back would show up as a
            // mismatch in the final assert.
            primitiveEntity.Id = long.MaxValue;
            XmlSerializationConfig config = new XmlSerializationConfig();
            config.AddTypeElementName(primitiveEntity, "SerializePrimitiveFieldAsAttributeWithDefaultName");
            AttributeXmlSerializationConfig attributeConfig = new AttributeXmlSerializationConfig();
            config.AddFieldSerialization("Id", attributeConfig);
            XmlDocument doc = SerializeAndGetDocument(primitiveEntity, config);
            // The expected text comes from string.Format over the same Id, so the attribute must
            // hold the plain digits of the long with no grouping separators.
            Assert.AreEqual(string.Format("<SerializePrimitiveFieldAsAttributeWithDefaultName Id=\"{0}\" />", primitiveEntity.Id), doc.OuterXml);
            // Reading takes the same config, which is what maps the attribute named Id back onto
            // the Id field.
            PrimitiveAttributesEntity entity = Deserialize(doc, config);
            Assert.AreEqual(primitiveEntity.Id, entity.Id);
        }

        /// <summary>
        /// SerializedFieldName renames the XML attribute independently of the field, so Id is
        /// written as SomeOtherName="9223372036854775807". The same config must be passed when
        /// reading, because only it tells the reader that SomeOtherName feeds Id.
        /// </summary>
        [Test]
        public void SerializePrimitiveFieldAsAttributeWithCustomName()
        {
            PrimitiveAttributesEntity primitiveEntity = new PrimitiveAttributesEntity();
            primitiveEntity.Id = long.MaxValue;
            XmlSerializationConfig config = new XmlSerializationConfig();
            config.AddTypeElementName(primitiveEntity, "SerializePrimitiveFieldAsAttributeWithCustomName");
            AttributeXmlSerializationConfig attributeConfig = new AttributeXmlSerializationConfig();
            attributeConfig.SerializedFieldName = "SomeOtherName";
            config.AddFieldSerialization("Id", attributeConfig);
            XmlDocument doc = SerializeAndGetDocument(primitiveEntity, config);
            // Only the attribute name differs from the default-name case; the value text is the
            // same.
            Assert.AreEqual(string.Format("<SerializePrimitiveFieldAsAttributeWithCustomName SomeOtherName=\"{0}\" />", primitiveEntity.Id), doc.OuterXml);
            PrimitiveAttributesEntity entity = Deserialize(doc, config);
            Assert.AreEqual(primitiveEntity.Id, entity.Id);
        }

        /// <summary>
        /// An element mapping writes the field as a child element whose text is the value, here
        /// &lt;Id&gt;9223372036854775807&lt;/Id&gt;. The renamed root therefore gets an explicit
        /// closing tag instead of being self-closing.
        /// </summary>
        [Test]
        public void SerializePrimitiveFieldAsElementWithDefaultName()
        {
            PrimitiveAttributesEntity primitiveEntity = new PrimitiveAttributesEntity();
            primitiveEntity.Id = long.MaxValue;
            XmlSerializationConfig config = new XmlSerializationConfig();
            config.AddTypeElementName(primitiveEntity, "SerializePrimitiveFieldAsElementWithDefaultName");
            ElementXmlSerializationConfig elementConfig = new ElementXmlSerializationConfig();
            config.AddFieldSerialization("Id", elementConfig);
            XmlDocument doc = SerializeAndGetDocument(primitiveEntity, config);
            Assert.AreEqual(
                string.Format("<SerializePrimitiveFieldAsElementWithDefaultName><Id>{0}</Id></SerializePrimitiveFieldAsElementWithDefaultName>",
                             primitiveEntity.Id),
                doc.OuterXml);
            PrimitiveAttributesEntity entity = Deserialize(doc, config);
            Assert.AreEqual(primitiveEntity.Id, entity.Id);
        }

        /// <summary>
        /// Element counterpart of the custom-name case: SerializedFieldName changes the child
        /// element's tag to SomeOtherName, and the round trip must still fill Id.
        /// </summary>
        [Test]
        public void SerializePrimitiveFieldAsElementWithCustomName()
        {
            PrimitiveAttributesEntity primitiveEntity = new PrimitiveAttributesEntity();
            primitiveEntity.Id = long.MaxValue;
            XmlSerializationConfig config = new XmlSerializationConfig();
            config.AddTypeElementName(primitiveEntity, "SerializePrimitiveFieldAsElementWithCustomName");
            ElementXmlSerializationConfig elementConfig = new ElementXmlSerializationConfig();
            elementConfig.SerializedFieldName = "SomeOtherName";
            config.AddFieldSerialization("Id", elementConfig);
            XmlDocument doc = SerializeAndGetDocument(primitiveEntity, config);
            Assert.AreEqual(
                string.Format("<SerializePrimitiveFieldAsElementWithCustomName><SomeOtherName>{0}</SomeOtherName></SerializePrimitiveFieldAsElementWithCustomName>",
                             primitiveEntity.Id),
                doc.OuterXml);
            PrimitiveAttributesEntity entity = Deserialize(doc, config);
            Assert.AreEqual(primitiveEntity.Id, entity.Id);
        }

        /// <summary>
        /// Id and VersionNumber, the base fields, are mapped like any other field. One
        /// AttributeXmlSerializationConfig instance is registered for both, so a single config
        /// object can serve several fields. The expected output is Id="9223372036854775807"
        /// VersionNumber="-2147483648", in registration order.
        /// </summary>
        [Test]
        public void SerializeBaseEntityFieldsAsAttributes()
        {
            PrimitiveAttributesEntity primitiveEntity = new PrimitiveAttributesEntity();
            primitiveEntity.Id = long.MaxValue;
            // int.MinValue checks that the negative end of the range, sign included, survives the
            // attribute text and the parse back.
            primitiveEntity.VersionNumber = int.MinValue;
            XmlSerializationConfig config = new XmlSerializationConfig();
            config.AddTypeElementName(primitiveEntity, "SerializeBaseEntityFields");
            AttributeXmlSerializationConfig attributeConfig = new AttributeXmlSerializationConfig();
            config.AddFieldSerialization("Id", attributeConfig);
            config.AddFieldSerialization("VersionNumber", attributeConfig);
            XmlDocument doc = SerializeAndGetDocument(primitiveEntity, config);
            Assert.AreEqual(
                string.Format("<SerializeBaseEntityFields Id=\"{0}\" VersionNumber=\"{1}\" />",
                              primitiveEntity.Id, primitiveEntity.VersionNumber),
                doc.OuterXml);
            // Both base fields must read back from attribute text to their exact extreme values.
            PrimitiveAttributesEntity entity = Deserialize(doc, config);
            Assert.AreEqual(primitiveEntity.Id, entity.Id);
            Assert.AreEqual(primitiveEntity.VersionNumber, entity.VersionNumber);
        }

        /// <summary>
        /// With a null config, every primitive field is written as an attribute on a root named
        /// after the entity's full type name, with Id and VersionNumber first. Fields never set
        /// keep their defaults and still appear, as Id="0" VersionNumber="0" shows. Nullable fields
        /// left null, NonPersistedTextAtt and TextListAtt are absent from the expected string.
        /// </summary>
        [Test]
        public void SerializeWithDefaultConfiguration()
        {
            PrimitiveAttributesEntity primEntity = new PrimitiveAttributesEntity();
            // Encoding.Default can differ between platforms, but the expected value is computed
            // from this same array with Convert.ToBase64String, so no particular bytes are
            // assumed.
            primEntity.BinaryAtt = Encoding.Default.GetBytes("A byte array!");
            primEntity.BooleanAtt = true;
            // DateTime.UtcNow carries full tick precision; the expected format MM/dd/yyyy
            // HH:mm:ss.fffffff has seven fractional digits, one per 100-nanosecond tick, so the
            // text keeps the whole value.
            primEntity.DateTimeAtt = DateTime.UtcNow;
            // Under the invariant N format, decimal.MaxValue becomes
            // 79,228,162,514,264,337,593,543,950,335.00, with comma group separators and two
            // decimals.
            primEntity.DecimalAtt = decimal.MaxValue;
            // Under the R format, double.MaxValue becomes 1.7976931348623157E+308, the round-trip
            // form that parses back to the identical double.
            primEntity.DoubleAtt = double.MaxValue;
            primEntity.EnumAtt = PrimitiveAttributeEntityLovEnum.TestVal2;
            primEntity.GuidAtt = Guid.NewGuid();
            primEntity.IntAtt = int.MaxValue;
            primEntity.LongAtt = long.MaxValue;
            primEntity.LongTextAtt = "SOME VERY LONG TEXT";
            primEntity.ShortAtt = short.MaxValue;
            primEntity.SingleAtt = float.MaxValue;
            primEntity.TextAtt = "SOME TEXT";
            XmlDocument doc = SerializeAndGetDocument(primEntity, null);
            // string.Format renders the other values with default formatting: the boolean as True,
            // the enum by its member name TestVal2 and the Guid in its hyphenated form. Only the
            // date, decimal, double and single use explicit invariant formats.
            Assert.AreEqual(
                string.Format("<MDAUnitTests.Entities.Test.PrimitiveAttributesEntity Id=\"0\" VersionNumber=\"0\" BinaryAtt=\"{0}\" BooleanAtt=\"{1}\" DateTimeAtt=\"{2}\" DecimalAtt=\"{3}\" DoubleAtt=\"{4}\" EnumAtt=\"{5}\" GuidAtt=\"{6}\" IntAtt=\"{7}\" LongAtt=\"{8}\" LongTextAtt=\"{9}\" ShortAtt=\"{10}\" SingleAtt=\"{11}\" TextAtt=\"{12}\" />",
                              Convert.ToBase64String(primEntity.BinaryAtt),
                              primEntity.BooleanAtt,
                              primEntity.DateTimeAtt.ToString("MM/dd/yyyy HH:mm:ss.fffffff", CultureInfo.InvariantCulture.DateTimeFormat),
                              primEntity.DecimalAtt.ToString("N", CultureInfo.InvariantCulture.NumberFormat),
                              primEntity.DoubleAtt.ToString("R", CultureInfo.InvariantCulture.NumberFormat),
                              primEntity.EnumAtt,
                              primEntity.GuidAtt,
                              primEntity.IntAtt,
                              primEntity.LongAtt,
                              primEntity.LongTextAtt,
                              primEntity.ShortAtt,
                              primEntity.SingleAtt.ToString("R", CultureInfo.InvariantCulture.NumberFormat),
                              primEntity.TextAtt),
                doc.OuterXml);

            // The aggregation document and the first composition document are only produced, not
            // compared. These calls check that writing with a null config completes for those
            // entity types.
            AggregationAttributesEntity aggEntity = new AggregationAttributesEntity();
            aggEntity.AggregationId = 1;
            aggEntity.AggregationListIds.Add(1);
            aggEntity.AggregationListIds.Add(2);
            aggEntity.AggregationListIds.Add(3);
            doc = SerializeAndGetDocument(aggEntity, null);

            // A composition child is written nested: <Composition> wraps a full element for the
            // child, named after its full type name and carrying its own Id, VersionNumber and
            // Name attributes.
            CompositionAttributesEntity compEntity = new CompositionAttributesEntity();
            compEntity.Composition = new ChildEntity();
            compEntity.Composition.Id = 1;
            compEntity.Composition.Name = "Name";
            doc = SerializeAndGetDocument(compEntity, null);
            // Three children get VersionNumber i and Name "Name" + i; for i = 2 that is
            // VersionNumber="2" Name="Name2". Their Id stays 0 because it is never set.
            for (int i = 0; i < 3; i++)
            {
                ChildEntityList child = new ChildEntityList();
                child.VersionNumber = i;
                child.Name = "Name" + i.ToString();
                compEntity.CompositionList.Add(child);
            }
            doc = SerializeAndGetDocument(compEntity, null);
            // A list composition is written as
            // <CompositionList><Items>…</Items></CompositionList>, one child element per item in
            // list order. No RemovedIds block is expected because nothing has been removed.
            Assert.AreEqual(
                string.Format("<MDAUnitTests.Entities.Test.CompositionAttributesEntity Id=\"0\" VersionNumber=\"0\"><Composition><MDAUnitTests.Entities.Test.ChildEntity Id=\"1\" VersionNumber=\"0\" Name=\"{1}\" /></Composition><CompositionList><Items><MDAUnitTests.Entities.Test.ChildEntityList Id=\"0\" VersionNumber=\"0\" Name=\"Name0\" /><MDAUnitTests.Entities.Test.ChildEntityList Id=\"0\" VersionNumber=\"1\" Name=\"Name1\" /><MDAUnitTests.Entities.Test.ChildEntityList Id=\"0\" VersionNumber=\"2\" Name=\"Name2\" /></Items></CompositionList></MDAUnitTests.Entities.Test.CompositionAttributesEntity>",
                              compEntity.Composition.Id, compEntity.Composition.Name),
                doc.OuterXml);
        }

        /// <summary>
        /// Explicit attribute mappings for every primitive field, plain and nullable. Id and
        /// VersionNumber are not registered, so unlike the null-config case they are absent from
        /// the output. The first expected string holds only the thirteen non-nullable attributes;
        /// after the nullable fields are filled, all twenty-six appear.
        /// </summary>
        [Test]
        public void SerializePrimitiveAttributesAsAttributes()
        {
            // The helper supplies an entity whose non-nullable fields hold values; the nullable
            // fields get values by hand further down.
            PrimitiveAttributesEntity primEntity = Helper.CreatePrimitiveAttributesEntityWithNonNullableAttributes();
            XmlSerializationConfig config = new XmlSerializationConfig();
            // One shared attribute config serves every field, so each attribute takes its field's
            // own name.
            AttributeXmlSerializationConfig attributeConfig = new AttributeXmlSerializationConfig();
            config.AddFieldSerialization("BinaryAtt", attributeConfig);
            config.AddFieldSerialization("BinaryNullableAtt", attributeConfig);
            config.AddFieldSerialization("BooleanAtt", attributeConfig);
            config.AddFieldSerialization("BooleanNullableAtt", attributeConfig);
            config.AddFieldSerialization("DateTimeAtt", attributeConfig);
            config.AddFieldSerialization("DateTimeNullableAtt", attributeConfig);
            config.AddFieldSerialization("DecimalAtt", attributeConfig);
            config.AddFieldSerialization("DecimalNullableAtt", attributeConfig);
            config.AddFieldSerialization("DoubleAtt", attributeConfig);
            config.AddFieldSerialization("DoubleNullableAtt", attributeConfig);
            config.AddFieldSerialization("EnumAtt", attributeConfig);
            config.AddFieldSerialization("EnumNullableAtt", attributeConfig);
            config.AddFieldSerialization("GuidAtt", attributeConfig);
            config.AddFieldSerialization("GuidNullableAtt", attributeConfig);
            config.AddFieldSerialization("IntAtt", attributeConfig);
            config.AddFieldSerialization("IntNullableAtt", attributeConfig);
            config.AddFieldSerialization("LongAtt", attributeConfig);
            config.AddFieldSerialization("LongNullableAtt", attributeConfig);
            config.AddFieldSerialization("LongTextAtt", attributeConfig);
            config.AddFieldSerialization("LongTextNullableAtt", attributeConfig);
            config.AddFieldSerialization("ShortAtt", attributeConfig);
            config.AddFieldSerialization("ShortNullableAtt", attributeConfig);
            config.AddFieldSerialization("SingleAtt", attributeConfig);
            config.AddFieldSerialization("SingleNullableAtt", attributeConfig);
            config.AddFieldSerialization("TextAtt", attributeConfig);
            config.AddFieldSerialization("TextNullableAtt", attributeConfig);
            // The expected attribute order follows the order in which fields were registered
            // above. Nullable fields that are null drop out entirely instead of being written as
            // empty attributes.
            XmlDocument doc = SerializeAndGetDocument(primEntity, config);
            Assert.AreEqual(
                string.Format("<MDAUnitTests.Entities.Test.PrimitiveAttributesEntity BinaryAtt=\"{0}\" BooleanAtt=\"{1}\" DateTimeAtt=\"{2}\" DecimalAtt=\"{3}\" DoubleAtt=\"{4}\" EnumAtt=\"{5}\" GuidAtt=\"{6}\" IntAtt=\"{7}\" LongAtt=\"{8}\" LongTextAtt=\"{9}\" ShortAtt=\"{10}\" SingleAtt=\"{11}\" TextAtt=\"{12}\" />",
                              Convert.ToBase64String(primEntity.BinaryAtt),
                              primEntity.BooleanAtt,
                              primEntity.DateTimeAtt.ToString("MM/dd/yyyy HH:mm:ss.fffffff", CultureInfo.InvariantCulture.DateTimeFormat),
                              primEntity.DecimalAtt.ToString("N", CultureInfo.InvariantCulture.NumberFormat),
                              primEntity.DoubleAtt.ToString("R", CultureInfo.InvariantCulture.NumberFormat),
                              primEntity.EnumAtt,
                              primEntity.GuidAtt,
                              primEntity.IntAtt,
                              primEntity.LongAtt,
                              primEntity.LongTextAtt,
                              primEntity.ShortAtt,
                              primEntity.SingleAtt.ToString("R", CultureInfo.InvariantCulture.NumberFormat),
                              primEntity.TextAtt),
                doc.OuterXml);
            // First-pass round trip. Binary fields are compared by length and then byte by byte
            // with SequenceEqual, and each remaining field is compared with its original.
            PrimitiveAttributesEntity readPrimEntity = Deserialize(doc, config);
            Assert.AreEqual(primEntity.BinaryAtt.Length, readPrimEntity.BinaryAtt.Length);
            Assert.IsTrue(primEntity.BinaryAtt.SequenceEqual(readPrimEntity.BinaryAtt));
            Assert.IsTrue(primEntity.BinaryAtt.SequenceEqual(readPrimEntity.BinaryAtt));
            // The nullable fields went out as absent attributes, so these asserts expect them to
            // read back as null, not as type defaults.
            Assert.AreEqual(primEntity.BinaryNullableAtt, readPrimEntity.BinaryNullableAtt);
            Assert.AreEqual(primEntity.BooleanAtt, readPrimEntity.BooleanAtt);
            Assert.AreEqual(primEntity.BooleanNullableAtt, readPrimEntity.BooleanNullableAtt);
            // DateTime equality compares ticks only, so a changed Kind after parsing would pass
            // here, but a lost fractional digit would not.
            Assert.AreEqual(primEntity.DateTimeAtt, readPrimEntity.DateTimeAtt);
            Assert.AreEqual(primEntity.DateTimeNullableAtt, readPrimEntity.DateTimeNullableAtt);
            Assert.AreEqual(primEntity.DecimalAtt, readPrimEntity.DecimalAtt);
            Assert.AreEqual(primEntity.DecimalNullableAtt, readPrimEntity.DecimalNullableAtt);
            Assert.AreEqual(primEntity.DoubleAtt, readPrimEntity.DoubleAtt);
            Assert.AreEqual(primEntity.DoubleNullableAtt, readPrimEntity.DoubleNullableAtt);
            Assert.AreEqual(primEntity.EnumAtt, readPrimEntity.EnumAtt);
            Assert.AreEqual(primEntity.EnumNullableAtt, readPrimEntity.EnumNullableAtt);
            Assert.AreEqual(primEntity.GuidAtt, readPrimEntity.GuidAtt);
            Assert.AreEqual(primEntity.GuidNullableAtt, readPrimEntity.GuidNullableAtt);
            Assert.AreEqual(primEntity.IntAtt, readPrimEntity.IntAtt);
            Assert.AreEqual(primEntity.IntNullableAtt, readPrimEntity.IntNullableAtt);
            Assert.AreEqual(primEntity.LongAtt, readPrimEntity.LongAtt);
            Assert.AreEqual(primEntity.LongNullableAtt, readPrimEntity.LongNullableAtt);
            Assert.AreEqual(primEntity.LongTextAtt, readPrimEntity.LongTextAtt);
            Assert.AreEqual(primEntity.LongTextNullableAtt, readPrimEntity.LongTextNullableAtt);
            Assert.AreEqual(primEntity.ShortAtt, readPrimEntity.ShortAtt);
            Assert.AreEqual(primEntity.ShortNullableAtt, readPrimEntity.ShortNullableAtt);
            // Singles and doubles are compared exactly, with no tolerance, which holds only if the
            // written text parses back to the same value.
            Assert.AreEqual(primEntity.SingleAtt, readPrimEntity.SingleAtt);
            Assert.AreEqual(primEntity.SingleNullableAtt, readPrimEntity.SingleNullableAtt);
            Assert.AreEqual(primEntity.TextAtt, readPrimEntity.TextAtt);
            Assert.AreEqual(primEntity.TextNullableAtt, readPrimEntity.TextNullableAtt);
            // Second pass: every nullable field gets a value, so the present-value path of each
            // type is written and checked as well.
            primEntity.BinaryNullableAtt = Encoding.Default.GetBytes("A byte array!");
            primEntity.BooleanNullableAtt = true;
            primEntity.DateTimeNullableAtt = DateTime.UtcNow;
            primEntity.DecimalNullableAtt = decimal.MaxValue;
            primEntity.DoubleNullableAtt = double.MaxValue;
            primEntity.EnumNullableAtt = PrimitiveAttributeEntityLovEnum.TestVal2;
            primEntity.GuidNullableAtt = Guid.NewGuid();
            primEntity.IntNullableAtt = int.MaxValue;
            primEntity.LongNullableAtt = long.MaxValue;
            primEntity.LongTextNullableAtt = "SOME VERY LONG TEXT";
            primEntity.ShortNullableAtt = short.MaxValue;
            primEntity.SingleNullableAtt = float.MaxValue;
            primEntity.TextNullableAtt = "SOME TEXT";
            // Written again with the same config. Each nullable attribute now follows its
            // non-nullable partner, for example BinaryAtt then BinaryNullableAtt. The expected
            // string uses .Value to apply the same invariant formats to the wrapped values.
            doc = SerializeAndGetDocument(primEntity, config);
            Assert.AreEqual(
                string.Format("<MDAUnitTests.Entities.Test.PrimitiveAttributesEntity BinaryAtt=\"{0}\" BinaryNullableAtt=\"{13}\" BooleanAtt=\"{1}\" BooleanNullableAtt=\"{14}\" DateTimeAtt=\"{2}\" DateTimeNullableAtt=\"{15}\" DecimalAtt=\"{3}\" DecimalNullableAtt=\"{16}\" DoubleAtt=\"{4}\" DoubleNullableAtt=\"{17}\" EnumAtt=\"{5}\" EnumNullableAtt=\"{18}\" GuidAtt=\"{6}\" GuidNullableAtt=\"{19}\" IntAtt=\"{7}\" IntNullableAtt=\"{20}\" LongAtt=\"{8}\" LongNullableAtt=\"{21}\" LongTextAtt=\"{9}\" LongTextNullableAtt=\"{22}\" ShortAtt=\"{10}\" ShortNullableAtt=\"{23}\" SingleAtt=\"{11}\" SingleNullableAtt=\"{24}\" TextAtt=\"{12}\" TextNullableAtt=\"{25}\" />",
                              Convert.ToBase64String(primEntity.BinaryAtt),
                              primEntity.BooleanAtt,
                              primEntity.DateTimeAtt.ToString("MM/dd/yyyy HH:mm:ss.fffffff", CultureInfo.InvariantCulture.DateTimeFormat),
                              primEntity.DecimalAtt.ToString("N", CultureInfo.InvariantCulture.NumberFormat),
                              primEntity.DoubleAtt.ToString("R", CultureInfo.InvariantCulture.NumberFormat),
                              primEntity.EnumAtt,
                              primEntity.GuidAtt,
                              primEntity.IntAtt,
                              primEntity.LongAtt,
                              primEntity.LongTextAtt,
                              primEntity.ShortAtt,
                              primEntity.SingleAtt.ToString("R", CultureInfo.InvariantCulture.NumberFormat),
                              primEntity.TextAtt,
                              Convert.ToBase64String(primEntity.BinaryNullableAtt),
                              primEntity.BooleanNullableAtt,
                              primEntity.DateTimeNullableAtt.Value.ToString("MM/dd/yyyy HH:mm:ss.fffffff", CultureInfo.InvariantCulture.DateTimeFormat),
                              primEntity.DecimalNullableAtt.Value.ToString("N", CultureInfo.InvariantCulture.NumberFormat),
                              primEntity.DoubleNullableAtt.Value.ToString("R", CultureInfo.InvariantCulture.NumberFormat),
                              primEntity.EnumNullableAtt,
                              primEntity.GuidNullableAtt,
                              primEntity.IntNullableAtt,
                              primEntity.LongNullableAtt,
                              primEntity.LongTextNullableAtt,
                              primEntity.ShortNullableAtt,
                              primEntity.SingleNullableAtt.Value.ToString("R", CultureInfo.InvariantCulture.NumberFormat),
                              primEntity.TextNullableAtt),
                doc.OuterXml);
        }

        /// <summary>
        /// Element-mapped counterpart of the previous test, also covering NonPersistedTextAtt and
        /// the string list TextListAtt. It makes three passes over one entity and config: nullable
        /// fields null; then filled, with an empty list; then with a three-item list. Each pass
        /// checks both the XML and the round trip.
        /// </summary>
        [Test]
        public void SerializePrimitiveAttributesAsElements()
        {
            PrimitiveAttributesEntity primEntity = Helper.CreatePrimitiveAttributesEntityWithNonNullableAttributes();
            XmlSerializationConfig config = new XmlSerializationConfig();
            ElementXmlSerializationConfig elementConfig = new ElementXmlSerializationConfig();
            config.AddFieldSerialization("BinaryAtt", elementConfig);
            config.AddFieldSerialization("BinaryNullableAtt", elementConfig);
            config.AddFieldSerialization("BooleanAtt", elementConfig);
            config.AddFieldSerialization("BooleanNullableAtt", elementConfig);
            config.AddFieldSerialization("DateTimeAtt", elementConfig);
            config.AddFieldSerialization("DateTimeNullableAtt", elementConfig);
            config.AddFieldSerialization("DecimalAtt", elementConfig);
            config.AddFieldSerialization("DecimalNullableAtt", elementConfig);
            config.AddFieldSerialization("DoubleAtt", elementConfig);
            config.AddFieldSerialization("DoubleNullableAtt", elementConfig);
            config.AddFieldSerialization("EnumAtt", elementConfig);
            config.AddFieldSerialization("EnumNullableAtt", elementConfig);
            config.AddFieldSerialization("GuidAtt", elementConfig);
            config.AddFieldSerialization("GuidNullableAtt", elementConfig);
            config.AddFieldSerialization("IntAtt", elementConfig);
            config.AddFieldSerialization("IntNullableAtt", elementConfig);
            config.AddFieldSerialization("LongAtt", elementConfig);
            config.AddFieldSerialization("LongNullableAtt", elementConfig);
            config.AddFieldSerialization("LongTextAtt", elementConfig);
            config.AddFieldSerialization("LongTextNullableAtt", elementConfig);
            config.AddFieldSerialization("ShortAtt", elementConfig);
            config.AddFieldSerialization("ShortNullableAtt", elementConfig);
            config.AddFieldSerialization("SingleAtt", elementConfig);
            config.AddFieldSerialization("SingleNullableAtt", elementConfig);
            config.AddFieldSerialization("TextAtt", elementConfig);
            config.AddFieldSerialization("TextNullableAtt", elementConfig);
            // NonPersistedTextAtt and TextListAtt are registered too; both are null in the first
            // pass and missing from the first expected string.
            config.AddFieldSerialization("NonPersistedTextAtt", elementConfig);
            config.AddFieldSerialization("TextListAtt", elementConfig);
            XmlDocument doc = SerializeAndGetDocument(primEntity, config);
            // In element form each value is the text of a child element. Null nullable fields, a
            // null NonPersistedTextAtt and a null TextListAtt produce no element at all.
            Assert.AreEqual(
                string.Format("<MDAUnitTests.Entities.Test.PrimitiveAttributesEntity><BinaryAtt>{0}</BinaryAtt><BooleanAtt>{1}</BooleanAtt><DateTimeAtt>{2}</DateTimeAtt><DecimalAtt>{3}</DecimalAtt><DoubleAtt>{4}</DoubleAtt><EnumAtt>{5}</EnumAtt><GuidAtt>{6}</GuidAtt><IntAtt>{7}</IntAtt><LongAtt>{8}</LongAtt><LongTextAtt>{9}</LongTextAtt><ShortAtt>{10}</ShortAtt><SingleAtt>{11}</SingleAtt><TextAtt>{12}</TextAtt></MDAUnitTests.Entities.Test.PrimitiveAttributesEntity>",
                              Convert.ToBase64String(primEntity.BinaryAtt),
                              primEntity.BooleanAtt,
                              primEntity.DateTimeAtt.ToString("MM/dd/yyyy HH:mm:ss.fffffff", CultureInfo.InvariantCulture.DateTimeFormat),
                              primEntity.DecimalAtt.ToString("N", CultureInfo.InvariantCulture.NumberFormat),
                              primEntity.DoubleAtt.ToString("R", CultureInfo.InvariantCulture.NumberFormat),
                              primEntity.EnumAtt,
                              primEntity.GuidAtt,
                              primEntity.IntAtt,
                              primEntity.LongAtt,
                              primEntity.LongTextAtt,
                              primEntity.ShortAtt,
                              primEntity.SingleAtt.ToString("R", CultureInfo.InvariantCulture.NumberFormat),
                              primEntity.TextAtt),
                doc.OuterXml);
            // The round trip uses the same config; nullable fields absent from the XML must come
            // back null.
            PrimitiveAttributesEntity readPrimEntity = Deserialize(doc, config);
            Assert.AreEqual(primEntity.BinaryAtt.Length, readPrimEntity.BinaryAtt.Length);
            Assert.IsTrue(primEntity.BinaryAtt.SequenceEqual(readPrimEntity.BinaryAtt));
            Assert.AreEqual(primEntity.BinaryNullableAtt, readPrimEntity.BinaryNullableAtt);
            Assert.AreEqual(primEntity.BooleanAtt, readPrimEntity.BooleanAtt);
            Assert.AreEqual(primEntity.BooleanNullableAtt, readPrimEntity.BooleanNullableAtt);
            Assert.AreEqual(primEntity.DateTimeAtt, readPrimEntity.DateTimeAtt);
            Assert.AreEqual(primEntity.DateTimeNullableAtt, readPrimEntity.DateTimeNullableAtt);
            Assert.AreEqual(primEntity.DecimalAtt, readPrimEntity.DecimalAtt);
            Assert.AreEqual(primEntity.DecimalNullableAtt, readPrimEntity.DecimalNullableAtt);
            Assert.AreEqual(primEntity.DoubleAtt, readPrimEntity.DoubleAtt);
            Assert.AreEqual(primEntity.DoubleNullableAtt, readPrimEntity.DoubleNullableAtt);
            Assert.AreEqual(primEntity.EnumAtt, readPrimEntity.EnumAtt);
            Assert.AreEqual(primEntity.EnumNullableAtt, readPrimEntity.EnumNullableAtt);
            Assert.AreEqual(primEntity.GuidAtt, readPrimEntity.GuidAtt);
            Assert.AreEqual(primEntity.GuidNullableAtt, readPrimEntity.GuidNullableAtt);
            Assert.AreEqual(primEntity.IntAtt, readPrimEntity.IntAtt);
            Assert.AreEqual(primEntity.IntNullableAtt, readPrimEntity.IntNullableAtt);
            Assert.AreEqual(primEntity.LongAtt, readPrimEntity.LongAtt);
            Assert.AreEqual(primEntity.LongNullableAtt, readPrimEntity.LongNullableAtt);
            Assert.AreEqual(primEntity.LongTextAtt, readPrimEntity.LongTextAtt);
            Assert.AreEqual(primEntity.LongTextNullableAtt, readPrimEntity.LongTextNullableAtt);
            Assert.AreEqual(primEntity.ShortAtt, readPrimEntity.ShortAtt);
            Assert.AreEqual(primEntity.ShortNullableAtt, readPrimEntity.ShortNullableAtt);
            Assert.AreEqual(primEntity.SingleAtt, readPrimEntity.SingleAtt);
            Assert.AreEqual(primEntity.SingleNullableAtt, readPrimEntity.SingleNullableAtt);
            Assert.AreEqual(primEntity.TextAtt, readPrimEntity.TextAtt);
            Assert.AreEqual(primEntity.TextNullableAtt, readPrimEntity.TextNullableAtt);
            Assert.AreEqual(primEntity.NonPersistedTextAtt, readPrimEntity.NonPersistedTextAtt);
            // A list that was null on the way out must still be null after reading.
            Assert.IsNull(readPrimEntity.TextListAtt);
            primEntity.BinaryNullableAtt = Encoding.Default.GetBytes("A byte array!");
            primEntity.BooleanNullableAtt = true;
            primEntity.DateTimeNullableAtt = DateTime.UtcNow;
            primEntity.DecimalNullableAtt = decimal.MaxValue;
            primEntity.DoubleNullableAtt = double.MaxValue;
            primEntity.EnumNullableAtt = PrimitiveAttributeEntityLovEnum.TestVal2;
            primEntity.GuidNullableAtt = Guid.NewGuid();
            primEntity.IntNullableAtt = int.MaxValue;
            primEntity.LongNullableAtt = long.MaxValue;
            primEntity.LongTextNullableAtt = "SOME VERY LONG TEXT";
            primEntity.ShortNullableAtt = short.MaxValue;
            primEntity.SingleNullableAtt = float.MaxValue;
            primEntity.TextNullableAtt = "SOME TEXT";
            // NonPersistedTextAtt now carries text, so it must appear as its own element and
            // survive the round trip.
            primEntity.NonPersistedTextAtt = "Non Persisted Text";
            // An empty list differs from null on write: it becomes the empty element <TextListAtt
            // />. The assert after the next read still expects null, so an empty list does not
            // come back as an empty instance.
            primEntity.TextListAtt = new CustomList<string>();
            doc = SerializeAndGetDocument(primEntity, config);
            Assert.AreEqual(
                string.Format("<MDAUnitTests.Entities.Test.PrimitiveAttributesEntity><BinaryAtt>{0}</BinaryAtt><BinaryNullableAtt>{1}</BinaryNullableAtt><BooleanAtt>{2}</BooleanAtt><BooleanNullableAtt>{3}</BooleanNullableAtt><DateTimeAtt>{4}</DateTimeAtt><DateTimeNullableAtt>{5}</DateTimeNullableAtt><DecimalAtt>{6}</DecimalAtt><DecimalNullableAtt>{7}</DecimalNullableAtt><DoubleAtt>{8}</DoubleAtt><DoubleNullableAtt>{9}</DoubleNullableAtt><EnumAtt>{10}</EnumAtt><EnumNullableAtt>{11}</EnumNullableAtt><GuidAtt>{12}</GuidAtt><GuidNullableAtt>{13}</GuidNullableAtt><IntAtt>{14}</IntAtt><IntNullableAtt>{15}</IntNullableAtt><LongAtt>{16}</LongAtt><LongNullableAtt>{17}</LongNullableAtt><LongTextAtt>{18}</LongTextAtt><LongTextNullableAtt>{19}</LongTextNullableAtt><ShortAtt>{20}</ShortAtt><ShortNullableAtt>{21}</ShortNullableAtt><SingleAtt>{22}</SingleAtt><SingleNullableAtt>{23}</SingleNullableAtt><TextAtt>{24}</TextAtt><TextNullableAtt>{25}</TextNullableAtt><NonPersistedTextAtt>{26}</NonPersistedTextAtt><TextListAtt /></MDAUnitTests.Entities.Test.PrimitiveAttributesEntity>",
                              Convert.ToBase64String(primEntity.BinaryAtt),
                              Convert.ToBase64String(primEntity.BinaryNullableAtt),
                              primEntity.BooleanAtt,
                              primEntity.BooleanNullableAtt,
                              primEntity.DateTimeAtt.ToString("MM/dd/yyyy HH:mm:ss.fffffff", CultureInfo.InvariantCulture.DateTimeFormat),
                              primEntity.DateTimeNullableAtt.Value.ToString("MM/dd/yyyy HH:mm:ss.fffffff", CultureInfo.InvariantCulture.DateTimeFormat),
                              primEntity.DecimalAtt.ToString("N", CultureInfo.InvariantCulture.NumberFormat),
                              primEntity.DecimalNullableAtt.Value.ToString("N", CultureInfo.InvariantCulture.NumberFormat),
                              primEntity.DoubleAtt.ToString("R", CultureInfo.InvariantCulture.NumberFormat),
                              primEntity.DoubleNullableAtt.Value.ToString("R", CultureInfo.InvariantCulture.NumberFormat),
                              primEntity.EnumAtt,
                              primEntity.EnumNullableAtt,
                              primEntity.GuidAtt,
                              primEntity.GuidNullableAtt,
                              primEntity.IntAtt,
                              primEntity.IntNullableAtt,
                              primEntity.LongAtt,
                              primEntity.LongNullableAtt,
                              primEntity.LongTextAtt,
                              primEntity.LongTextNullableAtt,
                              primEntity.ShortAtt,
                              primEntity.ShortNullableAtt,
                              primEntity.SingleAtt.ToString("R", CultureInfo.InvariantCulture.NumberFormat),
                              primEntity.SingleNullableAtt.Value.ToString("R", CultureInfo.InvariantCulture.NumberFormat),
                              primEntity.TextAtt,
                              primEntity.TextNullableAtt,
                              primEntity.NonPersistedTextAtt),
                doc.OuterXml);
            // Second-pass round trip; binary nullable content is now present and is compared by
            // length and by bytes like the non-nullable binary.
            readPrimEntity = Deserialize(doc, config);
            Assert.AreEqual(primEntity.BinaryAtt.Length, readPrimEntity.BinaryAtt.Length);
            Assert.IsTrue(primEntity.BinaryAtt.SequenceEqual(readPrimEntity.BinaryAtt));
            Assert.AreEqual(primEntity.BinaryNullableAtt.Length, readPrimEntity.BinaryNullableAtt.Length);
            Assert.IsTrue(primEntity.BinaryNullableAtt.SequenceEqual(readPrimEntity.BinaryNullableAtt));
            Assert.AreEqual(primEntity.BooleanAtt, readPrimEntity.BooleanAtt);
            Assert.AreEqual(primEntity.BooleanNullableAtt, readPrimEntity.BooleanNullableAtt);
            Assert.AreEqual(primEntity.DateTimeAtt, readPrimEntity.DateTimeAtt);
            Assert.AreEqual(primEntity.DateTimeNullableAtt, readPrimEntity.DateTimeNullableAtt);
            Assert.AreEqual(primEntity.DecimalAtt, readPrimEntity.DecimalAtt);
            Assert.AreEqual(primEntity.DecimalNullableAtt, readPrimEntity.DecimalNullableAtt);
            Assert.AreEqual(primEntity.DoubleAtt, readPrimEntity.DoubleAtt);
            Assert.AreEqual(primEntity.DoubleNullableAtt, readPrimEntity.DoubleNullableAtt);
            Assert.AreEqual(primEntity.EnumAtt, readPrimEntity.EnumAtt);
            Assert.AreEqual(primEntity.EnumNullableAtt, readPrimEntity.EnumNullableAtt);
            Assert.AreEqual(primEntity.GuidAtt, readPrimEntity.GuidAtt);
            Assert.AreEqual(primEntity.GuidNullableAtt, readPrimEntity.GuidNullableAtt);
            Assert.AreEqual(primEntity.IntAtt, readPrimEntity.IntAtt);
            Assert.AreEqual(primEntity.IntNullableAtt, readPrimEntity.IntNullableAtt);
            Assert.AreEqual(primEntity.LongAtt, readPrimEntity.LongAtt);
            Assert.AreEqual(primEntity.LongNullableAtt, readPrimEntity.LongNullableAtt);
            Assert.AreEqual(primEntity.LongTextAtt, readPrimEntity.LongTextAtt);
            Assert.AreEqual(primEntity.LongTextNullableAtt, readPrimEntity.LongTextNullableAtt);
            Assert.AreEqual(primEntity.ShortAtt, readPrimEntity.ShortAtt);
            Assert.AreEqual(primEntity.ShortNullableAtt, readPrimEntity.ShortNullableAtt);
            Assert.AreEqual(primEntity.SingleAtt, readPrimEntity.SingleAtt);
            Assert.AreEqual(primEntity.SingleNullableAtt, readPrimEntity.SingleNullableAtt);
            Assert.AreEqual(primEntity.TextAtt, readPrimEntity.TextAtt);
            Assert.AreEqual(primEntity.TextNullableAtt, readPrimEntity.TextNullableAtt);
            Assert.AreEqual(primEntity.NonPersistedTextAtt, readPrimEntity.NonPersistedTextAtt);
            // Reading <TextListAtt /> leaves the field null, so code after a round trip must not
            // assume an empty list.
            Assert.IsNull(readPrimEntity.TextListAtt);
            // Items go into the CustomList instance assigned above, and each is written as an
            // <Item> child in insertion order: First, Second, Third.
            primEntity.TextListAtt.Add("First");
            primEntity.TextListAtt.Add("Second");
            primEntity.TextListAtt.Add("Third");
            doc = SerializeAndGetDocument(primEntity, config);
            Assert.AreEqual(
                string.Format("<MDAUnitTests.Entities.Test.PrimitiveAttributesEntity><BinaryAtt>{0}</BinaryAtt><BinaryNullableAtt>{1}</BinaryNullableAtt><BooleanAtt>{2}</BooleanAtt><BooleanNullableAtt>{3}</BooleanNullableAtt><DateTimeAtt>{4}</DateTimeAtt><DateTimeNullableAtt>{5}</DateTimeNullableAtt><DecimalAtt>{6}</DecimalAtt><DecimalNullableAtt>{7}</DecimalNullableAtt><DoubleAtt>{8}</DoubleAtt><DoubleNullableAtt>{9}</DoubleNullableAtt><EnumAtt>{10}</EnumAtt><EnumNullableAtt>{11}</EnumNullableAtt><GuidAtt>{12}</GuidAtt><GuidNullableAtt>{13}</GuidNullableAtt><IntAtt>{14}</IntAtt><IntNullableAtt>{15}</IntNullableAtt><LongAtt>{16}</LongAtt><LongNullableAtt>{17}</LongNullableAtt><LongTextAtt>{18}</LongTextAtt><LongTextNullableAtt>{19}</LongTextNullableAtt><ShortAtt>{20}</ShortAtt><ShortNullableAtt>{21}</ShortNullableAtt><SingleAtt>{22}</SingleAtt><SingleNullableAtt>{23}</SingleNullableAtt><TextAtt>{24}</TextAtt><TextNullableAtt>{25}</TextNullableAtt><NonPersistedTextAtt>{26}</NonPersistedTextAtt><TextListAtt><Item>First</Item><Item>Second</Item><Item>Third</Item></TextListAtt></MDAUnitTests.Entities.Test.PrimitiveAttributesEntity>",
                              Convert.ToBase64String(primEntity.BinaryAtt),
                              Convert.ToBase64String(primEntity.BinaryNullableAtt),
                              primEntity.BooleanAtt,
                              primEntity.BooleanNullableAtt,
                              primEntity.DateTimeAtt.ToString("MM/dd/yyyy HH:mm:ss.fffffff", CultureInfo.InvariantCulture.DateTimeFormat),
                              primEntity.DateTimeNullableAtt.Value.ToString("MM/dd/yyyy HH:mm:ss.fffffff", CultureInfo.InvariantCulture.DateTimeFormat),
                              primEntity.DecimalAtt.ToString("N", CultureInfo.InvariantCulture.NumberFormat),
                              primEntity.DecimalNullableAtt.Value.ToString("N", CultureInfo.InvariantCulture.NumberFormat),
                              primEntity.DoubleAtt.ToString("R", CultureInfo.InvariantCulture.NumberFormat),
                              primEntity.DoubleNullableAtt.Value.ToString("R", CultureInfo.InvariantCulture.NumberFormat),
                              primEntity.EnumAtt,
                              primEntity.EnumNullableAtt,
                              primEntity.GuidAtt,
                              primEntity.GuidNullableAtt,
                              primEntity.IntAtt,
                              primEntity.IntNullableAtt,
                              primEntity.LongAtt,
                              primEntity.LongNullableAtt,
                              primEntity.LongTextAtt,
                              primEntity.LongTextNullableAtt,
                              primEntity.ShortAtt,
                              primEntity.ShortNullableAtt,
                              primEntity.SingleAtt.ToString("R", CultureInfo.InvariantCulture.NumberFormat),
                              primEntity.SingleNullableAtt.Value.ToString("R", CultureInfo.InvariantCulture.NumberFormat),
                              primEntity.TextAtt,
                              primEntity.TextNullableAtt,
                              primEntity.NonPersistedTextAtt),
                doc.OuterXml);
            // Third-pass round trip; apart from the list, the fields are unchanged from the second
            // pass.
            readPrimEntity = Deserialize(doc, config);
            Assert.AreEqual(primEntity.BinaryAtt.Length, readPrimEntity.BinaryAtt.Length);
            Assert.IsTrue(primEntity.BinaryAtt.SequenceEqual(readPrimEntity.BinaryAtt));
            Assert.AreEqual(primEntity.BinaryNullableAtt.Length, readPrimEntity.BinaryNullableAtt.Length);
            Assert.IsTrue(primEntity.BinaryNullableAtt.SequenceEqual(readPrimEntity.BinaryNullableAtt));
            Assert.AreEqual(primEntity.BooleanAtt, readPrimEntity.BooleanAtt);
            Assert.AreEqual(primEntity.BooleanNullableAtt, readPrimEntity.BooleanNullableAtt);
            Assert.AreEqual(primEntity.DateTimeAtt, readPrimEntity.DateTimeAtt);
            Assert.AreEqual(primEntity.DateTimeNullableAtt, readPrimEntity.DateTimeNullableAtt);
            Assert.AreEqual(primEntity.DecimalAtt, readPrimEntity.DecimalAtt);
            Assert.AreEqual(primEntity.DecimalNullableAtt, readPrimEntity.DecimalNullableAtt);
            Assert.AreEqual(primEntity.DoubleAtt, readPrimEntity.DoubleAtt);
            Assert.AreEqual(primEntity.DoubleNullableAtt, readPrimEntity.DoubleNullableAtt);
            Assert.AreEqual(primEntity.EnumAtt, readPrimEntity.EnumAtt);
            Assert.AreEqual(primEntity.EnumNullableAtt, readPrimEntity.EnumNullableAtt);
            Assert.AreEqual(primEntity.GuidAtt, readPrimEntity.GuidAtt);
            Assert.AreEqual(primEntity.GuidNullableAtt, readPrimEntity.GuidNullableAtt);
            Assert.AreEqual(primEntity.IntAtt, readPrimEntity.IntAtt);
            Assert.AreEqual(primEntity.IntNullableAtt, readPrimEntity.IntNullableAtt);
            Assert.AreEqual(primEntity.LongAtt, readPrimEntity.LongAtt);
            Assert.AreEqual(primEntity.LongNullableAtt, readPrimEntity.LongNullableAtt);
            Assert.AreEqual(primEntity.LongTextAtt, readPrimEntity.LongTextAtt);
            Assert.AreEqual(primEntity.LongTextNullableAtt, readPrimEntity.LongTextNullableAtt);
            Assert.AreEqual(primEntity.ShortAtt, readPrimEntity.ShortAtt);
            Assert.AreEqual(primEntity.ShortNullableAtt, readPrimEntity.ShortNullableAtt);
            Assert.AreEqual(primEntity.SingleAtt, readPrimEntity.SingleAtt);
            Assert.AreEqual(primEntity.SingleNullableAtt, readPrimEntity.SingleNullableAtt);
            Assert.AreEqual(primEntity.TextAtt, readPrimEntity.TextAtt);
            Assert.AreEqual(primEntity.TextNullableAtt, readPrimEntity.TextNullableAtt);
            Assert.AreEqual(primEntity.NonPersistedTextAtt, readPrimEntity.NonPersistedTextAtt);
            // With items present, the list is created on reading, and items are compared index by
            // index, so their order must be preserved.
            Assert.IsNotNull(readPrimEntity.TextListAtt);
            Assert.AreEqual(primEntity.TextListAtt.Count, readPrimEntity.TextListAtt.Count);
            for (int i = 0; i < primEntity.TextListAtt.Count; i++)
                Assert.AreEqual(primEntity.TextListAtt[i], readPrimEntity.TextListAtt[i]);
        }

        /// <summary>
        /// Single values are round-tripped through an attribute at both extremes and in between:
        /// float.MinValue, 1, 223423.34f and float.MaxValue must each read back exactly equal.
        /// </summary>
        [Test]
        public void SerializeSingleValues()
        {
            PrimitiveAttributesEntity primEntity = new PrimitiveAttributesEntity();
            primEntity.SingleAtt = float.MinValue;
            XmlSerializationConfig config = new XmlSerializationConfig();
            config.AddFieldSerialization("SingleAtt", new AttributeXmlSerializationConfig());
            // Clone writes and reads in memory and returns a new entity, so each assert compares
            // the original with an independent copy built only from the XML.
            var entityClone = Clone(primEntity, config);
            Assert.AreEqual(primEntity.SingleAtt, entityClone.SingleAtt);

            primEntity.SingleAtt = 1;
            entityClone = Clone(primEntity, config);
            Assert.AreEqual(primEntity.SingleAtt, entityClone.SingleAtt);

            primEntity.SingleAtt = 223423.34f;
            entityClone = Clone(primEntity, config);
            Assert.AreEqual(primEntity.SingleAtt, entityClone.SingleAtt);

            primEntity.SingleAtt = float.MaxValue;
            entityClone = Clone(primEntity, config);
            Assert.AreEqual(primEntity.SingleAtt, entityClone.SingleAtt);
        }

        /// <summary>
        /// Same check for doubles: the untouched default 0, then double.MinValue and
        /// double.MaxValue must all compare exactly equal, since AreEqual is given no tolerance
        /// here.
        /// </summary>
        [Test]
        public void SerializeDoubleValues()
        {
            PrimitiveAttributesEntity primEntity = new PrimitiveAttributesEntity();
            XmlSerializationConfig config = new XmlSerializationConfig();
            config.AddFieldSerialization("DoubleAtt", new AttributeXmlSerializationConfig());
            var entityClone = Clone(primEntity, config);
            Assert.AreEqual(primEntity.DoubleAtt, entityClone.DoubleAtt);

            primEntity.DoubleAtt = double.MinValue;
            entityClone = Clone(primEntity, config);
            Assert.AreEqual(primEntity.DoubleAtt, entityClone.DoubleAtt);

            primEntity.DoubleAtt = double.MaxValue;
            entityClone = Clone(primEntity, config);
            Assert.AreEqual(primEntity.DoubleAtt, entityClone.DoubleAtt);
        }

        /// <summary>
        /// Element form of the base-field test: the root holds
        /// &lt;Id&gt;9223372036854775807&lt;/Id&gt;&lt;VersionNumber&gt;-2147483648&lt;/VersionNumber&gt;,
        /// in registration order.
        /// </summary>
        [Test]
        public void SerializeBaseEntityFieldsAsElements()
        {
            PrimitiveAttributesEntity primitiveEntity = new PrimitiveAttributesEntity();
            primitiveEntity.Id = long.MaxValue;
            primitiveEntity.VersionNumber = int.MinValue;
            XmlSerializationConfig config = new XmlSerializationConfig();
            config.AddTypeElementName(primitiveEntity, "SerializeBaseEntityFields");
            ElementXmlSerializationConfig elementConfig = new ElementXmlSerializationConfig();
            config.AddFieldSerialization("Id", elementConfig);
            config.AddFieldSerialization("VersionNumber", elementConfig);
            XmlDocument doc = SerializeAndGetDocument(primitiveEntity, config);
            Assert.AreEqual(
                string.Format("<SerializeBaseEntityFields><Id>{0}</Id><VersionNumber>{1}</VersionNumber></SerializeBaseEntityFields>",
                              primitiveEntity.Id, primitiveEntity.VersionNumber),
                doc.OuterXml);
            // Both base fields must come back from element text to their exact extreme values.
            PrimitiveAttributesEntity entityRead = Deserialize(doc, config);
            Assert.AreEqual(primitiveEntity.Id, entityRead.Id);
            Assert.AreEqual(primitiveEntity.VersionNumber, entityRead.VersionNumber);
        }

        /// <summary>
        /// Aggregations reference other entities. Mapped as an attribute, a single aggregation is
        /// written as the referenced entity's Id, so the entity with Id 1 gives Aggregation="1".
        /// </summary>
        [Test]
        public void SerializeAggregationAttributes()
        {
            AggregationEntity aggregation = new AggregationEntity();
            aggregation.Id = 1;
            AggregationEntity aggregation2 = new AggregationEntity();
            aggregation2.Id = 2;
            AggregationEntity aggregation3 = new AggregationEntity();
            aggregation3.Id = 3;
            AggregationAttributesEntity aggAttributesEntity = new AggregationAttributesEntity();
            aggAttributesEntity.Aggregation = aggregation;
            XmlSerializationConfig config = new XmlSerializationConfig();
            config.AddFieldSerialization("Aggregation", new AttributeXmlSerializationConfig());
            XmlDocument doc = SerializeAndGetDocument(aggAttributesEntity, config);
            Assert.AreEqual("<MDAUnitTests.Entities.Test.AggregationAttributesEntity Aggregation=\"1\" />", doc.OuterXml);
            // The XML carries only the referenced id, so the clone is compared through
            // AggregationId rather than through the referenced object.
            AggregationAttributesEntity entity = Clone(aggAttributesEntity, config);
            Assert.IsNotNull(entity);
            Assert.AreEqual(aggAttributesEntity.AggregationId, entity.AggregationId);
            // Pointing the reference at aggregation2 must change the written id to 2, and the
            // cloned AggregationId with it.
            aggAttributesEntity.Aggregation = aggregation2;
            entity = Clone(aggAttributesEntity, config);
            Assert.AreEqual(aggAttributesEntity.AggregationId, entity.AggregationId);

            // A list aggregation mapped as an element writes an <Existing> block and an <Added>
            // block, each with one <Id> per referenced entity. Adding entities 1, 2 and 3
            // therefore puts all three ids in both blocks.
            aggAttributesEntity.AggregationList.Add(aggregation);
            aggAttributesEntity.AggregationList.Add(aggregation2);
            aggAttributesEntity.AggregationList.Add(aggregation3);
            config.AddFieldSerialization("AggregationList", new ElementXmlSerializationConfig());
            doc = SerializeAndGetDocument(aggAttributesEntity, config);
            Assert.AreEqual(
                string.Format("<MDAUnitTests.Entities.Test.AggregationAttributesEntity Aggregation=\"{0}\"><AggregationList><Existing><Id>1</Id><Id>2</Id><Id>3</Id></Existing><Added><Id>1</Id><Id>2</Id><Id>3</Id></Added></AggregationList></MDAUnitTests.Entities.Test.AggregationAttributesEntity>", 
                              aggAttributesEntity.AggregationId),
                doc.OuterXml);
            // AggregationListIds counts the three added entities. The clone must match both the
            // total and the AddedIds count, so the added part of the list survives the round trip.
            Assert.AreEqual(3, aggAttributesEntity.AggregationListIds.Count);
            entity = Clone(aggAttributesEntity, config);
            Assert.AreEqual(aggAttributesEntity.AggregationListIds.Count, entity.AggregationListIds.Count);
            Assert.AreEqual(aggAttributesEntity.AggregationListIds.AddedIds.Count, entity.AggregationListIds.AddedIds.Count);

            // NullableAggregationList uses the same Existing/Added layout and is written after
            // AggregationList, in registration order.
            aggAttributesEntity.NullableAggregationList.Add(aggregation);
            aggAttributesEntity.NullableAggregationList.Add(aggregation2);
            aggAttributesEntity.NullableAggregationList.Add(aggregation3);
            config.AddFieldSerialization("NullableAggregationList", new ElementXmlSerializationConfig());
            doc = SerializeAndGetDocument(aggAttributesEntity, config);
            Assert.AreEqual(
                string.Format("<MDAUnitTests.Entities.Test.AggregationAttributesEntity Aggregation=\"{0}\"><AggregationList><Existing><Id>1</Id><Id>2</Id><Id>3</Id></Existing><Added><Id>1</Id><Id>2</Id><Id>3</Id></Added></AggregationList><NullableAggregationList><Existing><Id>1</Id><Id>2</Id><Id>3</Id></Existing><Added><Id>1</Id><Id>2</Id><Id>3</Id></Added></NullableAggregationList></MDAUnitTests.Entities.Test.AggregationAttributesEntity>",
                              aggAttributesEntity.AggregationId),
                doc.OuterXml);
        }

        /// <summary>
        /// Default-config round trip of a composition list: one child named Child1 must come back
        /// as a one-item list with the same name, and the parent's Id of 1 must be kept.
        /// </summary>
        [Test]
        public void SerializeCompositionAttributesWithDefaultConfiguration()
        {
            CompositionAttributesEntity compEntity = new CompositionAttributesEntity();
            compEntity.Id = 1;
            compEntity.CompositionList = new EntityList<ChildEntityList>();
            ChildEntityList child1 = new ChildEntityList();
            child1.Name = "Child1";
            compEntity.CompositionList.Add(child1);
            CompositionAttributesEntity entity = Clone(compEntity, null);
            Assert.IsNotNull(entity);
            Assert.AreEqual(compEntity.Id, entity.Id);
            Assert.IsNotNull(entity.CompositionList);
            Assert.AreEqual(compEntity.CompositionList.Count, entity.CompositionList.Count);
            Assert.AreEqual(compEntity.CompositionList.First().Name, entity.CompositionList.First().Name);
        }

        /// <summary>
        /// Per-child-type configuration: an ElementXmlSerializationConfig for a composition field
        /// carries a separate XmlSerializationConfig for each child entity type, registered through
        /// AddConfig under that type's metadata attribute. ChildEntity gets Id as an attribute and
        /// Name as an element. ChildEntityList gets Name as an attribute and VersionNumber as an
        /// element.
        /// </summary>
        [Test]
        public void SerializeCompositionAttributesWithCustomConfiguration()
        {
            CompositionAttributesEntity compEntity = new CompositionAttributesEntity();

            XmlSerializationConfig childClassConfig = new XmlSerializationConfig();
            childClassConfig.AddFieldSerialization("Id", new AttributeXmlSerializationConfig());
            childClassConfig.AddFieldSerialization("Name", new ElementXmlSerializationConfig());
            ElementXmlSerializationConfig compConfig = new ElementXmlSerializationConfig();
            // The child config is keyed by ChildEntity's metadata attribute; the expected output
            // shows it applied whenever the Composition field writes a ChildEntity.
            compConfig.AddConfig(BaseEntity.GetMetaDataAttribute(typeof (ChildEntity)), childClassConfig);
            XmlSerializationConfig config = new XmlSerializationConfig();
            config.AddFieldSerialization("Composition", compConfig);

            XmlSerializationConfig childListConfig = new XmlSerializationConfig();
            childListConfig.AddFieldSerialization("Name", new AttributeXmlSerializationConfig());
            childListConfig.AddFieldSerialization("VersionNumber", new ElementXmlSerializationConfig());
            ElementXmlSerializationConfig compListConfig = new ElementXmlSerializationConfig();
            // Same keying for list items: childListConfig shapes each ChildEntityList written
            // under CompositionList.
            compListConfig.AddConfig(BaseEntity.GetMetaDataAttribute(typeof (ChildEntityList)), childListConfig);
            config.AddFieldSerialization("CompositionList", compListConfig);

            // With Composition null and CompositionList empty, the mapped fields write nothing.
            // The parent config maps neither Id nor VersionNumber, so the root is self-closing.
            XmlDocument doc = SerializeAndGetDocument(compEntity, config);
            Assert.AreEqual("<MDAUnitTests.Entities.Test.CompositionAttributesEntity />", doc.OuterXml);
            // Reading that bare element must leave Composition null, the list empty and both
            // Filled flags false; later asserts show CompositionFilled becomes true once a
            // Composition element is present.
            CompositionAttributesEntity entityClone = Clone(compEntity, config);
            Assert.IsNull(entityClone.Composition);
            Assert.IsFalse(entityClone.CompositionFilled);
            Assert.IsFalse(entityClone.CompositionListFilled);
            Assert.AreEqual(0, entityClone.CompositionList.Count);

            // Once Composition is set, its element follows the child config: Id="1" as an
            // attribute and <Name>Name</Name> as an element. No VersionNumber appears, because
            // childClassConfig does not map it.
            compEntity.Composition = new ChildEntity();
            compEntity.Composition.Id = 1;
            compEntity.Composition.Name = "Name";
            doc = SerializeAndGetDocument(compEntity, config);
            Assert.AreEqual(
                string.Format("<MDAUnitTests.Entities.Test.CompositionAttributesEntity><Composition><MDAUnitTests.Entities.Test.ChildEntity Id=\"{0}\"><Name>{1}</Name></MDAUnitTests.Entities.Test.ChildEntity></Composition></MDAUnitTests.Entities.Test.CompositionAttributesEntity>", 
                              compEntity.Composition.Id, compEntity.Composition.Name),
                doc.OuterXml);
            entityClone = Clone(compEntity, config);
            Assert.IsNotNull(entityClone.Composition);
            Assert.IsTrue(entityClone.CompositionFilled);

            // Three list children, each written with the ChildEntityList config: Name as an
            // attribute, VersionNumber as a child element and no Id.
            for (int i = 0; i < 3; i++)
            {
                ChildEntityList child = new ChildEntityList();
                child.VersionNumber = i;
                child.Name = "Name" + i.ToString();
                compEntity.CompositionList.Add(child);
            }
            doc = SerializeAndGetDocument(compEntity, config);
            Assert.AreEqual(
                string.Format("<MDAUnitTests.Entities.Test.CompositionAttributesEntity><Composition><MDAUnitTests.Entities.Test.ChildEntity Id=\"{0}\"><Name>{1}</Name></MDAUnitTests.Entities.Test.ChildEntity></Composition><CompositionList><Items><MDAUnitTests.Entities.Test.ChildEntityList Name=\"Name0\"><VersionNumber>0</VersionNumber></MDAUnitTests.Entities.Test.ChildEntityList><MDAUnitTests.Entities.Test.ChildEntityList Name=\"Name1\"><VersionNumber>1</VersionNumber></MDAUnitTests.Entities.Test.ChildEntityList><MDAUnitTests.Entities.Test.ChildEntityList Name=\"Name2\"><VersionNumber>2</VersionNumber></MDAUnitTests.Entities.Test.ChildEntityList></Items></CompositionList></MDAUnitTests.Entities.Test.CompositionAttributesEntity>",
                              compEntity.Composition.Id, compEntity.Composition.Name),
                doc.OuterXml);
            // Items are compared by index, so the clone must keep list order. Id is compared too
            // although the list config does not write it, so both sides hold the default 0.
            entityClone = Clone(compEntity, config);
            Assert.AreEqual(compEntity.CompositionList.Count, entityClone.CompositionList.Count);
            for (int i = 0; i < entityClone.CompositionList.Count; i++)
            {
                ChildEntityList node1 = compEntity.CompositionList[i];
                ChildEntityList node2 = entityClone.CompositionList[i];
                Assert.AreEqual(node1.Id, node2.Id);
                Assert.AreEqual(node1.Name, node2.Name);
                Assert.AreEqual(node1.VersionNumber, node2.VersionNumber);
            }
            // MarkOld is called on the first child before RemoveAt(0). The expected XML then keeps
            // the two remaining items and records the removed child's Id, 0 since it was never
            // set, in a <RemovedIds> block after <Items>.
            compEntity.CompositionList[0].MarkOld();
            compEntity.CompositionList.RemoveAt(0);
            doc = SerializeAndGetDocument(compEntity, config);
            Assert.AreEqual(
                string.Format("<MDAUnitTests.Entities.Test.CompositionAttributesEntity><Composition><MDAUnitTests.Entities.Test.ChildEntity Id=\"{0}\"><Name>{1}</Name></MDAUnitTests.Entities.Test.ChildEntity></Composition><CompositionList><Items><MDAUnitTests.Entities.Test.ChildEntityList Name=\"Name1\"><VersionNumber>1</VersionNumber></MDAUnitTests.Entities.Test.ChildEntityList><MDAUnitTests.Entities.Test.ChildEntityList Name=\"Name2\"><VersionNumber>2</VersionNumber></MDAUnitTests.Entities.Test.ChildEntityList></Items><RemovedIds><Id>0</Id></RemovedIds></CompositionList></MDAUnitTests.Entities.Test.CompositionAttributesEntity>",
                              compEntity.Composition.Id, compEntity.Composition.Name),
                doc.OuterXml);
            // The clone must rebuild RemovedIds with exactly one entry, matching the source, while
            // Count covers only the two remaining items.
            entityClone = Clone(compEntity, config);
            Assert.AreEqual(compEntity.CompositionList.Count, entityClone.CompositionList.Count);
            Assert.AreEqual(1, entityClone.CompositionList.RemovedIds.Count);
            Assert.AreEqual(compEntity.CompositionList.RemovedIds.Count, entityClone.CompositionList.RemovedIds.Count);
        }

        /// <summary>
        /// Fields holding entities of more than one type: ChildEntities holds a RootEntity and an
        /// AggregatedEntity, and ChildEntity holds that same RootEntity. One
        /// ElementXmlSerializationConfig serves both fields and maps each type code to its own
        /// element name and config through AddConfig. Each child is therefore written under the
        /// name chosen for its runtime type.
        /// </summary>
        [Test]
        public void SerializeInterfaces()
        {
            RootEntity rootEntity = new RootEntity();
            rootEntity.Name = "Root";
            RootEntity childRootEntity = new RootEntity();
            childRootEntity.Name = "ChildRoot";
            AggregatedEntity aggEntity = new AggregatedEntity();
            aggEntity.Name = "Agg";
            rootEntity.ChildEntity = childRootEntity;
            rootEntity.ChildEntities.Add(childRootEntity);
            rootEntity.ChildEntities.Add(aggEntity);
            // The root config renames the root element to Root. The root config and both child
            // configs share one attribute config for Name.
            XmlSerializationConfig rootConfig = new XmlSerializationConfig();
            rootConfig.AddTypeElementName(rootEntity, "Root");
            AttributeXmlSerializationConfig attConfig = new AttributeXmlSerializationConfig();
            rootConfig.AddFieldSerialization("Name", attConfig);
            ElementXmlSerializationConfig elConfig = new ElementXmlSerializationConfig();
            rootConfig.AddFieldSerialization("ChildEntities", elConfig);
            rootConfig.AddFieldSerialization("ChildEntity", elConfig);
            XmlSerializationConfig childRootConfig = new XmlSerializationConfig();
            childRootConfig.AddTypeElementName(childRootEntity, "ChildRoot");
            childRootConfig.AddFieldSerialization("Name", attConfig);
            // This AddConfig form takes a type code and an explicit element name; ChildRoot is the
            // name that appears in the output, the same one also set inside childRootConfig.
            elConfig.AddConfig(BaseEntity.GetMetaDataAttribute(typeof (RootEntity)).TypeCode, "ChildRoot", childRootConfig);
            XmlSerializationConfig aggConfig = new XmlSerializationConfig();
            aggConfig.AddTypeElementName(aggEntity, "Agg");
            aggConfig.AddFieldSerialization("Name", attConfig);
            elConfig.AddConfig(BaseEntity.GetMetaDataAttribute(typeof (AggregatedEntity)).TypeCode, "Agg", aggConfig);
            // ChildEntities is wrapped in <Items> like other lists, with <ChildRoot> and <Agg> in
            // insertion order. The single ChildEntity field writes one <ChildRoot> directly inside
            // its element. Because no declaration is written, DocumentElement.OuterXml equals the
            // whole document's text.
            XmlDocument doc = SerializeAndGetDocument(rootEntity, rootConfig);
            Assert.AreEqual(
                string.Format("<Root Name=\"{0}\"><ChildEntities><Items><ChildRoot Name=\"{1}\" /><Agg Name=\"{2}\" /></Items></ChildEntities><ChildEntity><ChildRoot Name=\"ChildRoot\" /></ChildEntity></Root>", 
                              rootEntity.Name, childRootEntity.Name, aggEntity.Name),
                doc.DocumentElement.OuterXml);
            // After cloning, only the root name, the filled flag and the child count are checked;
            // the children's own names are not compared.
            RootEntity clone = Clone(rootEntity, rootConfig);
            Assert.IsNotNull(clone);
            Assert.AreEqual(rootEntity.Name, clone.Name);
            Assert.IsNotNull(clone.ChildEntities);
            Assert.IsTrue(clone.ChildEntitiesFilled);
            Assert.AreEqual(rootEntity.ChildEntities.Count, clone.ChildEntities.Count);
        }

        /// <summary>
        /// Serializes into a MemoryStream and loads the bytes into an XmlDocument, so tests can
        /// compare OuterXml and pass the same document to Deserialize. The stream is disposed only
        /// after Load has read it.
        /// </summary>
        private static XmlDocument SerializeAndGetDocument<T>(T ent, XmlSerializationConfig config) where T : BaseEntity
        {
            XmlDocument doc = null;
            using (MemoryStream ms = new MemoryStream())
            {
                SerializeToStream(ent, config, ms);
                // Writing leaves the position at the end of the data; without rewinding, Load
                // would start there and find no root element.
                ms.Position = 0;
                doc = new XmlDocument();
                doc.Load(ms);
            }
            return doc;
        }

        /// <summary>
        /// Writes the entity with no XML declaration and no indentation, so the output is the
        /// single root element with no whitespace between tags, and OuterXml can be compared with a
        /// literal string.
        /// </summary>
        private static void SerializeToStream<T>(T ent, XmlSerializationConfig config, MemoryStream ms) where T : BaseEntity
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            settings.Indent = false;
            // Disposing the writer at the end of the using block flushes its buffer into the
            // stream. XmlWriter.Create leaves the MemoryStream open by default, so the caller can
            // still rewind and read it.
            using (XmlWriter writer = XmlWriter.Create(ms, settings))
            {
                ent.SerializeToXml(writer, config);
            }
        }

        /// <summary>
        /// Reads a document back as a PrimitiveAttributesEntity through the static generic
        /// BaseEntityDeserializer. The caller must pass the config that produced the document, so
        /// renamed attributes and elements map back to their fields. Only tests on
        /// PrimitiveAttributesEntity call it; other entity types go through Clone.
        /// </summary>
        private static PrimitiveAttributesEntity Deserialize(XmlDocument doc, XmlSerializationConfig config)
        {
            PrimitiveAttributesEntity entity = null;
            // The document is turned back into text via OuterXml and parsed by a new XmlReader, so
            // reading starts from plain XML rather than from the DOM.
            using (StringReader sr = new StringReader(doc.OuterXml))
            {
                using (XmlReader reader = XmlReader.Create(sr))
                {
                    // A new reader sits before the first node; one Read moves it onto the root
                    // element, which works because neither a declaration nor leading whitespace
                    // was written.
                    reader.Read();
                    entity = BaseEntityDeserializer.DeserializeFromXml<PrimitiveAttributesEntity>(reader, config);
                }
            }
            // The calling test fails here if the deserializer returns null, before any field is
            // compared.
            Assert.IsNotNull(entity);
            return entity;
        }

        /// <summary>
        /// Round-trips an entity through XML in memory. It writes the entity with the given config,
        /// rewinds the stream, and fills a new T made by its parameterless constructor through the
        /// instance DeserializeFromXml. The new() constraint is what permits new T(). The result is
        /// always a separate instance, so asserts compare the original with what the XML alone
        /// carried.
        /// </summary>
        private T Clone<T>(T ent1, XmlSerializationConfig config) where T : BaseEntity, new()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // Same writer settings as SerializeToStream, so the reader below meets the root
                // element first.
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = false;
                settings.OmitXmlDeclaration = true;
                // The writer must be disposed before rewinding; disposal flushes its output into
                // the stream.
                using (XmlWriter writer = XmlWriter.Create(ms, settings))
                {
                    ent1.SerializeToXml(writer, config);
                }
                // Rewind so the reader starts at the first written byte.
                ms.Position = 0;
                T ent2 = new T();
                using (XmlReader reader = XmlReader.Create(ms))
                {
                    // Moves the reader onto the root element before handing it to the entity, as
                    // Deserialize does.
                    reader.Read();
                    ent2.DeserializeFromXml(reader, config);
                }
                return ent2;
            }
        }
    }
}
