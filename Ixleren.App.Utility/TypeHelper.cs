/*
 * Resolves types and creates objects by name through reflection, and copies or converts values
 * between types. Strings such as "System.String, mscorlib" are split by GetTypeName and
 * GetAssemblyName, and the parts go to Assembly.Load, then to CreateInstance, GetType or a static
 * property read. Empty names give null, while Assembly.Load throws for an assembly it cannot find.
 */
using System;
using System.Reflection;
using System.ComponentModel;

namespace Ixleren.App.Utility
{
    public class TypeHelper
    {
        /// <summary>
        /// 创建对象
        /// </summary>
        /// <param name="type">类型的具体描述，如“System.String, mscorlib”等</param>
        /// <returns>类型实例</returns>
        /// <remarks>完全支持Assembly字符串描述</remarks>
        /// <example>
        /// <code>
        /// <![CDATA[
        /// object o = TypeHelper.CreateObject("System.String, mscorlib");
        /// Console.Out.WriteLine(o.GetType().FullName);
        /// ]]>
        /// </code>
        /// </example>
        public static object CreateObject(string type)
        {
            // For "System.String, mscorlib" the type part is System.String and the assembly part
            // mscorlib.
            string assemblyName = GetAssemblyName(type);
            string typeName = GetTypeName(type);
            return CreateObject(assemblyName, typeName);
        }

        /// <summary>
        /// 动态创建一个类型
        /// </summary>
        /// <param name="assemblyName">类型所在程序集</param>
        /// <param name="typeName">类型名称</param>
        /// <returns>类型</returns>
        /// <example>
        /// <code>
        /// CreateObject("mscorlib", "System.String");
        /// </code>
        /// </example>
        public static object CreateObject(string assemblyName, string typeName)
        {
            // An empty property name makes the three-argument overload return a plain new
            // instance.
            return CreateObject(assemblyName, typeName, "");
        }

        /// <summary>
        /// 动态创建一个类型,并且调用它的一个属性
        /// </summary>
        /// <param name="assemblyName">类型所在程序集名称</param>
        /// <param name="typeName">类型名称</param>
        /// <param name="instancePropertyName">返回类型的静态属性值的属性名称</param>
        /// <returns>类型实例</returns>
        /// <example>
        /// Default 是System.Data.SqlClient.SqlClientFactory类基于它的父类的 DbProviderFactory的 Default属性
        /// <code>
        /// CreateObject("System.Data, Version=4.0.3600.0, Culture=neutral, PublicKeyToken=b77a5c561934e089", "System.Data.SqlClient.SqlClientFactory", "Default");   
        /// </code>
        /// </example>
        public static object CreateObject(string assemblyName, string typeName, string instancePropertyName)
        {
            if (string.IsNullOrEmpty(assemblyName) || string.IsNullOrEmpty(typeName)) return null;
            Assembly assembly = Assembly.Load(assemblyName);
            if (assembly == null) return null;
            //当instancePropertyName为""或者为null,返回assembly.CreateInstance(typeName)
            if (string.IsNullOrEmpty(instancePropertyName)) return assembly.CreateInstance(typeName);

            Type type = assembly.GetType(typeName);
            if (type == null) return null;
            // InvokeMember with GetProperty and a null target reads the named property, so it must
            // be static; its value is returned, as with SqlClientFactory.Default in the example
            // above.
            return type.InvokeMember(instancePropertyName, BindingFlags.GetProperty, null, null, null);
        }

        /// <summary>
        /// 得到Type
        /// </summary>
        /// <param name="type">包含了AssemblyName部分和TypeName部分</param>
        /// <returns>type</returns>
        public static Type GetType(string type)
        {
            string assemblyName = GetAssemblyName(type);
            string typeName = GetTypeName(type);
            return GetType(assemblyName, typeName);
        }

        /// <summary>
        /// 得到类型type
        /// </summary>
        public static Type GetType(string assemblyName, string typeName)
        {

            if (string.IsNullOrEmpty(assemblyName) || string.IsNullOrEmpty(typeName)) return null;
            Assembly assembly = Assembly.Load(assemblyName);
            if (assembly == null) return null;
            return assembly.GetType(typeName);
        }

        public static string GetTypeName(string type)
        {
            string[] array = type.Split(new char[] { ',' });
            // Keeps the text before the first comma, trimmed; with no comma the whole string is
            // the type name.
            return array[0].Trim();
        }

        public static string GetAssemblyName(string type)
        {
            string[] array = type.Split(new char[] { ',' });
            if (array.Length >= 2)
            {
                // Takes only the second comma field, so "T, System.Data, Version=..." gives
                // "System.Data" and drops the version and key parts.
                return array[1].Trim();
            }
            else if (array.Length >= 1)
            {
                string s = array[0].Trim();
                // Without a comma the namespace is taken as the assembly name: "System.String"
                // gives "System". A name with no dot makes LastIndexOf return -1 and Substring
                // throw.
                return s.Substring(0, s.LastIndexOf("."));
            }
            return null;

        }


        /// <summary>
        /// 复制对象到一个源类型
        /// 如果类型约束很强,两个类型不能够相互转换,不用此方法较好
        /// </summary>
        /// <param name="targetType"></param>
        /// <param name="sourceType"></param>
        /// <param name="objSource"></param>
        /// <returns></returns>
        public static object CopyObject(Type sourceType, Type targetType, object objSource)
        {
            // The target is built through CreateInstance by full name, which needs a public
            // parameterless constructor.
            object instanceTarget = targetType.Assembly.CreateInstance(targetType.FullName);
            PropertyInfo[] sourcePropInfos = sourceType.GetProperties();
            PropertyInfo[] targetPropInfos = targetType.GetProperties();
            foreach (PropertyInfo sourcePropInfo in sourcePropInfos)
            {
                object sourcePropValue = sourcePropInfo.GetValue(objSource, null);
                foreach (var targetPropInfo in targetPropInfos)
                {
                    // A value is copied only to a target property with the same name and the same
                    // property type full name; no conversion is tried, so an int source and a long
                    // target of the same name are left at the default.
                    if (sourcePropInfo.PropertyType.FullName == targetPropInfo.PropertyType.FullName && sourcePropInfo.Name == targetPropInfo.Name)
                    {
                        targetPropInfo.SetValue(instanceTarget, sourcePropValue, null);
                        break;
                    }
                }
            }
            return instanceTarget;
        }

        /// <summary>
        /// 转换类型
        /// </summary>
        /// <param name="targetType"></param>
        /// <param name="sourceValue"></param>
        /// <returns></returns>
        public static object Convert(Type targetType, object sourceValue)
        {
            // Uses the converter registered for targetType: "12" to int goes through
            // Int32Converter, and ConvertFrom throws NotSupportedException when the converter
            // cannot take the source's type.
            return TypeDescriptor.GetConverter(targetType).ConvertFrom(sourceValue);
        }




    }
}
