using System;

namespace ZenvoLia
{
    /// <summary>
    /// Provides constants and static methods for logarithmic, and other common mathematical functions. This object can not be instantiated in a script.
    /// </summary>
    [ScriptObjectClass("Math", "Provides constants and static methods for logarithmic, and other common mathematical functions. This object can not be instantiated in a script.")]
    public class ScriptMath : ScriptObject
    {
        #region Static

        /// <summary>
        /// One instance serves every call. Random objects created in quick succession can share a
        /// clock-based seed and repeat their values.
        /// </summary>
        private static Random _random = new Random();

        #endregion

        #region Private Constructors

        /// <summary>
        /// The private constructor leaves the static members as the only way in, which matches the
        /// note that scripts cannot create this object.
        /// </summary>
        private ScriptMath()
        {
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Returns the absolute value of a number.
        /// </summary>
        [ScriptObjectMethod("Absolute Value", "Returns the absolute value of a number.")]
        public static ScriptNumber Abs(ScriptNumber value)
        {
            return new ScriptNumber(Math.Abs((double)value));
        }

        /// <summary>
        /// Rounds a number to a specified precision.
        /// </summary>
        /// <param name="value">The number to be rounded.</param>
        /// <param name="digits">The number of significant decimal places (precision) in the return value.</param>
        [ScriptObjectMethod("Round", "Rounds a number to a specified precision.")]
        [ScriptObjectMethodParameter("digits", "The number of significant decimal places (precision) in the return value.")]
        [ScriptObjectMethodParameter("value", "The number to be rounded.")]
        public static ScriptNumber Round(ScriptNumber value, ScriptNumber digits)
        {
            // Math.Round sends midpoints to the even neighbour, so Round(2.5, 0) is 2 and
            // Round(3.5, 0) is 4. digits must be 0 to 15, otherwise ArgumentOutOfRangeException is
            // thrown.
            return new ScriptNumber(Math.Round((double)value, (int)digits));
        }

        /// <summary>
        /// Returns a number raised to the specified power.
        /// </summary>
        /// <param name="x">A number to be raised to a power.</param>
        /// <param name="power">A number specifying the power.</param>
        [ScriptObjectMethod("Power", "Returns a number raised to the specified power.")]
        [ScriptObjectMethodParameter("x", "A number to be raised to a power.")]
        [ScriptObjectMethodParameter("power", "A number specifying the power.")]
        public static ScriptNumber Pow(ScriptNumber x, ScriptNumber power)
        {
            // A negative base with a fractional power gives NaN, for example Pow(-8, 1/3).
            return new ScriptNumber(Math.Pow((double)x, (double)power));
        }

        /// <summary>
        /// Calculates the integral part of a specified number, that is, the number that remains after any fractional digits have been discarded.
        /// </summary>
        /// <param name="value">A number.</param>
        [ScriptObjectMethod("Truncate", "Calculates the integral part of a specified number, that is, the number that remains after any fractional digits have been discarded.")]
        [ScriptObjectMethodParameter("value", "A number.")]
        public static ScriptNumber Truncate(ScriptNumber value)
        {
            // Discards toward zero: -2.7 becomes -2, whereas Floor gives -3.
            return new ScriptNumber(Math.Truncate((double)value));
        }

        /// <summary>
        /// Returns a value indicating the sign on a number.
        /// </summary>
        /// <param name="value">A number.</param>
        [ScriptObjectMethod("Sign", "Returns a value indicating the sign on a number.")]
        [ScriptObjectMethodParameter("value", "A number.")]
        public static ScriptNumber Sign(ScriptNumber value)
        {
            // The result is -1, 0 or 1. Math.Sign throws ArithmeticException for NaN.
            return new ScriptNumber((double)Math.Sign((double)value));
        }

        /// <summary>
        /// Returns the largest number less than or equal to the specified number.
        /// </summary>
        /// <param name="value">A number.</param>
        [ScriptObjectMethod("Floor", "Returns the largest number less than or equal to the specified number.")]
        [ScriptObjectMethodParameter("value", "A number.")]
        public static ScriptNumber Floor(ScriptNumber value)
        {
            // Floor(-2.5) is -3 and Floor(2.5) is 2.
            return new ScriptNumber(Math.Floor((double)value));
        }

        /// <summary>
        /// Returns the smallest number greater than or equal to the specified number.
        /// </summary>
        /// <param name="value">A number.</param>
        [ScriptObjectMethod("Ceiling", "Returns the smallest number greater than or equal to the specified number.")]
        [ScriptObjectMethodParameter("value", "A number.")]
        public static ScriptNumber Ceiling(ScriptNumber value)
        {
            return new ScriptNumber(Math.Ceiling((double)value));
        }

        /// <summary>
        /// Returns e raised to the specified power.
        /// </summary>
        /// <param name="power">A number specifying the power.</param>
        [ScriptObjectMethod("E Power", "Returns e raised to the specified power.")]
        [ScriptObjectMethodParameter("power", "A number specifying the power.")]
        public static ScriptNumber Exp(ScriptNumber power)
        {
            return new ScriptNumber(Math.Exp((double)power));
        }

        /// <summary>
        /// Returns the smaller of two numbers.
        /// </summary>
        /// <param name="value1">The first of two numbers to compare.</param>
        /// <param name="value2">The second of two numbers to compare.</param>
        [ScriptObjectMethod("Minimum", "Returns the smaller of two numbers.")]
        [ScriptObjectMethodParameter("value1", "The first of two numbers to compare.")]
        [ScriptObjectMethodParameter("value2", "The second of two numbers to compare.")]
        public static ScriptNumber Min(ScriptNumber value1, ScriptNumber value2)
        {
            // If either argument is NaN, the result is NaN.
            return new ScriptNumber(Math.Min((double)value1, (double)value2));
        }

        /// <summary>
        /// Returns the larger of two numbers.
        /// </summary>
        /// <param name="value1">The first of two numbers to compare.</param>
        /// <param name="value2">The second of two numbers to compare.</param>
        [ScriptObjectMethod("Maximum", "Returns the larger of two numbers.")]
        [ScriptObjectMethodParameter("value1", "The first of two numbers to compare.")]
        [ScriptObjectMethodParameter("value2", "The second of two numbers to compare.")]
        public static ScriptNumber Max(ScriptNumber value1, ScriptNumber value2)
        {
            // If either argument is NaN, the result is NaN.
            return new ScriptNumber(Math.Max((double)value1, (double)value2));
        }

        /// <summary>
        /// Returns the base 10 logarithm of a specified number.
        /// </summary>
        /// <param name="value">A number whose logarithm is to be found.</param>
        [ScriptObjectMethod("Logarithm base 10", "Returns the base 10 logarithm of a specified number.")]
        [ScriptObjectMethodParameter("value", "A number whose logarithm is to be found.")]
        public static ScriptNumber Log10(ScriptNumber value)
        {
            // Zero gives negative infinity and negative values give NaN. Log10(1000) is 3.
            return new ScriptNumber(Math.Log10((double)value));
        }

        /// <summary>
        /// Returns the natural (base e) logarithm of a specified number.
        /// </summary>
        /// <param name="value">A number whose logarithm is to be found.</param>
        [ScriptObjectMethod("Logarithm", "Returns the natural (base e) logarithm of a specified number.")]
        [ScriptObjectMethodParameter("value", "A number whose logarithm is to be found.")]
        public static ScriptNumber Log(ScriptNumber value)
        {
            // Same edge cases as Log10; Log(E) is 1.
            return new ScriptNumber(Math.Log((double)value));
        }

        /// <summary>
        /// Returns the logarithm of a specified number in a specified base.
        /// </summary>
        /// <param name="value">A number whose logarithm is to be found.</param>
        /// <param name="newBase">The base of the logarithm.</param>
        [ScriptObjectMethod("Logarithm", "Returns the logarithm of a specified number in a specified base.")]
        [ScriptObjectMethodParameter("value", "A number whose logarithm is to be found.")]
        [ScriptObjectMethodParameter("newBase", "The base of the logarithm.")]
        public static ScriptNumber Log(ScriptNumber value, ScriptNumber newBase)
        {
            // Log(8, 2) is 3. A base of 1 or a negative base gives NaN.
            return new ScriptNumber(Math.Log((double)value, (double)newBase));
        }

        /// <summary>
        /// Represents the ratio of the circumferance of a circle to its diameter.
        /// </summary>
        [ScriptObjectProperty("PI", "Represents the ratio of the circumferance of a circle to its diameter.")]
        public static ScriptNumber PI
        {
            get
            {
                const double pi = Math.PI;
                return new ScriptNumber(pi);
            }
        }

        /// <summary>
        /// Represents the natural logarithmic base, specified by the constant, e.
        /// </summary>
        [ScriptObjectProperty("E", "Represents the natural logarithmic base, specified by the constant, e.")]
        public static ScriptNumber E
        {
            get
            {
                const double e = Math.E;
                return new ScriptNumber(e);
            }
        }

        /// <summary>
        /// Gets a random integer within a specified range.
        /// </summary>
        /// <param name="min">The inclusive lower bound of the random number returned.</param>
        /// <param name="max">The exclusive upper bound of the random number returned. max must be greater than or equal to min.</param>
        /// <returns>A 32-bit signed integer greater than or equal to minValue and less than maxValue; that is, the range of return values includes minValue but not maxValue. If minValue equals maxValue, minValue is returned.</returns>
        [ScriptObjectMethod("Get Random Integer", "Gets a random integer within a specified range.")]
        [ScriptObjectMethodParameter("min", "The inclusive lower bound of the random number returned.")]
        [ScriptObjectMethodParameter("max", "The exclusive upper bound of the random number returned. max must be greater than or equal to min.")]
        public static ScriptNumber GetRandomInteger(ScriptNumber min, ScriptNumber max)
        {
            // max is exclusive, so (1, 7) yields 1 to 6. Equal bounds return min, and a min
            // greater than max throws ArgumentOutOfRangeException.
            return new ScriptNumber((double)_random.Next((int)min, (int)max));
        }

        /// <summary>
        /// Gets a random real number greater than or equal to 0.0, and less than 1.0.
        /// </summary>
        [ScriptObjectMethod("Get Random Number", "Gets a random real number greater than or equal to 0.0, and less than 1.0.")]
        public static ScriptNumber GetRandomNumber()
        {
            return new ScriptNumber(_random.NextDouble());
        }

        /// <summary>
        /// Gets a value indicating if a number if odd.
        /// </summary>
        /// <param name="value">A number.</param>
        [ScriptObjectMethod("Is Odd Number", "Gets a value indicating if a number if odd.")]
        [ScriptObjectMethodParameter("value", "A number.")]
        public static ScriptBoolean IsOddNumber(ScriptNumber value)
        {
            double n = (double)value;
            // Any non-zero remainder counts as odd. -3 % 2 is -1, so negative odd numbers are
            // detected too.
            return new ScriptBoolean((n % 2.0) != 0.0);
        }

        /// <summary>
        /// Gets a value indicating if a number if even.
        /// </summary>
        /// <param name="value">A number.</param>
        [ScriptObjectMethod("Is Even Number", "Gets a value indicating if a number if even.")]
        [ScriptObjectMethodParameter("value", "A number.")]
        public static ScriptBoolean IsEvenNumber(ScriptNumber value)
        {
            double n = (double)value;
            // Only an exact zero remainder counts, so 4.5 is not even while -4 is.
            return new ScriptBoolean((n % 2.0) == 0.0);
        }

        /// <summary>
        /// Gets a value indicating if a number is a multple of another number.
        /// </summary>
        /// <param name="value">A number.</param>
        /// <param name="multiple">A number.</param>
        [ScriptObjectMethod("Is Number Multiple Of", "Gets a value indicating if a number is a multple of another number.")]
        [ScriptObjectMethodParameter("value", "A number.")]
        [ScriptObjectMethodParameter("multiple", "A number.")]
        public static ScriptBoolean IsNumberMultipleOf(ScriptNumber value, ScriptNumber multiple)
        {
            double n = (double)value;
            double m = (double)multiple;
            // This is a floating-point remainder: 7.5 is a multiple of 2.5, but 0.3 % 0.1 is not
            // exactly 0, so 0.3 is not reported as a multiple of 0.1. A multiple of 0 gives NaN
            // and therefore false.
            return new ScriptBoolean((n % m) == 0.0);
        }

        #endregion
    }
}
