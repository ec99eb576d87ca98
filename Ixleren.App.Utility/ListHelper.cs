/*
 * Static list utilities: parse a comma-separated string into ints, copy a slice out of a byte, int
 * or float list, and split a list into fixed-size pages. The three slice overloads differ only in
 * element type, and only GetPagedList uses the class type parameter T.
 */
using System;
using System.Collections.Generic;

namespace Ixleren.App.Utility
{
    public class ListHelper<T>
    {
        public static List<int> GetIntList(string data)
        {
            string[] dataArray = data.Split(',');
            List<int> IdList = new List<int>();
            foreach (string sz in dataArray)
            {
                // Each piece must be an integer string; an empty piece, as in "1,,2" or a trailing
                // comma, makes Convert.ToInt32 throw.
                int id = Convert.ToInt32(sz);
                IdList.Add(id);
            }

            return IdList;
        }

        public static List<Byte> GetList(List<Byte> lstSource, int startIndex, int length = -1)
        {
            List<Byte> lstDest = new List<Byte>();

            // 截取字节
            int lastIndex = startIndex + length - 1;
            // A negative length means up to the end, and a length that runs past the end is
            // clipped: Count 10, startIndex 7, length 5 gives lastIndex 11, clipped to 9, so 3
            // elements are copied.
            if (length < 0 || lastIndex > lstSource.Count - 1)
                lastIndex = lstSource.Count - 1;

            for (int i = startIndex; i <= lastIndex; i++)
            {
                lstDest.Add(lstSource[i]);
            }

            return lstDest;
        }

        public static List<int> GetList(List<int> lstSource, int startIndex, int length = -1)
        {
            List<int> lstDest = new List<int>();

            // 截取元素
            int lastIndex = startIndex + length - 1;
            if (length < 0 || lastIndex > lstSource.Count - 1)
                lastIndex = lstSource.Count - 1;

            for (int i = startIndex; i <= lastIndex; i++)
            {
                lstDest.Add(lstSource[i]);
            }

            return lstDest;
        }

        public static List<float> GetList(List<float> lstSource, int startIndex, int length = -1)
        {
            List<float> lstDest = new List<float>();

            // 截取元素
            int lastIndex = startIndex + length - 1;
            if (length < 0 || lastIndex > lstSource.Count - 1)
                lastIndex = lstSource.Count - 1;

            for (int i = startIndex; i <= lastIndex; i++)
            {
                lstDest.Add(lstSource[i]);
            }

            return lstDest;
        }


        /// <summary>
        /// 将list的数据，按照固定大小进行分页。
        /// </summary>
        public static List<List<T>> GetPagedList(List<T> lstAll, int pageSize = 100)
        {
            List<List<T>> groups = new List<List<T>>();
            List<T> lstTmp = new List<T>();
            for (int i = 0; i < lstAll.Count; i++)
            {
                // Example: 250 items with pageSize 100 give pages of 100, 100 and 50; a pageSize
                // of 0 throws DivideByZeroException here.
                if (i % pageSize == 0)    // 开始新分组
                    lstTmp = new List<T>();

                lstTmp.Add(lstAll[i]);

                // 一个分组
                if ((i + 1) % pageSize == 0 || i == lstAll.Count - 1)
                {
                    // An empty lstAll never reaches this point, so it yields an empty outer list.
                    List<T> tmp = new List<T>();
                    foreach (T value in lstTmp)
                    {
                        tmp.Add(value);
                    }

                    groups.Add(tmp);
                }
            }

            return groups;
        }
    }
}
