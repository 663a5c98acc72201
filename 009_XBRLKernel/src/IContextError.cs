/*
 * Error types implement this to carry the Context that failed.
 */
namespace XBRLKernel
{
    public interface IContextError
    {
        /// <summary>
        /// 报错的context对象
        /// </summary>
        Context Context { get; set; }
    }
}
