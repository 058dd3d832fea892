using Vortal.CommonLibrary.MvcLib.StaticContent;

namespace Vortal.CommonLibrary.MvcLib.Controllers
{
    /// <summary>The base of the application's controllers that serve pages: their actions and views find static files through it.</summary>
    public abstract class FenlalioControllerBase : MVCControllerBase
    {
        protected FenlalioControllerBase() : this(new StaticContentHelper())
        {
        }

        protected FenlalioControllerBase(IStaticContentHelper staticContentHelper)
        {
            StaticContent = staticContentHelper;
        }

        /// <summary>Resolves the URLs of the application's static files.</summary>
        public IStaticContentHelper StaticContent { get; }
    }
}
