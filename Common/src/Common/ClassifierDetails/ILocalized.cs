namespace Caltavex.Common.ClassifierDetails
{
	/// <summary>
	/// An object whose texts depend on the culture: Localize (re)loads them in the culture set in
	/// LocalizationUtils.
	/// </summary>
	public interface ILocalized
	{
		void Localize();
	}
}
