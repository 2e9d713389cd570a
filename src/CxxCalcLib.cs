using System;
using System.Collections.Generic;
using CxxCalcLib.CxxLibs;

namespace CxxCalcLib
{
    public class CalcIn
    {
        public string market { get; set; }                 //市场
        public string startDate { get; set; }              //生效日
        public string valueDate { get; set; }              //估值日
        public BarrierType barrierType { get; set; }       //方向
        public double initialSpot { get; set; }            //期初价
        public string koObsDateStr { get; set; }           // 敲出日集合；通常: 每月 + 最终敲出日
        public double[] koBarriers { get; set; }          //敲出价格
        public double[] koCoupons { get; set; }          //敲出票息（美金口径，如 0.14 表示 14%）
        public double[] koFractions { get; set; }          //敲出年化因子（与中台一致）
        public int activeKoObsCount { get; set; }        //敲出保护期内月数
        public double koPayoffParticipation { get; set; }//敲出月付系数（X）
        public double kiBarrier { get; set; }           //敲入价格
        public double kiStrike { get; set; }            //敲入执行价（此版本继续沿用你当前最小模型）
        public bool kiObsOnlyAtMaturity { get; set; }    //敲入观察方式（此版本先按“结构体已保留、计算逻辑未展开”处理）
        public double kiParticipationRate { get; set; }//敲入参与率
        public double maturityCoupon { get; set; }        //保证票息/到期票息（美金口径）
        public double protectionRatio { get; set; }     //保护垫（0.50）
        public double initialMarginRatio { get; set; } //期初保证金（0.50）
        public double marginInterestRate { get; set; } //保证金利率（0.04）
        public double amount { get; set; } //金额
        public bool isKnockedIn { get; set; } //已敲入
        public double[] spots { get; set; }    //标的价格情景：若外部传入则直接使用，若为 null/空则默认按 0.60 ~ 1.40 均匀撒点。
        public int scenarioCount { get; set; } //标的价格情景数量，和spots 同时使用
        public double r { get; set; }   //无风险利率
        public double q { get; set; }   //分红率
        public double v { get; set; }   //v 的口径是“百分比的小数形式”；例如 25.43% 要传 0.2543，而不是 25.43。calc_vol 之前也会先 unwrap 成小数再进入 FDM。
        public string greekType { get; set; } //计算主维度：PV, DELTA, GAMMA, VEGA, RHO, THETA
    }
    /// <summary>
    /// Has no members, and nothing returns it.
    /// </summary>
    public class CalcOut
    {
    }

    /// <summary>
    /// Each construction calls DllInstaller.Install, which does the unpacking only once per
    /// process. Dispose releases nothing, and the native library stays loaded.
    /// </summary>
    public class CxxCalcApi : IDisposable
    {
        public CxxCalcApi()
        {
            DllInstaller.Install();
        }
        public void Dispose()
        {

        }

        /// <summary>
        /// Keyed by spot value, so two equal entries in spots share one result. When calcIn.spots
        /// is null the keys are the native side's default spots, 0.60 to 1.40 of initialSpot.
        /// </summary>
        public Dictionary<double, SnowballScenarioResult> CalcPlatform_SnowballScenario(CalcIn calcIn)
        {
            //计算结果：按greekType 排序：PV,DELTA,GAMMA,VEGA, RHO,THETA
            //一般返回PV,DELTA，两个值 如greekType_in ="PV,DELTA"
            //一共6个值
            double[] calcResult = new double[calcIn.scenarioCount * 10];
            CxxPinvoke.CalcPlatform_SnowballScenario(
                calcIn.market,
                calcIn.startDate, calcIn.valueDate,
                calcIn.barrierType,
                calcIn.initialSpot,
                calcIn.koObsDateStr, calcIn.koBarriers, calcIn.koCoupons, calcIn.koFractions, calcIn.activeKoObsCount, calcIn.koPayoffParticipation,
                calcIn.kiBarrier, calcIn.kiStrike, calcIn.kiObsOnlyAtMaturity, calcIn.kiParticipationRate,
                calcIn.maturityCoupon, calcIn.protectionRatio, calcIn.initialMarginRatio, calcIn.marginInterestRate,
                calcIn.amount, calcIn.isKnockedIn,
                calcIn.spots, calcIn.scenarioCount,
                calcIn.r, calcIn.q, calcIn.v,
                calcIn.greekType, //计算主维度：PV, DELTA, GAMMA, VEGA, RHO, THETA
                calcResult //计算结果：按greekType 排序：PV,DELTA,GAMMA,VEGA, RHO,THETA
                );

            Dictionary<double, SnowballScenarioResult> dicResult = new Dictionary<double, SnowballScenarioResult>();
            var arrGreekType = calcIn.greekType.Split(",", StringSplitOptions.TrimEntries);
            var greekTypeCount = 6;
            for (int i = 0; i < calcIn.scenarioCount; i++)
            {
                var spot = calcIn.spots != null ? calcIn.spots[i] : calcIn.initialSpot * (0.6 + 0.8 * i / Math.Max(calcIn.scenarioCount - 1, 1));
                var scenarioResult = new SnowballScenarioResult();

                int j = 0;
                // Results are read by position j in the order the names appear in greekType, not
                // by a fixed slot per greek. Greeks that were not requested stay at 0 in the
                // result.
                foreach (var gt in arrGreekType)
                {
                    switch (gt)
                    {
                        case "PV": scenarioResult.PV = calcResult[i * greekTypeCount + j]; break;
                        case "DELTA": scenarioResult.DELTA = calcResult[i * greekTypeCount + j]; break;
                        case "GAMMA": scenarioResult.GAMMA = calcResult[i * greekTypeCount + j]; break;
                        case "VEGA": scenarioResult.VEGA = calcResult[i * greekTypeCount + j]; break;
                        case "RHO": scenarioResult.RHO = calcResult[i * greekTypeCount + j]; break;
                        case "THETA": scenarioResult.THETA = calcResult[i * greekTypeCount + j]; break;
                        default: throw new Exception("不支持计算Greek:" + gt);
                    }
                    j++;
                }

                dicResult[spot] = scenarioResult;
            }
            return dicResult;
        }

        /// <summary>
        /// The whole of calcIn is passed to the engine, including the term being solved for;
        /// calcTarget picks which term the engine solves. greekType is not used here.
        /// </summary>
        public double CalcPlatform_Infer(CalcIn calcIn, double target_pv, bool nan_only, CalcTarget calcTarget)
        {
            return CxxPinvoke.CalcPlatform_Infer(
                calcIn.market,
                calcIn.startDate, calcIn.valueDate,
                calcIn.barrierType,
                calcIn.initialSpot,
                calcIn.koObsDateStr, calcIn.koBarriers, calcIn.koCoupons, calcIn.koFractions, calcIn.activeKoObsCount, calcIn.koPayoffParticipation,
                calcIn.kiBarrier, calcIn.kiStrike, calcIn.kiObsOnlyAtMaturity, calcIn.kiParticipationRate,
                calcIn.maturityCoupon, calcIn.protectionRatio, calcIn.initialMarginRatio, calcIn.marginInterestRate,
                calcIn.amount, calcIn.isKnockedIn,
                calcIn.spots, calcIn.scenarioCount,
                calcIn.r, calcIn.q, calcIn.v,
                target_pv, //目标PV
                nan_only, //是否仅处理NaN值
                calcTarget //计算目标
                );
        }

        /// <summary>
        /// This sets the holidays for one market in the engine's state. It should be called before
        /// pricing that market so that business-day counts include those holidays.
        /// </summary>
        public void CalcPlatform_SetCalendar(string market, string holidaysStr)
        {
            //设置假期 市场标识：USD,HKD, CNY
            //假期数组，底层会进行构建日历并且计算工作日
            //先实现假期日历是为了更准确计算估值和保证金计算。
            CxxPinvoke.CalcPlatform_SetCalendar(market, holidaysStr);
        }

        public double CalcPlatform_Test()
        {
            return CxxPinvoke.CalcPlatform_Test();
        }
    }
}
