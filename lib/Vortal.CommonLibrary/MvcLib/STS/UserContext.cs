/*
 * Carries a caller's IP address, user name, user code and optional company code as read-only
 * values, keeping one instance per thread for CurrentUserContext to read and set.
 */
using System;

namespace Vortal.CommonLibrary.MvcLib.STS
{
    /// <summary>Who uses the application on this thread, from where.</summary>
    public class UserContext
    {
        /// <summary>
        /// Each thread has its own copy, null until set on that thread, so work running on another
        /// thread does not see it.
        /// </summary>
        [ThreadStatic]
        private static UserContext _current;

        public UserContext(string ipAddress, string userName, string userCode) : this(ipAddress, userName, userCode, null)
        {
        }

        public UserContext(string ipAddress, string userName, string userCode, string companyCode)
        {
            IpAddress = ipAddress;
            UserName = userName;
            UserCode = userCode;
            CompanyCode = companyCode;
        }

        public static UserContext CurrentUserContext
        {
            get { return _current; }
            set { _current = value; }
        }

        public string IpAddress { get; }
        public string UserName { get; }
        public string UserCode { get; }
        public string CompanyCode { get; }
    }
}
