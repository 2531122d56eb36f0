using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;
using valvivex.logger;
using System.Drawing.Imaging;
using System.Drawing;
using System.Runtime.InteropServices;
using EldaBex.Properties;

namespace EldaBex
{
    /// <summary>
    ///    Helper pro ovládání formulářů <br/>
    /// </summary>
    [ComVisible(false)]
    internal static class UIHelper
    {
        public static int FormScalingFactor = 100;

        /// <summary>
        ///    Název hostujícího produktu
        /// </summary>
        public static string HostProduct = "";
        /// <summary>
        ///    Vrací verzi této knihovny.
        /// </summary>
        public static string PnModuleVersion = string.Format("{0}", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version);
        /// <summary>
        /// This is a relative file name, and HelpUrl turns it into a UNC path only on a mapped
        /// network drive.
        /// </summary>
        private static string helpFile { get; set; } = "EldaBex.chm";

        [DllImport("mpr.dll", CharSet = CharSet.Unicode, SetLastError = true)] 
        private static extern int WNetGetConnection([MarshalAs(UnmanagedType.LPTStr)] string localName, 
                                                                                  [MarshalAs(UnmanagedType.LPTStr)] StringBuilder remoteName, 
                                                                                  ref int length);
        /// <summary>
        ///    Aplikuje vizuální nastavení na základě nastavení operačního systému.
        /// </summary>
        public static void ApplyVisualSettings() => Application.EnableVisualStyles();

        /// <summary>
        ///    Získání UserPreferences; uloženo pro každý modul zvlášť.
        /// </summary>
        /// <param name="modulname">
        ///    Jméno modulu, u kterého chceme získat nastavení.
        /// </param>
        public static IUserPreferencesPersistor GetUserPreferencesPersistor(string modulname)
        {
            IUserPreferencesPersistor up = null;
            try
            {
                // The file name is per module, so module "Grid" gives "EldaBex.Grid.xml". If
                // loading fails, the stored file is deleted so a later call can start empty, and
                // null is returned.
                up = new UserPreferences("EldaBex." + modulname + ".xml");
            }
            catch (Exception ex)
            {
                // zde není nutné stav nějak indikovat, protože 
                // v případě výjimky se chyba projeví při následujících operacích s UserPreferences
                DeleteUserPreferences(modulname);
                Logger.Exception(ex);
            }
            return up;
        }

        /// <summary>
        ///    Smaže uložené nastavení pro určitý modul.
        /// </summary>
        /// <param name="modulname">
        ///    Jméno modulu.
        /// </param>
        public static void DeleteUserPreferences(string modulname)
        {
            try
            {
                IUserPreferencesPersistor up = new UserPreferences("EldaBex." + modulname + ".xml");
                up.DeleteAll();
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
        }

        /// <summary>
        ///    Vytvoří IWin32Window pro zadaný handle. 
        /// </summary>
        /// <param name="handle">
        ///    Handle okna, obvykle převzatý z hostujícího prostředí.
        /// </param>
        public static IWin32Window WindowFromHandle(IntPtr handle)
        {
            // A zero handle gives null.
            IWin32Window result = null;
            if (handle != IntPtr.Zero)
            {
                // Control.FromHandle finds only controls created by Windows Forms in this process.
                // Otherwise NativeWindow.FromHandle is tried, which can also give null.
                result = Control.FromHandle(handle);
                if (result == null)
                {
                    // We have a HWND, but not the original Control or Form object, so just wrap this in a NativeWindow
                    result = NativeWindow.FromHandle(handle);
                }
            }

            return result;
        }

        /// <summary>
        /// Metoda vrací defaultní ikonu v závislosti od aktivního produktu. Spojeno s požadavkem o rebranding
        /// </summary>
        /// <returns>Defaultní ikona pro hosting produkt</returns>
        public static Icon GetDefaultIcon()
        {
            // An empty or unknown HostProduct falls through to the generic icon.
            if (HostProduct == Resources.PRODUCT_NAME_FOR_AMICUS)
                return Resources.Amicus;
            if (HostProduct == Resources.PRODUCT_NAME_FOR_PCDOKTOR)
                return Resources.Pcdoktor;
            if (HostProduct == Resources.PRODUCT_NAME_FOR_PCDENT)
                return Resources.Pcdent;
            if (HostProduct == Resources.PRODUCT_NAME_FOR_DENTIST)
                return Resources.Dentist;
            if (HostProduct == Resources.PRODUCT_NAME_FOR_MEDICUS)
                return Resources.Medicus;
            return Resources.VALVIVEX;
        }

        /// <summary>
        ///    Malování ikony a textu v buňce DataGridView. <br/>
        ///    Neaktivní ikona se vykreslí odbarvená a poloprůhledná.
        /// </summary>
        /// <param name="e">
        ///    Argumenty události malování buňky; nastaví se Handled.
        /// </param>
        /// <param name="icon">
        ///    Ikona pro buňku, může být null.
        /// </param>
        /// <param name="text">
        ///    Text v buňce.
        /// </param>
        /// <param name="enabled">
        ///    Určuje, zda je buňka aktivní.
        /// </param>
        public static void PaintDataGridViewCell(DataGridViewCellPaintingEventArgs e, Icon icon, string text, bool enabled)
        {
            // Handled is set first so the grid does not paint its default content over this
            // drawing.
            e.Handled = true;

            bool cellSelected = ((e.State & DataGridViewElementStates.Selected) == DataGridViewElementStates.Selected);

            e.PaintBackground(e.ClipBounds, cellSelected);

            var bounds = e.CellBounds;
            // One pixel less in each direction keeps the right and bottom grid lines visible.
            bounds.Width -= 1;
            bounds.Height -= 1;
            // Padding shifts the origin and shrinks the area by the total horizontal and vertical
            // padding.
            bounds.Offset(e.CellStyle.Padding.Left, e.CellStyle.Padding.Top);
            bounds.Width = bounds.Width - e.CellStyle.Padding.Horizontal;
            bounds.Height = bounds.Height - e.CellStyle.Padding.Vertical;
            var cellWorkingBounds = bounds;

            if (icon != null)
            {
                if (e.CellStyle.Alignment == DataGridViewContentAlignment.MiddleCenter)
                {
                    // The icon area is one pixel in from top and bottom and made square by its
                    // height.
                    cellWorkingBounds.Offset(0, 1);
                    cellWorkingBounds.Height -= 2;

                    var left = 1;
                    if ((cellWorkingBounds.Width - cellWorkingBounds.Height) > 0)
                    {
                        // This centres the square. For example, width 50 and height 18 give left =
                        // (50 - 18) / 2 = 16. When the area is not wider than high, left stays 1.
                        left = (cellWorkingBounds.Width - cellWorkingBounds.Height) / 2;
                    }

                    cellWorkingBounds.Offset(left, 0);
                    cellWorkingBounds.Width = cellWorkingBounds.Height;
                }
                else
                {
                    // Left-aligned icons start 4 pixels in and are also square.
                    cellWorkingBounds.Offset(4, 1);
                    cellWorkingBounds.Height -= 2;
                    cellWorkingBounds.Width = cellWorkingBounds.Height;
                }

                if (enabled)
                {
                    e.Graphics.DrawIcon(icon, cellWorkingBounds);
                }
                else
                {
                    // k is the share of the original colour that is kept. With 0.1 the result is
                    // 90 % grey built from the luminance weights 0.3086, 0.6094 and 0.0820, which
                    // sum to 1. The fourth row scales alpha to 60 %.
                    float k = 0.1f;
                    ColorMatrix cm = new ColorMatrix(new[]{
                                                       new [] { (1f - k) * 0.3086f + k, (1f - k) * 0.3086f, (1f - k) * 0.3086f, 0, 0 } ,
                                                       new [] { (1f - k) * 0.6094f, (1f - k) * 0.6094f + k, (1f - k) * 0.6094f, 0, 0 } ,
                                                       new [] { (1f - k) * 0.0820f, (1f - k) * 0.0820f, (1f - k) * 0.0820f + k, 0, 0 } ,
                                                       new [] { 0f, 0f, 0f, 0.6f, 0 } , // Neprůhlednost nebo znepřístupnění
                                                       new [] { 0f, 0f, 0f, 0f, 1f }
                                           });
                    using (ImageAttributes ia = new ImageAttributes())
                    using (Bitmap bitmap = icon.ToBitmap())
                    {
                        ia.SetColorMatrix(cm);
                        // DrawIcon takes no ImageAttributes, so the icon is drawn as a bitmap. The
                        // source rectangle is the whole icon in pixels.
                        e.Graphics.DrawImage(bitmap, cellWorkingBounds, 0, 0, icon.Width, icon.Height, GraphicsUnit.Pixel, ia);
                    }
                }
            }

            if (!string.IsNullOrEmpty(text))
            {
                var textBounds = bounds;
                // Text starts 5 pixels after the icon, and Intersect clips it to the padded cell,
                // so a wide icon can leave no text area.
                if (icon != null) textBounds.X = cellWorkingBounds.Right + 5;
                textBounds.Intersect(bounds);
                using (SolidBrush sb = new SolidBrush(cellSelected ? e.CellStyle.SelectionForeColor : e.CellStyle.ForeColor))
                {
                    using (StringFormat sf = new StringFormat())
                    {
                        sf.Alignment = StringAlignment.Near;
                        sf.LineAlignment = StringAlignment.Center;
                        // The text stays on one line, is vertically centred, and is cut with an
                        // ellipsis when too long.
                        sf.FormatFlags = StringFormatFlags.NoWrap;
                        sf.Trimming = StringTrimming.EllipsisCharacter;

                        e.Graphics.DrawString(text, e.CellStyle.Font, sb, textBounds, sf);
                    }
                }
            }
        }

        /// <summary>
        /// Určuje, zda formulář běží v designeru
        /// </summary>
        /// <param name="control">Prvek, který se má aktuálně poskytnout</param>
        internal static bool IsDesignMode(Control control)
        {
            // dle MSDN: To be extra safe, you should check all parent controls.
            // http://msdn.microsoft.com/en-us/library/system.componentmodel.licensemanager.usagemode.aspx

            if (control == null)
                throw new ArgumentNullException("ctrl");

            // Nejspolehlivější metoda: v design mode mají controly nastavenu Site s DesignMode

            do
            {
                // The first control up the parent chain that has a Site decides, and its
                // DesignMode is returned even when false.
                if (control.Site != null)
                {
                    return control.Site.DesignMode;
                }
                control = control.Parent;
            }
            while (control != null);

            // Žádný z controlů nemá Site
            if (LicenseManager.UsageMode == (LicenseUsageMode.Designtime))
                return true;
            // Nejméně spolehlivé zjištění podle jména procesu
            using (Process p = Process.GetCurrentProcess())
                if (String.Equals(p.ProcessName.Trim(), "devenv",
                            System.StringComparison.InvariantCultureIgnoreCase))
                    return true;

            return false;
        }

        /// <summary>
        ///    Cesta k souboru nápovědy. Pokud pracovní adresář leží na namapovaném síťovém disku, vrací se UNC cesta, protože nápovědu ze sdíleného disku nelze kvůli bezpečnostnímu nastavení otevřít přes písmeno disku.
        /// </summary>
        internal static string HelpUrl
        {
            get
            {
                Logger.Method();
                var result = helpFile;
                try
                {
                    // This works from the current directory, not the program's location, so the
                    // result depends on where the process was started.
                    var workingDir = Directory.GetCurrentDirectory();
                    var rootDir = Directory.GetDirectoryRoot(workingDir);
                    var driveInfo = new DriveInfo(rootDir);

                    // Only a path of the form "X:\..." on a network drive is converted. UNC
                    // working directories and local drives keep the plain file name.
                    if (driveInfo.DriveType == DriveType.Network && workingDir.Substring(1, 1) == ":" && workingDir.Substring(2, 1) == "\\")
                    {
                        var drive = new StringBuilder(255);
                        var bufferSize = drive.Capacity;
                        // The local name is the drive letter with colon, such as "Z:". The return
                        // code is not checked, and an empty buffer is taken as failure.
                        WNetGetConnection(rootDir.Substring(0, 2), drive, ref bufferSize);
                        if (drive.Length == 0) throw new Exception("WNetGetConnection asi vratil chybu, par. " + rootDir);

                        // For example, "Z:\app" with Z mapped to "\\server\share" gives
                        // "\\server\share\app\EldaBex.chm". The root "Z:\" gives
                        // "\\server\share\EldaBex.chm".
                        result = drive.ToString() + "\\" + workingDir.Substring(3) + (workingDir.EndsWith("\\") ? "" : "\\") + helpFile;
                    }

                }
                catch (Exception ex)
                {
                    // Any failure is logged and the plain file name is returned.
                    Logger.Exception(ex);
                }

                Logger.Result(new LoggerParams("res", result));
                return result;
            }
        }
    }
}
