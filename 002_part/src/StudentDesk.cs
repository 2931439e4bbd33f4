/*
 * A lootable desk that may be a locked safe. A safe cannot be stood on, and looting it only shows
 * a message to use the tech watch. An ordinary desk plays its looted animation and a timed sound
 * sequence, greys out, then runs the base loot animation. It may also count a safe and drop a spy
 * card.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;

public class StudentDesk : LootableObject
{
    public Color GreyedOut;
    /// <summary>
    /// When true, the desk blocks movement and cannot be looted.
    /// </summary>
    public bool Safe;
    /// <summary>
    /// Enables the safe counter and the card drop after looting.
    /// </summary>
    public bool CheckForCard;
    public float LootDelay;
    public AudioClip Light1Sound;
    public AudioClip Light2Sound;
    public AudioClip Light3Sound;
    public AudioClip DoorOpenSound;
    public AudioClip DoorFanfareSound;

    public override bool PlayerCanStopOn()
    {
        if (Safe)
        {
            return (false);
        }

        return (true);
    }

    protected override IEnumerator LootAnimation()
    {
        if (!Safe)
        {
            var anim = GetComponent<Animator>();
            // Rebind resets the Animator before Looted is played, so the animation starts from its
            // default state.
            anim.Rebind();
            anim.Play("Looted");
            // Sounds run in parallel. The colour fade starts 0.5 s in and lasts 1 s, and the base
            // loot animation starts LootDelay seconds later as its own coroutine, so the card
            // logic below does not wait for it.
            StartCoroutine("SafeSounds");
            yield return (new WaitForSeconds(0.5f));
            GetComponent<SpriteRenderer>().DOColor(GreyedOut, 1f);
            yield return (new WaitForSeconds(LootDelay));
            StartCoroutine(base.LootAnimation());
            if (CheckForCard)
            {
                // NumberSafesCollected is set to 1 on the first counted safe and increases by one
                // after that.
                if (PlayerPrefs.HasKey("NumberSafesCollected"))
                {
                    PlayerPrefs.SetInt("NumberSafesCollected", PlayerPrefs.GetInt("NumberSafesCollected") + 1);
                }
                else
                {
                    PlayerPrefs.SetInt("NumberSafesCollected", 1);
                }

                Carrie carrie = new Carrie();
                Spy carrieSpy;
                // A card pickup is created and collected at once, but only when SpawnCard reports
                // a spy for it.
                if (carrie.SpawnCard(out carrieSpy))
                {
                    var newPickUp = Instantiate(SpyCardPrefab, transform.position, Quaternion.identity);
                    newPickUp.AssociatedSpy = carrieSpy;
                    newPickUp.Collect();
                }
            }
        }
        else
        {
            //show popup tell player to use the tech watch to open it
            PlayerStateController.Player.PlayerTurnNotifier.ShowPathBlocked(TranslationManager.TranslationType.UNLOCK_WITH_TECH_WATCH, 2f);
        }
    }

    /// <summary>
    /// Plays five clips at about 0.1, 0.27, 0.4, 0.7 and 1.0 s after the sequence starts.
    /// </summary>
    private IEnumerator SafeSounds()
    {
        yield return (new WaitForSeconds(0.1f));
        AudioControl.Singleton.PlayOneShot(Light1Sound, 1f);
        yield return (new WaitForSeconds(0.16666f));
        AudioControl.Singleton.PlayOneShot(Light2Sound, 1f);
        yield return (new WaitForSeconds(0.13333f));
        AudioControl.Singleton.PlayOneShot(Light3Sound, 1f);
        yield return (new WaitForSeconds(0.3f));
        AudioControl.Singleton.PlayOneShot(DoorOpenSound, 1f);
        yield return (new WaitForSeconds(0.3f));
        AudioControl.Singleton.PlayOneShot(DoorFanfareSound, 1f);
    }
}
