/*
 * Reveals the linked room the first time a non-trigger collider on the Player layer that carries a
 * CharacterStateController enters this trigger.
 */
using UnityEngine;

public class DoorTrigger : MonoBehaviour
{
    public TaggedDungeonPiece roomToReveal;

    void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.isTrigger || collider.gameObject.layer != LayerMask.NameToLayer("Player") || collider.GetComponent<CharacterStateController>() == null)
        {
            return;
        }
        if(roomToReveal != null && !roomToReveal.revealed)
        {
            roomToReveal.Reveal(true);
        }
    }

}
