/*
 * Contract for registrable plugins; PluginManager requires a non-empty, unique Name for each.
 */
using System;

namespace Caltavex
{
    public interface IPlugin
    {
        #region Properties

        String Name
        {
            get;
        }

        #endregion
    }
}
