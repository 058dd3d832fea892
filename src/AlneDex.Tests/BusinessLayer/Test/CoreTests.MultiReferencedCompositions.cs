/*
 * Checks that a House can be linked to either of two owner types, Husband through a Houses
 * collection and Wife through a single Houses reference. Linking a house must set that owner's
 * back-reference and Id on the house and leave the other owner's pair null. The test checks every
 * state three times: when new, after linking in memory, and after Persist, so a failure shows
 * whether the wiring or the save lost the link. A second test saves two persisted entities as one
 * list in the reverse of their Id order. Both tests do all entity work inside a
 * BusinessTransaction that is disposed when its using block ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using Vortal.CommonLibrary.Common;
using Vortal.CommonLibrary.BusinessTransactions;
using Vortal.CommonLibrary.Entities;
using Vortal.CommonLibrary.Entities.Dal;
using QuateZo.Tests;
using System.Transactions;

using MDAUnitTests.Entities;
using MDAUnitTests.Entities.Test;

namespace AlneDex.Tests.BusinessLayer.Test
{
    /// <summary>
    /// This test class will hold all the unit tests for the transaction and related base objects
    /// </summary>
    [TestFixture]
    public partial class CoreTests : BaseTest
    {
        #region Multi-referenced compositions

        /// <summary>
        /// Each block of asserts repeats the full state of both owners and houses, so a change that
        /// leaks into the other owner's fields is caught as well.
        /// </summary>
        [Test]
        public void MultiReferencedCompositions()
        {
            string transName = "MultiReferencedCompositions TEST";
            var appInfo = new ApplicationInfo()
            {
                ClientApplicationName = CommonSettings.ApplicationName,
                ClientApplicationDateTime = DateTime.UtcNow
            };

            var sessionInfo = new SessionInfo()
            {
                ResponsibleUser = CommonSettings.SystemUserCode,
                LoggedCompanyCode = CommonSettings.SystemCompanyCode
            };
            var processInfo = new ProcessInfo();
            // No commit call appears here; the transaction is only disposed when the block closes,
            // after the last assert.
            using (var trans = new BusinessTransaction(transName, appInfo, sessionInfo, processInfo, false)) {
                var husband = new Husband();
                // IsNullOrEmpty accepts either a null or an empty Houses, so a new Husband may
                // start with either, but HousesFilled must be false.
                Assert.IsFalse(husband.HousesFilled);
                Assert.IsTrue(CollectionExtensions.IsNullOrEmpty(husband.Houses));

                var wife = new Wife();
                Assert.IsFalse(wife.HousesFilled);
                // Wife.Houses holds a single House rather than a collection, so a new Wife must
                // have null here, not an empty list.
                Assert.IsNull(wife.Houses);

                var husbandHouse1 = new House() { Name = "husbHouse1" };
                var husbandHouse2 = new House() { Name = "husbHouse2" };
                var wifeHouse = new House() { Name = "wifHouse" };
                // A new House carries one back-reference and one foreign-key Id for each possible
                // owner, and all four must start unset.
                Assert.IsFalse(husbandHouse1.HusbandHousesFilled);
                Assert.IsFalse(husbandHouse1.WifeHousesFilled);
                Assert.IsNull(husbandHouse1.HusbandHouses);
                Assert.IsNull(husbandHouse1.WifeHouses);
                Assert.IsNull(husbandHouse1.HusbandHousesId);
                Assert.IsNull(husbandHouse1.WifeHousesId);
                Assert.IsFalse(wifeHouse.HusbandHousesFilled);
                Assert.IsFalse(wifeHouse.WifeHousesFilled);
                Assert.IsNull(wifeHouse.HusbandHouses);
                Assert.IsNull(wifeHouse.WifeHouses);
                Assert.IsNull(wifeHouse.HusbandHousesId);
                Assert.IsNull(wifeHouse.WifeHousesId);


                // Add on the collection must flip HousesFilled and also wire the inverse side of
                // the house: HusbandHouses becomes the husband and HusbandHousesId his Id, while
                // the Wife pair stays null.
                husband.Houses.Add(husbandHouse1);
                Assert.IsTrue(husband.HousesFilled);
                Assert.IsFalse(CollectionExtensions.IsNullOrEmpty(husband.Houses));
                Assert.AreEqual(1, husband.Houses.Count);
                Assert.IsTrue(husbandHouse1.HusbandHousesFilled);
                Assert.IsFalse(husbandHouse1.WifeHousesFilled);
                Assert.AreEqual(husbandHouse1.HusbandHouses, husband);
                Assert.IsNull(husbandHouse1.WifeHouses);
                // This compares with husband.Id as it is before Persist; the same equality is
                // checked again after saving.
                Assert.AreEqual(husbandHouse1.HusbandHousesId, husband.Id);
                Assert.IsNull(husbandHouse1.WifeHousesId);

                // The asserts below repeat the ones above word for word, so Persist must not clear
                // or replace any link or Id.
                husband.Persist();

                Assert.IsTrue(husband.HousesFilled);
                Assert.IsFalse(CollectionExtensions.IsNullOrEmpty(husband.Houses));
                Assert.AreEqual(1, husband.Houses.Count);
                Assert.IsTrue(husbandHouse1.HusbandHousesFilled);
                Assert.IsFalse(husbandHouse1.WifeHousesFilled);
                Assert.AreEqual(husbandHouse1.HusbandHouses, husband);
                Assert.IsNull(husbandHouse1.WifeHouses);
                Assert.AreEqual(husbandHouse1.HusbandHousesId, husband.Id);
                Assert.IsNull(husbandHouse1.WifeHousesId);


                // Adding a second house must grow Count from 1 to 2 and wire the new house without
                // disturbing the first.
                husband.Houses.Add(husbandHouse2);

                Assert.IsTrue(husband.HousesFilled);
                Assert.IsFalse(CollectionExtensions.IsNullOrEmpty(husband.Houses));
                Assert.AreEqual(2, husband.Houses.Count);
                Assert.IsTrue(husbandHouse1.HusbandHousesFilled);
                Assert.IsFalse(husbandHouse1.WifeHousesFilled);
                Assert.AreEqual(husbandHouse1.HusbandHouses, husband);
                Assert.IsNull(husbandHouse1.WifeHouses);
                Assert.AreEqual(husbandHouse1.HusbandHousesId, husband.Id);
                Assert.IsNull(husbandHouse1.WifeHousesId);
                Assert.IsTrue(husbandHouse2.HusbandHousesFilled);
                Assert.IsFalse(husbandHouse2.WifeHousesFilled);
                Assert.AreEqual(husbandHouse2.HusbandHouses, husband);
                Assert.IsNull(husbandHouse2.WifeHouses);
                Assert.AreEqual(husbandHouse2.HusbandHousesId, husband.Id);
                Assert.IsNull(husbandHouse2.WifeHousesId);

                // The second Persist saves an owner that now holds one saved house and one new
                // house; both must keep their links afterwards.
                husband.Persist();

                Assert.IsTrue(husband.HousesFilled);
                Assert.IsFalse(CollectionExtensions.IsNullOrEmpty(husband.Houses));
                Assert.AreEqual(2, husband.Houses.Count);
                Assert.IsTrue(husbandHouse1.HusbandHousesFilled);
                Assert.IsFalse(husbandHouse1.WifeHousesFilled);
                Assert.AreEqual(husbandHouse1.HusbandHouses, husband);
                Assert.IsNull(husbandHouse1.WifeHouses);
                Assert.AreEqual(husbandHouse1.HusbandHousesId, husband.Id);
                Assert.IsNull(husbandHouse1.WifeHousesId);
                Assert.IsTrue(husbandHouse2.HusbandHousesFilled);
                Assert.IsFalse(husbandHouse2.WifeHousesFilled);
                Assert.AreEqual(husbandHouse2.HusbandHouses, husband);
                Assert.IsNull(husbandHouse2.WifeHouses);
                Assert.AreEqual(husbandHouse2.HusbandHousesId, husband.Id);
                Assert.IsNull(husbandHouse2.WifeHousesId);

                // Plain assignment of the single reference must wire the inverse side just as the
                // collection Add does, filling WifeHouses and WifeHousesId and leaving the Husband
                // pair null.
                wife.Houses = wifeHouse;
                Assert.IsTrue(wife.HousesFilled);
                Assert.IsNotNull(wife.Houses);
                Assert.IsFalse(wifeHouse.HusbandHousesFilled);
                Assert.IsTrue(wifeHouse.WifeHousesFilled);
                Assert.IsNull(wifeHouse.HusbandHouses);
                Assert.AreEqual(wifeHouse.WifeHouses, wife);
                Assert.IsNull(wifeHouse.HusbandHousesId);
                Assert.AreEqual(wifeHouse.WifeHousesId, wife.Id);

                wife.Persist();

                Assert.IsTrue(wife.HousesFilled);
                Assert.IsNotNull(wife.Houses);
                Assert.IsFalse(wifeHouse.HusbandHousesFilled);
                Assert.IsTrue(wifeHouse.WifeHousesFilled);
                Assert.IsNull(wifeHouse.HusbandHouses);
                Assert.AreEqual(wifeHouse.WifeHouses, wife);
                Assert.IsNull(wifeHouse.HusbandHousesId);
                Assert.AreEqual(wifeHouse.WifeHousesId, wife.Id);
            }
        }
        
        #endregion

        #region helpers

        /// <summary>
        /// Persists straight away, so it must be called while a BusinessTransaction is open; every
        /// call yields a new entity named "SampleAgg".
        /// </summary>
        private AggregatedEntity CreateAggregatedEntity()
        {
            AggregatedEntity aggregatedEntity = new AggregatedEntity();
            aggregatedEntity.Name = "SampleAgg";
            aggregatedEntity.Persist();
            return aggregatedEntity;
        }

        /// <summary>
        /// Builds the same application, session and process info that MultiReferencedCompositions
        /// builds inline; the caller owns the returned transaction and must dispose it.
        /// </summary>
        private static BusinessTransaction CreateBusinessTransaction(string transName)
        {


            string processCode = transName;
            var appInfo = new ApplicationInfo()
            {
                ClientApplicationName = CommonSettings.ApplicationName,
                ClientApplicationDateTime = DateTime.UtcNow
            };

            var sessionInfo = new SessionInfo()
            {
                ResponsibleUser = CommonSettings.SystemUserCode,
                LoggedCompanyCode = CommonSettings.SystemCompanyCode
            };
            var processInfo = new ProcessInfo();

            return new BusinessTransaction(processCode, appInfo, sessionInfo, processInfo, false);
        }

        /// <summary>
        /// No assert follows Save, so the test passes as long as saving both renamed entities in
        /// one call, with the higher Id listed first, does not throw.
        /// </summary>
        [Test]
        public void UpdateWithDifferenteOrder()
        {
            using (CreateBusinessTransaction("UpdateWithDifferenteOrder")) {
                AggregatedEntity aggregatedEntity1 = CreateAggregatedEntity();
                AggregatedEntity aggregatedEntity2 = CreateAggregatedEntity();
                // Guards the premise: the second entity created must have the larger Id, so the
                // list built below really is in reverse Id order.
                Assert.IsTrue(aggregatedEntity1.Id < aggregatedEntity2.Id);
                EntityList<AggregatedEntity> entities = new EntityList<AggregatedEntity>();
                aggregatedEntity2.Name = "NameUpdate";
                // Both entities end up with the same name, so the save updates two rows to the
                // identical value "NameUpdate".
                aggregatedEntity1.Name = aggregatedEntity2.Name;
                entities.Add(aggregatedEntity2);
                entities.Add(aggregatedEntity1);
                AggregatedEntity.Repository.Save(entities);
            }
        }

        #endregion
    }
}
