using System;

namespace Calteto.EvviRio.IO
{
    /// <summary>
    /// Converts between a record number and the three character suffix of the
    /// books (manbooks.smt record, manlock.smt record and data file extension):
    /// digits then letters, zero padded, upper case out and either case in.
    /// </summary>
    public sealed class Base36
    {
        private const string DIGITS = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private const int SUFFIX_LENGTH = 3;

        private Base36()
        {
        }

        public static string ToBase36(int Value)
        {
            string Result = string.Empty;
            do
            {
                Result = DIGITS[Value % 36] + Result;
                Value /= 36;
            } while (Value > 0);
            return Result.PadLeft(SUFFIX_LENGTH, '0');
        }

        public static int FromBase36(string Value)
        {
            int Result = 0;
            foreach (char Digit in Value.Trim().ToUpper())
            {
                int DigitValue = DIGITS.IndexOf(Digit);
                if (DigitValue < 0)
                {
                    throw new FormatException(string.Format("'{0}' is not a base 36 number.", Value));
                }
                Result = Result * 36 + DigitValue;
            }
            return Result;
        }
    }
}
