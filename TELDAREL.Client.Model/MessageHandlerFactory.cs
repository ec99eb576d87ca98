using System;

namespace TELDAREL.Client.Model
{
    /// <summary>
    /// 按命令号创建消息处理器
    /// </summary>
    public class MessageHandlerFactory
    {
        /// <summary>
        /// Returns a new handler each call. An unknown or null command number throws instead of
        /// returning null.
        /// </summary>
        public static MessageHandler GetMessageHandler(string cmd_no)
        {
            switch (cmd_no)
            {
                case "query_version":
                    return new QueryVersionMessageHandler();
                case "open_file":
                    return new OpenFileMessageHandler();
                default:
                    throw new Exception($"不支持的命令：{cmd_no}");
            }
        }
    }
}
