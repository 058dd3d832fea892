using System;
using System.Collections.Generic;
using Vortal.CommonLibrary.Entities;

namespace Vortal.CommonLibrary.Serialization
{
    /// <summary>How an entity class is written to XML: its element's name and, in order, the fields written.</summary>
    public class XmlSerializationConfig
    {
        internal Dictionary<int, string> TypeElementNames { get; } = new Dictionary<int, string>();

        internal List<KeyValuePair<string, FieldXmlSerializationConfig>> Fields { get; } = new List<KeyValuePair<string, FieldXmlSerializationConfig>>();

        /// <summary>Names the element of the entity's class.</summary>
        public void AddTypeElementName(BaseEntity entity, string elementName)
        {
            TypeElementNames[entity.GetSerializationTypeCode()] = elementName;
        }

        /// <summary>Writes the field as an attribute of the entity's element.</summary>
        public void AddFieldSerialization(string fieldName, AttributeXmlSerializationConfig config)
        {
            Add(fieldName, config);
        }

        /// <summary>Writes the field as a child element of the entity's element.</summary>
        public void AddFieldSerialization(string fieldName, ElementXmlSerializationConfig config)
        {
            Add(fieldName, config);
        }

        internal string ElementName(int typeCode)
        {
            return TypeElementNames.TryGetValue(typeCode, out string name) ? name : null;
        }

        private void Add(string fieldName, FieldXmlSerializationConfig config)
        {
            if (fieldName == null)
                throw new ArgumentNullException(nameof(fieldName));
            if (config == null)
                throw new ArgumentNullException(nameof(config));
            Fields.Add(new KeyValuePair<string, FieldXmlSerializationConfig>(fieldName, config));
        }
    }

    /// <summary>How one field is written; under its own name unless SerializedFieldName gives another.</summary>
    public abstract class FieldXmlSerializationConfig
    {
        public string SerializedFieldName { get; set; }
    }

    public class AttributeXmlSerializationConfig : FieldXmlSerializationConfig
    {
    }

    /// <summary>A field written as an element; the entities it holds are written as their classes' configurations say.</summary>
    public class ElementXmlSerializationConfig : FieldXmlSerializationConfig
    {
        internal Dictionary<int, KeyValuePair<string, XmlSerializationConfig>> Children { get; } = new Dictionary<int, KeyValuePair<string, XmlSerializationConfig>>();

        /// <summary>Writes the entities of the class with the configuration, under the element name it gives the class.</summary>
        public void AddConfig(BaseEntityMetaDataAttribute entityType, XmlSerializationConfig config)
        {
            AddConfig(entityType.TypeCode, config.ElementName(entityType.TypeCode), config);
        }

        /// <summary>Writes the entities of the class with the type code with the configuration, under the element name.</summary>
        public void AddConfig(int typeCode, string elementName, XmlSerializationConfig config)
        {
            Children[typeCode] = new KeyValuePair<string, XmlSerializationConfig>(elementName, config);
        }
    }
}
