/*
 * Error types implement this to carry the Tuple that failed.
 */
using System;

namespace XBRLKernel
{
    public interface ITupleError
    {
        /// <summary>
        /// 报错的Tuple项
        /// </summary>
        Tuple Tuple { get; set; }
    }
}
