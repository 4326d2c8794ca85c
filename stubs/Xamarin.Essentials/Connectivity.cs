// Stand-in for Xamarin.Essentials' platform part. The served package's netstandard build throws
// NotImplementedInReferenceAssemblyException for Connectivity, and none of its platform builds runs
// here, so the player is built against this one instead. It holds only what the player calls.
using System.Linq;
using System.Net.NetworkInformation;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        None,
        Internet
    }

    public static class Connectivity
    {
        /// <summary>
        /// Internet while any network interface besides loopback is up.
        /// </summary>
        public static NetworkAccess NetworkAccess
        {
            get
            {
                bool up = NetworkInterface.GetAllNetworkInterfaces().Any(n =>
                    n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.OperationalStatus == OperationalStatus.Up);
                return up ? NetworkAccess.Internet : NetworkAccess.None;
            }
        }
    }
}
