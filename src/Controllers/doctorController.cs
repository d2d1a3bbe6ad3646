/*
 * Serves three POST lookups of doctor schedules and fees, and each one answers in the same
 * envelope. Every action calls GetJsonPostData, then builds a root whose head comes from
 * BaseFunc.CreateHeader and whose body carries code and msg. It then encodes root with
 * BaseFunc.GetEncodeString and wraps it with GetResponseJsonString. Body codes are -1 when reading
 * or head checks failed, 2 for a missing or bad parameter, -1000 when the YYGHCommon lookup
 * returns null, 1 on success, and 0 when a list lookup finds nothing.
 */
using JKSXCommon;
using MT.HISCom.YYGH;
using MT.YYGHCommon;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;

namespace RENBETIX.Controllers
{
    public class doctorController : BaseController
    {
        /// <summary>
        /// _sError is what the -1000 replies send as msg.
        /// </summary>
        private string _sError = "";

        /// <summary>
        /// The backend lookup object shared by all three actions of this controller instance.
        /// </summary>
        private MT.YYGHCommon.YYGHCommon _yygh = new MT.YYGHCommon.YYGHCommon();

        /// <summary>
        /// Lists one department's doctors scheduled on one date. Each schedule row becomes a doctor
        /// entry with counts, fees scaled by 100 and a rank pair.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage Get()
        {
            /*
                      入参
                      deptid	科室ID：可选，如果为空表示查询全部
                      workdate	排班日期：可选，如果为为空表示查询当前并包括正在转诊中数据
                      返回结果：
                          doctors		医生指定科室排班列表
                          id	医生ID
                          name	医生姓名
                          workdate	指定排班日期
                          acount	总计计划号源量
                          dcount	可预约量
                          price	挂号费
                          ofee	诊察费
                      addrate	加减率
                      rankid	平台医生级别ID
                      wrank	医生职称或级别
                  

             */
            #region 获取解析参数
            JObject jresult = GetJsonPostData();

            JObject root = new JObject();

            root.Add("head", BaseFunc.CreateHeader());

            JObject ret = new JObject();
            // A null result means the post could not be read, parsed or checked. sErrMsg is
            // appended so the caller sees the reason.
            if (jresult == null)
            {
                ret["code"] = "-1";
                ret["msg"] = "输入参数错误" + this.sErrMsg;
                root.Add("body", ret);
                return this.GetResponseJsonString(BaseFunc.GetEncodeString(root));

            }

            JObject p = (JObject)jresult["body"];
            String deptid = "";
            String workdate = "";

            // Absent keys leave the default empty string, so an absent key and an empty value are
            // rejected the same way below.
            if (p["deptid"] != null)
            {
                deptid = p["deptid"].ToString();
            }

            if (p["workdate"] != null)
            {
                workdate = p["workdate"].ToString();
            }


            if (workdate == "")
            {
                ret.Add("code", "2");
                ret.Add("msg", "指定排班日期不能为空");
                root.Add("body", ret);
                return this.GetResponseJsonString(BaseFunc.GetEncodeString(root));
            }
            #endregion

            // workdate is checked before deptid, so a request missing both reports only the
            // workdate message.
            if (deptid == "")
            {
                ret.Add("code", "2");
                ret.Add("msg", "科室ID不能为空");
                root.Add("body", ret);
                return this.GetResponseJsonString(BaseFunc.GetEncodeString(root));
            }
            DateTime date;
            // TryParse follows the server's current culture. Text it cannot read as a date returns
            // code 2 before any lookup runs.
            if (!DateTime.TryParse(workdate, out date))
            {
                ret.Add("code", "2");
                ret.Add("msg", "指定排班日期格式错误");
                root.Add("body", ret);
                return this.GetResponseJsonString(BaseFunc.GetEncodeString(root));
            }
            // The same date is passed as both bounds, so only that one day is queried.
            ListRegHDocData head_data = _yygh.GetRegistrableDocs(deptid, "", date, date);


            // A null from the lookup becomes code -1000, with _sError as the message.
            if (head_data == null)
            {
                ret.Add("code", "-1000");
                ret.Add("msg", _sError);
                root.Add("body", ret);
                return this.GetResponseJsonString(BaseFunc.GetEncodeString(root));
            }


            // A non-empty list answers code 1 with a doctors array. An empty one falls to code 0
            // and carries no array.
            if (head_data.list_data.Count > 0)
            {

                ret.Add("code", "1");
                ret.Add("msg", "查询医生成功");
                JArray doctors = new JArray();



                foreach (Out_RegHDocData schedule in head_data.list_data)
                {

                    JObject doc = new JObject();

                    doc["id"] = schedule.sYSBM;

                    doc["name"] = schedule.sYSMC;

                    // sYYRQ is parsed with Convert.ToDateTime and stored as a JSON date value
                    // rather than the original text.
                    doc["workdate"] = Convert.ToDateTime(schedule.sYYRQ);
                    // acount is the schedule's total places, dcount the places left: for example, 30
                    // places with 12 booked gives acount 30 and dcount 18.
                    doc["acount"] = schedule.iKYYSL;
                    doc["dcount"] = schedule.iKYYSL - schedule.iYYYSL;
                    // Both fees are multiplied by 100 here, so a cGHF of 12.5 is sent as 1250.
                    // getRate returns the same fields unscaled.
                    doc["price"] = schedule.cGHF * 100;



                    doc["ofee"] = schedule.cZCF * 100;

                    // addrate is a fixed 0 for every doctor.
                    doc["addrate"] = 0;

                    // Each known title in sYSZC maps to a fixed rankid and wrank pair. The
                    // comparison is exact, so a title with extra spaces takes the fallback.
                    if (schedule.sYSZC == "普通门诊")
                    {
                        doc["rankid"] = "9";
                        doc["wrank"] = "5";
                    }
                    else if (schedule.sYSZC == "副主任医师")
                    {
                        doc["rankid"] = "3";
                        doc["wrank"] = "8";
                    }
                    else if (schedule.sYSZC == "主任医师")
                    {
                        doc["rankid"] = "13";
                        doc["wrank"] = "4";
                    }
                    else if (schedule.sYSZC == "急诊医师")
                    {
                        doc["rankid"] = "16";
                        doc["wrank"] = "7";
                    }
                    else if (schedule.sYSZC == "知名专家")
                    {
                        doc["rankid"] = "10";
                        doc["wrank"] = "1";
                    }
                    else
                    {
                        // Any other title gets the same pair as 普通门诊.
                        doc["rankid"] = "9";
                        doc["wrank"] = "5";
                    }



                    doctors.Add(doc);

                }

                ret.Add("doctors", doctors);
                root.Add("body", ret);
            }
            else
            {

                ret.Add("code", "0");
                ret.Add("msg", "没有查到任何医生数据");
                root.Add("body", ret);

            }

            return this.GetResponseJsonString(BaseFunc.GetEncodeString(root));

        }


        /// <summary>
        /// Lists diagnosis types with their code, name and fee from GetDocZd_JKSX. hospid must be
        /// present but is not passed to the lookup.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage getDiagnoseType()
        {

            /*
               入参 
               hospid	医院sID
            
            返回结果
               DiagnoseTypes	专家诊查类别代码和名称数组
               code	诊查类别代码
            name	诊查类型名称
            rate	诊查类别费用
             */

            #region 获取解析参数
            JObject jresult = GetJsonPostData();

            JObject root = new JObject();

            root.Add("head", BaseFunc.CreateHeader());

            JObject ret = new JObject();

            if (jresult == null)
            {
                ret["code"] = "-1";
                ret["msg"] = "输入参数错误" + this.sErrMsg;
                root.Add("body", ret);
                return this.GetResponseJsonString(BaseFunc.GetEncodeString(root));

            }

            JObject p = (JObject)jresult["body"];
            String hospid="";

            if (p["hospid"] != null)
            {
                hospid = p["hospid"].ToString();
            }


            if (hospid == "")
            {
                ret.Add("code", "2");
                ret.Add("msg", "医院ID不能为空");
                root.Add("body", ret);
                return this.GetResponseJsonString(BaseFunc.GetEncodeString(root));
            }
            #endregion

            ListRegHDocData head_data = _yygh.GetDocZd_JKSX();

           
            if (head_data == null)
            {
                ret.Add("code", "-1000");
                ret.Add("msg", _sError);
                root.Add("body", ret);
                return this.GetResponseJsonString(BaseFunc.GetEncodeString(root));
            }


            if (head_data.list_data.Count > 0)
            {

                ret.Add("code", "1");
                ret.Add("msg", "查询医生信息成功");
                JArray dts = new JArray();



                // Each row gives one entry: sZCFBM as code, the title sYSZC as name, and cZCF
                // unscaled as rate.
                foreach (Out_RegHDocData diagnoseType in head_data.list_data)
                {

                    JObject jDiagnoseType = new JObject();

                    jDiagnoseType["code"] = diagnoseType.sZCFBM;
                    jDiagnoseType["name"] = diagnoseType.sYSZC;
                    jDiagnoseType["rate"] = diagnoseType.cZCF;



                    dts.Add(jDiagnoseType);

                }

                ret.Add("DiagnoseTypes", dts);
                root.Add("body", ret);
            }
            else
            {

                // No rows gives code 0 and no DiagnoseTypes array.
                ret.Add("code", "0");
                ret.Add("msg", "没有查到任何数据");
                root.Add("body", ret);

            }

            return this.GetResponseJsonString(BaseFunc.GetEncodeString(root));
        }


        /// <summary>
        /// Returns the fees for one doctor in one department. hospid, deptid and doctorid are all
        /// required and checked in that order, though only deptid and doctorid reach GetDoc_JKSX.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage getRate()
        {


            /*
             入参
        hospid	医院ID
        deptid	科室ID
        doctorid	医生ID
            返回结果：
        ghf	挂号费
        zlf	诊疗费
        jsf	诊察费
        cdiagnosetypecode	病历本费  
             
             */


            #region 获取解析参数
            JObject jresult = GetJsonPostData();

            JObject root = new JObject();

            root.Add("head", BaseFunc.CreateHeader());

            JObject ret = new JObject();

            if (jresult == null)
            {
                ret["code"] = "-1";
                ret["msg"] = "输入参数错误" + this.sErrMsg;
                root.Add("body", ret);
                return this.GetResponseJsonString(BaseFunc.GetEncodeString(root));

            }

            JObject p = (JObject)jresult["body"];
            String hospid = "";
            String deptid = "";

            String doctorid = "";

            if (p["hospid"] != null)
            {
                hospid = p["hospid"].ToString();
            }

            if (p["deptid"] != null)
            {
                deptid = p["deptid"].ToString();
            }

            if (p["doctorid"] != null)
            {
                doctorid = p["doctorid"].ToString();
            }

            if (hospid == "")
            {
                ret.Add("code", "2");
                ret.Add("msg", "医院ID不能为空");
                root.Add("body", ret);
                return this.GetResponseJsonString(BaseFunc.GetEncodeString(root));
            }

            if (deptid == "")
            {
                ret.Add("code", "2");
                ret.Add("msg", "科室ID不能为空");
                root.Add("body", ret);
                return this.GetResponseJsonString(BaseFunc.GetEncodeString(root));
            }

            if (doctorid == "")
            {
                ret.Add("code", "2");
                ret.Add("msg", "医生ID不能为空");
                root.Add("body", ret);
                return this.GetResponseJsonString(BaseFunc.GetEncodeString(root));
            }
            #endregion

            // The lookup returns a single row or null. There is no empty-result case, so this
            // action never answers code 0.
            Out_RegHDocData head_data = _yygh.GetDoc_JKSX(deptid, doctorid);

            if (head_data == null)
            {
                ret.Add("code", "-1000");
                ret.Add("msg", _sError);
                root.Add("body", ret);
                return this.GetResponseJsonString(BaseFunc.GetEncodeString(root));
            }

            ret.Add("code", "1");
            ret.Add("msg", "查询医生挂号费用信息成功");

            // Fees are copied as stored, without the ×100 scaling that Get applies: a cGHF of 12.5
            // is sent as 12.5.
            ret["ghf"] = head_data.cGHF;

            ret["zlf"] = head_data.cZCF;

            // jsf is always 0, and cdiagnosetypecode repeats cZCF, the same value as zlf.
            ret["jsf"] = 0;

            ret["cdiagnosetypecode"] = head_data.cZCF;

            root.Add("body", ret);
            return this.GetResponseJsonString(BaseFunc.GetEncodeString(root));


        }

      

    }
}
