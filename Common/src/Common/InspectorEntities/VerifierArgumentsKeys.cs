/*
 * String keys for verifier arguments, held as constants. The abstract class has a protected
 * constructor, so it can only be subclassed, never created directly.
 */
namespace Caltavex.Common.InspectorEntities {
    /// <summary>
    /// Summary description for VerifierArgumentsKeys.
    /// </summary>
    public abstract class VerifierArgumentsKeys {
        public const string MultiplicationVector = "multiplicationVector";
        public const string DevisionNumberInt32 = "devisionNumber";
        public const string SumTwoDigitMultiplicationResultBool = "sumTwoDigitMultiplicationResult";

        protected VerifierArgumentsKeys() {
        }
    }
}
