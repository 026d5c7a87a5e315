/*
 * Keeps a pooled object still while a warning marker shows above its screen position, then drops
 * it under gravity and returns it to the pool.
 */
using UnityEngine;
using DG.Tweening;
using Pooly = Ez.Pooly.Pooly;

public class Anchor
: MonoBehaviour
{
	Rigidbody2D ownRigidbody;
	Transform ownWarning;

	private void Awake()
	{
		ownRigidbody = GetComponent < Rigidbody2D >();
		if ( ownRigidbody == null )
		{
			Debug.LogError ( "The anchor must have a Rigidbody2D attached!" );
		}
		ownRigidbody.gravityScale = 0f;
	}

	private void OnSpawned()
	{
		ownRigidbody.gravityScale = 0f;
		// ActivateAnchor is called by name, so renaming it without updating this string stops the
		// drop; the delay falls between 1.75 and 3 seconds.
		Invoke ( "ActivateAnchor", Random.Range ( 1.75f, 3f ) );
		ownWarning = Pooly.Spawn ( "Warning", new Vector3 ( 20f, 20f, 0f ), Quaternion.identity, DoozyUI.UIManager.GetMasterCanvas ( true ).transform );
		ownWarning.GetComponent < RectTransform >().anchoredPosition = new Vector2 ( Camera.main.WorldToScreenPoint ( transform.position ).x, 0f );
	}

	public void ActivateAnchor()
	{
		Pooly.Despawn ( ownWarning );
		ownRigidbody.gravityScale = 1f;
		Invoke ( "DespawnSelf", 2.5f );
	}

	private void DespawnSelf()
	{
		ownRigidbody.gravityScale = 0f;
		Pooly.Despawn ( transform );
	}
}
