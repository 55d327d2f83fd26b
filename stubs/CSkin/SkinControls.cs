// Stand-in for CSkin's controls and enums: plain Windows Forms controls that keep the skin values they are given.
using System.Drawing;
using System.Windows.Forms;

namespace CCWin.SkinClass
{
    public enum ControlState
    {
        Normal
    }
}

namespace CCWin.SkinControl
{
    public enum AnimationType
    {
        HorizSlide
    }

    public enum DrawStyle
    {
        Img
    }

    /// <summary>
    /// In this stub the page images, colors, animation and close-box values are only stored, and
    /// the plain TabControl draws the tabs. CSkin's SkinTabControl, by contrast, paints its tab
    /// headers with these values.
    /// </summary>
    public class SkinTabControl : TabControl
    {
        public enum ePageImagePosition
        {
            Left
        }

        public bool AnimationStart { get; set; }
        public AnimationType AnimatorType { get; set; }
        public Rectangle CloseRect { get; set; }
        public Image HeadBack { get; set; }
        public Point ImgTxtOffset { get; set; }
        public int Interval { get; set; }
        public bool ItemStretch { get; set; }
        public Image PageArrowDown { get; set; }
        public Image PageArrowHover { get; set; }
        public Image PageCloseHover { get; set; }
        public Image PageCloseNormal { get; set; }
        public Image PageDown { get; set; }
        public Color PageDownTxtColor { get; set; }
        public Image PageHover { get; set; }
        public Color PageHoverTxtColor { get; set; }
        public ePageImagePosition PageImagePosition { get; set; }
        public Image PageNorml { get; set; }
        public Color PageNormlTxtColor { get; set; }
    }

    public class SkinTabPage : TabPage
    {
        public Image TabItemImage { get; set; }
    }

    public class SkinButton : Button
    {
        public CCWin.SkinClass.ControlState ControlState { get; set; }
        public Image DownBack { get; set; }
        public DrawStyle DrawType { get; set; }
        public Image MouseBack { get; set; }
        public Image NormlBack { get; set; }
    }

    public class SkinWaterTextBox : TextBox
    {
        private const int WM_PAINT = 0x000F;
        private string mWaterText = "";
        private Color mWaterColor = Color.DarkGray;

        public string WaterText
        {
            get { return mWaterText; }
            set { mWaterText = value; Invalidate(); }
        }

        public Color WaterColor
        {
            get { return mWaterColor; }
            set { mWaterColor = value; Invalidate(); }
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (m.Msg == WM_PAINT && TextLength == 0 && !string.IsNullOrEmpty(mWaterText))
            {
                using (Graphics g = CreateGraphics())
                {
                    TextFormatFlags align = TextAlign == HorizontalAlignment.Center ? TextFormatFlags.HorizontalCenter
                        : TextAlign == HorizontalAlignment.Right ? TextFormatFlags.Right : TextFormatFlags.Left;
                    TextRenderer.DrawText(g, mWaterText, Font, ClientRectangle, mWaterColor, align | TextFormatFlags.VerticalCenter);
                }
            }
        }
    }
}
