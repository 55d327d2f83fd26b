// Stand-in for CSkin's CCSkinMain: a plain Form that keeps the skin values it is given.
using System.Drawing;
using System.Windows.Forms;

namespace CCWin
{
    public class CCSkinMain : Form
    {
        public Size CloseBoxSize { get; set; }
        public Image CloseDownBack { get; set; }
        public Image CloseMouseBack { get; set; }
        public Image CloseNormlBack { get; set; }
        public Color EffectBack { get; set; }
        public Size MaxSize { get; set; }
        public Image MiniDownBack { get; set; }
        public Image MiniMouseBack { get; set; }
        public Image MiniNormlBack { get; set; }
        public Size MiniSize { get; set; }
        public bool ShowDrawIcon { get; set; }
        public Color TitleColor { get; set; }
    }
}
