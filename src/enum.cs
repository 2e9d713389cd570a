namespace CxxCalcLib
{
    /// <summary>
    /// These numeric values are what is passed to the engine, so they must match its codes and must
    /// not be renumbered.
    /// </summary>
    public enum BarrierType
    {
        UP_OUT = 1,
        UP_IN = 2,
        DOWN_OUT = 3,
        DOWN_IN = 4,
        UP_OUT_DOWN_IN = 5,
        UP_IN_DOWN_OUT = 6
    }

    /// <summary>
    /// Values are passed to the engine as the code for the term to solve for; keep the numbering
    /// fixed.
    /// </summary>
    public enum CalcTarget
    {
        COUPON=1, //票息
        KO_COUPON=2, //敲出票息
        MATURITY_COUPON=3, //保证票息
        KI_COUPON=4, //敲入票息
        KI_BARRIER=5, //敲入价格
        KO_BARRIER=6, //敲出价格
        KI_STRIKE=7, //敲入执行价
        VOLATILITY=8, //波动率
        RISK_FREE_RATE=9, //无风险利率
        DIVIDEND_YIELD=10 //分红率
    }
}
