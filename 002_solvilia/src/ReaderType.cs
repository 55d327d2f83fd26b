/*
 * Declares the reader model names as a nested enum; with no explicit values the members number
 * from zero in listed order, so D141 is 0 and D142 is 1.
 */
namespace solvilia
{
    /// <summary>
    /// 读写器类型
    /// </summary>
    public static class ReaderType
    {
        /// <summary>
        /// 读写器类型枚举
        /// </summary>
        public enum ReaderTypes
        {
            /// <summary>
            /// 读卡器型号
            /// </summary>
            D141, D142, D141_1, D142_1, 
            D143, D144, D143_1, D144_1, 
            D145, D146, D145_1, D146_1,
            D138, D138_1, D139, D139_1,
            D140, D140_1, D133, D133_1,
            D134, D134_1, D150, D150_1,
            D148, D148_1
        }
    }
}
