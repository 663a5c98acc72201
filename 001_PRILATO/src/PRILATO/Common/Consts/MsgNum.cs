/*
 * Declares the internal class MsgNum in the constants namespace; it has no members and holds no
 * state.
 */
namespace PRILATO.Common.Consts
{
    class MsgNum
    {

    }
}
