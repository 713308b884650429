/*
 * Tests SignatureStore against a temporary application-data folder: adding a bitmap writes an
 * encrypted .sig file named by its id, listing and reading it back returns the same picture and
 * trimmed name, and deleting empties the store. Further tests cover the limit of MaxSignatures,
 * oldest first in the listing, and a damaged .sig file that is skipped when listing yet still
 * counts against the limit and is named in the log.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using AlroVo.Signatures;
using Xunit;

namespace AlroVo.Tests
{
    public class SignatureStoreTests
    {
        [Fact]
        public void ASignatureIsKeptListedReadBackAndDeleted()
        {
            using (TempAppData appData = new TempAppData())
            using (Bitmap picture = new Bitmap(30, 10))
            {
                // One known pixel lets the round trip show that the picture's content survives,
                // not just its size.
                picture.SetPixel(3, 4, Color.FromArgb(255, 20, 40, 60));

                // The name is stored trimmed, as the listing below shows.
                SavedSignature added = SignatureStore.Add(picture, "  Mine ");

                // Kept encrypted in the user's folder, not as a plain picture.
                byte[] file = File.ReadAllBytes(Path.Combine(appData.ProgramFolder, "Signatures", added.Id + ".sig"));
                // The stored bytes must not begin with the PNG signature, so the picture is not
                // stored as a plain PNG.
                Assert.False(file.Take(4).SequenceEqual(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }));

                SavedSignature listed = SignatureStore.GetAll().Single();
                Assert.Equal(added.Id, listed.Id);
                Assert.Equal("Mine", listed.Name);
                using (Bitmap back = (Bitmap)listed.CreateImage())
                {
                    Assert.Equal(picture.Size, back.Size);
                    Assert.Equal(Color.FromArgb(255, 20, 40, 60), back.GetPixel(3, 4));
                }

                SignatureStore.Delete(listed.Id);
                Assert.Empty(SignatureStore.GetAll());
                // Count reaches zero as well, so the deleted file is gone from disk, not only from
                // the listing.
                Assert.Equal(0, SignatureStore.Count);
            }
        }

        [Fact]
        public void AtMostFiveSignaturesAreKept()
        {
            using (new TempAppData())
            using (Bitmap picture = new Bitmap(8, 8))
            {
                for (int i = 1; i <= SignatureStore.MaxSignatures; i++)
                    SignatureStore.Add(picture, "S" + i);

                // Adding beyond the limit throws rather than replacing an older signature.
                Assert.Throws<InvalidOperationException>(() => SignatureStore.Add(picture, "S6"));
                // The oldest first.
                Assert.Equal(new[] { "S1", "S2", "S3", "S4", "S5" }, SignatureStore.GetAll().Select(s => s.Name));
            }
        }

        /// <summary>
        /// An empty file and nine arbitrary bytes: two kinds of .sig file that cannot be read back.
        /// </summary>
        public static IEnumerable<object[]> UnreadableFiles()
        {
            yield return new object[] { new byte[0] };
            yield return new object[] { new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 } };
        }

        /// <summary>A file that cannot be read is left out of the list but still takes a place.</summary>
        [Theory]
        [MemberData(nameof(UnreadableFiles))]
        public void AnUnreadableFileIsSkippedButCounts(byte[] content)
        {
            using (TempAppData appData = new TempAppData())
            using (Bitmap picture = new Bitmap(8, 8))
            {
                // Fills all places but one, then the damaged file takes the last place.
                for (int i = 1; i < SignatureStore.MaxSignatures; i++)
                    SignatureStore.Add(picture, "S" + i);
                File.WriteAllBytes(Path.Combine(appData.ProgramFolder, "Signatures", "broken.sig"), content);

                // The listing skips the damaged file while Count still includes it, so four are
                // listed but five are counted and a new add is refused.
                Assert.Equal(SignatureStore.MaxSignatures - 1, SignatureStore.GetAll().Count);
                Assert.Equal(SignatureStore.MaxSignatures, SignatureStore.Count);
                Assert.Throws<InvalidOperationException>(() => SignatureStore.Add(picture, "S5"));
                // The damaged file's name must appear in the log.
                Assert.Contains("broken.sig", appData.Log);
            }
        }
    }
}
