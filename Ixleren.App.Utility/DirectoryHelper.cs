/*
 * Copies, deletes and empties directory trees. Copy creates or optionally empties the target,
 * copies the files of one level, then recurses into each subdirectory with the same clear flag.
 * Delete resets file attributes across the whole tree before a recursive Directory.Delete, and
 * Clear runs Delete and recreates the directory empty; Copy uses Delete when clear is set.
 */
using System;
using System.IO;

namespace Ixleren.App.Utility
{
    public class DirectoryHelper
    {
        /// <summary>
        /// 拷贝目录
        /// </summary>
        /// <param name="sourceDirectory">源路径</param>
        /// <param name="targetDirectory">目标路径</param>
        /// <param name="clear">存在目标路径时是否需要清空目标路径</param>
        public static void Copy(string sourceDirectory,string targetDirectory, bool clear)
        {
            if (!Directory.Exists(sourceDirectory))
                throw new ArgumentException(string.Format("源目录[{0}]不存在。", sourceDirectory));
            if (Directory.Exists(targetDirectory))
            {
                // With clear false an existing target is merged into: same-named files are
                // overwritten and others remain.
                if (clear)
                {
                    DirectoryHelper.Delete(targetDirectory);
                    Directory.CreateDirectory(targetDirectory);
                }
            }
            else
            {
                Directory.CreateDirectory(targetDirectory);
            }

            //拷贝文件
            foreach (var sourceFilePath in Directory.GetFiles(sourceDirectory))
            {
                var targetFilePath = Path.Combine(targetDirectory, Path.GetFileName(sourceFilePath));
                // Resetting the attributes to Normal lets File.Copy overwrite a read-only target
                // file, which it otherwise refuses.
                if (File.Exists(targetFilePath))
                    File.SetAttributes(targetFilePath, System.IO.FileAttributes.Normal);
                File.Copy(sourceFilePath, targetFilePath, true);
            }

            string[] subDirs = Directory.GetDirectories(sourceDirectory);
            if (subDirs.Length == 0) return;//不存在子目录
            else
            {
                //拷贝子目录,递归调用
                foreach (var subDir in subDirs)
                {
                    var targetSubDir = Path.Combine(targetDirectory, Path.GetFileName(subDir));
                    // When clear is true the top target was just emptied, so nothing below it
                    // exists to clear.
                    DirectoryHelper.Copy(subDir,targetSubDir,clear);
                }
            }
        }

        /// <summary>
        /// 删除整个目录下的所有文件和目录
        /// </summary>
        /// <param name="directory">路径</param>
        public static void Delete(string directory)
        {
            if (!Directory.Exists(directory)) return;

            string[] filePaths = Directory.GetFiles(directory,"*.*",SearchOption.AllDirectories);
            foreach(var filePath in filePaths){
                // Recursive Directory.Delete fails on read-only files, so the attributes of every
                // file in the tree are reset first.
                File.SetAttributes(filePath, System.IO.FileAttributes.Normal);
            }

            Directory.Delete(directory, true);
        }

        /// <summary>
        /// 清空目录
        /// </summary>
        /// <param name="directoryPath"></param>
        public static void Clear(string directoryPath)
        {
            if (!Directory.Exists(directoryPath))
                return;
            // A missing directory is left missing, unlike Copy, which creates its target.
            Delete(directoryPath);
            Directory.CreateDirectory(directoryPath);
        }

        /// <summary>
        /// 拷贝目录(默认不清除目标目录)
        /// </summary>
        /// <param name="sourceImageDirectory"></param>
        /// <param name="targetImageDirectory"></param>
        public static void Copy(string sourceImageDirectory, string targetImageDirectory)
        {
            DirectoryHelper.Copy(sourceImageDirectory, targetImageDirectory, false);
        }
    }
}
