/*
 * Gives NUnit tests a shared lifecycle that runs each test inside an ambient TransactionScope and
 * resets LatePersister state. Fixture setup registers entity types from two assemblies with
 * BaseEntityDeserializer, and fixture teardown clears them again. Each test begins and ends by
 * asserting there is no business transaction context and nothing left in LatePersister.
 */
using MDAUnitTests.Entities.Test;
using NUnit.Framework;
using System;
using System.Transactions;
using Vortal.CommonLibrary.BusinessTransactions;
using Vortal.CommonLibrary.Entities;
using Vortal.CommonLibrary.Entities.Logging;
using Vortal.CommonLibrary.LatePersist;

namespace QuateZo.Tests
{
    public class BaseTest
    {
        private TransactionScope _scope;

        int _counter = 0;

        string _currentTest = null;

        [TestFixtureSetUp]
        public void ClassStart()
        {
            LatePersister.Clear();
            BaseEntityDeserializer.AddAssemblyTypes(typeof(BTLog).Assembly);
            BaseEntityDeserializer.AddAssemblyTypes(typeof(PrimitiveAttributesEntity).Assembly);
        }

        [TestFixtureTearDown]
        public static void ClassEnd()
        {
            LatePersister.Clear();
            BaseEntityDeserializer.ClearTypeCodesList();
        }

        [SetUp]
        public virtual void Start()
        {
            // _counter marks a test as running: End resets it to 0, so a second Start before End
            // throws.
            if (_counter > 0)
            {
                throw new InvalidOperationException();
            }

            _counter = 1;

            _scope = new TransactionScope(TransactionScopeOption.Required, BaseEntity.DefaultTransactionOptions);
            Assert.IsNull(BusinessTransaction.CurrentContext);
            Assert.IsNull(LatePersister.GetAll());
        }

        [TearDown]
        public virtual void End()
        {
            _counter = 0;
            // Disposing without Complete rolls back any transactional work the test did.
            _scope.Dispose();
            LatePersister.Clear();
            Assert.IsNull(BusinessTransaction.CurrentContext);
            Assert.IsNull(LatePersister.GetAll());
        }
    }
}
