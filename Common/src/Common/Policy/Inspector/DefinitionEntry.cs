/*
 * Names an item within one revision of a policy definition as a value of definition id, optional
 * item id and revision, and converts it to and from comma-separated text. The text has three
 * fields, or two when there is no item id; parsing reads both ids as Int32 and the revision as
 * UInt32.
 */
using System;
using System.Text;

using Caltavex.Utils.Exceptions;

namespace Caltavex.Common.Policy.Inspector
{
    public struct DefinitionEntry
    {
        public const string DefinitionEntrySeparator = ",";

        private object defId_;
		private object itemId_;
		private UInt32 defRev_;
		
		public DefinitionEntry(object defId, object itemId, UInt32 defRev)
		{
            this.defId_ = defId;
			this.itemId_ = itemId;
			this.defRev_ = defRev;
        }

        public DefinitionEntry(string entry)
        {
            if (entry == null)
            {
                throw new ArgumentNullException("entry");
            }
            if (entry.Length == 0)
            {
                throw new SOperationAbortedException(Caltavex.Utils.Exceptions.Errors.E_INVALID_PARAMETERS, "Cannot accept empty entry string");
            }

            // Empty parts are kept, so "12,,5" gives three fields and then fails converting the
            // empty item id.
            String[] entriesSplit = entry.Split(new String[1] { DefinitionEntrySeparator }, StringSplitOptions.None);
			if (entriesSplit.Length != 2 && entriesSplit.Length != 3)
			{
				throw new SOperationAbortedException(Caltavex.Utils.Exceptions.Errors.E_INVALID_PARAMETERS, "Invalid entry string");
			}
			
            try
			{
                this.defId_ = Convert.ToInt32(entriesSplit[0]);
				// For example "12,34,5" gives definition 12, item 34, revision 5, while "12,5"
				// gives definition 12, no item, revision 5.
				if (entriesSplit.Length== 3)
				{
					this.itemId_ = Convert.ToInt32(entriesSplit[1]);
                    this.defRev_ = Convert.ToUInt32(entriesSplit[2]);
				}
				else	// Length == 2
				{
					this.itemId_ = null;
                    this.defRev_ = Convert.ToUInt32(entriesSplit[1]);
				}
			}
			catch (Exception e)
			{
                // Format and overflow errors, such as a negative revision, are rethrown as an
                // invalid-parameters abort.
                throw SOperationAbortedException.FromException(e, Caltavex.Utils.Exceptions.Errors.E_INVALID_PARAMETERS, "The input entry string could not be parsed");
				
			}
        }

		#region Public Properties

		public object DefId
		{
			get {return this.defId_;}
		}
		
		public object ItemId
		{
			get {return this.itemId_;}
		}

		public UInt32 DefRevision 
		{
			get {return this.defRev_;}
		}
		#endregion
		
		#region Public Methods
		public override string ToString() 
		{
            // An entry without a definition id, including a default struct value, cannot be
            // written.
            if (this.defId_ == null)
            {
                throw new SOperationAbortedException(Caltavex.Utils.Exceptions.Errors.E_CANNOT_GENERATE_ENTRY_STRING_OFFLINE_1001, "Cannot generate entry string for an offline item");
            }

            StringBuilder sb = new StringBuilder(this.defId_.ToString());
            sb.Append(DefinitionEntrySeparator);

		    // A null item id is left out together with its separator, giving the two-field form
		    // that the parsing constructor accepts.
		    if (itemId_ != null)
                {
                sb.Append(this.itemId_.ToString());
                sb.Append(DefinitionEntrySeparator);
		    }

            sb.Append(this.defRev_.ToString());

            return sb.ToString();
        }

		#endregion Public Methods
    }
}
