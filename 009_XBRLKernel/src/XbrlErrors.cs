/*
 * Defines the error records reported about an XBRL instance. The abstract base supplies the
 * message text, and each concrete class adds the object the error refers to: a context, a unit, an
 * item or a tuple. The marker interfaces IContextError, IUnitError, IItemError and ITupleError
 * group the classes by that target. ItemOccursError also carries the SequenceElement whose
 * occurrence limits apply to the tuple.
 */
namespace XBRLKernel
{
    public abstract class XbrlErrorBase
    {
        public string ErrorMessage { get; set; }
    }

    public class ContextDefinitionError : XbrlErrorBase, IContextError
    {
        public Context Context { get; set; }
    }

    public class ContextDefinitionWithNoReferenceError : XbrlErrorBase, IContextError
    {
        public Context Context { get; set; }
    }

    public class UnitDefinitionWithNoReferenceError : XbrlErrorBase, IUnitError
    {
        public Unit Unit { get; set; }
    }

    public class ContextReferenceError : XbrlErrorBase, IItemError
    {
        public Item Item { get; set; }
    }

    public class UnitReferenceError : XbrlErrorBase, IItemError
    {
        public Item Item { get; set; }
    }

    public class PrecisionOrDecimalsError : XbrlErrorBase, IItemError
    {
        public Item Item { get; set; }
    }

    public class InvalidItemValueError : XbrlErrorBase, IItemError
    {
        public Item Item { get; set; }
    }

    public class AbstractElementInstantiatedError : XbrlErrorBase, IItemError
    {
        public Item Item { get; set; }
    }

    public class ItemSequenceError : XbrlErrorBase, ITupleError
    {
        public Tuple Tuple { get; set; }
    }

    public class ItemOccursError : XbrlErrorBase, ITupleError
    {
        public Tuple Tuple { get; set; }
        public SequenceElement Seq { get; set; }
    }
}
