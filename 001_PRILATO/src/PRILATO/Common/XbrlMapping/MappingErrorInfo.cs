/*
 * Describes one mapping error: the element it concerns, its error type, a message, and a list of
 * missing LinkTo names.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace PRILATO.Common.XbrlMapping
{
    internal class MappingErrorInfo
    {
        public MappingElementBase MappingEle { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public MappingErrorType Type { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Link names reported as missing; null unless a caller assigns a list.
        /// </summary>
        public List<string> MissingLinkTo { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public string ErrorMsg { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }
}
