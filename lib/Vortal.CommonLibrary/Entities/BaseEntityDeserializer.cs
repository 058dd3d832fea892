using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Vortal.CommonLibrary.Serialization;

namespace Vortal.CommonLibrary.Entities
{
    /// <summary>Finds entity classes by the type code that their serialized forms carry, and reads entities back.</summary>
    public static class BaseEntityDeserializer
    {
        private static readonly Dictionary<int, Type> _types = new Dictionary<int, Type>();

        /// <summary>Registers every entity class of the assembly under its type code.</summary>
        public static void AddAssemblyTypes(Assembly assembly)
        {
            lock (_types)
                foreach (Type type in assembly.GetTypes())
                    if (!type.IsAbstract && typeof(BaseEntity).IsAssignableFrom(type) && BaseEntity.GetMetaDataAttribute(type) != null)
                        _types[EntityMetadata.For(type).TypeCode] = type;
        }

        public static void ClearTypeCodesList()
        {
            lock (_types)
                _types.Clear();
        }

        public static Type GetType(int typeCode)
        {
            lock (_types)
                return _types.TryGetValue(typeCode, out Type type) ? type : null;
        }

        /// <summary>Reads the entity whose element the reader is on: of the class the configuration names the element for, or of T.</summary>
        public static T DeserializeFromXml<T>(XmlReader reader, XmlSerializationConfig config) where T : BaseEntity
        {
            int typeCode = config?.TypeElementNames.FirstOrDefault(n => n.Value == reader.LocalName).Key ?? 0;
            var entity = (T)Create(reader.LocalName, typeCode, typeof(T));
            entity.DeserializeFromXml(reader, config);
            return entity;
        }

        /// <summary>Reads an entity written by SerializeToBinary, of the class its type code names.</summary>
        public static T DeserializeFromBinary<T>(BinaryReader reader) where T : BaseEntity
        {
            return (T)EntityBinarySerializer.Read(reader);
        }

        /// <summary>A new entity of the class with the type code.</summary>
        internal static BaseEntity Create(int typeCode)
        {
            return (BaseEntity)Activator.CreateInstance(GetType(typeCode), true);
        }

        /// <summary>A new entity for an element: of the class with the type code if one is given, else of the declared class, else of the class the element is named after.</summary>
        internal static BaseEntity Create(string elementName, int typeCode, Type declared)
        {
            if (typeCode != 0)
                return Create(typeCode);
            Type type = declared;
            if (declared.IsAbstract)
                lock (_types)
                    type = _types.Values.First(t => t.FullName == elementName);
            return (BaseEntity)Activator.CreateInstance(type, true);
        }
    }
}
