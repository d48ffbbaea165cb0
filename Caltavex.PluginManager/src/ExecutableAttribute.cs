/*
 * Empty marker attribute, allowed on methods only; PluginManager exposes marked methods to
 * clients.
 */
using System;

namespace Caltavex
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ExecutableAttribute : Attribute
    {
    }
}
