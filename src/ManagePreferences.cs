/*
 * Saves, restores and deletes a form's window state and bounds, and opens browser preferences,
 * each through a FormPreferencesWrapper over a persistor fetched by category name
 * ("WindowsPreferences" or "BrowserPreferences"). Form methods key the entry by the form's
 * CustomPreferencesKey or, if that is empty, by a chain of control names from
 * CreatePreferencesKey. Bounds of an owned top-level form are saved relative to the owner's
 * location and made absolute again on restore, so both directions must use the same owner test.
 * Every public method returns null when there is no persistor or no usable key.
 */
using valvivex.logger;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace EldaBex
{
    /// <summary>
    /// Metody pro SaveBrowserPreferences a RestoreBrowserPreferences
    /// </summary>
    [ComVisible(false)]

    static class ManagePreferences
    {
        /// <summary>
        /// Restore window state, size and location, applies to a Form only.
        /// </summary>
        /// <param name="parent">Form.</param>
        public static FormPreferencesWrapper RestoreWindowStateSizeAndLocation(FormCustom parent)
        {
            var persisitor = UIHelper.GetUserPreferencesPersistor("WindowsPreferences");
            if (persisitor == null)
            {
                return null;
            }
            string key = parent.CustomPreferencesKey;
            if (string.IsNullOrEmpty(key))
            {
                key = CreatePreferencesKey(parent);
            }

            if (string.IsNullOrEmpty(key))
            {
                return null;
            }

            var wrapper = new FormPreferencesWrapper(key, persisitor);

            string preference;

            // Bounds are applied only if they differ from the current ones and enough of them is
            // on a screen; otherwise the form keeps its own placement.
            preference = wrapper["RelativeBounds"];
            if (!string.IsNullOrEmpty(preference))
            {
                var rectangle = ConversionHelper.ToRectangle(preference);
                if (parent.Owner != null && !parent.IsMdiChild && parent.Parent == null)
                {
                    // Turns owner-relative bounds back into screen coordinates, e.g. saved
                    // location (20,30) with the owner at (100,100) becomes (120,130).
                    rectangle.Location += (Size)parent.Owner.Location;
                }

                if (rectangle != parent.Bounds)
                {
                    // Screen.FromRectangle picks the screen that overlaps the rectangle most, or
                    // the nearest one; the intersection below is the visible part.
                    var monitor = Screen.FromRectangle(rectangle).Bounds;

                    monitor.Intersect(rectangle);
                    // Requires more than 50 pixels of visible width and height, so a window saved
                    // on a now disconnected or smaller monitor is not placed off-screen.
                    if (monitor.Width > 50 && monitor.Height > 50)
                    {
                        parent.Bounds = rectangle;
                        // Manual start position stops the form's default start position from
                        // overriding the restored location when it is shown.
                        parent.StartPosition = FormStartPosition.Manual;
                    }
                }
            }

            // An MDI child that is already maximized keeps that state; every other form takes the
            // saved state.
            if (!parent.IsMdiChild || parent.WindowState != FormWindowState.Maximized)
            {
                preference = wrapper["WindowState"];
                if (!string.IsNullOrEmpty(preference))
                {
                    var state = ConversionHelper.ToFormWindowState(preference);
                    // A saved Minimized state is never applied, so the form does not open
                    // minimized.
                    if (state != FormWindowState.Minimized)
                    {
                        parent.WindowState = state;
                    }
                }
            }
            return wrapper;
        }

        /// <summary>
        /// Delete window state, size and location, applies to a Form only.
        /// </summary>
        /// <param name="parent">Form.</param>
        public static FormPreferencesWrapper DeleteWindowStateSizeAndLocation(FormCustom parent)
        {
            var persisitor = UIHelper.GetUserPreferencesPersistor("WindowsPreferences");
            if (persisitor == null)
            {
                return null;
            }
            string key = parent.CustomPreferencesKey;
            if (string.IsNullOrEmpty(key))
            {
                key = CreatePreferencesKey(parent);
            }

            if (string.IsNullOrEmpty(key))
            {
                return null;
            }

            var wrapper = new FormPreferencesWrapper(key, persisitor);
            // Assigns null to all three entries and then saves, using the same key rules as
            // restore.
            wrapper["WindowState"] = null;
            wrapper["RelativeBounds"] = null;
            wrapper["DPI"] = null;

            wrapper.Save();
            return wrapper;
        }



        /// <summary>
        /// Vytvoří remote klíč do AISu.
        /// </summary>
        /// <param name="parent">Form.</param>
        /// <returns>Remote klíč.</returns>
        public static string CreatePreferencesKey(FormCustom parent)
        {
            var builder = new StringBuilder();

            string separator = "";
            Control ctl = parent;
            // Walks upward, following Owner for owned forms and Parent otherwise, joining each
            // Name (or the type name if Name is empty) with "@"; e.g. a form "Detail" owned by a
            // top-level form "Main" gives "Detail@Main".
            while (ctl != null)
            {
                builder.Append(separator);
                if (string.IsNullOrEmpty(ctl.Name))
                {
                    builder.Append(ctl.GetType().Name);
                }
                else
                {
                    builder.Append(ctl.Name);
                }
                separator = "@";
                if (ctl is Form && ((Form)ctl).Owner != null)
                {
                    ctl = ((Form)ctl).Owner;
                }
                else
                {
                    ctl = ctl.Parent;
                }
                // Checked only after moving up, so when an ancestor is a FormCustom and parent has
                // a custom key, that key is appended and the walk stops.
                if (ctl is FormCustom && !string.IsNullOrEmpty(parent.CustomPreferencesKey))
                {
                    builder.Append(separator);
                    builder.Append(parent.CustomPreferencesKey);
                    break;
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Save browser preferences.
        /// </summary>
        /// <param name="modulOrUrl">Jméno modulu nebo URL.</param>
        public static FormPreferencesWrapper SaveBrowserPreferences(string modulOrUrl)
        {
            var persisitor = UIHelper.GetUserPreferencesPersistor("BrowserPreferences");
            if (persisitor == null)
            {
                return null;
            }
            if (string.IsNullOrEmpty(modulOrUrl))
            {
                return null;
            }

            var wrapper = new FormPreferencesWrapper(modulOrUrl, persisitor);
            // Saves the wrapper straight away, without setting any entry first.
            wrapper.Save();

            return wrapper;
        }

        /// <summary>
        /// Save window state, size and location, applies to a Form only.
        /// </summary>
        /// <param name="parent">Form.</param>
        public static FormPreferencesWrapper SaveWindowStateSizeAndLocation(FormCustom parent)
        {
            var persisitor = UIHelper.GetUserPreferencesPersistor("WindowsPreferences");
            if (persisitor == null)
            {
                return null;
            }
            string key = parent.CustomPreferencesKey;
            if (string.IsNullOrEmpty(key))
            {
                key = CreatePreferencesKey(parent);
            }

            if (string.IsNullOrEmpty(key))
            {
                return null;
            }

            var wrapper = new FormPreferencesWrapper(key, persisitor);
            Rectangle rectangle;

            if (parent.WindowState == FormWindowState.Normal)
            {
                // A Normal form uses its live Bounds; a maximized or minimized form uses
                // RestoreBounds, so its normal size and position are stored.
                rectangle = parent.Bounds;
            }
            else
            {
                rectangle = parent.RestoreBounds;
            }
            if (parent.Owner != null && !parent.IsMdiChild && parent.Parent == null)
            {
                // Inverse of the owner offset added on restore; the same three conditions must
                // hold in both methods.
                rectangle.Location -= (Size)parent.Owner.Location;
            }

            wrapper["WindowState"] = ConversionHelper.ToString(parent.WindowState);
            wrapper["RelativeBounds"] = ConversionHelper.ToString(rectangle);
            wrapper.Save();

            return wrapper;
        }

        /// <summary>
        /// Restore browser preferences.
        /// </summary>
        /// <param name="modulOrUrl">Jméno modulu nebo URL.</param>
        public static FormPreferencesWrapper RestoreBrowserPreferences(string modulOrUrl)
        {
            var persisitor = UIHelper.GetUserPreferencesPersistor("BrowserPreferences");
            if (persisitor == null)
            {
                return null;
            }
            if (string.IsNullOrEmpty(modulOrUrl))
            {
                return null;
            }

            // Only builds the wrapper; nothing is read or saved here, the caller reads entries
            // from it.
            return new FormPreferencesWrapper(modulOrUrl, persisitor);
        }


    }
}
