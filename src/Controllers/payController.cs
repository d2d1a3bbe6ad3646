/*
 * Handles an outpatient settlement or its reversal sent as JSON, and answers with a head/body JSON
 * object that is encoded by BaseFunc.GetEncodeString. Result reads the order fields from the
 * request body, then walks the pays array in order and hands each entry to
 * YYGHCommon.OrderPay_JKSX together with the order id, patient code and amount. An SPAY entry is
 * passed with no insurance data. A MIPAY entry first gets an OutMZJSData built from its
 * paydetail.setlinfo object, with one JSJJ row for each item in paydetail.setldetail. Processing
 * stops at the first unknown payclass or the first failed call, and entries handled before that
 * point are not rolled back here.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;
using System.Net.Http.Formatting;
using MT.YYGHCommon;
using JKSXCommon;
using MT.YBJKCom.QG;
using CommonFunc = MT.MISCommon.CommonFunc;

namespace RENBETIX.Controllers
{
    /// <summary>
    /// 医保结算控制器
    /// </summary>
    public class payController : BaseController
    {
        private string _sError = "";
        /// <summary>
        /// A single helper instance that forwards every pay entry of this request to OrderPay_JKSX.
        /// </summary>
        private YYGHCommon _yygh = new YYGHCommon();

        #region YBJS_PAY 门诊结算（兼容小医保）
        /// <summary>
        /// Both verbs are accepted, and the JSON payload is read the same way for either one
        /// through GetJsonPostData.
        /// </summary>
        [HttpGet, HttpPost]
        public HttpResponseMessage Result()
        {
            // A null result means the request could not be read as JSON, and the reason held in
            // the base class's sErrMsg is added to the reply message.
            JObject postObj = GetJsonPostData();
            JObject resObj = new JObject();
            // The header is built once up front, so every reply path below shares the same head
            // object.
            JObject header = BaseFunc.CreateHeader();
            resObj.Add("head", header);
            JObject resBody = new JObject();
            if (postObj == null)
            {
                resBody["code"] = "-1";
                resBody["msg"] = "输入参数错误" + sErrMsg;
                resObj.Add("body", resBody);
                return GetResponseJsonString(
                    BaseFunc.GetEncodeString(resObj));
            }
            // The keys read below must all be present, because a missing key yields null and
            // calling ToString on it throws instead of producing a coded reply.
            JObject body = postObj["body"] as JObject;
            // Only the value "1" selects the settlement success message at the end; any other
            // value is answered with the reversal message.
            string indextype = body["indextype"].ToString();//1:正交易 0:逆交易
            string cpatientcode = body["cpatientcode"].ToString();
            string orderid = body["orderid"].ToString();
            string cateid = body["cateid"].ToString();
            string userid = body["userid"].ToString();
            string ls_cpscode = body["ls_cpscode"].ToString();
            string cinterpayfromtype = body["cinterpayfromtype"].ToString();
            string paymodel = body["paymodel"].ToString();
            string clienttype = body["clienttype"].ToString();
            string nmoney = body["nmoney"].ToString();
            string tradedate = body["tradedate"].ToString();
            string iscalinventory = body["iscalinventory"].ToString();
            string paytoorgid = body["paytoorgid"].ToString();
            string takerpway = body["takerpway"].ToString();
            string iSoftSystem = body["iSoftSystem"].ToString();
            // If pays is an empty array, the loop body never runs, nothing is forwarded, and the
            // method still replies with code "1".
            JArray paysArr = body["pays"] as JArray;
            // Each element is cast to JObject, so an element that is not a JSON object throws
            // before any reply is built.
            foreach (JObject paysObj in paysArr)
            {
                string paysclass = paysObj["payclass"].ToString();
                string paymoney = paysObj["paymoney"].ToString();
                // outData stays null for SPAY entries, so OrderPay_JKSX receives insurance data
                // only for MIPAY entries.
                OutMZJSData outData = null;
                if (paysclass == "SPAY")
                {
                    //收费: handed to the HIS below, as the MIPAY settlement is
                }
                else if (paysclass == "MIPAY")
                {
                    #region 医保信息
                    outData = new OutMZJSData();
                    // The key cSource is read into sp_bus_type, so the field name in the JSON does
                    // not match the local variable name.
                    string sp_bus_type = paysObj["paydetail"]["setlinfo"]["cSource"].ToString();
                    string ipt_otp_no = paysObj["paydetail"]["setlinfo"]["ipt_otp_no"].ToString();
                    string mdtrt_id = paysObj["paydetail"]["setlinfo"]["mdtrt_id"].ToString();
                    string setl_id = paysObj["paydetail"]["setlinfo"]["setl_id"].ToString();
                    string psn_no = paysObj["paydetail"]["setlinfo"]["psn_no"].ToString();
                    string psn_name = paysObj["paydetail"]["setlinfo"]["psn_name"].ToString();
                    string psn_cert_type = paysObj["paydetail"]["setlinfo"]["psn_cert_type"].ToString();
                    string certno = paysObj["paydetail"]["setlinfo"]["certno"].ToString();
                    string gend = paysObj["paydetail"]["setlinfo"]["gend"].ToString();
                    string naty = paysObj["paydetail"]["setlinfo"]["naty"].ToString();
                    string brdy = paysObj["paydetail"]["setlinfo"]["brdy"].ToString();
                    string age = paysObj["paydetail"]["setlinfo"]["age"].ToString();
                    string insutype = paysObj["paydetail"]["setlinfo"]["insutype"].ToString();
                    string psn_type = paysObj["paydetail"]["setlinfo"]["psn_type"].ToString();
                    string cvlserv_flag = paysObj["paydetail"]["setlinfo"]["cvlserv_flag"].ToString();
                    string setl_time = paysObj["paydetail"]["setlinfo"]["setl_time"].ToString();
                    string mdtrt_cert_type = paysObj["paydetail"]["setlinfo"]["mdtrt_cert_type"].ToString();
                    string med_type = paysObj["paydetail"]["setlinfo"]["med_type"].ToString();
                    string medfee_sumamt = paysObj["paydetail"]["setlinfo"]["medfee_sumamt"].ToString();
                    string fulamt_ownpay_amt = paysObj["paydetail"]["setlinfo"]["fulamt_ownpay_amt"].ToString();
                    string overlmt_selfpay = paysObj["paydetail"]["setlinfo"]["overlmt_selfpay"].ToString();
                    string preselfpay_amt = paysObj["paydetail"]["setlinfo"]["preselfpay_amt"].ToString();
                    string inscp_scp_amt = paysObj["paydetail"]["setlinfo"]["inscp_scp_amt"].ToString();
                    string act_pay_dedc = paysObj["paydetail"]["setlinfo"]["act_pay_dedc"].ToString();
                    string hifp_pay = paysObj["paydetail"]["setlinfo"]["hifp_pay"].ToString();
                    string pool_prop_selfpay = paysObj["paydetail"]["setlinfo"]["pool_prop_selfpay"].ToString();
                    string cvlserv_pay = paysObj["paydetail"]["setlinfo"]["cvlserv_pay"].ToString();
                    string hifes_pay = paysObj["paydetail"]["setlinfo"]["hifes_pay"].ToString();
                    string hifmi_pay = paysObj["paydetail"]["setlinfo"]["hifmi_pay"].ToString();
                    string hifob_pay = paysObj["paydetail"]["setlinfo"]["hifob_pay"].ToString();
                    string maf_pay = paysObj["paydetail"]["setlinfo"]["maf_pay"].ToString();
                    string oth_pay = paysObj["paydetail"]["setlinfo"]["oth_pay"].ToString();
                    string fund_pay_sumamt = paysObj["paydetail"]["setlinfo"]["fund_pay_sumamt"].ToString();
                    string psn_part_amt = paysObj["paydetail"]["setlinfo"]["psn_part_amt"].ToString();
                    string acct_pay = paysObj["paydetail"]["setlinfo"]["acct_pay"].ToString();
                    string psn_cash_pay = paysObj["paydetail"]["setlinfo"]["psn_cash_pay"].ToString();
                    string hosp_part_amt = paysObj["paydetail"]["setlinfo"]["hosp_part_amt"].ToString();
                    string balc = paysObj["paydetail"]["setlinfo"]["balc"].ToString();
                    string acct_mulaid_pay = paysObj["paydetail"]["setlinfo"]["acct_mulaid_pay"].ToString();
                    string medins_setl_id = paysObj["paydetail"]["setlinfo"]["medins_setl_id"].ToString();
                    string clr_optins = paysObj["paydetail"]["setlinfo"]["clr_optins"].ToString();
                    string clr_way = paysObj["paydetail"]["setlinfo"]["clr_way"].ToString();
                    string clr_type = paysObj["paydetail"]["setlinfo"]["clr_type"].ToString();
                    string dise_codg = paysObj["paydetail"]["setlinfo"]["dise_codg"].ToString();
                    string dise_name = paysObj["paydetail"]["setlinfo"]["dise_name"].ToString();
                   

                    // Text fields are copied over as they are, while dates go through
                    // Convert.ToDateTime and amounts go through CommonFunc.cNull.
                    outData.mdtrt_id = mdtrt_id;
                    outData.setl_id = setl_id;
                    outData.psn_no = psn_no;
                    outData.psn_name = psn_name;
                    outData.psn_cert_type = psn_cert_type;
                    outData.certno = certno;
                    outData.gend = gend;
                    outData.naty = naty;
                    // Convert.ToDateTime parses with the current culture and throws a
                    // FormatException on text it cannot read, including an empty string.
                    outData.brdy = Convert.ToDateTime(brdy);
                    outData.age = CommonFunc.cNull(age);
                    outData.insutype = insutype;
                    outData.psn_type = psn_type;
                    outData.cvlserv_flag = cvlserv_flag;
                    outData.setl_time = Convert.ToDateTime(setl_time);
                    outData.mdtrt_cert_type = mdtrt_cert_type;
                    outData.med_type = med_type;
                    outData.medfee_sumamt = CommonFunc.cNull(medfee_sumamt);
                    outData.fulamt_ownpay_amt = CommonFunc.cNull(fulamt_ownpay_amt);
                    outData.overlmt_selfpay = CommonFunc.cNull(overlmt_selfpay);
                    outData.preselfpay_amt = CommonFunc.cNull(preselfpay_amt);
                    outData.inscp_scp_amt = CommonFunc.cNull(inscp_scp_amt);
                    outData.act_pay_dedc = CommonFunc.cNull(act_pay_dedc);
                    outData.hifp_pay = CommonFunc.cNull(hifp_pay);
                    outData.pool_prop_selfpay = CommonFunc.cNull(pool_prop_selfpay);
                    outData.cvlserv_pay = CommonFunc.cNull(cvlserv_pay);
                    outData.hifes_pay = CommonFunc.cNull(hifes_pay);
                    outData.hifmi_pay = CommonFunc.cNull(hifmi_pay);
                    outData.hifob_pay = CommonFunc.cNull(hifob_pay);
                    outData.maf_pay = CommonFunc.cNull(maf_pay);
                    outData.oth_pay = CommonFunc.cNull(oth_pay);
                    outData.fund_pay_sumamt = CommonFunc.cNull(fund_pay_sumamt);
                    outData.psn_part_amt = CommonFunc.cNull(psn_part_amt);
                    outData.acct_pay = CommonFunc.cNull(acct_pay);
                    outData.psn_cash_pay = CommonFunc.cNull(psn_cash_pay);
                    outData.hosp_part_amt = CommonFunc.cNull(hosp_part_amt);
                    outData.balc = CommonFunc.cNull(balc);
                    outData.acct_mulaid_pay = CommonFunc.cNull(acct_mulaid_pay);
                    outData.medins_setl_id = medins_setl_id;
                    outData.clr_optins = clr_optins;
                    outData.clr_way = clr_way;
                    outData.clr_type = clr_type;

                    // Each fund-payment row in setldetail becomes one JSJJ entry in
                    // outData.list_JSJJ, and rows keep the order they have in the array.
                    JArray setldetailArr = paysObj["paydetail"]["setldetail"] as JArray;
                    foreach (JObject setldetailObj in setldetailArr)
                    {
                        JSJJ JSJJTemp = new JSJJ();
                        JSJJTemp.fund_pay_type = setldetailObj["fund_pay_type"].ToString();
                        JSJJTemp.inscp_scp_amt = CommonFunc.cNull(setldetailObj["inscp_scp_amt"].ToString());
                        JSJJTemp.crt_payb_lmt_amt = CommonFunc.cNull(setldetailObj["crt_payb_lmt_amt"].ToString());
                        JSJJTemp.fund_payamt = CommonFunc.cNull(setldetailObj["fund_payamt"].ToString());
                        JSJJTemp.fund_pay_type_name = setldetailObj["fund_pay_type_name"].ToString();
                        JSJJTemp.setl_proc_info = setldetailObj["setl_proc_info"].ToString();
                        outData.list_JSJJ.Add(JSJJTemp);
                    }
                    #endregion
                }
                else
                {
                    resBody["code"] = "-1";
                    resBody["msg"] = "不明确的支付方式"+paysObj["payclass"].ToString();
                    resObj.Add("body", resBody);
                    return GetResponseJsonString(
                        BaseFunc.GetEncodeString(resObj));
                }
                // This runs once per pays entry, in array order. For example, if pays holds [SPAY,
                // MIPAY] and the MIPAY call fails, the SPAY call has already been made when the
                // "-1000" reply goes out.
                JObject payRet = _yygh.OrderPay_JKSX(indextype, orderid, cpatientcode, paysclass, paymoney, outData);
                // The null check comes first so that the short-circuit avoids indexing a null
                // result; any ResultCode other than "0" counts as a failure.
                if (payRet == null || payRet["ResultCode"].ToString() != "0")
                {
                    // Code "-1000" marks a failure reported by the downstream call, which keeps it
                    // apart from the "-1" replies used for input problems.
                    resBody["code"] = "-1000";
                    // When there is no result object, the message comes from the _sError field;
                    // otherwise it comes from the ErrorMessage that was returned.
                    resBody["msg"] = payRet == null ? _sError : payRet["ErrorMessage"].ToString();
                    resObj.Add("body", resBody);
                    return GetResponseJsonString(
                        BaseFunc.GetEncodeString(resObj));
                }
            }
            // Code "1" is reached only after every pays entry has returned ResultCode "0", or when
            // the pays array has no entries at all.
            resBody["code"] = "1";
            resBody["msg"] = indextype == "1" ? "结算成功" : "冲正成功";
            resObj.Add("body", resBody);
            return GetResponseJsonString(
                BaseFunc.GetEncodeString(resObj));
        }
        #endregion
    }
}
