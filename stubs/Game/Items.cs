// Stand-in for the game's grabbable items: plain public fields that the host sets, and the impact
// detector that breaks a valuable.
using System.Collections.Generic;
using UnityEngine;

public sealed class PhysGrabObject : MonoBehaviour
{
    public Rigidbody rb;
    public bool grabbed;
    public bool dead;
    public List<PlayerAvatar> playerGrabbing = new List<PlayerAvatar>();
    public ValuableObject valuableObject;
    public bool isPlayer;
    public bool isEnemy;
    public bool isCart;
    public bool hasHinge;
}

public sealed class ValuableObject : MonoBehaviour
{
    public float dollarValueCurrent;
}

/// <summary>A marker: an object fixed in the level.</summary>
public sealed class StaticGrabObject : MonoBehaviour
{
}

public sealed class ItemAttributes : MonoBehaviour
{
    public Item item;
}

public sealed class Item
{
    public string itemName;
}

public sealed class PhysGrabObjectImpactDetector : MonoBehaviour
{
    // The share of its value that a medium break takes.
    private const float MediumShare = 0.5f;

    /// <summary>Takes valueLost off the valuable on this object; one whose value is gone is destroyed.</summary>
    public void Break(float valueLost, Vector3 contactPoint, int breakLevel, bool loudImpact)
    {
        ValuableObject valuable = GetComponent<ValuableObject>();
        if (valuable == null)
        {
            return;
        }
        valuable.dollarValueCurrent = Mathf.Max(0f, valuable.dollarValueCurrent - valueLost);
        if (valuable.dollarValueCurrent <= 0f)
        {
            Destroy(gameObject);
        }
    }

    public void BreakMedium(Vector3 contactPoint, bool loudImpact)
    {
        ValuableObject valuable = GetComponent<ValuableObject>();
        if (valuable != null)
        {
            Break(valuable.dollarValueCurrent * MediumShare, contactPoint, 1, loudImpact);
        }
    }
}
