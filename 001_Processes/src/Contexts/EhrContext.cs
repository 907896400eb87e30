/*
 * An empty subclass of ContextModel.ContextBase that adds no members.
 */
namespace Contexts
{
    public class EhrContext : ContextModel.ContextBase
    {
        public EhrContext()
        {
        }
    }
}
