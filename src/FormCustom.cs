using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace EldaBex
{
    /// <summary>
    /// Base form that keeps its window placement: saved when it closes, or deleted instead once
    /// deletedPreference is set.
    /// </summary>
    [ComVisible(false)]
    public class FormCustom : Form
    {
        /// <summary>
        /// Empty: ManagePreferences.CreatePreferencesKey builds the key from the control chain.
        /// </summary>
        public string CustomPreferencesKey { get; set; } = string.Empty;

        protected bool deletedPreference;

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (deletedPreference)
                ManagePreferences.DeleteWindowStateSizeAndLocation(this);
            else
                ManagePreferences.SaveWindowStateSizeAndLocation(this);
            base.OnFormClosed(e);
        }
    }
}
