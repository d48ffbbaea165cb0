/*
 * Step outcomes returned by IPolicyUpdateProvider, implicitly numbered from zero to three.
 */
namespace Caltavex
{
    public enum ProviderReturnValues
    {
        Success,
        DenialAtSource,
        Fail,
        RetryLater
    };
}
