using System;
using System.Security.Cryptography;
using System.Text;

namespace GrapeCity.Installers.EvteVexWebInstaller.Operations
{
    /// <summary>
    /// Protects the per-user UID record with the data protection API (current-user scope), as base64 text.
    /// </summary>
    internal static class CryptOps
    {
        internal static string Encrypt(string plain)
        {
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(plain), null, DataProtectionScope.CurrentUser));
        }

        internal static string Decrypt(string cipher)
        {
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(cipher), null, DataProtectionScope.CurrentUser));
        }
    }
}
