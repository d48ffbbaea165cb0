using System;
using System.Security;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Caltavex.Common.Policy {
	#region Checks

	/// <summary>
	/// represents a list of collisions checks to perform
	/// </summary>
	[Serializable]
	public class CollisionsCheckList: ISerializable {
		/// <summary>
		/// The "general" key is reserved. SetCheck refuses it, so GeneralCheck always finds an
		/// entry in a list built by the default constructor.
		/// </summary>
		private const string GeneralCheckerName = "general";

		private Dictionary<string, CollisionsCheck> checkList_;


		/// <summary>
		/// Constructs a list with a default checker
		/// </summary>
		public CollisionsCheckList() {
			// A capacity of one fits the single default entry; checks added later through SetCheck
			// grow the dictionary.
			checkList_ = new Dictionary<string, CollisionsCheck>(1);

			checkList_.Add(GeneralCheckerName, new CollisionsCheck());
		}

		/// <summary>
		/// returns the default checker
		/// </summary>
		public CollisionsCheck GeneralCheck {
			get {
				// Throws KeyNotFoundException if a deserialized dictionary lacks the general
				// entry.
				return checkList_[GeneralCheckerName];
			}
		}

		/// <summary>
		/// Gets the check with the input key or null if there is none
		/// </summary>
		/// <param name="checkKey">the checke's key</param>
		/// <returns>the check, or null</returns>
		public CollisionsCheck GetCheck(string checkKey) {
			if (checkList_.ContainsKey(checkKey)) {
				return checkList_[checkKey];
			}

			return null;
		}

		/// <summary>
		/// Sets the check to replace the input key
		/// </summary>
		/// <param name="checkKey">the checke's key</param>
		/// <param name="check">The check</param>
		public void SetCheck(string checkKey, CollisionsCheck check) {
			// The general check cannot be replaced, only changed through GeneralCheck.
			if (checkKey == GeneralCheckerName) {
				throw new ArgumentException("The check key cannot be the same as the general check key", "checkKey");
			}

			// Indexer assignment adds a new key or overwrites an existing one, so a duplicate key
			// replaces the earlier check.
			checkList_[checkKey] = check;
		}

	#region ISerializable Members
		public CollisionsCheckList(SerializationInfo info, StreamingContext context) {
			// The "_checkList" name must match the one written in GetObjectData.
			checkList_ = (Dictionary<string, CollisionsCheck>) info.GetValue("_checkList", typeof(Dictionary<string, CollisionsCheck>)); 
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context) {
			info.AddValue("_checkList", checkList_); 
		}
	#endregion
	}
	#endregion
}
