/*
 * Handles a POST that registers a patient from identity fields and returns a patient code. The
 * request JSON is split into head and body, and body fields are copied into a PersonData.
 * BindPerson then turns it into a patient code, with an empty value treated as failure. Every
 * outcome, including an unparsed request or a thrown exception, is reported inside a head/body
 * envelope rather than as an HTTP error.
 */
using JKSXCommon;
using MT.HISCom.JMGL;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Web.Http;

namespace RENBETIX.Controllers
{
    public class identityController : BaseController
    {
        /// <summary>
        /// Passed by ref to BindPerson, which fills it with the text appended to the failure
        /// message.
        /// </summary>
        private string _sError = "";
        private MT.HISCom.JMCom _jm = new MT.HISCom.JMCom();

        /// <summary>
        /// 实名制认证
        /// </summary>
        /// <returns></returns>
        [System.Web.Http.AcceptVerbs("POST")]
        public HttpResponseMessage get()
        {
            JObject reqObj = GetJsonPostData();

            JObject head = reqObj == null ? null : reqObj["head"] as JObject;
            JObject body = reqObj == null ? null : reqObj["body"] as JObject;
            JObject respHead = BaseFunc.CreateHeader();
            JObject respBody = new JObject();

            if (reqObj == null)
            {
                respBody["code"] = "-1";
                respBody["msg"] = "输入参数错误" + sErrMsg;
            }
            else
            {
                try
                {
                    PersonData person = new PersonData();
                    string zlkCardNum = "";
                    // identityCard, PatientName, Sex, Birthday, age and userid are required: if
                    // one is absent the indexer returns null and ToString throws, landing in the
                    // catch below with code -1.
                    person.SZJH = body["identityCard"].ToString();
                    person.SXM = body["PatientName"].ToString();
                    person.SXBMC = body["Sex"].ToString();
                    // Birthday must parse as a date; a value such as abc throws FormatException,
                    // which is also caught below.
                    person.DCSRQ = Convert.ToDateTime(body["Birthday"].ToString());
                    if (body["Address"] != null)
                    {
                        person.SZJ_DZ = body["Address"].ToString();
                    }
                    person.SNL = body["age"].ToString();
                    person.SCZYBM_DJ = body["userid"].ToString();

                    string patientCode = _jm.BindPerson(null, person, ref _sError);
                    if (patientCode == "")
                    {
                        respBody["code"] = "-1";
                        respBody["msg"] = "调用错误" + _sError;
                    }
                    else
                    {
                        // On success the body carries no code field, so callers tell success from
                        // failure by the presence of PatientCode.
                        respBody["PatientCode"] = patientCode;
                        respBody["PatientName"] = body["PatientName"].ToString();
                        respBody["identityCard"] = body["identityCard"].ToString();
                        respBody["Sex"] = body["Sex"].ToString();
                        respBody["Birthday"] = Convert.ToDateTime(body["Birthday"].ToString());
                        // Optional fields use ?. so an absent Address, tel or ageunit yields a
                        // null JSON value instead of an exception.
                        respBody["Address"] = body["Address"]?.ToString();
                        respBody["tel"] = body["tel"]?.ToString();
                        respBody["age"] = body["age"].ToString();
                        respBody["ageunit"] = body["ageunit"]?.ToString();
                        respBody["zlkCardNum"] = zlkCardNum;
                    }
                }
                catch (Exception ex)
                {
                    respBody["code"] = "-1";
                    respBody["msg"] = "调用错误" + ex.Message;
                }
            }

            JObject respObj = new JObject();
            respObj.Add("head", respHead);
            respObj.Add("body", respBody);

            return GetResponseJsonString(BaseFunc.GetEncodeString(respObj));
        }
    }
}
