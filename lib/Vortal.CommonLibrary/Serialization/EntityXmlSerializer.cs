/*
 * Serializes entities to XML and back under an XmlSerializationConfig that maps each field name to
 * an attribute or an element form. Write puts attribute fields on the entity's start element and
 * then writes one child element per element field. Read expects the reader on that start element:
 * it takes the attributes, then dispatches each child element by its tag and skips unknown ones.
 * Nested entities recurse through their own serialization methods, using the per-class
 * configurations the field holds. Relation lists carry their pending id changes so that Restore
 * can rebuild them on read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using Vortal.CommonLibrary.Collections;
using Vortal.CommonLibrary.Entities;

namespace Vortal.CommonLibrary.Serialization
{
    /// <summary>
    /// Writes entities to XML and reads them back, field by field as a configuration names them: values
    /// in invariant culture, aggregations by their ids (Existing, Added, Removed), compositions,
    /// associations and interface-typed references as whole entities (a list's in Items, with RemovedIds).
    /// </summary>
    internal static class EntityXmlSerializer
    {
        /// <summary>
        /// Month comes first, with seven fractional-second digits and no zone, so a DateTime that
        /// is read back has unspecified kind.
        /// </summary>
        private const string DateFormat = "MM/dd/yyyy HH:mm:ss.fffffff";

        internal static XmlSerializationConfig DefaultConfig(EntityMetadata meta)
        {
            var config = new XmlSerializationConfig();
            var attribute = new AttributeXmlSerializationConfig();
            var element = new ElementXmlSerializationConfig();
            config.AddFieldSerialization("Id", attribute);
            config.AddFieldSerialization("VersionNumber", attribute);
            // Plain properties are included only when persisted. Relation properties are all
            // included except parents.
            foreach (EntityProperty property in meta.Properties.Where(p => p.Kind == RelationKind.None ? p.Persisted : p.Kind != RelationKind.Parent))
            {
                // Plain values and single by-id references fit in an attribute. Lists and whole
                // child entities become elements.
                if (property.Kind == RelationKind.None || ById(property) && !property.IsList)
                    config.AddFieldSerialization(property.Name, attribute);
                else
                    config.AddFieldSerialization(property.Name, element);
            }
            return config;
        }

        /// <summary>Whether a relationship is written by the ids of its entities: an aggregation of a class (an interface's would not tell which).</summary>
        internal static bool ById(EntityProperty property)
        {
            // Example: an aggregation declared with a class type goes by ids, while one declared
            // with an interface type is written as whole entities.
            return (property.Kind == RelationKind.Reference || property.Kind == RelationKind.Aggregation) && !property.EntityType.IsInterface;
        }

        internal static void Write(BaseEntity entity, XmlWriter writer, XmlSerializationConfig config, string elementName)
        {
            // Name precedence: the caller's name first, then the config's name for the entity's
            // serialization type code, then the entity's own element name.
            elementName = elementName ?? config.ElementName(entity.GetSerializationTypeCode()) ?? entity.GetXmlSerializationElementName();
            if (elementName == null)
                throw new ArgumentNullException(nameof(elementName), "No element name for " + entity.ClassName + ".");
            writer.WriteStartElement(elementName);
            // XmlWriter needs every attribute before any child content. A null value writes no
            // attribute, and reading then leaves that field as it is.
            foreach (KeyValuePair<string, FieldXmlSerializationConfig> field in config.Fields.Where(f => f.Value is AttributeXmlSerializationConfig))
            {
                object value = GetScalar(entity, field.Key);
                if (value != null)
                    writer.WriteAttributeString(Tag(field), Format(value));
            }
            foreach (KeyValuePair<string, FieldXmlSerializationConfig> field in config.Fields.Where(f => f.Value is ElementXmlSerializationConfig))
                WriteElement(entity, writer, field.Key, Tag(field), (ElementXmlSerializationConfig)field.Value);
            writer.WriteEndElement();
        }

        internal static void Read(BaseEntity entity, XmlReader reader, XmlSerializationConfig config)
        {
            foreach (KeyValuePair<string, FieldXmlSerializationConfig> field in config.Fields.Where(f => f.Value is AttributeXmlSerializationConfig))
            {
                // GetAttribute reads from the element the reader is on, so the reader must still
                // be on the entity's start element.
                string text = reader.GetAttribute(Tag(field));
                if (text != null)
                    SetScalar(entity, field.Key, text);
            }
            ReadChildren(reader, tag =>
            {
                // A tag that matches no element field gives a default pair with a null key, and
                // that element is skipped.
                KeyValuePair<string, FieldXmlSerializationConfig> field = config.Fields.FirstOrDefault(f => f.Value is ElementXmlSerializationConfig && Tag(f) == tag);
                if (field.Key == null)
                    reader.Skip();
                else
                    ReadElement(entity, reader, field.Key, (ElementXmlSerializationConfig)field.Value);
            });
        }

        private static void WriteElement(BaseEntity entity, XmlWriter writer, string name, string tag, ElementXmlSerializationConfig field)
        {
            EntityProperty property = entity.MetaData[name];
            // Scalar cases are: no metadata (as for Id), a plain value that is not a string list,
            // or a single by-id reference. A null string list also lands here and writes nothing.
            if (property == null || property.Kind == RelationKind.None && !(property.Property.GetValue(entity) is CustomList<string>) || ById(property) && !property.IsList)
            {
                object value = GetScalar(entity, name);
                if (value != null)
                    writer.WriteElementString(tag, Format(value));
            }
            else if (property.Kind == RelationKind.None)
            {
                writer.WriteStartElement(tag);
                foreach (string text in (CustomList<string>)property.Property.GetValue(entity))
                    writer.WriteElementString("Item", text);
                writer.WriteEndElement();
            }
            else if (!property.IsList)
            {
                var child = (BaseEntity)property.Property.GetValue(entity);
                // A missing child writes no element, and on reading the property keeps its current
                // value.
                if (child == null)
                    return;
                writer.WriteStartElement(tag);
                WriteChild(child, writer, field);
                writer.WriteEndElement();
            }
            else
            {
                var list = (IRelationList)property.Property.GetValue(entity);
                // By-id lists write only their id groups, with no entities. Other lists write
                // their entities under Items and, of the id groups, only the removed ids. Example:
                // an aggregation holding ids 1 and 2, with 3 added, writes Existing with 1 and 2
                // and Added with 3.
                List<BaseEntity> items = ById(property) ? new List<BaseEntity>() : list.Cast<BaseEntity>().ToList();
                List<long> ids = ById(property) ? list.Ids : new List<long>(), addedIds = ById(property) ? list.AddedIds : new List<long>(), removedIds = list.RemovedIds;
                // A list with no items and no ids writes no element at all.
                if (items.Count + ids.Count + addedIds.Count + removedIds.Count == 0)
                    return;
                writer.WriteStartElement(tag);
                if (items.Count > 0)
                {
                    writer.WriteStartElement("Items");
                    items.ForEach(item => WriteChild(item, writer, field));
                    writer.WriteEndElement();
                }
                WriteIds(writer, "Existing", ids);
                WriteIds(writer, "Added", addedIds);
                // ReadElement maps both names to the same removed group.
                WriteIds(writer, ById(property) ? "Removed" : "RemovedIds", removedIds);
                writer.WriteEndElement();
            }
        }

        private static void ReadElement(BaseEntity entity, XmlReader reader, string name, ElementXmlSerializationConfig field)
        {
            EntityProperty property = entity.MetaData[name];
            // Same three scalar cases as WriteElement, except that here the string-list test uses
            // the declared property type.
            if (property == null || property.Kind == RelationKind.None && property.Property.PropertyType != typeof(CustomList<string>) || ById(property) && !property.IsList)
            {
                SetScalar(entity, name, reader.ReadElementContentAsString());
            }
            else if (property.Kind == RelationKind.None)
            {
                CustomList<string> texts = null;
                // The list is created only when an Item is present, so an empty element leaves the
                // property unchanged.
                ReadChildren(reader, tag => (texts ?? (texts = new CustomList<string>())).Add(reader.ReadElementContentAsString()));
                if (texts != null)
                    property.Property.SetValue(entity, texts);
            }
            else if (!property.IsList)
            {
                // Each child element replaces the property's value, so when there are several the
                // last one wins.
                ReadChildren(reader, tag => property.Property.SetValue(entity, ReadChild(reader, property, field)));
            }
            else
            {
                var list = (IRelationList)property.Property.GetValue(entity);
                // A group name other than Items, Existing, Added, Removed or RemovedIds throws
                // KeyNotFoundException from this dictionary.
                var ids = new Dictionary<string, List<long>> { { "Existing", new List<long>() }, { "Added", new List<long>() }, { "Removed", new List<long>() } };
                ReadChildren(reader, group =>
                {
                    if (group == "Items")
                        ReadChildren(reader, tag => list.Add(ReadChild(reader, property, field)));
                    else
                        ReadChildren(reader, tag => ids[group == "RemovedIds" ? "Removed" : group].Add(reader.ReadElementContentAsLong()));
                });
                // Entities from Items have already been added by this point. A group that was
                // absent comes through as an empty list.
                list.Restore(ids["Existing"], ids["Added"], ids["Removed"]);
            }
        }

        /// <summary>Writes an entity held by a field, as the field's configuration for its class says (or as its class does).</summary>
        private static void WriteChild(BaseEntity child, XmlWriter writer, ElementXmlSerializationConfig field)
        {
            // A missing entry leaves the pair at its default. The child's default configuration is
            // then used, and Write chooses the element name itself.
            field.Children.TryGetValue(child.GetSerializationTypeCode(), out KeyValuePair<string, XmlSerializationConfig> config);
            Write(child, writer, config.Value ?? child.GetDefaultXmlSerializationConfiguration(), config.Key);
        }

        /// <summary>Reads the entity whose element the reader is on: of the class that the field's configuration names so, or of the field's type.</summary>
        private static BaseEntity ReadChild(XmlReader reader, EntityProperty property, ElementXmlSerializationConfig field)
        {
            // The type code whose configured element name equals the current tag, or 0 when the
            // field names none.
            int typeCode = field.Children.FirstOrDefault(c => c.Value.Key == reader.LocalName).Key;
            BaseEntity child = BaseEntityDeserializer.Create(reader.LocalName, typeCode, property.EntityType);
            // Looked up again by the created entity's type code, so a null configuration is passed
            // on when the field has none for that class.
            field.Children.TryGetValue(child.GetSerializationTypeCode(), out KeyValuePair<string, XmlSerializationConfig> config);
            child.DeserializeFromXml(reader, config.Value);
            return child;
        }

        /// <summary>Reads the child elements of the element the reader is on, each by the action (which reads past it).</summary>
        private static void ReadChildren(XmlReader reader, Action<string> read)
        {
            // A self-closed element has no children; reading past it leaves the reader where the
            // caller expects.
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            reader.ReadStartElement();
            // MoveToContent skips whitespace and comments. Each action must read past its whole
            // element, or the loop sees the same element again.
            while (reader.MoveToContent() == XmlNodeType.Element)
                read(reader.LocalName);
            reader.ReadEndElement();
        }

        private static void WriteIds(XmlWriter writer, string tag, List<long> ids)
        {
            // Empty groups are left out, and an absent group reads back as an empty list.
            if (ids.Count == 0)
                return;
            writer.WriteStartElement(tag);
            foreach (long id in ids)
                writer.WriteElementString("Id", id.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }

        private static string Tag(KeyValuePair<string, FieldXmlSerializationConfig> field)
        {
            return field.Value.SerializedFieldName ?? field.Key;
        }

        /// <summary>A value of the entity (Id and VersionNumber included), or the id of an aggregation.</summary>
        private static object GetScalar(BaseEntity entity, string name)
        {
            EntityProperty property = entity.MetaData[name];
            // A relation's value is the reference id stored under the property's IdName, not the
            // entity it points to.
            if (property != null && property.Kind != RelationKind.None)
                return entity.GetReferenceId(property.IdName);
            // Names without metadata, such as Id and VersionNumber, are read from the BaseEntity
            // property of that name.
            return (property?.Property ?? typeof(BaseEntity).GetProperty(name)).GetValue(entity);
        }

        private static void SetScalar(BaseEntity entity, string name, string text)
        {
            EntityProperty property = entity.MetaData[name];
            if (property != null && property.Kind != RelationKind.None)
            {
                entity.SetReferenceId(long.Parse(text, CultureInfo.InvariantCulture), property.IdName);
                return;
            }
            PropertyInfo info = property?.Property ?? typeof(BaseEntity).GetProperty(name);
            info.SetValue(entity, Parse(text, info.PropertyType));
        }

        private static string Format(object value)
        {
            switch (value)
            {
                case byte[] bytes:
                    return Convert.ToBase64String(bytes);
                case DateTime date:
                    return date.ToString(DateFormat, CultureInfo.InvariantCulture);
                case decimal number:
                    // The scale sits in bits 16 to 23 of GetBits' fourth element. Example: 12.5m
                    // has scale 1 and formats with N2 as 12.50. 1234.567m has scale 3 and formats
                    // with N3 as 1,234.567, whose group separator Parse accepts through
                    // NumberStyles.Number.
                    return number.ToString("N" + Math.Max(2, (decimal.GetBits(number)[3] >> 16) & 0xFF), CultureInfo.InvariantCulture); // every decimal it has, two at least
                case double number:
                    // R gives text that parses back to the same value.
                    return number.ToString("R", CultureInfo.InvariantCulture);
                case float number:
                    return number.ToString("R", CultureInfo.InvariantCulture);
                default:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        private static object Parse(string text, Type type)
        {
            // Nullable types parse as their underlying type.
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(byte[]))
                return Convert.FromBase64String(text);
            if (type == typeof(DateTime))
                return DateTime.ParseExact(text, DateFormat, CultureInfo.InvariantCulture);
            if (type == typeof(decimal))
                return decimal.Parse(text, NumberStyles.Number, CultureInfo.InvariantCulture);
            if (type == typeof(Guid))
                return Guid.Parse(text);
            // Format writes an enum's member name, which Enum.Parse reads back; numeric text is
            // accepted too.
            if (type.IsEnum)
                return Enum.Parse(type, text);
            // Strings, booleans and the other IConvertible primitives go through
            // Convert.ChangeType.
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
