/*
 * Mapping node of kind Placeholder, which adds a title and a LockContent flag to the base node.
 */
namespace PRILATO.Common.XbrlMapping
{
    internal class Placeholder : MappingElementBase
    {
        public bool LockContent { get; set; }
        public string Title { get; set; }

        public override MappingElementType ElementType
        {
            get { return MappingElementType.Placeholder; }
        }
    }
}
