/*
 * A serializable, field-only record for one check-list row: an id of any type, display text,
 * tooltip text and checked state. The parameterless constructor leaves every field at its default.
 */
using System;

namespace Caltavex.UI.Common.Messaging
{
    /// <summary>
    /// Represnt a entry in check list
    /// </summary>
    [Serializable]
    public class CheckListEntry
    {
        public object Id;

        public string Text; 
        
        public string ToolTipText;

        public bool IsChecked;

        public CheckListEntry()
        {
        }

        public CheckListEntry(object id, string text, string toolTipText, bool isChecked)
        {
            this.Id = id;
            this.Text = text;
            this.ToolTipText = toolTipText;
            this.IsChecked = isChecked;
        }
    }
}
