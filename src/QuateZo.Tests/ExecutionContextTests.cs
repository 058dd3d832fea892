/*
 * NUnit tests check ExecutionContext's guard rules and its per-thread tracking of the current
 * context. An empty Guid is rejected, opening a second context while one is live throws, and
 * creating and then disposing a context sets and clears HasContext and CurrentContext.
 */
using System;
using NUnit.Framework;
using Vortal.CommonLibrary.Common;
using ExecutionContext = Vortal.CommonLibrary.Common.ExecutionContext;

namespace QuateZo.Tests {
    [TestFixture]
	public class ExecutionContextTests : BaseTest {
		#region EmptyGUID
    
        [Test]
        [ExpectedException(typeof(ArgumentException))]
        public void EmptyGuid()
        {
            // The parameterless Guid constructor yields Guid.Empty, so the test passes only if the
            // constructor throws ArgumentException for it.
            using (new ExecutionContext(new Guid()))
            {
            }
        }

		#endregion

		#region DuplicatedExecutionContextGUID

        [Test]
        [ExpectedException(typeof(InvalidOperationException))]
        public void DuplicatedExecutionContextGuid()
        {
            using (new ExecutionContext())
            {
                // The outer context is still undisposed here, so this second constructor is
                // expected to throw InvalidOperationException.
                using (new ExecutionContext())
                {
                }
            }
        }

		#endregion
        #region ThreadStaticVariables

        [Test]
        public void ThreadStaticVariables()
        {
            Assert.IsFalse(ExecutionContext.HasContext);
            Assert.IsNull(ExecutionContext.CurrentContext);

            var context = new ExecutionContext();

            Assert.IsTrue(ExecutionContext.HasContext);
            Assert.AreSame(context, ExecutionContext.CurrentContext);

            // Disposing the context is what must clear the current context; the asserts below
            // check that.
            context.Dispose();

            Assert.IsFalse(ExecutionContext.HasContext);
            Assert.IsNull(ExecutionContext.CurrentContext);
        }

        #endregion
	}
}
