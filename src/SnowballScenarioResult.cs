namespace CxxCalcLib
{
    /// <summary>
    /// All fields default to 0, which cannot be told apart from a computed zero. Only the greeks
    /// named in greekType are set.
    /// </summary>
    public class SnowballScenarioResult
    {
        /// <summary>
        /// 现值
        /// </summary>
        public double PV { get; set; }

        /// <summary>
        /// Delta
        /// </summary>
        public double DELTA { get; set; }

        /// <summary>
        /// Gamma
        /// </summary>
        public double GAMMA { get; set; }

        /// <summary>
        /// Vega
        /// </summary>
        public double VEGA { get; set; }

        /// <summary>
        /// Rho
        /// </summary>
        public double RHO { get; set; }

        /// <summary>
        /// Theta
        /// </summary>
        public double THETA { get; set; }

    }
}
