/*
 * Computes a file's MD5 digest as hex, tests whether a file can be opened exclusively, and adds
 * Windows access rules granting full control. The three access-rule methods share one pattern:
 * read the current security descriptor, change it in memory, then write it back with
 * SetAccessControl, which is the only step that changes the file system.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Ixleren.App.Utility
{
    /// <summary>
    /// 文件帮助
    /// </summary>
    public class FileHelper
    {
        /// <summary>
        /// Hashes the file as a stream; the 16-byte MD5 digest becomes 32 uppercase hex characters.
        /// A missing file throws FileNotFoundException from the FileStream constructor.
        /// </summary>
        public static string GetMD5HashFromFile(string fileName)
        {
            using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                try
                {
                    System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                    byte[] retVal = md5.ComputeHash(file);
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < retVal.Length; i++)
                    {
                        sb.Append(retVal[i].ToString("X2"));
                    }
                    return sb.ToString();
                }
                finally
                {
                    file.Close();
                    file.Dispose();
                }
            }
        }

        /// <summary>
        /// 判断文件是否被占用
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static bool IsOccupied(string filePath)
        {
            FileStream fs = null;
            try
            {
                // FileShare.None requests exclusive access, so opening fails while any other
                // handle is open; any failure, access denied included, counts as occupied if the
                // file exists.
                fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None);
                return false;
            }
            catch
            {
                // 文件不存在时不算占用
                return File.Exists(filePath);
            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }
        }

        /// <summary>
        /// 给文件添加安全控制
        /// </summary>
        /// <param name="filePath"></param>
        public static void AddSecurityControll2File(string filePath)
        {
            var fileInfo = new FileInfo(filePath);
            var fileSecurity = fileInfo.GetAccessControl();
            // Adds allow rules for the Everyone and Users accounts on top of the existing entries;
            // they apply to this file only.
            fileSecurity.AddAccessRule(new FileSystemAccessRule("Everyone", FileSystemRights.FullControl, AccessControlType.Allow));
            fileSecurity.AddAccessRule(new FileSystemAccessRule("Users", FileSystemRights.FullControl, AccessControlType.Allow));
            fileInfo.SetAccessControl(fileSecurity);
        }

        /// <summary>
        /// 给目录添加安全控制
        /// </summary>
        /// <param name="dirPath"></param>
        public static void AddSecurityControll2Folder(string dirPath)
        {
            var dirInfo = new DirectoryInfo(dirPath);
            DirectorySecurity directorySecurity = dirInfo.GetAccessControl(AccessControlSections.All);
            // ContainerInherit with ObjectInherit and no propagation flags make both rules apply
            // to the folder and pass to its subfolders and files.
            var inherits = InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit;
            FileSystemAccessRule accessRule =  new FileSystemAccessRule("Everyone", FileSystemRights.FullControl,inherits,PropagationFlags.None, AccessControlType.Allow);
            FileSystemAccessRule accessRule2 = new FileSystemAccessRule("Users", FileSystemRights.FullControl, inherits, PropagationFlags.None, AccessControlType.Allow);
            bool isModified = false;
            directorySecurity.ModifyAccessRule(AccessControlModification.Add,accessRule,out isModified);
            directorySecurity.ModifyAccessRule(AccessControlModification.Add,accessRule2,out isModified);
            dirInfo.SetAccessControl(directorySecurity);

        }

        /// <summary>
        /// 按照User加上对应的folder以读写的Access
        /// </summary>
        /// <param name="user"></param>
        /// <param name="folder"></param>
        /// <returns></returns>
        public static bool SetAccess(string user, string folder)
        {
            // First rule: full control on the folder itself only; Set replaces the user's existing
            // allow rules with it.
            FileSystemAccessRule accessRule = new FileSystemAccessRule(user, FileSystemRights.FullControl, InheritanceFlags.None, PropagationFlags.NoPropagateInherit, AccessControlType.Allow);
            DirectoryInfo dir = new DirectoryInfo(folder);
            DirectorySecurity dirSecurity = dir.GetAccessControl(AccessControlSections.Access);

            bool result;
            dirSecurity.ModifyAccessRule(AccessControlModification.Set, accessRule, out result);
            // A failed modification returns false before SetAccessControl, so nothing is written
            // to the folder.
            if (!result)
            {
                return false;
            }

            //子目录赋予文件夹所有User读写权限，继续向下传递   
            accessRule = new FileSystemAccessRule(user, FileSystemRights.FullControl, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.InheritOnly, AccessControlType.Allow);
            // The second rule is inherit-only, so it reaches subfolders and files without adding a
            // second entry on the folder.
            dirSecurity.ModifyAccessRule(AccessControlModification.Add, accessRule, out result);
            if (!result)
            {
                return false;
            }

            dir.SetAccessControl(dirSecurity);
            return true;

        }

    }
}
