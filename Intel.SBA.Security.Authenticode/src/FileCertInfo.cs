namespace Intel.SBA.Security.Authenticode
{
    /// <summary>
    /// Describes the signing state of one file: who signed it, which root it chains to and a hash
    /// of its content. A default instance reports an unsigned, missing file.
    /// </summary>
    public class FileCertInfo
    {
        public string Subject { get; set; }
        public string SubjectThumbprint { get; set; }
        public string FileHash { get; set; }
        public string RootThumbprint { get; set; }
        public bool IsSign { get; set; }
        public bool FileExist { get; set; }
        public bool IsCompromised { get; set; }

        /// <summary>
        /// In case there is no access to the network, IF this flag is true then one can conclude the RootThumbprint
        /// stored in the catalog is valid and therefor it is means that the signature is fairly trusted
        /// </summary>
        public bool RootThumbprintRetrievedFailedBecauseNoNetworkAndWereOKWithThat { get; set; }

        public bool IsSignatureEqual(FileCertInfo fileCertInfo)
        {
            if (fileCertInfo == null)
                return false;
            // Strict match: same subject, same signed state and same root thumbprint. Two null
            // root thumbprints also count as equal here.
            return (Subject == fileCertInfo.Subject && fileCertInfo.IsSign == IsSign && fileCertInfo.RootThumbprint == RootThumbprint);
        }

        private bool IsSignaturePartiallyEqual(FileCertInfo fileCertInfo)
        {
            if (fileCertInfo == null)
                return false;
            // Passes on subject and signed state plus either an identical root thumbprint or, when
            // the root could not be retrieved for network reasons only, identical signer
            // thumbprint and file hash.
            return
                (Subject == fileCertInfo.Subject && fileCertInfo.IsSign == IsSign
                 &&
                 //either there is no access to the network and the root chain wasn't retrieved, so a quick check will
                 // print false and therefor we are must use the SubjectThumbprint check + File Hash below
                 (RootThumbprintRetrievedFailedBecauseNoNetworkAndWereOKWithThat && SubjectThumbprint == fileCertInfo.SubjectThumbprint && FileHash == fileCertInfo.FileHash
                 //or there is access and the Root chain was retireved, and this check will work
                 || fileCertInfo.RootThumbprint == RootThumbprint));
        }

        // we use this method in cases where we assured the subject is the same (using a previos function) but the catalog 
        //  doesn't have fields like FileHash or SubjeceThumbprint
        public bool IsSignaturePartiallyEqualAndUpdate(FileCertInfo fileCertInfo)
        {
            // Only a stored entry lacking both hash and signer thumbprint, yet strictly equal, is
            // filled in; the argument is modified in place, so later comparisons use the copied
            // values.
            if (fileCertInfo.FileHash == null && fileCertInfo.SubjectThumbprint == null && IsSignatureEqual(fileCertInfo))
            {
                fileCertInfo.SubjectThumbprint = SubjectThumbprint;
                fileCertInfo.FileHash = FileHash;
            }
            // A null argument reaches this line only after the check above has already
            // dereferenced it, so null is not accepted here.
            return IsSignaturePartiallyEqual(fileCertInfo);
        }
    }
}
