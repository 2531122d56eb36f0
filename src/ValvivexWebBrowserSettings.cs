/*
 * Provides a WinForms navigation bar for an embedded Chromium browser: back, forward, refresh,
 * home and go buttons, an address box and a page-size track bar. Each visibility setter changes
 * one part and then recomputes whether the outer navigate panel shows. Turning a part on also asks
 * a parent ValvivexWebBrowserControl to show its navigate bar. Clicks, and Enter in the address
 * box, are raised as events; InitBrowser wires Back, Forward and Refresh to a ChromiumWebBrowser,
 * while Home, Go and page size reach only subscribers. The box shows the current address cut at
 * '#' or '?', and the full address returns while the box has focus.
 */
namespace EldaBex
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using System.Xml;
    using CefSharp.WinForms;

    [ComVisible(true), Guid("96C1C555-9FEC-48A2-8673-3655716EC179")]
    public class ValvivexWebBrowserSettings : UserControl
    {
        private buttonStyle _buttonStyle;
        private IContainer components;
        private Panel pnlPageSize;
        private Button btnRefresh;
        private Button btnPrev;
        private TextBox teAddress;
        private Button btnHome;
        private Button btnGo;
        private ImageList imgButtons;
        private Panel panel1;
        public Button btnBack;
        private Panel pnlNavigate;
        private TrackBar trackBar1;

        public event EventHomeClickButton OnButtonHomeClick;
        public event EventGoClickButton OnButtonGoClick;
        public event EventRefreshClickButton OnButtonRefreshClick;
        public event EventBackClickButton OnButtonBackClick;
        public event EventPrevClickButton OnButtonPrevClick;
        public event EventChangePageSize OnPageSizeChanged;

        #region vlastnosti

        /// <summary>
        /// Only turning a part on reaches the parent: a true value sets NavigateBarVisible on a
        /// ValvivexWebBrowserControl parent, and false never hides that bar from here.
        /// </summary>
        private void Nav(bool stav)
        {
            if (!stav)
                return;
            if (Parent == null)
                return;
            ValvivexWebBrowserControl c = Parent as ValvivexWebBrowserControl;
            if (c != null)
                c.NavigateBarVisible = true;
        }

        public bool ButtonHomeVisible
        {
            get { return btnHome.Visible; }
            set
            {
                Nav(value);
                btnHome.Visible = value;
                ShowHideNavigatePanel(value);
            }
        }

        public bool ButtonGoVisible
        {
            get { return btnGo.Visible; }
            set
            {
                Nav(value);
                // Go is shown only alongside the address box. The box's Visible reads false while
                // the bar or the control is hidden, so the value last set is used.
                btnGo.Visible = value && addressBoxVisible;
                ShowHideNavigatePanel(value && addressBoxVisible);
            }
        }

        public bool AddressBoxVisible
        {
            get { return teAddress.Visible; }
            set
            {
                Nav(value);
                // The requested value is kept in addressBoxVisible for ButtonGoVisible. Hiding the
                // box goes through ButtonGoVisible, so Go is hidden as well and its panel check
                // runs.
                teAddress.Visible = addressBoxVisible = value;
                if (!value)
                    ButtonGoVisible = false;
                ShowHideNavigatePanel(value);
            }
        }

        public bool ButtonBackVisible
        {
            get { return btnBack.Visible; }
            set
            {
                Nav(value);
                btnBack.Visible = value;
                ShowHideNavigatePanel(value);
            }
        }

        public bool ButtonForwardVisible
        {
            get { return btnPrev.Visible; }
            set
            {
                Nav(value);
                btnPrev.Visible = value;
                ShowHideNavigatePanel(value);
            }
        }

        public bool ButtonRefreshVisible
        {
            get { return btnRefresh.Visible; }
            set
            {
                Nav(value);
                btnRefresh.Visible = value;
                ShowHideNavigatePanel(value);
            }
        }

        /// <summary>
        /// Last value given to AddressBoxVisible; it starts true, so Go can be shown before the
        /// address box is ever set.
        /// </summary>
        private bool addressBoxVisible = true;

        public bool AddressBoxEnabled
        {
            get { return teAddress.Enabled; }
        }

        public bool ButtonRefreshEnabled
        {
            get { return btnRefresh.Enabled; }
            set { btnRefresh.Enabled = value; }
        }


        public bool PanelSizeVisible
        {
            get { return pnlPageSize.Visible; }
            set
            {
                Nav(value);
                pnlPageSize.Visible = value;
                ShowHideNavigatePanel(value);
            }
        }

        /// <summary>
        /// The track bar holds tenths, from -100 to 100 (-10.0 to 10.0). For example, 1.25 becomes
        /// 12.5, and Math.Round's default round-half-to-even gives 12. If the rounded text fails to
        /// parse, nothing changes. A changed Value raises ValueChanged, which passes the new size
        /// back out through OnPageSizeChanged.
        /// </summary>
        public void SetPageSize(double value)
        {
            int i = 0;
            if (int.TryParse(Math.Round(value*10, 0).ToString(), out i))
            {
                Synchronizer.Synchronize(this, () => trackBar1.Value = i);
            }
        }

        /// <summary>
        /// bsBoth only stores the style and leaves captions and images as they are.
        /// </summary>
        public buttonStyle ButtonStyle
        {
            get { return _buttonStyle; }
            set
            {
                _buttonStyle = value;
                if (value == buttonStyle.bsBoth)
                    return;
                if (value == buttonStyle.bsText)
                {
                    btnBack.ImageList = null;
                    btnBack.Text = BrowserResources.ButtonBackCaption;
                    btnPrev.ImageList = null;
                    btnPrev.Text = BrowserResources.ButtonForewardCaption;
                    btnRefresh.ImageList = null;
                    btnRefresh.Text = BrowserResources.ButtonRefreshCaption;
                    btnHome.ImageList = null;
                    btnHome.Text = BrowserResources.ButtonHomeCaption;
                    btnGo.ImageList = null;
                    btnGo.Text = BrowserResources.ButtonGoCaption;
                }
                if (value == buttonStyle.bsIcon)
                {
                    // The images come back, as bsText took them away.
                    btnBack.ImageList = imgButtons;
                    btnPrev.ImageList = imgButtons;
                    btnRefresh.ImageList = imgButtons;
                    btnHome.ImageList = imgButtons;
                    btnGo.ImageList = imgButtons;
                    btnBack.Text = "";
                    btnPrev.Text = "";
                    btnRefresh.Text = "";
                    btnHome.Text = "";
                    btnGo.Text = "";
                }
            }
        }

        /// <summary>
        /// The full address is stored, while the box is given its cropped form through
        /// SynchronizeSetAddressBox.
        /// </summary>
        public string CurrentAddress
        {
            get { return currentAddress; }
            set
            {
                currentAddress = value;
                Synchronizer.Synchronize(this, SynchronizeSetAddressBox, value);
            }
        }

        private string currentAddress { get; set; } = "";
        public enum buttonStyle
        {
            bsText,
            bsIcon,
            bsBoth
        }

        #endregion

        /// <summary>
        /// The tooltip is created with components as its container, so Dispose releases it along
        /// with the image list.
        /// </summary>
        public ValvivexWebBrowserSettings()
        {
            InitializeComponent();
            var toolTip = new ToolTip(components) {AutoPopDelay = 1000, InitialDelay = 500, ReshowDelay = 500, ShowAlways = true};
            toolTip.SetToolTip(btnBack, BrowserResources.ButtonBackShortHint);
            toolTip.SetToolTip(btnPrev, BrowserResources.ButtonForewardShortHint);
            toolTip.SetToolTip(btnRefresh, BrowserResources.ButtonRefreshShortHint);
            toolTip.SetToolTip(btnHome, BrowserResources.ButtonHomeShortHint);
            toolTip.SetToolTip(btnGo, BrowserResources.ButtonGoShortHint);
            toolTip.SetToolTip(teAddress, BrowserResources.AddressBoxShortHint);
        }

        /// <summary>
        /// Back, Forward and Refresh act on the given browser.
        /// </summary>
        public void InitBrowser(ChromiumWebBrowser browser)
        {
            // Each call adds another set of handlers, so calling this twice makes one click act
            // twice.
            OnButtonBackClick += () => browser.Back();
            OnButtonPrevClick += () => browser.Forward();
            OnButtonRefreshClick += () => browser.Reload();
        }

        /// <summary>
        /// Each part is shown when its attribute of browser_param/browser/addressBar is true; an
        /// absent attribute leaves it hidden. Go needs the address box, so that is set first.
        /// </summary>
        public void LoadSetting(XmlDocument xmlParam)
        {
            const string path = "browser_param/browser/addressBar";
            bool back = XmlTool.SelectAttribute(xmlParam, path, "back").GetValueOrDefault();
            bool forward = XmlTool.SelectAttribute(xmlParam, path, "forward").GetValueOrDefault();
            bool refresh = XmlTool.SelectAttribute(xmlParam, path, "refresh").GetValueOrDefault();
            bool home = XmlTool.SelectAttribute(xmlParam, path, "home").GetValueOrDefault();
            bool address = XmlTool.SelectAttribute(xmlParam, path, "address").GetValueOrDefault();
            ButtonBackVisible = back;
            ButtonForwardVisible = forward;
            ButtonRefreshVisible = refresh;
            ButtonHomeVisible = home;
            AddressBoxVisible = address;
            // Go is set after the address box because ButtonGoVisible reads addressBoxVisible. For
            // example, address="false" with go="true" leaves Go hidden.
            ButtonGoVisible = XmlTool.SelectAttribute(xmlParam, path, "go").GetValueOrDefault();
            // Go and the page-size panel are not counted here.
            showingNavigatePanel = back || forward || refresh || home || address;
        }

        private bool showingNavigatePanel;

        /// <summary>
        /// Whether LoadSetting set any part to show; Visible of a control not yet shown reads false.
        /// </summary>
        public bool IsShowingNavigatePanel()
        {
            return showingNavigatePanel;
        }

        /// <summary>
        /// The panel shows if any part reads visible or if stav is true. stav is needed because a
        /// child's Visible reads false while this panel or the control is hidden. Example: hiding
        /// the last visible part, with stav false and every other part hidden, hides the panel.
        /// </summary>
        private void ShowHideNavigatePanel(bool stav)
        {
            bool visible = ((btnBack.Visible || btnPrev.Visible || btnRefresh.Visible || btnHome.Visible ||
                             (btnGo.Visible) || teAddress.Visible || pnlPageSize.Visible) || stav);
            pnlNavigate.Visible = visible;
        }

        private string CropAddress(string url)
        {
            var result = url;
            int i = result.IndexOf("#");
            if (i > 0)
                result = result.Substring(0, i);
            i = result.IndexOf("?");
            if (i > 0)
                result = result.Substring(0, i);
            return result;
        }

        private void btnGo_Click(object sender, EventArgs e)
        {
            if (OnButtonGoClick != null)
            {
                // cancel starts true and is not read after the handlers run.
                bool cancel = true;
                OnButtonGoClick(teAddress.Text, ref cancel);
            }
        }

        private void btnHome_Click(object sender, EventArgs e)
        {
            if (OnButtonHomeClick != null)
                OnButtonHomeClick();
        }


        private void btnBack_Click(object sender, EventArgs e)
        {
            if (OnButtonBackClick != null)
                OnButtonBackClick();
        }

        private void btnPrev_Click(object sender, EventArgs e)
        {
            if (OnButtonPrevClick != null)
                OnButtonPrevClick();
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            if (OnButtonRefreshClick != null)
                OnButtonRefreshClick();
        }

        /// <summary>
        /// A click selects the whole text, so typing replaces the address.
        /// </summary>
        private void teAddress_MouseClick(object sender, MouseEventArgs e)
        {
            teAddress.SelectAll();
        }

        /// <summary>
        /// On focus, the full address, query and fragment included, replaces the cropped text,
        /// drawn in black.
        /// </summary>
        private void teAddress_Enter(object sender, EventArgs e)
        {
            teAddress.Text = CurrentAddress;
            teAddress.ForeColor = Color.Black;
        }

        /// <summary>
        /// On leaving, the text turns gray again. If it is still contained in the current address
        /// (untouched, cropped or empty), the cropped form is restored; otherwise the typed text
        /// stays.
        /// </summary>
        private void teAddress_Leave(object sender, EventArgs e)
        {
            teAddress.ForeColor = Color.FromArgb(64, 64, 64);
            if (CurrentAddress.Contains(teAddress.Text))
                teAddress.Text = CropAddress(CurrentAddress);
        }

        /// <summary>
        /// Return raises the same event as the Go button with the typed text. Escape puts back the
        /// full address and discards edits.
        /// </summary>
        private void teAddress_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                bool cancel = true;
                if (OnButtonGoClick != null)
                    OnButtonGoClick(teAddress.Text, ref cancel);
            }
            if (e.KeyCode == Keys.Escape)
            {
                teAddress.Text = CurrentAddress;
            }
        }

        /// <summary>
        /// Takes the address as an object to match the Synchronizer call in CurrentAddress.
        /// </summary>
        private void SynchronizeSetAddressBox(object arg)
        {
            teAddress.Text = CropAddress((string) arg);
        }

        /// <summary>
        /// Turns the track bar's tenths back into a size; for example, 12 gives 1.2.
        /// </summary>
        private void trackBar1_ValueChanged(object sender, EventArgs e)
        {
            if (OnPageSizeChanged != null)
            {
                OnPageSizeChanged(trackBar1.Value/10.0);
            }
        }

        /// <summary>
        /// components owns the image list and the tooltip, so both are released here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
        {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout is suspended while the controls are built, and resources.ApplyResources supplies
        /// each control's position, size and text. The address box sits in the white panel1, and
        /// all parts sit in pnlNavigate. The images are a serialized ImageList stream, and the
        /// track bar's range is -100 to 100.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(typeof (ValvivexWebBrowserSettings));
            btnBack = new System.Windows.Forms.Button();
            imgButtons = new System.Windows.Forms.ImageList(components);
            btnPrev = new System.Windows.Forms.Button();
            btnRefresh = new System.Windows.Forms.Button();
            pnlNavigate = new System.Windows.Forms.Panel();
            panel1 = new System.Windows.Forms.Panel();
            teAddress = new System.Windows.Forms.TextBox();
            btnHome = new System.Windows.Forms.Button();
            btnGo = new System.Windows.Forms.Button();
            pnlPageSize = new System.Windows.Forms.Panel();
            trackBar1 = new System.Windows.Forms.TrackBar();
            pnlNavigate.SuspendLayout();
            panel1.SuspendLayout();
            pnlPageSize.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize) (trackBar1)).BeginInit();
            this.SuspendLayout();
            // 
            // btnBack
            // 
            resources.ApplyResources(btnBack, "btnBack");
            btnBack.FlatAppearance.BorderSize = 0;
            btnBack.FlatAppearance.CheckedBackColor = System.Drawing.Color.LightSkyBlue;
            btnBack.ImageList = imgButtons;
            btnBack.Name = "btnBack";
            btnBack.Tag = "Back";
            btnBack.UseVisualStyleBackColor = true;
            btnBack.Click += new System.EventHandler(btnBack_Click);
            // 
            // imgButtons
            // 
            imgButtons.ImageStream =
                ((System.Windows.Forms.ImageListStreamer) (resources.GetObject("imgButtons.ImageStream")));
            imgButtons.TransparentColor = System.Drawing.Color.Transparent;
            imgButtons.Images.SetKeyName(0, "02-sipka-vlevo_12.png");
            imgButtons.Images.SetKeyName(1, "03-sipka-vpravo_12.png");
            // 
            // btnPrev
            // 
            resources.ApplyResources(btnPrev, "btnPrev");
            btnPrev.FlatAppearance.BorderSize = 0;
            btnPrev.FlatAppearance.CheckedBackColor = System.Drawing.Color.LightSkyBlue;
            btnPrev.ImageList = imgButtons;
            btnPrev.Name = "btnPrev";
            btnPrev.Tag = "Forevard";
            btnPrev.UseVisualStyleBackColor = true;
            btnPrev.Click += new System.EventHandler(btnPrev_Click);
            // 
            // btnRefresh
            // 
            resources.ApplyResources(btnRefresh, "btnRefresh");
            btnRefresh.FlatAppearance.BorderSize = 0;
            btnRefresh.FlatAppearance.CheckedBackColor = System.Drawing.Color.LightSkyBlue;
            btnRefresh.ImageList = imgButtons;
            btnRefresh.Name = "btnRefresh";
            btnRefresh.Tag = "Refresh";
            btnRefresh.UseVisualStyleBackColor = true;
            btnRefresh.Click += new System.EventHandler(btnRefresh_Click);
            // 
            // pnlNavigate
            // 
            pnlNavigate.BackColor = System.Drawing.Color.FromArgb(((int) (((byte) (244)))), ((int) (((byte) (244)))),
                ((int) (((byte) (244)))));
            pnlNavigate.Controls.Add(btnBack);
            pnlNavigate.Controls.Add(btnPrev);
            pnlNavigate.Controls.Add(btnRefresh);
            pnlNavigate.Controls.Add(panel1);
            pnlNavigate.Controls.Add(btnHome);
            pnlNavigate.Controls.Add(btnGo);
            pnlNavigate.Controls.Add(pnlPageSize);
            resources.ApplyResources(pnlNavigate, "pnlNavigate");
            pnlNavigate.Name = "pnlNavigate";
            // 
            // panel1
            // 
            panel1.BackColor = System.Drawing.Color.White;
            panel1.Controls.Add(teAddress);
            resources.ApplyResources(panel1, "panel1");
            panel1.Name = "panel1";
            // 
            // teAddress
            // 
            resources.ApplyResources(teAddress, "teAddress");
            teAddress.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.AllUrl;
            teAddress.BorderStyle = System.Windows.Forms.BorderStyle.None;
            teAddress.ForeColor = System.Drawing.Color.FromArgb(((int) (((byte) (64)))), ((int) (((byte) (64)))),
                ((int) (((byte) (64)))));
            teAddress.Name = "teAddress";
            teAddress.MouseClick += new System.Windows.Forms.MouseEventHandler(teAddress_MouseClick);
            teAddress.Enter += new System.EventHandler(teAddress_Enter);
            teAddress.KeyDown += new System.Windows.Forms.KeyEventHandler(teAddress_KeyDown);
            teAddress.Leave += new System.EventHandler(teAddress_Leave);
            // 
            // btnHome
            // 
            resources.ApplyResources(btnHome, "btnHome");
            btnHome.FlatAppearance.BorderSize = 0;
            btnHome.FlatAppearance.CheckedBackColor = System.Drawing.Color.LightSkyBlue;
            btnHome.ImageList = imgButtons;
            btnHome.Name = "btnHome";
            btnHome.Tag = "Home";
            btnHome.UseVisualStyleBackColor = true;
            btnHome.Click += new System.EventHandler(btnHome_Click);
            // 
            // btnGo
            // 
            resources.ApplyResources(btnGo, "btnGo");
            btnGo.BackColor = System.Drawing.Color.Transparent;
            btnGo.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int) (((byte) (224)))), ((int) (((byte) (224)))),
                ((int) (((byte) (224)))));
            btnGo.FlatAppearance.BorderSize = 0;
            btnGo.FlatAppearance.CheckedBackColor = System.Drawing.Color.LightSkyBlue;
            btnGo.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(((int) (((byte) (224)))), ((int) (((byte) (224)))),
                ((int) (((byte) (224)))));
            btnGo.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(((int) (((byte) (244)))), ((int) (((byte) (244)))),
                ((int) (((byte) (244)))));
            btnGo.ImageList = imgButtons;
            btnGo.Name = "btnGo";
            btnGo.Tag = "Go";
            btnGo.UseVisualStyleBackColor = false;
            btnGo.Click += new System.EventHandler(btnGo_Click);
            // 
            // pnlPageSize
            // 
            pnlPageSize.Controls.Add(trackBar1);
            resources.ApplyResources(pnlPageSize, "pnlPageSize");
            pnlPageSize.Name = "pnlPageSize";
            // 
            // trackBar1
            // 
            resources.ApplyResources(trackBar1, "trackBar1");
            trackBar1.Maximum = 100;
            trackBar1.Minimum = -100;
            trackBar1.Name = "trackBar1";
            trackBar1.ValueChanged += new System.EventHandler(trackBar1_ValueChanged);
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(pnlNavigate);
            this.Name = "ValvivexWebBrowserSettings";
            pnlNavigate.ResumeLayout(false);
            pnlNavigate.PerformLayout();
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            pnlPageSize.ResumeLayout(false);
            pnlPageSize.PerformLayout();
            ((System.ComponentModel.ISupportInitialize) (trackBar1)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
