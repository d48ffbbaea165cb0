/*
 * Holds four collections of colliding names and carries them through ISerializable: policy names,
 * definition names, and item names and item values grouped under object keys. The default
 * constructor starts all four empty. The properties hand out the live collections, so callers fill
 * them in place rather than through setters. The serialization constructor reads each field under
 * the same key that GetObjectData writes, so renaming a key on only one side stops older streams
 * from being read.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Caltavex.Common.Policy
{
    [Serializable]
    public class CollisionsCheck : ISerializable
    {
        private List<string> policyNames_;
        private List<string> defNames_;
        /// <summary>
        /// Keys are plain objects compared with their own Equals, so a boxed int 5 and a boxed
        /// UInt64 5 are separate keys.
        /// </summary>
        private Dictionary<object, IList<string>> itemNames_;
        private Dictionary<object, IList<string>> itemValues_;

        public CollisionsCheck()
        {
            policyNames_ = new List<string>();
            defNames_ = new List<string>();
            itemNames_ = new Dictionary<object, IList<string>>();
            itemValues_ = new Dictionary<object, IList<string>>();
        }

        public IList<string> PolicyNames
        {
            get
            {
                return policyNames_;
            }
        }

        public IList<string> DefNames
        {
            get
            {
                return defNames_;
            }
        }

        /// <summary>
        /// Returns the field itself, typed as the interface, so entries added through it stay in
        /// this object and are serialized with it.
        /// </summary>
        public IDictionary<object, IList<string>> ItemNames
        {
            get
            {
                return itemNames_;
            }
        }

        public IDictionary<object, IList<string>> ItemValues
        {
            get
            {
                return itemValues_;
            }
        }

        #region ISerializable Members

        /// <summary>
        /// Constructor called when deserializing the class. This needs to be defined
        /// because of the ISerializable interface.
        /// </summary>
        /// <param name="info">Information needed to do the deserialization.</param>
        /// <param name="context">Context of the serialized object.</param>
        public CollisionsCheck(SerializationInfo info, StreamingContext context)
        {
            // GetValue throws SerializationException when a key is absent from the stream, so each
            // key read here must be written by GetObjectData.
            this.policyNames_ = (List<string>)info.GetValue("_policyNames", typeof(List<string>));
            this.defNames_ = (List<string>)info.GetValue("_defNames", typeof(List<string>));
            this.itemNames_ = (Dictionary<object, IList<string>>)info.GetValue("_itemNames", typeof(Dictionary<object, IList<string>>));
            this.itemValues_ = (Dictionary<object, IList<string>>)info.GetValue("_itemValues", typeof(Dictionary<object, IList<string>>));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_policyNames", this.policyNames_);
            info.AddValue("_defNames", this.defNames_);
            info.AddValue("_itemNames", this.itemNames_);
            info.AddValue("_itemValues", this.itemValues_);
        }

        #endregion
    }
}
