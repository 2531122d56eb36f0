/*
 * Copies a CefSharp IMenuModel into a plain tree of BrowserMenuModel items, one item per menu
 * entry in the model's order. It recurses into submenus, so the tree holds labels, command ids,
 * state and children as plain values.
 */
using CefSharp;
using System;
using System.Runtime.InteropServices;

namespace EldaBex
{
	[ComVisible(false)]
	class BrowserMenuModel
	{
		internal string Label { get; set; }
		internal CefMenuCommand CommandId { get; set; }
		internal bool IsEnabled { get; set; }
		internal bool IsSeperator { get; set; }
		internal bool? IsChecked { get; set; }
		internal MenuItemType Type { get; set; }
		internal System.Collections.Generic.IList<BrowserMenuModel> SubMenus { get; set; }

		public static System.Collections.Generic.IList<BrowserMenuModel> GetMenuItems(IMenuModel model)
		{
			System.Collections.Generic.List<BrowserMenuModel> menuItems = new System.Collections.Generic.List<BrowserMenuModel>();

			for (var i = 0; i < model.Count; i++)
			{
				var menuItemType = model.GetTypeAt(i);
				// Stays null for every type other than Check, so IsChecked tells check items apart
				// from entries that have no check state.
				bool? checkStav = null;

				if (menuItemType == MenuItemType.Check)
				{
					checkStav = model.IsCheckedAt(i);
				}

				var subModel = model.GetSubMenuAt(i);
				// A null submodel gives null SubMenus rather than an empty list. The recursion
				// goes as deep as the menu nesting.
				var subMenu = subModel == null ? null : GetMenuItems(subModel);

				var item = new BrowserMenuModel
				{
					Label = model.GetLabelAt(i),
					CommandId = model.GetCommandIdAt(i),
					IsEnabled = model.IsEnabledAt(i),
					Type = menuItemType,
					IsSeperator = menuItemType == MenuItemType.Separator,
					IsChecked = checkStav,
					SubMenus = subMenu
				};
				menuItems.Add(item);
			}

			return menuItems;
		}
	}
}
