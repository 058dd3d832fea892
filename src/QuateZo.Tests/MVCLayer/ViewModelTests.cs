/*
 * Tests view models in two ways. Json.NET round-trips of SampleViewModel and
 * AnotherSampleViewModel must keep every assigned value. ViewModelTestsController.GetViewModels
 * turns a string of "Name:{json}" segments, joined by "|", into a CustomList of models. Null or
 * empty input must raise ArgumentNullException, and an unknown name must raise ArgumentException.
 * Each test builds its own objects and controller, so no state is shared and the tests can run in
 * any order.
 */
using AlraBex.Mvc.Test.Controllers;
using AlraBex.Mvc.Test.Models;
using AlraBex.Mvc.Test.Models.Generated;
using Newtonsoft.Json;
using NUnit.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using Vortal.CommonLibrary.MvcLib.Models;

namespace QuateZo.Tests.MVCLayer
{
    [TestFixture]
    public class ViewModelTests
    {
        [Test]
        public void SerializationDeserialization()
        {
            SampleViewModel sampleViewModel = new SampleViewModel();
            sampleViewModel.TextBox = "TextBox";
            sampleViewModel.TextArea = "TextArea";
            // int.MaxValue and DateTime.MaxValue push both fields to their upper bounds, so an
            // overflow or range error during the round trip would show here.
            sampleViewModel.NumbericBox = int.MaxValue;
            sampleViewModel.DateBox = DateTime.MaxValue;
            sampleViewModel.CheckBox = true;

            // The JSON is written to the console so a failed run shows exactly what was
            // serialized.
            string json = JsonConvert.SerializeObject(sampleViewModel);
            Console.WriteLine(json);
            SampleViewModel sampleViewModelAfterSerialization = JsonConvert.DeserializeObject<SampleViewModel>(json);

            Assert.AreEqual(sampleViewModel.TextBox, sampleViewModelAfterSerialization.TextBox);
            Assert.AreEqual(sampleViewModel.TextArea, sampleViewModelAfterSerialization.TextArea);
            Assert.AreEqual(sampleViewModel.NumbericBox, sampleViewModelAfterSerialization.NumbericBox);
            // Only the ToString forms are compared, so the DateTime must survive only to the
            // precision that ToString prints.
            Assert.AreEqual(sampleViewModel.DateBox.ToString(), sampleViewModelAfterSerialization.DateBox.ToString());
            Assert.AreEqual(sampleViewModel.CheckBox, sampleViewModelAfterSerialization.CheckBox);

            AnotherSampleViewModel anotherSampleViewModel = new AnotherSampleViewModel();
            // The dictionary holds three distinct keys. A count of 3 after deserializing shows
            // that no entry was lost or merged.
            anotherSampleViewModel.Dictionary = new Dictionary<string, string>();
            anotherSampleViewModel.Dictionary.Add("Key1", "Value1");
            anotherSampleViewModel.Dictionary.Add("Key2", "Value2");
            anotherSampleViewModel.Dictionary.Add("Key3", "Value3");

            string anotherJson = JsonConvert.SerializeObject(anotherSampleViewModel);
            Console.WriteLine(anotherJson);

            AnotherSampleViewModel anotherSampleViewModelAfterSerialization = JsonConvert.DeserializeObject<AnotherSampleViewModel>(anotherJson);

            Assert.IsNotNull(anotherSampleViewModelAfterSerialization, "Object should be deserialized.");
            Assert.AreEqual(3, anotherSampleViewModelAfterSerialization.Dictionary.Count, "Dictionary should be deserialized.");
            Assert.AreEqual("Value1", anotherSampleViewModelAfterSerialization.Dictionary["Key1"], "Key value should be deserialized.");
            Assert.AreEqual("Value2", anotherSampleViewModelAfterSerialization.Dictionary["Key2"], "Key value should be deserialized.");
            Assert.AreEqual("Value3", anotherSampleViewModelAfterSerialization.Dictionary["Key3"], "Key value should be deserialized.");
        }

        [Test]
        public void GetViewModels()
        {
            ViewModelTestsController controller = new ViewModelTestsController();
            // One "Sample:" segment holds a JSON object; int.MaxValue is concatenated in as
            // 2147483647. DateBox is not set, so only the five listed fields are checked.
            string jsonString = "Sample:{\"Key\":\"KeyValue\",\"TextBox\":\"StringValue1\",\"TextArea\":\"StringValue2\",\"NumbericBox\":" + int.MaxValue + ",\"CheckBox\":true}";

            //Generic Method
            Vortal.CommonLibrary.Collections.CustomList<AlraBex.Mvc.Test.Models.SampleViewModel> viewModels = controller.GetViewModels<SampleViewModel>(jsonString);

            Assert.IsNotNull(viewModels, "List should be created");
            Assert.AreEqual(1, viewModels.Count, "List should have one item");
            SampleViewModel viewModel = viewModels.First();
            Assert.AreEqual("KeyValue", viewModel.Key, "Key should be deserialized correctly");
            Assert.AreEqual("StringValue1", viewModel.TextBox, "String value should be deserialized correctly");
            Assert.AreEqual("StringValue2", viewModel.TextArea, "String value should be deserialized correctly");
            Assert.AreEqual(int.MaxValue, viewModel.NumbericBox, "Int value should be deserialized correctly");
            Assert.AreEqual(true, viewModel.CheckBox, "Boolean value should be deserialized correctly");

            // Two segments joined by "|" carry different view model names. Each name picks the
            // type to deserialize into, and each Key echoes its name, which makes the output order
            // easy to check.
            jsonString = "Sample:{\"Key\":\"Sample\"}|AnotherSample:{\"Key\":\"AnotherSample\"}";

            // generic
            Vortal.CommonLibrary.Collections.CustomList<MVCViewModelBase> viewModels2 = controller.GetViewModels<MVCViewModelBase>(jsonString);

            Assert.IsNotNull(viewModels2);
            Assert.AreEqual(2, viewModels2.Count);
            Assert.AreEqual("Sample", viewModels2.First().Key);
            Assert.AreEqual("AnotherSample", viewModels2.Last().Key);
        }

        [Test]
        public void GetViewModelWithNullJSONString()
        {
            //Generic vesion

            Assert.Throws<ArgumentNullException>(() =>
            {
                ViewModelTestsController controller = new ViewModelTestsController();
                controller.GetViewModels<MVCViewModelBase>(null);

            }, "Value cannot be null.\r\nParameter name: jsonString");

            Assert.Throws<ArgumentNullException>(() =>
            {
                ViewModelTestsController controller = new ViewModelTestsController();
                // An empty string must also raise ArgumentNullException, not a different
                // exception.
                controller.GetViewModels<MVCViewModelBase>(string.Empty);

            }, "Value cannot be null.\r\nParameter name: jsonString");
        }

        [Test]
        public void GetViewModelWithInvalidViewModelName()
        {
            // The name before the colon matches no view model type, so the lookup from name to
            // type fails before any JSON is read.
            string jsonString = "NonExistentViewModelName:{\"Key\":\"KeyValue\"}";

            // ArgumentException is required here. Assert.Throws checks for that exact type, so a
            // subclass such as ArgumentNullException would not pass.
            Assert.Throws<ArgumentException>(() =>
            {
                ViewModelTestsController controller = new ViewModelTestsController();
                controller.GetViewModels<MVCViewModelBase>(jsonString);

            }, "The type from the view model named \"NonExistentViewModelName\" its not supported!\r\nParameter name: viewModelName");
        }
    }
}
