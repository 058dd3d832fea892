namespace Vortal.CommonLibrary.MvcLib.Models
{
    /// <summary>A view model that a view posts back as JSON; the key tells it apart from the others it comes with.</summary>
    public abstract class MVCViewModelBase
    {
        public string Key { get; set; }
    }
}
