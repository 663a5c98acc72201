// Stand-in for the add-in's string cipher: the shipped build kept some strings (registry paths, a web
// address) encrypted and decrypted them at run time with a key that is not part of this build. Like
// the obfuscator stand-in, it decodes nothing and returns no text: every call throws.
using System;

namespace GarteLix.Addin
{
    internal static class StringCipher
    {
        public static string Decrypt(string cipherText) =>
            throw new NotSupportedException("The add-in's string cipher is not part of this build; hidden strings are not decoded.");
    }
}
