using System;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;
using RENBETIX.Models;

namespace JKSXCommon
{
    /// <summary>The platform protocol: form parameters, Base64 parts and tokens.</summary>
    public static class BaseFunc
    {
        /// <summary>True when the request has the named form or query-string parameter.</summary>
        public static bool RequestHasParam(string name)
        {
            return RequestGetParam(name) != null;
        }

        /// <summary>The named form or query-string parameter of the request, or null.</summary>
        public static string RequestGetParam(string name)
        {
            HttpRequest request = HttpContext.Current.Request;
            return request.Form[name] ?? request.QueryString[name];
        }

        public static string Base64Decode(string text)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(text));
        }

        private static string Base64Encode(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>MD5 of secret, fromtype and time joined (UTF-8), as 32 lowercase hex digits.</summary>
        public static string CreateToken(string secret, string fromtype, string time)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(secret + fromtype + time));
                return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            }
        }

        /// <summary>The reply's head: time, session id, this back end's fromtype and its token.</summary>
        public static JObject CreateHeader()
        {
            HeaderBase header = new HeaderBase();
            header.fromtype = Config.FromType;
            header.CreateToken();
            return JObject.FromObject(header);
        }

        /// <summary>The reply's text: a JSON object whose head and body are each the Base64 of that part's JSON.</summary>
        public static string GetEncodeString(JObject reply)
        {
            JObject encoded = new JObject();
            encoded["head"] = Base64Encode(reply["head"].ToString(Newtonsoft.Json.Formatting.None));
            encoded["body"] = Base64Encode(reply["body"].ToString(Newtonsoft.Json.Formatting.None));
            return encoded.ToString(Newtonsoft.Json.Formatting.None);
        }
    }
}
