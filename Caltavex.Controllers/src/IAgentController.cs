/*
 * Contract for every loaded controller: ControllerLoader creates it, then calls Init with both
 * configurations.
 */
using Caltavex.Utils.Config;

namespace Caltavex
{
    public interface IAgentController : IStateClient
    {
        void Init(IConfiguration serviceConfig, IConfiguration controllerConfig);

        void Stop();

        string Name { get; }

        string SecurityFeature { get; }
    }
}
