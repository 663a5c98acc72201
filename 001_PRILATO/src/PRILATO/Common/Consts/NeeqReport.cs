/*
 * Declares the internal class NeeqReport in the constants namespace; it has no members and holds
 * no state.
 */
namespace PRILATO.Common.Consts
{
    class NeeqReport
    {
    }
}
