/*
 * Records operation log entries for NDTask objects through the inherited OperationLogMaster, using
 * one lazily created instance whose connection string comes from CGDBHelper. ToEntity copies the
 * file's number, name, version, MD5, company and operator fields from the task into a new
 * OperationLog and stamps it with the current local time as text. Both add methods build on
 * ToEntity and pass the entity to the inherited Add. AddErrorOperationLog also sets the error
 * message before saving.
 */
using Ixleren.CG.Data;
using System;

namespace TELDAREL.Client.Model
{
    /// <summary>
    /// 类名：   OperationLogManager 
    /// 描述：   日志管理器
    /// </summary>
    public class OperationLogManager : Data.OperationLogMaster
    {
        #region 单例相关

        private static OperationLogManager instance;

        public static OperationLogManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new OperationLogManager();
                }
                return instance;
            }
        }

        private OperationLogManager()
        {
            // The connection string is copied once, when the instance is first built, so later
            // changes to CGDBHelper.ConnectionString do not reach this instance.
            this.ConnectionString = CGDBHelper.ConnectionString;
        }

        #endregion

        /// <summary>
        /// 添加错误操作日志
        /// </summary>
        /// <param name="theNDTask"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public int AddErrorOperationLog(NDTask theNDTask, string errorMessage)
        {
            var log = ToEntity(theNDTask);
            log.ErrorMessage = errorMessage;
            return Add(log);
        }

        /// <summary>
        /// 添加操作日志
        /// </summary>
        /// <param name="newNDTask"></param>
        /// <returns></returns>
        public Int64 AddOperationLog(NDTask newNDTask)
        {
            Data.OperationLog log = ToEntity(newNDTask);
            return Add(log);
        }

        /// <summary>
        /// 任务转换为数据实体
        /// </summary>
        /// <param name="newNDTask"></param>
        /// <returns></returns>
        public Data.OperationLog ToEntity(NDTask newNDTask)
        {
            var entity = new Data.OperationLog();
            entity.FileNo = newNDTask.File.No;
            entity.FileName = newNDTask.File.Name;
            entity.Version = newNDTask.File.Version;
            entity.Md5 = newNDTask.File.MD5;
            entity.Company = newNDTask.File.Company;
            entity.CompanyName = newNDTask.File.CompanyName;
            entity.Operator = newNDTask.File.Operator;
            entity.OperatorName = newNDTask.File.OperatorName;
            // This is local time on a 24-hour clock with zero-padded fields, so the stored strings
            // sort correctly as plain text.
            entity.CreateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            return entity;
        }
    }
}
