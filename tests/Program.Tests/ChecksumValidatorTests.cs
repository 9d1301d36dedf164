/*
 * Checks ChecksumValidator.ValidateChecksum on a temporary file. It must accept when the file's
 * MD5 is any one of the keys, and reject when none matches or the path does not exist.
 */
namespace Program.Tests
{
    using System.IO;
    using System.Security.Cryptography;
    using ATV71Dtm.Services.Common.Common;
    using Xunit;

    public class ChecksumValidatorTests
    {
        [Fact]
        public void ValidateChecksum_AcceptsOnlyAFileWhoseMd5IsAmongTheKeys()
        {
            string filePath = Path.GetTempFileName();
            File.WriteAllText(filePath, "wrapper");
            byte[] fileHash = MD5.HashData(File.ReadAllBytes(filePath));
            // A hash of other content, so it cannot match the file's hash.
            byte[] otherHash = MD5.HashData(new byte[] { 1 });

            Assert.True(ChecksumValidator.ValidateChecksum(filePath, new[] { otherHash, fileHash }));
            Assert.False(ChecksumValidator.ValidateChecksum(filePath, new[] { otherHash }));
            Assert.False(ChecksumValidator.ValidateChecksum(filePath + ".missing", new[] { fileHash }));

            File.Delete(filePath);
        }
    }
}
