/*
 * Answers a version query by taking the base handler's response and adding the client's configured
 * version under the key "version".
 */
using Newtonsoft.Json.Linq;
using System;

namespace TELDAREL.Client.Model
{
    /// <summary>
    /// 查询版本消息处理器
    /// </summary>
    public class QueryVersionMessageHandler : MessageHandler
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public QueryVersionMessageHandler() { }



        /// <summary>
        /// 处理消息
        /// </summary>
        /// <param name="jMessage">请求消息</param>
        /// <returns>响应消息</returns>
        public override JObject Process(JObject jMessage)
        {
            JObject theResponse = base.Process(jMessage);
            // TELDARELConfig.Version is read on each call, so the reply carries its value at that
            // moment.
            theResponse.Add("version", TELDARELConfig.Version);
            return theResponse;
        }

    }
}
