/*
 * Checks that RWXEncrypt.Decrypt reverses Encrypt for empty, short, 16-byte, 17-byte and large
 * inputs, and that a block cut one byte short decrypts to an empty array.
 */
using System;
using quaravel.IntegratedMarketing.Core.Util;
using Xunit;

namespace Tests
{
    public class EncryptTests
    {
        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(16)]
        [InlineData(17)]
        [InlineData(100000)]
        public void DecryptGivesBackWhatEncryptGot(int length)
        {
            byte[] data = new byte[length];
            // Seeding Random with the length makes each case's data repeatable.
            new Random(length).NextBytes(data);
            Assert.Equal(data, RWXEncrypt.Decrypt(RWXEncrypt.Encrypt(data)));
        }

        [Fact]
        public void ABlockCutShortDecryptsToNothing()
        {
            for (int i = 0; i < 20; i++)
            {
                byte[] block = RWXEncrypt.Encrypt(new byte[] { 1, 2, 3, 4, 5 });
                Array.Resize(ref block, block.Length - 1);
                Assert.Empty(RWXEncrypt.Decrypt(block));
            }
        }
    }
}
