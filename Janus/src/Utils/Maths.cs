namespace Janus.Utils
{
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class Maths
    {
        /// <summary>
        /// Maps value linearly from inMin..inMax onto outMin..outMax, without clamping.
        /// </summary>
        public static double Scale(double value, double inMin, double inMax, double outMin, double outMax)
        {
            return outMin + (value - inMin) * (outMax - outMin) / (inMax - inMin);
        }
    }
}
