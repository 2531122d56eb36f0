/*
 * Calls ShowBrowserStrWithHandle directly rather than through the Browser helper. A valid
 * browser_param must open a visible form with its caption and page and return the control's
 * handle, while empty or malformed input is refused.
 */
using System;
using Xunit;

namespace EldaBex.Tests
{
    public class StartTests
    {
        [Fact]
        public void ShowBrowserStrWithHandle_OpensTheFormWithItsCaptionAndThePage()
        {
            var page = Ui.Page("start.html", "Start page");
            var starter = new ComStarter();
            int handle = starter.ShowBrowserStrWithHandle(
                Ui.Param($"<navigate><url>{page}</url></navigate>", "<caption>Start caption</caption>"), out string output);
            var form = Ui.OpenForm<EldaBexForm>();
            Ui.WaitFor(() => form.web.Chromium.Address.EndsWith("start.html") && !form.web.Chromium.IsLoading);

            Assert.Equal("Start caption", form.Text);
            Assert.True(form.Visible);
            // The returned int is the browser control's window handle, not the form's.
            Assert.Equal(form.web.Handle.ToInt32(), handle);
            Assert.Equal(new Uri(page).AbsoluteUri, form.web.Chromium.Address);
            Assert.Contains("Start page", form.web.Chromium.PageText);
            Assert.Equal("<Result></Result>", output);
            form.Close();
            starter.Dispose();
        }

        [Fact]
        public void ShowBrowserStrWithHandle_RefusesEmptyAndMalformedParameters()
        {
            var starter = new ComStarter();
            // An empty string throws ArgumentNullException. Malformed XML throws
            // ApplicationException and may show a message box first, which the helper closes.
            Assert.Throws<ArgumentNullException>(() => starter.ShowBrowserStrWithHandle("", out _));
            Ui.DismissingMessageBoxes(() =>
                Assert.Throws<ApplicationException>(() => starter.ShowBrowserStrWithHandle("<browser_param><form>", out _)));
        }
    }
}
