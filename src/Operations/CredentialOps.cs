/*
 * Looks up a stored user name and password with advapi32's CredRead, trying the host with its port
 * before the bare host. The fields are copied out of the native CREDENTIAL block, and the block is
 * then released with CredFree.
 */
using System;
using System.Runtime.InteropServices;

namespace GrapeCity.Installers.EvteVexWebInstaller.Operations
{
    /// <summary>
    /// Reads a generic credential stored in the Windows credential manager.
    /// </summary>
    internal static class CredentialOps
    {
        private const int CRED_TYPE_GENERIC = 1;

        /// <summary>
        /// The field order and Unicode strings mirror the native CREDENTIAL layout, so
        /// PtrToStructure can read the block CredRead returns; moving a field would misread every
        /// field after it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct CREDENTIAL
        {
            public int Flags;
            public int Type;
            public string TargetName;
            public string Comment;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastWritten;
            public int CredentialBlobSize;
            public IntPtr CredentialBlob;
            public int Persist;
            public int AttributeCount;
            public IntPtr Attributes;
            public string TargetAlias;
            public string UserName;
        }

        [DllImport("advapi32.dll", EntryPoint = "CredReadW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredRead(string target, int type, int reservedFlag, out IntPtr credential);

        [DllImport("advapi32.dll")]
        private static extern void CredFree(IntPtr buffer);

        /// <summary>
        /// Looks up the credential stored for "host:port", then for "host".
        /// </summary>
        internal static bool GetCredential(string host, int port, out string user, out string password)
        {
            // Both outputs stay null whenever the method returns false.
            user = password = null;
            // For example, host "proxy" and port 8080 try "proxy:8080" first, then "proxy"; the
            // first match wins.
            foreach (var target in new[] { host + ":" + port, host })
            {
                IntPtr pointer;
                if (!CredRead(target, CRED_TYPE_GENERIC, 0, out pointer)) continue;
                try
                {
                    var credential = (CREDENTIAL)Marshal.PtrToStructure(pointer, typeof(CREDENTIAL));
                    user = credential.UserName;
                    // The blob size counts bytes, so halving it gives UTF-16 characters; an empty
                    // blob yields "" rather than null.
                    password = credential.CredentialBlobSize > 0 ? Marshal.PtrToStringUni(credential.CredentialBlob, credential.CredentialBlobSize / 2) : "";
                    return true;
                }
                finally
                {
                    // Runs on the return path too, after the strings have been copied into managed
                    // memory.
                    CredFree(pointer);
                }
            }
            return false;
        }
    }
}
