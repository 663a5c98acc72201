using System.Text;

namespace GarteLix
{
    /// <summary>
    /// 汉字转拼音首字母：each Chinese character becomes the initial of its pinyin (by its GB2312 code),
    /// other characters stay as they are. "平安银行" gives "PAYH".
    /// </summary>
    public static class EcanConvertToCh
    {
        // First GB2312 code (area*256+position) of each initial, for the level-1 characters.
        static readonly int[] starts = { 0xB0A1, 0xB0C5, 0xB2C1, 0xB4EE, 0xB6EA, 0xB7A2, 0xB8C1, 0xB9FE, 0xBBF7, 0xBFA6, 0xC0AC,
            0xC2E8, 0xC4C3, 0xC5B6, 0xC5BE, 0xC6DA, 0xC8BB, 0xC8F6, 0xCBFA, 0xCDDA, 0xCEF4, 0xD1B9, 0xD4D1, 0xD7FA };
        const string initials = "ABCDEFGHJKLMNOPQRSTWXYZ";

        public static string convertCh(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text ?? "";
            Encoding gb2312 = Encoding.GetEncoding(936);
            var sb = new StringBuilder();
            foreach (char c in text)
            {
                if (c < 0x80)
                {
                    sb.Append(c);
                    continue;
                }
                byte[] bytes = gb2312.GetBytes(c.ToString());
                int code = bytes.Length == 2 ? bytes[0] * 256 + bytes[1] : 0;
                char initial = c;
                for (int i = 0; i < initials.Length; i++)
                {
                    if (code >= starts[i] && code < starts[i + 1])
                    {
                        initial = initials[i];
                        break;
                    }
                }
                sb.Append(initial);
            }
            return sb.ToString();
        }
    }
}
