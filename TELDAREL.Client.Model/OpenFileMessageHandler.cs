/*
 * Handles an open-file request by building an NDFile from the in-memory entry for file_no, or a
 * new one, and filling it from the message. The file is wrapped in an NDTask, and the request is
 * refused if NDTaskManager reports the file as being edited, downloaded or uploaded. A refusal is
 * logged through OperationLogManager and answered by GetErrorResponse. Otherwise the task is
 * registered and the base response is extended with the file's details.
 */
using Newtonsoft.Json.Linq;
using Ixleren.App.Utility;
using System;

namespace TELDAREL.Client.Model
{
    /// <summary>
    /// 打开文件消息处理器
    /// </summary>
    public class OpenFileMessageHandler : MessageHandler
    {

        /// <summary>
        /// 构造函数
        /// </summary>
        public OpenFileMessageHandler() { }




        /// <summary>
        /// 处理消息
        /// </summary>
        /// <param name="jMessage">请求消息</param>
        /// <returns>响应消息</returns>
        public override JObject Process(JObject jMessage)
        {
            //file_no
            //file_name
            //file_ext
            //file_version
            //file_md5
            //company
            //companyname
            //operator
            //operatorname
            //flag
            //download_url
            //access_token

            //.获取文件
            string fileNo = (string)jMessage.GetValue("file_no");
            NDFile theNDFile = NDFileManager.Instance.GetNDFile(fileNo);//内存中
            // A null result means the file is not held in memory, so a fresh NDFile carrying only
            // the number is made.
            if (theNDFile == null)
            {
                theNDFile = new NDFile();
                theNDFile.No = fileNo;
            }
            else 
            {
                // The fields set below are written to the object that CopyObject returns, not to
                // the reference the manager handed back.
                theNDFile = Ixleren.App.Utility.TypeHelper.CopyObject(typeof(NDFile), typeof(NDFile), theNDFile) as NDFile;
            }
            // For file_name "report" and file_ext "docx" this gives "report.docx". A missing key
            // casts to null and leaves "report.".
            theNDFile.Name = (string)jMessage.GetValue("file_name") + "."+((string)jMessage.GetValue("file_ext"));
            theNDFile.Version = (string)jMessage.GetValue("file_version");
            theNDFile.MD5 = (string)jMessage.GetValue("file_md5");
            theNDFile.Company = (string)jMessage.GetValue("company");
            theNDFile.CompanyName = (string)jMessage.GetValue("companyname");
            theNDFile.OperatorName = (string)jMessage.GetValue("operatorname");
            theNDFile.Operator = (string)jMessage.GetValue("operator");
            theNDFile.Version = (string)jMessage.GetValue("file_version");
            theNDFile.UploadUrl = (string)jMessage.GetValue("upload_url");
            //创建任务            
            NDTask theNDTask = new NDTask();
            theNDTask.DownloadUrl = (string)jMessage.GetValue("download_url");
            theNDTask.File = theNDFile;
            theNDTask.Flag = (string)jMessage.GetValue("flag");
            // The access token is stored only when flag is exactly "write". Any other flag, or a
            // missing one, leaves AccessToken untouched.
            if (theNDTask.Flag == "write") 
            {
                theNDFile.AccessToken = (string)jMessage.GetValue("access_token");
            }

            // The three busy checks run in the order editing, downloading, uploading. The first
            // that matches logs the error against the not-yet-registered task and returns, so the
            // later checks are skipped.
            bool isEditing = NDTaskManager.Instance.IsEditing(fileNo);
            if (isEditing)//文件正在编辑中，不能重复打开
            {
                string errorMessage = "文件正在编辑，不能重复打开！";
                OperationLogManager.Instance.AddErrorOperationLog(theNDTask, errorMessage);
                return GetErrorResponse(jMessage, theNDTask, errorMessage);
            }
            //检查文件是否正在下载中
            bool isDownLoading = NDTaskManager.Instance.IsDownloading(fileNo);
            if (isDownLoading)//文件正在下载中，不能重复打开
            {
                string errorMessage = "文件正在下载！";
                OperationLogManager.Instance.AddErrorOperationLog(theNDTask, errorMessage);
                return GetErrorResponse(jMessage, theNDTask, errorMessage);
            }
            //检查文件是否正在上传中
            bool isUploading = NDTaskManager.Instance.IsUploading(fileNo);
            if (isUploading)//文件正在上传中，不能重复打开
            {
                string errorMessage = "文件正在在上传！";
                OperationLogManager.Instance.AddErrorOperationLog(theNDTask, errorMessage);
                return GetErrorResponse(jMessage, theNDTask, errorMessage);
            }
            // This is reached only when no check matched, so a task is registered only for a file
            // that is not already busy.
            NDTaskManager.Instance.AddNDTask(theNDTask);
            //生成响应结果
            JObject theResponse = base.Process(jMessage);
            // On success, the same file fields the error reply carries are added to whatever
            // base.Process returned, along with the download-start message.
            theResponse.Add("file_version", theNDFile.Version);
            theResponse.Add("company", theNDFile.Company);
            theResponse.Add("operator", theNDFile.Operator);
            theResponse.Add("file_no", theNDFile.No);
            theResponse.Add("file_name", theNDFile.Name);
            theResponse.Add("flag", theNDTask.Flag);
            theResponse.Add("msg", "开始下载！");
            return theResponse;
        }

        /// <summary>
        /// Builds the refusal reply by hand instead of from base.Process. It sets type "response"
        /// and code "error", echoes the request's cmd_no, then adds the file fields and the reason
        /// in msg.
        /// </summary>
        private JObject GetErrorResponse(JObject jMessage, NDTask theNDTask, string errorMessage)
        {
            NDFile theNDFile = theNDTask.File;
            JObject theResponse = new JObject();
            theResponse.Add("type", "response");
            theResponse.Add("code", "error");
            // The cmd_no is kept in the inherited commandNo field before being echoed back.
            commandNo = (string)jMessage.GetValue("cmd_no");
            theResponse.Add("cmd_no", commandNo);
            theResponse.Add("file_version", theNDFile.Version);
            theResponse.Add("company", theNDFile.Company);
            theResponse.Add("operator", theNDFile.Operator);
            theResponse.Add("file_no", theNDFile.No);
            theResponse.Add("file_name", theNDFile.Name);
            theResponse.Add("flag", theNDTask.Flag);
            theResponse.Add("msg", errorMessage);
            return theResponse;
        }

    }
}
