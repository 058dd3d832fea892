/*
 * Declares a husband and a wife who own houses by composition and link to each other through two
 * association classes: Marriage, held as a single reference on each side, and MarriageList, held
 * in a list on each side. Each association class carries a church name and a reference, with a
 * long? id twin, to both the husband and the wife. The names pair up across the classes; for
 * example, Husband.SimpleMarriage matches Marriage.HusbandSimpleMarriage and Wife.ListMarriage
 * matches MarriageList.WifeListMarriage.
 */
using System.Collections.Generic;
using System.Linq;
using Vortal.CommonLibrary.Entities;

namespace MDAUnitTests.Entities.Test
{
    public class Husband : HusbandGenerated
    {
    }

    [BaseEntityMetaData(1010)]
    public abstract class HusbandGenerated : BaseEntity
    {
        public static readonly Repository<Husband> Repository = new Repository<Husband>();

        public string Name { get => Get<string>(); set => Set(value); }

        /// <summary>
        /// Husband owns a list of houses, while Wife's Houses holds a single House despite the
        /// plural name.
        /// </summary>
        [Composition]
        public EntityList<House> Houses { get => GetList<House>(); set => SetList(value); }

        public bool HousesFilled => IsFilled();

        [Association]
        public Marriage SimpleMarriage { get => GetReference<Marriage>(); set => SetReference(value); }

        /// <summary>
        /// No setter: the list comes only from GetList and cannot be replaced through this
        /// property.
        /// </summary>
        [Association]
        public EntityList<MarriageList> ListMarriage => GetList<MarriageList>();
    }

    public class Wife : WifeGenerated
    {
    }

    [BaseEntityMetaData(1011)]
    public abstract class WifeGenerated : BaseEntity
    {
        public static readonly Repository<Wife> Repository = new Repository<Wife>();

        public string Name { get => Get<string>(); set => Set(value); }

        [Composition]
        public House Houses { get => GetReference<House>(); set => SetReference(value); }

        public bool HousesFilled => IsFilled();

        [Association]
        public Marriage SimpleMarriage { get => GetReference<Marriage>(); set => SetReference(value); }

        [Association]
        public EntityList<MarriageList> ListMarriage => GetList<MarriageList>();
    }

    /// <summary>The association class of a husband and a wife.</summary>
    public class Marriage : MarriageGenerated
    {
    }

    [BaseEntityMetaData(1012)]
    public abstract class MarriageGenerated : BaseEntity
    {
        public static readonly Repository<Marriage> Repository = new Repository<Marriage>();

        public string ChurchName { get => Get<string>(); set => Set(value); }

        /// <summary>
        /// Together with WifeSimpleMarriage, this ties one husband to one wife; each end is an
        /// object reference with its own id twin.
        /// </summary>
        public Husband HusbandSimpleMarriage { get => GetReference<Husband>(); set => SetReference(value); }

        public long? HusbandSimpleMarriageId { get => GetReferenceId(); set => SetReferenceId(value); }

        public Wife WifeSimpleMarriage { get => GetReference<Wife>(); set => SetReference(value); }

        public long? WifeSimpleMarriageId { get => GetReferenceId(); set => SetReferenceId(value); }
    }

    /// <summary>The association class of a husband and a wife, held in lists by both.</summary>
    public class MarriageList : MarriageListGenerated
    {
    }

    [BaseEntityMetaData(1013)]
    public abstract class MarriageListGenerated : BaseEntity
    {
        public static readonly Repository<MarriageList> Repository = new Repository<MarriageList>();

        public string ChurchName { get => Get<string>(); set => Set(value); }

        public Husband HusbandListMarriage { get => GetReference<Husband>(); set => SetReference(value); }

        public long? HusbandListMarriageId { get => GetReferenceId(); set => SetReferenceId(value); }

        public Wife WifeListMarriage { get => GetReference<Wife>(); set => SetReference(value); }

        public long? WifeListMarriageId { get => GetReferenceId(); set => SetReferenceId(value); }
    }
}
