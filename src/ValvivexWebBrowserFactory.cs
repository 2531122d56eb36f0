/*
 * Builds a ValvivexWebBrowserControl, hosts it in a given EldaBexForm or under a native window
 * handle, and shows it. The constructor reads display options from the browser_param/form section
 * of the XML: high DPI, modal, top-most, and an MDI parent or owner handle. Build creates the
 * control and wires key handling. Show reads web, so it must follow Build.
 */
using CefSharp;
using EldaBex.Tools;
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using valvivex.logger;
using System.Xml;

namespace EldaBex
{
    /// <summary>
    /// ValvivexWebBrowserFactory
    /// </summary>
    [ComVisible(false)]
    public class ValvivexWebBrowserFactory
    {
        private EldaBexForm parentForm;

        public ValvivexWebBrowserControl web { get; private set; }
        public bool IsShowModal { get; } = true;
        public bool IsShowTopMost { get; set; } = false;
        public bool EnableHighDPISupport { get; private set; } = true;
        public System.Xml.XmlDocument Configuration { get; }

        public ValvivexWebBrowserFactory(System.Xml.XmlDocument xmlConfig, EldaBexForm parentForm = null)
        {
            Configuration = xmlConfig;

            if (XmlTool.SelectValue(xmlConfig, "browser_param/form/enableHighDPISupport", out bool? highDpi))
            {
                // A setting that is found but has a null value keeps the default of true.
                EnableHighDPISupport = highDpi.GetValueOrDefault(true);
            }

            if (XmlTool.SelectValue(xmlConfig, "browser_param/form/modal", out bool? modal))
            {
                IsShowModal = (bool)modal;
            }

            if (XmlTool.SelectValue(xmlConfig, "browser_param/form/topMost", out bool? topMost))
            {
                IsShowTopMost = (bool)topMost;
            }

            // A non-zero MdiFormParent wins over parent. The browser then becomes an MDI child
            // that is neither modal nor top-most, and the control is hosted under that handle.
            if (XmlTool.SelectValue(xmlConfig, "browser_param/form/MdiFormParent", out int? mdiFormParent) && mdiFormParent != 0)
            {
                IsMdiChild = true;
                IsShowModal = false;
                IsShowTopMost = false;
                this.WebControlParent((int)mdiFormParent);
            }
            else if (XmlTool.SelectValue(xmlConfig, "browser_param/form/parent", out int? hwnd))
            {
                // Here the handle only becomes the owner window used by Show; the control's host
                // is left as it was.
                this.FormControlParent((int)hwnd);
            }

            if (parentForm != null)
            {
                this.parentForm = parentForm;
                // Set after the XML handles, so a given form replaces any configured MDI handle as
                // the control's host. Reading Handle creates the form's window if it has none yet.
                this.webControlParent = parentForm.Handle;
            }
        }

        public IWin32Window formControlParent { get; set; } = new ParentWin32Window(0);
        public bool IsMdiChild {get;}
        private IntPtr _webControlParent = IntPtr.Zero;

        private IntPtr webControlParent
        {
            get
            {
                // Zero means no handle was set, so the parent form's handle is used.
                if (this._webControlParent == IntPtr.Zero)
                {
                    return parentForm.Handle;
                }

                return this._webControlParent;
            }

            set
            {
                this._webControlParent = value;
            }
        }

        public void WebControlParent(int parent)
        {
            this.webControlParent = new ParentWin32Window(parent).Handle;
        }

        public void FormControlParent(int dlgOwner)
        {
            this.formControlParent = new ParentWin32Window(dlgOwner);
        }

        [DllImport("user32.dll")]
        public static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool ShowWindow(IntPtr window, int showCommand);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern string SendMessage(int hWnd, int msg, string wParam, IntPtr lParam);

        public void Build()
        {
            // No control is built for a disposed form, and web then stays null.
            if (parentForm != null && parentForm.IsDisposed)
            {
                return;
            }
            
            Logger.Method();
            web = new ValvivexWebBrowserControl(Configuration, EnableHighDPISupport, this.webControlParent)
            {
                EnableHighDPISupport = EnableHighDPISupport,
                FormControlParent = this.webControlParent,
                Dock = System.Windows.Forms.DockStyle.Fill,
                Location = new Point(0, 0)
            };

			if (parentForm != null)
			{
				// Keys reach OnKeyDownPress twice over: from the host form's KeyDown and from
				// Chromium's keyboard handler.
				parentForm.KeyDown += web.OnKeyDownPress;
			}

			web.Chromium.KeyboardHandler = new ValvivexKeyboardHandler(web.OnKeyDownPress);

			if (parentForm != null)
			{
				parentForm.web = web;
				parentForm.Controls.Add(web);
			}
			else
			{
				// Without a form, the control's native window is moved under the handle with Win32
				// SetParent before the WinForms Parent is set. Control.FromHandle gives null for a
				// handle that is not a WinForms control of this process.
				SetParent(web.Handle, this.webControlParent);
				try
				{
					web.Parent = System.Windows.Forms.Control.FromHandle(this.webControlParent);
				}
				catch (Exception ex)
				{
					Logger.Exception(ex);
					throw;
				}
			}
        }

        public void Show()
        {
            Logger.Method();
            if (parentForm != null && !IsMdiChild)
            {
                Logger.Info("Show.IsMdiChild=false");
                // Preferences are loaded before the form is shown, and disposal is checked only
                // after that load, so a disposed form is never shown.
                web.BrowserPreferences = parentForm.LoadPageUserPrefference(web.PageUrl);
                if (parentForm.IsDisposed)
                {
                    Logger.Info("Show.IsDisposed=true");
                    return;
                }
                if (IsShowModal)
                {
                    Logger.Info("Show.ShowModal()");
                    // ShowDialog blocks until the form closes. Modal takes priority over top-most.
                    parentForm.ShowDialog(formControlParent);
                }
                else if (IsShowTopMost)
                {
                    Logger.Info("Show.Show(IsShowTopMost)");
                    parentForm.Show(formControlParent);
                }
                else
                {
                    Logger.Info("Show.Show()");
                    parentForm.Show();
                }
            }

            if (IsMdiChild)
            {
                Logger.Info("Showindow");
                // In the MDI case none of the calls above show the form. Instead, ShowWindow is
                // called on formControlParent, which the constructor's MDI branch leaves at its
                // default.
                ShowWindow(formControlParent.Handle, 24);
            }
        }
    }
}
