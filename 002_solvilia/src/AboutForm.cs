/*
 * A small tool window that shows the program name from the resources and the assembly version.
 * When the user closes it, it only hides, so the caller can show the same instance again at a
 * chosen screen point.
 */
using System.Drawing;
using System.Windows.Forms;

namespace solvilia
{
    /// <summary>
    /// 关于软件弹窗
    /// </summary>
    public class AboutForm : Form
    {
        private Label mLabInfo = new Label();

        public AboutForm()
        {
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            // Manual placement is needed so that the Location set in Show takes effect instead of
            // a default position.
            this.StartPosition = FormStartPosition.Manual;
            this.ShowInTaskbar = false;
            this.ClientSize = new Size(240, 70);
            this.Text = Properties.Resources.mStrName;

            this.mLabInfo.Dock = DockStyle.Fill;
            this.mLabInfo.TextAlign = ContentAlignment.MiddleCenter;
            this.mLabInfo.Text = Properties.Resources.mStrName + "\nV" + typeof(AboutForm).Assembly.GetName().Version;
            this.Controls.Add(this.mLabInfo);
        }

        /// <summary>
        /// 在屏幕坐标 (x, y) 处显示
        /// </summary>
        public void Show(int x, int y, int h)
        {
            this.Location = new Point(x, y);
            this.Show();
            this.Activate();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // 关闭时只隐藏，Form1 每次点击都显示同一个实例
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.Hide();
            }
            base.OnFormClosing(e);
        }
    }
}
