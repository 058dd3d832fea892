/*
 * NUnit tests that round-trip entities through binary serialization and check that the copy
 * matches the source. Each step follows the same path: the entity writes itself into a
 * MemoryStream with SerializeToBinary, the stream is rewound, and
 * BaseEntityDeserializer.DeserializeFromBinary<T> rebuilds a new instance from a BinaryReader over
 * that stream. The three tests cover primitive and nullable attributes, composed child entities
 * and lists with removals, and aggregated references stored as ids. Inside a test the steps are
 * chained: the object produced by one round trip is changed and serialized again, so each step
 * relies on the state left by the one before.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NUnit.Framework;
using Moq;
using MDAUnitTests.Entities.Test;
using System.IO;
using Vortal.CommonLibrary.Entities;

namespace QuateZo.Tests
{
    /// <summary>
    /// Holds no fields of its own; each test builds its entities locally, so the tests do not
    /// depend on each other.
    /// </summary>
    [TestFixture()]
    public class BinarySerializationTests: BaseTest
    {
        /// <summary>
        /// Only forwards to the BaseTest constructor and adds no setup.
        /// </summary>
        public BinarySerializationTests()
            : base()
        { }



        #region PrimitiveValues

        /// <summary>
        /// Runs two round trips on one PrimitiveAttributesEntity: first with every nullable
        /// attribute left unset, then with all of them set, so both the null and the filled path of
        /// each attribute type are exercised.
        /// </summary>
        [Test()]
        public void PrimitiveValues()
        {
            #region Ensure that all the primitive values are preserved

            PrimitiveAttributesEntity toSerialize = new PrimitiveAttributesEntity();

            // Encoding.Default depends on the platform code page, but only the array length is
            // asserted later, so the exact bytes do not affect the result.
            toSerialize.BinaryAtt = Encoding.Default.GetBytes("Some byte array");
            toSerialize.BooleanAtt = true;
            // DateTime equality compares ticks, so the round trip must keep full tick precision of
            // UtcNow, not just seconds.
            toSerialize.DateTimeAtt = DateTime.UtcNow;
            // The MaxValue of each numeric type is used so that any narrowing or overflow in the
            // binary format would change the value and fail the matching assertion.
            toSerialize.DecimalAtt = Decimal.MaxValue;
            toSerialize.DoubleAtt = Double.MaxValue;
            toSerialize.EnumAtt = PrimitiveAttributeEntityLovEnum.Password;
            toSerialize.GuidAtt = Guid.NewGuid();
            toSerialize.IntAtt = Int32.MaxValue;
            toSerialize.LongAtt = Int64.MaxValue;
            toSerialize.LongTextAtt = "SOME VERY LONG TEXT";
            toSerialize.ShortAtt = Int16.MaxValue;
            toSerialize.SingleAtt = Single.MaxValue;
            toSerialize.TextAtt = "SOME TEXT";

            // Declared outside the using blocks so the result is still reachable after the stream
            // and reader are disposed.
            PrimitiveAttributesEntity deserialized = null;
            using (MemoryStream stream = new MemoryStream())
            {
                toSerialize.SerializeToBinary(stream);
                // After writing, Position sits at the end of the stream; without rewinding the
                // reader would start at the end and have nothing to read.
                stream.Position = 0;
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    // The deserializer is generic over the entity type, so the type argument must
                    // match the type that was written.
                    deserialized = BaseEntityDeserializer.DeserializeFromBinary<PrimitiveAttributesEntity>(reader);
                }
            }

            Assert.IsNotNull(deserialized);

            // Only lengths are compared for byte arrays, so a payload of equal length but
            // different content would still pass.
            Assert.AreEqual(toSerialize.BinaryAtt.Length, deserialized.BinaryAtt.Length);
            // The nullable attributes were never assigned, so both sides must be null; this shows
            // null is written and read back as null rather than as a default such as 0, false or
            // an empty array.
            Assert.IsNull(toSerialize.BinaryNullableAtt);
            Assert.IsNull(deserialized.BinaryNullableAtt);

            Assert.AreEqual(toSerialize.BooleanAtt, deserialized.BooleanAtt);
            Assert.IsNull(toSerialize.BooleanNullableAtt);
            Assert.IsNull(deserialized.BooleanNullableAtt);

            Assert.AreEqual(toSerialize.DateTimeAtt, deserialized.DateTimeAtt);
            Assert.IsNull(toSerialize.DateTimeNullableAtt);
            Assert.IsNull(deserialized.DateTimeNullableAtt);

            Assert.AreEqual(toSerialize.DecimalAtt, deserialized.DecimalAtt);
            Assert.IsNull(toSerialize.DecimalNullableAtt);
            Assert.IsNull(deserialized.DecimalNullableAtt);

            Assert.AreEqual(toSerialize.DoubleAtt, deserialized.DoubleAtt);
            Assert.IsNull(toSerialize.DoubleNullableAtt);
            Assert.IsNull(deserialized.DoubleNullableAtt);

            Assert.AreEqual(toSerialize.EnumAtt, deserialized.EnumAtt);
            Assert.IsNull(toSerialize.EnumNullableAtt);
            Assert.IsNull(deserialized.EnumNullableAtt);

            Assert.AreEqual(toSerialize.GuidAtt, deserialized.GuidAtt);
            Assert.IsNull(toSerialize.GuidNullableAtt);
            Assert.IsNull(deserialized.GuidNullableAtt);

            Assert.AreEqual(toSerialize.IntAtt, deserialized.IntAtt);
            Assert.IsNull(toSerialize.IntNullableAtt);
            Assert.IsNull(deserialized.IntNullableAtt);

            Assert.AreEqual(toSerialize.LongAtt, deserialized.LongAtt);
            Assert.IsNull(toSerialize.LongNullableAtt);
            Assert.IsNull(deserialized.LongNullableAtt);

            Assert.AreEqual(toSerialize.LongTextAtt, deserialized.LongTextAtt);
            Assert.IsNull(toSerialize.LongTextNullableAtt);
            Assert.IsNull(deserialized.LongTextNullableAtt);

            Assert.AreEqual(toSerialize.ShortAtt, deserialized.ShortAtt);
            Assert.IsNull(toSerialize.ShortNullableAtt);
            Assert.IsNull(deserialized.ShortNullableAtt);

            Assert.AreEqual(toSerialize.SingleAtt, deserialized.SingleAtt);
            Assert.IsNull(toSerialize.SingleNullableAtt);
            Assert.IsNull(deserialized.SingleNullableAtt);

            Assert.AreEqual(toSerialize.TextAtt, deserialized.TextAtt);
            Assert.IsNull(toSerialize.TextNullableAtt);
            Assert.IsNull(deserialized.TextNullableAtt);

            #endregion

            #region Ensure that all the primitive nullable values are preserved

            // The same instance is reused, so the non-nullable values from the first phase are
            // still set and are checked again below alongside the now-filled nullable ones.
            toSerialize.BinaryNullableAtt = Encoding.Default.GetBytes("Some byte array");
            toSerialize.BooleanNullableAtt = true;
            toSerialize.DateTimeNullableAtt = DateTime.UtcNow;
            toSerialize.DecimalNullableAtt = Decimal.MaxValue;
            toSerialize.DoubleNullableAtt = Double.MaxValue;
            toSerialize.EnumNullableAtt = PrimitiveAttributeEntityLovEnum.Password;
            // A fresh Guid differs from GuidAtt, so if the two Guid attributes were swapped during
            // the round trip the assertions would fail.
            toSerialize.GuidNullableAtt = Guid.NewGuid();
            toSerialize.IntNullableAtt = Int32.MaxValue;
            toSerialize.LongNullableAtt = Int64.MaxValue;
            toSerialize.LongTextNullableAtt = "SOME VERY LONG TEXT";
            toSerialize.ShortNullableAtt = Int16.MaxValue;
            toSerialize.SingleNullableAtt = Single.MaxValue;
            toSerialize.TextNullableAtt = "SOME TEXT";

            using (MemoryStream stream = new MemoryStream())
            {
                toSerialize.SerializeToBinary(stream);
                stream.Position = 0;
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    deserialized = BaseEntityDeserializer.DeserializeFromBinary<PrimitiveAttributesEntity>(reader);
                }
            }

            Assert.IsNotNull(deserialized);

            // The first pair of each block rechecks the non-nullable attribute, the second the
            // nullable one, now that both are set.
            Assert.AreEqual(toSerialize.BinaryAtt.Length, deserialized.BinaryAtt.Length);
            Assert.AreEqual(toSerialize.BinaryNullableAtt.Length, deserialized.BinaryNullableAtt.Length);

            Assert.AreEqual(toSerialize.BooleanAtt, deserialized.BooleanAtt);
            Assert.AreEqual(toSerialize.BooleanNullableAtt, deserialized.BooleanNullableAtt);

            Assert.AreEqual(toSerialize.DateTimeAtt, deserialized.DateTimeAtt);
            Assert.AreEqual(toSerialize.DateTimeNullableAtt, deserialized.DateTimeNullableAtt);

            Assert.AreEqual(toSerialize.DecimalAtt, deserialized.DecimalAtt);
            Assert.AreEqual(toSerialize.DecimalNullableAtt, deserialized.DecimalNullableAtt);

            Assert.AreEqual(toSerialize.DoubleAtt, deserialized.DoubleAtt);
            Assert.AreEqual(toSerialize.DoubleNullableAtt, deserialized.DoubleNullableAtt);

            Assert.AreEqual(toSerialize.EnumAtt, deserialized.EnumAtt);
            Assert.AreEqual(toSerialize.EnumNullableAtt, deserialized.EnumNullableAtt);

            Assert.AreEqual(toSerialize.GuidAtt, deserialized.GuidAtt);
            Assert.AreEqual(toSerialize.GuidNullableAtt, deserialized.GuidNullableAtt);

            Assert.AreEqual(toSerialize.IntAtt, deserialized.IntAtt);
            Assert.AreEqual(toSerialize.IntNullableAtt, deserialized.IntNullableAtt);

            Assert.AreEqual(toSerialize.LongAtt, deserialized.LongAtt);
            Assert.AreEqual(toSerialize.LongNullableAtt, deserialized.LongNullableAtt);

            Assert.AreEqual(toSerialize.LongTextAtt, deserialized.LongTextAtt);
            Assert.AreEqual(toSerialize.LongTextNullableAtt, deserialized.LongTextNullableAtt);

            Assert.AreEqual(toSerialize.ShortAtt, deserialized.ShortAtt);
            Assert.AreEqual(toSerialize.ShortNullableAtt, deserialized.ShortNullableAtt);
            Assert.AreEqual(toSerialize.SingleAtt, deserialized.SingleAtt);
            Assert.AreEqual(toSerialize.SingleNullableAtt, deserialized.SingleNullableAtt);

            Assert.AreEqual(toSerialize.TextAtt, deserialized.TextAtt);
            Assert.AreEqual(toSerialize.TextNullableAtt, deserialized.TextNullableAtt);
            #endregion
        }
        #endregion


        #region CompositionWithoutValue

        /// <summary>
        /// Five chained round trips in which the two variables swap roles: toSerialize goes to
        /// deserialized, then back, and so on, so each step starts from an object that was itself
        /// deserialized.
        /// </summary>
        [Test()]
        public void CompositionAttributes()
        {
            #region Ensure that non filled fields stay that way

            // An entity with nothing assigned, used to check that empty composition state survives
            // unchanged.
            CompositionAttributesEntity toSerialize = new CompositionAttributesEntity();

            CompositionAttributesEntity deserialized = null;
            using (MemoryStream stream = new MemoryStream())
            {
                toSerialize.SerializeToBinary(stream);
                stream.Position = 0;
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    deserialized = BaseEntityDeserializer.DeserializeFromBinary<CompositionAttributesEntity>(reader);
                }
            }

            Assert.IsNotNull(deserialized);

            // The Filled flags record whether a composition was assigned; an untouched entity must
            // come back with the flag false and the child null.
            Assert.IsFalse(deserialized.CompositionFilled);
            Assert.IsNull(deserialized.Composition);

            // Only the flags are asserted for the list and its removed ids at this point, not the
            // list contents.
            Assert.IsFalse(deserialized.CompositionListFilled);
            Assert.IsFalse(deserialized.CompositionListRemovedIdsFilled);

            #endregion

            #region Ensure that a single child entity is deserialized correctly

            ChildEntity child1Entity = new ChildEntity();
            child1Entity.Name = "Child1";

            // After the round trip the flag is asserted true, so assigning a child here must be
            // reflected in CompositionFilled on the copy.
            toSerialize.Composition = child1Entity;
            using (MemoryStream stream = new MemoryStream())
            {
                toSerialize.SerializeToBinary(stream);
                stream.Position = 0;
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    deserialized = BaseEntityDeserializer.DeserializeFromBinary<CompositionAttributesEntity>(reader);
                }
            }

            Assert.IsNotNull(deserialized);

            Assert.IsTrue(deserialized.CompositionFilled);
            Assert.IsNotNull(deserialized.Composition);
            Assert.AreEqual(child1Entity.Name, deserialized.Composition.Name);


            Assert.IsFalse(deserialized.CompositionListFilled);
            // The list is reported as not filled, yet it is read as a collection with Count 0
            // rather than null.
            Assert.AreEqual(0, deserialized.CompositionList.Count);

            Assert.IsFalse(deserialized.CompositionListRemovedIdsFilled);

            #endregion

            #region Ensure that a single child can be replaced by another

            ChildEntity child2Entity = new ChildEntity();
            child2Entity.Name = "Child2";

            // The replacement is made on the deserialized copy, so this step checks that an
            // instance produced by the deserializer can itself be changed and serialized again.
            deserialized.Composition = child2Entity;

            using (MemoryStream stream = new MemoryStream())
            {
                deserialized.SerializeToBinary(stream);
                stream.Position = 0;
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    // The result is written back into toSerialize, which from here on holds Child2
                    // as its composition.
                    toSerialize = BaseEntityDeserializer.DeserializeFromBinary<CompositionAttributesEntity>(reader);
                }
            }

            Assert.IsNotNull(toSerialize);

            Assert.IsTrue(toSerialize.CompositionFilled);
            Assert.IsNotNull(toSerialize.Composition);
            Assert.AreEqual(child2Entity.Name, toSerialize.Composition.Name);

            Assert.IsFalse(toSerialize.CompositionListFilled);
            Assert.AreEqual(0, toSerialize.CompositionList.Count);

            Assert.IsFalse(toSerialize.CompositionListRemovedIdsFilled);

            #endregion

            #region Ensure that all the list is serialized

            // Adds ten items named ChildList0 to ChildList9 to the object from the previous step,
            // whose composition is still Child2.
            for (int i = 0; i < 10; i++)
            {
                ChildEntityList child = new ChildEntityList();
                child.Name = "ChildList" + i.ToString();
                toSerialize.CompositionList.Add(child);
            }

            using (MemoryStream stream = new MemoryStream())
            {
                toSerialize.SerializeToBinary(stream);
                stream.Position = 0;
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    deserialized = BaseEntityDeserializer.DeserializeFromBinary<CompositionAttributesEntity>(reader);
                }
            }

            Assert.IsNotNull(deserialized);

            Assert.IsTrue(deserialized.CompositionFilled);
            Assert.IsNotNull(deserialized.Composition);
            // The composition set two steps earlier is expected to survive this further round trip
            // unchanged.
            Assert.AreEqual(child2Entity.Name, deserialized.Composition.Name);

            Assert.IsTrue(deserialized.CompositionListFilled);
            Assert.AreEqual(10, deserialized.CompositionList.Count);

            // Adding items alone must not mark the removed-ids collection as filled.
            Assert.IsFalse(deserialized.CompositionListRemovedIdsFilled);

            #endregion

            #region Ensure that Removed List is serialized correctly

            // Each MarkOld and RemoveAt pair takes the current first item, so ChildList0 and then
            // ChildList1 are removed.
            deserialized.CompositionList.First().MarkOld();
            deserialized.CompositionList.RemoveAt(0);

            deserialized.CompositionList.First().MarkOld();
            deserialized.CompositionList.RemoveAt(0);

            // Serializes the changed copy so that both the remaining items and the record of the
            // removals are written.
            using (MemoryStream stream = new MemoryStream())
            {
                deserialized.SerializeToBinary(stream);
                stream.Position = 0;
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    toSerialize = BaseEntityDeserializer.DeserializeFromBinary<CompositionAttributesEntity>(reader);
                }
            }

            Assert.IsNotNull(toSerialize);

            Assert.IsTrue(toSerialize.CompositionFilled);
            Assert.IsNotNull(toSerialize.Composition);
            Assert.AreEqual(child2Entity.Name, toSerialize.Composition.Name);

            Assert.IsTrue(toSerialize.CompositionListFilled);
            // Ten items minus the two removed gives 8.
            Assert.AreEqual(8, toSerialize.CompositionList.Count);

            Assert.IsTrue(toSerialize.CompositionListRemovedIdsFilled);
            // One entry is expected in RemovedIds for each of the two items marked and removed
            // above, and it must survive serialization.
            Assert.AreEqual(2, toSerialize.CompositionList.RemovedIds.Count);

            #endregion
        }
        #endregion


        #region AggregationAttributes

        /// <summary>
        /// Builds an entity that refers to other entities both as a single reference and as a list,
        /// and checks after the round trip that the single reference is carried as its id.
        /// </summary>
        [Test()]
        public void AggregationAttributes()
        {
            AggregationEntity aggregation1Entity = new AggregationEntity();
            aggregation1Entity.Id = 1;

            AggregationEntity aggregation2Entity = new AggregationEntity();
            aggregation2Entity.Id = 2;

            AggregationEntity aggregationUnassignedEntity = new AggregationEntity();
            aggregationUnassignedEntity.Id = 3;

            AggregationEntity aggregationNotCarringAttributesEntity = new AggregationEntity();
            aggregationNotCarringAttributesEntity.Id = 4;

            AggregationAttributesEntity toSerialize = new AggregationAttributesEntity();
            // The same entity with Id 1 is used as the single reference and as the first list
            // item.
            toSerialize.Aggregation = aggregation1Entity;
            toSerialize.AggregationList.Add(aggregation1Entity);
            toSerialize.AggregationList.Add(aggregation2Entity);

            AggregationAttributesEntity deserialized = null;
            using (MemoryStream stream = new MemoryStream())
            {
                toSerialize.SerializeToBinary(stream);
                stream.Position = 0;
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    deserialized = BaseEntityDeserializer.DeserializeFromBinary<AggregationAttributesEntity>(reader);
                }
            }

            Assert.IsNotNull(deserialized);

            // Only the id is checked here, not the list; with Aggregation set to the entity with
            // Id 1, AggregationId must read 1 on both the source and the copy.
            Assert.AreEqual(toSerialize.AggregationId, deserialized.AggregationId);
            Assert.AreEqual(aggregation1Entity.Id, deserialized.AggregationId);
        }
        #endregion
    }
}
