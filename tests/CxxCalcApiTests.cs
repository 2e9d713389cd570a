/*
 * xUnit tests that drive CxxCalcApi end to end. They check that the embedded native library is
 * written beside the assembly, and that scenario pricing returns per-spot greeks that rise with
 * spot and do not depend on the order of greekType. They also check that a knock-in lowers value,
 * that a holiday calendar changes the price and can be cleared, and that the inferred KO coupon
 * reproduces its target PV. Each test starts from the Snowball helper and edits fields of its
 * CalcIn before repricing.
 */
using System;
using System.IO;
using System.Linq;
using CxxCalcLib;
using Xunit;

namespace CxxCalcLib.Tests
{
    // One class: the engine's calendars are process-wide, so these tests run one after another.
    public class CxxCalcApiTests
    {
        /// <summary>
        /// xUnit builds a fresh class instance, and so a fresh CxxCalcApi, for every test.
        /// </summary>
        private readonly CxxCalcApi api = new CxxCalcApi();

        // The classic 12-month snowball: KO 103 monthly after 3 protected months, KI 75.
        private static CalcIn Snowball(string market, params double[] spots) => new CalcIn
        {
            market = market, startDate = "2026-01-05", valueDate = "2026-01-05",
            barrierType = BarrierType.UP_OUT_DOWN_IN, initialSpot = 100,
            koObsDateStr = string.Join(",", Enumerable.Range(1, 12).Select(m => new DateTime(2026, 1, 5).AddMonths(m).ToString("yyyy-MM-dd"))),
            koBarriers = Enumerable.Repeat(103.0, 12).ToArray(), koCoupons = Enumerable.Repeat(0.2, 12).ToArray(),
            koFractions = Enumerable.Range(1, 12).Select(m => m / 12.0).ToArray(), activeKoObsCount = 3,
            koPayoffParticipation = 1, kiBarrier = 75, kiStrike = 100, kiParticipationRate = 1, maturityCoupon = 0.2,
            amount = 1_000_000, spots = spots, scenarioCount = spots.Length, r = 0.02, q = 0, v = 0.2, greekType = "PV,DELTA"
        };

        [Fact]
        public void ConstructorInstallsEmbeddedEngine()
        {
            // The field initializer has already constructed the api, so the file beside the
            // library assembly must by now match the embedded resource byte for byte.
            var path = Path.Combine(Path.GetDirectoryName(typeof(CxxCalcApi).Assembly.Location)!, "optlib_vs.dll");
            using var resource = typeof(CxxCalcApi).Assembly.GetManifestResourceStream("CxxCalcLib.CxxLibs.optlib_vs.dll")!;
            var embedded = new MemoryStream();
            resource.CopyTo(embedded);
            Assert.Equal(embedded.ToArray(), File.ReadAllBytes(path));
        }

        [Fact]
        public void ScenarioGivesPvAndDeltaInTheOrderAsked()
        {
            var calcIn = Snowball("CNY", 60, 80, 100);
            var result = api.CalcPlatform_SnowballScenario(calcIn);
            // On the 1,000,000 notional, this bounds the value at spot 100 to between 5% and 9%.
            Assert.InRange(result[100].PV, 50_000, 90_000);
            Assert.True(result[60].PV < result[80].PV && result[80].PV < result[100].PV);
            Assert.True(result[100].DELTA > 0);

            // The reversed order with a space must give identical values, not just close ones.
            calcIn.greekType = "DELTA, PV";
            var swapped = api.CalcPlatform_SnowballScenario(calcIn);
            Assert.Equal(result[100].PV, swapped[100].PV);
            Assert.Equal(result[100].DELTA, swapped[100].DELTA);

            // Null spots take the default spread, 0.60 to 1.40 of initialSpot.
            calcIn.spots = null!;
            var defaults = api.CalcPlatform_SnowballScenario(calcIn);
            // With scenarioCount still 3, the default spread gives 60, 100 and 140, a step of 0.4
            // times initialSpot.
            Assert.Equal(new[] { 60.0, 100, 140 }, defaults.Keys);
            Assert.Equal(result[100].PV, defaults[100].PV);
        }

        [Fact]
        public void KnockedInSnowballIsWorthLessAndShortVolatility()
        {
            var calcIn = Snowball("CNY", 100);
            calcIn.greekType = "PV,DELTA,GAMMA,VEGA,RHO,THETA";
            var free = api.CalcPlatform_SnowballScenario(calcIn)[100];
            calcIn.isKnockedIn = true;
            var knockedIn = api.CalcPlatform_SnowballScenario(calcIn)[100];
            // Knocking in must cost more than 3% of notional.
            Assert.True(knockedIn.PV < free.PV - 30_000);
            Assert.True(free.VEGA < 0 && free.THETA != 0 && free.RHO != 0 && free.GAMMA != 0);
        }

        [Fact]
        public void HolidaysChangeThePrice()
        {
            var calcIn = Snowball("HKD", 100);
            var before = api.CalcPlatform_SnowballScenario(calcIn)[100].PV;
            api.CalcPlatform_SetCalendar("HKD", "2026-02-16,2026-02-17,2026-02-18,2026-02-19,2026-02-20,2026-10-01,2026-10-02");
            var after = api.CalcPlatform_SnowballScenario(calcIn)[100].PV;
            // The calendar is cleared before the asserts, so a failing check still leaves HKD
            // without holidays for later tests.
            api.CalcPlatform_SetCalendar("HKD", "");
            Assert.NotEqual(before, after);
            Assert.Equal(before, api.CalcPlatform_SnowballScenario(calcIn)[100].PV);
        }

        [Fact]
        public void InferSolvesTheKoCouponForATargetPv()
        {
            var calcIn = Snowball("CNY", 100);
            var coupon = api.CalcPlatform_Infer(calcIn, 0, false, CalcTarget.KO_COUPON);
            calcIn.koCoupons = Enumerable.Repeat(coupon, 12).ToArray();
            Assert.Equal(0, api.CalcPlatform_SnowballScenario(calcIn)[100].PV, 1e-3);

            // Months 1 to 6 keep 0.2 and months 7 to 12 are NaN. With true, the test expects the
            // solved coupon to fill only those NaN months and the input array to stay unchanged.
            calcIn.koCoupons = Enumerable.Range(0, 12).Select(k => k < 6 ? 0.2 : double.NaN).ToArray();
            var later = api.CalcPlatform_Infer(calcIn, 30_000, true, CalcTarget.KO_COUPON);
            Assert.True(double.IsNaN(calcIn.koCoupons[11]));
            calcIn.koCoupons = Enumerable.Range(0, 12).Select(k => k < 6 ? 0.2 : later).ToArray();
            Assert.Equal(30_000, api.CalcPlatform_SnowballScenario(calcIn)[100].PV, 1e-3);

            // A target of 1e9, a thousand times the notional, cannot be reached, so the result is
            // NaN.
            Assert.True(double.IsNaN(api.CalcPlatform_Infer(calcIn, 1e9, false, CalcTarget.KO_COUPON)));
        }

        [Fact]
        public void SelfCheckIsTheBlackScholesPut()
        {
            // Accepts 6.458 plus or minus 0.02.
            Assert.InRange(api.CalcPlatform_Test(), 6.438, 6.478);
        }
    }
}
