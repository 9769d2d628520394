/*
 * Unit tests that pin ClsUtil's helpers and Global.GetVersion with small worked values. They cover
 * parsing a share or an amount, rounding to a step, copying a dictionary onto properties,
 * Unix-millisecond conversion, Firestore getters with defaults, and the version string.
 */
using Google.Cloud.Firestore;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace fenteTo.Tests
{
    public class UtilTests
    {
        public class Sample
        {
            public int Count { get; set; }
            public DayOfWeek Day { get; set; } = DayOfWeek.Friday;
            public decimal Price { get; set; } = 7M;
        }

        [Fact]
        public void PctOrPtTakesAShareOrAnAmount()
        {
            // A trailing % takes that share of the base, so 0.2% of 50000 is 100. Without the %,
            // the text is the amount itself.
            Assert.Equal(100M, ClsUtil.PctOrPt(50000M, "0.2%"));
            Assert.Equal(12.5M, ClsUtil.PctOrPt(50000M, "12.5"));
            // 0.005% of 50000 is 2.5, but the R form yields 2.
            Assert.Equal(2M, ClsUtil.PctOrPtR(50000M, "0.005%"));
        }

        [Fact]
        public void RoundingGoesToTheStep()
        {
            // 0.25 lies halfway between steps and lands on 0.2, not 0.3.
            Assert.Equal(0.2M, ClsUtil.Round(0.25M, 0.1M));
            Assert.Equal(1.3M, ClsUtil.Ceiling(1.21M, 0.1M));
            Assert.Equal(1.2M, ClsUtil.Floor(1.29M, 0.1M));
        }

        [Fact]
        public void LoadDocumentObjectConvertsAndSkipsBadFields()
        {
            Global.Initialize();
            var sample = new Sample();
            // Count receives the long 5 as an int. Day's unknown name leaves it at Sunday, the
            // enum's zero, in place of Friday. Price keeps 7 because abc does not convert. Extra
            // matches no property and is ignored.
            ClsUtil.LoadDocumentObject(sample, new Dictionary<string, object> { ["Count"] = 5L, ["Day"] = "Nope", ["Price"] = "abc", ["Extra"] = 1 });
            Assert.Equal(5, sample.Count);
            Assert.Equal(DayOfWeek.Sunday, sample.Day);
            Assert.Equal(7M, sample.Price);
        }

        [Fact]
        public void TimestampsAreUnixMilliseconds()
        {
            // 86400000 ms is one day after the epoch. DateTime equality compares ticks only, so
            // the result holds UTC clock values with no local shift.
            Assert.Equal(new DateTime(1970, 1, 2), ClsUtil.TimestampToDateTime(86400000));
            Assert.Equal(86400000, ClsUtil.DateTimeToTimestamp(new DateTime(1970, 1, 2, 0, 0, 0, DateTimeKind.Utc)));
        }

        [Fact]
        public async Task FSGettersFallBackToTheDefault()
        {
            Directory.CreateDirectory("fstest");
            File.WriteAllText("fstest/doc.json", "{\"name\": \"BTC\", \"on\": true}");
            // The test expects document doc of project fstest to read back the fields of the file
            // written above.
            var doc = await FirestoreDb.Create("fstest").Document("doc").GetSnapshotAsync();
            Assert.Equal("BTC", ClsUtil.FSGetString(doc, "name"));
            Assert.Equal("x", ClsUtil.FSGetString(doc, "other", "x"));
            Assert.True(ClsUtil.FSGetBoolean(doc, "on"));
            Assert.True(ClsUtil.FSGetBoolean(doc, "other", true));
        }

        [Fact]
        public void VersionIsTheBuildDate()
        {
            var version = Global.GetVersion();
            Assert.Matches(new Regex(@"^v\d\d\.\d\d\.\d\d\.\d{5}$"), version);
            // Characters 1 to 8 are the yy.MM.dd build date, which must parse and fall after the
            // bound in the assert.
            Assert.True(DateTime.ParseExact(version.Substring(1, 8), "yy.MM.dd", CultureInfo.InvariantCulture) > new DateTime(2024, 1, 1));
        }
    }
}
