/*
 * Crawler contract: Start, plus an event passing a sender and file path.
 */
namespace Caltavex
{
	public delegate void FileHandlerDelegate(object sender, string filePath);

	public interface ICrawler
	{
		event FileHandlerDelegate FileHandlerEvent;

		void Start();
	}
}
