/*
 * Records which ImportUIResults action an import takes when an incoming policy, definition, item
 * name or item value collides with an existing one, and answers lookups with a fallback default.
 * Policy and definition names map straight to an action. Item names and values are keyed first by
 * the definition id, converted to UInt64, and then by the string. A general action for a
 * definition takes precedence over every item-level entry for that definition. Instances come from
 * CreateImportSettings or from deserialization, and all seven fields travel through ISerializable.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Caltavex.Utils;

namespace Caltavex.Common.Policy
{
    [Serializable]
    public class ImportSettings : ISerializable
    {
        /// <summary>
        /// The action is used when there is no setting for a name collision.
        /// </summary>
        private ImportUIResults defaultAction_ = ImportUIResults.UseImported;

        /// <summary>
        /// Maps a definition name to an action; a name never set here resolves to defaultAction_ in
        /// GetDefNameCollisionAction.
        /// </summary>
        private Dictionary<string, ImportUIResults> defNameToAction_;

        /// <summary>
        /// Contains the settings for policy name collisions
        /// </summary>
        private Dictionary<string, ImportUIResults> policyNameToAction_;

        /// <summary>
        /// The outer key is a boxed UInt64 definition id and the inner key is an item name; each
        /// inner map is created by the first SetItemNameCollisionAction call for that id.
        /// </summary>
        private Dictionary<object, Dictionary<string, ImportUIResults>> itemNameToAction_;

        /// <summary>
        /// Laid out the same way as itemNameToAction_, but the inner keys are item values and the
        /// maps are filled by SetItemValueCollisionAction.
        /// </summary>
        private Dictionary<object, Dictionary<string, ImportUIResults>> itemValueToAction_;

        /// <summary>
        /// This map allows to put a single action (if we user agrees for all collisions, for  example).
        /// </summary>
        private Dictionary<object, ImportUIResults> defIdToActionForName_;

        /// <summary>
        /// This map allows to put a single action (if we user agrees for all collisions, for  example).
        /// </summary>
        private Dictionary<object, ImportUIResults> defIdToActionForValue_;

        /// <summary>
        /// The constructor is private, so instances come through CreateImportSettings. Every map
        /// starts empty, so each getter returns defaultAction until a matching Set call is made.
        /// </summary>
        private ImportSettings(ImportUIResults defaultAction)
        {
            this.defaultAction_ = defaultAction;

            this.defNameToAction_ = new Dictionary<string, ImportUIResults>();
            this.policyNameToAction_ = new Dictionary<string, ImportUIResults>();
            this.itemNameToAction_ = new Dictionary<object, Dictionary<string, ImportUIResults>>();
            this.itemValueToAction_ = new Dictionary<object, Dictionary<string, ImportUIResults>>();
            this.defIdToActionForName_ = new Dictionary<object, ImportUIResults>();
            this.defIdToActionForValue_ = new Dictionary<object, ImportUIResults>();
        }

        public static ImportSettings CreateImportSettings(ImportUIResults defaultAction)
        {
            return new ImportSettings(defaultAction);                                                     
        }

        /// <summary>
        /// Example: with a default of UseImported and no entry for "P1", this returns UseImported;
        /// after SetPolicyNameCollisionAction("P1", x) it returns x.
        /// </summary>
        public ImportUIResults GetPolicyNameCollisionAction(string policyName)
        {
            ArgumentGuard.NotNullOrEmpty(policyName, "policyName");

            // Look for an action set for this name, otherwise, take the default action
            ImportUIResults action;
            bool found = this.policyNameToAction_.TryGetValue(policyName, out action);
            if (!found)
                return this.defaultAction_;

            return action;
        }

        public void SetPolicyNameCollisionAction(string policyName, ImportUIResults action)
        {
            ArgumentGuard.NotNullOrEmpty(policyName, "policyName");

            // Indexer assignment replaces any earlier action for the same name rather than
            // throwing on a duplicate.
            this.policyNameToAction_[policyName] = action;
        }


        public ImportUIResults GetDefNameCollisionAction(string defName)
        {
            ArgumentGuard.NotNullOrEmpty(defName, "defName");

            // Look for an action set for this name, otherwise, take the default action
            ImportUIResults action;
            bool found = this.defNameToAction_.TryGetValue(defName, out action);
            if (!found)
                return this.defaultAction_;

            return action;
        }

        /// <summary>
        /// Entries set here are read only by GetDefNameCollisionAction; they do not affect
        /// item-level lookups.
        /// </summary>
        public void SetDefNameCollisionAction(string defName, ImportUIResults action)
        {
            ArgumentGuard.NotNullOrEmpty(defName, "defName");

            this.defNameToAction_[defName] = action;
        }

        
        /// <summary>
        /// Resolves in this order: the definition's general action, then the item-specific entry,
        /// then defaultAction_. Example: after SetGeneralActionForItemNameCollision(7, A) and
        /// SetItemNameCollisionAction(7, "n", B), this returns A for "n".
        /// </summary>
        public ImportUIResults GetItemNameCollisionAction(object definitionId, string itemName)
        {
            ArgumentGuard.NotNull(definitionId, "definitionId");
            ArgumentGuard.NotNullOrEmpty(itemName, "itemName");

            ImportUIResults itemNameAction;
            // First see if there is a general action for the Def Id
            UInt64 id = Convert.ToUInt64(definitionId);
            if (this.defIdToActionForName_.TryGetValue(id, out itemNameAction))
            {                                
                return itemNameAction;
            }


            // Otherwise, look for specific definition id
            Dictionary<string, ImportUIResults> defItemActionMap = null;
            // No inner map means no item action was ever set for this definition, so the default
            // applies.
            bool found = this.itemNameToAction_.TryGetValue(id, out defItemActionMap);
            if (!found)
                return this.defaultAction_;

            found = defItemActionMap.TryGetValue(itemName, out itemNameAction);
            if (!found)
                return this.defaultAction_;

            return itemNameAction;
        }

        public void SetItemNameCollisionAction(object definitionId, string itemName, ImportUIResults action)
        {
            ArgumentGuard.NotNull(definitionId, "definitionId");
            ArgumentGuard.NotNullOrEmpty(itemName, "itemName");

            Dictionary<string, ImportUIResults> defItemActionMap = null;
            // The setter must convert the same way as the getter; otherwise stored and looked-up
            // keys would be boxed as different types and would never match.
            UInt64 id = Convert.ToUInt64(definitionId);
            // Creates the inner map on the first item stored for this definition.
            if (!this.itemNameToAction_.TryGetValue(id, out defItemActionMap))
            {
                defItemActionMap = new Dictionary<string, ImportUIResults>();
                this.itemNameToAction_.Add(id, defItemActionMap);
            }

            // Overwrites any earlier action stored for the same item name.
            defItemActionMap[itemName] = action;
        }

        /// <summary>
        /// Uses the same precedence as the item-name lookup but reads the value maps; name settings
        /// and value settings for one definition are independent of each other.
        /// </summary>
        public ImportUIResults GetItemValueCollisionAction(object definitionId, string itemValue)
        {
            ArgumentGuard.NotNull(definitionId, "definitionId");
            ArgumentGuard.NotNullOrEmpty(itemValue, "itemValue");

            // First see if there is a general action for the Def Id
            ImportUIResults itemValueAction;
            UInt64 id = Convert.ToUInt64(definitionId);
            if (this.defIdToActionForValue_.TryGetValue(id, out itemValueAction))
            {                
                return itemValueAction;
            }


            // Otherwise, look for specific definition id
            Dictionary<string, ImportUIResults> defItemActionMap = null;
            
            if (!this.itemValueToAction_.TryGetValue(id, out defItemActionMap))
            {
                return this.defaultAction_;
            }

            if (!defItemActionMap.TryGetValue(itemValue, out itemValueAction))
            {
                return this.defaultAction_;
            }

            return itemValueAction;
        }

        public void SetItemValueCollisionAction(object definitionId, string itemValue, ImportUIResults action)
        {
            ArgumentGuard.NotNull(definitionId, "definitionId");
            ArgumentGuard.NotNullOrEmpty(itemValue, "itemValue");

            Dictionary<string, ImportUIResults> defItemActionMap = null;
            UInt64 id = Convert.ToUInt64(definitionId);
            if (!this.itemValueToAction_.TryGetValue(id, out defItemActionMap))
            {
                defItemActionMap = new Dictionary<string, ImportUIResults>();
                this.itemValueToAction_.Add(id, defItemActionMap);
            }

            defItemActionMap[itemValue] = action;
        }

        /// <summary>
        /// Overrides every item-name entry for this definition in GetItemNameCollisionAction
        /// without removing them. No method in this class clears a general action once it is set.
        /// </summary>
        public void SetGeneralActionForItemNameCollision(object definitionId, ImportUIResults action)
        {
            ArgumentGuard.NotNull(definitionId, "definitionId");

            UInt64 id = Convert.ToUInt64(definitionId);
            this.defIdToActionForName_[id] = action;
        }

        /// <summary>
        /// Works like SetGeneralActionForItemNameCollision but affects only
        /// GetItemValueCollisionAction.
        /// </summary>
        public void SetGeneralActionForItemValueCollision(object definitionId, ImportUIResults action)
        {
            ArgumentGuard.NotNull(definitionId, "definitionId");

            UInt64 id = Convert.ToUInt64(definitionId);
            this.defIdToActionForValue_[id] = action;
        }

        #region ISerializable Members

        /// <summary>
        /// Constructor called when deserializing the object. This needs to be defined
        /// because of the ISerializable interface.
        /// </summary>
        /// <param name="info">Information from the serialized object.</param>
        /// <param name="context">Context of the serialized object.</param>
        public ImportSettings(SerializationInfo info, StreamingContext context)
        {
            // The keys must match those written in GetObjectData; a missing key makes GetValue
            // throw, so a stream lacking any of the seven entries cannot be read.
            this.defNameToAction_ = (Dictionary<string, ImportUIResults>)info.GetValue("_defNameToAction",
                                                                              typeof(Dictionary<string, ImportUIResults>));
            this.policyNameToAction_ = (Dictionary<string, ImportUIResults>)info.GetValue("_policyNameToAction",
                                                                              typeof(Dictionary<string, ImportUIResults>));
            this.itemNameToAction_ = (Dictionary<object, Dictionary<string, ImportUIResults>>)info.GetValue("_itemNameToAction",
                                                                              typeof(Dictionary<object, Dictionary<string, ImportUIResults>>));
            this.itemValueToAction_ = (Dictionary<object, Dictionary<string, ImportUIResults>>)info.GetValue("_itemValueToAction",
                                                                              typeof(Dictionary<object, Dictionary<string, ImportUIResults>>));
            // Field initializers run before this body, so the UseImported initializer is replaced
            // here by the unboxed value from the stream.
            this.defaultAction_ = (ImportUIResults)info.GetValue("_defaultAction",
                                                                              typeof(ImportUIResults));
            this.defIdToActionForName_ = (Dictionary<object, ImportUIResults>)info.GetValue("_defIdToActionForName",
                                                                              typeof(Dictionary<object, ImportUIResults>));
            this.defIdToActionForValue_ = (Dictionary<object, ImportUIResults>)info.GetValue("_defIdToActionForValue",
                                                                              typeof(Dictionary<object, ImportUIResults>));
        }

        /// <summary>
        /// GetObjectData needs to be defined because of the ISerializable interface.
        /// </summary>
        /// <param name="info">Information for serialized object.</param>
        /// <param name="context">Context of the serialized object.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Writes all seven fields, including the default action, so a deserialized copy
            // answers lookups the same way as this one.
            info.AddValue("_defNameToAction", this.defNameToAction_);
            info.AddValue("_policyNameToAction", this.policyNameToAction_);
            info.AddValue("_itemNameToAction", this.itemNameToAction_);
            info.AddValue("_itemValueToAction", this.itemValueToAction_);
            info.AddValue("_defaultAction", this.defaultAction_);
            info.AddValue("_defIdToActionForName", this.defIdToActionForName_);
            info.AddValue("_defIdToActionForValue", this.defIdToActionForValue_);
        }

        #endregion
    }
}
