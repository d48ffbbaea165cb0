using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils;
using Caltavex.Utils.Trace;

namespace Caltavex
{
    /// <summary>
    /// A proxy item that describes an item of data.
    /// Contains the actual data along with relevant information as
    /// context, engine id etc.
    /// </summary>
    public abstract class DataItemDescriptor
    {
        /// <summary>
        /// c'tor. Initialize base memebers.
        /// </summary>
        /// <param name="rawByte">Actual data.</param>
        protected DataItemDescriptor(RawBytes rawByte)
        {
            // The raw bytes are stored as given, with no copy and no null check.
            this.RawByte = rawByte;
            // Every descriptor starts with its own empty context, so items never share one unless
            // Context is reassigned.
            this.Context = new ContextDescriptor();
            // -1 marks an identifier not yet assigned; the base class does nothing to enforce that
            // identifiers are unique.
            Identifer = -1;
        }
        
        /// <summary>
        /// Hold the raw bytes.
        /// </summary>
        public RawBytes RawByte { get; set; }

        /// <summary>
        /// Hold the resource's context.
        /// </summary>
        public ContextDescriptor Context { get; set; }

        /// <summary>
        /// indicates the data item descriptor identifer. 
        /// used for tracking and should always be unique
        /// </summary>
        public int Identifer { get; set; }
    }
}
