/*
 * Converts between full-width and half-width forms of printable ASCII characters by a fixed code
 * offset, with a separate rule for space; all other characters are left unchanged.
 */
namespace PRILATO.Common.Utils
{
    class DBC_SBC_Converter
    {
        // 全角转半角
        public static string ToDBC(string input)
        {
            if (string.IsNullOrEmpty(input))
                return input;
            char[] c = input.ToCharArray();
            for (int i = 0; i < c.Length; i++)
            {
                if (c[i] == 12288)
                {
                    c[i] = (char)32;
                    continue;
                }
                // Subtracts the offset 65248; for example, 65281 becomes 33 and 65374 becomes 126.
                if (c[i] > 65280 && c[i] < 65375)
                    c[i] = (char)(c[i] - 65248);
            }
            return new string(c);
        }

        // 半角转全角
        public static string ToSBC(string input)
        {
            char[] c = input.ToCharArray();
            for (int i = 0; i < c.Length; i++)
            {
                if (c[i] == 32)
                {
                    c[i] = (char)(12288);
                    continue;
                }
                // Adds the same offset in reverse, so 33 becomes 65281; 127 and above are left as
                // they are.
                if (c[i] > 32 && c[i] < 127)
                    c[i] = (char)(c[i] + 65248);
            }
            return new string(c);
        }
    }
}
