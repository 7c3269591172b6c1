/*
 * Intercepts the registered show-settings window message, restores and activates the application's
 * first open form, and consumes the message.
 */
using System.Windows.Forms;

internal sealed class ShowSettingsFilter : IMessageFilter
{
    public bool PreFilterMessage(ref Message m)
    {
        if (m.Msg != NativeMethods.ShowSettingsMessage) return false;
        if (Application.OpenForms.Count > 0)
        {
            Form f = Application.OpenForms[0];
            f.ShowInTaskbar = true;
            f.Show();
            f.WindowState = FormWindowState.Normal;
            f.Activate();
            f.BringToFront();
        }
        // Returning true stops the message from being dispatched further, even when no form is
        // open.
        return true;
    }
}
