/*
 * Moves a pooled background fish horizontally to the mirror of its spawn x and despawns it on
 * arrival. Each spawn picks a random color, sprite, scale and speed, and despawning kills the
 * movement tween so a recycled fish does not keep an old one running.
 */
using DG.Tweening;
using UnityEngine;
using Ez.Pooly;

public class BackgroundFish : MonoBehaviour
{
    #region Public properties
    public SpriteRenderer fish;

    [Space(20)]
    public Color[] colors;
    public Sprite[] sprites;

    [Space(20)]
    public float minScale = 0.05f;
    public float maxScale = 0.1f;

    [Space(20)]
    public float minMoveSpeed = 0.3f;
    public float maxMoveSpeed = 0.9f;

    [Space(20)]
    public float lifetime = 4f;

    #endregion

    #region Private properties
    private Tween movementTween;
    private Vector3 movementDestination;
    private float moveSpeed = 2f;
    private float randomScale = 0.1f;
    #endregion
	
	#region Pooly events
	private void OnSpawned()
    {
        StartMoving();
    }

    private void OnDespawned()
    {
        if (movementTween != null)
        {
            movementTween.Kill();
        }
    }
	#endregion
	
	#region Movement
    public Vector3 GetMovementDestination ()
    {
        return new Vector3(-1f * transform.position.x, transform.position.y, 0);
    }

    private float Direction
    {
        // Example: spawned at x = -5 the destination is 5, so Direction is -1 and the sprite's x
        // scale is negated to face the travel direction.
        get { return transform.position.x < movementDestination.x ? -1 : 1; }
    }

    private void StartMoving()
    {
        movementDestination = GetMovementDestination();

        fish.color = colors[Random.Range(0, colors.Length)];
        fish.sprite = sprites[Random.Range(0, sprites.Length)];

        randomScale = Random.Range(minScale, maxScale);
        fish.transform.localScale = new Vector3(Direction * randomScale, randomScale, 1);

        moveSpeed = Random.Range(minMoveSpeed, maxMoveSpeed);

        // SetSpeedBased makes moveSpeed units per second rather than a duration, and the true
        // passed to SetUpdate makes the tween ignore Time.timeScale.
        movementTween = transform
            .DOMoveX(movementDestination.x, moveSpeed)
            .SetUpdate(UpdateType.Late, true)
            .SetSpeedBased()
            .OnComplete(() => Pooly.Despawn(transform))
            .Play();
    }

	#endregion
}
