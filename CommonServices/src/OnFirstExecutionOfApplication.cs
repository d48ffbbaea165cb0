/*
 * Callback receiving a Product; the FirstExecutionOfApplication event of IApplicationResolver uses
 * it.
 */
using Caltavex.Common.Policy.Inspector;

namespace Caltavex
{
    public delegate void OnFirstExecutionOfApplication(Product properties);
}
