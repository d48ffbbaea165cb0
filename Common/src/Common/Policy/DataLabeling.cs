/*
 * Two labeling states, NotDefined (0) and DataLabel (1), numbered by position.
 */
namespace Caltavex.Common.Policy
{
	public enum DataLabeling
	{
		NotDefined,
		DataLabel
	}
}
