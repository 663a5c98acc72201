/*
 * Error types implement this to carry the Unit that failed.
 */
namespace XBRLKernel
{
    public interface IUnitError
    {
        /// <summary>
        /// 报错的Unit单位对象
        /// </summary>
        Unit Unit { get; set; }
    }
}
