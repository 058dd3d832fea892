/*
 * Fakes an HTTP request with Moq so a controller can run outside a web server. MockForTesting
 * builds a request, a response and an HTTP context on localhost from the controller and action
 * names, query string and method, wraps them with route data in a RequestContext, sets that as the
 * controller's ControllerContext and returns it, so it is to be called before the controller's
 * action runs.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Security.Principal;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Moq;

namespace QuateZo.Tests
{
    public static partial class Helper
    {
        /// <summary>
        /// A request for controllerName/actionName on localhost, with the query string and HTTP method, on mocked
        /// HTTP objects, that the controller can execute; the controller's context is set to it.
        /// </summary>
        public static RequestContext MockForTesting(Controller baseController, string controllerName, string actionName, string queryString, string httpMethod)
        {
            string path = "/" + controllerName + "/" + actionName;
            var url = new Uri("http://localhost" + path + (string.IsNullOrEmpty(queryString) ? "" : "?" + queryString));

            // Members left unset on these mocks return default values such as null, so each member
            // the controller may read is set up.
            var request = new Mock<HttpRequestBase>();
            request.Setup(r => r.Url).Returns(url);
            request.Setup(r => r.RawUrl).Returns(url.PathAndQuery);
            request.Setup(r => r.HttpMethod).Returns(httpMethod);
            request.Setup(r => r.RequestType).Returns(httpMethod);
            request.Setup(r => r.ApplicationPath).Returns("/");
            request.Setup(r => r.AppRelativeCurrentExecutionFilePath).Returns("~" + path);
            request.Setup(r => r.Path).Returns(path);
            request.Setup(r => r.PathInfo).Returns(string.Empty);
            // Query values are parsed from the Url, so they match the query string passed in.
            request.Setup(r => r.QueryString).Returns(HttpUtility.ParseQueryString(url.Query));
            request.Setup(r => r.Form).Returns(new NameValueCollection());
            request.Setup(r => r.Headers).Returns(new NameValueCollection());
            request.Setup(r => r.ServerVariables).Returns(new NameValueCollection());
            request.Setup(r => r.Cookies).Returns(new HttpCookieCollection());
            request.Setup(r => r.Files).Returns(new Mock<HttpFileCollectionBase>().Object);

            var response = new Mock<HttpResponseBase>();
            // Anything written to the response lands in this StringWriter.
            response.Setup(r => r.Output).Returns(new StringWriter());
            response.Setup(r => r.Cookies).Returns(new HttpCookieCollection());
            // Returns the path as given, so generated URLs come out unchanged rather than null.
            response.Setup(r => r.ApplyAppPathModifier(It.IsAny<string>())).Returns((string virtualPath) => virtualPath);

            var context = new Mock<HttpContextBase>();
            context.Setup(c => c.Request).Returns(request.Object);
            context.Setup(c => c.Response).Returns(response.Object);
            context.Setup(c => c.Session).Returns(new Mock<HttpSessionStateBase>().Object);
            context.Setup(c => c.Items).Returns(new Hashtable());
            // An anonymous user: an identity with an empty name and no roles.
            context.Setup(c => c.User).Returns(new GenericPrincipal(new GenericIdentity(string.Empty), new string[0]));

            // Route values name the controller and action as routing would for the path.
            var routeData = new RouteData();
            routeData.Values["controller"] = controllerName;
            routeData.Values["action"] = actionName;
            var requestContext = new RequestContext(context.Object, routeData);
            baseController.ControllerContext = new ControllerContext(requestContext, baseController);
            return requestContext;
        }
    }
}
