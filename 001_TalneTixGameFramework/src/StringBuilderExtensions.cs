using System;
using System.Text;

namespace TalneTix.GameFramework
{
    public static class StringBuilderExtensions
    {
        readonly static private char[] ms_digits = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };
        private static readonly uint ms_default_decimal_places = 5;
        private static readonly char ms_default_pad_char = '0';

        /// <summary>
        /// Base routine for Concat() implementations for unsigned integral types (unit specific ulong/uint/ushort/byte etc.).
        /// </summary>
        /// <param name="string_builder">StringBuilder consumed by 'appending' integer string.</param>
        /// <param name="uint_val">Unsigned integer value as unsigned 32 bit integer, representing all unit (byte/ushort/uint) variants.</param>
        /// <param name="pad_amount">Minimum 'padding' of resulting string</param>
        /// <param name="pad_char">Pad character, usually '0' or ' '</param>
        /// <param name="base_val">Numerical base of value, i.e. 10 = decimal, 16 = hexadecimal, 8 = octal.</param>
        public static StringBuilder Concat(this StringBuilder string_builder, uint uint_val, uint pad_amount, char pad_char, uint base_val)
        {
#if DEBUG
            // algo only supports up to base 16
            if (16 < base_val)
		    {
		        throw new System.ArgumentException("base_val must be in the range [0, 16]", "base_val");
		    }
#endif

            /// find integral length (i.e. character count of string 'representation' of value)
            uint digit_count = 0;
            uint temp_val = uint_val;
            do
            {
                temp_val /= base_val;
                digit_count++;
            } while (temp_val > 0);

            /// Since this function handles all unsigned types, we must pad ourselves if 'pad_amount' > length of string.
            string_builder.Append(pad_char, (int)Math.Max(pad_amount, digit_count));

            var insert_pos = string_builder.Length;

            /// place numerical string fragmens into the string or string_builder.
            while (digit_count > 0)
            {
                insert_pos--;

                string_builder[insert_pos] = ms_digits[uint_val % base_val];

                uint_val /= base_val;
                digit_count--;
            }
            return string_builder;
        }

        /// <summary>
        /// Concatenates the provided string_builder with the string representation of the provided uint value.
        /// </summary>
        /// <remarks>Complexity: O(N+C) where N matches the number of digits written and C is a small constant.</remarks>
        /// <param name="string_builder">StringBuilder that is target of this concatenation operation.</param>
        /// <param name="uint_val">uint value to write to StringBuilder target.</param>
        /// <returns>The provided 'string_builder.'</returns>
        public static StringBuilder Concat(this StringBuilder string_builder, uint uint_val)
        {
            Concat(string_builder, uint_val, 0, ms_default_pad_char, 10U);
            return string_builder;
        }

        /// <summary>
        /// Concatenates the provided string_builder with the string representation of the provided uint value.
        /// Pads result up to the provided 'pad_amount' using leading zeros.
        /// </summary>
        /// <remarks>Complexity: O(N+C) where N matches the number of digits written and C is a small constant.</remarks>
        /// <param name="string_builder">StringBuilder that is target of this concatenation operation.</param>
        /// <param name="uint_val">uint value to write to StringBuilder target.</param>
        /// <param name="pad_amount">Minimum padding of result (may be less than 0 for no padding).</param>
        /// <returns>The provided 'string_builder.'</returns>
        public static StringBuilder Concat(this StringBuilder string_builder, uint uint_val, uint pad_amount)
        {
            Concat(string_builder, uint_val, pad_amount, ms_default_pad_char, 10);
            return string_builder;
        }

        /// <summary>
        /// Concatenates the provided string_builder with the string representation of the provided uint value.
        /// Pads result up to the provided 'pad_amount' using leading zeros.
        /// </summary>
        /// <remarks>Complexity: O(N+C) where N matches the number of digits written and C is a small constant.</remarks>
        /// <param name="string_builder">StringBuilder that is target of this concatenation operation.</param>
        /// <param name="uint_val">uint value to write to StringBuilder target.</param>
        /// <param name="pad_amount">Minimum padding of result (may be less than 0 for no padding).</param>
        /// <param name="pad_char">Pad character, usually '0' or ' '</param>
        /// <returns>The provided 'string_builder.'</returns>
        public static StringBuilder Concat(this StringBuilder string_builder, uint uint_val, uint pad_amount, char pad_char)
        {
            Concat(string_builder, uint_val, pad_amount, pad_char, 10);
            return string_builder;
        }

        public static StringBuilder Concat(this StringBuilder string_builder, int int_val, uint pad_amount, char pad_char, uint base_val)
        {

            if (0 > int_val)
            {
                string_builder.Append('-');
                uint uint_val = (uint)(-1 - int_val) + 1;
                Concat(string_builder, uint_val, pad_amount, pad_char, base_val);
            }
            else
            {
                Concat(string_builder, (uint)int_val, pad_amount, pad_char, base_val);
            }

            return string_builder;
        }

        /// <summary>
        /// Concatenates the provided string_builder with the string representation of the provided signed integer value.
        /// </summary>
        /// <remarks>Complexity: O(N+C) where N matches the number of digits written and C is a small constant.</remarks>
        /// <param name="string_builder">StringBuilder that is target of this concatenation operation.</param>
        /// <param name="int_val">integer value to write to StringBuilder target.</param>
        /// <returns>The provided 'string_builder.'</returns>
        public static StringBuilder Concat(this StringBuilder string_builder, int int_val)
        {
            Concat(string_builder, int_val, 0, ms_default_pad_char, 10);
            return string_builder;
        }

        /// <summary>
        /// Concatenates the provided string_builder with the string representation of the provided signed integer value.
        /// Pads result up to the provided 'pad_amount' using leading zeros.
        /// </summary>
        /// <remarks>Complexity: O(N+C) where N matches the number of digits written and C is a small constant.</remarks>
        /// <param name="string_builder">StringBuilder that is target of this concatenation operation.</param>
        /// <param name="int_val">integer value to write to StringBuilder target.</param>
        /// <param name="pad_amount">Minimum padding of result number (may be &lt; 0 for no padding).</param>
        /// <returns>The provided 'string_builder.'</returns>
        public static StringBuilder Concat(this StringBuilder string_builder, int int_val, uint pad_amount)
        {
            Concat(string_builder, int_val, pad_amount, ms_default_pad_char, 10);
            return string_builder;
        }

        /// <summary>
        /// Concatenates the provided string_builder with the string representation of the provided signed integer value.
        /// Pads result up to the provided 'pad_amount' using leading 'pad_char' characters (ex. 0,0,0,1,2 ... or   1,2).
        /// </summary>
        /// <remarks>Complexity: O(N+C) where N matches the number of digits written and C is a small constant.</remarks>
        /// <param name="string_builder">StringBuilder that is target of this concatenation operation.</param>
        /// <param name="int_val">integer value to write to StringBuilder target.</param>
        /// <param name="pad_amount">Minimum padding of result number (may be &lt; 0 for no padding).</param>
        /// <param name="pad_char">Pad character, usually '0' or ' '</param>
        /// <returns>The provided 'string_builder.'</returns>
        public static StringBuilder Concat(this StringBuilder string_builder, int int_val, uint pad_amount, char pad_char)
        {
            Concat(string_builder, int_val, pad_amount, pad_char, 10);
            return string_builder;
        }

        /// <summary>
        /// Concatenates the provided string_builder with the string representation of the provided signed floating value.
        /// </summary>
        /// <remarks>Complexity: O(N+C) where N matches the number of digits written and C is a small constant.</remarks>
        /// <param name="string_builder">StringBuilder that is target of this concatenation operation.</param>
        /// <param name="float_val">float value to write to StringBuilder target.</param>
        public static StringBuilder Concat(this StringBuilder string_builder, float float_val, uint decimal_places, uint pad_amount, char pad_char)
        {
            if (0 == decimal_places)
            {
                var rounded_int = (int)(float_val >= 0.0f ? float_val + 0.5f : float_val - 0.5f);
                Concat(string_builder, rounded_int, pad_amount, pad_char);
            }
            else
            {
                float_val = (float)Math.Round(float_val, (int)decimal_places, MidpointRounding.AwayFromZero);
                var int_part = (int)float_val;

                if (float_val < 0.0f && int_part == 0)
                {
                    string_builder.Append('-');
                }

                Concat(string_builder, int_part, pad_amount, pad_char);

                string_builder.Append('.');

                var float_part = Math.Abs(float_val - int_part);
                uint fraction_digits = decimal_places;

                do
                {
                    float_part *= 10;
                    decimal_places--;

                } while (0 < decimal_places);

                float_part += 0.5f;
                Concat(string_builder, (uint)float_part, fraction_digits, '0');
            }

            return string_builder;
        }

        /// <summary>
        /// Concatenates the provided string_builder with the string representation of the provided float value.
        /// </summary>
        /// <remarks>  
        /// * Result will have exactly 5 digits after decimal.  
        /// * Does not pad the final result.
        /// Complexity: O(N+C) where N matches the number of digits written and C is a small constant.
        /// </remarks>
        /// <param name="string_builder">StringBuilder that is target of this concatenation operation.</param>
        /// <param name="float_val">float value to write to StringBuilder target.</param>
        public static StringBuilder Concat(this StringBuilder string_builder, float float_val)
        {
            Concat(string_builder, float_val, ms_default_decimal_places, 0, ms_default_pad_char);
            return string_builder;
        }

        /// <summary>
        /// Concatenates the provided string_builder with the string representation of the provided float value.
        /// </summary>
        /// <remarks>  
        /// * Does not pad the final result.
        /// Complexity: O(N+C) where N matches the number of digits written and C is a small constant.
        /// </remarks>
        /// <param name="string_builder">StringBuilder that is target of this concatenation operation.</param>
        /// <param name="float_val">float value to write to StringBuilder target.</param>
        /// <param name="decimal_places">Total number of digits output after the decimal point (must be &gt;= 0).</param>
        public static StringBuilder Concat(this StringBuilder string_builder, float float_val, uint decimal_places)
        {
            Concat(string_builder, float_val, decimal_places, 0, ms_default_pad_char);
            return string_builder;
        }

        /// <summary>
        /// Concatenates the provided string_builder with the string representation of the provided float value.
        /// </summary>
        /// <remarks>  
        /// * Result will have exactly 5 digits after decimal.
        /// Complexity: O(N+C) where N matches the number of digits written and C is a small constant.
        /// </remarks>
        /// <param name="string_builder">StringBuilder that is target of this concatenation operation.</param>
        /// <param name="float_val">float value to write to StringBuilder target.</param>
        /// <param name="pad_amount">Minimum padding of integral part of the result number (may be less than 0 for no padding).</param>
        public static StringBuilder Concat(this StringBuilder string_builder, float float_val, uint decimal_places, uint pad_amount)
        {
            Concat(string_builder, float_val, decimal_places, pad_amount, ms_default_pad_char);
            return string_builder;
        }
    }
}
