/*
 * Export and import scopes, numbered 0 through 2 by position.
 */
namespace Caltavex.Common.Policy
{
	public enum ExportImportScope
	{
		Definition,
		Item,
		Policy
	}
}
