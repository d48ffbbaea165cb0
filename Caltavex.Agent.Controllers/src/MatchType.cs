/*
 * Path match kinds: extension, or env-var-expanded path as regex or plain; attributes give
 * serialized names.
 */
using Caltavex.Utils.Xml;
using Caltavex.Utils;

namespace Caltavex
{
    public enum MatchType
    {
        [SerializableValue("extension")]
        Extension,

        [SerializableValue("path regex expand env vars")]
        PathRegexExpandEnvVars,

        [SerializableValue("path expand env vars")]
        PathExpandEnvVars
    }
}
