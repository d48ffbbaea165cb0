using Caltavex.Common.Secrets;
using Xunit;

namespace Caltavex.Tests
{
    /// <summary>One-time-access challenges: 8-digit hexadecimal blocks, each followed by a checksum digit.</summary>
    public class SecretTests
    {
        [Fact]
        public void AChallengeBrokenIntoBlocksValidatesAndEncodes()
        {
            string[] blocks = SecretUtils.CombineAndBreakToBlocks("0123ABCDffffffff");

            Assert.Equal(new[] { "0123ABCD4", "ffffffff8" }, blocks);
            Assert.Equal(new[] { ChallengeValidationResult.Success, ChallengeValidationResult.Success }, SecretUtils.ValidateChallenge(blocks));
            Assert.Equal(new byte[] { 0x01, 0x23, 0xAB, 0xCD, 0xFF, 0xFF, 0xFF, 0xFF },
                SecretUtils.EncodeFilteredChallenge(SecretUtils.FilterChecksums(blocks)));
        }

        [Theory]
        [InlineData("0123ABCD0", ChallengeValidationResult.InvalidChecksum)]
        [InlineData("0123ABCX9", ChallengeValidationResult.InvalidBlockFormat)]
        [InlineData("x0123ABCD4", ChallengeValidationResult.InvalidBlockFormat)]
        [InlineData("0123abcd4", ChallengeValidationResult.Success)]
        public void ABlockIsCheckedForFormatAndChecksum(string block, ChallengeValidationResult expected)
        {
            Assert.Equal(expected, SecretUtils.ValidateBlock(block));
        }
    }
}
