/*
 * Declares the internal class ProductInfos in the constants namespace; it has no members and holds
 * no state.
 */
namespace PRILATO.Common.Consts
{
    class ProductInfos
    {
    }
}
