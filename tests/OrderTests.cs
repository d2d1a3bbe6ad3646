/*
 * Drives the order and med endpoints through Platform.Call and checks booking, its refusals,
 * cancelling, the order-state query and the schedule counts. Each booking uses a new card number,
 * so each test books for its own patient. The expected fees, times and codes depend on slots 3 to
 * 6 and schedule 1 in the seeded data.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static RENBETIX.Tests.Platform;

namespace RENBETIX.Tests
{
    public class OrderTests
    {
        /// <summary>Books slot inum for a new patient; returns the reply's body.</summary>
        public static JObject Book(string inum) =>
            (JObject)Call("order/getorder", new { card = NewCard(), name = "孙七", gender = "1", birth = "1990-05-05", inum, wid = "w1", time = Day(1) })["body"];

        private static JObject Cancel(string orderid) => (JObject)Call("order/cancelorder", new { oid = orderid, wid = "w1", ctype = "0" })["body"];

        private static string State(JObject body, string orderid) => (string)body["orders"].Single(o => (string)o["oid"] == orderid)["state"];

        [Fact]
        public void GetorderBooksASlotForANewPatient()
        {
            JObject body = Book("3");
            Assert.Equal("1", (string)body["code"]);
            JToken result = body["result"][0];
            Assert.False(string.IsNullOrEmpty((string)result["orderid"]));
            Assert.False(string.IsNullOrEmpty((string)result["cpatientcode"]));
            Assert.Equal(100m, (decimal)result["price"]);
            Assert.Equal(2000m, (decimal)result["ofee"]);
            Assert.Equal("08:00-09:00", (string)result["time"]);
        }

        [Fact]
        public void GetorderAnswersEachRefusalWithItsOwnCode()
        {
            Assert.Equal("9999", (string)Book("6")["code"]);  // full slot
            Assert.Equal("9998", (string)Book("5")["code"]);  // stopped schedule
            Assert.Equal("9997", (string)Book("999")["code"]); // unknown slot
        }

        [Fact]
        public void CancelorderFreesThePlaceOnce()
        {
            JToken booked = Book("4")["result"][0];
            JObject body = Cancel((string)booked["orderid"]);
            Assert.Equal("1", (string)body["code"]);
            // Cancelling gives back the one place the booking took, so the places left in the
            // schedule rise by one: a count of 7 after booking gives a dcount of 8.
            Assert.Equal((int)booked["count"] + 1, (int)body["result"]["dcount"]);
            Assert.Equal(Day(1), (string)body["result"]["tdate"]);

            // A second cancel finds the order already cancelled and is refused with -2, so the
            // place is freed only once.
            Assert.Equal("-2", (string)Cancel((string)booked["orderid"])["code"]);
        }

        [Fact]
        public void OrderUpdateGivesTheStateByDoctorAndByIds()
        {
            string orderid = (string)Book("4")["result"][0]["orderid"];
            // optype 1 selects orders by department and doctor; a fresh booking is still in state
            // 0, booked.
            Assert.Equal("0", State((JObject)Call("order/update", new { optype = "1", deptid = "101", docid = "1002" })["body"], orderid));
            Cancel(orderid);
            // optype 0 selects by comma-separated dates and ids; the extra id 1 checks that the
            // order is still found inside a list, now in state 2, cancelled.
            Assert.Equal("2", State((JObject)Call("order/update", new { optype = "0", dates = Day(1), ids = "1," + orderid })["body"], orderid));
        }

        [Fact]
        public void MedUpdateCountsTheNumbersTakenForASchedule()
        {
            JObject body = (JObject)Call("med/update", new { workid = "1" })["body"];
            Assert.Equal("1", (string)body["code"]);
            Assert.Equal("3", (string)body["med"][0]["acount"]);

            // An empty workid is refused with code 2.
            Assert.Equal("2", (string)Call("med/update", new { workid = "" })["body"]["code"]);
        }
    }
}
