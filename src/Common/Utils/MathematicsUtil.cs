/*
 * Stateless float conversions: lengths divide by the metres-per-unit constant, areas divide by
 * that constant squared, and the centimetre forms multiply by 100 or 10000.
 */
namespace DordaTra.Common.Utils
{
    /// <summary>
    /// Unit conversions from metres and square metres (1 ft = 0.3048 m, 1 in = 0.0254 m).
    /// </summary>
    public static class MathematicsUtil
    {
        private const float METER_PER_FOOT = 0.3048f;
        private const float METER_PER_INCH = 0.0254f;

        public static float Meter2Centimeter(float meter) => meter * 100f;

        public static float Meter2Feet(float meter) => meter / METER_PER_FOOT;

        public static float Meter2Inch(float meter) => meter / METER_PER_INCH;

        public static float SquareMeter2SquareCentimeter(float squareMeter) => squareMeter * 10000f;

        /// <summary>
        /// The divisor is 0.3048 × 0.3048 = 0.09290304, so 1 square metre gives about 10.76 square
        /// feet.
        /// </summary>
        public static float SquareMeter2SquareFeet(float squareMeter) => squareMeter / (METER_PER_FOOT * METER_PER_FOOT);

        public static float SquareMeter2SquareInch(float squareMeter) => squareMeter / (METER_PER_INCH * METER_PER_INCH);
    }
}
