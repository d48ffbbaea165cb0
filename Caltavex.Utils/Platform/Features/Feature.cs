using System;

namespace Caltavex.Utils.Platform.Features
{
    /// <summary>
    /// A named command of the program (menus, invokers and windows run it by name through the
    /// FeatureManager): the handler that registered it does the work; Available says whether it
    /// may run now.
    /// </summary>
    public class Feature
    {
        private readonly string name_;
        private readonly Func<object[], object> handler_;
        private bool available_ = true;

        public Feature(string name, Func<object[], object> handler)
        {
            ArgumentGuard.NotNullOrEmpty(name);
            ArgumentGuard.NotNull(handler, "handler");
            name_ = name;
            handler_ = handler;
        }

        /// <summary>Raised when Available changes.</summary>
        public event EventHandler AvailableChanged;

        public string Name
        {
            get { return name_; }
        }

        public bool Available
        {
            get { return available_; }
            set
            {
                if (available_ == value)
                {
                    return;
                }
                available_ = value;
                EventHandler handler = AvailableChanged;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>Runs the feature with the arguments given and returns its result.</summary>
        public object Execute(params object[] args)
        {
            return handler_(args ?? new object[0]);
        }
    }
}
