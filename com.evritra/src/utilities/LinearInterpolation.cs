/*
 * Declares only a public X/Y pair of doubles inside an otherwise empty class.
 */
namespace com.evritra.utilities
{
    public class LinearInterpolation
    {
        public LinearInterpolation()
        {
        }

        public struct Point
        {
            public double X;
            public double Y;
        }
    }
}
