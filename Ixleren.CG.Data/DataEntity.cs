/*
 * Base type whose ToJson returns the JSON literal null unless a subclass overrides it.
 */
namespace Ixleren.CG.Data
{
    public class DataEntity
    {
        public virtual string ToJson()
        {
            return "null";
        }
    }
}
