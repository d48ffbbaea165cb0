/*
 * Holds one constant, the EditGroup custom group type name.
 */
namespace Caltavex.Common.Policy
{
	abstract public class CustomGroupTypes
	{
 		public const string EDIT_GROUP = "EditGroup";
	}
}
