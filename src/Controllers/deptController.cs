/*
 * Answers a POST with the departments open for booking, fetched from YYGHCommon for "1" at the
 * current time. The reply is a JSON envelope with a "head" from BaseFunc.CreateHeader and a "body"
 * holding code, msg and depts. It is encoded by BaseFunc.GetEncodeString before sending.
 */
using System;
using System.Web;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JKSXCommon;
using MT.YYGHCommon;
using System.Data.SqlClient;
using MT.HISCom.YYGH;
namespace RENBETIX.Controllers
{
    public class deptController : BaseController
    {
        /// <summary>
        /// Sent as msg when the department lookup returns null.
        /// </summary>
        private string _sError = "";
        private YYGHCommon _yygh = new YYGHCommon();


        /// <summary>
        /// 获取可预约科室列表
        /// </summary>
        /// <returns></returns>
        [System.Web.Http.AcceptVerbs("POST")]
        public HttpResponseMessage get()
        {
            JObject inDataJobj = GetJsonPostData();
            JObject repDataJsonJobj = new JObject();
            repDataJsonJobj.Add("head", BaseFunc.CreateHeader());
            JObject retJobj = new JObject();
            // Both successful outcomes use this code: an empty list and a filled one.
            string successCode="1";

            ListDeptData DeptList = _yygh.GetRegistrableDepts("1", DateTime.Now);
            // Missing post data gives code -1, and the message has sErrMsg appended.
            if (inDataJobj == null)
            {
                retJobj["code"] = "-1";
                retJobj["msg"] = "输入参数错误" + sErrMsg;
                repDataJsonJobj.Add("body", retJobj);
                return GetResponseJsonString(BaseFunc.GetEncodeString(repDataJsonJobj));
            }
            if (DeptList == null)
            {
                retJobj.Add("code", "-1000");
                retJobj.Add("msg", _sError);
                retJobj.Add("depts", "");
                repDataJsonJobj.Add("body", retJobj);
                return GetResponseJsonString(BaseFunc.GetEncodeString(repDataJsonJobj));
            }
            // An empty list still counts as success, but depts is an empty string rather than an
            // array, and no hospitalcode is added.
            if (DeptList.list_data.Count == 0)
            {
                retJobj.Add("code", successCode);
                retJobj.Add("msg", "成功，但没有可预约的科室。");
                retJobj.Add("depts", "");
                repDataJsonJobj.Add("body", retJobj);
                return GetResponseJsonString(BaseFunc.GetEncodeString(repDataJsonJobj));
            }
            retJobj.Add("code", successCode);
            retJobj.Add("msg", "查询科室成功");
            // Same literal "1" as passed to GetRegistrableDepts.
            retJobj.Add("hospitalcode", "1");
            JArray jarrayDepts = new JArray();
            // Each department becomes {id, name} from sBMDM and sBMMC, in list order, so three
            // entries give a three-element depts array.
            foreach (var dept in DeptList.list_data)
            {
                JObject jDept = new JObject();
                jDept["id"] = dept.sBMDM;
                jDept["name"] = dept.sBMMC;
                jarrayDepts.Add(jDept);
            }
            retJobj.Add("depts", jarrayDepts);
            repDataJsonJobj.Add("body", retJobj);
            return GetResponseJsonString(BaseFunc.GetEncodeString(repDataJsonJobj));
        }

    }
}
