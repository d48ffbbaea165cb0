/*
 * Builds Qios context menus from menu configuration and reuses the base manager's item creation.
 */
using System.Drawing;
using System.ComponentModel;
using System.Security.Permissions;
using System.Runtime.Serialization.Formatters;
using Qios.DevSuite.Components;
using Caltavex.Utils.Platform.Menus;


namespace Caltavex.UI.Common.Utils.Platform.Menus
{
	public class QiosContextMenuManager : QiosMenuManager
	{
		#region contruction

		public QiosContextMenuManager(IMenuConfigurationSource configSource, string baseName):base(configSource,baseName)
		{
		}

		#endregion

		#region menus build up

		/// <summary>
		/// Adds each direct child config as a top-level item built by CreateMenuItem_, and sets the
		/// main menu border white for the Default scheme.
		/// </summary>
		protected override Component BuildMenu_(MenuItemConfig menuConfig)
		{
			QContextMenuWrapper menu = new QContextMenuWrapper();
			menu.ColorScheme.MainMenuBorder.SetColor("Default",Color.White,false);
			foreach(MenuItemConfig iChildMenuItemConfig in menuConfig.Children)
				menu.MenuItems.Add(this.CreateMenuItem_(iChildMenuItemConfig));
			return menu;
		}

		#endregion
	}
}
