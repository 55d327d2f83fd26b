namespace solvilia.Properties
{
    /// <summary>
    /// 强类型资源类，用于查找 Resources.resx 中的本地化字符串。
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("solvilia.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// 查找类似 国密发卡软件 的本地化字符串。
        /// </summary>
        internal static string mStrName
        {
            get { return ResourceManager.GetString("mStrName"); }
        }
    }
}
