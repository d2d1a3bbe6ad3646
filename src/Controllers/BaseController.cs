/*
 * Reads and authenticates the posted payload for the API controllers that derive from this class,
 * and wraps their JSON replies. GetJsonPostData calls GetPostData to rebuild one JSON text from
 * the head and body parameters, parses it and, outside test mode, checks the head before returning
 * it. A failure returns null, in the checked cases with the reason in sErrMsg for the caller's
 * error reply.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Text;
using System.Web.Http;
using System.IO;
using System.Net.Http.Headers;
using System.Net.Http;
using JKSXCommon;
using System.Web;
using System.Diagnostics;
using Newtonsoft.Json;
using MT.MISCommon.Log;
using System.Security.Cryptography;

namespace RENBETIX.Controllers
{
    public class BaseController : ApiController
    {
        /// <summary>
        /// Holds the reason for the last failure in GetPostData or GetJsonPostData. Subclasses
        /// append it to their error message, so it must be set before null is returned.
        /// </summary>
        public string sErrMsg = "";
        
        protected string GetPostData()
        {
            // Test mode takes the whole request body as the JSON text, sized by the stream's
            // Length, and skips the head and body parameters.
            if(Config.isTest)
            {
                System.IO.Stream stream = HttpContext.Current.Request.InputStream;  //获取请求的输入流.
                byte[] buffer = new byte[stream.Length];
                stream.Read(buffer, 0, (int)stream.Length);
                string json1 = Encoding.UTF8.GetString(buffer);
                return json1;
            }
            else
            {
                String json = "";
                // Both parameters are required. A missing one sets sErrMsg and returns an empty
                // string, which GetJsonPostData treats as no data.
                if (!BaseFunc.RequestHasParam("head"))
                {
                    sErrMsg = "参数不包含head";
                    return "";
                }

                if (!BaseFunc.RequestHasParam("body"))
                {
                    sErrMsg = "参数不包含body";
                    return "";
                }

                string head = BaseFunc.RequestGetParam("head") as string;
                string body = BaseFunc.RequestGetParam("body") as string;

                if (Config.LogLevel == "1")
                {
                    AppLog.AddLog("请求head:\r\n" + head);
                    AppLog.AddLog("请求body:\r\n" + body);

                }

                // Each parameter is Base64 of a JSON fragment. After decoding, the two are spliced
                // into {"head":…,"body":…} unchecked, so a malformed fragment only shows up when
                // GetJsonPostData parses the text.
                string head_str = BaseFunc.Base64Decode(head);
                string body_str = BaseFunc.Base64Decode(body);
                json = "{\"head\":" + head_str + ",\"body\":" + body_str + "}";
                return json;
            }
        }

        protected JObject GetJsonPostData()
        {
            string json = GetPostData();
            if (!String.IsNullOrEmpty(json))
            {
                AppLog.AddLog("postStr=" + json);

                try
                {
                    JObject result = JsonConvert.DeserializeObject(json) as JObject;

                    if(result != null)
                    {
                        AppLog.AddLog("BaseController预约平台请求:"+ result.ToString());
                    }
                    
                    // The head checks run in a fixed order: fromtype first, then the token that
                    // BaseFunc.CreateToken derives from the secret key, fromtype and the head's
                    // own time, then the time window. The first check that fails returns null.
                    if(!Config.isTest){
                    
                        JObject header = result["head"] as JObject;

                        if (header["fromtype"].ToString() != Config.FromType)
                        {
                             sErrMsg = "头信息校验失败：来源标识非法";
                            AppLog.AddLog("BaseController"+sErrMsg);
                            return null;
                        }
                        string token = BaseFunc.CreateToken(Config.SecretKey, Config.FromType, header["time"].ToString());
                        if (header["token"].ToString() != token)
                        {
                            sErrMsg = "头信息校验失败：token非法！";
                            AppLog.AddLog("BaseController"+sErrMsg);
                            return null;
                        }
                        // The "time" (seconds since 1970, UTC) must lie within five minutes of now, so
                        // that a captured head can't be sent again later.
                        long sent;
                        // The window works in both directions: a time 299 seconds behind or ahead
                        // of now passes, 301 either way fails, and a value that isn't a whole
                        // number also fails.
                        if (!long.TryParse(header["time"].ToString(), out sent) || Math.Abs(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - sent) > 300)
                        {
                            sErrMsg = "头信息校验失败：time已过期！";
                            AppLog.AddLog("BaseController"+sErrMsg);
                            return null;
                        }
                        
                    }

                   
                    return result;

                }
                catch (Exception ex)
                {
                    AppLog.AddLog("BaseController异常"+ex.Message);
                    sErrMsg = ex.Message;
                    Debug.WriteLine(ex.Message);
                }
            };

            return null;
        }
        
        protected HttpResponseMessage GetResponseJsonString(String json)
        {
            var resp = new HttpResponseMessage()
            {
                Content = new StringContent(json, Encoding.UTF8, "application/json")
            };

            return resp;
        }

     }
}
