/*
 * A mapping element that reports MappingElementType.CustomContext as its type and carries a
 * ContextRef and a Title.
 */
namespace PRILATO.Common.XbrlMapping
{
	internal class CustomContext : MappingElementBase
	{
		public string ContextRef { get; set; }

		public override MappingElementType ElementType
		{
			get
			{
				return MappingElementType.CustomContext;
			}
		}

		public string Title { get; set; }
	}
}
