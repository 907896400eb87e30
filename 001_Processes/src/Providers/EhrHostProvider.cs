/*
 * An empty subclass of Hosting.HostBase that adds no members.
 */
using Hosting;

namespace Providers
{
    public class EhrHostProvider : HostBase
    {
        public EhrHostProvider()
        {
        }
    }
}
