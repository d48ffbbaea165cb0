using Caltavex.Common.Policy.Inspector;
using Xunit;

namespace Caltavex.Tests
{
    public class VerifierTests
    {
        /// <summary>The verifier of a tokenization rule, as a policy stores it, made by the engine's factory.</summary>
        internal static IPatternVerifier CreateVerifier(string type, string args)
        {
            return PatternVerifierFactory.GetVerifier(VerifierData(type, args));
        }

        internal static TokenizationRule.TokenVerifier VerifierData(string type, string args, string assembly = "Caltavex.Common.InspectionEngine")
        {
            PolicyDefinition verifiers = PolicyDefinition.CreateDefinition(
                "<definition name=\"PatternRulesVerifiers\" revision=\"0\" />", (ulong)ReservedDefinitions.PatternRulesVerifiers, true);
            string xml = "<verifierConfig><displayNameKey>key</displayNameKey><type>" + type +
                         "</type><assembly>" + assembly + "</assembly><verifierArgs>" + args +
                         "</verifierArgs></verifierConfig>";
            DefItem item = DefItem.CreateDefItem(1, xml, "", "", verifiers, false);
            return new TokenizationRule.TokenVerifier(item);
        }

        internal const string CardLuhnArgs =
            "<arg name=\"multiplicationVector\" value=\"2,1,2,1,2,1,2,1,2,1,2,1,2,1,2,1,2,1,2,1\" />" +
            "<arg name=\"devisionNumber\" value=\"10\" />" +
            "<arg name=\"sumTwoDigitMultiplicationResult\" value=\"true\" />";

        [Fact]
        public void LuhnVerifierFromPolicyChecksCardNumbers()
        {
            IPatternVerifier luhn = CreateVerifier(typeof(LuhnVerifier).FullName, CardLuhnArgs);

            Assert.True(luhn.Verify("4111 1111 1111 1111"));
            Assert.True(luhn.Verify("5500-0055-5555-5559"));
            Assert.False(luhn.Verify("4111 1111 1111 1112"));
            // all zeros sum to 0, which fails although it divides by 10
            Assert.False(luhn.Verify("0000 0000 0000 0000"));
            // more digits than weights
            Assert.False(luhn.Verify("4111111111111111111111"));
            Assert.False(luhn.Verify("4111x111 1111 1111"));
        }

        [Fact]
        public void SouthAfricanIdVerifierChecksDateAndControlDigit()
        {
            IPatternVerifier id = CreateVerifier(typeof(SouthAfricanIdNumberVerifier).FullName, string.Empty);

            Assert.True(id.Verify("8001015009087"));
            Assert.True(id.Verify("860506 5397 083"));
            Assert.False(id.Verify("8001015009088"));
            // month 13, day 00, and a wrong length
            Assert.False(id.Verify("8013015009087"));
            Assert.False(id.Verify("8001005009087"));
            Assert.False(id.Verify("800101500908"));
            // month 13 with a matching control digit
            Assert.False(id.Verify("8013015009082"));
        }

        [Fact]
        public void AVerifierOfAnotherAssemblyIsBuiltWithTheConfiguredValues()
        {
            IPatternVerifier verifier = PatternVerifierFactory.GetVerifier(
                VerifierData(typeof(LengthVerifier).FullName, "<arg name=\"length\" value=\"4\" />", "Inspection.Tests"));

            Assert.True(verifier.Verify("1234"));
            Assert.False(verifier.Verify("12345"));
        }
    }
}
