namespace Caltavex
{
    //Text verifiers
    //Helper interface for simple tests on strings.
    public interface IPatternVerifier
    {
        //Returns true, only if the string fulfills the verification.
        bool Verify(string str);
    }
}
