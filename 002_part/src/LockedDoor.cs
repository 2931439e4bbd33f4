/*
 * Door that blocks the pathfinding node it stands on until it is opened by spending one collected
 * key card or, with TechUnlock, without one. Opening frees the node, disables the collider and
 * plays a timed run of animation and sounds, then shows the player's movement range again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LockedDoor : LootableObjectObjective {
    public Animator AnimatorController;
    public bool TechUnlock = false;

    public AudioClip Light1Sound;
    public AudioClip Light2Sound;
    public AudioClip Light3Sound;
    public AudioClip DoorOpenSound;
    public AudioClip DoorFanfareSound;

    private bool opened = false;

    public override void Start() {
        // Both the base setup and the node blocking run only while an A* graph is active.
        if (AstarPath.active) {
            base.Start();

            AstarPath.active.GetNearest(transform.position).node.Walkable = false;
        }

        ShowByDefault = true;
    }

    protected override IEnumerator LootAnimation() {
        // opened is set before the first yield, so repeated loot attempts during the sequence
        // neither spend another card nor restart it.
        if (sRenderer.color.a > 0.8f && !opened) {
            Resize = false;

            if (LockedDoorController.Singleton.CollectedCardCount > 0 || TechUnlock) {
                opened = true;
                if (!TechUnlock) {
                    LockedDoorController.Singleton.DecreaseCardCollection(transform.position);
                }

                yield return new WaitForSeconds(1f);

                AstarPath.active.GetNearest(transform.position).node.Walkable = true;

                GetComponent<BoxCollider2D>().enabled = false;
                AnimatorController.Play("Open");

                //Wait for backside to go up completely
                yield return new WaitForSeconds(0.6f);

                // Counted from the start of Open, the light sounds play at 0.6 s, about 0.767 s
                // and about 0.9 s, the door sound at about 1.2 s and the fanfare at about 1.5 s.
                AudioControl.Singleton.PlayOneShot(Light1Sound, 1f);
                yield return new WaitForSeconds(0.16666f);
                AudioControl.Singleton.PlayOneShot(Light2Sound, 1f);
                yield return new WaitForSeconds(0.13333f);
                AudioControl.Singleton.PlayOneShot(Light3Sound, 1f);

                //Wait for animation to finish and for synchronisation
                yield return new WaitForSeconds(0.3f);

                AudioControl.Singleton.PlayOneShot(DoorOpenSound, 1f);
                yield return new WaitForSeconds(0.3f);

                AudioControl.Singleton.PlayOneShot(DoorFanfareSound, 1f);
                yield return new WaitForSeconds(1f);
                
                PlayerStateController.Player.ShowMovementRange();
            } else {
                // Without a card or TechUnlock, the door stays shut and the blocked-path notice is
                // shown with the find-keycard text and the value 2f.
                PlayerStateController.Player.PlayerTurnNotifier.ShowPathBlocked(TranslationManager.TranslationType.FIND_KEYCARD, 2f);
            }
        }
    }
}
