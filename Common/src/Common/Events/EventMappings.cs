/*
 * Builds lookup tables once, at construction, for each data source type, linking event attribute
 * names to the table columns whose metadata lists them. Later calls only read those tables and
 * answer lookups in both directions. A separate static helper reads the dispatched id attached to
 * an event id enum value.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Caltavex.Common.Queries;
using Caltavex.Utils;
using Caltavex.Utils.Exceptions;


namespace Caltavex.Common.Events
{
    public class EventMappings
    {
        private const char AttributeDelimiter = ',';
        /// <summary>
        /// For each source type, maps an event attribute's value string to the column that carries
        /// it; several attributes may point to the same column.
        /// </summary>
        private readonly IDictionary<DataSource.Types, IDictionary<string, DataSourceColumn>> _attributeToColumn;
        /// <summary>
        /// For each source type, lists the columns that carry at least one attribute, each once, in
        /// the order first met.
        /// </summary>
        private readonly IDictionary<DataSource.Types, IList<DataSourceColumn>> _mappedColumns;
        
        /// <summary>
        /// Every source type gets both tables even when no column has metadata, so lookups for a
        /// configured type never miss the outer key. Each comma-separated metadata entry is trimmed
        /// and must name a public field of Event.Attributes. The stored key is that field's static
        /// value as text, not the entry itself. A repeated source type, or an attribute listed
        /// twice within one source, makes Dictionary.Add throw ArgumentException; an unknown name
        /// also throws.
        /// </summary>
        public EventMappings(DataSourceConfig config)
        {        
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }
            _attributeToColumn = new Dictionary<DataSource.Types, IDictionary<string, DataSourceColumn>>();
            _mappedColumns = new Dictionary<DataSource.Types, IList<DataSourceColumn>>();
            foreach (DataSource source in config)
            {
                _attributeToColumn.Add(source.Type, new Dictionary<string,DataSourceColumn>());
                _mappedColumns.Add(source.Type, new List<DataSourceColumn>());
                foreach (DataSourceColumn column in source)
                {
                    if (column.Metadata != null)
                    {
                        string[] attributes = column.Metadata.Split(AttributeDelimiter);
                        foreach (string attribute in attributes)
                        {
                            // Skips blank entries, so metadata such as "A,,B" or "A, B," yields
                            // only A and B.
                            if (attribute.Trim().Length != 0)
                            {
                                // Keeps the column list unique: a column listing two attributes is
                                // added only once.
                                if (!_mappedColumns[source.Type].Contains(column))
                                {
                                    _mappedColumns[source.Type].Add(column);
                                }
                                FieldInfo field = typeof(Event.Attributes).GetField(attribute.Trim());
                                if (field == null)
                                {
                                    throw new ArgumentException(string.Format("invalid event attribute '{0}'", attribute));
                                }
                                _attributeToColumn[source.Type].Add(field.GetValue(null).ToString(), column);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for an unmapped attribute, but a source type missing from the config throws
        /// KeyNotFoundException.
        /// </summary>
        public DataSourceColumn GetColumn(DataSource.Types type, string eventAttribute) 
        {
            return _attributeToColumn[type].ContainsKey(eventAttribute) ?
                _attributeToColumn[type][eventAttribute] : null;
        }

        /// <summary>
        /// Performs a reverse lookup by linear scan, comparing column names case-sensitively. When
        /// several attributes share the column, whichever the dictionary yields first is returned.
        /// </summary>
        public string GetAttribute(DataSource.Types type, string columnName)
        {
            foreach(KeyValuePair<string, DataSourceColumn> pair in _attributeToColumn[type])
            {
                if (pair.Value.Name.Equals(columnName))
                {
                    return pair.Key;
                }
            }
            return null;
        }

        public bool IsMappedToTable(DataSource.Types type, string eventAttribute) 
        {
            return _attributeToColumn[type].ContainsKey(eventAttribute);
        }

        /// <summary>
        /// Returns the stored list itself, so any change a caller makes shows up in later calls.
        /// </summary>
        public ICollection<DataSourceColumn> GetMappedColumns(DataSource.Types type)
        {
            return _mappedColumns[type];
        }

        /// <summary>
        /// Returns 0 when the enum value has no DispatchedEventIDAttribute.
        /// </summary>
        public static ushort GetDispatchedEventId(Event.Ids id)
        {
            Event.DispatchedEventIDAttribute attribute = ReflectionUtils.GetEnumValueAttribute<Event.Ids>(id, typeof(Event.DispatchedEventIDAttribute)) as Event.DispatchedEventIDAttribute;
            if (attribute == null)
            {
                return (ushort) 0;
            }
            return attribute.Id;
        }
    }
}
