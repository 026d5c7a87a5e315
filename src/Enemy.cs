/*
 * Moves a pooled fish along x to the mirror of its spawn x by tweening its Rigidbody2D. OnSpawned
 * fixes the destination, then StartMoving must be called to face the sprite and to build and play
 * the tween. At the end a non-looping fish has the gameplay manager spawn the next fish and
 * despawns, while a looping fish turns around instead. SlowDown and ResumeNormalSpeed ease the
 * tween's own time scale, each first killing the other's tween.
 */
using UnityEngine;
using DG.Tweening;
using Ez.DataManager;
using Ez.Pooly;
using QuickEngine.Common;

public class Enemy
: MonoBehaviour
{
	#region Movement options
	/// <summary>
	/// -1 when the fish is left of its destination, otherwise 1; StartMoving multiplies the
	/// sprite's start x scale by it to set facing.
	/// </summary>
	float Direction
	{
		get
		{
			return ( ( transform.position.x < movementDestination.x ) ? -1 : 1 );
		}
	}
	[Header ( "Timescale Options" )] public float slowTimeScale = 0.2f;
	[Header ( "MovementOptions" )] public float moveSpeed = 2f;
	public float turnSpeed = 0.4f;
	public float minMoveSpeed = 0.55f;
	public float maxMoveSpeed = 1.5f;
	[Space (5)] public UpdateType updateType = UpdateType.Fixed;
	[Space (5)] public bool randomMoveSpeed = false;
	public bool loopMovement = false;
	public bool speedBasedMovement = true;
	[Space (5)] public Ease ease = Ease.Linear;
	public AnimationCurve curve = new AnimationCurve();
	[Space (5)] public LoopType loopType = LoopType.Yoyo;
	[Space (20)] public EaseType easeType = EaseType.Ease;
	#endregion

	[Space (20)] [HideInInspector] public bool spawnNextFishTop = false;
	[HideInInspector] public float positionYOfShellAbove;
	[HideInInspector] public int maxSpawnClass;

	private Vector3 movementDestination;
	private Tween movementTween;
	private Tween slowDownTween;
	private Tween resumeSpeedTween;
	private Rigidbody2D ownRigidbody;
	private SpriteRenderer ownSpriteRenderer;
	private Vector3 spriteStartScale;
	
	private void Awake()
	{
		ownRigidbody = GetComponent < Rigidbody2D >();
		if ( ownRigidbody == null )
		{
			Debug.LogError ( "The Enemy must have a Rigidbody2D component" );
		}
		ownSpriteRenderer = GetComponentInChildren < SpriteRenderer >();
		if ( ownSpriteRenderer == null )
		{
			Debug.LogError ( "The Enemy must have a SpriteRenderer component on one of its children" );
		}

		spriteStartScale = ownSpriteRenderer.transform.localScale;
	}

	private void OnSpawned()
	{
		movementDestination = GetMovementDestination();
	}

	private void OnDespawned()
	{
		if ( movementTween!=null )
			movementTween.Kill ();
	}

	/// <summary>
	/// Mirrors x about zero at the same height: a fish at (-8, 3) heads for (8, 3, 0).
	/// </summary>
	public Vector3 GetMovementDestination()
	{
		return new Vector3 ( -1f * transform.position.x, transform.position.y, 0f );
	}

	public void StartMoving()
	{
		// Change sprite direction
		ownSpriteRenderer.transform.localScale = new Vector3 ( Direction * spriteStartScale.x, spriteStartScale.y, 1f );

		// Move fish
		if ( randomMoveSpeed )
		{
			moveSpeed = UnityEngine.Random.Range ( minMoveSpeed, maxMoveSpeed );
		}

		// When speed-based, DOTween reads moveSpeed as units per second rather than as a duration.
		movementTween = ownRigidbody.DOMoveX ( movementDestination.x, moveSpeed );
		// The true flag makes the tween ignore Time.timeScale, so slow motion comes only from the
		// tween's own timeScale.
		movementTween.SetUpdate ( updateType, true );

		if ( speedBasedMovement )
		{
			movementTween.SetSpeedBased();
		}

		switch ( easeType )
		{
			case EaseType.Ease:
			{
				movementTween.SetEase ( ease );
				break;
			}

			case EaseType.AnimationCurve:
			{
				movementTween.SetEase ( curve );
				break;
			}

			default:
			{
				break;
			}
		}

		if ( loopMovement )
		{
			// Don't despawn fish when it loops
			movementTween.SetLoops ( -1, loopType );
			// At each end the move pauses while the sprite flips its x scale over turnSpeed
			// seconds and resumes afterwards; meanwhile y squashes to 60 percent and springs back.
			movementTween.OnStepComplete ( delegate
			{
				movementTween.TogglePause();
				// Change horizontal scale
				ownSpriteRenderer.transform.DOScaleX ( -1f * ownSpriteRenderer.transform.localScale.x, turnSpeed ).SetEase ( Ease.Linear ).OnComplete ( delegate
				{
					movementTween.TogglePause();
				}).Play();

				// Change vertical scale
				ownSpriteRenderer.transform.DOScaleY ( 0.6f * spriteStartScale.y, turnSpeed * 0.5f ).SetEase ( Ease.Linear ).SetDelay ( turnSpeed * 0.1f ).OnComplete ( delegate
				{
					ownSpriteRenderer.transform.DOScaleY ( spriteStartScale.y, turnSpeed * 0.2f ).SetEase ( Ease.Linear ).SetDelay ( turnSpeed * 0.2f ).Play();
				}).Play();
			});
		}
		else
		{
			// Despawn fish when it reaches destination
			movementTween.OnComplete ( MovementComplete );
		}

		// Set timescale
		movementTween.timeScale = EzDataManager.Instance.timeIsSlowed ? slowTimeScale : 1f;
		movementTween.Play();
	}

	public void MovementComplete()
	{
		// Uses the values stored on this fish to spawn its successor before this one returns to
		// the pool.
		GameManager.Instance.gameplayManager.SpawnFish ( positionYOfShellAbove, maxSpawnClass, spawnNextFishTop, true );
		Pooly.Despawn ( transform );
	}

	public void SlowDown()
	{
		if ( resumeSpeedTween != null )
		{
			resumeSpeedTween.Kill();
		}
		// Starts after 0.2 s and lasts 0.4 s; killing the resume tween first keeps the two from
		// driving the time scale at once.
		slowDownTween = movementTween.DOTimeScale ( slowTimeScale, 0.4f ).SetDelay ( 0.2f ).Play();
	}

	public void ResumeNormalSpeed()
	{
		if ( slowDownTween != null )
		{
			slowDownTween.Kill();
		}
		resumeSpeedTween = movementTween.DOTimeScale ( 1f, 0.4f ).Play();
	}
}
