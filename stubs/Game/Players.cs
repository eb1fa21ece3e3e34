// Stand-in for the game's players: plain public fields that the host sets. The plugin reads several
// by name, so names and types are the game's.
using Photon.Pun;
using UnityEngine;

public sealed class PlayerAvatar : MonoBehaviour
{
    public PhotonView photonView;
    public Transform playerTransform;
    public PlayerHealth playerHealth;
    public bool isLocal;
    public bool spawned;
    public bool isDisabled;
    public string playerName;

    /// <summary>The colour SemiFunc.PlayerGetColorMain gives.</summary>
    public Color color;
}

public sealed class PlayerHealth : MonoBehaviour
{
    public int health;
}
