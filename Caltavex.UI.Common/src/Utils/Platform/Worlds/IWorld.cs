/*
 * Contract for a toolbar world: set up from an XML element, then activated and deactivated,
 * exposing a name, title, three state images and a control, and raising ShowWorld to request a
 * world by name.
 */
using System.Xml;
using System.Windows.Forms;
using System.Drawing;

namespace Caltavex.UI.Common.Utils.Platform.Worlds
{
    /// <summary>
    /// Interface for all Caltavex toolbar worlds
    /// </summary>
    public interface IWorld
    {
        event ShowWorldHandler ShowWorld;
        void Initialize(XmlElement initElement);
        void Activate();
        void Deactivate();

        string WorldName { get;}

        string Title { get;}

        System.Drawing.Image Image{get;}

        System.Drawing.Image ImageHover { get; }

        System.Drawing.Image ImagePressed { get; }

        Control Control { get;}

        bool CanClose { get;}
    }

}
