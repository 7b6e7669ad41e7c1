// Stand-in for ExitGames Photon: Hashtable, Photon's key-value table for room and player properties.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
    }
}
