/*
 * Carries one formatting setting, a leading-zero count that is 0 by default and fixed once
 * constructed.
 */
namespace MultiValue
{
    public class MVValueFormatOptions
    {
        public readonly int leadingZeros;

        public MVValueFormatOptions()
        {
            this.leadingZeros = 0;
        }

        public MVValueFormatOptions(int leadingZeros)
        {
            this.leadingZeros = leadingZeros;
        }

        /// <summary>
        /// This overload compares by that count alone; object.Equals is not overridden here.
        /// </summary>
        public bool Equals(MVValueFormatOptions opts)
        {
            return (this.leadingZeros == opts.leadingZeros);
        }
    }
}
