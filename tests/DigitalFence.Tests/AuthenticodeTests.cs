/*
 * Tests for the Authenticode helpers, the signature checks that feed code loading, and the catalog
 * that uses them. Each test builds its own input, such as an unsigned temp file, a missing path or
 * a copied assembly, then checks the result or the exception type. FileCertInfo is checked in both
 * directions: strict comparison and the partial comparison that can fill a catalog entry. The last
 * two tests go from one assembly's references up to a whole catalog, using this test assembly as
 * the input that must be refused.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using Intel.SBA.Security.Authenticode;
using Xunit;

namespace DigitalFence.Tests
{
    /// <summary>A part, so that this assembly would count in a catalog if it were accepted.</summary>
    [Export]
    public class ExportedPart
    {
    }

    public class AuthenticodeTests
    {
        /// <summary>
        /// Writes plain text to a new temp file, so it exists but has no Authenticode signature.
        /// Each call makes a new file and none are deleted.
        /// </summary>
        private static string UnsignedFile()
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "not signed");
            return file;
        }

        [Fact]
        public void VerifyFileTrust_RefusesEmptyNameAndUnsignedFile()
        {
            // An empty name is a precondition failure and throws. A file that exists but is
            // unsigned returns false instead of throwing.
            Assert.Throws<ArgumentException>(() => Authenticode.VerifyFileTrust(string.Empty));
            Assert.False(Authenticode.VerifyFileTrust(UnsignedFile()));
        }

        [Fact]
        public void GetFileSignature_ReportsMissingAndUnsignedFiles()
        {
            // A fresh GUID name makes sure the path cannot exist. A missing file is reported
            // through FileExist and does not raise an exception.
            var missing = Authenticode.GetFileSignature(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dll"));
            Assert.False(missing.FileExist);

            var unsigned = Authenticode.GetFileSignature(UnsignedFile());
            Assert.True(unsigned.FileExist);
            Assert.False(unsigned.IsSign);
            // For an unsigned file Subject stays null, so callers must check IsSign before reading
            // the signer fields.
            Assert.Null(unsigned.Subject);
        }

        [Fact]
        public void VerifyFileSignatureRootHash_ThrowsOnUnsignedFile()
        {
            Assert.Throws<ArgumentException>(() => Authenticode.VerifyFileSignatureRootHash(string.Empty, Authenticode.IntelSigningThumbs));
            // ThrowsAny is used because only the fact of a failure is fixed here, not which
            // exception type an unsigned file raises.
            Assert.ThrowsAny<Exception>(() => Authenticode.VerifyFileSignatureRootHash(UnsignedFile(), Authenticode.IntelSigningThumbs));
        }

        [Fact]
        public void FileCertInfo_ComparesStrictlyAndPartially()
        {
            var file = new FileCertInfo { Subject = "CN=Maker", IsSign = true, RootThumbprint = "ROOT", SubjectThumbprint = "SIGNER", FileHash = "HASH" };

            // The argument sets no signer thumbprint or hash, yet the comparison passes. So those
            // fields are not required to match when the other side leaves them unset.
            Assert.True(file.IsSignatureEqual(new FileCertInfo { Subject = "CN=Maker", IsSign = true, RootThumbprint = "ROOT" }));
            Assert.False(file.IsSignatureEqual(new FileCertInfo { Subject = "CN=Maker", IsSign = true, RootThumbprint = "OTHER" }));
            // A null argument gives false rather than an exception.
            Assert.False(file.IsSignatureEqual(null));

            // Offline: the root is unknown, so signer thumbprint and hash must match instead.
            var offline = new FileCertInfo { Subject = "CN=Maker", IsSign = true, SubjectThumbprint = "SIGNER", FileHash = "HASH", RootThumbprintRetrievedFailedBecauseNoNetworkAndWereOKWithThat = true };
            Assert.True(offline.IsSignaturePartiallyEqualAndUpdate(new FileCertInfo { Subject = "CN=Maker", IsSign = true, RootThumbprint = "ROOT", SubjectThumbprint = "SIGNER", FileHash = "HASH" }));
            Assert.False(offline.IsSignaturePartiallyEqualAndUpdate(new FileCertInfo { Subject = "CN=Maker", IsSign = true, RootThumbprint = "ROOT", SubjectThumbprint = "SIGNER", FileHash = "CHANGED" }));
            // The receiver has a known root here, so the partial check still compares roots, and
            // "OTHER" against "ROOT" fails.
            Assert.False(file.IsSignaturePartiallyEqualAndUpdate(new FileCertInfo { Subject = "CN=Maker", IsSign = true, RootThumbprint = "OTHER", SubjectThumbprint = "SIGNER", FileHash = "HASH" }));

            // A catalog entry without hash and signer thumbprint is filled from the file.
            var entry = new FileCertInfo { Subject = "CN=Maker", IsSign = true, RootThumbprint = "ROOT" };
            // The partial check both compares and writes: the entry's empty SubjectThumbprint and
            // FileHash are copied from the file.
            Assert.True(file.IsSignaturePartiallyEqualAndUpdate(entry));
            Assert.Equal("SIGNER", entry.SubjectThumbprint);
            Assert.Equal("HASH", entry.FileHash);
        }

        [Fact]
        public void SafeCode_RefusesUnsignedAssemblyAndSkipsFrameworkReferences()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            var copy = Path.Combine(folder, "Intel.SBA.Security.Authenticode.dll");
            // The assembly is copied to an empty folder so that none of its references can be
            // found beside it.
            File.Copy(typeof(SafeCode).Assembly.Location, copy);
            // ReflectionOnlyLoadFrom reads metadata without running code, which is enough to list
            // its references.
            var assembly = Assembly.ReflectionOnlyLoadFrom(copy);

            // Its references are all framework assemblies, found neither beside it nor in the shell folder.
            new SafeCode().ValidateReferencedAssembliesSignature(assembly, folder, 0, string.Empty, true);

            // The same call with false and the copy's path throws instead. The message must
            // include that path so the refused file can be identified.
            var error = Assert.Throws<SecurityException>(() => new SafeCode().ValidateReferencedAssembliesSignature(assembly, folder, 0, copy, false));
            Assert.Contains(copy, error.Message);
        }

        [Fact]
        public void SignedCatalog_LeavesOutAssemblyWithUnsignedReferences()
        {
            var catalog = new SignedCatalog(new[] { typeof(AuthenticodeTests).Assembly.Location });

            // ExportedPart would make Parts non-empty if this assembly were accepted, so an empty
            // catalog shows the assembly was left out.
            Assert.Empty(catalog.Parts);
        }
    }
}
