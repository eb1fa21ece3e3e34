// Stand-in for the game's monsters and the SemiFunc helpers that the plugin calls.
using UnityEngine;

public enum EnemyType
{
    Small,
    Medium,
    Heavy
}

public sealed class Enemy : MonoBehaviour
{
    public EnemyType Type;

    /// <summary>Frozen until this time.</summary>
    public float frozenUntil;

    /// <summary>The point it was last sent to investigate, or null.</summary>
    public Vector3? investigatePoint;

    public void Freeze(float time)
    {
        frozenUntil = Time.time + time;
    }
}

public sealed class EnemyParent : MonoBehaviour
{
    public string enemyName;
}

public static class SemiFunc
{
    public static Color PlayerGetColorMain(PlayerAvatar player)
    {
        return player.color;
    }

    /// <summary>The nearest live enemy within range, or null. The bool is taken and not used.</summary>
    public static Enemy EnemyGetNearest(Vector3 position, float range, bool raycast)
    {
        Enemy nearest = null;
        float best = range;
        foreach (Enemy enemy in Object.FindObjectsByType<Enemy>(FindObjectsSortMode.None))
        {
            float distance = Vector3.Distance(position, enemy.transform.position);
            if (distance <= best)
            {
                best = distance;
                nearest = enemy;
            }
        }
        return nearest;
    }

    /// <summary>Sends every enemy within range to investigate the position. The bool is taken and not used.</summary>
    public static void EnemyInvestigate(Vector3 position, float range, bool pathfindOnly)
    {
        foreach (Enemy enemy in Object.FindObjectsByType<Enemy>(FindObjectsSortMode.None))
        {
            if (Vector3.Distance(position, enemy.transform.position) <= range)
            {
                enemy.investigatePoint = position;
            }
        }
    }
}
