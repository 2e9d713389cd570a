/*
 * Runs a self-check of the pricing engine and then prices one snowball at four spots with weekends
 * only. It then installs CNY holidays and prices the snowball again with six greeks, and finally
 * solves the KO coupon that makes PV zero at spot 100. The same CalcIn is reused throughout, so
 * the calendar call must come before the second pricing, and the spot list is cut to one point
 * before solving.
 */
using System;
using System.Linq;
using CxxCalcLib;

using var api = new CxxCalcApi();
Console.WriteLine($"Self-check (Black-Scholes put 6.458): {api.CalcPlatform_Test():F4}");

// A 12-month classic snowball: KO at 103 monthly after 3 protected months, KI at 75.
var spots = new double[] { 70, 85, 100, 110 };
// koFractions run from 1/12 to 12/12, so the third observation carries 0.25.
var calcIn = new CalcIn
{
    market = "CNY", startDate = "2026-01-05", valueDate = "2026-01-05",
    barrierType = BarrierType.UP_OUT_DOWN_IN, initialSpot = 100,
    koObsDateStr = string.Join(",", Enumerable.Range(1, 12).Select(m => new DateTime(2026, 1, 5).AddMonths(m).ToString("yyyy-MM-dd"))),
    koBarriers = Enumerable.Repeat(103.0, 12).ToArray(), koCoupons = Enumerable.Repeat(0.2, 12).ToArray(),
    koFractions = Enumerable.Range(1, 12).Select(m => m / 12.0).ToArray(), activeKoObsCount = 3,
    koPayoffParticipation = 1, kiBarrier = 75, kiStrike = 100, kiParticipationRate = 1, maturityCoupon = 0.2,
    amount = 1_000_000, spots = spots, scenarioCount = spots.Length, r = 0.02, q = 0, v = 0.2,
    greekType = "PV,DELTA,GAMMA,VEGA,RHO,THETA"
};

// Results are keyed by spot value, so 100 must be one of the spots.
Console.WriteLine($"PV at 100, weekends only: {api.CalcPlatform_SnowballScenario(calcIn)[100].PV:F2}");

// CNY holidays of 2026 after the trade date; dates are yyyy-MM-dd.
api.CalcPlatform_SetCalendar("CNY", "2026-02-16,2026-02-17,2026-02-18,2026-02-19,2026-02-20,2026-10-01,2026-10-02,2026-10-05");
Console.WriteLine("With CNY holidays:");
Console.WriteLine($"{"spot",8}{"PV",14}{"DELTA",12}{"GAMMA",12}{"VEGA",12}{"RHO",12}{"THETA",12}");
foreach (var (spot, g) in api.CalcPlatform_SnowballScenario(calcIn))
    Console.WriteLine($"{spot,8}{g.PV,14:F2}{g.DELTA,12:F2}{g.GAMMA,12:F2}{g.VEGA,12:F2}{g.RHO,12:F2}{g.THETA,12:F2}");

calcIn.spots = new double[] { 100 };
calcIn.scenarioCount = 1;
Console.WriteLine($"KO coupon for PV 0 at 100: {api.CalcPlatform_Infer(calcIn, 0, false, CalcTarget.KO_COUPON):P2}");
