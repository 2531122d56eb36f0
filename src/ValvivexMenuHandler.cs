/*
 * Replaces Chromium's context menu with a WinForms menu for a CefSharp browser.
 * OnBeforeContextMenu rebuilds the CEF menu model with navigation, print, a zoom submenu and, when
 * configured, developer tools. RunContextMenu then turns that model into a WinForms ContextMenu at
 * the click position and cancels CEF's callback, so choices come back through
 * OnContextMenuCommand, which runs the command. Top-level items call it with the captured frame
 * and parameters; submenu items go through OnClick_SubMenu, which relies on the browser stored by
 * the last RunContextMenu. Zoom choices are not applied here but raised as OnUserChangeSize with a
 * Chromium zoom level.
 */
using CefSharp;
using CefSharp.WinForms;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using valvivex.logger;
using System.Runtime.InteropServices;

namespace EldaBex
{
    [ComVisible(false)]
    [Description("Pro nastavení popup menu nad chromiem.")]
    [Guid("4E9BA021-3416-4D93-A95A-72117E38A8A8")]
    internal class ValvivexMenuHandler
        : IContextMenuHandler
    {
        /// <summary>
        /// Obsluhovaná volba v popup-menu (volba velikosti zobrazení).
        /// </summary>
        public event EventHandler<DoubleEvents> OnUserChangeSize;

        /// <summary>
        /// Custom command ids start at 26500, the start of CEF's user command range, so they cannot
        /// collide with built-in CefMenuCommand values; ZoomMenu names only the submenu, and each
        /// SetZoom id maps to one percentage in OnContextMenuCommand.
        /// </summary>
        const int ZoomMenu      = 26500;
        const int SetZoom30     = 26501;
        const int SetZoom50     = 26502;
        const int SetZoom75     = 26503;
        const int SetZoom100    = 26504;
        const int SetZoom125    = 26505;
        const int SetZoom150    = 26506;
        const int SetZoom175    = 26507;
        const int SetZoom200    = 26508;
        const int SetZoom250    = 26509;
        const int SetZoom300    = 26510;
        const int ShowDevTools  = 26511;
        const int PrintAsPdf    = 26512;

        /// <summary>
        /// Both fields are overwritten on every RunContextMenu call and read by OnClick_SubMenu,
        /// whose click event carries no browser; if one handler served several browsers, a submenu
        /// click would act on whichever browser opened a menu last.
        /// </summary>
        private IWebBrowser browserControl;
        private IBrowser browser;

        public ValvivexMenuHandler()
        {
            Logger.Method();
        }

        public void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model)
        {
            // Clearing drops Chromium's default entries, so only the items added below reach
            // RunContextMenu.
            model.Clear();

            model.AddItem(CefMenuCommand.Back, BrowserResources.ButtonBackCaption);
            // The enabled state reflects the history at the moment the menu opens and is copied
            // into the WinForms item by CreateMenuItem.
            model.SetEnabled(CefMenuCommand.Back, browser.CanGoBack);

            model.AddItem(CefMenuCommand.Forward, BrowserResources.ButtonForewardCaption);
            model.SetEnabled(CefMenuCommand.Forward, browser.CanGoForward);

            model.AddItem(CefMenuCommand.Reload, BrowserResources.ButtonRefreshCaption);
            model.AddSeparator();

            model.AddItem(CefMenuCommand.Print, BrowserResources.ButtonPrintCaption);

            // The submenu's own id is not matched by any case in OnContextMenuCommand, so clicking
            // the parent does nothing; only its ten children act. Labels are a trimmed resource
            // prefix followed by the percentage.
            IMenuModel submenu = model.AddSubMenu((CefMenuCommand)ZoomMenu, BrowserResources.MenuPageSizeCaption);
            submenu.AddItem((CefMenuCommand)SetZoom30, $"{BrowserResources.MenuPageSizeSetTo.Trim()} 30%");
            submenu.AddItem((CefMenuCommand)SetZoom50, $"{BrowserResources.MenuPageSizeSetTo.Trim()} 50%");
            submenu.AddItem((CefMenuCommand)SetZoom75, $"{BrowserResources.MenuPageSizeSetTo.Trim()} 75%");
            submenu.AddItem((CefMenuCommand)SetZoom100, $"{BrowserResources.MenuPageSizeSetTo.Trim()} 100%");
            submenu.AddItem((CefMenuCommand)SetZoom125, $"{BrowserResources.MenuPageSizeSetTo.Trim()} 125%");
            submenu.AddItem((CefMenuCommand)SetZoom150, $"{BrowserResources.MenuPageSizeSetTo.Trim()} 150%");
            submenu.AddItem((CefMenuCommand)SetZoom175, $"{BrowserResources.MenuPageSizeSetTo.Trim()} 175%");
            submenu.AddItem((CefMenuCommand)SetZoom200, $"{BrowserResources.MenuPageSizeSetTo.Trim()} 200%");
            submenu.AddItem((CefMenuCommand)SetZoom250, $"{BrowserResources.MenuPageSizeSetTo.Trim()} 250%");
            submenu.AddItem((CefMenuCommand)SetZoom300, $"{BrowserResources.MenuPageSizeSetTo.Trim()} 300%");

            // Developer tools are offered only when the MsqlLog app setting exists and is not
            // whitespace; a missing key gives null and hides the item.
            if(!string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["MsqlLog"]))
            {
                model.AddSeparator();
                model.AddItem((CefMenuCommand)ShowDevTools, "Devtools");
            }
        }

        public bool OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags)
        {
            var url = browser.MainFrame.Url;
            ChromiumWebBrowser web = (ChromiumWebBrowser)browserControl;
            double newValue = 0.0;
            // Custom ids and CefMenuCommand values share one switch by casting to int; an id
            // matching no case does nothing.
            switch ((int)commandId)
            {
                case SetZoom30:     // ZOOM 30
                    // Chromium zoom levels grow by a factor of 1.2 per step, so a percentage maps
                    // to log base 1.2 of its factor: 200% gives ln 2 / ln 1.2 ≈ 3.80, 50% gives ≈
                    // -3.80, and 100% gives 0, which is why that case passes 0.0 directly.
                    newValue = Math.Log(0.30f, 1.2);
                    ChangeZoom(web, newValue, url);
                    break;
                case SetZoom50:     // ZOOM 50
                    newValue = Math.Log(0.50, 1.2);
                    ChangeZoom(web, newValue, url);
                    break;
                case SetZoom75:     // ZOOM 75
                    newValue = Math.Log(0.75, 1.2);
                    ChangeZoom(web, newValue, url);
                    break;
                case SetZoom100:      // ZOOM 100
                    ChangeZoom(web, 0.0, url);
                    break;
                case SetZoom125:     // ZOOM 125
                    newValue = Math.Log(1.25, 1.2);
                    ChangeZoom(web, newValue, url);
                    break;
                case SetZoom150:     // ZOOM 150
                    newValue = Math.Log(1.50, 1.2);
                    ChangeZoom(web, newValue, url);
                    break;
                case SetZoom175:     // ZOOM 175
                    newValue = Math.Log(1.75, 1.2);
                    ChangeZoom(web, newValue, url);
                    break;
                case SetZoom200:     // ZOOM 200
                    newValue = Math.Log(2.0, 1.2);
                    ChangeZoom(web, newValue, url);
                    break;
                case SetZoom250:     // ZOOM 250
                    newValue = Math.Log(2.50, 1.2);
                    ChangeZoom(web, newValue, url);
                    break;
                case SetZoom300:     // ZOOM 300
                    newValue = Math.Log(3.0, 1.2);
                    ChangeZoom(web, newValue, url);
                    break;
                case ShowDevTools:  //Developer tools
                    browser.ShowDevTools();
                    break;
                case PrintAsPdf:
                    // The save dialog is built inside Helpers.SafeCall on the browser's parent;
                    // the file name defaults to the stored page title and the folder to the user's
                    // profile.
                    Helpers.SafeCall(web.Parent, () =>
                    {
                        SaveFileDialog dialog = new SaveFileDialog
                        {
                            FileName = ValvivexWebBrowserFields.PageTitle,
                            Title = BrowserResources.SaveDialogCaptionForPdf,
                            Filter = BrowserResources.SaveDialogFilterForPdf,
                            DefaultExt = ".pdf",
                            InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                        };
                        if (dialog.ShowDialog() == DialogResult.OK)
                        {
                            // Chromium fills the elements with class title and url in these
                            // templates, so each page shows the title centred at the top and the
                            // address at the bottom in light gray.
                            var settings = new PdfPrintSettings
                            {
                                HeaderTemplate = "<div style=\"color: lightgray;width:100%;text-align: center;\"><span class=\"title\" style=\"font-size: 10px\"></span></div>",
                                DisplayHeaderFooter = true,
                                FooterTemplate = "<div style=\"color: lightgray;width:100%;text-align: center;\"><span class=\"url\" style=\"font-size: 10px;\"></span></div>",
                                Landscape = false
                            };

                            // The returned task is not awaited, so this callback ends before the
                            // PDF is written and no completion or failure is reported here.
                            browser.PrintToPdfAsync(dialog.FileName, settings);
                        }
                    });
                    break;
                case (int)CefMenuCommand.Print:
                    browser.Print();
                    break;
                case (int)CefMenuCommand.Reload:
                    // Choosing reload while a page is still loading has no effect.
                    if (!browser.IsLoading)
                    {
                        browser.Reload();
                    }
                    break;
                case (int)CefMenuCommand.Back:
                    browser.Back();
                    break;
                case (int)CefMenuCommand.Forward:
                    browser.Forward();
                    break;
            }
            // Returning true reports every id as handled, including ids no case matches.
            return true;
        }

        /// <summary>
        /// Detaches the WinForms menu once CEF reports the menu closed; the next RunContextMenu
        /// assigns a fresh one.
        /// </summary>
        public void OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame)
        {
            ((ChromiumWebBrowser)browserControl).ContextMenu = null;
        }

        /// <summary>
        /// Returning true tells CEF this handler shows the menu itself; the Popup handler cancels
        /// callback as soon as the WinForms menu opens, so commands never run through CEF's own
        /// menu.
        /// </summary>
        public bool RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback)
        {
            ChromiumWebBrowser webBrowser = (ChromiumWebBrowser)browserControl;

            // The model is copied into BrowserMenuModel items and the mouse position read here,
            // outside the delegate given to Helpers.SafeCall, so the delegate works from plain
            // copies.
            IList<BrowserMenuModel> menuItems = BrowserMenuModel.GetMenuItems(model);
            var mouseX = parameters.XCoord;
            var mouseY = parameters.YCoord;

            this.browserControl = browserControl;
            this.browser = browser;

            Helpers.SafeCall(webBrowser, () =>
            {
                var contextMenu = new ContextMenu();

                // eventHandler is declared before it is assigned so the lambda can refer to it; it
                // cancels callback only while callback is not yet disposed.
                EventHandler eventHandler = null;
                eventHandler = (s, e) =>
                {
                    if (!callback.IsDisposed)
                    {
                        callback.Cancel();
                    }
                };

                contextMenu.Popup += eventHandler;
                contextMenu.Collapse -= eventHandler;

                foreach (BrowserMenuModel item in menuItems)
                {
                    if (item.IsSeperator)
                    {
                        contextMenu.MenuItems.Add("-");
                        continue;
                    }
                    var submenuItem = CreateMenuItem(item);
                    if (submenuItem != null)
                    {
                        if (item.CommandId == CefMenuCommand.Back)
                            submenuItem.Shortcut = Shortcut.AltLeftArrow;
                        if (item.CommandId == CefMenuCommand.Forward)
                            submenuItem.Shortcut = Shortcut.AltRightArrow;
                        if (item.CommandId == CefMenuCommand.Print)
                            submenuItem.Shortcut = Shortcut.CtrlP;
                        if (item.CommandId == CefMenuCommand.Reload)
                            submenuItem.Shortcut = Shortcut.F5;
                        if (item.CommandId == (CefMenuCommand)PrintAsPdf)
                            submenuItem.Shortcut = Shortcut.CtrlShiftP;

                        // The lambda captures this call's frame and parameters, so a top-level
                        // click replays the command with the context of the right-click that built
                        // the menu.
                        submenuItem.Click += (o, e) => OnContextMenuCommand(browserControl, browser, frame, parameters, item.CommandId, CefEventFlags.None);
                        if (item.SubMenus != null && item.SubMenus.Count > 0)
                        {
                            foreach (var subItem in item.SubMenus)
                            {
                                if (subItem.IsSeperator)
                                {
                                    contextMenu.MenuItems.Add("-");
                                    continue;
                                }
                                var subsubmenuItem = CreateMenuItem(subItem);
                                if (subsubmenuItem != null)
                                {
                                    // Submenu entries use OnClick_SubMenu instead of a capturing
                                    // lambda; it reads the command id back from the item's Tag.
                                    subsubmenuItem.Click += OnClick_SubMenu;
                                    submenuItem.MenuItems.Add(subsubmenuItem);
                                }
                            }
                        }

                        contextMenu.MenuItems.Add(submenuItem);
                    }
                }

                webBrowser.ContextMenu = contextMenu;
                webBrowser.ContextMenu.Show(webBrowser, new Point(mouseX, mouseY));
            });

            return true;
        }

        private MenuItem CreateMenuItem(BrowserMenuModel item)
        {
            // Items with no real command id are dropped; callers skip a null result.
            if (item.CommandId == CefMenuCommand.NotFound)
            {
                return null;
            }

            // & becomes _ because WinForms treats & in Text as a mnemonic marker and would hide
            // it; an unknown checked state counts as unchecked.
            return new MenuItem()
            {
                Text = item.Label.Replace("&", "_"),
                Checked = item.IsChecked.GetValueOrDefault(),
                Enabled = item.IsEnabled,
                Tag = item.CommandId,
            };
        }

        private void OnClick_SubMenu(object sender, EventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item != null)
            {
                // Tag holds the CefMenuCommand stored by CreateMenuItem; the null frame and
                // parameters passed below are read by no case of OnContextMenuCommand, which needs
                // only the stored browser.
                int commandId = (int)item.Tag;
                Logger.Info(commandId.ToString());

                this.OnContextMenuCommand(this.browserControl, this.browser, null, null,
                    (CefMenuCommand)commandId, CefEventFlags.None);
            }
        }

        /// <summary>
        /// Change zoom level
        /// </summary>
        /// <param name="browser"></param>
        /// <param name="change">Positive zoom in, Negative zoom out</param>
        /// <param name="url"></param>
        private void ChangeZoom(ChromiumWebBrowser browser, double change, string url)
        {
            // The continuation runs on the thread that completes the query and raises
            // OnUserChangeSize with change, the absolute target level from OnContextMenuCommand,
            // not the queried level.
            browser.GetZoomLevelAsync()
            .ContinueWith((previous) =>
            {
                if (previous.IsCompleted)
                {
                    OnUserChangeSize?.Invoke(this, new DoubleEvents(change));
                }
                else
                {
                    throw new InvalidOperationException("Unexpected failure GetZoomLevelAsync", previous.Exception);
                }
            }, TaskContinuationOptions.ExecuteSynchronously);
        }
    }
}
