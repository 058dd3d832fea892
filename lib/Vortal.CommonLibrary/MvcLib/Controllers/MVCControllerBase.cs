/*
 * Turns one posted string into a list of view models. The string is split on '|', and each part is
 * split on its first ':' into a name and a JSON body. The name plus "ViewModel" is looked up among
 * the concrete MVCViewModelBase types, and Json.NET deserializes the body into that type.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using Newtonsoft.Json;
using Vortal.CommonLibrary.Collections;
using Vortal.CommonLibrary.MvcLib.Models;

namespace Vortal.CommonLibrary.MvcLib.Controllers
{
    /// <summary>The framework's base of the application's controllers.</summary>
    public abstract class MVCControllerBase : Controller
    {
        /// <summary>
        /// Reads the view models a view posts as <c>Name:{json}|Name:{json}</c>: each one of the type named
        /// <c>NameViewModel</c> in the controller's assembly.
        /// </summary>
        public CustomList<T> GetViewModels<T>(string jsonString) where T : MVCViewModelBase
        {
            if (string.IsNullOrEmpty(jsonString))
            {
                throw new ArgumentNullException(nameof(jsonString));
            }
            var viewModels = new CustomList<T>();
            foreach (string part in jsonString.Split('|'))
            {
                // Only the first ':' splits, so the JSON body may contain more. A part with no ':'
                // gives -1 here, and the Substring that follows then throws.
                int separator = part.IndexOf(':');
                Type type = ViewModelType(part.Substring(0, separator));
                // A named type that is a view model but not a T makes this cast throw
                // InvalidCastException.
                viewModels.Add((T)JsonConvert.DeserializeObject(part.Substring(separator + 1), type));
            }
            return viewModels;
        }

        private Type ViewModelType(string viewModelName)
        {
            string typeName = viewModelName + "ViewModel";
            // GetType() is the derived controller's runtime type, so the search runs in the
            // application's assembly, not in this library's.
            return GetType().Assembly.GetTypes().FirstOrDefault(type => type.Name == typeName && !type.IsAbstract
                    && typeof(MVCViewModelBase).IsAssignableFrom(type))
                ?? throw new ArgumentException(
                    "The type from the view model named \"" + viewModelName + "\" its not supported!", nameof(viewModelName));
        }
    }
}
