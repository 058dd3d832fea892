/*
 * Write and Read walk the same metadata properties in the same order, so the stream holds no names
 * and each property's bytes are known only by position: any change to one side's order, filter or
 * per-kind layout must be made on the other side too. Nested entities recurse through Write and
 * Read, and relation lists carry three id lists after their items. WriteValue and ReadValue carry
 * single values behind a presence flag and must agree type by type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Vortal.CommonLibrary.Collections;
using Vortal.CommonLibrary.Entities;

namespace Vortal.CommonLibrary.Serialization
{
    /// <summary>
    /// Writes an entity to a binary stream and reads it back: its type code, Id and VersionNumber, then
    /// each value and relationship in the order of its class's metadata. Aggregations of a class go by
    /// their ids; compositions, associations and interface-typed references as whole entities.
    /// </summary>
    internal static class EntityBinarySerializer
    {
        internal static void Write(BinaryWriter writer, BaseEntity entity)
        {
            writer.Write(entity.GetSerializationTypeCode());
            writer.Write(entity.Id);
            writer.Write(entity.VersionNumber);
            // Parent relations are left out here and in Read alike; filtering them on one side
            // only would shift every later property.
            foreach (EntityProperty property in entity.MetaData.Properties.Where(p => p.Kind != RelationKind.Parent))
            {
                bool byId = EntityXmlSerializer.ById(property);
                if (property.Kind == RelationKind.None)
                {
                    WriteValue(writer, property.Property.GetValue(entity));
                }
                else if (!property.IsList && byId)
                {
                    // Read takes this back as long?, so a missing reference costs one false byte
                    // and a present one a true byte plus eight bytes.
                    WriteValue(writer, entity.GetReferenceId(property.IdName));
                }
                else if (!property.IsList)
                {
                    var child = (BaseEntity)property.Property.GetValue(entity);
                    // A presence flag comes first, so Read knows whether a nested entity follows.
                    writer.Write(child != null);
                    if (child != null)
                        Write(writer, child);
                }
                else
                {
                    var list = (IRelationList)property.Property.GetValue(entity);
                    // A by-id list writes no entities and carries its content in Ids and AddedIds;
                    // any other list writes its entities and two empty id lists. RemovedIds is
                    // written for both kinds. Example: a by-id list with Ids 3 and 5 gives counts
                    // 0, then 2 with 3 and 5, then 0, then 0.
                    List<BaseEntity> items = byId ? new List<BaseEntity>() : list.Cast<BaseEntity>().ToList();
                    writer.Write(items.Count);
                    items.ForEach(item => Write(writer, item));
                    WriteIds(writer, byId ? list.Ids : new List<long>());
                    WriteIds(writer, byId ? list.AddedIds : new List<long>());
                    WriteIds(writer, list.RemovedIds);
                }
            }
        }

        internal static BaseEntity Read(BinaryReader reader)
        {
            // Write picks its overload from the property types, so the stream stays aligned only
            // while Id is a long and VersionNumber an int.
            BaseEntity entity = BaseEntityDeserializer.Create(reader.ReadInt32());
            entity.Id = reader.ReadInt64();
            entity.VersionNumber = reader.ReadInt32();
            foreach (EntityProperty property in entity.MetaData.Properties.Where(p => p.Kind != RelationKind.Parent))
            {
                if (property.Kind == RelationKind.None)
                {
                    property.Property.SetValue(entity, ReadValue(reader, property.Property.PropertyType));
                }
                else if (!property.IsList && EntityXmlSerializer.ById(property))
                {
                    // A null id leaves the reference as the new entity has it.
                    var id = (long?)ReadValue(reader, typeof(long?));
                    if (id != null)
                        entity.SetReferenceId(id, property.IdName);
                }
                else if (!property.IsList)
                {
                    // On false the property keeps whatever value the freshly created entity gave
                    // it.
                    if (reader.ReadBoolean())
                        property.Property.SetValue(entity, Read(reader));
                }
                else
                {
                    // Items go into the list the new entity already holds rather than a new one.
                    var list = (IRelationList)property.Property.GetValue(entity);
                    for (int count = reader.ReadInt32(); count > 0; count--)
                        list.Add(Read(reader));
                    // C# evaluates arguments left to right, so the three lists are read in the
                    // order written: Ids, AddedIds, RemovedIds.
                    list.Restore(ReadIds(reader), ReadIds(reader), ReadIds(reader));
                }
            }
            return entity;
        }

        private static void WriteIds(BinaryWriter writer, List<long> ids)
        {
            writer.Write(ids.Count);
            ids.ForEach(writer.Write);
        }

        private static List<long> ReadIds(BinaryReader reader)
        {
            // A count, then that many Int64 values; ToList forces the lazy Select to read them
            // now, before the caller reads further.
            return Enumerable.Range(0, reader.ReadInt32()).Select(i => reader.ReadInt64()).ToList();
        }

        /// <summary>Writes whether there is a value, then the value itself.</summary>
        private static void WriteValue(BinaryWriter writer, object value)
        {
            // On false, ReadValue stops after this flag and reads nothing else.
            writer.Write(value != null);
            switch (value)
            {
                case null:
                    break;
                case byte[] bytes:
                    // BinaryWriter writes a byte array's raw bytes with no length, so the length
                    // goes first.
                    writer.Write(bytes.Length);
                    writer.Write(bytes);
                    break;
                case CustomList<string> texts:
                    writer.Write(texts.Count);
                    // The count goes first; BinaryWriter gives each string its own length prefix.
                    texts.ForEach(writer.Write);
                    break;
                case string text:
                    writer.Write(text);
                    break;
                case DateTime date:
                    // ToBinary keeps the DateTime's Kind, and FromBinary in ReadValue restores it.
                    writer.Write(date.ToBinary());
                    break;
                case Guid guid:
                    // Always 16 bytes with no prefix; ReadValue reads exactly 16.
                    writer.Write(guid.ToByteArray());
                    break;
                case Enum option:
                    // Every enum is widened to eight bytes: a value of 2 is written as Int64 2,
                    // and Enum.ToObject turns it back into the property's enum type.
                    writer.Write(Convert.ToInt64(option));
                    break;
                case bool flag:
                    writer.Write(flag);
                    break;
                case short number:
                    writer.Write(number);
                    break;
                case int number:
                    writer.Write(number);
                    break;
                case long number:
                    writer.Write(number);
                    break;
                case float number:
                    writer.Write(number);
                    break;
                case double number:
                    writer.Write(number);
                    break;
                case decimal number:
                    writer.Write(number);
                    break;
                default:
                    // Reached for any type without a case above, such as byte or char.
                    throw new NotSupportedException("No binary form for " + value.GetType() + ".");
            }
        }

        private static object ReadValue(BinaryReader reader, Type type)
        {
            if (!reader.ReadBoolean())
                return null;
            // Unwrapping Nullable lets an int? property take the Int32 branch below.
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(byte[]))
                return reader.ReadBytes(reader.ReadInt32());
            if (type == typeof(CustomList<string>))
                return new CustomList<string>(Enumerable.Range(0, reader.ReadInt32()).Select(i => reader.ReadString()).ToList());
            if (type == typeof(string))
                return reader.ReadString();
            if (type == typeof(DateTime))
                return DateTime.FromBinary(reader.ReadInt64());
            if (type == typeof(Guid))
                return new Guid(reader.ReadBytes(16));
            if (type.IsEnum)
                return Enum.ToObject(type, reader.ReadInt64());
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean:
                    return reader.ReadBoolean();
                case TypeCode.Int16:
                    return reader.ReadInt16();
                case TypeCode.Int32:
                    return reader.ReadInt32();
                case TypeCode.Int64:
                    return reader.ReadInt64();
                case TypeCode.Single:
                    return reader.ReadSingle();
                case TypeCode.Double:
                    return reader.ReadDouble();
                default:
                    return reader.ReadDecimal();
            }
        }
    }
}
