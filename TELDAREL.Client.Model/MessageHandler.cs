using Newtonsoft.Json.Linq;

namespace TELDAREL.Client.Model
{
    /// <summary>
    /// 消息处理器基类
    /// </summary>
    public class MessageHandler
    {
        /// <summary>
        /// 请求的命令号
        /// </summary>
        protected string commandNo;

        /// <summary>
        /// 处理消息，返回成功响应
        /// </summary>
        /// <param name="jMessage">请求消息</param>
        /// <returns>响应消息</returns>
        public virtual JObject Process(JObject jMessage)
        {
            // Kept so subclasses can echo it. A missing cmd_no gives null, and the base reply
            // still reports success.
            commandNo = (string)jMessage.GetValue("cmd_no");
            JObject theResponse = new JObject();
            theResponse.Add("type", "response");
            theResponse.Add("code", "success");
            theResponse.Add("cmd_no", commandNo);
            return theResponse;
        }
    }
}
