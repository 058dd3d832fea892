/*
 * The House entity, whose generated base keeps each value through BaseEntity under the property's
 * own name and links a house to a Husband and a Wife by reference and id. Its repository offers
 * two named data operations. HousesForSale filters the houses for sale, then orders them by the
 * asked key. HouseUpdateHousesForSaleStatus sets the sale flag of the houses whose ids are in a
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vortal.CommonLibrary.Collections;
using Vortal.CommonLibrary.Entities;

namespace MDAUnitTests.Entities.Test
{
    /// <summary>
    /// NumberOfRoomsDesc is both the parameter's default and the switch's default branch, so any
    /// value the switch does not name is ordered like it.
    /// </summary>
    public enum HousesForSaleOrderParamEnum
    {
        IdAsc,
        IdDesc,
        NameAsc,
        NameDesc,
        NumberOfRoomsAsc,
        NumberOfRoomsDesc
    }

    /// <summary>A house: a composition of a husband (in a list) or of a wife (alone).</summary>
    public class House : HouseGenerated
    {
    }

    [BaseEntityMetaData(1014)]
    public abstract class HouseGenerated : BaseEntity
    {
        /// <summary>
        /// One repository per entity type, shared by every caller through this static field.
        /// </summary>
        public static readonly HouseRepository Repository = new HouseRepository();

        /// <summary>
        /// Set marks the entity dirty only when the value really changes and the metadata lists the
        /// property as persisted.
        /// </summary>
        public string Name { get => Get<string>(); set => Set(value); }

        public int? NumberOfRooms { get => Get<int?>(); set => Set(value); }

        public bool? IsForSale { get => Get<bool?>(); set => Set(value); }

        public DateTime? BuildDate { get => Get<DateTime?>(); set => Set(value); }

        public string ViewDescription { get => Get<string>(); set => Set(value); }

        /// <summary>
        /// The reference and its id are paired by name: GetReferenceId drops the last two
        /// characters of "HusbandHousesId" to find the cached HusbandHouses.
        /// </summary>
        public Husband HusbandHouses { get => GetReference<Husband>(); set => SetReference(value); }

        public long? HusbandHousesId { get => GetReferenceId(); set => SetReferenceId(value); }

        /// <summary>
        /// IsFilled drops "Filled" and looks only at what is already in memory, so asking this
        /// never loads the husband.
        /// </summary>
        public bool HusbandHousesFilled => IsFilled();

        public Wife WifeHouses { get => GetReference<Wife>(); set => SetReference(value); }

        public long? WifeHousesId { get => GetReferenceId(); set => SetReferenceId(value); }

        public bool WifeHousesFilled => IsFilled();
    }

    public class HouseRepository : Repository<House>
    {
        /// <summary>
        /// The houses for sale, ordered as asked (by number of rooms, most first, unless told otherwise); a number
        /// of rooms, or a minimum number of rooms, keeps only those that have it.
        /// </summary>
        public EntityList<House> HousesForSale(int? numberOfRooms = null, int? minimumNumberOfRooms = null,
            HousesForSaleOrderParamEnum orderByParam = HousesForSaleOrderParamEnum.NumberOfRoomsDesc)
        {
            return Query("HousesForSale", houses =>
            {
                // IsForSale == true leaves out houses whose flag is null. With a minimum of 3, a
                // house with 2 rooms or no room count is dropped, because a lifted >= against null
                // is false.
                IEnumerable<House> found = houses
                    .Where(house => house.IsForSale == true)
                    .Where(house => numberOfRooms == null || house.NumberOfRooms == numberOfRooms)
                    .Where(house => minimumNumberOfRooms == null || house.NumberOfRooms >= minimumNumberOfRooms);
                // In both directions, houses without a room count count as lower than any number:
                // first when ascending, last when descending.
                switch (orderByParam)
                {
                    case HousesForSaleOrderParamEnum.IdAsc: return found.OrderBy(house => house.Id);
                    case HousesForSaleOrderParamEnum.IdDesc: return found.OrderByDescending(house => house.Id);
                    // An ordinal comparison sorts by character code, so "B" comes before "a".
                    case HousesForSaleOrderParamEnum.NameAsc: return found.OrderBy(house => house.Name, StringComparer.Ordinal);
                    case HousesForSaleOrderParamEnum.NameDesc: return found.OrderByDescending(house => house.Name, StringComparer.Ordinal);
                    case HousesForSaleOrderParamEnum.NumberOfRoomsAsc: return found.OrderBy(house => house.NumberOfRooms);
                    default: return found.OrderByDescending(house => house.NumberOfRooms);
                }
            });
        }

        /// <summary>Sets whether the houses of the list are for sale.</summary>
        public void HouseUpdateHousesForSaleStatus(EntityIdListDataRecord houseIds, bool isForSale)
        {
            // Only the houses whose Id is in the list get the flag; an id listed twice still
            // changes its house once.
            Execute("HouseUpdateHousesForSaleStatus", houses => houses.Where(house => houseIds.Ids.Contains(house.Id)), house => house.IsForSale = isForSale);
        }
    }
}
