using System.Drawing;

namespace System.Windows.Forms
{
    /// <summary>
    /// Renderer of the tray menu: the colours of <see cref="CustomToolStripColorTable"/> and
    /// extra space above the first and below the last item.
    /// </summary>
    public class CustomToolStripRenderer : ToolStripProfessionalRenderer
    {
        /* Space above the first and below the last menu item, in pixels */
        public int VerticalPadding { get; set; }

        public CustomToolStripRenderer(ProfessionalColorTable table) : base(table)
        {
            RoundedEdges = false;
        }

        protected override void Initialize(ToolStrip toolStrip)
        {
            base.Initialize(toolStrip);
            toolStrip.Padding = new Padding(toolStrip.Padding.Left, VerticalPadding, toolStrip.Padding.Right, VerticalPadding);
        }
    }

    /// <summary>
    /// Dark colours of the tray menu (its items have white text).
    /// </summary>
    public class CustomToolStripColorTable : ProfessionalColorTable
    {
        private static readonly Color Background = Color.FromArgb(0x23, 0x2B, 0x2E);
        private static readonly Color Selected = Color.FromArgb(0x3A, 0x46, 0x4A);
        private static readonly Color Line = Color.FromArgb(0x4F, 0x5B, 0x5F);

        public override Color ToolStripDropDownBackground => Background;
        public override Color ImageMarginGradientBegin => Background;
        public override Color ImageMarginGradientMiddle => Background;
        public override Color ImageMarginGradientEnd => Background;
        public override Color MenuBorder => Line;
        public override Color MenuItemBorder => Selected;
        public override Color MenuItemSelected => Selected;
        public override Color MenuItemSelectedGradientBegin => Selected;
        public override Color MenuItemSelectedGradientEnd => Selected;
        public override Color SeparatorDark => Line;
        public override Color SeparatorLight => Background;
    }
}
