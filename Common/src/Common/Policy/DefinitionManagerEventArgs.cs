using System;

namespace Caltavex.Common.Policy
{
    /// <summary>The arguments of a DefItemCreateEventHandler.</summary>
    public class DefinitionManagerEventArgs : EventArgs
    {
    }
}
