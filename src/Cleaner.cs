/*
 * Despawns pooled objects that enter its 2D trigger, chosen by tag: a socket also asks the
 * gameplay manager to spawn the next socket, and EnemyWithParent despawns the parent transform.
 */
using UnityEngine;
using Ez.Pooly;

public class Cleaner : MonoBehaviour
{
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.tag.Equals("Socket"))
        {
            Pooly.Despawn(collision.transform);
            QuickEngine.Common.Singleton<GameManager>.Instance.gameplayManager.SpawnNextSocketOnCleanup();
        }
        else if (collision.tag.Equals("Enemy"))
        {
            Pooly.Despawn(collision.transform);
        }
        else if (collision.tag.Equals("EnemyWithParent"))
        {
            Pooly.Despawn(collision.transform.parent);
        }
    }
}
