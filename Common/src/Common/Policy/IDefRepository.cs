/*
 * Saves policy definitions and machine policies, and stores string key/value data.
 */
using Caltavex.Common.Policy.Inspector;

namespace Caltavex.Common.Policy
{
	public interface IDefRepository
	{
		void SaveDef( PolicyDefinition def );
		void CommitMachinePolicy( DlpPolicy addedPolicy );
		void StoreData(string key, string value);
	}
}
