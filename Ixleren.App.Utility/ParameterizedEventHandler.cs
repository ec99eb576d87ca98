namespace Ixleren.App.Utility
{
    /// <summary> 
    /// ParameterizedEventHandler 泛型委托事件 
    /// </summary> 
    /// <param name="sender">sender</param> 
    /// <param name="e">适用参数e</param> 
    public delegate void ParameterizedEventHandler(object sender,ParameterizedEventArgs e);
}
