/*
 * Tests template extraction, template selection and template encryption against scanners built by
 * StandIn. The numbers passed to StandIn.Scanner are what the tests expect to be captured, in
 * order. The shared Extract helper captures one image and returns the extracted bytes cut to their
 * real length. Selection and encryption both build on that helper.
 */
using System;
using System.Linq;
using Xunit;

namespace Brirono.Tests
{
    public class TemplateTests
    {
        // Captures the next image and extracts its template.
        internal static byte[] Extract(UFScanner scanner)
        {
            byte[] template = new byte[1024];
            int size, quality;
            Assert.Equal(UFS_STATUS.OK, scanner.CaptureSingleImage());
            Assert.Equal(UFS_STATUS.OK, scanner.ExtractEx(1024, template, out size, out quality));
            return template.Take(size).ToArray();
        }

        [Fact]
        public void ExtractionGivesBoundedTemplatesThatDifferByFinger()
        {
            using (StandIn standIn = new StandIn())
            {
                UFScanner scanner = standIn.Scanner(1, 2);
                byte[] template = new byte[1024];
                int size, quality, features;
                // Nothing has been captured yet on this scanner, so extraction is expected to fail
                // with ERR_NOT_GOOD_IMAGE rather than return an empty template.
                Assert.Equal(UFS_STATUS.ERR_NOT_GOOD_IMAGE, scanner.Extract(template, out size, out quality));

                scanner.nTemplateType = (int)UFS_TEMPLATE_TYPE.UFS_TEMPLATE_TYPE_ANSI378;
                scanner.CaptureSingleImage();
                // With TemplateSize set to 64, Extract must stay within 64 bytes. ExtractEx with a
                // 1024-byte limit is then expected to give a longer template of 65 to 1024 bytes
                // from the same capture.
                scanner.TemplateSize = 64;
                Assert.Equal(UFS_STATUS.OK, scanner.Extract(template, out size, out quality));
                Assert.InRange(size, 1, 64);
                Assert.InRange(quality, 1, 100);
                Assert.Equal(UFS_STATUS.OK, scanner.ExtractEx(1024, template, out size, out quality));
                Assert.InRange(size, 65, 1024);
                Assert.Equal(UFS_STATUS.OK, scanner.GetFeatureNumber(template, size, out features));
                // Expects an 8-byte header and 4 bytes per feature. For example, a 72-byte
                // template gives (72 - 8) / 4 = 16 features.
                Assert.Equal((size - 8) / 4, features);
                // Bytes 4 and 5 are read little-endian, and must hold the same 2003 that selecting
                // ANSI378 leaves in nTemplateType.
                Assert.Equal(2003, template[4] | template[5] << 8);
                Assert.Equal(2003, scanner.nTemplateType);
                byte[] first = template.Take(size).ToArray();

                // The helper captures the next queued finger (2), so its template must differ from
                // finger 1's.
                Assert.NotEqual(first, Extract(scanner));
                // A fresh 20-byte buffer was never produced by extraction, so the feature count
                // rejects its format.
                Assert.Equal(UFS_STATUS.ERR_UNKNOWN_TEMPLATE_FORMAT, scanner.GetFeatureNumber(new byte[20], 20, out features));
            }
        }

        [Fact]
        public void SelectionPicksTemplatesOfTheSameFingerInEachForm()
        {
            using (StandIn standIn = new StandIn())
            {
                // Captures fingers 4, 1, 4, 4. Input slots 0, 2 and 3 hold templates of the same
                // finger, and the test expects them to be byte-identical to input[0].
                UFScanner scanner = standIn.Scanner(4, 1, 4, 4);
                byte[][] input = Enumerable.Range(0, 4).Select(i => Extract(scanner)).ToArray();
                byte[] four = input[0];
                int[] sizes = input.Select(t => t.Length).ToArray();
                // Packs the same templates into a two-dimensional array for the array overloads.
                // Row i starts at byte i * 1024 because byte[,] is laid out row by row.
                byte[,] flat = new byte[4, 1024];
                for (int i = 0; i < 4; i++) Buffer.BlockCopy(input[i], 0, flat, i * 1024, sizes[i]);

                for (int form = 0; form < 4; form++)
                {
                    byte[][] output = { new byte[1024], new byte[1024] };
                    byte[,] flatOutput = new byte[2, 1024];
                    int[] outSizes = new int[2];
                    // Form 0 is jagged without a size, form 1 is jagged with 1024, form 2 is flat
                    // without a size and form 3 is flat with 1024. Each must choose two templates
                    // of finger 4.
                    UFS_STATUS status = form == 0 ? scanner.SelectTemplate(input, sizes, 4, output, outSizes, 2)
                        : form == 1 ? scanner.SelectTemplateEx(1024, input, sizes, 4, output, outSizes, 2)
                        : form == 2 ? scanner.SelectTemplate(flat, sizes, 4, flatOutput, outSizes, 2)
                        : scanner.SelectTemplateEx(1024, flat, sizes, 4, flatOutput, outSizes, 2);
                    Assert.Equal(UFS_STATUS.OK, status);
                    for (int k = 0; k < 2; k++)
                    {
                        // Flat results are copied out row by row, so all four forms are checked by
                        // the same comparison.
                        if (form >= 2) Buffer.BlockCopy(flatOutput, k * 1024, output[k], 0, 1024);
                        Assert.Equal(four, output[k].Take(outSizes[k]));
                    }
                }
                // With a per-template size of 16 and a single output slot, selection is expected
                // to return ERR_INVALID_PARAMETERS.
                Assert.Equal(UFS_STATUS.ERR_INVALID_PARAMETERS, scanner.SelectTemplateEx(16, input, sizes, 4, new[] { new byte[1024] }, new int[1], 1));
            }
        }

        [Fact]
        public void EncryptedTemplatesDecryptBack()
        {
            using (StandIn standIn = new StandIn())
            {
                UFScanner scanner = standIn.Scanner(1);
                byte[] template = Extract(scanner), iv = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
                // The key has 32 bytes (0, 7, 14, ... 217) and the IV has 16 bytes (1 to 16).
                byte[] key = Enumerable.Range(0, 32).Select(i => (byte)(i * 7)).ToArray();

                Assert.Equal(UFS_STATUS.OK, scanner.SetEncryptionKey(key));
                byte[] ecb = RoundTrip(scanner, template);
                Assert.Equal(UFS_STATUS.OK, scanner.SetEncryptionKeyEx((int)UFS_ENC_MODE.AES_CBC, key, iv));
                byte[] cbc = RoundTrip(scanner, template);
                // The same template under ECB and under CBC with this IV must give different
                // ciphertexts.
                Assert.NotEqual(ecb, cbc);
                // The key is passed as null here. Switching to PCBC with the same IV must still
                // succeed and give a ciphertext unlike the CBC one.
                Assert.Equal(UFS_STATUS.OK, scanner.SetEncryptionKeyEx((int)UFS_ENC_MODE.AES_PCBC, null, iv));
                Assert.NotEqual(cbc, RoundTrip(scanner, template));

                int small = template.Length;
                // An output buffer exactly as long as the template is expected to be rejected, so
                // encryption needs more room than its input.
                Assert.Equal(UFS_STATUS.ERR_INVALID_PARAMETERS, scanner.EncryptTemplate(template, template.Length, new byte[small], ref small));
            }
        }

        /// <summary>
        /// Encrypts and decrypts one template with the scanner's current key and mode. Each size is
        /// passed by ref holding the buffer's capacity and comes back as the length written.
        /// Returns the trimmed ciphertext so callers can compare modes.
        /// </summary>
        static byte[] RoundTrip(UFScanner scanner, byte[] template)
        {
            byte[] encrypted = new byte[2048], decrypted = new byte[2048];
            int encryptedSize = encrypted.Length, decryptedSize = decrypted.Length;
            Assert.Equal(UFS_STATUS.OK, scanner.EncryptTemplate(template, template.Length, encrypted, ref encryptedSize));
            Assert.NotEqual(template, encrypted.Take(template.Length));
            Assert.Equal(UFS_STATUS.OK, scanner.DecryptTemplate(encrypted, encryptedSize, decrypted, ref decryptedSize));
            Assert.Equal(template, decrypted.Take(decryptedSize));
            return encrypted.Take(encryptedSize).ToArray();
        }
    }
}
