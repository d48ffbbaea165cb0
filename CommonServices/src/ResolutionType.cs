/*
 * Resolution outcomes: failure comes first at zero, followed by four ways of resolving.
 */
namespace Caltavex
{
    public enum ResolutionType
    {
        FailedToResolve,
        ResolvedByExecutableHash,
        ResolvedByFileName,
        ResolvedByFileSignature,
        ResolvedBySourceCode
    }
}
