using Vortal.CommonLibrary.MvcLib.Controllers;

namespace AlraBex.Mvc.Test.Controllers
{
    /// <summary>The sample's controller of its view models; reading them is the framework's.</summary>
    public class ViewModelTestsController : MVCControllerBase
    {
    }
}
