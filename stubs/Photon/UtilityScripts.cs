// Stand-in for Photon PUN 2 extras: namespaces two game files import (Pun.UtilityScripts, the fork's PunCustomTypes); nothing in them is called.
namespace Photon.Pun.UtilityScripts
{
    public static class PunExtensions { }
}

namespace Photon.PunCustomTypes
{
    public static class CustomTypes { }
}
