using System.Drawing;
using System.Windows.Forms;

namespace PrivacyAppHelper.Helper
{
    /// <summary>
    /// Makes the image slot for MyMessageBox; a null image leaves the slot empty.
    /// </summary>
    public static class MyImage
    {
        public static PictureBox Set(Image image, int width, int height)
        {
            return new PictureBox { Image = image, Width = width, Height = height, SizeMode = PictureBoxSizeMode.Zoom };
        }
    }
}
