/*
 * Fills in the base class's three abstract lookups by handing each call straight to the matching
 * helper in DomainObjectResolverBase, which does all the data source work.
 */
using Caltavex.Utils;
using Caltavex.Utils.Trace;
using Caltavex.Utils.Exceptions;

namespace Caltavex
{
    public class DomainObjectResolver : DomainObjectResolverBase
    {
        public DomainObjectResolver(IDomainManagerDataSource dataSource)
            : base(dataSource) { }

        protected override uint GetDomainInfo_(string name, QueryType queryType, out uint[] paths, out uint[] types, out uint[] groups)
        {
            // The helper also returns the DN primary key, which these overrides don't expose, so
            // it is discarded.
            uint pk;
            return GetDomainInfoHelper_(name, queryType, out pk, out paths, out types, out groups);
        }

        protected override uint GetDomainInfo_(uint objectID, QueryType queryType, out uint[] paths, out string dn)
        {
            uint pk;
            return GetDomainInfoHelper_(objectID, queryType, out pk, out paths, out dn);
        }
        protected override uint GetDomainId_(string name, QueryType queryType)
        {
            return GetDomainIdHelper_(name, queryType);
        }
    }
}
