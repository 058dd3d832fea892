/*
 * Tests that composite string value wrappers build their text from child wrappers: one fills a
 * format string's placeholders, the other joins child values in list order. Start first runs the
 * base setup, then installs a current user context for the code under test.
 */
namespace AlneDex.Tests.MVCLayer.Test
{
    #region Using Directives

    using System;
    using System.Transactions;

    using Moq;
    using NUnit.Framework;

    using global::Vortal.CommonLibrary.Collections;
    using global::Vortal.CommonLibrary.MvcLib.Expressions;
    using global::Vortal.CommonLibrary.MvcLib.STS;

    using global::MDAUnitTests.Mvc.Test.Models;
    using global::MDAUnitTests.Services.Contracts.Test;

    using global::QuateZo.Tests;

    #endregion Using Directives

    [TestFixture]
    public partial class CoreTests
        : BaseTest
    {
        public override void Start()
        {
            base.Start();

            // Replaces the static current user context with one built from the common settings IP
            // address and the machine's user name, passed for both name arguments.
            UserContext.CurrentUserContext = new UserContext(global::Vortal.CommonLibrary.Common.CommonSettings.IpAddress, Environment.UserName, Environment.UserName);
        }

        [Test]
        public void StringFormatValueWrapper()
        {
            StringFormatValueWrapper stringFormatValueWrapper = new StringFormatValueWrapper();
            stringFormatValueWrapper.FormatString = new StringValueWrapper("Sample {0} format {1}!");
            stringFormatValueWrapper.Values = new CustomList<IValueWrapper<string>>();
            stringFormatValueWrapper.Values.Add(new StringValueWrapper("Something"));
            BooleanValueWrapper booleanValueWrapper = new BooleanValueWrapper(false);
            stringFormatValueWrapper.Values.Add(booleanValueWrapper);

            // Placeholder {0} takes "Something" and {1} takes the boolean wrapper's false, which
            // is rendered as "False".
            Assert.AreEqual("Sample Something format False!", stringFormatValueWrapper.Value);
            // The list holds this same wrapper instance, so changing it after setup must change
            // the result; the next assertion shows Value is recomputed on each read rather than
            // cached.
            booleanValueWrapper.Value = true;

            Assert.AreEqual("Sample Something format True!", stringFormatValueWrapper.Value);
        }

        [Test]
        public void StringBuilderValueWrapper()
        {
            StringBuilderValueWrapper stringBuilderValueWrapper = new StringBuilderValueWrapper();
            stringBuilderValueWrapper.Values = new CustomList<IValueWrapper<string>>();
            stringBuilderValueWrapper.Values.Add(new StringValueWrapper("Something"));
            // The leading space is needed because the values are joined with no separator, giving
            // "Something" + " Happened".
            stringBuilderValueWrapper.Values.Add(new StringValueWrapper(" Happened"));

            Assert.AreEqual("Something Happened", stringBuilderValueWrapper.Value);
        }
    }
}
