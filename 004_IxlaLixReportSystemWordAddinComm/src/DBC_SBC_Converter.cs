namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>Full-width (SBC) and half-width (DBC) characters.</summary>
    public static class DBC_SBC_Converter
    {
        /// <summary>Full-width letters, digits, signs and the ideographic space become half-width.</summary>
        public static string ToDBC(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }
            char[] c = input.ToCharArray();
            for (int i = 0; i < c.Length; i++)
            {
                if (c[i] == '\u3000')
                {
                    c[i] = ' ';
                }
                else if (c[i] > '\uFF00' && c[i] < '\uFF5F')
                {
                    c[i] = (char)(c[i] - 0xFEE0);
                }
            }
            return new string(c);
        }
    }
}
