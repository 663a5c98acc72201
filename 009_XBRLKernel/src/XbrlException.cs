using System;

namespace XBRLKernel
{
    /// <summary>
    /// Thrown when an XBRL document breaks a rule the library relies on while reading it.
    /// </summary>
    public class XbrlException : Exception
    {
        public XbrlException(string message)
            : base(message)
        {
        }
    }
}
