namespace Caltavex.Utils.DB
{
    /// <summary>A table by name, in a FROM clause maybe under an alias.</summary>
    internal sealed class TableNode : SqlNode, ITableName, IFromTable
    {
        private readonly string alias_;

        public TableNode(string name)
            : this(name, null)
        {
        }

        public TableNode(string name, string alias)
        {
            Name = name;
            alias_ = alias;
        }

        public string Name { get; set; }

        public ITableName Table
        {
            get { return this; }
        }

        internal override string ToSql(SqlWriter writer)
        {
            string sql = writer.Dialect.Identifier(Name);
            return alias_ == null ? sql : sql + " " + writer.Dialect.Identifier(alias_);
        }
    }
}
