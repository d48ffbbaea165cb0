/*
 * Pairs one matched item with one of its locations, so each occurrence can be handled on its own;
 * Length is read from the item on each call.
 */
namespace Caltavex.Common.Events.Inspector
{
    public class MatchedItemLocation
    {
        MatchedItem _matchedItem;
        int _location;

        public MatchedItemLocation(MatchedItem item, int location)
        {
            _matchedItem = item;
            _location = location;
        }

        public MatchedItem MatchedItem
        {
            get { return _matchedItem; }
        }

        public int Location
        {
            get { return _location; }
        }

        public int Length
        {
            get { return _matchedItem.Length; }
        }
    }
}
