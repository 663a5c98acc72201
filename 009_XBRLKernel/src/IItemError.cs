/*
 * Error types implement this to carry the Item that failed.
 */
namespace XBRLKernel
{
    public interface IItemError
    {
        /// <summary>
        /// 报错的Item项
        /// </summary>
        Item Item { get; set; }
    }
}
