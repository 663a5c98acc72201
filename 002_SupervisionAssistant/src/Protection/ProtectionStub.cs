/*
 * Declares an internal class whose Initialize method, instance constructor and static constructor
 * all have empty bodies and are marked NoInlining, so each call is kept as a call.
 */
namespace Protection
{
    using System.Security.Cryptography;

    internal class ProtectionStub
    {

        static bool initialized = false;

        /// <summary>
        /// NoInlining stops the JIT from folding this empty method into its callers.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static internal void Initialize()
        {
        } [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ProtectionStub()
        {
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static ProtectionStub()
        {
}
    }
}
