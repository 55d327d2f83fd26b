using System.Windows.Forms;
using CSkin;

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
}
