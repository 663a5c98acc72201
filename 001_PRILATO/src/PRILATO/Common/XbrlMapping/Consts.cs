/*
 * An empty internal Consts class in the XbrlMapping namespace, declaring no members.
 */
namespace PRILATO.Common.XbrlMapping
{
	internal class Consts
	{
	}
}
