/*
 * Gives DataMaster's read operations a view-oriented name, ViewName, which reads and writes
 * DataName.
 */
namespace Ixleren.CG.Data
{
    public class ViewMaster : DataMaster
    {
        /// <summary>
        /// 视图名
        /// </summary>
        public string ViewName
        {
            get
            {
                return DataName;
            }
            set
            {
                DataName = value;
            }
        }

        /// <summary>
        /// 指明连接字符串
        /// </summary>
        /// <param name="connectionString"></param>
        public ViewMaster(string connectionString)
            : this()
        {
            // Stores the given string so DataMaster's settings lookup is skipped; null leaves that
            // lookup for first use.
            ConnectionString = connectionString;
        }

        /// <summary>
        /// 默认构造函数
        /// </summary>
        public ViewMaster()
            : base()
        {
        }
    }
}
