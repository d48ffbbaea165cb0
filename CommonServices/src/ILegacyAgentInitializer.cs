
/*
 * Initializes a component from an ILegacyHelper instance.
 */
using Caltavex.Utils.Config;
using Caltavex.Utils.Files;

namespace Caltavex {
    public interface ILegacyAgentInitializer {
        void Init(ILegacyHelper legacySecurity);
    }
}
