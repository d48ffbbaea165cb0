using System.Collections;

namespace Caltavex.Utils.DB
{
    /// <summary>Statements that DBManager runs one after the other, adding up the rows they touch.</summary>
    internal sealed class BulkNode : IBulkInsert, IBulkUpdate, IBulkDelete
    {
        public BulkNode(IEnumerable statements)
        {
            Statements = statements ?? new object[0];
        }

        public IEnumerable Statements { get; private set; }
    }
}
