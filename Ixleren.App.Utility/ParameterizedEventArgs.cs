using System;

namespace Ixleren.App.Utility
{
    /// <summary>
    /// ParameterizedEventHandler 的参数，带一个任意类型的参数
    /// </summary>
    public class ParameterizedEventArgs : EventArgs
    {
        public ParameterizedEventArgs(object parameter)
        {
            Parameter = parameter;
        }

        /// <summary>
        /// Only the constructor sets this, and it may be null.
        /// </summary>
        public object Parameter { get; private set; }
    }
}
