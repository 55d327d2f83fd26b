/*
 * Shows a modal message box with only an OK button, titled with the mStrName resource string, and
 * reports how the user closed it.
 */
using System.Windows.Forms;

namespace solvilia
{
    /// <summary>
    /// 对话框反馈按键状态
    /// </summary>   
    public enum MyMessageBoxStatus
    {
        OK = 0,
        CANCEL = 1
    }

    /// <summary>
    /// 对话框样式
    /// </summary>
    public enum MyMessageBoxStyle
    {
        warning = 0,
        error,
        hint,
        question
    }

    /// <summary>
    /// 模态对话框
    /// </summary>
    public static class MyMessageBox
    {
        public static MyMessageBoxStatus ShowWarning(string msg)
        {
            return Show(msg, MyMessageBoxStyle.warning);
        }

        public static MyMessageBoxStatus ShowError(string msg)
        {
            return Show(msg, MyMessageBoxStyle.error);
        }

        private static MyMessageBoxStatus Show(string msg, MyMessageBoxStyle style)
        {
            // Only the error style gets the error icon; every other style, hint and question
            // included, falls back to the warning icon.
            MessageBoxIcon icon = style == MyMessageBoxStyle.error ? MessageBoxIcon.Error : MessageBoxIcon.Warning;
            DialogResult result = MessageBox.Show(msg, Properties.Resources.mStrName, MessageBoxButtons.OK, icon);
            // Any result other than DialogResult.OK maps to CANCEL.
            return result == DialogResult.OK ? MyMessageBoxStatus.OK : MyMessageBoxStatus.CANCEL;
        }
    }
}
