/*
 * Two MVC view models, each an empty concrete class over an abstract generated base that derives
 * from MVCViewModelBase; one base holds form-field values of string, int, DateTime and bool types,
 * and the other holds a string-to-string dictionary.
 */
using System;
using System.Collections.Generic;
using AlraBex.Mvc.Test.Models.Generated;
using Vortal.CommonLibrary.MvcLib.Models;

namespace AlraBex.Mvc.Test.Models
{
    public class SampleViewModel : SampleViewModelGenerated
    {
    }

    public class AnotherSampleViewModel : AnotherSampleViewModelGenerated
    {
    }
}

namespace AlraBex.Mvc.Test.Models.Generated
{
    public abstract class SampleViewModelGenerated : MVCViewModelBase
    {
        public string TextBox { get; set; }

        public string TextArea { get; set; }

        public int NumbericBox { get; set; }

        public DateTime DateBox { get; set; }

        public bool CheckBox { get; set; }
    }

    public abstract class AnotherSampleViewModelGenerated : MVCViewModelBase
    {
        public Dictionary<string, string> Dictionary { get; set; }
    }
}
