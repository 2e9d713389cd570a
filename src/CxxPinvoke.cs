using System.Runtime.InteropServices;

namespace CxxCalcLib
{
    /// <summary>
    /// P/Invoke declarations for the native pricing engine. Each parameter list must match the
    /// native export exactly in order and type, or arguments land in the wrong slots without any
    /// error.
    /// </summary>
    internal class CxxPinvoke
    {
        /// <summary>
        /// Resolved beside the managed assembly, which is where DllInstaller writes the embedded
        /// copy, so Install must run before the first call.
        /// </summary>
        private const string cxxPath = "optlib_vs.dll";

        /// <summary>
        /// The caller allocates calcResult and the engine writes into it. The SizeParamIndex refers
        /// to the second parameter, a string, so it does not tell the marshaller how long the
        /// buffer is; the buffer length is whatever the caller allocated.
        /// </summary>
        [DllImport(cxxPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern void CalcPlatform_SnowballScenario(
            string market,                 //市场
            string startDate,              //生效日
            string valueDate,              //估值日
            BarrierType barrierType,       //方向
            double initialSpot,            //期初价
            string koObsDateStr,           // 敲出日集合；通常: 每月 + 最终敲出日
            double[]? koBarriers,          //敲出价格
            double[]? koCoupons,           //敲出票息（美金口径，如 0.14 表示 14%）
            double[]? koFractions,          //敲出年化因子（与中台一致）
            int activeKoObsCount,        //敲出保护期内月数
            double koPayoffParticipation,//敲出月付系数（X）
            double kiBarrier,           //敲入价格
            double kiStrike,            //敲入执行价（此版本继续沿用你当前最小模型）
            bool kiObsOnlyAtMaturity,    //敲入观察方式（此版本先按“结构体已保留、计算逻辑未展开”处理）
            double  kiParticipationRate,//敲入参与率
            double maturityCoupon,        //保证票息/到期票息（美金口径）
            double protectionRatio,     //保护垫（0.50）
            double initialMarginRatio, //期初保证金（0.50）
            double marginInterestRate, //保证金利率（0.04）
            double amount, //金额
            bool isKnockedIn, //已敲入
            double[] spots,    //标的价格情景：若外部传入则直接使用，若为 null/空则默认按 0.60 ~ 1.40 均匀撒点。
            int scenarioCount, //标的价格情景数量，和spots 同时使用
            double r,   //无风险利率
            double q,   //分红率
            double v,   //波动率，v 的口径是“百分比的小数形式”；例如 25.43% 要传 0.2543，而不是 25.43。calc_vol 之前也会先 unwrap 成小数再进入 FDM。
            string greekType //计算主维度：PV,DELTA,GAMMA,VEGA, RHO,THETA
            , [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] double[] calcResult //返回结果
            );


        /// <summary>
        /// Returns the one solved value of the term selected by calcTarget that gives target_pv. It
        /// shares the first 26 parameters with the scenario call, so any change to one list must be
        /// made to the other too.
        /// </summary>
        [DllImport(cxxPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern double CalcPlatform_Infer(string market,                 //市场
            string startDate,              //生效日
            string valueDate,              //估值日
            BarrierType barrierType,       //方向
            double initialSpot,            //期初价
            string koObsDateStr,           // 敲出日集合；通常: 每月 + 最终敲出日
            double[]? koBarriers,          //敲出价格
            double[]? koCoupons,           //敲出票息（美金口径，如 0.14 表示 14%）
            double[]? koFractions,          //敲出年化因子（与中台一致）
            int activeKoObsCount,        //敲出保护期内月数
            double koPayoffParticipation,//敲出月付系数（X）
            double kiBarrier,           //敲入价格
            double kiStrike,            //敲入执行价（此版本继续沿用你当前最小模型）
            bool kiObsOnlyAtMaturity,    //敲入观察方式（此版本先按“结构体已保留、计算逻辑未展开”处理）
            double kiParticipationRate,//敲入参与率
            double maturityCoupon,        //保证票息/到期票息（美金口径）
            double protectionRatio,     //保护垫（0.50）
            double initialMarginRatio, //期初保证金（0.50）
            double marginInterestRate, //保证金利率（0.04）
            double amount, //金额
            bool isKnockedIn, //已敲入
            double[] spots,    //标的价格情景：若外部传入则直接使用，若为 null/空则默认按 0.60 ~ 1.40 均匀撒点。
            int scenarioCount, //标的价格情景数量，和spots 同时使用
            double r,   //无风险利率
            double q,   //分红率
            double v,    //波动率，v 的口径是“百分比的小数形式”；例如 25.43% 要传 0.2543，而不是 25.43。calc_vol 之前也会先 unwrap 成小数再进入 FDM。
            double target_pv //目标PV
            , bool nan_only //是否仅处理NaN值 true, else false
            , CalcTarget calcTarget //计算目标
            );

        /// <summary>
        /// These two use StdCall while the pricing calls use Cdecl. The convention must match each
        /// export, or on 32-bit builds the stack is left unbalanced.
        /// </summary>
        [DllImport(cxxPath, CallingConvention = CallingConvention.StdCall)]
        public static extern void CalcPlatform_SetCalendar(string market, string holidaysStr);

        [DllImport(cxxPath, CallingConvention = CallingConvention.StdCall)]
        public static extern double CalcPlatform_Test();
    }
}
