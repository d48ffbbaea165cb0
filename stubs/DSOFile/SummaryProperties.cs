// Stand-in for DSOFile's SummaryProperties and CustomProperties (see OleDocumentProperties.cs): the
// properties 005's DSOFileWrapper reads. A property the document lacks reads as null.
using System.Collections;
using System.Collections.Generic;

namespace DSOFile
{
    public class SummaryProperties
    {
        internal SummaryProperties(string title, string subject, string author, string template,
                                   object dateCreated, object dateLastSaved, string company)
        {
            Title = title;
            Subject = subject;
            Author = author;
            Template = template;
            DateCreated = dateCreated;
            DateLastSaved = dateLastSaved;
            Company = company;
        }

        public string Title { get; private set; }
        public string Subject { get; private set; }
        public string Author { get; private set; }
        public string Template { get; private set; }
        /// <summary>Local time of the document's creation (a DateTime), or null.</summary>
        public object DateCreated { get; private set; }
        public object DateLastSaved { get; private set; }
        public string Company { get; private set; }
    }

    public class CustomProperty
    {
        internal CustomProperty(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public object Value { get; private set; }
    }

    public class CustomProperties : IEnumerable<CustomProperty>
    {
        private readonly List<CustomProperty> properties_;

        internal CustomProperties(List<CustomProperty> properties)
        {
            properties_ = properties;
        }

        public IEnumerator<CustomProperty> GetEnumerator()
        {
            return properties_.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
