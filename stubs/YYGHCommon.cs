// Stand-in for the hospital's HIS library MT.YYGHCommon: departments, schedules, fees and
// appointments, over the SQLite file of HisDb.
using System;
using System.Data;
using Mono.Data.Sqlite;
using MT.HISCom;
using MT.HISCom.YYGH;
using MT.MISCommon;
using MT.MISCommon.Log;
using MT.YBJKCom.QG;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MT.YYGHCommon
{
    public class YYGHCommon
    {
        private const string DocColumns = "select y.SYSBM, y.SYSMC, z.SYSZC, z.SZCFBM, z.CGHF, z.CZCF";
        private const string DocJoin = " join yygh_ysxx y on y.SYSBM = p.SYSBM join yygh_zclb z on z.SZCFBM = y.SZCFBM";

        /// <summary>The departments with an open schedule from that day on.</summary>
        public ListDeptData GetRegistrableDepts(string sHospitalCode, DateTime dDate)
        {
            return HisDb.Run("GetRegistrableDepts", conn =>
            {
                ListDeptData list = new ListDeptData();
                foreach (DataRow row in HisDb.Query(conn, "select SBMDM, SBMMC from yygh_ksxx k where exists (select 1 from yygh_yspb p where p.SBMDM = k.SBMDM and p.SZT = '1' and p.DPBRQ >= @p0) order by SBMDM", Day(dDate)).Rows)
                {
                    list.list_data.Add(new DeptData { sBMDM = row["SBMDM"].ToString(), sBMMC = row["SBMMC"].ToString() });
                }
                return list;
            });
        }

        /// <summary>One item per schedule of the department (and the doctor, when given) between the two dates.</summary>
        public ListRegHDocData GetRegistrableDocs(string sDeptId, string sDocId, DateTime dFrom, DateTime dTo)
        {
            return HisDb.Run("GetRegistrableDocs", conn => DocList(HisDb.Query(conn, DocColumns + ", p.DPBRQ, p.IKYYSL, p.IYYYSL from yygh_yspb p" + DocJoin
                + " where p.SBMDM = @p0 and (@p1 = '' or p.SYSBM = @p1) and p.DPBRQ between @p2 and @p3 order by p.DPBRQ, p.IPBID", sDeptId, sDocId, Day(dFrom), Day(dTo))));
        }

        /// <summary>The diagnose types: fee code, title and fees.</summary>
        public ListRegHDocData GetDocZd_JKSX()
        {
            return HisDb.Run("GetDocZd_JKSX", conn => DocList(HisDb.Query(conn, "select SZCFBM, SYSZC, CGHF, CZCF from yygh_zclb order by SZCFBM")));
        }

        /// <summary>One doctor's fees in that department, or null.</summary>
        public Out_RegHDocData GetDoc_JKSX(string sDeptId, string sDocId)
        {
            return HisDb.Run("GetDoc_JKSX", conn =>
            {
                ListRegHDocData list = DocList(HisDb.Query(conn, DocColumns + " from yygh_ysxx p" + DocJoin + " where y.SBMDM = @p0 and y.SYSBM = @p1", sDeptId, sDocId));
                return list.list_data.Count == 0 ? null : list.list_data[0];
            });
        }

        /// <summary>Counts the appointments (a) joined with their schedules (b) that sWhere selects, as column iYYRS.</summary>
        public DataTable GetMed(string sWhere, ref string sError)
        {
            return HisDb.Run("GetMed", conn => HisDb.Query(conn, "select count(*) as iYYRS from yygh_yyxx a join yygh_yspb b on b.IPBID = a.IPBID where " + sWhere), ref sError);
        }

        /// <summary>The first column of the first row that sql selects, as text: "" for no row.</summary>
        public string GetValue(string sql, ref string sError)
        {
            return HisDb.Run("GetValue", conn =>
            {
                DataTable table = HisDb.Query(conn, sql);
                return table.Rows.Count == 0 ? "" : table.Rows[0][0].ToString();
            }, ref sError);
        }

        /// <summary>
        /// Books a place in slot sSDID of schedule sPBID. Null when the slot is unknown or full or the
        /// schedule stopped.
        /// </summary>
        public Out_OrderConfirm OrderConfirm(In_OrderConfirm confirm)
        {
            return HisDb.Run("OrderConfirm", conn =>
            {
                using (SqliteTransaction tx = conn.BeginTransaction())
                {
                    DataTable slot = HisDb.Query(conn, "select d.SJZSJ, d.ISDGHS - d.IYYSL as ILEFT, p.SZT, z.CGHF, z.CZCF from yygh_yssd d join yygh_yspb p on p.IPBID = d.IPBID" + DocJoin
                        + " where d.ISDID = @p0 and d.IPBID = @p1", confirm.sSDID, confirm.sPBID);
                    if (slot.Rows.Count == 0 || Convert.ToInt32(slot.Rows[0]["ILEFT"]) <= 0 || slot.Rows[0]["SZT"].ToString() == "2")
                    {
                        AppLog.AddLog("OrderConfirm: slot " + confirm.sSDID + " of schedule " + confirm.sPBID + " is unknown, full or stopped");
                        return null;
                    }
                    HisDb.Execute(conn, "insert into yygh_yyxx (IPBID, ISDID, SJM_ID, SLX) values (@p0, @p1, @p2, @p3)", confirm.sPBID, confirm.sSDID, confirm.sPatientId, confirm.sLX);
                    string id = HisDb.Query(conn, "select last_insert_rowid()").Rows[0][0].ToString();
                    Count(conn, confirm.sSDID, 1);
                    Out_OrderConfirm ret = new Out_OrderConfirm
                    {
                        sYYID = id,
                        sGHF = slot.Rows[0]["CGHF"].ToString(),
                        sZCF = slot.Rows[0]["CZCF"].ToString(),
                        sJZSJ = slot.Rows[0]["SJZSJ"].ToString(),
                        iSYSL = Convert.ToInt32(Left(conn, confirm.sSDID)["dcount"])
                    };
                    tx.Commit();
                    return ret;
                }
            });
        }

        /// <summary>
        /// Cancels a booked appointment and frees its place: ResultCode "0" with count (places left
        /// in the slot), dcount (places left in the schedule) and tdate, or "-2" with ErrorMessage.
        /// </summary>
        public JObject OrderCancel_JKSX(string sOrderId)
        {
            return HisDb.Run("OrderCancel_JKSX", conn =>
            {
                using (SqliteTransaction tx = conn.BeginTransaction())
                {
                    DataTable order = HisDb.Query(conn, "select ISDID, SZT from yygh_yyxx where IYYID = @p0", sOrderId);
                    JObject refused = Refuse(order);
                    if (refused != null)
                    {
                        return refused;
                    }
                    HisDb.Execute(conn, "update yygh_yyxx set SZT = '2' where IYYID = @p0", sOrderId);
                    string slot = order.Rows[0]["ISDID"].ToString();
                    Count(conn, slot, -1);
                    JObject ret = Left(conn, slot);
                    ret["ResultCode"] = "0";
                    tx.Commit();
                    return ret;
                }
            });
        }

        /// <summary>
        /// Records a pay against a booked order and marks it paid (sIndexType "1"), or reverses it
        /// ("0"): ResultCode "0", or "-2" with ErrorMessage for an unknown or cancelled order.
        /// </summary>
        public JObject OrderPay_JKSX(string sIndexType, string sOrderId, string sPatientId, string sPayClass, string sPayMoney, OutMZJSData setl)
        {
            return HisDb.Run("OrderPay_JKSX", conn =>
            {
                using (SqliteTransaction tx = conn.BeginTransaction())
                {
                    JObject refused = Refuse(HisDb.Query(conn, "select SZT from yygh_yyxx where IYYID = @p0 and SJM_ID = @p1", sOrderId, sPatientId));
                    if (refused != null)
                    {
                        return refused;
                    }
                    if (sIndexType == "1")
                    {
                        HisDb.Execute(conn, "insert into yygh_zfxx (IYYID, SZFLB, CZFJE, SJSXX) values (@p0, @p1, @p2, @p3)", sOrderId, sPayClass, CommonFunc.cNull(sPayMoney), setl == null ? null : JsonConvert.SerializeObject(setl));
                    }
                    else
                    {
                        HisDb.Execute(conn, "delete from yygh_zfxx where IYYID = @p0 and SZFLB = @p1", sOrderId, sPayClass);
                    }
                    // Paid while any pay stands.
                    HisDb.Execute(conn, "update yygh_yyxx set SZT = case when exists (select 1 from yygh_zfxx where IYYID = @p0) then '1' else '0' end where IYYID = @p0", sOrderId);
                    tx.Commit();
                    return new JObject { ["ResultCode"] = "0" };
                }
            });
        }

        /// <summary>The orders of a department and doctor on the given dates (comma-separated; all dates when empty).</summary>
        public ListOut_GetOrder GetOrderList_JKSX(string sDeptId, string sDocId, string sDates)
        {
            return Orders("p.SBMDM = @p0 and p.SYSBM = @p1 and (@p2 = '' or " + InList("@p2", "p.DPBRQ") + ")", sDeptId, sDocId, sDates);
        }

        /// <summary>The orders among the given ids on the given dates (both comma-separated).</summary>
        public ListOut_GetOrder GetOrderListByIds_JKSX(string sDates, string sIds)
        {
            return Orders(InList("@p0", "p.DPBRQ") + " and " + InList("@p1", "a.IYYID"), sDates, sIds);
        }

        private ListOut_GetOrder Orders(string where, params object[] args)
        {
            return HisDb.Run("GetOrderList", conn =>
            {
                ListOut_GetOrder list = new ListOut_GetOrder();
                foreach (DataRow row in HisDb.Query(conn, "select a.IYYID, a.SZT from yygh_yyxx a join yygh_yspb p on p.IPBID = a.IPBID where " + where + " order by a.IYYID", args).Rows)
                {
                    list.list_data.Add(new Out_GetOrder { sYYID = row["IYYID"].ToString(), sZT = row["SZT"].ToString() });
                }
                return list;
            });
        }

        /// <summary>SQL that is true when column stands in the comma-separated list of parameter param.</summary>
        private static string InList(string param, string column)
        {
            return "instr(',' || replace(" + param + ", ' ', '') || ',', ',' || " + column + " || ',') > 0";
        }

        /// <summary>The "-2" answer for an unknown or cancelled order, else null.</summary>
        private static JObject Refuse(DataTable order)
        {
            if (order.Rows.Count > 0 && order.Rows[0]["SZT"].ToString() != "2")
            {
                return null;
            }
            return new JObject { ["ResultCode"] = "-2", ["ErrorMessage"] = order.Rows.Count == 0 ? "订单不存在" : "订单已取消" };
        }

        /// <summary>Adds delta to the places booked in the slot and in its schedule.</summary>
        private static void Count(SqliteConnection conn, string slot, int delta)
        {
            HisDb.Execute(conn, "update yygh_yssd set IYYSL = IYYSL + @p1 where ISDID = @p0", slot, delta);
            HisDb.Execute(conn, "update yygh_yspb set IYYYSL = IYYYSL + @p1 where IPBID = (select IPBID from yygh_yssd where ISDID = @p0)", slot, delta);
        }

        /// <summary>The places left in the slot (count) and in its schedule (dcount), and the schedule's date (tdate).</summary>
        private static JObject Left(SqliteConnection conn, string slot)
        {
            DataRow row = HisDb.Query(conn, "select d.ISDGHS - d.IYYSL as count, p.IKYYSL - p.IYYYSL as dcount, p.DPBRQ as tdate from yygh_yssd d join yygh_yspb p on p.IPBID = d.IPBID where d.ISDID = @p0", slot).Rows[0];
            return new JObject { ["count"] = Convert.ToInt32(row["count"]), ["dcount"] = Convert.ToInt32(row["dcount"]), ["tdate"] = row["tdate"].ToString() };
        }

        private static ListRegHDocData DocList(DataTable table)
        {
            ListRegHDocData list = new ListRegHDocData();
            foreach (DataRow row in table.Rows)
            {
                list.list_data.Add(new Out_RegHDocData
                {
                    sYSBM = Text(row, "SYSBM"),
                    sYSMC = Text(row, "SYSMC"),
                    sYYRQ = Text(row, "DPBRQ"),
                    iKYYSL = Number(row, "IKYYSL"),
                    iYYYSL = Number(row, "IYYYSL"),
                    cGHF = Convert.ToDecimal(row["CGHF"]),
                    cZCF = Convert.ToDecimal(row["CZCF"]),
                    sYSZC = Text(row, "SYSZC"),
                    sZCFBM = Text(row, "SZCFBM")
                });
            }
            return list;
        }

        private static string Text(DataRow row, string column)
        {
            return row.Table.Columns.Contains(column) ? row[column].ToString() : "";
        }

        private static int Number(DataRow row, string column)
        {
            return row.Table.Columns.Contains(column) ? Convert.ToInt32(row[column]) : 0;
        }

        private static string Day(DateTime date)
        {
            return date.ToString("yyyy-MM-dd");
        }
    }
}
