/*
 * Declares an entity with one attribute for each primitive type, in a plain form and a
 * Nullable-named form, plus a [NonPersisted] text and a string list. Every property reads and
 * writes through BaseEntity's Get<T> and Set, where T is the property's own type.
 */
using System;
using Vortal.CommonLibrary.Collections;
using Vortal.CommonLibrary.Entities;

namespace MDAUnitTests.Entities.Test
{
    /// <summary>
    /// Members are numbered 0 to 3 by C# default, in declaration order.
    /// </summary>
    public enum PrimitiveAttributeEntityLovEnum
    {
        Option1,
        TestVal1,
        TestVal2,
        Password
    }

    /// <summary>An entity with an attribute of every primitive type, in plain and nullable form.</summary>
    public class PrimitiveAttributesEntity : PrimitiveAttributesEntityGenerated
    {
    }

    [BaseEntityMetaData(1030)]
    public abstract class PrimitiveAttributesEntityGenerated : BaseEntity
    {
        public static readonly Repository<PrimitiveAttributesEntity> Repository = new Repository<PrimitiveAttributesEntity>();

        /// <summary>
        /// byte[] and string are reference types, so in the Binary, LongText and Text pairs the
        /// plain and Nullable attributes share one C# type and only the name tells them apart. The
        /// value-type pairs differ by the ? suffix.
        /// </summary>
        public byte[] BinaryAtt { get => Get<byte[]>(); set => Set(value); }
        public byte[] BinaryNullableAtt { get => Get<byte[]>(); set => Set(value); }
        public bool BooleanAtt { get => Get<bool>(); set => Set(value); }
        public bool? BooleanNullableAtt { get => Get<bool?>(); set => Set(value); }
        public DateTime DateTimeAtt { get => Get<DateTime>(); set => Set(value); }
        public DateTime? DateTimeNullableAtt { get => Get<DateTime?>(); set => Set(value); }
        public decimal DecimalAtt { get => Get<decimal>(); set => Set(value); }
        public decimal? DecimalNullableAtt { get => Get<decimal?>(); set => Set(value); }
        public double DoubleAtt { get => Get<double>(); set => Set(value); }
        public double? DoubleNullableAtt { get => Get<double?>(); set => Set(value); }
        public PrimitiveAttributeEntityLovEnum EnumAtt { get => Get<PrimitiveAttributeEntityLovEnum>(); set => Set(value); }
        public PrimitiveAttributeEntityLovEnum? EnumNullableAtt { get => Get<PrimitiveAttributeEntityLovEnum?>(); set => Set(value); }
        public Guid GuidAtt { get => Get<Guid>(); set => Set(value); }
        public Guid? GuidNullableAtt { get => Get<Guid?>(); set => Set(value); }
        public int IntAtt { get => Get<int>(); set => Set(value); }
        public int? IntNullableAtt { get => Get<int?>(); set => Set(value); }
        public long LongAtt { get => Get<long>(); set => Set(value); }
        public long? LongNullableAtt { get => Get<long?>(); set => Set(value); }
        public string LongTextAtt { get => Get<string>(); set => Set(value); }
        public string LongTextNullableAtt { get => Get<string>(); set => Set(value); }
        public short ShortAtt { get => Get<short>(); set => Set(value); }
        public short? ShortNullableAtt { get => Get<short?>(); set => Set(value); }
        /// <summary>
        /// float is System.Single, hence the Single names.
        /// </summary>
        public float SingleAtt { get => Get<float>(); set => Set(value); }
        public float? SingleNullableAtt { get => Get<float?>(); set => Set(value); }
        public string TextAtt { get => Get<string>(); set => Set(value); }
        public string TextNullableAtt { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// Only this attribute is [NonPersisted]. TextListAtt below lacks the marker, whereas the
        /// TextListAtt of NonPersistedAttributesEntity carries it.
        /// </summary>
        [NonPersisted]
        public string NonPersistedTextAtt { get => Get<string>(); set => Set(value); }
        public CustomList<string> TextListAtt { get => Get<CustomList<string>>(); set => Set(value); }
    }
}
