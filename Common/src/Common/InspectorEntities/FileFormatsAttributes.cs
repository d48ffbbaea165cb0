/*
 * An attribute for fields, allowed once per field and not inherited, that records a file category,
 * a visibility flag and an extensions string. Unset properties default to FileCategories.Other,
 * false and an empty string. Values are given as named arguments where the attribute is applied,
 * because the only constructor takes no parameters.
 */
namespace Caltavex.Common.InspectorEntities
{
    using System;

    [AttributeUsage(AttributeTargets.Field, AllowMultiple=false, Inherited=false)]
    public sealed class FileFormatsAttributes : Attribute
    {
        private FileCategories _category = FileCategories.Other;
        private bool _visible;
        private string _extensions = string.Empty;

        public FileFormatsAttributes()
        {												
        }

        public FileCategories Category
        {
            get
            {
                return this._category;
            }
            set
            {
                this._category = value;
            }
        }

        public bool Visible
        {
            get
            {
                return this._visible;
            }
            set
            {
                this._visible = value;
            }
        }

        public string Extensions
        {
            get
            {
                return this._extensions;
            }
            set
            {
                this._extensions = value;
            }
        }
    }
}
