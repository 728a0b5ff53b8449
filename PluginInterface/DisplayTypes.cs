namespace PluginInterface
{
    /// <summary>
    /// 插件在宿主平台上的显示方式
    /// </summary>
    public enum DisplayTypes
    {
        None = 0
    }
}
