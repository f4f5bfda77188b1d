/*
 * Runs a single networked flag or ball shared by capture-the-flag, keep-away and Daldatec-ball
 * modes, tracking its holder in capturedMe. Every change of holder goes through SetCapturer. It is
 * reached from RPCs sent to all clients, from master-client trigger checks in flag mode and from
 * network deserialization. LateUpdate makes the object follow its carrier, sink or fall, or reset
 * after 30 idle seconds. OnPhotonSerializeView sends physics state for ball modes, and the holder
 * or position for flag mode.
 */
using System.Collections;
using UnityEngine;
using Photon.Pun;
using MiniGame;
public class FlagHandler : SingletonPhotonMonoBehaviour<FlagHandler>, IHandInteractable {
	private const float shieldDuration = 2f;

	private const float pickupCooldown = 3f;

	private const float dropCooldown = 4f;

	/// <summary>
	/// Game time before which CanInteract refuses grabs and ProcessCollision refuses the previous
	/// carrier. It is set to capture time plus 3 s, or to release time plus 4 s for the releasing
	/// local player.
	/// </summary>
	[System.NonSerialized]
	public float validPickupTime;

	/// <summary>
	/// Time the holder last changed; LateUpdate resets the object after 30 s without a change.
	/// </summary>
	[System.NonSerialized]
	private float lastHeldTime;

	/// <summary>
	/// While set, LateUpdate pins a free flag at this spawner; any change of holder clears it.
	/// </summary>
	[System.NonSerialized]
	public GameObject spawnPoint;

	/// <summary>
	/// Previous non-null holder, kept so ProcessCollision can hold it to the pickup cooldown.
	/// </summary>
	[System.NonSerialized]
	public PlayerOrAi lastCapturer;

	[System.NonSerialized]
	public PlayerOrAi capturedMe;

	[System.NonSerialized]
	internal bool isGolden;

	public Mesh meshNonCarry;

	public Mesh meshCarry;

	internal Rigidbody rb;
	GameObject GetShield()
	{
		return transform.Find("Shield").gameObject;
	}
	public	PlayerCharacter capturedMeAsPlayer
	{
		get
		{
			return capturedMe as PlayerCharacter;
		}
	}
	public AiWander capturedMeAsAi
	{
		get
		{
			return capturedMe as AiWander;
		}
	}
	public static	bool isQuirkball
	{
		get
		{
			return ScoreManager.isDaldatecBall;
		}
	}
	public static	bool isQuirkballOrKeepAway
	{
		get
		{
			if (!ScoreManager.isDaldatecBall)
			{
				return ScoreManager.isKeepAway;
			}
			return true;
		}
	}
	
	public	static bool isFlag
	{
		get
		{
			return ScoreManager.isCaptureTheFlagOrAi;
		}
	}
	public static	bool isKeepAway
	{
		get
		{
			return ScoreManager.isKeepAway;
		}
	}

	/// <summary>
	/// Hand grabs are allowed only in Daldatec-ball or keep-away mode, only after the cooldown, and
	/// never on an object the hand already holds.
	/// </summary>
	public	bool CanInteract(bool hasWeapon, IHandInteractable currentlyHolding)
	{
		if (ReferenceEquals(currentlyHolding, this))
		{
			return false;
		}
		if (!isQuirkballOrKeepAway)
		{
			return false;
		}
		if (Time.time < validPickupTime)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Hides the beacon and tells every client of the capture; the RPC sender becomes the holder.
	/// </summary>
	public	GameObject Grabbed()
	{
		transform.Find("FX_Beacon").gameObject.SetActive(false);
		photonView.RPC("RpcDaldatecCapture", RpcTarget.All, true);
		return gameObject;
	}

	public	void Dropped(bool thrown)
	{
		transform.Find("FX_Beacon").gameObject.SetActive(true);
		// Only the client whose own player holds it broadcasts the release, so one drop yields one
		// RPC.
		if (capturedMe == PlayerCharacter.localInstance)
		{
			photonView.RPC("RpcUncapture", RpcTarget.All, true);
		}
	}
	protected override void Awake()
	{
		base.Awake();
		rb = GetComponent<Rigidbody>();
	}

	[PunRPC]
	public	void RpcUncapture()
	{
		// Only the client whose player let go waits 4 s. A drop at 10 s blocks its regrab until 14
		// s, while other clients can grab at once.
		validPickupTime = ((capturedMe != PlayerCharacter.localInstance) ? 0f : (Time.time + dropCooldown));
		SetCapturer(null);
	}

	[PunRPC]
	private void RpcResetFlag(int spawnerId)
	{
		// The sender picked spawnerId, so every client moves to the same spawner.
		GameObject spawner = ScoreManager.flagSpawners[spawnerId];
		Vector3 position = spawner.transform.position;
		base.transform.position = position;
		if ((bool)rb)
		{
			rb.velocity = Vector3.zero;
			rb.angularVelocity = Vector3.zero;
		}
		// An AI carrier is moved, stopped and healed together with the flag and keeps it.
		// Otherwise the holder is cleared and the flag is pinned at the spawner.
		AiWander aiWander = capturedMeAsAi;
		if ((bool)aiWander)
		{
			aiWander.rb.velocity = Vector3.zero;
			aiWander.rb.angularVelocity = Vector3.zero;
			aiWander.tr.position = position;
			aiWander.SetHP(aiWander.maxHp);
		}
		else
		{
			SetCapturer(null);
			spawnPoint = spawner;
		}
        DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtVector3AndForget("BaddieSpawn", position, 1f);
	}

	[PunRPC]
	private void RpcResetKeepAwayBall(Vector3 c)
	{
		base.transform.position = c;
		if ((bool)rb)
		{
			rb.velocity = Vector3.zero;
			rb.angularVelocity = Vector3.zero;
		}
		AiWander aiWander = capturedMeAsAi;
		if ((bool)aiWander)
		{
			aiWander.rb.velocity = Vector3.zero;
			aiWander.rb.angularVelocity = Vector3.zero;
			aiWander.tr.position = c;
			aiWander.SetHP(aiWander.maxHp);
		}
		else
		{
			SetCapturer(null);
		}
        DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtVector3AndForget("BaddieSpawn", c, 1f);
	}

	[PunRPC]
	private void RpcDropGoldenFlag(Vector3 c)
	{
		// Frees the flag at c and tints it yellow; only the master client animates the fall.
		isGolden = true;
		SetCapturer(null);
		Renderer flagRenderer = GetComponentInChildren<Renderer>();
		base.transform.position = c;
		flagRenderer.material.color = Color.yellow;
		if (PhotonNetwork.IsMasterClient)
		{
			StartCoroutine(DropAsGolden());
		}
	}
	[PunRPC]
	public	void RpcDaldatecCapture(PhotonMessageInfo info)
	{
		// Blocks further grabs for 3 s and shows the shield for 2 s; the new holder is taken from
		// the message sender.
		validPickupTime = Time.time + pickupCooldown;
		GetShield().SetActive(true);
		Invoke("TurnOffShieldEffect", shieldDuration);
		PlayerOrAi fromPlayerId = PlayerOrAi.GetFromPlayerId(info.Sender.ActorNumber, false);
		if (fromPlayerId)
		{
			var isLocalPlayer = fromPlayerId == PlayerCharacter.localInstance;
			if (isLocalPlayer && ScoreManager.isKeepAway)
			{
				PlayerMatchStats stats = fromPlayerId.stats;
				float tagCount = stats["TagCount"] + 1f;
				stats["TagCount"] = tagCount;
			}
			SetCapturer(fromPlayerId);
			// The local capturer takes ownership so its own writes in OnPhotonSerializeView drive
			// the ball.
			if (!hasAuthority&&isLocalPlayer)
			{
				photonView.TransferOwnership(PhotonNetwork.LocalPlayer);
			}
		}
	}

	private void TurnOffShieldEffect()
	{
		GetShield().SetActive(false);
	}

	private IEnumerator DropAsGolden()
	{
		// Falls under hand-integrated gravity to the first construction surface within 512 units
		// below, or to y = 0 if none is hit. With a 0.02 s frame, the first step sets vY to about
		// -0.196 and lowers y by about 0.004. A capture stops the fall.
		float targetY = 0f;
		Vector3 position = base.transform.position;
		if (Physics.Raycast(position, Vector3.down, out RaycastHit hitInfo, 512f, Layer.constructionLayersMask))
		{
			targetY = hitInfo.point.y;
		}
		float vY = 0f;
		while (true)
		{
			if ((bool)capturedMe)
			{
				yield break;
			}
			vY += Physics.gravity.y * Time.deltaTime;
			position.y += vY * Time.deltaTime;
			bool finished = false;
			if (position.y < targetY)
			{
				position.y = targetY;
				finished = true;
			}
			base.transform.position = position;
			if (finished)
			{
				yield break;
			}
			yield return null;
		}
	}

	void ProcessCollision(Collider other)
	{
        GameObject otherObject = other.gameObject;
        // Only the master client assigns captures by touch, outside AI capture-the-flag and only
        // while the flag is free. The previous carrier must wait out the cooldown; other players
        // need not.
        if (Layer.IsLayerPlayer(otherObject) && !ScoreManager.isCaptureTheFlagAi && capturedMe == null && PhotonNetwork.IsMasterClient && (Time.time > validPickupTime || otherObject!=lastCapturer.gameObject))
        {
            PlayerCharacter player = otherObject.GetComponent<PlayerCharacter>();
            if (!player.isDead)
            {
                SetCapturer(player);
            }
        }
    }
	public	void OnTriggerEnter(Collider other)
	{
		// Ball modes are taken by hand through CanInteract and Grabbed, not by touch.
		if (isQuirkballOrKeepAway)
		{
			return;
		}
		ProcessCollision(other);
	}
	public void OnTriggerStay(Collider other)
	{
		if (isQuirkballOrKeepAway)return;
		ProcessCollision(other);
	}
	public	void SetCapturer(PlayerOrAi c)
	{
		// Setting the same holder again is ignored, so sounds, events and mesh swaps happen once
		// per change.
		if (c == capturedMe)
		{
			return;
		}
		PlayerOrAi previousCapturer = capturedMe;
		if ((bool)capturedMe)
		{
			lastCapturer = capturedMe;
		}
		// Clearing spawnPoint releases the pin in LateUpdate, and the timestamp restarts the 30 s
		// idle reset.
		spawnPoint = null;
		lastHeldTime = Time.time;
		PlayerCharacter playerCharacter = PlayerCharacter.localInstance;
		if (c == playerCharacter)
		{
			DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(SoundManager.Id(SoundEvent.mapSuccess), 1f);
		}
		capturedMe = c;
		if ((bool)meshCarry)
		{
			MeshFilter meshFilter = transform.Find("Offset/FlagMesh").GetComponent<MeshFilter>();
			if ((bool)c)
			{
				meshFilter.mesh = meshCarry;
			}
			else
			{
				meshFilter.mesh = meshNonCarry;
			}
		}
		if ((bool)c)
		{
			// In ball modes, local hands let go when someone else becomes holder, and a local
			// capture ends spawn invulnerability. In flag modes, a local carrier also drops
			// everything held.
			if (ScoreManager.isDaldatecBallOrKeepAway)
			{
				if (c != playerCharacter)
				{
					NewtonVR.NVRPlayer.Instance.DropIfHolding(gameObject);
				}
				else if (playerCharacter.isInvulnerabilityFromSpawn)
				{
					playerCharacter.EndInvulnerability();
				}
			}
			else if (ScoreManager.isCaptureTheFlagOrAiOrTutorial && c == playerCharacter)
			{
				if (playerCharacter.isInvulnerabilityFromSpawn)
				{
					playerCharacter.EndInvulnerability();
				}
				NewtonVR.NVRPlayer.Instance.DropEverything();
			}
		}
        MinimapController.instance?.UpdateSymbols();
        // Keep-away gets at most one event per change: transfer when old and new holders are both
        // players, pickup when only the new one is, drop when only the old one is.
        if (ScoreManager.isKeepAway)
		{
			PlayerCharacter previousPlayer = previousCapturer as PlayerCharacter;
			PlayerCharacter newPlayer = capturedMe as PlayerCharacter;
			if ((bool)previousPlayer && (bool)newPlayer)
			{
				KeepAway.ballTransferred?.Invoke(previousPlayer, newPlayer);
			}
			else if ((bool)newPlayer)
			{
				KeepAway.ballPickedUp?.Invoke(newPlayer);
			}
			else if ((bool)previousPlayer)
			{
				KeepAway.ballDropped?.Invoke(previousPlayer);
			}
		}
	}

	public	void ResetToRandomSpawnPoint()
	{
		if (ScoreManager.isKeepAway)
		{
			Vector3 flagSpawnPoint=KeepAway.GetFlagSpawnPoint();
			photonView.RPC("RpcResetKeepAwayBall", RpcTarget.All, true, flagSpawnPoint);
		}
		else
		{
			// The index is rolled once here and sent, so clients never roll separately.
			int spawnerId = Random.Range(0, ScoreManager.flagSpawners.Length);
			photonView.RPC("RpcResetFlag", RpcTarget.All, true, spawnerId);
		}
	}

	public void LateUpdate()
	{
		
		// A player carrying it cannot keep a weapon in any mode.
		PlayerCharacter playerCharacter = capturedMeAsPlayer;
		if ((bool)playerCharacter && playerCharacter.hasWeapon)
		{
			playerCharacter.AbandonWeapon(true);
		}
		if (isFlag)
		{
			if ((bool)capturedMe && capturedMe.isDead)
			{
				SetCapturer(null);
			}
			if (!capturedMe)
			{
				// A free flag stays upright and, while it has a spawn point, stays pinned there.
				rb.rotation = Quaternion.identity;
				if ((bool)spawnPoint)
				{
					rb.position = spawnPoint.transform.position;
					return;
				}
				// Only the authority resets, so a single client sends the reset RPC.
				if (Time.time > lastHeldTime + 30f && hasAuthority)
				{
					lastHeldTime = Time.time;
					ResetToRandomSpawnPoint();
					return;
				}
				Vector3 position = base.transform.position;
				RaycastHit hitInfo;
				// The ray starts 1 unit up, so a distance above 2 means the flag floats over 1
				// unit high; it then sinks 8 units per second. Within 3.5, the authority respawns
				// it if the surface is lava or poison.
				if (Physics.Raycast(position + Vector3.up, Vector3.down, out hitInfo, 256f, Layer.constructionLayersMask))
				{
					if (hitInfo.distance > 2f)
					{
						position.y -= 8f * Time.deltaTime;
						rb.position = position;
					}
					if (hasAuthority && hitInfo.distance < 3.5f)
					{
						VoxelType voxelType = hitInfo.collider.gameObject.GetVoxelType();
						if (voxelType == VoxelType.lava || voxelType == VoxelType.poision)
						{
							ResetToRandomSpawnPoint();
						}
					}
				}
			}
			else
			{
				// The owning carrier loses its jetpack while holding the flag.
				if ((bool)playerCharacter && capturedMe.hasAuthority && playerCharacter.hasJetpack)
				{
					playerCharacter.AbandonJetpack(false, true);
				}
				// Follows the right-hand flag offset when the rig has one, otherwise 1.75 units
				// above the carrier's origin.
				Transform handOffset = capturedMe.transform.Find("Avatar_Mesh/Avatar_Animator/GR_R_HAND/Flag_Offset");
				if ((bool)handOffset)
				{
					base.transform.position = handOffset.transform.position;
					base.transform.rotation = handOffset.rotation;
				}
				else
				{
					base.transform.position = capturedMe.transform.TransformPoint(Vector3.up * 1.75f);
					base.transform.rotation = capturedMe.transform.rotation;
				}
			}
		}
		else if ((bool)capturedMe)
		{
			if (PlayerHelpers.IsLocalPlayer(capturedMe))
			{
				bool isHeld = false;
				NewtonVR.NVRHand[] hands = NewtonVR.NVRPlayer.Instance.Hands;
				foreach (NewtonVR.NVRHand nVRHand in hands)
				{
					GameObject heldGo = nVRHand.heldGo;
					if ((bool)heldGo && heldGo == gameObject)
					{
						isHeld = true;
					}
				}
				// The local holder broadcasts a release as soon as none of its hands holds the
				// object.
				if (!isHeld)
				{
					rb.useGravity = true;
					photonView.RPC("RpcUncapture", RpcTarget.All, true);
				}
			}
		}
		else
		{
			// A free ball falls normally, and the authority respawns it after 30 s without a new
			// holder.
			rb.useGravity = true;
			if (hasAuthority && Time.time > lastHeldTime + 30f)
			{
				lastHeldTime = Time.time;
				ResetToRandomSpawnPoint();
			}
		}
		// For the local keep-away holder, the kept-event flag clears 5 s after validPickupTime,
		// which is 8 s after a capture.
		if (ScoreManager.isKeepAway && KeepAway.sendBallKeptEvent&&capturedMeAsPlayer == PlayerCharacter.localInstance && Time.time >= validPickupTime + 5f)
		{
            KeepAway.sendBallKeptEvent = false;
		}
	}
    private void Start()
    {
        MinimapController.instance?.UpdateSymbols();
        lastHeldTime = Time.time;
	}
	public virtual void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
		// Nothing is sent or read outside the destruction and lobby states.
		if (!GameStateManager.isStateDestruction && !GameStateManager.isStateLobby)
		{
			return;
		}
		
		// Ball modes stream position, velocity and angular velocity, and readers apply them only
		// when they do not own the view. Reads must follow the write order.
		if (!isFlag)
		{
			if (stream.IsWriting)
			{
				stream.SendNext(transform.position);
				stream.SendNext(rb.velocity);
				stream.SendNext(rb.angularVelocity);
			}
			else if (!photonView.IsMine)
			{
				transform.position = (Vector3)stream.ReceiveNext();
				rb.velocity = (Vector3)stream.ReceiveNext();
				rb.angularVelocity = (Vector3)stream.ReceiveNext();
			}
		}
		else if (stream.IsWriting)
		{
			// Flag mode writes a tag byte: 1 followed by the holder's view ID, or 0 followed by
			// the position. The reader branches on the same byte.
			if ((bool)capturedMe)
			{
				stream.SendNext((byte)1);
				stream.SendNext(capturedMe.photonView.ViewID);
			}
			else
			{
				stream.SendNext((byte)0);
				stream.SendNext(transform.position);
			}
		}
		else if ((byte)stream.ReceiveNext() == 1)
		{
			PhotonView capturerView = PhotonView.Find((int)stream.ReceiveNext());
			if ((bool)capturerView)
			{
				SetCapturer(capturerView.GetComponent<PlayerOrAi>());
			}
		}
		else
		{
			SetCapturer(null);
			transform.position = (Vector3)stream.ReceiveNext();
		}
	}
}
