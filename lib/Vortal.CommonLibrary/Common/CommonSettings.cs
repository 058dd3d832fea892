using System;
using System.Configuration;
using System.Net;

namespace Vortal.CommonLibrary.Common
{
    /// <summary>The applications that use the framework.</summary>
    public enum ApplicationNamesEnum
    {
        MDAUnitTests
    }

    /// <summary>The settings of the running application, read from its configuration file where it gives them.</summary>
    public static class CommonSettings
    {
        public static ApplicationNamesEnum ApplicationName
        {
            get
            {
                string name = ConfigurationManager.AppSettings["ApplicationName"];
                return string.IsNullOrEmpty(name) ? ApplicationNamesEnum.MDAUnitTests : (ApplicationNamesEnum)Enum.Parse(typeof(ApplicationNamesEnum), name);
            }
        }

        public static string SystemUserCode
        {
            get { return ConfigurationManager.AppSettings["SystemUserCode"] ?? "SYSTEM"; }
        }

        public static string SystemCompanyCode
        {
            get { return ConfigurationManager.AppSettings["SystemCompanyCode"] ?? "SYSTEM"; }
        }

        /// <summary>The address of this machine, as the framework reports it in user contexts.</summary>
        public static string IpAddress
        {
            get { return ConfigurationManager.AppSettings["IpAddress"] ?? IPAddress.Loopback.ToString(); }
        }
    }
}
