using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PrivacyAppHelper.Helper
{
    /// <summary>
    /// A message dialog with its own buttons and image.
    /// </summary>
    public static class MyMessageBox
    {
        /// <summary>
        /// Shows the dialog and returns the text of the clicked button, or null when it is closed.
        /// </summary>
        public static string Show(string message, string title, List<Button> buttons, PictureBox image)
        {
            string result = null;
            using (var form = new Form())
            {
                form.Text = title;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                form.AutoSize = true;
                form.AutoSizeMode = AutoSizeMode.GrowAndShrink;

                var layout = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Padding = new Padding(12) };
                var label = new Label { Text = message, AutoSize = true, MaximumSize = new Size(360, 0), Margin = new Padding(12, 12, 3, 12) };
                var buttonPanel = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Fill };

                for (int i = buttons.Count - 1; i >= 0; i--)
                {
                    Button button = buttons[i];
                    button.Click += (s, e) => { result = button.Text; form.Close(); };
                    buttonPanel.Controls.Add(button);
                }

                layout.Controls.Add(image, 0, 0);
                layout.Controls.Add(label, 1, 0);
                layout.Controls.Add(buttonPanel, 0, 1);
                layout.SetColumnSpan(buttonPanel, 2);
                form.Controls.Add(layout);

                form.ShowDialog();
            }
            return result;
        }
    }
}
