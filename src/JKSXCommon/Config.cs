using System.Configuration;

namespace JKSXCommon
{
    /// <summary>The back end's settings, from Web.config's appSettings.</summary>
    public static class Config
    {
        /// <summary>"1": the request body is the raw JSON, with no source or token check.</summary>
        public static bool isTest => Setting("isTest") == "1";

        /// <summary>"1" logs each request's head and body as they arrive.</summary>
        public static string LogLevel => Setting("LogLevel");

        /// <summary>The platform's source id, sent as "fromtype" in both directions.</summary>
        public static string FromType => Setting("FromType");

        /// <summary>The secret shared with the platform that the tokens are made from.</summary>
        public static string SecretKey => Setting("SecretKey");

        public static string HospitalId => Setting("HospitalId");

        private static string Setting(string name)
        {
            return ConfigurationManager.AppSettings[name] ?? "";
        }
    }
}
