// Stand-in for the obfuscator runtimes that the shipped builds carried. The code calls them to get
// back strings it hid from readers; this stand-in declares the called members only, decodes
// nothing and returns no text: every call throws NotSupportedException.
using System;

internal static class ObfuscatorStandIn
{
    internal static Exception NotAvailable() =>
        new NotSupportedException("The obfuscator runtime is not part of this build; hidden strings are not decoded.");
}

namespace e5d1OZESgxkHKTAiuF
{
    public static class eqqrt5LE3cVaS2s6Kr
    {
        public static string e8Z2cyNK3(int id) => throw ObfuscatorStandIn.NotAvailable();
    }
}

public static class a5f8b90768d649e58a03cf6e69a7c1c0
{
    public static string aa99758a80f449a987c620e9aa0694ee() => throw ObfuscatorStandIn.NotAvailable();
}

namespace eIQAJ3BrGWBNhiB9AM
{
    public static class edJcH9OrQ64WNrbZRf
    {
        public static void hFSOIM8zUGqKQ() => throw ObfuscatorStandIn.NotAvailable();
    }
}
