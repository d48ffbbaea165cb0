/*
 * Maps a directory object's type, held in an Xceed grid cell as a boxed
 * DirectoryObject.ObjectType, to one of six icons for display. Two viewers do the same mapping
 * through different grid extension points. DirectoryObjectViewer3_2 overrides GetImageCore of the
 * grid's ImageViewer and leaves measuring and drawing to that base class. DirectoryObjectViewer2_5
 * implements ICellViewer and measures and paints the icon itself. Each class loads its six images
 * once, in its static constructor, into static fields shared by every instance: the 3_2 viewer
 * reads them from the executing assembly's resources, and the 2_5 viewer from a separate DLL
 * loaded from disk.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Caltavex.Common.Domain;
using Caltavex.Utils;

namespace Caltavex.UI.Common.Controls.Basic
{
    /// <summary>
    /// Relies on the ImageViewer base to size and draw the cell; the only thing it supplies is
    /// which image goes with each cell value.
    /// </summary>
    class DirectoryObjectViewer3_2 : Xceed.Grid.Viewers.ImageViewer
    {
        /// <summary>
        /// Passed with a namespace and one of the file names below to GetImageFromResource to find
        /// each image; DirectoryObjectViewer2_5 uses the same values against another assembly.
        /// </summary>
        private const string _PATH = ".Images.ObjectImages.";
        private const string _COMPUTER = "ObjectType-Computer.gif";
        private const string _USER = "ObjectType-User.gif";
        private const string _GROUP = "ObjectType-Group.gif";
        private const string _DOMAIN = "ObjectType-Domain.gif";
        private const string _ORGANIZATION = "ObjectType-Organization.gif";
        private const string _OU = "ObjectType-OU.gif";

        /// <summary>
        /// Static, so the images are loaded once per type and the same Image objects are handed out
        /// for every cell; the static constructor fills them before any instance is created or
        /// GetImageCore is called.
        /// </summary>
        private static Image _computerImg;
        private static Image _userImg;
        private static Image _ouImg;
        private static Image _domainImg;
        private static Image _groupImg;
        private static Image _organizationImg;

        public DirectoryObjectViewer3_2()
            : base()
        {
            base.ImageAlignment = Xceed.Grid.Viewers.ViewerImageAlignment.ImageAlignment;
        }

        static DirectoryObjectViewer3_2()
        {
            // Resources are looked up in the assembly that holds this class, under this class's
            // namespace, so moving the class to another namespace changes the namespace passed to
            // the lookup.
            Assembly assembly = Assembly.GetExecutingAssembly();
            string nameSpace = typeof(DirectoryObjectViewer3_2).Namespace;
            _computerImg = Caltavex.UI.Common.Utils.ControlUtils.GetImageFromResource(assembly, nameSpace, _PATH, _COMPUTER);
            _userImg = Caltavex.UI.Common.Utils.ControlUtils.GetImageFromResource(assembly, nameSpace, _PATH, _USER);
            _groupImg = Caltavex.UI.Common.Utils.ControlUtils.GetImageFromResource(assembly, nameSpace, _PATH, _GROUP);
            _organizationImg = Caltavex.UI.Common.Utils.ControlUtils.GetImageFromResource(assembly, nameSpace, _PATH, _ORGANIZATION);
            _ouImg = Caltavex.UI.Common.Utils.ControlUtils.GetImageFromResource(assembly, nameSpace, _PATH, _OU);
            _domainImg = Caltavex.UI.Common.Utils.ControlUtils.GetImageFromResource(assembly, nameSpace, _PATH, _DOMAIN);
        }

        #region ImageViewer Members

        /// <summary>
        /// Called by the ImageViewer base for each cell value. It returns the shared static image
        /// for the type, or null when the value is null, DBNull or an ObjectType member not listed
        /// in the switch, so those cells show no icon.
        /// </summary>
        protected override Image GetImageCore(object value,
            Xceed.Grid.CellImageFormatInfo formatInfo,
            Xceed.Grid.GridElement gridElement)
        {
            Image img = null;
            // Null or DBNull cells get no image; any other value must be a boxed ObjectType.
            if (value == null || (value is DBNull))
            {
                return null;
            }
            DirectoryObject.ObjectType type = (DirectoryObject.ObjectType)value;
            switch (type)
            {
                case DirectoryObject.ObjectType.Computer:
                    {
                        img = _computerImg;
                        break;
                    }

                case DirectoryObject.ObjectType.User:
                    {
                        img = _userImg;
                        break;
                    }

                case DirectoryObject.ObjectType.Domain:
                    {
                        img = _domainImg;
                        break;
                    }

                case DirectoryObject.ObjectType.Organization:
                    {
                        img = _organizationImg;
                        break;
                    }

                case DirectoryObject.ObjectType.OU:
                    {
                        img = _ouImg;
                        break;
                    }

                case DirectoryObject.ObjectType.Group:
                    {
                        img = _groupImg;
                        break;
                    }

            }//switch
            return img;

        }

        #endregion
    }


    /// <summary>
    /// The grid asks GetFittedHeight and GetFittedWidth for the cell's size and PaintCellValue to
    /// draw it; each of these checks for null or DBNull and then goes through _GetImage for the
    /// icon.
    /// </summary>
    class DirectoryObjectViewer2_5 : Xceed.Grid.ICellViewer
    {
        private const string _PATH = ".Images.ObjectImages.";
        private const string _COMPUTER = "ObjectType-Computer.gif";
        private const string _USER = "ObjectType-User.gif";
        private const string _GROUP = "ObjectType-Group.gif";
        private const string _DOMAIN = "ObjectType-Domain.gif";
        private const string _ORGANIZATION = "ObjectType-Organization.gif";
        private const string _OU = "ObjectType-OU.gif";

        private static Image _computerImg;
        private static Image _userImg;
        private static Image _ouImg;
        private static Image _domainImg;
        private static Image _groupImg;
        private static Image _organizationImg;

        /// <summary>
        /// Builds the DLL path from the directory of this assembly's CodeBase, then loads that file
        /// and reads all six images from it under the SecurityPolicy namespace rather than this
        /// class's own. If the file cannot be loaded, the exception leaves the static constructor
        /// and any use of the type fails with TypeInitializationException.
        /// </summary>
        static DirectoryObjectViewer2_5()
        {
            string exeFileName = FileUtils.ExtractDirectoryPathFromFileUri(Assembly.GetExecutingAssembly().CodeBase)
                + "\\Admin.UI.Controls.SecurityPolicy.dll";
            Assembly spcAsm = Assembly.LoadFile(exeFileName);
            string nameSpace = "Caltavex.UI.Common.Controls.SecurityPolicy";
            _computerImg = Caltavex.UI.Common.Utils.ControlUtils.GetImageFromResource(spcAsm, nameSpace, _PATH, _COMPUTER);
            _userImg = Caltavex.UI.Common.Utils.ControlUtils.GetImageFromResource(spcAsm, nameSpace, _PATH, _USER);
            _groupImg = Caltavex.UI.Common.Utils.ControlUtils.GetImageFromResource(spcAsm, nameSpace, _PATH, _GROUP);
            _organizationImg = Caltavex.UI.Common.Utils.ControlUtils.GetImageFromResource(spcAsm, nameSpace, _PATH, _ORGANIZATION);
            _ouImg = Caltavex.UI.Common.Utils.ControlUtils.GetImageFromResource(spcAsm, nameSpace, _PATH, _OU);
            _domainImg = Caltavex.UI.Common.Utils.ControlUtils.GetImageFromResource(spcAsm, nameSpace, _PATH, _DOMAIN);
        }

        #region ICellViewer Members

        /// <summary>
        /// Reports the icon's pixel height, and 0 for null or DBNull so that empty cells add no row
        /// height; the mode argument is not consulted.
        /// </summary>
        public int GetFittedHeight(Xceed.Grid.Cell cell, Xceed.Grid.AutoHeightMode mode)
        {
            if (cell.Value == null || (cell.Value is DBNull))
            {
                return 0;
            }

            return _GetImage(cell.Value).Height;
        }


        /// <summary>
        /// Same rule as GetFittedHeight, but for width; it returns the icon's own width, without
        /// the 2-pixel left offset that PaintCellValue uses.
        /// </summary>
        public int GetFittedWidth(Xceed.Grid.Cell cell)
        {
            if (cell.Value == null || (cell.Value is DBNull))
            {
                return 0;
            }

            return _GetImage(cell.Value).Width;
        }


        /// <summary>
        /// Draws the icon 2 pixels from the left and returns true; like the measuring methods, it
        /// draws nothing for null or DBNull cells.
        /// </summary>
        public bool PaintCellValue(Xceed.Grid.GridPaintEventArgs e, Xceed.Grid.Cell cell)
        {
            if (cell.Value == null || (cell.Value is DBNull))
            {
                return true;
            }

            // Drawn at x = 2, y = 0 in the coordinates of the Graphics the grid supplies.
            e.Graphics.DrawImage(_GetImage(cell.Value), 2, 0);
            return true;
        }

        #endregion

        /// <summary>
        /// Same type-to-image mapping as DirectoryObjectViewer3_2.GetImageCore, but with no null
        /// check, so callers filter out null and DBNull first, as all three ICellViewer methods
        /// here do; members not listed in the switch give null.
        /// </summary>
        private static Image _GetImage(object val)
        {
            Image img = null;
            DirectoryObject.ObjectType type = (DirectoryObject.ObjectType)val;
            switch (type)
            {
                case DirectoryObject.ObjectType.Computer:
                    {
                        img = _computerImg;
                        break;
                    }

                case DirectoryObject.ObjectType.User:
                    {
                        img = _userImg;
                        break;
                    }

                case DirectoryObject.ObjectType.Domain:
                    {
                        img = _domainImg;
                        break;
                    }

                case DirectoryObject.ObjectType.Organization:
                    {
                        img = _organizationImg;
                        break;
                    }

                case DirectoryObject.ObjectType.OU:
                    {
                        img = _ouImg;
                        break;
                    }

                case DirectoryObject.ObjectType.Group:
                    {
                        img = _groupImg;
                        break;
                    }

            }//switch
            return img;
        }

    }//end class
}
