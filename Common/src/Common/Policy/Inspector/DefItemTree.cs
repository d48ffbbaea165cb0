/*
 * Fits DefItem into the tree-node role: it converts to itself, ignores the recursive flag, and
 * always reports its object type as DefItem.
 */
namespace Caltavex.Common.Policy.Inspector
{
    public partial class DefItem
    {

        #region Public Methods

        public DefItem ToDefItem()
        {
            return this;
        }

        public DefItem ToDefItem(bool recursive)
        {
            return ToDefItem();
        }

        #endregion

        #region Public Properties

        public DefObjType ObjType 
        {
            get { return DefObjType.DefItem; }
        }

        #endregion
    }
}
