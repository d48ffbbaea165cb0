/*
 * Declares how executable names map to ApplicationProperties, how a product is found by name,
 * product code and version, and which executables belong to an application, with an event that
 * delivers a Product.
 */
using System.Collections.Generic;

using Caltavex.Common.Policy.Inspector;

namespace Caltavex
{
    public interface IApplicationResolver
    {
        void Init();
        ApplicationProperties Resolve(string exeName);
        Product GetProduct(string applicationName, string productCode, string version);
        IEnumerable<string> GetExecutablesForApplication(string applicationName);
        event OnFirstExecutionOfApplication FirstExecutionOfApplication;
    }

    /// <summary>
    /// Holds the install key naming the resolver's cache validation interval.
    /// </summary>
    public static class IApplicationResolverInstallKeys
    {
        public const string ResolverCacheValidationInterval = "ResolverCacheValidationInterval";
    }
}
