/*
 * Tests two behaviours of the entity models: a service call that sets the for-sale flag on a list
 * of house ids, and attributes whose values survive Persist in memory but are null after the
 * entity is reloaded by id. Each test opens a TestServiceClient in a using block, but only
 * NIEIdList calls through it; the other tests use Persist and GetById on the model directly.
 */
using System.Collections.Generic;
using System.Linq;
using MDAUnitTests.Mvc.Test.Models;
using MDAUnitTests.Services.Contracts.Test;
using NUnit.Framework;
using Vortal.CommonLibrary.Collections;
using Vortal.CommonLibrary.MvcLib.TreeModel;
using Vortal.CommonLibrary.MvcLib.TreeModel.ValueNodes;

namespace AlneDex.Tests.MVCLayer.Test
{
    public partial class CoreTests : QuateZo.Tests.BaseTest
    {

        [Test]
        public void NIEIdList()
        {
            using (var proxyClient = new TestServiceClient())
            {
                var house1 = new HouseModel()
                {
                    Name = { Value = "house1"},
                    IsForSale = { Value = true },
                };

                var house2 = new HouseModel()
                {
                    Name = { Value = "house2"},
                    IsForSale = { Value = false},
                };

                // Both houses are persisted before their ids are read below, because
                // Id.Value.Value throws if no id has been set.
                house1.Persist();
                house2.Persist();

                Assert.IsTrue(house1.IsForSale.Value.Value, "House1 IsForSale was set to true.");
                Assert.IsFalse(house2.IsForSale.Value.Value, "House2 IsForSale was set to false.");

                // House1 is set back to false and persisted so both houses start false, which
                // leaves the bulk update as the only thing that can make the final asserts pass.
                house1.IsForSale.Value = false;

                house1.Persist();

                Assert.IsFalse(house1.IsForSale.Value.Value, "House1 IsForSale was changed to false.");

                var list = new List<long>();
                list.Add(house1.Id.Value.Value);
                list.Add(house2.Id.Value.Value);

                // Status true is applied to both ids, so each stored house should end up for sale.
                var request = new HouseUpdateHousesForSaleStatusRequestMessage(MDARequestMessageInfo())
                {
                    Status = true,
                    HousesIds = new EntityIdListDataRecord(list)
                };

                
                proxyClient.HouseUpdateHousesForSaleStatus(request);

                // The ids are kept before house1 and house2 are replaced, so the asserts check the
                // reloaded stored state and not the in-memory models, which still hold false for
                // both.
                var id1 = house1.Id.Value;
                var id2 = house2.Id.Value;

                house1 = HouseModel.GetById(id1.Value);
                house2 = HouseModel.GetById(id2.Value);

                Assert.IsTrue(house1.IsForSale.Value.Value, "House1 IsForSale was set to true and should still be true.");
                Assert.IsTrue(house2.IsForSale.Value.Value, "House2 IsForSale was set to false but the update should have updated it to true.");
            }
        }

        [Test]
        public void NonPersistable()
        {
            using (var proxyClient = new TestServiceClient())
            {
                var testEntity = new NonPersistedAttributesEntityModel();

                Assert.IsNull(testEntity.NonPersistedTextAtt.Value, "By default the NonPersistableText Attribute must be empty");

                testEntity.NonPersistedTextAtt.Value = "asd";

                Assert.AreEqual(testEntity.NonPersistedTextAtt.Value, "asd", "The Attribute NonPersistableText should have the given value");

                testEntity.Persist();

                // Persist leaves the in-memory value of the non-persisted attribute untouched.
                Assert.AreEqual(testEntity.NonPersistedTextAtt.Value, "asd", "The Attribute NonPersistableText should still have the given value");

                // Reloading by id builds a fresh model from storage, where this attribute was
                // never saved, so it is null again.
                testEntity = NonPersistedAttributesEntityModel.GetById(testEntity.Id.Value.Value);

                Assert.IsNull(testEntity.NonPersistedTextAtt.Value, "By default the NonPersistableText Attribute must be empty");
            }
        }

        [Test]
        public void NonPersistableList()
        {
            using (var proxyClient = new TestServiceClient())
            {
                var testEntity = new NonPersistedAttributesEntityModel();

                Assert.IsNull(testEntity.TextListAtt.Value, "By default the NonPersistableTextList Attribute must be empty");

                // The list attribute starts null, so a root node must be assigned before children
                // can be added.
                testEntity.TextListAtt.Value = new NodeBase<StringValueNode>(); 

                testEntity.TextListAtt.Value.AddChildNode(new StringValueNode("123"));
                testEntity.TextListAtt.Value.AddChildNode(new StringValueNode("456"));
                testEntity.TextListAtt.Value.AddChildNode(new StringValueNode("789"));

                // The Count() extension counts the three child nodes added above.
                Assert.AreEqual(3, testEntity.TextListAtt.Value.Count(), "The Attribute NonPersistableTextList should have the given values");

                testEntity.Persist();

                Assert.AreEqual(3, testEntity.TextListAtt.Value.Count(), "The Attribute NonPersistableTextList should still have the given values");

                // As with the text attribute, the reloaded entity has no stored list, so the value
                // is null rather than an empty node.
                testEntity = NonPersistedAttributesEntityModel.GetById(testEntity.Id.Value.Value);

                Assert.IsNull(testEntity.TextListAtt.Value, "By default the NonPersistableTextList Attribute must be empty");
                
            }
        }
    }
}
