using Caltavex.ExceptionHandling;

using Caltavex.Utils.Config;
using Caltavex.Utils.Cryptanalysis;
using Caltavex.Utils.Files;
using Caltavex.Utils.Debug;

namespace Caltavex {
    /// <summary>
    /// Initializes a legacy agent with the given helper.
    /// </summary>
    public interface ILegacyAgentInitializer {
        void Init(ILegacyHelper legacySecurity);
    }
}
