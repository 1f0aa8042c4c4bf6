/// <summary>
/// Holds the start screen's fixed texts as assignable static strings. Start_2 and Start_10 have a
/// {0} slot for an error code, filled with string.Format.
/// </summary>
public static class InternalLang
{
    public static string Start_1 = "正在初始化，请稍候";
    public static string Start_2 = "配置文件错误，请重新安装游戏（错误码 {0}）";
    public static string Start_3 = "提示";
    public static string Start_4 = "准备就绪，正在进入游戏";
    public static string Start_5 = "客户端版本过旧，需要更新后才能继续游戏，是否立即更新？";
    public static string Start_6 = "确定";
    public static string Start_7 = "取消";
    public static string Start_8 = "正在获取服务器配置";
    public static string Start_9 = "正在更新游戏代码";
    public static string Start_10 = "写入本地文件失败，请检查存储空间（错误码 {0}）";
    public static string Start_11 = "客户端需要更新，但没有下载地址，请联系客服";
    public static string Start_12 = "发现新版本客户端，是否立即更新？";
}
