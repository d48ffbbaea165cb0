/*
 * Two modes telling whether a color key is treated as transparent or opaque.
 */
using System.Windows.Forms;
using Caltavex.UI.Common.Utils;

namespace Caltavex.UI.Common.Utils
{
    /// <summary>
    /// Transparency mode
    /// </summary>
    public enum TransparencyMode
    {
        ColorKeyTransparent,
        ColorKeyOpaque,
    }

}
