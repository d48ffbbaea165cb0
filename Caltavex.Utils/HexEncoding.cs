using System;
using System.Text;

namespace Caltavex.Utils
{
    /// <summary>Hexadecimal text to bytes and back.</summary>
    public static class HexEncoding
    {
        /// <summary>The bytes written as hexadecimal digit pairs, "0A1B" giving {0x0A, 0x1B}.</summary>
        public static byte[] GetBytes(string hex)
        {
            if (hex.Length % 2 != 0)
            {
                throw new FormatException("A hexadecimal byte string has an even number of digits");
            }
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = (byte)(HexToDecimal(hex[2 * i]) * 16 + HexToDecimal(hex[2 * i + 1]));
            }
            return bytes;
        }

        /// <summary>The value of one hexadecimal digit, of either case.</summary>
        public static int HexToDecimal(char digit)
        {
            if (digit >= '0' && digit <= '9')
            {
                return digit - '0';
            }
            if (digit >= 'A' && digit <= 'F')
            {
                return digit - 'A' + 10;
            }
            if (digit >= 'a' && digit <= 'f')
            {
                return digit - 'a' + 10;
            }
            throw new FormatException(string.Format("'{0}' is not a hexadecimal digit", digit));
        }

        /// <summary>Each byte as two upper-case digits.</summary>
        public static string ToString(byte[] bytes)
        {
            return ToString(bytes, "X2");
        }

        /// <summary>Each byte written with the numeric format given ("X" writes no leading zero).</summary>
        public static string ToString(byte[] bytes, string format)
        {
            StringBuilder text = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
            {
                text.Append(b.ToString(format));
            }
            return text.ToString();
        }
    }
}
