/*
 * Drives pay/Result against a fresh booking and reads the order's state back through order/update.
 * Pay fills each other required field with "1" and attaches the given pays. Cash gives a plain
 * SPAY pay; Insurance gives a MIPAY pay with settlement info and one fund part. The tests check
 * that paying marks the order paid, that reversing returns it to booked, and that an unknown pay
 * class or a cancelled order is refused.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static RENBETIX.Tests.Platform;

namespace RENBETIX.Tests
{
    public class PayTests
    {
        private const string SetlFields = "cSource ipt_otp_no mdtrt_id setl_id psn_no psn_name psn_cert_type certno gend naty age insutype psn_type cvlserv_flag "
            + "mdtrt_cert_type med_type medfee_sumamt fulamt_ownpay_amt overlmt_selfpay preselfpay_amt inscp_scp_amt act_pay_dedc hifp_pay pool_prop_selfpay "
            + "cvlserv_pay hifes_pay hifmi_pay hifob_pay maf_pay oth_pay fund_pay_sumamt psn_part_amt acct_pay psn_cash_pay hosp_part_amt balc acct_mulaid_pay "
            + "medins_setl_id clr_optins clr_way clr_type dise_codg dise_name";

        private static JObject Pay(string indextype, JToken order, params JObject[] pays)
        {
            JObject body = new JObject { ["indextype"] = indextype, ["cpatientcode"] = order["cpatientcode"], ["orderid"] = order["orderid"] };
            foreach (string name in "cateid userid ls_cpscode cinterpayfromtype paymodel clienttype nmoney tradedate iscalinventory paytoorgid takerpway iSoftSystem".Split(' '))
            {
                body[name] = "1";
            }
            body["pays"] = new JArray(pays);
            return (JObject)Call("pay/Result", body)["body"];
        }

        private static JObject Cash() => new JObject { ["payclass"] = "SPAY", ["paymoney"] = "1" };

        private static JObject Insurance()
        {
            JObject setlinfo = new JObject();
            foreach (string name in SetlFields.Split(' '))
            {
                setlinfo[name] = "2";
            }
            // brdy and setl_time are DateTime fields of the settlement data, so they get date text
            // in place of "2".
            setlinfo["brdy"] = "1990-05-05";
            setlinfo["setl_time"] = "2026-12-14 10:00:00";
            JObject fund = new JObject { ["fund_pay_type"] = "310100", ["inscp_scp_amt"] = "20", ["crt_payb_lmt_amt"] = "0", ["fund_payamt"] = "18", ["fund_pay_type_name"] = "统筹", ["setl_proc_info"] = "" };
            return new JObject { ["payclass"] = "MIPAY", ["paymoney"] = "20", ["paydetail"] = new JObject { ["setlinfo"] = setlinfo, ["setldetail"] = new JArray(fund) } };
        }

        /// <summary>
        /// Looks the order up by its own id on Day(1), the date Book books on, so exactly one order
        /// comes back.
        /// </summary>
        private static string State(JToken order) =>
            (string)Call("order/update", new { optype = "0", dates = Day(1), ids = (string)order["orderid"] })["body"]["orders"].Single()["state"];

        [Fact]
        public void PayResultChargesAndReversesABookedOrder()
        {
            JToken order = OrderTests.Book("4")["result"][0];
            Assert.Equal("1", (string)Pay("1", order, Cash(), Insurance())["code"]);
            Assert.Equal("1", State(order));

            // Reversing deletes each pay class again; with no pay left, the order falls back from
            // 1, paid, to 0, booked.
            Assert.Equal("1", (string)Pay("0", order, Cash(), Insurance())["code"]);
            Assert.Equal("0", State(order));
        }

        [Fact]
        public void PayResultRefusesAnUnknownPayclassAndACancelledOrder()
        {
            JToken order = OrderTests.Book("4")["result"][0];
            // CARD is not one of the pay classes the other tests use, and it is refused with -1.
            Assert.Equal("-1", (string)Pay("1", order, new JObject { ["payclass"] = "CARD", ["paymoney"] = "1" })["code"]);

            Call("order/cancelorder", new { oid = (string)order["orderid"], ctype = "0" });
            // Once the order is cancelled, paying it is refused with -1000.
            Assert.Equal("-1000", (string)Pay("1", order, Cash())["code"]);
        }
    }
}
