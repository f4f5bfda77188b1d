/*
 * Drives a flying collectible that flees the local player, idles in an orbit when far away, heads
 * back when it leaves the grid bounds or loses the ground, and flies into the player when touched.
 * A static list holds every awoken instance until FlushPool destroys them all; TryGetPooled hands
 * out inactive ones and Rebase resets a bee's state. Each Update calls the state handlers in a
 * fixed order. Each handler returns unless its state matches, so a switch made by one handler can
 * take effect in a later handler the same frame. Height comes from periodic downward raycasts and
 * is eased toward that target.
 */
using System;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

sealed class FindersFallsBee : MonoBehaviour
{
  // STATIC PROPERTIES

  internal static List<FindersFallsBee> pool = new();

  internal static int poolCount => pool.Count;

  /// <summary>
  /// Counts every registered bee, active or inactive.
  /// </summary>
  internal static bool excessiveOfAllocatedCount => poolCount >= 20;

  internal static void FlushPool()
  {
    foreach (var x in pool)
    {
      Destroy(x.gameObject);
    }

    pool.Clear();
  }

  /// <summary>
  /// Returns the first inactive bee in list order, or null if the list is empty or all are active.
  /// State left from its last collection remains until Rebase is called.
  /// </summary>
  internal static FindersFallsBee TryGetPooled()
  {
    if (pool.Count == 0) { return null; }

    // grab the first deactivated field bee
    for (int i = 0; i < pool.Count; i++)
    {
      if (!pool[i].gameObject.activeSelf)
      {
        return pool[i];
      }
    }

    return null;
  }

  /// <summary>
  /// Scans active and inactive bees alike. Because furthestDistance starts at 0, index 0 is
  /// returned when every bee is at distance 0.
  /// </summary>
  internal static FindersFallsBee TryGetFurthest()
  {
    if (pool.Count == 0) { return null; }

    if (PlayerCharacter.localInstance == null) { return null; }

    int furthestIndex = 0;
    float furthestDistance = 0f;

    for (int i = 0; i < pool.Count; i++)
    {
      float distance = Vector3.Distance(
        PlayerCharacter.localInstance.transform.position,
        pool[i].transform.position
      );

      if (distance > furthestDistance)
      {
        furthestDistance = distance;
        furthestIndex = i;
      }
    }

    return pool[furthestIndex];
  }

  /// <summary>
  /// Returns the first bee in list order that the camera manager reports as out of view, or null if
  /// all are visible.
  /// </summary>
  internal static FindersFallsBee TryGetOutOfView()
  {
    if (pool.Count == 0) { return null; }

    for (int i = 0; i < pool.Count; i++)
    {
      var pos = pool[i].transform.position;
      if (!CameraManager.IsInView(new float3(pos.x, pos.y, pos.z)))
      {
        return pool[i];
      }
    }

    return null;
  }

  // INSPECTOR

  [SerializeField] Data _data;

  // CONSTANTS

  const float CAST_FORWARD_OFFSET = 3.5f;
  const float CAST_UPWARD_OFFSET = 4f;
  const float CAST_DOWNWARD_LENGTH = 20f;

  const int TERRAIN_AND_BLOCKS_MASK = Layer.cubeMask;
  const int TERRAIN_AND_BLOCKS_AND_GROUND_BROADPHASE_MASK = Layer.constructionLayersMask;
  const int TERRAIN_AND_BLOCKS_AND_OBSTACLE_BROADPHASE_MASK = 25232916;

  // UNITY

  private void Awake()
  {
    // Registration happens in Awake, so the bee stays listed while inactive, which TryGetPooled
    // depends on.
    pool.Add(this);

    Rebase();
  }

  void Update()
  {
    // Behaviour pauses with no local player, since most states read the player's position.
    if (PlayerCharacter.localInstance == null) { return; }

    UpdateFlee();
    UpdateIdle();
    UpdateScaleUp();
    UpdateCollection();
    UpdateReturnToPlayArea();
  }

  /// <summary>
  /// Collects on contact with the player's own object, or with any object whose gizmo matches the
  /// player's current gizmo. The null check keeps two null gizmos from counting as a match.
  /// </summary>
  void OnTriggerEnter(Collider other)
  {
    var gizmo = PlayerCharacter.localInstance.GetGizmo();
    var otherGizmo = u.GizoStaticHelper.GetGizmo(other.gameObject);
    if (other.gameObject == PlayerCharacter.localInstance.gameObject
      || (gizmo != null && gizmo == otherGizmo))
    {
      Collect();
    }
  }

  /// <summary>
  /// Editor view: cyan marks the span above the look-ahead point that the obstacle raycast covers,
  /// and yellow marks the travel direction.
  /// </summary>
  void OnDrawGizmos()
  {
    Gizmos.color = Color.cyan;

    var forwardPosition = transform.position + _forwardDirection * CAST_FORWARD_OFFSET;
    Gizmos.DrawLine(forwardPosition + Vector3.up * CAST_UPWARD_OFFSET, forwardPosition + Vector3.up * 50f);

    Gizmos.color = Color.yellow;
    Gizmos.DrawLine(transform.position, transform.position + _forwardDirection * 5f);
  }

  // API

  internal void Rebase()
  {
    // timeCreated feeds the 0.5 s collection grace period in Collect.
    _data.timeCreated = Time.time;

    _data.state = State.Fleeing;
    _data.fleeingTime = 0f;
    _data.scaleUpProgress = 0f;
    _data.checkDistanceTime = 0f;
    _data.nextCheckBoundsTime = 0f;
    _data.nextCheckObstacleTime = 0f;
    // Gives each bee a random sine phase of 0 to 10 s, so bees rebased together don't bob in step.
    _data.randomTimeAddition = UnityEngine.Random.value * 10f;
    // Integer Random.Range excludes the maximum and returns -1 or 0. chanceInversion is therefore
    // 1 or -1 with about equal odds, and it sets the idle orbit's direction.
    _data.chanceInversion = UnityEngine.Random.Range(-1, 1) == 0 ? 1 : -1;
    _data.fleeSpeed = UnityEngine.Random.Range(_data.fleeSpeedRange.x, _data.fleeSpeedRange.y);
    _data.fleeSpeedGizmo = UnityEngine.Random.Range(_data.fleeSpeedGizmoRange.x, _data.fleeSpeedGizmoRange.y);
    _data.activeGroundHeight = transform.position.y;
    _data.targetGroundHeight = transform.position.y;

    DefineBaseGroundHeight();

    _data.idleBasePosition = transform.position;
    _data.fleeDirectionDelta = transform.position;
    _data.lastGroundedPosition = transform.position;
  }

  void UpdateFlee()
  {
    if (_data.state != State.Fleeing) { return; }

    UpdateFleeProximityCheck();

    // The proximity check may have switched the bee to Idle; this stops flee movement in the same
    // frame.
    if (_data.state != State.Fleeing) { return; }

    UpdateGroundHeight();
    UpdateFleeMovement();
  }

  void UpdateFleeMovement()
  {
    var initialPosition = transform.position;
    var playerPosition = PlayerCharacter.localInstance.transform.position;
    // Direction is worked out on the horizontal plane. Height is rebuilt below from groundOffset
    // plus the eased ground height.
    playerPosition.y = 0f;
    var fromPosition = transform.position;
    fromPosition.y = 0f;

    _data.activeGroundHeight = Mathf.MoveTowards(_data.activeGroundHeight, _data.targetGroundHeight, Time.deltaTime * _data.groundHeightChangeRate);

    // Points away from the player, but a new direction is only accepted once per second unless
    // forced.
    TrySetFleeDirection((fromPosition - playerPosition).normalized);

    var isInGizmp = PlayerCharacter.localInstance.isInGizmo;

    var fleeDirectionDelta = _data.fleeDirectionDelta;
    // Position is horizontal position, plus height, plus flee speed along the direction (the gizmo
    // speed while the player is in a gizmo), plus the bobbing offset.
    var nextPosition = fromPosition
      + Vector3.up * (_data.groundOffset + _data.activeGroundHeight)
      + fleeDirectionDelta * ((isInGizmp ? _data.fleeSpeedGizmo : _data.fleeSpeed) * Time.deltaTime)
      + GetMovementVariance(_data.fleeArcMovementAmplitude, _data.fleeArcMovementFrequency, fleeDirectionDelta);
    transform.position = nextPosition;

    // Looks from the new position back toward the old one, so transform.forward points against the
    // motion. _forwardDirection negates it, which is why the raycasts probe ahead of travel.
    transform.rotation = Quaternion.RotateTowards(
      transform.rotation,
      Quaternion.LookRotation(initialPosition - transform.position),
      Time.time * _data.faceDirectionRate
    );
  }

  /// <summary>
  /// Throttled to once per second unless force is set. While fleeing inside a block (terrain or
  /// blocks within 2 units), the given direction is reversed.
  /// </summary>
  void TrySetFleeDirection(Vector3 direction, bool force = false)
  {
    if (_data.checkFleeDirectionTime < Time.time || force)
    {
      if (_data.state == State.Fleeing && IsInsideBlock())
      {
        direction *= -1f;
      }

      _data.fleeDirectionDelta = direction;
      _data.checkFleeDirectionTime = Time.time + 1f;
    }
  }

  /// <summary>
  /// Runs at most once per second. Beyond idleProximity the bee goes Idle, anchors its orbit here,
  /// and clears hitGroundThisIdle so a later loss of ground can trigger a return.
  /// </summary>
  void UpdateFleeProximityCheck()
  {
    if (Time.time < _data.checkDistanceTime) { return; }

    if (GetDistanceToPlayer() > _data.idleProximity)
    {
      _data.state = State.Idle;
      _data.hitGroundThisIdle = false;
      _data.idleBasePosition = transform.position;
    }

    _data.checkDistanceTime = Time.time + 1f;
  }

  bool IsInsideBlock()
  {
    return Physics.CheckSphere(
      transform.position,
      2f,
      TERRAIN_AND_BLOCKS_MASK
    );
  }

  void UpdateIdle()
  {
    if (_data.state != State.Idle) { return; }

    UpdateIdleProximityCheck();

    if (_data.state != State.Idle) { return; }

    UpdateIdleMovement();
    UpdateGroundHeight();
  }

  void UpdateIdleMovement()
  {
    _data.activeGroundHeight = Mathf.MoveTowards(_data.activeGroundHeight, _data.targetGroundHeight, Time.deltaTime * _data.groundHeightChangeRate);

    var currentPosition = transform.position;

    // orbit with up and down arc
    var nextPosition = _data.idleBasePosition - (Vector3.right + Vector3.forward) * (_data.idleOrbitScale / 2f);
    nextPosition.y = _data.groundOffset + _data.activeGroundHeight;
    var orbitPosition = new Vector3(Mathf.Sin(Time.time) * _data.chanceInversion, 0f, Mathf.Cos(Time.time) * _data.chanceInversion) * _data.idleOrbitScale;
    nextPosition += orbitPosition;
    nextPosition += GetMovementVariance(
      _data.idleArcMovementAmplitude,
      _data.idleArcMovementFrequency,
      orbitPosition
    );

    // The step is idleTowardPositionRate per frame and is not multiplied by deltaTime.
    transform.position = Vector3.MoveTowards(transform.position, nextPosition, _data.idleTowardPositionRate);

    transform.rotation = Quaternion.RotateTowards(
      transform.rotation,
      Quaternion.LookRotation(currentPosition - transform.position),
      Time.time * _data.faceDirectionRate
    );
  }

  void UpdateIdleProximityCheck()
  {
    if (Time.time < _data.checkDistanceTime) { return; }

    // This check runs every 0.5 s instead of 1 s. With fleeProximity below idleProximity, the gap
    // between them keeps the bee from flipping states at a single distance.
    if (GetDistanceToPlayer() < _data.fleeProximity)
    {
      _data.state = State.Fleeing;
    }

    _data.checkDistanceTime = Time.time + 0.5f;
  }

  void UpdateReturnToPlayArea()
  {
    UpdateReturnToPlayAreaCheck();

    if (_data.state == State.ReturningToPlayArea)
    {
      UpdateReturnToPlayAreaMovement();
    }
  }

  /// <summary>
  /// While the bee is inside the bounds, this checks every 2 s. Once it is outside, the check time
  /// is not advanced, so every frame renews the 3 s deadline and target until the bee is back
  /// inside.
  /// </summary>
  void UpdateReturnToPlayAreaCheck()
  {
    if (_data.state == State.Collecting) { return; }
    if (Time.time < _data.nextCheckBoundsTime) { return; }

    if (!Grid.GetCollisionBounds().Contains(transform.position))
    {
      _data.state = State.ReturningToPlayArea;
      _data.exitReturnToBoundsTime = Time.time + 3f;
      // The target is x and z of zero, at the bee's current height.
      _data.returnToPlayAreaTargetPosition = Vector3.up * transform.position.y;
    }
    else
    {
      _data.nextCheckBoundsTime = Time.time + 2f;
    }
  }

  void UpdateReturnToPlayAreaMovement()
  {
    var initialPosition = transform.position;
    var playerPosition = _data.returnToPlayAreaTargetPosition;
    playerPosition.y = 0f;
    var fromPosition = transform.position;
    fromPosition.y = 0f;

    var fleeDirectionDelta = (playerPosition - fromPosition).normalized;

    _data.activeGroundHeight = Mathf.MoveTowards(_data.activeGroundHeight, _data.targetGroundHeight, Time.deltaTime * _data.groundHeightChangeRate);

    var nextPosition = fromPosition
    + Vector3.up * (_data.groundOffset + _data.activeGroundHeight)
    + fleeDirectionDelta * (_data.fleeSpeed * Time.deltaTime)
    + GetMovementVariance(_data.fleeArcMovementAmplitude, _data.fleeArcMovementFrequency, fleeDirectionDelta);
    transform.position = nextPosition;

    transform.rotation = Quaternion.RotateTowards(
      transform.rotation,
      Quaternion.LookRotation(initialPosition - transform.position),
      Time.time * _data.faceDirectionRate
    );

    // Either timeout or arrival within 0.5 units of the raised target returns the bee to Idle,
    // anchored where it stands.
    if (Time.time >= _data.exitReturnToBoundsTime)
    {
      _data.state = State.Idle;
      _data.idleBasePosition = transform.position;
    }

    if (Vector3.Distance(transform.position, _data.returnToPlayAreaTargetPosition + Vector3.up * _data.groundOffset) < 0.5f)
    {
      _data.state = State.Idle;
      _data.idleBasePosition = transform.position;
    }
  }

  /// <summary>
  /// Ignores repeat touches and the first 0.5 s after Rebase. The HUD is therefore told only once
  /// per collection.
  /// </summary>
  void Collect()
  {
    if (_data.state == State.Collecting) { return; }
    if (Time.time < _data.timeCreated + 0.5f) { return; }

    _data.state = State.Collecting;
    HUDFindersFalls.instance.CollectBee();
  }

  void UpdateCollection()
  {
    if (_data.state != State.Collecting) { return; }

    var initialPosition = transform.position;
    var playerPosition = PlayerCharacter.localInstance.transform.position + Vector3.up;
    var toPlayer = playerPosition - initialPosition;

    var newPosition = transform.position;
    // Moves a fraction of the remaining gap each frame: collectSpeed plus player speed (at least
    // 3) times deltaTime. For example, 0.1 + 3 × 0.02 covers 0.16 of the gap.
    transform.position = newPosition + toPlayer * (
      _data.collectSpeed
      + Mathf.Max(PlayerCharacter.localInstance.rb.velocity.magnitude, 3f) * Time.deltaTime
    );

    transform.rotation = Quaternion.RotateTowards(
      transform.rotation,
      Quaternion.LookRotation(initialPosition - transform.position),
      Time.time * _data.faceDirectionRate
    );

    var distance = Vector3.Distance(transform.position, playerPosition);
    // Full size beyond 4 units; for example, 0.25 scale at 1 unit.
    var newScale = Vector3.one * Mathf.Min(distance / 4f, 1f);
    transform.localScale = newScale;

    if (distance < 0.5f)
    {
      // Deactivating the bee is what makes it available to TryGetPooled again.
      Collected();
    }
  }

  void Collected()
  {
    gameObject.SetActive(false);
  }

  // HELPERS

  Vector3 _forwardDirection => -Vector3.Cross(transform.right, Vector3.up);

  /// <summary>
  /// Obstacle avoidance comes first. When it steers, the timer is left unchanged, so the check
  /// repeats next frame.
  /// </summary>
  void UpdateGroundHeight()
  {
    if (Time.time < _data.nextCheckObstacleTime) { return; }

    if (TryAvoidObstacle()) { return; }

    // find next ground height in the appropriate time
    _data.nextCheckObstacleTime = Time.time + 0.4f;
    // The ray starts 3.5 ahead and 4 up and runs 20 down, so it finds ground from 4 above to 16
    // below the bee.
    if (Physics.Raycast(
      transform.position + _forwardDirection * CAST_FORWARD_OFFSET + Vector3.up * CAST_UPWARD_OFFSET,
      -Vector3.up, out RaycastHit hit, CAST_DOWNWARD_LENGTH,
      TERRAIN_AND_BLOCKS_AND_GROUND_BROADPHASE_MASK
    ))
    {
      _data.targetGroundHeight = hit.point.y;
      _data.lastGroundedPosition = hit.point;

      if (_data.state == State.Idle)
      {
        _data.hitGroundThisIdle = true;
      }
    }
    else
    {
      // An idle bee that has found no ground on any check since entering Idle heads for its last
      // hit point for 3 s.
      if (_data.state == State.Idle && !_data.hitGroundThisIdle)
      {
        // head everything towards the last place it was grounded
        _data.state = State.ReturningToPlayArea;
        _data.returnToPlayAreaTargetPosition = _data.lastGroundedPosition;
        _data.exitReturnToBoundsTime = Time.time + 3f;
      }
    }
  }

  void DefineBaseGroundHeight()
  {
    // Runs once per Rebase. It casts straight down up to 64 units and delays the first ground
    // check by 0.43 s.
    _data.nextCheckObstacleTime = Time.time + 0.43f;
    if (Physics.Raycast(
      transform.position,
      -Vector3.up, out RaycastHit hit, 64f,
      TERRAIN_AND_BLOCKS_AND_GROUND_BROADPHASE_MASK
    ))
    {
      _data.targetGroundHeight = hit.point.y;
      _data.lastGroundedPosition = hit.point;
    }
  }

  bool TryAvoidObstacle()
  {
    // Steers only when both hold: a block lies ahead between 4 and 50 units above the bee, and a
    // forward ray within 5 units hits the obstacle mask. The flee direction is then forced to the
    // hit normal.
    if (Physics.Raycast(
      transform.position + _forwardDirection * CAST_FORWARD_OFFSET + Vector3.up * 50f,
      -Vector3.up, out _, 50f - CAST_UPWARD_OFFSET,
      TERRAIN_AND_BLOCKS_MASK
    ) && Physics.Raycast(
      transform.position,
      _forwardDirection,
      out RaycastHit hit,
      5f,
      TERRAIN_AND_BLOCKS_AND_OBSTACLE_BROADPHASE_MASK
    ))
    {
      TrySetFleeDirection(hit.normal, true);

      return true;
    }

    return false;
  }

  void UpdateScaleUp()
  {
    // Stops writing scale once the duration is reached, leaving scale to UpdateCollection after
    // that.
    if (_data.scaleUpProgress >= _data.scaleUpDuration) { return; }

    _data.scaleUpProgress += Time.deltaTime;
    float progress = _data.scaleUpProgress / _data.scaleUpDuration;
    progress = Mathf.Min(progress, 1f);
    progress = _data.scaleOverDuration.Evaluate(progress);
    transform.localScale = Vector3.one * progress;
  }

  float GetDistanceToPlayer()
  {
    // Returns 0 with no player, which the idle check treats as close enough to flee.
    if (PlayerCharacter.localInstance == null) { return 0f; }

    return Vector3.Distance(transform.position, PlayerCharacter.localInstance.transform.position);
  }

  Vector3 GetMovementVariance(Vector2 amplitude, Vector2 frequency, Vector3 direction)
  {
    // Calling this advances the shared bobbing clock, so every caller speeds up the phase. The
    // result is a vertical sine plus a sideways sine along the horizontal perpendicular of
    // direction.
    _data.fleeingTime += Time.deltaTime;

    float up = Mathf.Sin((_data.fleeingTime + _data.randomTimeAddition) * frequency.y) * amplitude.y;
    var upwardOffset = new Vector3(0f, up, 0f);

    float wide = Mathf.Sin((_data.fleeingTime + _data.randomTimeAddition) * frequency.x) * amplitude.x;
    var wideOffset = Vector3.Cross(direction, Vector3.up) * wide;
    return upwardOffset + wideOffset;
  }

  // INNER

  enum State
  {
    Idle,
    Fleeing,
    ReturningToPlayArea,
    Collecting
  }

  /// <summary>
  /// Serialized fields are tuning values; most runtime fields are reset in Rebase.
  /// </summary>
  [Serializable] class Data
  {
    internal State state;
    internal float timeCreated;
    [SerializeField] internal Vector2 fleeArcMovementAmplitude;
    [SerializeField] internal Vector2 fleeArcMovementFrequency;
    [SerializeField] internal Vector2 fleeSpeedRange;
    internal float fleeSpeed;
    [SerializeField] internal Vector2 fleeSpeedGizmoRange;
    internal float fleeSpeedGizmo;
    [SerializeField] internal float groundOffset = 1f;
    [SerializeField] internal float fleeProximity;
    internal float fleeingTime;
    internal float checkFleeDirectionTime;
    internal Vector3 fleeDirectionDelta;
    [SerializeField] internal Vector2 idleArcMovementAmplitude;
    [SerializeField] internal Vector2 idleArcMovementFrequency;
    [SerializeField] internal float idleProximity;
    [SerializeField] internal float idleOrbitScale;
    internal float chanceInversion = 1f;
    internal Vector3 idleBasePosition;
    internal float checkDistanceTime;
    [SerializeField] internal float collectSpeed;
    [SerializeField] internal float faceDirectionRate;
    [SerializeField] internal float idleTowardPositionRate;
    [SerializeField] internal float groundHeightChangeRate;
    internal Vector3 lastGroundedPosition;
    internal Vector3 returnToPlayAreaTargetPosition;
    internal float targetGroundHeight;
    internal float activeGroundHeight;
    internal float nextCheckObstacleTime;
    [SerializeField] internal float scaleUpDuration;
    internal float scaleUpProgress;
    [SerializeField] internal AnimationCurve scaleOverDuration;
    internal float randomTimeAddition;
    internal float nextCheckBoundsTime;
    internal float exitReturnToBoundsTime;
    internal bool hitGroundThisIdle;
  }
}
