// Stand-in for the hospital's HIS library MT.HISCom: patients (JMGL, JMCom) and the
// appointment data classes (YYGH) that the controllers read.
using System;
using System.Collections.Generic;
using MT.HISCom.JMGL;

namespace MT.HISCom.JMGL
{
    /// <summary>A patient of the hospital.</summary>
    public class PersonData
    {
        public string SJM_ID;     // patient id
        public string SZJH;       // ID card number
        public string SXM;        // name
        public string SXBMC;      // sex
        public DateTime DCSRQ;    // birthday
        public string SZJ_DZ;     // address
        public string SNL;        // age
        public string SCZYBM_DJ;  // registering user
    }
}

namespace MT.HISCom
{
    public class JMCom
    {
        /// <summary>
        /// Finds the patient by ID card number (SZJH) or registers them. Returns the patient id,
        /// or "" with sError set. trans: the caller's transaction; every caller passes null.
        /// </summary>
        public string BindPerson(object trans, PersonData person, ref string sError)
        {
            return HisDb.Run("BindPerson", conn =>
            {
                HisDb.Execute(conn, "insert or ignore into jmgl_jmxx (SZJH, SXM, SXBMC, DCSRQ, SZJ_DZ, SNL, SCZYBM_DJ) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                    person.SZJH, person.SXM, person.SXBMC, person.DCSRQ.ToString("yyyy-MM-dd"), person.SZJ_DZ, person.SNL, person.SCZYBM_DJ);
                person.SJM_ID = HisDb.Query(conn, "select SJM_ID from jmgl_jmxx where SZJH = @p0", person.SZJH).Rows[0]["SJM_ID"].ToString();
                return person.SJM_ID;
            }, ref sError) ?? "";
        }
    }
}

namespace MT.HISCom.YYGH
{
    public class DeptData
    {
        public string sBMDM;  // department id
        public string sBMMC;  // department name
    }

    public class ListDeptData
    {
        public List<DeptData> list_data = new List<DeptData>();
    }

    /// <summary>A doctor's schedule, or a diagnose type with its fees.</summary>
    public class Out_RegHDocData
    {
        public string sYSBM;   // doctor id
        public string sYSMC;   // doctor name
        public string sYYRQ;   // schedule date
        public int iKYYSL;     // places
        public int iYYYSL;     // places booked
        public decimal cGHF;   // registration fee
        public decimal cZCF;   // consultation fee
        public string sYSZC;   // doctor's title: the diagnose type
        public string sZCFBM;  // fee code of the diagnose type
    }

    public class ListRegHDocData
    {
        public List<Out_RegHDocData> list_data = new List<Out_RegHDocData>();
    }

    public class In_OrderConfirm
    {
        public string sPatientId;
        public string sPBID;  // schedule id
        public string sSDID;  // slot id
        public string sLX;    // booking channel
    }

    public class Out_OrderConfirm
    {
        public string sYYID;  // order id
        public string sGHF;   // registration fee
        public string sZCF;   // consultation fee
        public string sJZSJ;  // the slot's time
        public int iSYSL;     // places left in the schedule
    }

    public class Out_GetOrder
    {
        public string sYYID;  // order id
        public string sZT;    // state: "0" booked, "1" paid, "2" cancelled
    }

    public class ListOut_GetOrder
    {
        public List<Out_GetOrder> list_data = new List<Out_GetOrder>();
    }
}
