/*
 * Exercises the running site over HTTP through the Platform helpers: plain GET pages, and signed
 * actions whose head and body travel as Base64 JSON and come back decoded. Each signed test reads
 * the reply body's "code" string: "1" with data, "0" when a date has no schedules, "2" without a
 * workdate, "-1" for a refused head and "-1000" for a doctor outside the department. The expected
 * ids, fees and counts match the seeded departments 101 to 103 and doctors 1001 and 1002. Tests
 * share one database and run one at a time under the assembly attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static RENBETIX.Tests.Platform;

namespace RENBETIX.Tests
{
    public class ServeTests
    {
        [Fact]
        public void HomePageIsServed()
        {
            string page = Get("/");
            Assert.Contains("<h1>RENBETIX</h1>", page);
        }

        [Fact]
        public void ValuesApiAnswers()
        {
            // The exact JSON text is compared, so spacing or a changed value list fails the test.
            Assert.Equal("[\"value1\",\"value2\"]", Get("api/values"));
            Assert.Equal("\"value\"", Get("api/values/5"));
        }

        [Fact]
        public void DeptGetListsDepartmentsWithAnOpenScheduleInASignedReply()
        {
            // An empty anonymous object serializes to an empty JSON body, signed with FromType and
            // SecretKey from Web.config.
            JObject reply = Call("dept/get", new { });
            JObject head = (JObject)reply["head"];
            Assert.Equal(FromType, (string)head["fromtype"]);
            // The token is recomputed from the reply's own time, so the site must sign replies
            // with the same secret and fromtype the tests use.
            Assert.Equal(Token(Secret, FromType, (string)head["time"]), (string)head["token"]);
            // Unix seconds. A reply stamped more than a minute away from the test clock fails.
            Assert.InRange(long.Parse((string)head["time"]) - DateTimeOffset.UtcNow.ToUnixTimeSeconds(), -60, 60);
            Assert.Equal("1", (string)reply["body"]["code"]);
            // 102's only schedule is stopped.
            Assert.Equal(new[] { "101", "103" }, reply["body"]["depts"].Select(d => (string)d["id"]));
        }

        [Fact]
        public void DoctorGetListsTheDaysSchedulesWithFeesInFenAndRank()
        {
            // Day(1) is tomorrow as yyyy-MM-dd.
            JObject body = (JObject)Call("doctor/Get", new { deptid = "101", workdate = Day(1) })["body"];
            Assert.Equal("1", (string)body["code"]);
            Assert.Equal(new[] { "1001", "1002" }, body["doctors"].Select(d => (string)d["id"]));
            JToken chief = body["doctors"][0];
            Assert.Equal(100m, (decimal)chief["price"]);
            Assert.Equal(3000m, (decimal)chief["ofee"]);
            Assert.Equal("13", (string)chief["rankid"]);
            Assert.Equal("4", (string)chief["wrank"]);
            // Schedule 1 has 30 places, 12 of them booked.
            Assert.Equal(30, (int)chief["acount"]);
            // The free places are the total minus the booked ones: 30 − 12 = 18.
            Assert.Equal(18, (int)chief["dcount"]);

            // Five days ahead department 101 lists no schedules, and the body's code is "0".
            Assert.Equal("0", (string)Call("doctor/Get", new { deptid = "101", workdate = Day(5) })["body"]["code"]);
        }

        [Fact]
        public void GetDiagnoseTypeListsTheFeeCodes()
        {
            JObject body = (JObject)Call("doctor/getDiagnoseType", new { hospid = "1" })["body"];
            Assert.Equal("1", (string)body["code"]);
            // Single throws if fee code "02" is missing or appears twice.
            JToken type = body["DiagnoseTypes"].Single(t => (string)t["code"] == "02");
            Assert.Equal("副主任医师", (string)type["name"]);
            Assert.Equal(20m, (decimal)type["rate"]);
        }

        [Fact]
        public void GetRateGivesTheDoctorsFeesInThatDepartmentOnly()
        {
            JObject body = (JObject)Call("doctor/getRate", new { hospid = "1", deptid = "101", doctorid = "1002" })["body"];
            Assert.Equal("1", (string)body["code"]);
            Assert.Equal(1m, (decimal)body["ghf"]);
            Assert.Equal(20m, (decimal)body["zlf"]);

            // The same doctor asked about under department 102 gives "-1000", not that
            // department's fees.
            Assert.Equal("-1000", (string)Call("doctor/getRate", new { hospid = "1", deptid = "102", doctorid = "1002" })["body"]["code"]);
        }

        [Fact]
        public void IdentityGetRegistersThePatientOnceByIdCard()
        {
            // A fresh card each run makes the first call create a patient instead of finding one
            // left by an earlier run.
            var patient = new { identityCard = NewCard(), PatientName = "赵六", Sex = "男", Birthday = "1992-03-04", Address = "北京", age = "34", userid = "u1", tel = "13800000000", ageunit = "岁" };
            JObject first = (JObject)Call("identity/get", patient)["body"];
            string code = (string)first["PatientCode"];
            Assert.False(string.IsNullOrEmpty(code));
            Assert.Equal(patient.identityCard, (string)first["identityCard"]);
            // A second call with the same card must return the same PatientCode, not register a
            // new patient.
            Assert.Equal(code, (string)Call("identity/get", patient)["body"]["PatientCode"]);

            // Address, tel and ageunit may be left out.
            var bare = new { identityCard = NewCard(), PatientName = "钱八", Sex = "女", Birthday = "1985-01-02", age = "41", userid = "u1" };
            JObject second = (JObject)Call("identity/get", bare)["body"];
            // Casting a missing token to string gives null, so this checks that the reply has no
            // code alongside the new PatientCode.
            Assert.Null((string)second["code"]);
            Assert.False(string.IsNullOrEmpty((string)second["PatientCode"]));
        }

        [Fact]
        public void ABadHeadIsRefusedWithCodeMinusOne()
        {
            Assert.Equal("-1", (string)Call("dept/get", new { }, secret: "not-the-secret")["body"]["code"]);
            Assert.Equal("-1", (string)Call("dept/get", new { }, fromtype: "other")["body"]["code"]);
            // A head signed an hour ago is not taken again.
            string hourAgo = DateTimeOffset.UtcNow.AddHours(-1).ToUnixTimeSeconds().ToString();
            Assert.Equal("-1", (string)Call("dept/get", new { }, time: hourAgo)["body"]["code"]);
            // Post skips Call, so the form carries no head parameter at all.
            JObject noHead = Post("dept/get", new Dictionary<string, string> { ["body"] = Encode(new JObject()) });
            Assert.Equal("-1", (string)noHead["body"]["code"]);
        }

        [Fact]
        public void DoctorGetWithoutWorkdateGivesCodeTwo()
        {
            Assert.Equal("2", (string)Call("doctor/Get", new { deptid = "101" })["body"]["code"]);
        }
    }
}
