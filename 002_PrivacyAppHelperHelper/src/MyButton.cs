using System.Windows.Forms;

namespace PrivacyAppHelper.Helper
{
    /// <summary>
    /// Makes a button for MyMessageBox; its text is what the dialog returns when it is clicked.
    /// </summary>
    public static class MyButton
    {
        public static Button Set(string text, int width, int height)
        {
            return new Button { Text = text, Width = width, Height = height };
        }
    }
}
