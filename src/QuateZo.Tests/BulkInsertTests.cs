/*
 * Checks that saving large lists of root entities, each with one child composition, persists them
 * so each root and its child reload with matching names. Each case builds the list, saves it in
 * one call inside a business transaction nested in a transaction scope, then reloads each item by
 * Id.
 */
using System;
using MDAUnitTests.Entities.Test;
using NUnit.Framework;
using Vortal.CommonLibrary;
using Vortal.CommonLibrary.BusinessTransactions;
using Vortal.CommonLibrary.Common;
using Vortal.CommonLibrary.Entities;

namespace QuateZo.Tests
{
    [TestFixture]
    public class BulkInsertTests:BaseTest
    {



        /// <summary>
        /// Each value is the number of entities built, saved and then reloaded one at a time.
        /// </summary>
        [TestCase(10000)]
        [TestCase(30000)]
        [TestCase(20000)]
        [TestCase(40000)]
        [TestCase(50000)]
        [Test]
        public void Test_Insert_Bulk_Big_Lists(int total)
        {

            var data = new EntityList<RootEntityWithSingleComposition>();
            for (int i = 0; i < total; i++)
            {
                data.Add(CreateEntity(i));
            }


            using (BaseEntity.CreateTransactionScope())
            {
                string @interface = "Tests";
                ApplicationInfo applicationInfo = new ApplicationInfo { ClientApplicationName = CommonSettings.ApplicationName, ClientApplicationDateTime = DateTime.UtcNow };
                using (new BusinessTransaction(@interface, applicationInfo, new SessionInfo { ResponsibleUser = CommonSettings.SystemUserCode, LoggedCompanyCode = CommonSettings.SystemCompanyCode }, new ProcessInfo(), false))
                {
                    RootEntityWithSingleComposition.Repository.Save(data);

                }

                // Reloading happens after the business transaction is disposed but still inside
                // the transaction scope.
                for (int i = 0; i < total; i++)
                {
                    var rootSaved = RootEntityWithSingleComposition.Repository.GetById(data[i].Id, false, true);
                    Assert.AreEqual(rootSaved.Name, rootSaved.SimpleComposition.Name);

                }



            }



        }

        /// <summary>
        /// Root and child get the same name, the index as text (7 gives "7"), which the reload
        /// assertion compares.
        /// </summary>
        private static RootEntityWithSingleComposition CreateEntity(int number)
        {
            RootEntityWithSingleComposition rootEntity = new RootEntityWithSingleComposition();
            rootEntity.Name = number.ToString();
            rootEntity.SimpleComposition = new ChildEntity();
            rootEntity.SimpleComposition.Name = number.ToString();

            return rootEntity;

        }
    }

}
