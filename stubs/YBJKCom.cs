// Stand-in for the hospital's HIS library MT.YBJKCom.QG: the medical-insurance settlement data
// of an outpatient pay.
using System;
using System.Collections.Generic;

namespace MT.YBJKCom.QG
{
    public class OutMZJSData
    {
        public string mdtrt_id;
        public string setl_id;
        public string psn_no;
        public string psn_name;
        public string psn_cert_type;
        public string certno;
        public string gend;
        public string naty;
        public DateTime brdy;
        public decimal age;
        public string insutype;
        public string psn_type;
        public string cvlserv_flag;
        public DateTime setl_time;
        public string mdtrt_cert_type;
        public string med_type;
        public decimal medfee_sumamt;
        public decimal fulamt_ownpay_amt;
        public decimal overlmt_selfpay;
        public decimal preselfpay_amt;
        public decimal inscp_scp_amt;
        public decimal act_pay_dedc;
        public decimal hifp_pay;
        public decimal pool_prop_selfpay;
        public decimal cvlserv_pay;
        public decimal hifes_pay;
        public decimal hifmi_pay;
        public decimal hifob_pay;
        public decimal maf_pay;
        public decimal oth_pay;
        public decimal fund_pay_sumamt;
        public decimal psn_part_amt;
        public decimal acct_pay;
        public decimal psn_cash_pay;
        public decimal hosp_part_amt;
        public decimal balc;
        public decimal acct_mulaid_pay;
        public string medins_setl_id;
        public string clr_optins;
        public string clr_way;
        public string clr_type;
        public List<JSJJ> list_JSJJ = new List<JSJJ>();
    }

    /// <summary>One fund's part of the settlement.</summary>
    public class JSJJ
    {
        public string fund_pay_type;
        public decimal inscp_scp_amt;
        public decimal crt_payb_lmt_amt;
        public decimal fund_payamt;
        public string fund_pay_type_name;
        public string setl_proc_info;
    }
}
