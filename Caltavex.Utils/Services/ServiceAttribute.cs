using System;

namespace Caltavex.Utils.Services
{
    /// <summary>Names the service under which a class is offered.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ServiceAttribute : Attribute
    {
        public ServiceAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
