using System;
using System.Web;
using Vortal.CommonLibrary.Entities.Logging;
using Vortal.CommonLibrary.LatePersist;
using ExecutionContext = Vortal.CommonLibrary.Common.ExecutionContext;

namespace Vortal.CommonLibrary.MvcLib
{
    /// <summary>
    /// The base of an MVC application: each request runs in an execution context of its own, which every
    /// log written while it runs shares, and leaves an MVCRequestLog when it ends.
    /// </summary>
    public abstract class MVCApplicationBase : HttpApplication
    {
        /// <summary>Opens the execution context of the request this thread starts to serve.</summary>
        public static void Initialize()
        {
            new ExecutionContext();
        }

        /// <summary>Writes the log of the request served in the current execution context, and closes that context.</summary>
        public static void CleanUp(string url, string querystring)
        {
            ExecutionContext context = ExecutionContext.CurrentContext;
            LatePersister.Add(Guid.NewGuid().ToString(), new MVCRequestLog
            {
                Url = url,
                Querystring = querystring,
                ExecutionUniqueId = context?.UniqueId ?? Guid.Empty
            });
            context?.Dispose();
        }

        protected void Application_BeginRequest(object sender, EventArgs e)
        {
            Initialize();
        }

        protected void Application_EndRequest(object sender, EventArgs e)
        {
            CleanUp(Request.Url.GetLeftPart(UriPartial.Path), Request.Url.Query);
        }
    }
}
