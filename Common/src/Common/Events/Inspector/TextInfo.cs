/*
 * Holds a piece of text together with the Context derived for it; both properties are plain
 * read-write fields with no checks, so either may be null.
 */
#pragma warning disable 1591
using Caltavex.Common.Policy.Inspector;

namespace Caltavex.Common.Events.Inspector
{
    public class TextInfo
    {
        private string _Text;
        private Context _DerivedContextInformation;

        public Context DerivedContextInformation
        {
            get { return _DerivedContextInformation; }
            set { _DerivedContextInformation = value; }
        }

        public string Text
        {
            get { return _Text; }
            set { _Text = value; }
        }
    }
}
