/*
 * Converts between full-width and half-width forms of printable ASCII by the fixed offset 65248,
 * and maps the ideographic space 12288 to and from the ASCII space 32.
 */
namespace PRILATO.Common.Utils
{
    class DBC_SBC_Converter
    {
        // 全角转半角：
        public static string ToDBC(string input)
        {
            if (string.IsNullOrEmpty(input)) return input;

            char[] c = input.ToCharArray();
            for (int i = 0; i < c.Length; i++)
            {
                if (c[i] == 12288)
                {
                    c[i] = (char)32;
                    continue;
                }
                // Full-width 65281 through 65374 map to 33 ('!') through 126 ('~'), for example
                // 65313 becomes 65 ('A').
                if (c[i] > 65280 && c[i] < 65375)
                    c[i] = (char)(c[i] - 65248);
            }
            return new string(c);
        }

        // 半角转全角：
        public static string ToSBC(string input)
        {
            // Unlike ToDBC there is no null check here, so a null input throws on ToCharArray.
            char[] c = input.ToCharArray();
            for (int i = 0; i < c.Length; i++)
            {
                if (c[i] == 32)
                {
                    c[i] = (char)12288;
                    continue;
                }
                if (c[i] > 32 && c[i] < 127)
                    c[i] = (char)(c[i] + 65248);
            }
            return new string(c);
        }
    }
}
