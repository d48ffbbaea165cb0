/*
 * Callback that maps a list of policies and a tracer to one string.
 */
using System.Collections.Generic;

using Caltavex.Utils.Trace;

using Caltavex.Common.Policy;

namespace Caltavex {
    public delegate string HandleDefinitionsDispatcherUrls(IList<DlpPolicy> policies, Tracer tracer);
}
