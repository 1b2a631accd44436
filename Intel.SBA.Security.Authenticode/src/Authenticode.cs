using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Intel.SBA.Security.Authenticode
{
    public class Authenticode
    {
        /// <summary>
        /// Thumbprints of the publisher's code signing root certificates used in the past,
        /// so if a file is signed with the same thumbprint, the file can be taken as a
        /// genuine file of the publisher.
        /// </summary>
        public static readonly string IntelHash = "F19B68BEB4ACB3F92AFD1008F2456FBC28FCC49C";

        public static readonly string IntelSmartConnectHash = "5CC4A7D43138BF8FC86CA9107E9753B0228EBDD6";

        public static readonly string IntelConnectCenterHash = "4AB584BBF4C1A1E6DE0CF085583E8EC8EF4C36C7";

        /// <summary>
        /// This list is used as a whitelist for signed catalog elements.
        /// </summary>
        public static readonly List<string> IntelSigningThumbs = new List<string>()
        {
            //code signing root CA
            "924B357FC7B9D8C9D26E41D4AF4DC6C4BABE90E5",
            //code signing intermediate CA
            "7ea2490df8ea1f80134498caf93dde770c4e195a", 
            //internal code signing intermediate CA
            "76f80159162c1ad5aaf043213a03dc463a4e4b26"
        };

        /// <summary>
        /// Handles native method and structure definitions. Found at
        /// http://msdn.microsoft.com/en-us/library/windows/desktop/aa382384(v=vs.85).aspx
        /// </summary>
        #region Native Methods

        private static Guid
            WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("{00aac56b-cd44-11d0-8cc2-00c04fc295ee}");

        /// <summary>
        /// Checks for revocation of certificates in the chain.
        /// </summary>
        private const uint WTD_REVOCATION_CHECK_CHAIN = 64;

        /// <summary>
        /// Data from the pwszURLReference member of the WINTRUST_DATA structure should be retrieved only from the cache. 
        /// Use only for client authentication.
        /// </summary>
        private const uint WTD_CACHE_ONLY_URL_RETRIEVAL = 4096;

        /// <summary>
        /// Verifies the publisher's signature on a file.
        /// </summary>
        private const uint WTD_STATEACTION_IGNORE = 0;

        /// <summary>
        /// Does not display any user interface. If the algorithm for the Authenticode provider can check file revocation
        /// and if the check takes longer than 5 to 7 seconds, WinVerifyTrust assumes that the file is not revoked to allow 
        /// faster completion of its check. If this seems to be a problem for your client, then choose the WTD_REVOKE_WHOLECHAIN 
        /// member to check the file status on each load.
        /// </summary>
        private const uint WTD_UI_NONE = 2;

        /// <summary>
        /// The file is being verified for a process to be launched.
        /// </summary>
        private const uint WTD_UICONTEXT_EXECUTE = 0;

        /// <summary>
        /// The file is a Win32 file that is identified by the pszFilePath member of the WINTRUST_FILE_INFO structure.
        /// </summary>
        private const uint WTD_CHOICE_FILE = 1;

        /// <summary>
        /// Uses no revocation checking - the best choice for most clients, because checking the status of a file when it is loaded can use up system resources to perform revocation checking.
        /// </summary>
        private const uint WTD_REVOKE_NONE = 0;

        /// <summary>
        /// Check the entire chain for revocation - best choice for very high security applications running in a secure environment - 
        /// because checking the status of a file when it is loaded can use up system resources to perform revocation checking.
        /// </summary>
        private const uint WTD_REVOKE_WHOLECHAIN = 1;

        /// <summary>
        /// The WINTRUST_DATA structure passes information between the caller and the trust provider. The caller initializes
        /// the structure, and the trust provider can receive, modify, and act on the data in the structure. 
        /// http://msdn.microsoft.com/en-us/library/windows/desktop/aa381415(v=vs.85).aspx
        /// </summary>
        private struct WINTRUST_DATA : IDisposable
        {
            public uint CbStruct;
            public IntPtr PPolicyCallbackData;
            public IntPtr PSipClientData;
            public uint DwUiChoice;
            public uint FdwRevocationChecks;
            public uint DwUnionChoice;
            public IntPtr PFile;
            public uint DwStateAction;
            public IntPtr HWvtStateData;
            public IntPtr PwszUrlReference;
            public uint DwProvFlags;
            public uint DwUiContext;

            public void Dispose()
            {
                // Only the file variant owns PFile; other union choices leave nothing for this
                // method to free.
                if (WTD_CHOICE_FILE == DwUnionChoice)
                {
                    // Reads the native copy back so its own allocations can be released before the
                    // block itself is freed.
                    WINTRUST_FILE_INFO info = (WINTRUST_FILE_INFO)Marshal.PtrToStructure(PFile, typeof(WINTRUST_FILE_INFO));
                    info.Dispose();
                    Marshal.DestroyStructure(PFile, typeof(WINTRUST_FILE_INFO));
                    Marshal.FreeHGlobal(PFile);
                }
            }
        }

        /// <summary>
        /// The WINTRUST_FILE_INFO structure is passed as a member of the WINTRUST_DATA structure. One of these structures
        /// should be supplied for verifying a file that is identified by its file name.
        /// http://msdn.microsoft.com/en-us/library/windows/desktop/aa381416(v=vs.85).aspx
        /// </summary>
        private struct WINTRUST_FILE_INFO : IDisposable
        {
            public uint CbStruct;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string PcwszFilePath;
            public IntPtr HFile;
            public IntPtr PgKnownSubject;

            public void Dispose()
            {
                if (IntPtr.Zero != PgKnownSubject)
                {
                    Marshal.DestroyStructure(PgKnownSubject, typeof(Guid));
                    Marshal.FreeHGlobal(PgKnownSubject);
                }
            }
        } // WINTRUST_FILE_INFO

        private static class NativeMethods
        {
            [DllImport("Wintrust.dll", CharSet = CharSet.Auto, SetLastError = true)]
            internal static extern uint WinVerifyTrust(
                IntPtr hWnd,
                IntPtr pgActionID,
                IntPtr pWVTData);
        }

        #endregion

        #region For user-mode files verification

        /// <summary>
        /// Verifies the file signature using Microsoft authenticode.
        /// </summary>
        /// <param name="fileName">System file</param>
        /// <returns>true if the file is digitally signed by a valid publisher, 
        /// otherwise false</returns>
        public static bool VerifyFileTrust(string fileName)
        {
            // An empty or null path is a caller error rather than an unsigned file, so it throws
            // instead of returning false.
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentException();

            // Paths such as %ProgramFiles%\x.dll are expanded before use, so the native call sees
            // a real path.
            var fileNeedsVerification = Environment.ExpandEnvironmentVariables(fileName);

            IntPtr pgActionID = IntPtr.Zero, ptrWvtData = IntPtr.Zero;
            var wvtData = new WINTRUST_DATA();

            try
            {
                //Initialize parameters for WinVerifyTrust 
                pgActionID = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid)));
                ptrWvtData = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_DATA)));
                var fileInfo = new WINTRUST_FILE_INFO
                {
                    PcwszFilePath = fileNeedsVerification,
                    PgKnownSubject = IntPtr.Zero,
                    HFile = IntPtr.Zero,
                    CbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO))
                };

                wvtData = new WINTRUST_DATA
                {
                    CbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA)),
                    DwProvFlags = WTD_REVOCATION_CHECK_CHAIN | WTD_CACHE_ONLY_URL_RETRIEVAL,
                    DwStateAction = WTD_STATEACTION_IGNORE,
                    DwUiChoice = WTD_UI_NONE,
                    DwUiContext = WTD_UICONTEXT_EXECUTE,
                    DwUnionChoice = WTD_CHOICE_FILE,
                    FdwRevocationChecks = WTD_REVOKE_NONE,
                    HWvtStateData = IntPtr.Zero,
                    PFile = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO))),
                    PPolicyCallbackData = IntPtr.Zero,
                    PSipClientData = IntPtr.Zero,
                    PwszUrlReference = IntPtr.Zero
                };

                Marshal.StructureToPtr(fileInfo, wvtData.PFile, false);
                // A Guid holds no native allocations, so overwriting whatever the fresh buffer
                // contains is harmless here.
                Marshal.StructureToPtr(WINTRUST_ACTION_GENERIC_VERIFY_V2, pgActionID, true);
                Marshal.StructureToPtr(wvtData, ptrWvtData, true);

                // No window handle, since the UI choice asks the provider to show no interface.
                uint retVal = NativeMethods.WinVerifyTrust(IntPtr.Zero, pgActionID, ptrWvtData);

                // Any nonzero result, including an unsigned file, a broken chain or an untrusted
                // root, is treated as failure.
                return retVal == 0;
            }
            catch (Exception)
            {
                // Marshalling or interop failures are reported the same way as an untrusted file.
                return false;
            }
            finally
            {
                // The PFile block allocated inside the structure is released by
                // WINTRUST_DATA.Dispose, then the Guid buffer and the outer structure.
                wvtData.Dispose();
                if (IntPtr.Zero != pgActionID)
                    Marshal.FreeHGlobal(pgActionID);
                if (IntPtr.Zero != ptrWvtData)
                    Marshal.FreeHGlobal(ptrWvtData);
            }
        }

        public static FileCertInfo GetFileSignature(string fileName)
        {
            // No null check here: a null name throws before any state is returned.
            var fileNeedsVerification = Environment.ExpandEnvironmentVariables(fileName);
            var fileCertInfo = new FileCertInfo();
            if (!System.IO.File.Exists(fileNeedsVerification))
            {
                fileCertInfo.FileExist = false;
                return fileCertInfo;
            }
            fileCertInfo.FileExist = true;
            try
            {
                // Signer details, root and hash are filled only once WinVerifyTrust accepts the
                // file; otherwise they stay null and IsSign stays false.
                if (VerifyFileTrust(fileNeedsVerification))
                {
                    fileCertInfo.IsSign = true;
                    var cert = new X509Certificate2(X509Certificate.CreateFromSignedFile(fileNeedsVerification));
                    fileCertInfo.Subject = cert.Subject;
                    fileCertInfo.SubjectThumbprint = cert.Thumbprint;

                    BuildChain(cert, fileCertInfo);

                    //Retrieve the file hash
                    fileCertInfo.FileHash = GetFileHash(fileNeedsVerification);
                }
            }
            catch
            {
                // Any failure after trust succeeded, for example reading the certificate, clears
                // IsSign while fields already set keep their values.
                fileCertInfo.IsSign = false;
            }
            return fileCertInfo;
        }

        /// <summary>
        /// Compute the file hash
        /// </summary>
        /// <param name="fileName">system file</param>
        /// <returns>file's hash</returns>
        private static string GetFileHash(string fileName)
        {
            try
            {
                // A 1 MiB buffer (1048576 bytes) limits the number of reads on large files.
                using (var bs = new System.IO.BufferedStream(System.IO.File.OpenRead(fileName), 1048576))
                {
                    var sha256 = new SHA256Managed();
                    byte[] hash = sha256.ComputeHash(bs);
                    // Produces uppercase hex pairs joined by dashes, for example "AB-01-..." of 95
                    // characters; stored hashes must use the same format to compare equal.
                    return BitConverter.ToString(hash);
                }
            }
            catch (Exception)
            {
                // A null hash means the file could not be read; the partial comparison then needs
                // the stored hash to be null as well.
                return null;
            }
        }

        /// <summary>
        /// Builds the X509 certificate chain and records the root thumbprint
        /// </summary>
        /// <param name="cert">certificate</param>
        /// <returns>true if certificate is valid, false otherwise</returns>
        private static bool BuildChain(X509Certificate2 cert, FileCertInfo fileCertInfo)
        {
            // Revocation is not checked, so building the chain needs no network access for
            // revocation lists.
            var x509Chain = new X509Chain(true) { ChainPolicy = { RevocationMode = X509RevocationMode.NoCheck } };

            var success = x509Chain.Build(cert);

            if (!success)
            {
                // On a partial chain the chain is built again in the current user context.
                if (x509Chain.ChainStatus.Any((status) => status.Status == X509ChainStatusFlags.PartialChain))
                {
                    x509Chain = new X509Chain(false) { ChainPolicy = { RevocationMode = X509RevocationMode.NoCheck } };
                    success = x509Chain.Build(cert);
                }
            }

            //RootThumbprint will not be set if not connected internet
            try
            {
                // The last element of a built chain is its root, or the topmost certificate that
                // was found.
                fileCertInfo.RootThumbprint = x509Chain.ChainElements[x509Chain.ChainElements.Count - 1].Certificate.Thumbprint;
            }
            catch
            {
                // Chain elements that cannot be read leave the root unknown rather than failing
                // the whole signature read.
                fileCertInfo.RootThumbprint = null;
            }

            if (!success)
            {
                var wasOKwithNoNetwork = true;
                foreach (var status in x509Chain.ChainStatus)
                {
                    // Only partial-chain or no-error statuses keep the offline fallback allowed;
                    // any other problem, such as an expired or untrusted certificate, rules it
                    // out.
                    if (status.Status != X509ChainStatusFlags.PartialChain && status.Status != default(X509ChainStatusFlags))
                        wasOKwithNoNetwork = false;
                }
                fileCertInfo.RootThumbprintRetrievedFailedBecauseNoNetworkAndWereOKWithThat = wasOKwithNoNetwork;
            }

            x509Chain.Reset();

            return success;
        }

        /// <summary>
        /// Verifies the file signer certificate hash
        /// </summary>
        /// <param name="fileName">system file</param>
        /// <param name="hash">hash to compare</param>
        /// <returns>true if matches, false otherwise</returns>
        public static bool VerifyFileSignatureRootHash(string fileName, string hash)
        {
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentException();

            // extract the X509 certificate
            var x509 = X509Certificate.CreateFromSignedFile(fileName);

            // check the hash
            var certHash = x509.GetCertHashString();

            // Thumbprints may be stored in either case, so the comparison ignores case.
            return string.Equals(hash, certHash, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Verifies that a certificate in the file signature chain matches one of the given thumbprints
        /// </summary>
        /// <param name="fileName">system file</param>
        /// <param name="thumbprints">thumbprints to compare</param>
        /// <returns>true if matches, false otherwise</returns>
        public static bool VerifyFileSignatureRootHash(string fileName, IEnumerable<string> thumbprints)
        {
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentException();

            //extract the X509 certificate
            var cert = new X509Certificate2(X509Certificate.CreateFromSignedFile(fileName));

            //verify the hash
            var chain = new X509Chain(true) {ChainPolicy = {RevocationMode = X509RevocationMode.NoCheck}};

            // The certificates embedded in the signed file are added so intermediates can be found
            // without a store or network lookup.
            chain.ChainPolicy.ExtraStore.Import(fileName);

            var success = chain.Build(cert);

            if (!success)
            {
                // Retries with the current user's stores when the machine stores do not contain
                // the root.
                if (chain.ChainStatus.Any((status) => status.Status == X509ChainStatusFlags.PartialChain))
                {
                    // if we get here because the root is unknown, retry in the current user context
                    chain = new X509Chain(false) { ChainPolicy = { RevocationMode = X509RevocationMode.NoCheck } };
                    chain.ChainPolicy.ExtraStore.Import(fileName);
                    success = chain.Build(cert);
                }
            }
            // Status flags other than the two validity-period flags make this false; an expired
            // signer certificate still counts when everything else in the chain is valid.
            var onlyTimeErrors = chain.ChainStatus.All(status =>
                (status.Status & ~(X509ChainStatusFlags.NotTimeValid | X509ChainStatusFlags.NotTimeNested)) ==
                X509ChainStatusFlags.NoError);
            // A match at any level of the chain is enough, whether signer, intermediate or root.
            var thumbprintsCorrect =
                chain.ChainElements.Cast<X509ChainElement>()
                    .Select(e => e.Certificate.Thumbprint)
                    .Intersect(thumbprints, new ThumbsComparer())
                    .Any();

            // the thumbprints are only trusted if the chain is valid
            // or the only reported problems are certificate validity periods
            if (success || onlyTimeErrors)
                return thumbprintsCorrect;
            // With any chain error other than time validity, a matching thumbprint is not enough.
            return false;
        }
        #endregion
    }

    /// <summary>
    /// Case-insensitive comparison because the listed thumbprints mix uppercase and lowercase hex.
    /// </summary>
    class ThumbsComparer : IEqualityComparer<string>
    {
        public bool Equals(string x, string y)
        {
            if (ReferenceEquals(x, y)) return true;

            if (ReferenceEquals(x, null) || ReferenceEquals(y, null)) return false;

            return string.Equals(x, y, StringComparison.InvariantCultureIgnoreCase);
        }

        public int GetHashCode(string t)
        {
            // A constant hash forces Intersect to fall back on Equals for every pair; this stays
            // correct as long as the thumbprint lists are short.
            return 0;
        }
    }
}
