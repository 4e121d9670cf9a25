/*
 * Lists whether a query parameter is passed in, out, or both.
 */
namespace AdminMonitor.MainPages.QueryEditor
{
    public enum ParamDirrection
    {
        InParam = 0,
        OutParam = 1,
        InOutParam = 2
    }
}
