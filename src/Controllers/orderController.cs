/*
 * Serves three POST actions for appointment orders: getorder books a slot for a patient,
 * cancelorder cancels one by order id, and update reports order states either by department and
 * doctor or by date and order ids. Each action parses the JSON request and builds a response with
 * a fresh head and a body carrying a code and msg. That response goes out through GetEncodeString
 * and GetResponseJsonString. The actions share the fields _yygh, _jm and _sError; _sError is
 * passed by ref to several calls in turn, so its text at any point is from the last call that
 * wrote it.
 */
using JKSXCommon;
using MT.HISCom.JMGL;
using MT.HISCom.YYGH;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Net.Http;
using System.Web.Http;

namespace RENBETIX.Controllers
{
    public class orderController : BaseController
    {
        /// <summary>
        /// 获取预约订单
        /// </summary>
        /// <returns></returns>
        [System.Web.Http.AcceptVerbs("POST")]
        public HttpResponseMessage getorder()
        {
            JObject reqObj = GetJsonPostData();
            JObject head = BaseFunc.CreateHeader();
            JObject body = new JObject();
            string sSF = "";

            if (reqObj == null)
            {
                body["code"] = "-1";
                body["msg"] = "输入参数错误" + sErrMsg;
            }
            else
            {
                JObject head1 = reqObj["head"] as JObject;
                // If the request has no body object, body1 is null and the first indexer call
                // below throws.
                JObject body1 = reqObj["body"] as JObject;
                if (body1["card"] != null)
                {
                    sSF = body1["card"].ToString();
                }
                PersonData person = new PersonData();
                // Only the sSF read checks for card; the PersonData copy reads card, name, gender
                // and birth unchecked, so an absent one throws out of the action, as nothing here
                // catches exceptions.
                person.SZJH = body1["card"].ToString();
                person.SXM = body1["name"].ToString();
                // Gender is compared as a string: exactly "1" gives 男, and any other value,
                // including "0" or "2", gives 女.
                person.SXBMC = body1["gender"].ToString() == "1" ? "男" : "女";
                person.DCSRQ = Convert.ToDateTime(body1["birth"].ToString());
                if (body1["addr"] != null)
                {
                    person.SZJ_DZ = body1["addr"].ToString();
                }

                In_OrderConfirm confirm = new In_OrderConfirm();
                // inum is parsed to an int before it goes into the query, so a non-numeric inum
                // throws FormatException; e.g. inum 57 gives where ISDID = '57'. The IPBID found
                // for that slot becomes sPBID.
                confirm.sPBID = _yygh.GetValue("select IPBID from yygh_yssd where ISDID = '" + Convert.ToInt32(body1["inum"].ToString()) + "' ", ref _sError);
                // sSDID keeps the raw inum text, while the queries use its integer form.
                confirm.sSDID = body1["inum"].ToString();
                confirm.sLX = "2";

                // The patient is bound before any slot or schedule check, so this call runs even
                // when the order is rejected later.
                string patientCode = _jm.BindPerson(null, person, ref _sError);
                confirm.sPatientId = patientCode;
                // sTotal and sUsed select ISDGHS and IYYSL from the same slot row; their
                // difference is tested below.
                string sTotal = "select ISDGHS from yygh_yssd where ISDID = '" + Convert.ToInt32(body1["inum"].ToString()) + "'";
                string sUsed = "select IYYSL from yygh_yssd where ISDID = '" + Convert.ToInt32(body1["inum"].ToString()) + "'";
                // Checks run in this order and the first match wins: an empty patient code gives
                // -1, no schedule id gives 9997, no remaining count gives 9999, schedule status 2
                // gives 9998, otherwise the order is confirmed.
                if (patientCode == "")
                {
                    body["code"] = "-1";
                    body["msg"] = "患者院内注册出错:" + _sError;
                }
                else if (confirm.sPBID == "")
                {
                    body["code"] = "9997";
                    body["msg"] = "该排班不存在:" + _sError;
                }
                else if (Convert.ToInt32(_yygh.GetValue(sTotal, ref _sError)) - Convert.ToInt32(_yygh.GetValue(sUsed, ref _sError)) == 0)
                {
                    body["code"] = "9999";
                    body["msg"] = "没有可预约数:" + _sError;
                }
                else if (_yygh.GetValue("select SZT from yygh_yspb where IPBID = '" + Convert.ToInt32(confirm.sPBID) + "'", ref _sError) == "2")
                {
                    body["code"] = "9998";
                    body["msg"] = "该排班已停诊:" + _sError;
                }
                else
                {
                    // OrderConfirm takes no error reference, so the -1 message below carries
                    // whatever _sError held after the checks above.
                    Out_OrderConfirm ret = _yygh.OrderConfirm(confirm);
                    if (ret == null)
                    {
                        body["code"] = "-1";
                        body["msg"] = "预约失败:" + _sError;
                    }
                    else
                    {
                        body["code"] = "1";
                        body["msg"] = "";

                        JArray arr = new JArray();
                        JObject arrobj = new JObject();
                        // wid, iid and oid are echoed from the request as JSON tokens; date takes
                        // the request's time field, while time takes ret.sJZSJ.
                        arrobj["wid"] = body1["wid"];
                        arrobj["iid"] = body1["iid"];
                        arrobj["oid"] = body1["oid"];
                        // Fees arrive as strings and are scaled by 100; e.g. sGHF 12.5 becomes
                        // 1250.0 in price, and a non-numeric value throws.
                        arrobj["price"] = Convert.ToDecimal(ret.sGHF) * 100;
                        arrobj["ofee"] = Convert.ToDecimal(ret.sZCF) * 100;
                        arrobj["date"] = body1["time"];
                        arrobj["time"] = ret.sJZSJ;
                        // count and dcount both take iSYSL, and zzcount and zzacount are always 0
                        // here.
                        arrobj["count"] = ret.iSYSL;
                        arrobj["dcount"] = ret.iSYSL;
                        arrobj["orderid"] = ret.sYYID;
                        arrobj["cpatientcode"] = patientCode;
                        arrobj["zzcount"] = 0;
                        arrobj["zzacount"] = 0;
                        arr.Add(arrobj);
                        body["result"] = arr;
                    }
                }
            }
            // The envelope always holds head and body, whichever branch filled body.
            JObject reqobj = new JObject();
            reqobj.Add("head", head);
            reqobj.Add("body", body);

            return GetResponseJsonString(BaseFunc.GetEncodeString(reqobj));
        }

        /// <summary>
        /// Shared by all actions of one controller instance and overwritten by ref in each call
        /// that takes it.
        /// </summary>
        private string _sError = "";
        private MT.YYGHCommon.YYGHCommon _yygh = new MT.YYGHCommon.YYGHCommon();
        private MT.HISCom.JMCom _jm = new MT.HISCom.JMCom();


        /// <summary>
        /// 取消订单
        /// </summary>
        /// <returns></returns>
        [System.Web.Http.AcceptVerbs("POST")]
        public HttpResponseMessage cancelorder()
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

            // A request without a body makes subbody null, so the first field lookup below throws.
            JObject subbody = (JObject)reqObj["body"];

            string aType = "";
            string wId = "";
            string ifId = "";
            string Inum = "";
            string orderId = "";
            string name = "";
            string tel = "";
            string cardNumber = "";
            int cardType = 0;

            // Each field keeps its empty default when absent from the request.
            if (subbody["atype"] != null)
            {
                aType = subbody["atype"].ToString();
            }
            if (subbody["wid"] != null)
            {
                wId = subbody["wid"].ToString();
            }
            if (subbody["iid"] != null)
            {
                ifId = subbody["iid"].ToString();
            }
            if (subbody["inum"] != null)
            {
                Inum = subbody["inum"].ToString();
            }
            if (subbody["oid"] != null)
            {
                orderId = subbody["oid"].ToString();
            }
            if (subbody["name"] != null)
            {
                name = subbody["name"].ToString();
            }
            if (subbody["tel"] != null)
            {
                tel = subbody["tel"].ToString();
            }
            if (subbody["cid"] != null)
            {
                cardNumber = subbody["cid"].ToString();
            }
            // ctype is parsed twice; a non-numeric value throws FormatException, and 0 or absence
            // leaves cardType at 0.
            if (subbody["ctype"] != null && System.Convert.ToInt32(subbody["ctype"].ToString()) != 0)
            {
                cardType = System.Convert.ToInt32(subbody["ctype"].ToString());
            }

            // The order id is the one required field; an empty one returns code 2 before the
            // cancel call.
            if (orderId == "")
            {
                body.Add("code", "2");
                body.Add("msg", "订单号不能为空");
                respObj.Add("body", body);

                return GetResponseJsonString(BaseFunc.GetEncodeString(respObj));
            }

            // The ResultCode of the returned JObject decides the reply: -2 passes its ErrorMessage
            // through with code -2, 0 yields code 1 with the counts, and any other value yields
            // -1000.
            JObject ret = _yygh.OrderCancel_JKSX(orderId);

            // No error reference is passed to this call, so the message here is the current
            // _sError.
            if (ret == null)
            {
                body.Add("code", "-1000");
                body.Add("msg", _sError);
                respObj.Add("body", body);

                return GetResponseJsonString(BaseFunc.GetEncodeString(respObj));
            }

            // A result without ResultCode makes the indexer return null and ToString throw.
            if (ret["ResultCode"].ToString() == "-2")
            {
                body.Add("code", "-2");
                body.Add("msg", ret["ErrorMessage"]);
                respObj.Add("body", body);

                return GetResponseJsonString(BaseFunc.GetEncodeString(respObj));
            }

            if (ret["ResultCode"].ToString() == "0")
            {
                body.Add("code", "1");
                body.Add("msg", "");

                JObject result = new JObject();
                result["wid"] = wId;
                // count, dcount and tdate are copied as JSON tokens from the cancel result, while
                // wid comes from the request.
                result["count"] = ret["count"];
                result["dcount"] = ret["dcount"];
                result["tdate"] = ret["tdate"];

                body.Add("result", result);
                respObj.Add("body", body);
            }
            else
            {
                body.Add("code", "-1000");
                body.Add("msg", ret["ErrorMessage"]);
                respObj.Add("body", body);
            }

            return GetResponseJsonString(BaseFunc.GetEncodeString(respObj));
        }


        /// <summary>
        /// 获取执行情况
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

            // A request without a body throws on the first lookup, as in cancelorder.
            JObject subbody = (JObject)reqObj["body"];

            string hospId = "";
            string opType = "";
            string aType = "";
            string deptId = "";
            string docId = "";
            string dates = "";
            string ids = "";

            if (subbody["atype"] != null)
            {
                aType = subbody["atype"].ToString();
            }
            if (subbody["hospid"] != null)
            {
                hospId = subbody["hospid"].ToString();
            }
            if (subbody["optype"] != null)
            {
                opType = subbody["optype"].ToString();
            }
            if (subbody["deptid"] != null)
            {
                deptId = subbody["deptid"].ToString();
            }
            if (subbody["docid"] != null)
            {
                docId = subbody["docid"].ToString();
            }
            if (subbody["dates"] != null)
            {
                dates = subbody["dates"].ToString();
            }
            if (subbody["ids"] != null)
            {
                ids = subbody["ids"].ToString();
            }

            // Only optype 1 selects the department-and-doctor query; any other value, including an
            // absent optype, falls to the order-id query.
            if (opType == "1")//按科室医生获取
            {
                // Department and doctor are required here; dates may be empty and is passed
                // through as is.
                if (deptId == "")
                {
                    body.Add("code", "2");
                    body.Add("msg", "科室不能为空");
                    respObj.Add("body", body);

                    return GetResponseJsonString(BaseFunc.GetEncodeString(respObj));
                }
                if (docId == "")
                {
                    body.Add("code", "2");
                    body.Add("msg", "医生id不能为空");
                    respObj.Add("body", body);

                    return GetResponseJsonString(BaseFunc.GetEncodeString(respObj));
                }

                // GetOrderList_JKSX takes no error reference, so a null result reports the current
                // _sError.
                MT.HISCom.YYGH.ListOut_GetOrder ret = _yygh.GetOrderList_JKSX(deptId, docId, dates);
                if (ret == null)
                {
                    body.Add("code", "-1000");
                    body.Add("msg", _sError);
                    respObj.Add("body", body);

                    return GetResponseJsonString(BaseFunc.GetEncodeString(respObj));
                }

                // Each returned order becomes an oid and state pair, and hospid comes from
                // Config.HospitalId rather than from the request's hospid.
                if (ret.list_data.Count > 0)
                {
                    body.Add ("code", "1");
                    body.Add("msg", "获取预约执行情况成功");
                    body.Add("hospid", Config.HospitalId);
                   JArray orders = new JArray();
                    foreach (MT.HISCom.YYGH.Out_GetOrder item in ret.list_data)
                    {
                        JObject obj = new JObject();
                        obj["oid"] = item.sYYID;
                        obj["state"] = item.sZT;
                        orders.Add(obj);
                    }
                    body["orders"] = orders;
                    respObj.Add("body", body);
                }

                else
                {
                    body.Add("code", "0");
                    body.Add("msg", "没有查到任何数据");
                    respObj.Add("body", body);
                }

                return GetResponseJsonString(BaseFunc.GetEncodeString(respObj));
            }
            else //按订单号获取
            {
                // Here dates and ids are both required and checked in that order; ids is passed on
                // as the raw request text.
                if (dates == "")
                {
                    body.Add("code", "2");
                    body.Add("msg", "日期不能为空");
                    respObj.Add("body", body);

                    return GetResponseJsonString(BaseFunc.GetEncodeString(respObj));
                }
                if (ids == "")
                {
                    body.Add("code", "2");
                    body.Add("msg", "订单id不能为空");
                    respObj.Add("body", body);

                    return GetResponseJsonString(BaseFunc.GetEncodeString(respObj));
                }

                // The reply shapes match the other branch: -1000 for null, 0 for an empty list, 1
                // with orders otherwise.
                MT.HISCom.YYGH.ListOut_GetOrder ret = _yygh.GetOrderListByIds_JKSX(dates, ids);
                if (ret == null)
                {
                    body.Add("code", "-1000");
                    body.Add("msg", _sError);
                    respObj.Add("body", body);

                    return GetResponseJsonString(BaseFunc.GetEncodeString(respObj));
                }

                if (ret.list_data.Count > 0)
                {
                    body.Add("code", "1");
                    body.Add("msg", "获取预约执行情况成功");
                    body.Add("hospid", Config.HospitalId);
                    JArray orders = new JArray();
                    foreach (MT.HISCom.YYGH.Out_GetOrder item in ret.list_data)
                    {
                        JObject obj = new JObject();
                        obj["oid"] = item.sYYID;
                        obj["state"] = item.sZT;
                        orders.Add(obj);
                    }
                    body["orders"] = orders;
                    respObj.Add("body", body);
                }

                else
                {
                    body.Add("code", "0");
                    body.Add("msg", "没有查到任何数据");
                    respObj.Add("body", body);
                }

                return GetResponseJsonString(BaseFunc.GetEncodeString(respObj));
            }
        }
    }
}
