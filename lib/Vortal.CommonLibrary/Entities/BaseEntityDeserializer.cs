using System;
using System.Collections.Generic;
using System.Reflection;

namespace Vortal.CommonLibrary.Entities
{
    /// <summary>Finds entity classes by the type code that their serialized forms carry.</summary>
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
    }
}
