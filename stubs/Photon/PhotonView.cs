// Stand-in for Photon's network view and player: who owns a view, as the host sets it.
namespace Photon.Pun
{
    public sealed class PhotonView : UnityEngine.MonoBehaviour
    {
        public bool IsMine { get; set; }
        public Photon.Realtime.Player Owner { get; set; }
    }
}

namespace Photon.Realtime
{
    public sealed class Player
    {
        public string NickName { get; set; }
    }
}
