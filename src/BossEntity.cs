/*
 * Runs a boss built from a main blob plus split-off pieces. Start spawns the main blob at full
 * size, and Move steers it with shaped input or toward a target object. Mitosis splits pieces off
 * along the aim direction, and ReverseMitosis and Recombine take them back in. Size stays between
 * MinSize and MaxSize, and the matter meter holds the main size minus MinSize. Destroy and
 * deactivate requests are queued and carried out in FixedUpdate, which also rescales the influence
 * display and swaps its particle effect when the piece count changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ICSharpCode.SharpZipLib.Zip;


public class BossEntity : MonoBehaviour
{
	public enum BossState
	{
		none = 0,
		dead,
		alive,
	}

	[SerializeField]
	public	List<DeathAnimation> DeathAnimations;

	public	BossCore Core;
	public	float SizeIncrement = 1.0f;
	public	BossMatter MainBlob;
	public	GameObject InfluenceObjectDisplay;
	public	BossMatter PrefabPlayerMatter;
	public	Transform Pieces;
	public	Transform AimObject;
	public	float MaxSize;
	public	float MinSize;
	public	float MaxSpeed;
	public	float Acceleration;
	public	float Deceleration;
	public	float AimSpeed;
	public	Transform SpawnPoint;
	public AudioSource AudioSrc;
	public AudioClip DeathClip;
	public GameObject DoorToOpenOnWin;
	public float AngleOffSet = -165f;
	/// <summary>
	/// Starts alive; while it is dead, Update hides the core and main blob again every frame.
	/// </summary>
	private	BossEntity.BossState m_bossState = BossState.alive;

	/// <summary>
	/// Main blob size minus MinSize, rewritten by Start, ResetBossState, MitosisInDirection and
	/// Recombine.
	/// </summary>
	private float m_matterMeter;
	private Vector3 m_influenceObjectDisplay = Vector3.zero;
	/// <summary>
	/// These queues are drained in FixedUpdate in a fixed order: matter, game objects, rigidbodies,
	/// colliders, then deactivations.
	/// </summary>
	private List<BossMatter> m_destroyMatter = new List<BossMatter>();
	private List<GameObject> m_destroyGameObject = new List<GameObject>();
	private List<Rigidbody> m_destroyRigidBody = new List<Rigidbody>();
	private List<Collider> m_destroyCollider = new List<Collider>();
	private List<GameObject> m_setInactiveRecursively = new List<GameObject>();
	/// <summary>
	/// Holds split-off pieces only; the main blob is never added, and AddPiece rejects duplicates.
	/// </summary>
	public 	List<BossMatter> PieceList = new List<BossMatter>();
	private Transform m_effectTransform;
	
	/// <summary>
	/// Stays false until the first influence effect is spawned; after that, the effect is replaced
	/// only when ReinitParticleSystem is set.
	/// </summary>
	private bool m_effectCreated;
	public bool ReinitParticleSystem;

	/// <summary>
	/// Compared against PieceList.Count each FixedUpdate; any change requests a new influence
	/// effect.
	/// </summary>
	private int m_lastPieceCount;
	public List<GameObject> gravityFieldsIn;
	
	void Awake ()
	{
		// The static instance is overwritten by each Awake, so the last boss to wake is the one
		// Singleton returns.
		m_instance = this;
	}
	
	void Start ()
	{
		this.transform.position = SpawnPoint.position;
		MainBlob.SetPosition(SpawnPoint.position);
		MainBlob.SetSize(GetMaxSize());
		Core.SetParentMatter(MainBlob);
		// Full size gives a meter of MaxSize - MinSize, e.g. 10 - 2 = 8.
		SetMatterMeter(GetMaxSize() - GetMinSize());
		// The aim indicator stays hidden until AimAtObject shows it.
		AimObject.gameObject.SetActiveRecursively(false);
	}

	/// <summary>
	/// Returns the boss to its default state, resetting it entirely to its position, removing any new blobs etc.
	/// </summary>
	public void ResetBossState(Vector3 pos)
	{
		MainBlob.SetPosition (pos);
		MainBlob.SetSize (GetMaxSize ());
		Core.SetParentMatter (MainBlob);
		SetMatterMeter (GetMaxSize () - GetMinSize ());
		MainBlob.InfluenceCollider.gameObject.SetActiveRecursively (false);
		AimObject.gameObject.SetActiveRecursively (false);
		
		// Walks backwards because DestroyMatterSafe removes each piece from PieceList during the
		// loop.
		for (int i = PieceList.Count - 1; i >= 0; i--) {
			BossMatter matter = PieceList [i];
			DestroyMatterSafe (matter);
		}

		SetBossState (BossEntity.BossState.alive);
		Core.gameObject.active = true;
		Core.AimPivot.SetActiveRecursively (true);
		Core.Influence.SetActiveRecursively (true);
		MainBlob.gameObject.active = true;
		Core.EyeTexture.gameObject.active = true;
		// Zeroing both velocities keeps the respawned blob from carrying its old momentum.
		MainBlob.rigidbody.velocity = Vector3.zero;
		MainBlob.rigidbody.angularVelocity = Vector3.zero;
		MainBlob.transform.position = pos;
	}
	
	/// <summary>
	/// This will handle the destruction of matter, it's not safe to destroy game objects that have rigidbodies in their
	/// heirarchy during certain parts of the frame. We stash things we need to setactiverecursively false or destroy away
	/// until the correct time in frame to do so. FixedUpdate is the best location since the colliders are not updated
	/// until this point
	/// </summary>
	void FixedUpdate()
	{
		if ( m_lastPieceCount != PieceList.Count )
		{
			m_lastPieceCount = PieceList.Count;
			ReinitParticleSystem = true;
		}

		while ( m_destroyMatter.Count > 0 )
		{
			// Unity's implicit bool check skips entries that were already destroyed elsewhere,
			// while RemoveAt still drops them from the queue.
			if ( m_destroyMatter[0] )
			{
				DestroyImmediate(m_destroyMatter[0].gameObject, true);
			}
			m_destroyMatter.RemoveAt(0);
		}
		while ( m_destroyGameObject.Count > 0 )
		{
			if ( m_destroyGameObject[0] )
			{
				DestroyImmediate(m_destroyGameObject[0], true);
			}
			m_destroyGameObject.RemoveAt(0);
		}
		while ( m_destroyRigidBody.Count > 0 )
		{
			if ( m_destroyRigidBody[0] )
			{
				DestroyImmediate(m_destroyRigidBody[0], true);
			}
			m_destroyRigidBody.RemoveAt(0);
		}
		while ( m_destroyCollider.Count > 0 )
		{
			if ( m_destroyCollider[0] )
			{
				DestroyImmediate(m_destroyCollider[0], true);
			}
			m_destroyCollider.RemoveAt(0);
		}
		while ( m_setInactiveRecursively.Count > 0 )
		{
			if ( m_setInactiveRecursively[0] )
			{
				m_setInactiveRecursively[0].SetActiveRecursively(false);
			}
			m_setInactiveRecursively.RemoveAt(0);
		}

		// Scales the influence display to the core's diameter, radius times two.
		if ( GetMainCore () && InfluenceObjectDisplay.active)
		{
			float size = GetMainCore().GetRadius() * 2.0f;
			m_influenceObjectDisplay.x = size;
			m_influenceObjectDisplay.y = size;
			m_influenceObjectDisplay.z = size;
			InfluenceObjectDisplay.transform.localScale = m_influenceObjectDisplay;

			if ( m_effectCreated )
			{
				m_effectTransform = InfluenceObjectDisplay.transform.Find("influenceEffect");
				if ( null != m_effectTransform )
				{
					if ( ReinitParticleSystem )
					{
						// allocate new top level system and attach to the displayed object for tracking.
						GameObject go = Instantiate(gravityFieldsIn[(int)((MaxSize - MainBlob.GetSize()) / 2.0f)],m_effectTransform.position, Quaternion.identity) as GameObject;
						go.name = "influenceEffect";
						go.transform.parent = InfluenceObjectDisplay.transform;
						go.transform.localPosition = Vector3.zero;
						// The old effect is removed only after its replacement is parented under
						// the display.
						Destroy(m_effectTransform.gameObject);
						ReinitParticleSystem = false;
					}
				}
			}
			else
			{
				// allocate new top level system and attach to the displayed object for tracking.
				GameObject go = Instantiate(gravityFieldsIn[(int)((MaxSize-MainBlob.GetSize())/2.0f)],this.transform.position, Quaternion.identity) as GameObject;
				go.name = "influenceEffect";
				go.transform.parent = InfluenceObjectDisplay.transform;
				go.transform.localPosition = Vector3.zero;

				m_effectCreated = true;
				ReinitParticleSystem = false;
			}
		}
	}

	void Update ()
	{
		// verify boss is dead. 
		if ( BossState.dead == m_bossState )
		{
			Core.AimPivot.SetActiveRecursively(false);
			Core.Influence.SetActiveRecursively(false);
			Core.Eye.SetActiveRecursively(false);
			Core.gameObject.active = false;
			((GameObject)(MainBlob.gameObject)).active = false;
		}

		// Without movement, velocity eases toward zero; with deltaTime 0.02 and Deceleration 5,
		// each frame removes about 10%.
		if (!IsMoving)
		{
			//stop movement lerp
			MainBlob.rigidbody.velocity = Vector3.Lerp(MainBlob.rigidbody.velocity, Vector3.zero,
			                                            Time.deltaTime * Deceleration);
		}
		if (IsMoving && MoveToObject != null)
		{
			// Only the x component of the direction is used, so travel is horizontal. The blob
			// stops once within 8 units of the target.
			Vector3 difference = MoveToObject.transform.position - Singleton.MainBlob.transform.position;
			
			float distance = Vector3.Distance(Singleton.MainBlob.transform.position, MoveToObject.transform.position);
			
			if (distance > 8)
			{
				// A mostly vertical offset gives a small normalized x, such as 0.2, which the dead
				// zone turns into zero push.
				Move(difference.normalized.x, 0f, 0f);
			}
			else
			{
				MoveToObject = null;
				IsMoving = false;
            }
        }
    }


	public BossState GetBossState()
	{
		return m_bossState;
	}
	public void SetBossState(BossState state)
	{
		m_bossState = state;
	}
	
	public void AimAtObject(GameObject obj)
	{
		AimAtObject(obj.transform.position);
	}

	public void AimAtObject(Vector3 obj)
	{
		// The vector runs from the target to the blob.
		Vector3 dif = MainBlob.transform.position - obj;

		AimObject.gameObject.SetActiveRecursively(true);
		// Angle from up is between 0 and 180 degrees, and the sign of the dot with left picks
		// which side of the offset it is added to. A target straight below gives angle 0, so the
		// rotation is exactly AngleOffSet.
		float angle = Vector3.Angle(Vector3.up, dif);
		float dot = Vector3.Dot(Vector3.left, dif);
		float resultAngle;
		if (dot < 0.0f)
		{
			resultAngle = AngleOffSet - angle;
		}
		else
		{
			resultAngle = AngleOffSet + angle;
		}
		this.AimObject.transform.rotation = Quaternion.Euler(new Vector3(0, 0, resultAngle));
		
	}


	private static BossEntity m_instance = null;
	
	public static BossEntity Singleton
	{
		get { return m_instance; }
	}
	
	
	public GameObject MoveToObject;
	
	public bool IsMoving = false;
	
	public void MoveTo(GameObject point)
	{
		MoveToObject = point;
		IsMoving = true;
	}
	
	
	public void Move(Vector3 vec)
	{
		Move(vec.x, vec.y, vec.z);
	}

	private float m_accelerationSensitivity = 16f;

	/// <summary>
	/// Only x goes through the dead zone; speed.y stays zero and z is ignored. Force is applied
	/// only while there is input and speed is at most MaxSpeed; otherwise the blob decelerates.
	/// CapVelocity runs in both cases.
	/// </summary>
	public void Move(float x, float y, float z)
	{
		IsMoving = true;				// override AI if there is any. sample the values.
		Vector2 speed = Vector2.zero;
		speed.x = this.InterpolateDeadZone(x);

		if (MainBlob != null && MainBlob.rigidbody != null)
		{
			if((speed.x != 0 || speed.y != 0) 
			   && MainBlob.rigidbody.velocity.magnitude <= MaxSpeed)
			{
				// Raising to the 16th power keeps the push tiny until input is near full: 0.5
				// gives about 0.000015, while 1 gives 1. The force is then scaled by blob size
				// times MaxSize.
				float accel = Time.deltaTime * Acceleration * Mathf.Abs(Mathf.Pow(speed.x, m_accelerationSensitivity)) * 5.0f;
				MainBlob.rigidbody.AddForce(new Vector3(speed.x,y,speed.y) * accel * MainBlob.GetSize() * GetMaxSize(), ForceMode.Acceleration);
			}
			else
			{
				MainBlob.rigidbody.velocity = Vector3.Lerp(MainBlob.rigidbody.velocity, Vector3.zero,
				                                            Time.deltaTime * Deceleration);
			}
			//cap speed
			GameLogic.Singleton.CapVelocity(MainBlob.rigidbody);
		}
		
		
	}
	private float m_innerDeadZone = 0.25f;
	private float m_outerDeadZone = 0.9f;
	
	/// <summary>
	/// Inputs with magnitude under 0.25 return 0. Between 0.25 and 0.9 they map linearly to 0..1,
	/// and InverseLerp clamps anything past 0.9 to 1. For example, 0.575 returns 0.5, and -0.575
	/// returns -0.5.
	/// </summary>
	public float InterpolateDeadZone(float rawInput)
	{
		if (Mathf.Abs(rawInput) < m_innerDeadZone)
		{
			return 0.0f;
		}
		if (rawInput < 0)
		{
			return -Mathf.InverseLerp(-m_innerDeadZone, -m_outerDeadZone, rawInput);
		}
		else
		{
			return Mathf.InverseLerp(m_innerDeadZone, m_outerDeadZone, rawInput);
		}
	}

	/// <summary>
	/// Passing the whole size makes the target fall below MinSize, so it clamps to MinSize and the
	/// piece takes everything above it.
	/// </summary>
	public void Mitosis()
	{
		// get an amount from the current size, sap from master.
		Mitosis(MainBlob.GetSize());
	}
	
	public void Mitosis(float amount)
	{
		// get the aim angle
		Vector3 direction = AimObject.rotation * Vector3.right;
		MitosisInDirection(amount, MainBlob.transform.position, direction);

	}

	public void MitosisInDirection(float amount, Vector3 startPosition, Vector3 aimDirection)
	{
		float CurrentSize = MainBlob.GetSize();
		// if we're already at the smallest, there is nothing to split off.
		if (CurrentSize < GetMinSize())
		{
			return;
		}
		else
		{
			float diffT = MainBlob.GetSize() - GetMinSize();
			if (GetMinSize() <= diffT)
			{
				float targetAmount = MainBlob.GetSize() - amount;
				// adjust to the minimum for much larger sizes relative to the boss
				targetAmount = Mathf.Max(targetAmount, GetMinSize());
				float targetDiff = targetAmount - GetMinSize();
				// The piece is placed one main-blob size ahead along the aim, using the size
				// before shrinking.
				BossMatter m = Create(startPosition + (aimDirection.normalized * MainBlob.GetSize()),Quaternion.identity, MainBlob.GetSize() - targetAmount, "SubMatter");
				AddPiece(m);
				m.Move(aimDirection.normalized);
				
				MainBlob.SetSize(targetAmount);
				SetMatterMeter(targetDiff);
				Core.SetRadius(MainBlob.GetSize());
				IsMoving = true;
			}
		}
	}
	
	
	/// <summary>
	/// Skips pieces that are inhibited or already flagged. Otherwise it records the piece's
	/// position and a deadline one second ahead, then strips its physics and hides its renderer, so
	/// it no longer collides or pushes other bodies.
	/// </summary>
	public void ReverseMitosis(BossMatter matter)
	{
		if ( null != matter )
		{
			if ( matter.GetMatterState(BossMatter.MatterState.inhibited) )
			{
				return;
			}
			if ( matter.GetMatterState(BossMatter.MatterState.reverseMitosis) )
			{
				// already set.
				return;
			}

			// prepair for consumption.
			matter.SetMatterState(BossMatter.MatterState.reverseMitosis, true);
	
			matter.SourcePosition = matter.transform.position;
			matter.TimerMitosis = DateTime.Now + TimeSpan.FromSeconds(1.0f);
			// disable the influence collider on the matter
			if ( matter.InfluenceCollider )
			{
				if ( matter.InfluenceCollider.collider )
				{
					matter.InfluenceCollider.collider.enabled = false;
				}
				// Deactivates the whole influence hierarchy, then reactivates only its root, so
				// the children stay off and the collider stays disabled.
				matter.InfluenceCollider.gameObject.SetActiveRecursively(false);
				matter.InfluenceCollider.gameObject.active = true;
			}
			matter.SetMass(0.01f);
			// turn off all rigidbodies, so the outer skin doesn't move it around.
			GameLogic.Singleton.SetLayerRecursively(matter.gameObject.transform, LayerMask.NameToLayer("Passthrough") );
			GameLogic.Singleton.DestroyRigidBodyRecursively(matter.gameObject.transform);
			GameLogic.Singleton.DestroyColliderRecursively(matter.gameObject.transform);
			matter.renderer.enabled = false;
		}
	}
	
	
	
	public void ReverseMitosis()
	{
		// A forward loop works here because ReverseMitosis never removes items from PieceList.
		for (int i = 0; i < PieceList.Count; i++ )
		{
			BossMatter matter = PieceList[i];
			ReverseMitosis(matter);
		}
	}
	
	
	public void Recombine(BossMatter matter)
	{
		if (null == matter)
		{
			return;
		}
		// if it's marked for deletion, abandoin. then delete it properly below.
		if ( IsMarkedForDeletion(matter) )
		{
			return;
		}
		BossMatter main = MainBlob;
		
		float newSize = main.GetSize();
		newSize += matter.GetSize ();
		// The total is capped at MaxSize, so any excess is lost: with MaxSize 10, main 8 and piece
		// 3, the result is 10.
		newSize = Mathf.Min (newSize, GetMaxSize ());
		main.SetSize(newSize);
		float newDiff = newSize - GetMinSize ();
		SetMatterMeter (newDiff);
		// newDiff + MinSize equals newSize, so the core radius follows the main blob.
		Core.SetRadius (newDiff + GetMinSize ());
		matter.name = "oldMatter";

		DestroyMatterSafe(matter);
	}

	public void InspectorCreateMainBlob(Vector3 startPosition, Quaternion startRotation)
	{
		MainBlob = Create(startPosition,startRotation,GetMaxSize(),"MainBlob");
	}

	public BossMatter Create(Vector3 startPosition,Quaternion startRotation, float size, string matterName)
	{
		BossMatter m_matter = GameObject.Instantiate(PrefabPlayerMatter, startPosition,startRotation) as BossMatter;
		// set name for easy lookup. 
		m_matter.name = matterName;
		m_matter.SetPosition(startPosition);
		// set base size.
		m_matter.SetSize(size);
		// The blob named "MainBlob" goes under the root of Pieces' hierarchy; every other piece
		// goes directly under Pieces.
		if (matterName == "MainBlob")
		{	m_matter.transform.parent = Pieces.transform.root;
		}
		else
		{	m_matter.transform.parent = Pieces.transform ;
		}
		m_matter.InfluenceCollider.gameObject.SetActiveRecursively(false);
		return m_matter;
	}

	/// <summary>
	/// Marks the boss dead first. Pieces, the death effect and the door animation happen only when
	/// a prefab is given; the effect is removed after 3 seconds. The whole root is then queued for
	/// deactivation and destroyed.
	/// </summary>
	public void GroosomDeath(GameObject deathPrefab)
	{
		m_bossState = BossState.dead;
		if (Application.loadedLevel == 41)
		{
			AwardEvent.awardEvent(5);
		}
		if ( null != deathPrefab )
		{
			for (int i = PieceList.Count - 1; i >= 0; i-- )
			{
				BossMatter matter = PieceList[i];
				DestroyMatterSafe(matter);
			}
			GameObject go = (GameObject)GameObject.Instantiate ( deathPrefab, Core.transform.position, Quaternion.identity );
			go.transform.position = Core.transform.position;
			go.transform.parent = Core.transform;
			Destroy(go.gameObject, 3.0f);
			
			if (null != DoorToOpenOnWin)
			{
				Animation anime =  DoorToOpenOnWin.GetComponentInChildren<Animation>();
				if (null != anime)
				{
					anime.Play ();
				}
			}
		}
		if (null != AudioSrc && null != DeathClip)
		{
			AudioSrc.PlayOneShot(DeathClip);
		}

		SetActiveRecursivelySafe(transform.parent.root.gameObject, false);
		GameObject.Destroy(transform.parent.root.gameObject);
	}

	public BossCore GetMainCore ()
	{
		return Core;
	}

	public float GetMaxSize()
	{
		return MaxSize;
	}
	
	public float GetMinSize()
	{
		return MinSize;
	}

	public float GetSizeIncrement()
	{
		return SizeIncrement;
	}

	public float GetMatterMeter()
	{
		return m_matterMeter;
	}
	
	public void SetMatterMeter(float matterAmount)
	{
		m_matterMeter = matterAmount;
	}


	/// <summary>
	/// Returns false and adds nothing if the piece is already listed.
	/// </summary>
	public bool AddPiece ( BossMatter matter )
	{
		if (PieceList.Contains(matter))
		{
			return false;
		}
		PieceList.Add(matter);
		return true;
	}
	
	/// <summary>
	/// Queued requests run in the next FixedUpdate.
	/// </summary>
	public void DestroyGameObject( GameObject go )
	{
		m_destroyGameObject.Add(go);
	}
	
	public void DestroyRigidBody( Rigidbody rb )
	{
		m_destroyRigidBody.Add(rb);
	}
	
	public void DestroyCollider( SphereCollider c )
	{
		m_destroyCollider.Add(c);
	}
	
	/// <summary>
	/// Refuses null matter, a missing main blob, or the main blob itself. Otherwise it hides the
	/// piece now, drops it from PieceList, and queues it once for the actual destruction.
	/// </summary>
	public bool DestroyMatterSafe(BossMatter matter)
	{
		if ( null == matter )
		{
			return false;
		}
		BossMatter main = MainBlob;
		if ( null == main )
		{
			return false;
		}
		if (matter == main)
		{
			return false;
		}
		matter.gameObject.SetActiveRecursively(false);
		if ( PieceList.Contains(matter) )
		{
			PieceList.Remove(matter);
		}
		if ( !m_destroyMatter.Contains(matter) )
		{
			m_destroyMatter.Add(matter);
		}
		return true;
	}

	/// <summary>
	/// Only deactivation is queued; a true flag leaves the object as it is.
	/// </summary>
	public void SetActiveRecursivelySafe(GameObject gameObject, bool flag)
	{
		if ( true == flag )
		{
		}
		else
		{
			m_setInactiveRecursively.Add(gameObject);
		}
	}
	
	// is this matter pending goodbye?
	public bool IsMarkedForDeletion(BossMatter matter)
	{
		// True from DestroyMatterSafe until the next FixedUpdate empties the queue.
		if (m_destroyMatter.Contains(matter))
		{
			return true;
		}
		return false;
	}
}
