using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace Caltavex.Utils.Collections
{
    /// <summary>One link of a processing chain that a ListProcessor loads from XML and runs over a list.</summary>
    public interface IListProcessor
    {
        /// <summary>Set up from the processor's init element and the shared configuration.</summary>
        void Init(XmlElement initElement, IDictionary<string, object> config);

        /// <summary>Processes the elements, with the caller's info; false stops the chain.</summary>
        bool Process(IList elements, object info);
    }
}
