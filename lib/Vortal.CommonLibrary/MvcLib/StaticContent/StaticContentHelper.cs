using System.Configuration;

namespace Vortal.CommonLibrary.MvcLib.StaticContent
{
    /// <summary>Where the static files of an application (scripts, style sheets, images) are served from.</summary>
    public interface IStaticContentHelper
    {
        /// <summary>The URL of a static file, given by its path under the static content root.</summary>
        string GetUrl(string path);
    }

    /// <summary>
    /// Serves static files from the root that the application's configuration names ("StaticContentUrl",
    /// e.g. a content server), or else from the application's own "/Content" folder.
    /// </summary>
    public class StaticContentHelper : IStaticContentHelper
    {
        private readonly string _root = (ConfigurationManager.AppSettings["StaticContentUrl"] ?? "/Content").TrimEnd('/');

        public string GetUrl(string path)
        {
            return _root + "/" + path.TrimStart('~', '/');
        }
    }
}
