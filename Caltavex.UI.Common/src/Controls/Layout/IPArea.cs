/*
 * Text box area for typing a dotted IPv4 address. It refuses any edit that would make the text
 * invalid: the last valid text is put back, and TextChanged subscribers only ever see valid text.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using Xceed.Editors;

using Caltavex.Utils;

namespace Caltavex.UI.Common.Controls.Layout
{
	public class IPArea : TextBoxArea
	{
		string _lastValidString = "";
		int _selectionAfterValidation = -1;

		protected override void OnTextChanged(EventArgs e)
		{
			if (!_Validate(Text))
			{
				// If the rejected text was longer, the caret is stored one place back, undoing the
				// typed character's advance.
				if (_lastValidString.Length < Text.Length)
					_selectionAfterValidation = this.SelectionStart - 1;
				else
					_selectionAfterValidation = this.SelectionStart;

				// Setting Text runs this method again with valid text, and that pass restores the
				// stored caret position.
				Text = _lastValidString;
			}
			else
			{
				_lastValidString = Text;
				if (_selectionAfterValidation != -1)
				{
					this.SelectionStart = _selectionAfterValidation;
					_selectionAfterValidation = -1;
				}

				base.OnTextChanged(e);
			}
		}

		public bool IsValidIP()
		{
			IList fields = TextUtils.SplitByDelimiter(Text, ".");
			if (fields.Count == 4)
				return true;

			return false;
		}
				
		private bool _Validate(string str)
        {
			bool valid = true;
			ArrayList list = new ArrayList(TextUtils.SplitByDelimiter(str, "."));
			if (list.Count <= 4)
			{
				// Four fields plus a trailing dot would start a fifth, so it is refused.
				if (list.Count == 4 && (str[str.Length - 1] == '.'))
					valid = false;
				else
				{
					foreach(String field in list)
					{
						if (! this._ValidateField(field))
						{
							valid = false;
							break;
						}
					}
				}
			}
			else
				valid = false;

			return valid;
		}

        private bool _ValidateField(string str)
        {
			bool valid = true;
			if (str != "")
			{
				for (int i=0;i < str.Length;++i)
				{
					if (! Char.IsDigit(str, i))
					{
						valid = false;
						break;
					}
				}

				if (valid)
				{
					int num;
				
					// TryParse also rejects digit strings too long for an int, so "300" and
					// "99999999999" both fail.
					valid = Int32.TryParse(str, out num) && num < 256;
				}
			}
			else
				valid = false;

			return valid;
        }
	}
}
