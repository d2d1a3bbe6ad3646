using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

// The tests share the site's database: one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace RENBETIX.Tests
{
    /// <summary>Calls the running site as the platform does: head and body as Base64 JSON form parameters.</summary>
    public static class Platform
    {
        public static readonly HttpClient Http = new HttpClient { BaseAddress = new Uri(Environment.GetEnvironmentVariable("RENBETIX_URL") ?? "http://127.0.0.1:8088/") };

        private static readonly XElement Settings = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "../../../../src/Web.config")).Root.Element("appSettings");

        public static readonly string FromType = Setting("FromType");

        public static readonly string Secret = Setting("SecretKey");

        /// <summary>The stand-in's seed schedules are dated from the day its database is made.</summary>
        public static string Day(int days) => DateTime.Now.AddDays(days).ToString("yyyy-MM-dd");

        public static string Token(string secret, string fromtype, string time) =>
            Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(secret + fromtype + time))).ToLowerInvariant();

        /// <summary>An ID card number that no patient has yet.</summary>
        public static string NewCard() => "1101011990" + Random.Shared.NextInt64(10_000_000, 99_999_999);

        /// <summary>Posts body with a head signed by secret as fromtype; returns the decoded reply.</summary>
        public static JObject Call(string action, object body, string fromtype = null, string secret = null, string time = null)
        {
            fromtype ??= FromType;
            time ??= DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
            JObject head = new JObject { ["fromtype"] = fromtype, ["time"] = time, ["token"] = Token(secret ?? Secret, fromtype, time) };
            return Post(action, new Dictionary<string, string> { ["head"] = Encode(head), ["body"] = Encode(JObject.FromObject(body)) });
        }

        public static string Get(string path) => Http.GetStringAsync(path).Result;

        public static JObject Post(string action, Dictionary<string, string> form)
        {
            HttpResponseMessage response = Http.PostAsync("api/" + action, new FormUrlEncodedContent(form)).Result;
            response.EnsureSuccessStatusCode();
            JObject reply = JObject.Parse(response.Content.ReadAsStringAsync().Result);
            return new JObject { ["head"] = Decode(reply["head"]), ["body"] = Decode(reply["body"]) };
        }

        public static string Encode(JObject part) => Convert.ToBase64String(Encoding.UTF8.GetBytes(part.ToString()));

        private static JToken Decode(JToken part) => JToken.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(part.ToString())));

        private static string Setting(string key) =>
            Settings.Elements("add").First(e => (string)e.Attribute("key") == key).Attribute("value").Value;
    }
}
