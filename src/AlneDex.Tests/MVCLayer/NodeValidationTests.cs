/*
 * Exercises the validation of a generated entity model through NUnit tests that each build a fresh
 * ValidationEntityModel, assign values to its attributes and call Validate to check the outcome.
 * The text attributes carry required, URL, email and pattern rules. The numeric attributes carry
 * an inclusive range and the comparisons greater than, greater or equal, lower than, lower or
 * equal and equal, all against 10. Most tests first fill TextAtt1, TextAtt3 and TextAtt5 with
 * accepted values, because those three are required and an empty one would make Validate fail
 * whatever attribute is under test. Only RequiredValidation follows the IsValid and WasValid flags
 * of the model and of each attribute across repeated Validate calls.
 */
using NUnit.Framework;
using Vortal.CommonLibrary.Common;
using Vortal.CommonLibrary.MvcLib.TreeModel;
using MDAUnitTests.Mvc.Test.Models;
using QuateZo.Tests;
using MDAUnitTests.Mvc.Test.Models.Generated;


namespace AlneDex.Tests.MVCLayer
{
	/// <summary>
	/// Each test constructs its own model, so the validity history checked in RequiredValidation
	/// never carries over from one test into another.
	/// </summary>
	[TestFixture]
	public class NodeValidationTests : BaseTest
	{

	    /// <summary>
	    /// Walks one model through a sequence of assignments and Validate calls. The expected flags
	    /// show that IsValid holds the outcome of the latest Validate, while WasValid holds what
	    /// IsValid was just before that call, both on the model and on each attribute.
	    /// </summary>
	    [Test]
	    public void RequiredValidation(){
	        var model = new ValidationEntityModel();
	        // A new model reports both flags true even though its three required attributes are
	        // empty, so validity is only recomputed when Validate runs, not on construction.
	        Assert.IsTrue(model.WasValid);
            Assert.IsTrue(model.IsValid);
            // First pass: TextAtt1, TextAtt3 and TextAtt5 are empty and fail, while the optional
            // TextAtt2 and TextAtt4 pass. Every WasValid stays true because everything counted as
            // valid before this call.
            Assert.IsFalse(model.Validate(),"There are 3 required fields so it must be false.");
	        Assert.IsFalse(model.IsValid);
            Assert.IsTrue(model.WasValid);
	        Assert.IsFalse(model.TextAtt1.IsValid);
	        Assert.IsTrue(model.TextAtt1.WasValid);
	        Assert.IsTrue(model.TextAtt2.IsValid);
	        Assert.IsTrue(model.TextAtt2.WasValid);
	        Assert.IsFalse(model.TextAtt3.IsValid);
	        Assert.IsTrue(model.TextAtt3.WasValid);
	        Assert.IsTrue(model.TextAtt4.IsValid);
	        Assert.IsTrue(model.TextAtt4.WasValid);
	        Assert.IsFalse(model.TextAtt5.IsValid);
	        Assert.IsTrue(model.TextAtt5.WasValid);
	        model.TextAtt1.Value = "http://www.portal.example";
	        // With TextAtt1 filled it turns valid, and its WasValid is false because the previous
	        // pass rejected it; the model's own WasValid is false for the same reason.
	        Assert.IsFalse(model.Validate(),"There are 3 required fields so it must be false.");
            Assert.IsFalse(model.IsValid);
            Assert.IsFalse(model.WasValid);
            Assert.IsTrue(model.TextAtt1.IsValid);
	        Assert.IsFalse(model.TextAtt1.WasValid);
	        Assert.IsTrue(model.TextAtt2.IsValid);
	        Assert.IsTrue(model.TextAtt2.WasValid);
	        Assert.IsFalse(model.TextAtt3.IsValid);
	        Assert.IsFalse(model.TextAtt3.WasValid);
	        Assert.IsTrue(model.TextAtt4.IsValid);
	        Assert.IsTrue(model.TextAtt4.WasValid);
	        Assert.IsFalse(model.TextAtt5.IsValid);
	        Assert.IsFalse(model.TextAtt5.WasValid);
	        // Clearing TextAtt1 reverses its pair to IsValid false with WasValid true, since the
	        // previous Validate had accepted it.
	        model.TextAtt1.Value = "";
	        Assert.IsFalse(model.Validate(),"There are 3 required fields so it must be false.");
            Assert.IsFalse(model.IsValid);
            Assert.IsFalse(model.WasValid);
	        Assert.IsFalse(model.TextAtt1.IsValid);
	        Assert.IsTrue(model.TextAtt1.WasValid);
	        Assert.IsTrue(model.TextAtt2.IsValid);
	        Assert.IsTrue(model.TextAtt2.WasValid);
	        Assert.IsFalse(model.TextAtt3.IsValid);
	        Assert.IsFalse(model.TextAtt3.WasValid);
	        Assert.IsTrue(model.TextAtt4.IsValid);
	        Assert.IsTrue(model.TextAtt4.WasValid);
	        Assert.IsFalse(model.TextAtt5.IsValid);
	        Assert.IsFalse(model.TextAtt5.WasValid);
	        // Restoring the URL yields the same flags as two passes earlier, showing that the
	        // history looks back only one Validate call.
	        model.TextAtt1.Value = "http://www.portal.example";
	        Assert.IsFalse(model.Validate(),"There are 3 required fields so it must be false.");
            Assert.IsFalse(model.IsValid);
            Assert.IsFalse(model.WasValid);
	        Assert.IsTrue(model.TextAtt1.IsValid);
	        Assert.IsFalse(model.TextAtt1.WasValid);
	        Assert.IsTrue(model.TextAtt2.IsValid);
	        Assert.IsTrue(model.TextAtt2.WasValid);
	        Assert.IsFalse(model.TextAtt3.IsValid);
	        Assert.IsFalse(model.TextAtt3.WasValid);
	        Assert.IsTrue(model.TextAtt4.IsValid);
	        Assert.IsTrue(model.TextAtt4.WasValid);
	        Assert.IsFalse(model.TextAtt5.IsValid);
	        Assert.IsFalse(model.TextAtt5.WasValid);
	        // TextAtt3 now matches its pattern, so it reads IsValid true with WasValid false.
	        // TextAtt1 reads true on both flags after two accepting passes in a row.
	        model.TextAtt3.Value = "1234-567";
            Assert.IsFalse(model.Validate(),"There are 3 required fields so it must be false.");
            Assert.IsFalse(model.IsValid);
            Assert.IsFalse(model.WasValid);
	        Assert.IsTrue(model.TextAtt1.IsValid);
	        Assert.IsTrue(model.TextAtt1.WasValid);
	        Assert.IsTrue(model.TextAtt2.IsValid);
	        Assert.IsTrue(model.TextAtt2.WasValid);
	        Assert.IsTrue(model.TextAtt3.IsValid);
	        Assert.IsFalse(model.TextAtt3.WasValid);
	        Assert.IsTrue(model.TextAtt4.IsValid);
	        Assert.IsTrue(model.TextAtt4.WasValid);
	        Assert.IsFalse(model.TextAtt5.IsValid);
	        Assert.IsFalse(model.TextAtt5.WasValid);

	        // An empty string still fails the required rule, so the model keeps failing. TextAtt3
	        // has now passed twice and reads true on both flags.
	        model.TextAtt5.Value = "";
	        Assert.IsFalse(model.Validate(),"There are 3 required fields so it must be false. The attribute TextAtt5.Value is an empty string");
            Assert.IsFalse(model.IsValid);
            Assert.IsFalse(model.WasValid);
	        Assert.IsTrue(model.TextAtt1.IsValid);
	        Assert.IsTrue(model.TextAtt1.WasValid);
	        Assert.IsTrue(model.TextAtt2.IsValid);
	        Assert.IsTrue(model.TextAtt2.WasValid);
	        Assert.IsTrue(model.TextAtt3.IsValid);
	        Assert.IsTrue(model.TextAtt3.WasValid);
	        Assert.IsTrue(model.TextAtt4.IsValid);
	        Assert.IsTrue(model.TextAtt4.WasValid);
	        Assert.IsFalse(model.TextAtt5.IsValid);
	        Assert.IsFalse(model.TextAtt5.WasValid);

	        // A value made only of spaces is treated like an empty one by the required rule, so
	        // whitespace cannot satisfy TextAtt5.
	        model.TextAtt5.Value = "     ";
	        Assert.IsFalse(model.Validate(),"There are 3 required fields so it must be false. The attribute TextAtt5.Value is an empty string");
            Assert.IsFalse(model.IsValid);
            Assert.IsFalse(model.WasValid);
	        Assert.IsTrue(model.TextAtt1.IsValid);
	        Assert.IsTrue(model.TextAtt1.WasValid);
	        Assert.IsTrue(model.TextAtt2.IsValid);
	        Assert.IsTrue(model.TextAtt2.WasValid);
	        Assert.IsTrue(model.TextAtt3.IsValid);
	        Assert.IsTrue(model.TextAtt3.WasValid);
	        Assert.IsTrue(model.TextAtt4.IsValid);
	        Assert.IsTrue(model.TextAtt4.WasValid);
	        Assert.IsFalse(model.TextAtt5.IsValid);
	        Assert.IsFalse(model.TextAtt5.WasValid);

	        model.TextAtt5.Value = "Something";
	        // Once TextAtt5 has text, all three required attributes pass and Validate returns
	        // true. The model's WasValid is false because the previous call failed.
	        Assert.IsTrue(model.Validate(),"All required fields have been set so it must be true.");
            Assert.IsTrue(model.IsValid);
            Assert.IsFalse(model.WasValid);
	        Assert.IsTrue(model.TextAtt1.IsValid);
	        Assert.IsTrue(model.TextAtt1.WasValid);
	        Assert.IsTrue(model.TextAtt2.IsValid);
	        Assert.IsTrue(model.TextAtt2.WasValid);
	        Assert.IsTrue(model.TextAtt3.IsValid);
	        Assert.IsTrue(model.TextAtt3.WasValid);
	        Assert.IsTrue(model.TextAtt4.IsValid);
	        Assert.IsTrue(model.TextAtt4.WasValid);
	        Assert.IsTrue(model.TextAtt5.IsValid);
	        Assert.IsFalse(model.TextAtt5.WasValid);
	        // Filling the optional TextAtt2 with an email and TextAtt4 with a pattern match keeps
	        // the model valid. After two accepting passes every flag reads true.
	        model.TextAtt2.Value = "email@domain.com";
	        model.TextAtt4.Value = "1234-567";
	        Assert.IsTrue(model.Validate(),"All required fields have been set so it must be true.");
            Assert.IsTrue(model.IsValid);
            Assert.IsTrue(model.WasValid);
	        Assert.IsTrue(model.TextAtt1.IsValid);
	        Assert.IsTrue(model.TextAtt1.WasValid);
	        Assert.IsTrue(model.TextAtt2.IsValid);
	        Assert.IsTrue(model.TextAtt2.WasValid);
	        Assert.IsTrue(model.TextAtt3.IsValid);
	        Assert.IsTrue(model.TextAtt3.WasValid);
	        Assert.IsTrue(model.TextAtt4.IsValid);
	        Assert.IsTrue(model.TextAtt4.WasValid);
	        Assert.IsTrue(model.TextAtt5.IsValid);
	        Assert.IsTrue(model.TextAtt5.WasValid);

            // Null and empty values on the optional attributes still pass, so their email and
            // pattern rules only apply when a value is present.
            model.TextAtt2.Value = null;
	        model.TextAtt4.Value = "";
            Assert.IsTrue(model.Validate(), "All required fields have been set so it must be true.");
            Assert.IsTrue(model.IsValid);
            Assert.IsTrue(model.WasValid);
            Assert.IsTrue(model.TextAtt1.IsValid);
            Assert.IsTrue(model.TextAtt1.WasValid);
            Assert.IsTrue(model.TextAtt2.IsValid);
            Assert.IsTrue(model.TextAtt2.WasValid);
            Assert.IsTrue(model.TextAtt3.IsValid);
            Assert.IsTrue(model.TextAtt3.WasValid);
            Assert.IsTrue(model.TextAtt4.IsValid);
            Assert.IsTrue(model.TextAtt4.WasValid);
            Assert.IsTrue(model.TextAtt5.IsValid);
            Assert.IsTrue(model.TextAtt5.WasValid);
	    }

	    /// <summary>
	    /// TextAtt1 must look like an absolute web address. A mangled scheme is rejected, while
	    /// http and https are both accepted, with or without a path after the host.
	    /// </summary>
	    [Test]
	    public void UrlValidation(){
	        var model = new ValidationEntityModel();
	        // The required attributes are filled first so that only the attribute under test can
	        // make Validate fail. TextAtt1 is then overwritten with the value being checked.
	        model.TextAtt1.Value = "http://www.portal.example";
	        model.TextAtt3.Value = "1234-567";
	        model.TextAtt5.Value = "Something";
	        model.TextAtt1.Value = "ttp://www.portal.example";
	        Assert.IsFalse(model.Validate(),"TextAtt1 is not a valid Url, so the model is not valid.");
	        model.TextAtt1.Value = "https://www.portal.example";
            Assert.IsTrue(model.Validate(), "TextAtt1 is a valid Url, so the model is valid.");
	        model.TextAtt1.Value = "http://www.portal.example/Web/AlneDex";
            Assert.IsTrue(model.Validate(), "TextAtt1 is a valid Url, so the model is valid.");
	    }

	    /// <summary>
	    /// The email rule on TextAtt2 rejects a domain without a dot, a doubled at sign and a
	    /// missing at sign. It accepts a plain address whose domain has a short suffix after the
	    /// final dot.
	    /// </summary>
	    [Test]
	    public void EmailValidation(){
	        var model = new ValidationEntityModel();
	        model.TextAtt1.Value = "http://www.portal.example";
	        model.TextAtt3.Value = "1234-567";
	        model.TextAtt5.Value = "Something";
	        model.TextAtt2.Value = "asd@asd";
	        Assert.IsFalse(model.Validate(),"TextAtt2 is not a valid email, so the model is not valid.");
	        model.TextAtt2.Value = "asd@@asd.com";
            Assert.IsFalse(model.Validate(),"TextAtt2 is not a valid email, so the model is not valid.");
	        model.TextAtt2.Value = "asdasd.com";
            Assert.IsFalse(model.Validate(),"TextAtt2 is not a valid email, so the model is not valid.");
	        // The only difference from the accepted address below is the longer text after the
	        // final dot, and that alone is enough to fail the rule.
	        model.TextAtt2.Value = "asd@asd.comidamuitoboa";
            Assert.IsFalse(model.Validate(),"TextAtt2 is not a valid email, so the model is not valid.");
	        model.TextAtt2.Value = "asd@asd.com";
            Assert.IsTrue(model.Validate(), "TextAtt2 is a valid email, so the model is valid.");
	    }

	    /// <summary>
	    /// TextAtt3 and TextAtt4 are expected to behave the same. Both accept 1234-567 and reject
	    /// the same digits with no hyphen or with the hyphen moved, so the position of the hyphen
	    /// matters.
	    /// </summary>
	    [Test]
	    public void RegexValidation(){
	        var model = new ValidationEntityModel();
	        model.TextAtt1.Value = "http://www.portal.example";
	        model.TextAtt3.Value = "1234-567";
	        model.TextAtt5.Value = "Something";
	        model.TextAtt3.Value = "1234567";
	        // TextAtt3 is required as well as patterned, so a non-matching value fails the model
	        // even though the field is not empty.
	        Assert.IsFalse(model.Validate(),"TextAtt3 is not valid for the given regex expression, so the model is not valid.");
	        model.TextAtt3.Value = "123-4567";
            Assert.IsFalse(model.Validate(), "TextAtt3 is not valid for the given regex expression, so the model is not valid.");
	        model.TextAtt3.Value = "1234-567";
            Assert.IsTrue(model.Validate(), "TextAtt3 is valid for the given regex expression, so the model is valid.");
	        model.TextAtt4.Value = "123-4567";
            Assert.IsFalse(model.Validate(), "TextAtt4 is not valid for the given regex expression, so the model is not valid.");
	        model.TextAtt4.Value = "1234-567";
            Assert.IsTrue(model.Validate(), "TextAtt4 is valid for the given regex expression, so the model is valid.");
	        // TextAtt4 is optional, so clearing it to null lets the model pass again without any
	        // pattern match.
	        model.TextAtt4.Value = null;
            Assert.IsTrue(model.Validate(), "TextAtt4 is not required, so the model is valid.");
	    }

	    /// <summary>
	    /// Num1 has an inclusive range from 0 to 10. Both bounds and a middle value pass, while one
	    /// step outside either bound fails.
	    /// </summary>
	    [Test]
	    public void RangeValidation(){
	        var model = new ValidationEntityModel();
	        model.TextAtt1.Value = "http://www.portal.example";
	        model.TextAtt3.Value = "1234-567";
	        model.TextAtt5.Value = "Something";

	        // This guard passes before Num1 is set, so whatever Num1 holds on construction does
	        // not break its range rule. If the required setup stops being enough, this assertion
	        // fails first and keeps setup problems apart from range problems.
	        Assert.IsTrue(model.Validate(),
                "The model must be in a valid state for the next tests to be made.");

	        // -1 and 11 sit just outside the bounds, so they pin down both edges of the range.
	        model.Num1.Value = -1;
            Assert.IsFalse(model.Validate(), "Num1 is not between 0 and 10 inclusive.");
	        model.Num1.Value = 0;
            Assert.IsTrue(model.Validate(), "Num1 is between 0 and 10 inclusive.");
	        model.Num1.Value = 5;
            Assert.IsTrue(model.Validate(), "Num1 is between 0 and 10 inclusive.");
	        model.Num1.Value = 10;
            Assert.IsTrue(model.Validate(), "Num1 is between 0 and 10 inclusive.");
	        model.Num1.Value = 11;
            Assert.IsFalse(model.Validate(), "Num1 is not between 0 and 10 inclusive.");
	    }

	    /// <summary>
	    /// Num2 must be strictly greater than 10, so 10 itself fails along with 5, and only 15
	    /// passes.
	    /// </summary>
	    [Test]
	    public void GreaterThanValidation(){
	        var model = new ValidationEntityModel();
	        model.TextAtt1.Value = "http://www.portal.example";
	        model.TextAtt3.Value = "1234-567";
	        model.TextAtt5.Value = "Something";

	        // The guard also shows that the value Num2 holds before assignment passes its
	        // greater-than rule.
	        Assert.IsTrue(model.Validate(),
	            "The model must be in a valid state for the next tests to be made.");

	        model.Num2.Value = 5;
	        Assert.IsFalse(model.Validate(), "The value is not greater than 10.");
	        model.Num2.Value = 10;
            Assert.IsFalse(model.Validate(), "The value is not greater than 10.");
	        model.Num2.Value = 15;
	        Assert.IsTrue(model.Validate(), "The value is greater than 10.");
	    }

	    /// <summary>
	    /// Num3 uses greater or equal against 10, so 10 passes here, where it failed for Num2.
	    /// </summary>
	    [Test]
	    public void GreaterOrEqualThanValidation(){
	        var model = new ValidationEntityModel();
	        model.TextAtt1.Value = "http://www.portal.example";
	        model.TextAtt3.Value = "1234-567";
	        model.TextAtt5.Value = "Something";

	        Assert.IsTrue(model.Validate(),
	            "The model must be in a valid state for the next tests to be made.");

	        model.Num3.Value = 5;
            Assert.IsFalse(model.Validate(), "The value is not greater or equal than 10.");
	        model.Num3.Value = 10;
	        Assert.IsTrue(model.Validate(), "The value is greater or equal than 10.");
	        model.Num3.Value = 15;
	        Assert.IsTrue(model.Validate(), "The value is greater or equal than 10.");
	    }
	    /// <summary>
	    /// Num4 must be strictly lower than 10. 5 passes, while 10 and 15 both fail; the expected
	    /// booleans define the rule.
	    /// </summary>
	    [Test]
	    public void LowerThanValidation(){
	        var model = new ValidationEntityModel();
	        model.TextAtt1.Value = "http://www.portal.example";
	        model.TextAtt3.Value = "1234-567";
	        model.TextAtt5.Value = "Something";

	        Assert.IsTrue(model.Validate(),
	            "The model must be in a valid state for the next tests to be made.");

	        model.Num4.Value = 5;
	        Assert.IsTrue(model.Validate(), "The value is not lower than 10.");
	        model.Num4.Value = 10;
            Assert.IsFalse(model.Validate(), "The value is not lower than 10.");
	        model.Num4.Value = 15;
            Assert.IsFalse(model.Validate(), "The value is lower than 10.");
	    }

	    /// <summary>
	    /// Num5 accepts values up to and including 10, so of the three values only 15 fails.
	    /// </summary>
	    [Test]
	    public void LowerOrEqualThanValidation(){
	        var model = new ValidationEntityModel();
	        model.TextAtt1.Value = "http://www.portal.example";
	        model.TextAtt3.Value = "1234-567";
	        model.TextAtt5.Value = "Something";
	        Assert.IsTrue(model.Validate(),
                "The model must be in a valid state for the next tests to be made.");

	        model.Num5.Value = 5;
	        Assert.IsTrue(model.Validate(), "The value is not lower or equal than 10.");
	        model.Num5.Value = 10;
	        Assert.IsTrue(model.Validate(), "The value is lower or equal than 10.");
	        model.Num5.Value = 15;
            Assert.IsFalse(model.Validate(), "The value is lower or equal than 10.");
	    }

	    /// <summary>
	    /// Num6 must equal 10 exactly, so the values on either side of it, 5 and 15, both fail.
	    /// </summary>
	    [Test]
	    public void EqualValidation(){
	        var model = new ValidationEntityModel();
	        model.TextAtt1.Value = "http://www.portal.example";
	        model.TextAtt3.Value = "1234-567";
	        model.TextAtt5.Value = "Something";

	        Assert.IsTrue(model.Validate(),
	            "The model must be in a valid state for the next tests to be made.");

	        model.Num6.Value = 5;
            Assert.IsFalse(model.Validate(), "The value does not equal 10.");
	        model.Num6.Value = 10;
            Assert.IsTrue(model.Validate(), "The value does equal 10.");
	        model.Num6.Value = 15;
            Assert.IsFalse(model.Validate(), "The value does not equal 10.");
	    }
	}
}
