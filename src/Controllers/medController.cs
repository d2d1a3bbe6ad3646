/*
 * Handles a POST that looks up booking rows for one schedule id (workid) through GetMed and
 * returns each row's iYYRS value as an acount entry. Validation runs first, and each failure
 * returns early with its own code: -1 for an unparsed request, 2 for an empty workid, -1000 when
 * the query returns null. If the query succeeds, the code is 0 when it returns no rows and 1 with
 * the list otherwise.
 */
using JKSXCommon;
using MT.HISCom.YYGH;
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.Net.Http;
using System.Web.Http;

namespace RENBETIX.Controllers
{
    public class medController : BaseController
    {
        private string _sError = "";
        private MT.YYGHCommon.YYGHCommon _yygh = new MT.YYGHCommon.YYGHCommon();
        
        /// <summary>
        /// 具体排班或科室的实际取号数
        /// </summary>
        /// <returns></returns>
        [System.Web.Http.AcceptVerbs("POST")]
        public HttpResponseMessage update()
        {
            JObject reqObj = GetJsonPostData();

            JObject respObj = new JObject();

            respObj.Add("head", BaseFunc.CreateHeader());

            JObject body = new JObject();

            if (reqObj == null)
            {
                body["code"] = "-1";
                body["msg"] = "输入参数错误" + sErrMsg;
                respObj.Add("body", body);

                return GetResponseJsonString(BaseFunc.GetEncodeString(respObj));
            }

            // A request without a body makes subbody null, and the workid lookup then throws,
            // since nothing here catches it.
            JObject subbody = (JObject)reqObj["body"];

            string workid = "";


            if (subbody["workid"] != null)
            {
                workid = subbody["workid"].ToString();
            }

            if (workid == "")
            {
                body.Add("code", "2");
                body.Add("msg", "排班id不能为空");
                respObj.Add("body", body);

                return GetResponseJsonString(BaseFunc.GetEncodeString(respObj));
            }

            // Single quotes are doubled so the id stays inside the SQL literal; e.g. 12'3 becomes
            // 12''3, giving b.ipbid = '12''3'.
            string sWhere = "a.imzh is not null and b.ipbid =  '" + workid.Replace("'", "''") + "'";
            
            // _sError is filled by ref and used as the message only when the table is null.
            DataTable dt = _yygh.GetMed(sWhere, ref  _sError);

            if (dt == null)
            {
                body.Add("code", "-1000");
                body.Add("msg", _sError);
                respObj.Add("body", body);

                return GetResponseJsonString(BaseFunc.GetEncodeString(respObj));
            }

            if (dt.Rows.Count > 0)
            {
                body.Add("code", "1");
                body.Add("msg", "获取实际取号量成功");
                
                JArray med = new JArray();
                foreach (DataRow dr in dt.Rows)
                {
                    JObject obj = new JObject();
                    // One entry is added per row, so several rows for the same schedule give
                    // several acount values.
                    obj["acount"] = dr["iYYRS"].ToString();                    
                    med.Add(obj);
                }
                body.Add("med", med);
                respObj.Add("body", body);
            }

            else
            {
                body.Add("code", "0");
                body.Add("msg", "没有查到任何排班数据");
                respObj.Add("body", body);
            }

            return GetResponseJsonString(BaseFunc.GetEncodeString(respObj));
        }
    }
}
