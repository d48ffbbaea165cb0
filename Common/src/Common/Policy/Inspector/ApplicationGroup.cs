/*
 * Wraps a DefItem and exposes its value as Id, together with its built-in flag, name, description
 * and last-saved time. The name and description setters write straight through to the wrapped
 * item, so the changes are seen by anything else holding the same DefItem.
 */
using System;
using System.Data.Common;


using System.Xml.XPath;
using Caltavex.Utils.Exceptions;

using Caltavex.Common.Policy.Inspector;


namespace Caltavex.Common.Policy.Inspector {
    /// <summary>
    /// Represents application group
    /// </summary>
    [Serializable]
    public class ApplicationGroup {

        #region Class Members

        /// <summary>
        /// The only state; every property reads or writes it, and ToDefItem hands it back.
        /// </summary>
        private DefItem _item;

        #endregion
        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="item">Managed defitem</param>
        public ApplicationGroup(DefItem item){
            _item = item;     
        }

        #endregion

        #region Public Methods
        public DefItem ToDefItem() {
            return _item;
        }

        /// <summary>
        /// The recursive flag is ignored, so both overloads return the same wrapped item.
        /// </summary>
        public DefItem ToDefItem(bool recursive) {
            return ToDefItem();
        }
        #endregion
        #region Properties
        public object Id {
            get {
                return _item.Value;
            }
        }

        public bool BuiltIn {
            get {
                return _item.BuiltIn;
            }
        }

        public string Name {
            get {
                return _item.Name;
            }
            set {
                _item.Name = value;
            }
        }

        public string Description {
            get {
              return _item.Description;
            }
            set {
              _item.Description = value;
            }
        }

        public DateTime LastSaved {
            get {
              return _item.LastSaved;
            }
        }

        #endregion
    }
   
}
