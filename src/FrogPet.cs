/*
 * Runs one pet that follows its owner, fetches a physics item, leads monsters away and mourns a
 * downed owner. Update drives a state machine: each frame it clears the movement flag, keeps a
 * NavMesh agent attached, picks a per-state method, then animates and checks for a stuck pet. The
 * state methods share absolute Time.time deadlines held in fields. Carrying suspends the item's
 * rigidbody and colliders, and LateUpdate pins the item to the rig's carry point. ReleaseCarried
 * is the one place that gives the item its physics back. Initialize must run first, because Update
 * destroys the pet while Owner is null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace FrogCourier;

/// <summary>
/// Маленькая жаба-курьер. Следует за хозяином, отвлекает на себя монстров,
/// по команде относит предмет к точке сдачи или прямо хозяину.
/// </summary>
internal sealed class FrogPet : MonoBehaviour
{
    /// <summary>
    /// Behaviour modes that Update dispatches on; Grieving is also reported through ShownState
    /// whenever the owner is down.
    /// </summary>
    private enum State
    {
        Follow,
        Fetch,
        Carry,
        Distract,
        Flee,
        Grieving
    }

    /// <summary>Случайный сбой во время переноски.</summary>
    private enum Mishap
    {
        None,
        Drop,
        Break
    }

    /// <summary>
    /// Snapshot of one collider's enabled flag, so ReleaseCarried can put each collider back
    /// exactly as it found it.
    /// </summary>
    private struct ColliderState
    {
        public Collider Collider;
        public bool Enabled;
    }

    /// <summary>
    /// Set only by Initialize; while it is null, Update destroys the pet.
    /// </summary>
    internal PlayerAvatar Owner { get; private set; }

    private FrogRig _rig;
    private AudioSource _source;
    private Transform _visual;
    /// <summary>
    /// Created lazily by EnsureAgentOnNavMesh once a NavMesh is found near the pet; stays null on
    /// levels without one, and movement then uses raycast steering.
    /// </summary>
    private NavMeshAgent _agent;
    /// <summary>
    /// False forces AgentMove to call SetDestination on its next call; cleared on teleport, warp,
    /// invalid path and carry stuck recovery.
    /// </summary>
    private bool _hasAgentDestination;
    /// <summary>
    /// Throttles EnsureAgentOnNavMesh to one check every 0.5 s.
    /// </summary>
    private float _nextAgentWarp;
    /// <summary>
    /// Counts stuck detections during the current carry; the third one makes the pet drop the item.
    /// </summary>
    private int _carryStuckAttempts;

    private State _state = State.Follow;
    /// <summary>
    /// Deadline used only by the Flee state.
    /// </summary>
    private float _stateUntil;

    // Bring
    private PhysGrabObject _target;
    /// <summary>
    /// Stays null when the item goes to the owner instead of an extraction point.
    /// </summary>
    private ExtractionPoint _dropPoint;
    private PhysGrabObject _carried;
    /// <summary>
    /// True for non-valuable items, which the pet brings to the owner.
    /// </summary>
    private bool _deliverToOwner;
    /// <summary>
    /// Degrees added to the frog's yaw when LateUpdate orients the carried item; grows by 90 per
    /// RotateCarried.
    /// </summary>
    private float _carryYawOffset;
    /// <summary>
    /// Resting height of the carry point; Initialize replaces it with the rig's value, and
    /// ReleaseCarried restores the carry point to it.
    /// </summary>
    private float _carryBaseY = 0.64f;
    private readonly List<ColliderState> _carriedColliders = new List<ColliderState>();
    private Rigidbody _carriedRb;
    /// <summary>
    /// These three hold the rigidbody flags from before pickup, so ReleaseCarried can restore them.
    /// </summary>
    private bool _carriedKinematic;
    private bool _carriedGravity;
    private bool _carriedDetect;
    private Mishap _mishap = Mishap.None;
    /// <summary>
    /// Fraction of the trip, from 0 to 1, at which the rolled mishap fires.
    /// </summary>
    private float _mishapAt;
    /// <summary>
    /// Flat distance to the destination at pickup, at least 1; it is the denominator of trip
    /// progress.
    /// </summary>
    private float _tripStartDistance;
    private float _nextFearCheck;

    // Wander / movement
    private float _nextScan;
    /// <summary>
    /// Earliest time Follow may teleport the pet again.
    /// </summary>
    private float _teleportAt;
    private float _hopPhase;
    /// <summary>
    /// Cleared at the start of every Update and set only by a movement call made that frame;
    /// Animate and the wander give-up read it.
    /// </summary>
    private bool _moving;
    private float _stuckCheckAt;
    private Vector3 _stuckAnchor;
    /// <summary>
    /// Consecutive stuck checks with almost no movement; compared against a limit derived from
    /// GiveUpSeconds.
    /// </summary>
    private int _stuckCount;
    private Vector3 _wanderTarget;
    private float _wanderUntil;
    private float _nextWander;
    private float _nextLook;
    private float _lookYaw;
    private float _nextCroak;
    /// <summary>
    /// End of the short body wobble that Animate plays after each croak.
    /// </summary>
    private float _croakUntil;
    private float _nextEnemyScan;
    /// <summary>
    /// Name of the nearest monster within 16 units, refreshed every 0.6 s; null when none is near.
    /// </summary>
    private string _seenEnemyName;

    // Distraction
    private float _nextDistract;
    private float _distractUntil;
    private float _nextTaunt;
    private float _nextSmack;
    /// <summary>
    /// Monster currently being distracted; null outside the Distract state.
    /// </summary>
    private Enemy _distractEnemy;

    /// <summary>
    /// Must be called once, right after the component is added. It builds the rig, adds the audio
    /// source and spaces the first timers a few seconds out, so the pet does not teleport, wander
    /// or distract the moment it spawns.
    /// </summary>
    internal void Initialize(PlayerAvatar owner)
    {
        Owner = owner;
        _state = State.Follow;
        // The configured scale is floored at 0.3; a setting of 0.2 gives a scale of 0.3.
        transform.localScale = Vector3.one * Mathf.Max(0.3f, FrogConfig.FrogScale.Value);

        // The carry point's base height comes from the rig, with 0.64 used when the rig has no
        // carry point.
        _rig = FrogModel.Build(transform, AccentColor(owner));
        _visual = _rig.Visual;
        _carryBaseY = _rig.CarryPoint != null ? _rig.CarryPoint.localPosition.y : 0.64f;

        _source = gameObject.AddComponent<AudioSource>();
        FrogAudio.Setup(_source);

        _stuckAnchor = transform.position;
        _stuckCheckAt = Time.time + 2f;
        _teleportAt = Time.time + 2f;
        _nextWander = Time.time + UnityEngine.Random.Range(4f, 7f);
        _nextLook = Time.time + 0.5f;
        _nextCroak = Time.time + UnityEngine.Random.Range(4f, 9f);
        _nextDistract = Time.time + UnityEngine.Random.Range(8f, 14f);

        FrogHud.Notify($"Жаба-курьер прибыла! {FrogConfig.CommandKey.Value} — отправить её за предметом.");
    }

    /// <summary>
    /// Lerp at 0.35 keeps 65% player colour and 35% of a gold fallback, then shifts 8% toward
    /// white. Pure red gives (0.975, 0.273, 0.07), then about (0.977, 0.331, 0.144). If the player
    /// colour lookup throws, the plain fallback is used.
    /// </summary>
    private static Color AccentColor(PlayerAvatar owner)
    {
        var fallback = new Color(0.93f, 0.78f, 0.2f);
        var tint = fallback;
        try
        {
            var playerColor = SemiFunc.PlayerGetColorMain(owner);
            tint = Color.Lerp(playerColor, fallback, 0.35f);
        }
        catch
        {
        }

        return Color.Lerp(tint, Color.white, 0.08f);
    }

    // --------------------------------------------------------------- update

    private void ScanEnemy()
    {
        if (Time.time < _nextEnemyScan)
        {
            return;
        }
        _nextEnemyScan = Time.time + 0.6f;
        var enemy = FindEnemy(16f);
        _seenEnemyName = enemy != null ? EnemyName(enemy) : null;
    }

    /// <summary>
    /// Prefers the parent's configured name, then the enemy type; a generic word is returned on
    /// null or on any exception.
    /// </summary>
    private static string EnemyName(Enemy enemy)
    {
        if (enemy == null)
        {
            return "монстр";
        }
        try
        {
            var parent = enemy.GetComponentInParent<EnemyParent>();
            if (parent != null && !string.IsNullOrEmpty(parent.enemyName))
            {
                return parent.enemyName;
            }
            return enemy.Type.ToString();
        }
        catch
        {
            return "монстр";
        }
    }

    /// <summary>
    /// The step order matters. Owner loss ends the pet, a zero delta (paused game) skips the whole
    /// frame, and _moving is cleared before any state runs so only this frame's movement sets it.
    /// The agent check runs before movement, and Animate and CheckStuck run last so they see this
    /// frame's result.
    /// </summary>
    private void Update()
    {
        if (Owner == null || Owner.playerTransform == null)
        {
            Destroy(gameObject);
            return;
        }

        var dt = Time.deltaTime;
        if (dt <= 0f)
        {
            return;
        }

        _moving = false;
        EnsureAgentOnNavMesh();

        // Safety net: if something pushed the pet through the floor, recover.
        if (transform.position.y < -10f)
        {
            RecoverFromFall();
            return;
        }

        ScanEnemy();

        // A downed owner overrides the state without changing _state, so the previous state
        // resumes when the owner gets up.
        if (IsOwnerDown())
        {
            UpdateGrieving();
        }
        else
        {
            switch (_state)
            {
                case State.Follow:
                    UpdateFollow();
                    break;
                case State.Fetch:
                    UpdateFetch();
                    break;
                case State.Carry:
                    UpdateCarry();
                    break;
                case State.Distract:
                    UpdateDistract();
                    break;
                case State.Flee:
                    UpdateFlee();
                    break;
                case State.Grieving:
                    UpdateGrieving();
                    break;
            }
        }

        Animate(dt);
        CheckStuck();
    }

    /// <summary>
    /// Runs after every Update, so the item tracks the frog's final position for the frame.
    /// </summary>
    private void LateUpdate()
    {
        if (_carried == null || _rig == null || _rig.CarryPoint == null)
        {
            return;
        }

        // Parenting would destroy the item when the frog component gets cleaned
        // up — force the item along and control its facing manually.
        if (_carried.gameObject == null)
        {
            return;
        }

        _carried.transform.position = _rig.CarryPoint.position;
        // Example: frog yaw 30 and offset 90 give a target yaw of 120, approached by slerp at a
        // rate of 6 per second.
        var facing = Quaternion.Euler(0f, transform.eulerAngles.y + _carryYawOffset, 0f);
        _carried.transform.rotation = Quaternion.Slerp(_carried.transform.rotation, facing, Time.deltaTime * 6f);
    }

    /// <summary>
    /// Puts a carried item back in front of the pet with no toss, so its colliders and rigidbody
    /// flags are restored before the pet disappears.
    /// </summary>
    private void OnDestroy()
    {
        if (_carried == null)
        {
            return;
        }

        try
        {
            ReleaseCarried(transform.position + transform.forward * 0.3f + Vector3.up * 0.1f, false, Vector3.zero);
        }
        catch
        {
            // The play object may already be gone.
        }
    }

    // ------------------------------------------------------------ commands

    /// <summary>Вызывается с локальной клавиатуры: забрать предмет или отозвать жабу.</summary>
    internal void Command()
    {
        // Acts only for the local owner. One key toggles behaviour: it recalls from Fetch or
        // Carry, ends a distraction with a 12 s cooldown, and otherwise looks for something to
        // fetch.
        if (Owner == null || !PlayerInfo.IsLocal(Owner))
        {
            return;
        }

        if (_state == State.Fetch || _state == State.Carry)
        {
            Recall();
            return;
        }

        if (_state == State.Distract)
        {
            _state = State.Follow;
            _nextDistract = Time.time + 12f;
            FrogHud.Notify("Жаба вернулась к хозяину.");
            return;
        }

        var target = FindTarget();
        if (target == null)
        {
            Croak(0.4f);
            FrogHud.Notify("Жаба не видит ценный предмет. Наведись на него или подойди ближе.");
            return;
        }

        _target = target;
        _state = State.Fetch;
        // Resets stuck tracking so the new fetch gets a fresh 2 s before its first stuck check.
        _stuckAnchor = transform.position;
        _stuckCheckAt = Time.time + 2f;
        _stuckCount = 0;
        FrogHud.Notify($"Жаба побежала за {ItemName(target)}!");
        Croak(0.7f);
    }

    /// <summary>
    /// Drops any carried item just in front of the pet with a small upward toss, then returns to
    /// Follow with wandering held off for 4 s.
    /// </summary>
    private void Recall()
    {
        if (_carried != null)
        {
            var name = ItemName(_carried);
            ReleaseCarried(transform.position + transform.forward * 0.3f + Vector3.up * 0.05f, true, new Vector3(0f, 0.6f, 0f));
            FrogHud.Notify($"Жаба вернулась и бросила {name}.");
        }
        else
        {
            FrogHud.Notify("Жаба вернулась.");
        }

        _target = null;
        _dropPoint = null;
        _state = State.Follow;
        _nextWander = Time.time + 4f;
    }

    // ------------------------------------------------------------- states

    private void UpdateFollow()
    {
        if (Time.time >= _nextDistract && TryStartDistraction())
        {
            return;
        }

        var ownerDistance = FlatDistance(transform.position, Owner.playerTransform.position);
        // The 8 s cooldown set by TeleportNear stops repeated teleports while the pet is still
        // settling.
        if (ownerDistance > 30f && Time.time >= _teleportAt)
        {
            TeleportNear(AnchorPoint());
            return;
        }

        if (Time.time >= _nextCroak && !_moving)
        {
            Croak(0.55f);
            _nextCroak = Time.time + UnityEngine.Random.Range(FrogConfig.CroakIntervalMin.Value, FrogConfig.CroakIntervalMax.Value);
        }

        if (Time.time < _wanderUntil)
        {
            // Small explorations around the player, then back to the owner.
            MoveTowards(_wanderTarget, FrogConfig.FrogSpeed.Value * FrogConfig.WanderSpeedMultiplier.Value, 1.1f);
            if (!_moving)
            {
                // Could not reach it (wall, pit) — just give up on this trip.
                _wanderUntil = 0f;
            }
            return;
        }

        var anchor = AnchorPoint();
        // The 2.2 threshold is wider than the 1.9 arrival distance, so the pet stays put until the
        // anchor has drifted clearly away.
        if (FlatDistance(transform.position, anchor) > 2.2f)
        {
            MoveTowards(anchor, FrogConfig.FrogSpeed.Value, 1.9f);
        }
        else
        {
            StopMoving();
            LookAround();
        }

        if (Time.time >= _nextWander)
        {
            // Uses the owner distance measured at the top of this frame.
            StartWander(ownerDistance);
        }
    }

    /// <summary>
    /// Pickup needs a flat distance under 2.8 and a height gap under 3.2. Within 6 units with a
    /// clear line of sight, the pet walks straight using raycast steering instead of the agent;
    /// otherwise it paths toward the item.
    /// </summary>
    private void UpdateFetch()
    {
        if (_target == null)
        {
            _state = State.Follow;
            return;
        }
        if (_target.grabbed || _target.dead)
        {
            FrogHud.Notify("Предмет уже кто-то забрал. Жаба возвращается.");
            _target = null;
            _state = State.Follow;
            return;
        }

        var target = _target.transform.position;
        var distance = FlatDistance(transform.position, target);
        var heightGap = Mathf.Abs(target.y - transform.position.y);
        if (distance < 2.8f && heightGap < 3.2f)
        {
            BeginCarry();
            return;
        }

        if (distance < 6f && CanSeeTarget())
        {
            MoveTowardsLegacy(target, FrogConfig.FrogSpeed.Value, 1.2f);
        }
        else
        {
            MoveTowards(target, FrogConfig.FrogSpeed.Value, 0.9f);
        }
    }

    /// <summary>Есть ли прямая видимость от жабы до предмета (без препятствий).</summary>
    private bool CanSeeTarget()
    {
        if (_target == null)
        {
            return false;
        }
        var from = transform.position + Vector3.up * 0.5f;
        var to = _target.transform.position + Vector3.up * 0.2f;
        if (Physics.Linecast(from, to, out var hit, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
        {
            var pgo = hit.collider != null ? hit.collider.GetComponentInParent<PhysGrabObject>() : null;
            return pgo != null && pgo == _target;
        }
        return true;
    }

    /// <summary>
    /// Checked in order: lost item, lost destination, a monster check every 2 s, a mishap once
    /// progress passes its mark, arrival, then movement. Progress is 1 minus distance over trip
    /// length: start 20 and now 8 gives 0.6, which fires a mishap set at 0.5.
    /// </summary>
    private void UpdateCarry()
    {
        if (_carried == null)
        {
            _state = State.Follow;
            return;
        }
        if (_dropPoint == null && !_deliverToOwner)
        {
            AbortCarry("Жаба потеряла точку сдачи и бросила груз.");
            return;
        }

        if (Time.time >= _nextFearCheck)
        {
            _nextFearCheck = Time.time + 2f;
            if (TryFleeFromEnemy())
            {
                return;
            }
        }

        var destination = CarryDestination();
        var distance = FlatDistance(transform.position, destination);
        // If the destination moves away, as an owner can, progress goes negative and no mishap
        // fires.
        var progress = 1f - distance / Mathf.Max(1f, _tripStartDistance);

        if (_mishap == Mishap.Break && progress >= _mishapAt)
        {
            BreakCarried();
            return;
        }
        if (_mishap == Mishap.Drop && progress >= _mishapAt)
        {
            DropCarried();
            return;
        }

        // Handing over to the owner needs the pet closer (2.6) than dropping at an extraction
        // point (3.6).
        if (distance < (_deliverToOwner ? 2.6f : 3.6f))
        {
            Deliver();
            return;
        }

        MoveTowards(destination, CarrySpeed(), 1.5f);
    }

    /// <summary>
    /// Holds a spot on the frog's own side of the monster and taunts every 1.15 s. Within 3.6 units
    /// it freezes the monster for 2.5 s at most once every 25 s. It ends when the monster is gone,
    /// farther than 22 units, or the duration runs out.
    /// </summary>
    private void UpdateDistract()
    {
        if (_distractEnemy == null)
        {
            EndDistraction();
            return;
        }

        var enemyPos = _distractEnemy.transform.position;
        var distance = FlatDistance(transform.position, enemyPos);

        // Now and then knock the monster down for a moment.
        if (distance < 3.6f && Time.time >= _nextSmack)
        {
            _nextSmack = Time.time + 25f;
            try
            {
                _distractEnemy.Freeze(2.5f);
                FrogHud.Notify($"Жаба сбила {EnemyName(_distractEnemy)} с ног!");
                Croak(0.9f);
            }
            catch (Exception e)
            {
                FrogCourierPlugin.Log.LogWarning("Жаба не смогла сбить монстра: " + e.Message);
            }
        }

        if (distance > 22f)
        {
            EndDistraction();
            return;
        }

        // Keep a set distance from the monster on the frog's side.
        var awayDir = transform.position - enemyPos;
        awayDir.y = 0f;
        // When the frog stands on the monster, there is no away direction, so the spot is placed
        // behind the owner's facing instead.
        if (awayDir.sqrMagnitude < 0.01f)
        {
            awayDir = -Owner.playerTransform.forward;
        }
        // The configured distance is floored at 2.5 units.
        var spot = enemyPos + awayDir.normalized * Mathf.Max(2.5f, FrogConfig.DistractEnemyDistance.Value);

        MoveTowards(spot, FrogConfig.FrogSpeed.Value * 1.1f, 1.4f);

        if (Time.time >= _nextTaunt)
        {
            _nextTaunt = Time.time + 1.15f;
            Taunt();
        }

        if (Time.time >= _distractUntil)
        {
            EndDistraction();
        }
    }

    /// <summary>
    /// Lasts until _stateUntil, which TryFleeFromEnemy sets to 3.5 s ahead; the pet then follows
    /// again with wandering held off for 3 s.
    /// </summary>
    private void UpdateFlee()
    {
        // Running back to the owner.
        MoveTowards(Owner.playerTransform.position, FrogConfig.FrogSpeed.Value * 1.15f, 3f);
        if (Time.time >= _stateUntil)
        {
            _state = State.Follow;
            _nextWander = Time.time + 3f;
        }
    }

    /// <summary>
    /// Runs whenever the owner is down, whatever _state is. The pet drops any cargo, walks to
    /// within 2.2 units of the body, then sits and faces it.
    /// </summary>
    private void UpdateGrieving()
    {
        if (_carried != null)
        {
            AbortCarry("Жаба бросила груз у тела хозяина.");
        }

        var spot = Owner.playerTransform.position;
        if (FlatDistance(transform.position, spot) > 2.2f)
        {
            MoveTowards(spot, FrogConfig.FrogSpeed.Value * 0.8f, 2f);
        }
        else
        {
            StopMoving();
            FacePoint(spot, 2.5f);
        }
    }

    private bool IsOwnerDown()
    {
        return PlayerInfo.IsDown(Owner);
    }

    /// <summary>
    /// The state that the HUD and the pose show: a downed owner counts as grieving, though _state
    /// is left as it was (see Update).
    /// </summary>
    private State ShownState
    {
        get { return IsOwnerDown() ? State.Grieving : _state; }
    }

    // --------------------------------------------------------- distraction

    private bool TryStartDistraction()
    {
        if (_state != State.Follow)
        {
            return false;
        }
        if (Time.time < _nextDistract)
        {
            return false;
        }

        var enemy = FindEnemy(FrogConfig.DistractRange.Value);
        if (enemy == null)
        {
            _nextDistract = Time.time + 4f;
            return false;
        }
        // Random.value lies in [0, 1], so a chance of 0.3 makes 70% of attempts fail here.
        if (UnityEngine.Random.value > FrogConfig.DistractChance.Value)
        {
            _nextDistract = Time.time + 5f;
            return false;
        }
        if (Vector3.Distance(transform.position, enemy.transform.position) < 2.5f)
        {
            _nextDistract = Time.time + 3f;
            return false;
        }

        _distractEnemy = enemy;
        _state = State.Distract;
        _distractUntil = Time.time + FrogConfig.DistractDuration.Value;
        _nextTaunt = 0f;
        _nextSmack = Time.time + 1.5f;
        FrogHud.Notify("Жаба отвлекает монстра на себя!");
        return true;
    }

    /// <summary>
    /// Croaks, then asks monsters within 20 units to investigate the frog's position; failures are
    /// only logged.
    /// </summary>
    private void Taunt()
    {
        Croak(0.85f);
        // Draws the nearby monsters toward the frog.
        try
        {
            SemiFunc.EnemyInvestigate(transform.position, 20f, false);
        }
        catch (Exception e)
        {
            FrogCourierPlugin.Log.LogWarning("Жаба не смогла позвать монстра: " + e.Message);
        }
    }

    /// <summary>
    /// Starts the configured cooldown before the next distraction and lets wandering resume after 2
    /// s.
    /// </summary>
    private void EndDistraction()
    {
        _distractEnemy = null;
        _state = State.Follow;
        _nextDistract = Time.time + FrogConfig.DistractCooldown.Value;
        _nextWander = Time.time + 2f;
    }

    /// <summary>
    /// Returns the nearest enemy within range, or null when none is found or the lookup throws.
    /// </summary>
    private Enemy FindEnemy(float range)
    {
        try
        {
            return SemiFunc.EnemyGetNearest(transform.position, range, false);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>Жаба может пугнуть: бросить груз и убежать к хозяину.</summary>
    private bool TryFleeFromEnemy()
    {
        var enemy = FindEnemy(9f);
        if (enemy == null)
        {
            return false;
        }
        if (Vector3.Distance(transform.position, enemy.transform.position) >= 4.5f && UnityEngine.Random.value >= FrogConfig.DistractionChance.Value)
        {
            return false;
        }

        var name = ItemName(_carried);
        ReleaseCarried(
            transform.position + transform.forward * 0.4f + Vector3.up * 0.1f,
            true,
            new Vector3(UnityEngine.Random.Range(-1.5f, 1.5f), 1.5f, UnityEngine.Random.Range(-1.5f, 1.5f)));
        FrogHud.Notify($"Монстр рядом! Жаба бросила {name} и убежала.");
        FrogAudio.Play(_source, FrogAudio.Kind.Sad, 0.55f);
        _state = State.Flee;
        _stateUntil = Time.time + 3.5f;
        _nextDistract = Time.time + 10f;
        return true;
    }

    // ----------------------------------------------------------- movement

    private Vector3 AnchorPoint()
    {
        var ownerTransform = Owner.playerTransform;
        var forward = ownerTransform.forward;
        forward.y = 0f;
        // The flattened forward vector nearly vanishes when the owner looks straight up or down,
        // so world forward is used instead.
        if (forward.sqrMagnitude < 0.001f)
        {
            forward = Vector3.forward;
        }
        forward.Normalize();
        // Cross(up, forward) yields the owner's right-hand direction.
        var right = Vector3.Cross(Vector3.up, forward);

        var distance = Mathf.Max(1.5f, FrogConfig.FollowDistance.Value);
        var side = Mathf.Max(0f, FrogConfig.SideOffset.Value);
        // Aim somewhat behind the owner so the pet walks at their heel and then
        // settles naturally once it arrives.
        return ownerTransform.position - forward * distance + right * side;
    }

    /// <summary>
    /// The next attempt is scheduled before anything else, so even a skipped wander waits a full
    /// interval. The pet skips wandering when farther from the owner than max(4, radius) + 3; a
    /// radius of 6 gives 9. Otherwise it picks a point 3 units to max(3.5, radius) from the owner.
    /// </summary>
    private void StartWander(float ownerDistance)
    {
        _nextWander = Time.time + UnityEngine.Random.Range(FrogConfig.WanderIntervalMin.Value, FrogConfig.WanderIntervalMax.Value);
        if (ownerDistance > Mathf.Max(4f, FrogConfig.WanderRadius.Value) + 3f)
        {
            return;
        }

        var angle = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
        var distance = UnityEngine.Random.Range(3f, Mathf.Max(3.5f, FrogConfig.WanderRadius.Value));
        var spot = Owner.playerTransform.position + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * distance;

        // Snap down to the ground under the sampling point.
        if (Physics.Raycast(spot + Vector3.up * 2f, Vector3.down, out var hit, 6f, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
        {
            spot.y = hit.point.y + 0.02f;
        }
        else
        {
            spot.y = transform.position.y;
        }

        _wanderTarget = spot;
        _wanderUntil = Time.time + UnityEngine.Random.Range(4f, 8f);
    }

    /// <summary>Крутит головой: смотрит на хозяина, монстров или по сторонам.</summary>
    private void LookAround()
    {
        if (Time.time >= _nextLook)
        {
            _nextLook = Time.time + UnityEngine.Random.Range(1.4f, 3.8f);
            var roll = UnityEngine.Random.Range(0, 10);
            if (roll < 4)
            {
                _lookYaw = YawTo(Owner.playerTransform.position);
            }
            else if (roll < 7)
            {
                var enemy = FindEnemy(14f);
                _lookYaw = enemy != null
                    ? YawTo(enemy.transform.position)
                    : transform.eulerAngles.y + UnityEngine.Random.Range(-100f, 100f);
            }
            else
            {
                _lookYaw = transform.eulerAngles.y + UnityEngine.Random.Range(-130f, 130f);
            }
        }

        transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(0f, _lookYaw, 0f), Time.deltaTime * 2.2f);
    }

    /// <summary>
    /// Returns 0 when the point lies almost straight above or below the frog.
    /// </summary>
    private float YawTo(Vector3 point)
    {
        // The direction is measured from the frog's own position, as FacePoint does.
        var flat = point - transform.position;
        flat.y = 0f;
        if (flat.sqrMagnitude < 0.0001f)
        {
            return 0f;
        }
        return Quaternion.LookRotation(flat.normalized, Vector3.up).eulerAngles.y;
    }

    /// <summary>
    /// Opens a 0.42 s window that Animate uses for the croak wobble.
    /// </summary>
    private void Croak(float volume)
    {
        FrogAudio.Play(_source, FrogAudio.Kind.Croak, volume);
        _croakUntil = Time.time + 0.42f;
    }

    // -------------------------------------------------------- bring item

    private void BeginCarry()
    {
        var pgo = _target;
        if (pgo == null)
        {
            _state = State.Follow;
            return;
        }

        var isValuable = Valuables.Of(pgo) != null;
        ExtractionPoint dropPoint = null;
        if (isValuable)
        {
            dropPoint = FindDropPoint(pgo.transform.position);
            if (dropPoint == null)
            {
                FrogHud.Notify("Жаба не нашла точку сдачи и передумала.");
                _target = null;
                _state = State.Follow;
                return;
            }
        }

        _target = null;
        _dropPoint = dropPoint;
        _deliverToOwner = !isValuable;
        _carried = pgo;
        _carryYawOffset = 0f;

        _carriedRb = pgo.rb;
        if (_carriedRb != null)
        {
            _carriedKinematic = _carriedRb.isKinematic;
            _carriedGravity = _carriedRb.useGravity;
            _carriedDetect = _carriedRb.detectCollisions;
            _carriedRb.isKinematic = true;
            _carriedRb.useGravity = false;
            _carriedRb.detectCollisions = false;
            _carriedRb.linearVelocity = Vector3.zero;
            _carriedRb.angularVelocity = Vector3.zero;
        }

        _carriedColliders.Clear();
        foreach (var col in pgo.GetComponentsInChildren<Collider>(true))
        {
            if (col == null)
            {
                continue;
            }
            // Colliders that were already disabled are recorded as disabled, so release leaves
            // them off.
            _carriedColliders.Add(new ColliderState { Collider = col, Enabled = col.enabled });
            col.enabled = false;
        }

        // Carry these above the frog's head, height depends on item size.
        var verticalOffset = _carryBaseY;
        try
        {
            var renderers = pgo.GetComponentsInChildren<Renderer>(true);
            var hasBounds = false;
            var bounds = new Bounds();
            foreach (var r in renderers)
            {
                if (r == null)
                {
                    continue;
                }
                if (!hasBounds)
                {
                    bounds = r.bounds;
                    hasBounds = true;
                }
                else
                {
                    bounds.Encapsulate(r.bounds);
                }
            }
            if (hasBounds)
            {
                // Height is the larger of the base and half the item's height plus 0.25. An item
                // 1.2 tall gives 0.6 + 0.25 = 0.85, above the 0.64 base.
                verticalOffset = Mathf.Max(_carryBaseY, bounds.extents.y + 0.25f);
            }
        }
        catch
        {
        }

        if (_rig != null && _rig.CarryPoint != null)
        {
            _rig.CarryPoint.localPosition = new Vector3(0f, verticalOffset, -0.36f);
        }

        _state = State.Carry;
        _carryStuckAttempts = 0;
        // Computed only after _deliverToOwner and _dropPoint are set, because CarryDestination
        // depends on both.
        _tripStartDistance = Mathf.Max(1f, FlatDistance(transform.position, CarryDestination()));
        _nextFearCheck = Time.time + 2f;
        _stuckAnchor = transform.position;
        _stuckCheckAt = Time.time + 2f;
        _stuckCount = 0;
        _mishapAt = 1f;
        RollMishap();

        FrogHud.Notify(_deliverToOwner
            ? $"Жаба схватила {ItemName(pgo)} и тащит тебе."
            : $"Жаба схватила {ItemName(pgo)} и понесла к точке сдачи.");
        Croak(0.6f);
    }

    /// <summary>
    /// The owner's live position when delivering to them, which may move during the trip; otherwise
    /// a point above the extraction area.
    /// </summary>
    private Vector3 CarryDestination()
    {
        return _deliverToOwner ? Owner.playerTransform.position : DropPosition(_dropPoint);
    }

    /// <summary>
    /// Item value is scaled by 600 and clamped to 0–1. A single roll then picks break first, drop
    /// in the band after it, and none otherwise. Example: base 0.05, scale 0.1, max 0.2 and value
    /// 300 give a break chance of 0.1; with a drop chance of 0.1, a roll under 0.1 breaks and a
    /// roll under 0.2 drops.
    /// </summary>
    private void RollMishap()
    {
        var valuable = _carried != null ? Valuables.Of(_carried) : null;
        var value = Mathf.Clamp01(Valuables.Value(valuable) / 600f);
        var breakChance = Mathf.Clamp(FrogConfig.BreakChanceBase.Value + value * FrogConfig.BreakChanceValueScale.Value, 0f, FrogConfig.BreakChanceMax.Value);
        var dropChance = Mathf.Clamp01(FrogConfig.DropChance.Value);

        var roll = UnityEngine.Random.value;
        if (roll < breakChance)
        {
            _mishap = Mishap.Break;
            // A break fires between 35% and 72% of the trip; a drop fires between 30% and 78%.
            _mishapAt = UnityEngine.Random.Range(0.35f, 0.72f);
        }
        else if (roll < breakChance + dropChance)
        {
            _mishap = Mishap.Drop;
            _mishapAt = UnityEngine.Random.Range(0.3f, 0.78f);
        }
        else
        {
            _mishap = Mishap.None;
        }
    }

    /// <summary>Чем тяжелее груз, тем медленнее жаба бежит.</summary>
    private float CarrySpeed()
    {
        var speed = FrogConfig.FrogSpeed.Value * FrogConfig.CarrySpeedMultiplier.Value;
        if (_carried != null && _carried.rb != null)
        {
            var heaviness = Mathf.Clamp01(_carried.rb.mass / 40f);
            speed *= Mathf.Lerp(1f, 1f - FrogConfig.HeavyItemSlowdown.Value, heaviness);
        }
        return Mathf.Max(0.6f, speed);
    }

    /// <summary>
    /// The name and delivery mode are read first because ReleaseCarried clears both. An owner gets
    /// the item 0.7 units in front of them; an extraction point gets it placed 55% of the way from
    /// the frog toward the drop position. Either way it lands without velocity.
    /// </summary>
    private void Deliver()
    {
        var name = ItemName(_carried);
        var deliverToOwner = _deliverToOwner;
        Vector3 handoff;
        if (deliverToOwner)
        {
            handoff = Owner.playerTransform.position + Owner.playerTransform.forward * 0.7f + Vector3.up * 0.1f;
        }
        else
        {
            var dropPosition = DropPosition(_dropPoint);
            handoff = Vector3.Lerp(transform.position, dropPosition, 0.55f) + Vector3.up * 0.15f;
        }

        ReleaseCarried(handoff, false, Vector3.zero);
        FrogHud.Notify(deliverToOwner ? $"Жаба принесла {name} тебе!" : $"Жаба доставила {name}!");
        FrogAudio.Play(_source, FrogAudio.Kind.Happy, 0.55f);

        _state = State.Follow;
        _dropPoint = null;
        _mishap = Mishap.None;
        _nextWander = Time.time + 2f;
        _nextDistract = Time.time + 5f;
    }

    private void DropCarried()
    {
        var name = ItemName(_carried);
        ReleaseCarried(
            transform.position + transform.forward * 0.35f + Vector3.up * 0.05f,
            true,
            new Vector3(UnityEngine.Random.Range(-1f, 1f), 0.8f, UnityEngine.Random.Range(-1f, 1f)));
        FrogHud.Notify($"Жаба споткнулась и уронила {name}!");
        FrogAudio.Play(_source, FrogAudio.Kind.Sad, 0.55f);
        _state = State.Follow;
        _dropPoint = null;
        _mishap = Mishap.None;
    }

    /// <summary>
    /// The impact detector and splat position are captured before release. Loss is the rounded
    /// value times a random ratio: value 400 at ratio 0.25 loses 100. The detector's break path is
    /// preferred, with a direct value cut when there is no detector.
    /// </summary>
    private void BreakCarried()
    {
        var pgo = _carried;
        if (pgo == null)
        {
            _state = State.Follow;
            return;
        }

        var name = ItemName(pgo);
        var valuable = Valuables.Of(pgo);
        var currentValue = Valuables.Value(valuable);
        var lossRatio = UnityEngine.Random.Range(FrogConfig.BreakValueLossMin.Value, FrogConfig.BreakValueLossMax.Value);
        var loss = Mathf.Round(currentValue * lossRatio);
        var impact = pgo.GetComponent<PhysGrabObjectImpactDetector>();
        var splatPos = transform.position + Vector3.up * 0.2f;

        ReleaseCarried(
            transform.position + transform.forward * 0.35f + Vector3.up * 0.05f,
            true,
            new Vector3(UnityEngine.Random.Range(-0.8f, 0.8f), 0.5f, UnityEngine.Random.Range(-0.8f, 0.8f)));

        try
        {
            if (impact != null)
            {
                Valuables.Break(impact, loss, splatPos);
            }
            else if (valuable != null)
            {
                Valuables.SetValue(valuable, currentValue - loss);
            }
        }
        catch (Exception e)
        {
            FrogCourierPlugin.Log.LogWarning("Не удалось разбить предмет: " + e.Message);
        }

        FrogHud.Notify($"Жаба разбила {name}! Потеряно ${Mathf.RoundToInt(loss)}");
        FrogAudio.Play(_source, FrogAudio.Kind.Sad, 0.55f);
        SpawnSplat(splatPos);
        _state = State.Follow;
        _dropPoint = null;
        _mishap = Mishap.None;
    }

    /// <summary>
    /// Works even with nothing carried: the generic name is used and ReleaseCarried only resets the
    /// carry point.
    /// </summary>
    private void AbortCarry(string message)
    {
        var name = _carried != null ? ItemName(_carried) : "предмет";
        ReleaseCarried(transform.position + transform.forward * 0.3f + Vector3.up * 0.05f, true, new Vector3(0f, 0.3f, 0f));
        FrogHud.Notify($"{message} ({name})");
        FrogAudio.Play(_source, FrogAudio.Kind.Sad, 0.55f);
        _state = State.Follow;
        _dropPoint = null;
        _mishap = Mishap.None;
    }

    /// <summary>
    /// Clears _carried first, so LateUpdate stops pinning the item. It then moves the item,
    /// re-enables colliders from the snapshot and restores the rigidbody flags. A toss sets the
    /// given velocity plus a random spin of up to 2 on each axis; otherwise the item is left still.
    /// Callers set _state and _dropPoint themselves.
    /// </summary>
    private void ReleaseCarried(Vector3 position, bool toss, Vector3 velocity)
    {
        var pgo = _carried;
        _carried = null;

        if (pgo != null && pgo.gameObject != null)
        {
            pgo.transform.position = position;
        }

        for (var i = 0; i < _carriedColliders.Count; i++)
        {
            var col = _carriedColliders[i].Collider;
            if (col != null)
            {
                col.enabled = _carriedColliders[i].Enabled;
            }
        }
        _carriedColliders.Clear();

        if (_carriedRb != null && pgo != null)
        {
            _carriedRb.isKinematic = _carriedKinematic;
            _carriedRb.useGravity = _carriedGravity;
            _carriedRb.detectCollisions = _carriedDetect;
            if (toss)
            {
                _carriedRb.linearVelocity = velocity;
                _carriedRb.angularVelocity = new Vector3(UnityEngine.Random.Range(-2f, 2f), UnityEngine.Random.Range(-2f, 2f), UnityEngine.Random.Range(-2f, 2f));
            }
            else
            {
                _carriedRb.linearVelocity = Vector3.zero;
                _carriedRb.angularVelocity = Vector3.zero;
            }
        }
        _carriedRb = null;

        if (_rig != null && _rig.CarryPoint != null)
        {
            _rig.CarryPoint.localPosition = new Vector3(0f, _carryBaseY, -0.36f);
        }
        _carryYawOffset = 0f;
        _deliverToOwner = false;
    }

    /// <summary>Поворачивает несомый предмет (клавиша поворота).</summary>
    internal void RotateCarried()
    {
        if (_carried == null)
        {
            return;
        }
        _carryYawOffset += 90f;
        FrogHud.Notify($"Жаба повернула {ItemName(_carried)}.");
        Croak(0.3f);
    }

    /// <summary>
    /// Throws five small spheres that share one material. Their colliders are removed so they hit
    /// nothing, and each gets a light rigidbody with a random upward velocity before being
    /// destroyed after 2.5 s.
    /// </summary>
    private void SpawnSplat(Vector3 position)
    {
        var material = FrogShader.Make(new Color(0.42f, 0.62f, 0.14f), 0.4f);
        for (var i = 0; i < 5; i++)
        {
            var blob = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            blob.name = "FrogSplat";
            blob.transform.position = position + UnityEngine.Random.insideUnitSphere * 0.2f;
            blob.transform.localScale = Vector3.one * UnityEngine.Random.Range(0.04f, 0.09f);
            blob.GetComponent<Renderer>().sharedMaterial = material;
            var col = blob.GetComponent<Collider>();
            if (col != null)
            {
                col.enabled = false;
                Destroy(col);
            }
            var br = blob.AddComponent<Rigidbody>();
            br.mass = 0.05f;
            br.linearVelocity = new Vector3(UnityEngine.Random.Range(-1.5f, 1.5f), UnityEngine.Random.Range(1f, 2.6f), UnityEngine.Random.Range(-1.5f, 1.5f));
            Destroy(blob, 2.5f);
        }
    }

    /// <summary>Move toward a point on the walkable ground, steering around walls.</summary>
    private void MoveTowards(Vector3 destination, float speed, float arriveDistance)
    {
        if (FlatDistance(transform.position, destination) <= arriveDistance)
        {
            StopMoving();
            return;
        }

        if (_agent != null && _agent.isOnNavMesh)
        {
            if (AgentMove(destination, speed, arriveDistance))
            {
                return;
            }
        }

        MoveTowardsLegacy(destination, speed, arriveDistance);
    }

    /// <summary>
    /// Returns false only when the caller should fall back to raycast steering this frame. The goal
    /// is snapped onto the NavMesh within 6 units. A path still being computed counts as moving,
    /// and an invalid path clears the destination flag so the next call re-paths.
    /// </summary>
    private bool AgentMove(Vector3 destination, float speed, float arriveDistance)
    {
        if (_agent == null || !_agent.isOnNavMesh)
        {
            return false;
        }

        _agent.isStopped = false;
        _agent.speed = speed;

        // Recompute the path only when the target actually moved.
        var goal = destination;
        if (NavMesh.SamplePosition(destination, out var navHit, 6f, NavMesh.AllAreas))
        {
            goal = navHit.position;
        }

        // 0.36 is the squared form of 0.6 units, the distance the goal must shift before
        // re-pathing.
        if (!_hasAgentDestination || (goal - _agent.destination).sqrMagnitude > 0.36f)
        {
            if (!_agent.SetDestination(goal))
            {
                return false;
            }
            _hasAgentDestination = true;
        }

        // Let the path compute before judging it.
        if (_agent.pathPending)
        {
            _moving = true;
            return true;
        }

        if (_agent.pathStatus == NavMeshPathStatus.PathInvalid)
        {
            _hasAgentDestination = false;
            return false;
        }

        var remaining = _agent.remainingDistance;
        // Example: with an arrival distance of 1.5, the pet keeps moving while the remaining path
        // is longer than 1.58. An infinite remaining distance counts as arrived.
        _moving = !float.IsInfinity(remaining) && remaining > arriveDistance + 0.08f;
        if (!_moving)
        {
            _agent.isStopped = true;
            _agent.velocity = Vector3.zero;
            return true;
        }

        // The pet animates itself; the agent only plans and avoids obstacles.
        var desired = _agent.desiredVelocity;
        desired.y = 0f;
        if (desired.sqrMagnitude > 0.001f)
        {
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(desired.normalized, Vector3.up), Time.deltaTime * 6f);
        }
        return true;
    }

    private void StopMoving()
    {
        if (_agent != null && _agent.isOnNavMesh)
        {
            _agent.isStopped = true;
            _agent.velocity = Vector3.zero;
        }
        _moving = false;
    }

    /// <summary>Raycast-based steering for when no NavMesh is available.</summary>
    private void MoveTowardsLegacy(Vector3 destination, float speed, float arriveDistance)
    {
        var position = transform.position;
        var toTarget = destination - position;
        toTarget.y = 0f;
        var distance = toTarget.magnitude;
        if (distance <= arriveDistance)
        {
            StopMoving();
            return;
        }

        var direction = toTarget / distance;

        // Basic obstacle probing at knee height: if a wall is directly ahead,
        // slide around it instead of pushing into it.
        if (Physics.SphereCast(position + Vector3.up * 0.45f, 0.3f, direction, out var wallHit, 0.85f, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
        {
            var slide = Vector3.ProjectOnPlane(direction, wallHit.normal);
            slide.y = 0f;
            if (slide.sqrMagnitude > 0.001f)
            {
                direction = slide.normalized;
            }
            else
            {
                // Head-on hit: turn sideways, alternating direction.
                direction = Vector3.Cross(Vector3.up, wallHit.normal).normalized * (UnityEngine.Random.value > 0.5f ? 1f : -1f);
            }
        }

        var step = speed * Time.deltaTime;
        var next = position + direction * Mathf.Min(step, distance);

        if (Physics.Raycast(next + Vector3.up * 2f, Vector3.down, out var hit, 5f, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
        {
            next.y = hit.point.y + 0.02f;
        }
        else
        {
            next.y = position.y;
        }

        transform.position = next;
        _moving = true;
        if (direction.sqrMagnitude > 0.0001f)
        {
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(direction, Vector3.up), Time.deltaTime * 8f);
        }
    }

    /// <summary>
    /// Tries a NavMesh warp within 5 units first, then snaps the point to ground by raycast, and
    /// otherwise uses the raw point. Both paths start the 8 s teleport cooldown.
    /// </summary>
    private void TeleportNear(Vector3 position)
    {
        StopMoving();
        _hasAgentDestination = false;

        // Escape hatch: never drag a pet across the map, relocate it
        // onto walkable ground right next to the owner instead.
        if (TryWarpToNavMesh(position))
        {
            _teleportAt = Time.time + 8f;
            return;
        }

        if (Physics.Raycast(position + Vector3.up * 2f, Vector3.down, out var hit, 6f, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
        {
            position.y = hit.point.y + 0.02f;
        }

        transform.position = position;
        _teleportAt = Time.time + 8f;
    }

    /// <summary>
    /// Fails when there is no agent, no NavMesh within 5 units, or Warp fails or throws; on success
    /// the transform is moved to match.
    /// </summary>
    private bool TryWarpToNavMesh(Vector3 position)
    {
        if (_agent == null)
        {
            return false;
        }
        if (NavMesh.SamplePosition(position, out var hit, 5f, NavMesh.AllAreas))
        {
            try
            {
                if (_agent.Warp(hit.position))
                {
                    transform.position = hit.position;
                    return true;
                }
            }
            catch
            {
            }
        }
        return false;
    }

    /// <summary>
    /// Runs at most every 0.5 s. The first time a NavMesh lies within 5 units, it adds a small
    /// agent and warps onto the mesh. The agent's rotation updates are off because the pet turns
    /// itself. Later calls re-warp only if the agent has slipped off the mesh.
    /// </summary>
    private void EnsureAgentOnNavMesh()
    {
        if (Time.time < _nextAgentWarp)
        {
            return;
        }
        _nextAgentWarp = Time.time + 0.5f;

        if (_agent == null)
        {
            // Build the agent once the level has a NavMesh baked.
            if (!NavMesh.SamplePosition(transform.position, out var hit, 5f, NavMesh.AllAreas))
            {
                return;
            }
            _agent = gameObject.AddComponent<NavMeshAgent>();
            _agent.radius = 0.3f;
            _agent.height = 0.45f;
            _agent.baseOffset = 0f;
            _agent.speed = FrogConfig.FrogSpeed.Value;
            _agent.acceleration = 18f;
            _agent.angularSpeed = 720f;
            _agent.stoppingDistance = 0.35f;
            _agent.autoBraking = true;
            _agent.updateRotation = false;
            _agent.obstacleAvoidanceType = ObstacleAvoidanceType.MedQualityObstacleAvoidance;
            try
            {
                if (_agent.Warp(hit.position))
                {
                    transform.position = hit.position;
                }
            }
            catch
            {
            }
            _hasAgentDestination = false;
            return;
        }

        if (_agent.isOnNavMesh)
        {
            return;
        }

        if (TryWarpToNavMesh(transform.position))
        {
            _hasAgentDestination = false;
        }
    }

    /// <summary>
    /// Called from Update once the pet falls below -10 in height; any cargo is dropped before the
    /// pet moves back beside the owner.
    /// </summary>
    private void RecoverFromFall()
    {
        if (_carried != null)
        {
            AbortCarry("Жаба куда-то провалилась и бросила груз.");
        }
        TeleportNear(AnchorPoint());
        FrogHud.Notify("Жаба вернулась к хозяину.");
    }

    /// <summary>
    /// Does nothing when the point is within 0.1 units flat, where the look direction is unstable.
    /// </summary>
    private void FacePoint(Vector3 point, float speed)
    {
        var toPoint = point - transform.position;
        toPoint.y = 0f;
        if (toPoint.sqrMagnitude < 0.01f)
        {
            return;
        }
        transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(toPoint.normalized, Vector3.up), Time.deltaTime * speed);
    }

    /// <summary>
    /// Runs only while fetching or carrying, every 1.5 s. Moving less than 0.15 since the last
    /// check counts as one stuck hit, and the limit is max(2, ceil(GiveUpSeconds / 1.5)): 6 s gives
    /// 4 hits, about 6 s. A stuck carry re-paths twice and drops the item on the third time.
    /// </summary>
    private void CheckStuck()
    {
        if (_state != State.Fetch && _state != State.Carry)
        {
            return;
        }
        if (Time.time < _stuckCheckAt)
        {
            return;
        }

        _stuckCheckAt = Time.time + 1.5f;
        var moved = Vector3.Distance(transform.position, _stuckAnchor);
        _stuckAnchor = transform.position;
        if (moved < 0.15f)
        {
            _stuckCount++;
        }
        else
        {
            _stuckCount = 0;
        }

        var limit = Mathf.Max(2, Mathf.CeilToInt(FrogConfig.GiveUpSeconds.Value / 1.5f));
        if (_stuckCount < limit)
        {
            return;
        }

        _stuckCount = 0;

        if (_state == State.Carry)
        {
            // Try to find a way around first; only drop if truly stuck.
            _carryStuckAttempts++;
            _hasAgentDestination = false;
            if (_agent != null && _agent.isOnNavMesh)
            {
                _agent.ResetPath();
            }
            _stuckCount = 0;
            if (_carryStuckAttempts >= 3)
            {
                _carryStuckAttempts = 0;
                AbortCarry("Жаба не смогла пройти и бросила груз.");
            }
            else
            {
                FrogHud.Notify("Жаба ищет обход...");
            }
            return;
        }

        // Fetching: if the target is already close, keep going.
        if (_target != null && FlatDistance(transform.position, _target.transform.position) < 5f)
        {
            return;
        }

        FrogHud.Notify("Жаба не смогла найти дорогу и вернулась.");
        _target = null;
        _state = State.Follow;
        _nextWander = Time.time + 3f;
    }

    // ------------------------------------------------------------ animation

    private void Animate(float dt)
    {
        if (_visual == null)
        {
            return;
        }

        var state = ShownState;
        var moving = _moving;
        var speed = 1f;
        if (state == State.Distract)
        {
            moving = true;
            speed = 1.35f;
        }

        var hop = 0f;
        if (moving)
        {
            _hopPhase += dt * 10f * speed;
        }
        else
        {
            _hopPhase += dt * 2f;
        }

        if (moving)
        {
            hop = Mathf.Abs(Mathf.Sin(_hopPhase)) * 0.16f;
        }

        var squash = moving
            ? 1f - Mathf.Abs(Mathf.Cos(_hopPhase)) * 0.1f
            : 1f + Mathf.Sin(_hopPhase) * 0.012f;
        if (Time.time < _croakUntil)
        {
            squash += Mathf.Sin((_croakUntil - Time.time) * 45f) * 0.02f;
        }
        var stretch = 2f - squash;
        _visual.localScale = new Vector3(stretch, squash, stretch);
        _visual.localPosition = new Vector3(0f, hop, 0f);

        // Leans forward 7° while carrying and back 6° while distracting; grieving rolls 13°
        // sideways and sinks 0.04, overriding the hop.
        var lean = state == State.Carry ? 7f : 0f;
        if (state == State.Distract)
        {
            lean = -6f;
        }
        if (state == State.Grieving)
        {
            lean = 0f;
        }
        _visual.localRotation = Quaternion.Slerp(_visual.localRotation, Quaternion.Euler(lean, 0f, state == State.Grieving ? 13f : 0f), dt * 4f);
        if (state == State.Grieving)
        {
            _visual.localPosition = new Vector3(0f, -0.04f, 0f);
        }

        if (_rig.Hat != null)
        {
            var bounce = Mathf.Sin(Time.time * 5f) * 2.5f;
            var tilt = Mathf.Sin(Time.time * 3.3f) * 2f;
            // The hat wobbles on global time, so it moves even when the pet is idle.
            _rig.Hat.localRotation = _rig.HatBaseRotation * Quaternion.Euler(bounce, 0f, tilt);
        }
    }

    // --------------------------------------------------------- target lookup

    private PhysGrabObject FindTarget()
    {
        var camera = Camera.main;
        if (GameDirector.instance != null && GameDirector.instance.MainCamera != null)
        {
            camera = GameDirector.instance.MainCamera;
        }

        // Aim ray first: pointing at the item is the intended way.
        if (camera != null)
        {
            var ray = camera.ScreenPointToRay(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f));
            if (Physics.Raycast(ray, out var hit, 35f, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
            {
                var aimed = hit.collider.GetComponentInParent<PhysGrabObject>();
                if (IsFetchable(aimed))
                {
                    return aimed;
                }
            }
        }

        // Otherwise the nearest item around the owner.
        var ownerPosition = Owner.playerTransform.position;
        var colliders = Physics.OverlapSphere(ownerPosition, 12f, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore);
        PhysGrabObject best = null;
        var bestDistance = float.MaxValue;
        for (var i = 0; i < colliders.Length; i++)
        {
            var pgo = colliders[i].GetComponentInParent<PhysGrabObject>();
            if (!IsFetchable(pgo))
            {
                continue;
            }
            var distance = (pgo.transform.position - ownerPosition).sqrMagnitude;
            if (distance < bestDistance)
            {
                bestDistance = distance;
                best = pgo;
            }
        }
        return best;
    }

    /// <summary>
    /// Rejects dead, grabbed or held objects, objects without a rigidbody, objects carrying any of
    /// the four named flags, static grab objects, and valuables already within 4.5 units of the
    /// active extraction point.
    /// </summary>
    private static bool IsFetchable(PhysGrabObject pgo)
    {
        if (pgo == null || pgo.dead || pgo.grabbed)
        {
            return false;
        }
        if (pgo.rb == null)
        {
            return false;
        }
        if (Ref.Get<bool>(pgo, "isPlayer") || Ref.Get<bool>(pgo, "isEnemy") || Ref.Get<bool>(pgo, "isCart") || Ref.Get<bool>(pgo, "hasHinge"))
        {
            return false;
        }
        if (pgo.GetComponent<StaticGrabObject>() != null)
        {
            return false;
        }
        if (pgo.playerGrabbing != null && pgo.playerGrabbing.Count > 0)
        {
            return false;
        }
        // Already inside the extraction zone — no point dragging it.
        if (Valuables.Of(pgo) != null && IsNearDropPoint(pgo.transform.position))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// False when no extraction point is active; measures to the extraction area when there is one.
    /// </summary>
    private static bool IsNearDropPoint(Vector3 position)
    {
        var point = ExtractionPoints.Current();
        if (point == null)
        {
            return false;
        }
        var area = point.extractionArea;
        var target = area != null ? area.transform.position : point.transform.position;
        return FlatDistance(position, target) < 4.5f;
    }

    /// <summary>The drop point valuables must reach to be counted.</summary>
    private static ExtractionPoint FindDropPoint(Vector3 from)
    {
        if (RoundDirector.instance == null)
        {
            return null;
        }

        // Prefer the currently active point.
        var active = ExtractionPoints.Current();
        if (active != null)
        {
            return active;
        }

        ExtractionPoint best = null;
        var bestDistance = float.MaxValue;
        var all = ExtractionPoints.All();
        if (all == null)
        {
            return null;
        }
        for (var i = 0; i < all.Count; i++)
        {
            var point = all[i];
            if (point == null)
            {
                continue;
            }
            var distance = (point.transform.position - from).sqrMagnitude;
            if (distance < bestDistance)
            {
                bestDistance = distance;
                best = point;
            }
        }
        return best;
    }

    /// <summary>
    /// Returns a point 0.35 above the extraction area, or above the point itself, and the zero
    /// vector for null.
    /// </summary>
    private static Vector3 DropPosition(ExtractionPoint point)
    {
        if (point == null)
        {
            return Vector3.zero;
        }
        var area = point.extractionArea;
        if (area != null)
        {
            return area.transform.position + Vector3.up * 0.35f;
        }
        return point.transform.position + Vector3.up * 0.35f;
    }

    /// <summary>
    /// Ignores height: (0, 0, 0) and (3, 10, 4) are 5 apart.
    /// </summary>
    private static float FlatDistance(Vector3 a, Vector3 b)
    {
        a.y = 0f;
        b.y = 0f;
        return Vector3.Distance(a, b);
    }

    /// <summary>
    /// Tries the item's configured name, then the valuable object's name without the "(Clone)"
    /// suffix, then the object's own name.
    /// </summary>
    private static string ItemName(PhysGrabObject pgo)
    {
        if (pgo == null)
        {
            return "предмет";
        }

        var attributes = pgo.GetComponentInParent<ItemAttributes>();
        if (attributes != null && attributes.item != null && !string.IsNullOrEmpty(attributes.item.itemName))
        {
            return attributes.item.itemName;
        }

        var valuable = Valuables.Of(pgo);
        if (valuable != null && !string.IsNullOrEmpty(valuable.name))
        {
            return valuable.name.Replace("(Clone)", string.Empty).Trim();
        }

        return pgo.name.Replace("(Clone)", string.Empty).Trim();
    }

    /// <summary>
    /// Built from ShownState, so a downed owner shows grieving. The carry distance is rounded up
    /// (7.2 shows as 8), and the seen-monster suffix is left off while distracting.
    /// </summary>
    internal string StatusText
    {
        get
        {
            string core;
            var state = ShownState;
            switch (state)
            {
                case State.Fetch:
                    core = "Бежит за предметом";
                    break;
                case State.Carry:
                    var distance = "?";
                    if (_carried != null)
                    {
                        distance = Mathf.CeilToInt(FlatDistance(transform.position, CarryDestination())).ToString();
                    }
                    core = _deliverToOwner
                        ? $"Несёт {ItemName(_carried)} тебе · {distance} м"
                        : $"Несёт {ItemName(_carried)} · до сдачи {distance} м";
                    break;
                case State.Distract:
                    core = string.IsNullOrEmpty(_seenEnemyName) ? "Отвлекает монстра на себя!" : $"Отвлекает {_seenEnemyName} на себя!";
                    break;
                case State.Flee:
                    core = "Убегает с грузом!";
                    break;
                case State.Grieving:
                    core = "Сидит у тела хозяина...";
                    break;
                default:
                    core = Time.time < _wanderUntil ? "Гуляет рядом" : "Следует за тобой";
                    break;
            }
            if (!string.IsNullOrEmpty(_seenEnemyName) && state != State.Distract)
            {
                core += $" · видит: {_seenEnemyName}";
            }
            return core;
        }
    }

    /// <summary>
    /// Uses _state rather than ShownState, so the key hint follows the underlying state even while
    /// the owner is down.
    /// </summary>
    internal string HintText
    {
        get
        {
            if (_state == State.Carry || _state == State.Fetch)
            {
                return $"{FrogConfig.CommandKey.Value} — вернуть жабу · {FrogConfig.RotateKey.Value} — повернуть груз";
            }
            if (_state == State.Distract)
            {
                return $"{FrogConfig.CommandKey.Value} — позвать жабу обратно";
            }
            return $"{FrogConfig.CommandKey.Value} — отправить жабу за предметом";
        }
    }
}
