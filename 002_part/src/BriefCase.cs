/*
 * When looted, this briefcase shows and detaches its UI image, animates it from the case's sprite
 * bounds, plays the pickup sound, stops any child particles and destroys itself one frame later.
 */
using System.Collections;
using UnityEngine;

public class BriefCase : LootableObjectObjective
{
    public UiLoot UiImage;

    Bounds spriteBounds;

    public override void Start()
    {
        base.Start();

        UiImage.gameObject.SetActive(false);
    }

    protected override IEnumerator LootAnimation()
    {
        UiImage.gameObject.SetActive(true);

        // The image is detached first because as a child it would be destroyed along with this
        // object at the end of the coroutine.
        UiImage.transform.SetParent(null);

        Sprite currentSprite = GetComponent<SpriteRenderer>().sprite;
        // Without a sprite, spriteBounds keeps its previous value, which starts as zero-size bounds at the
        // origin.
        if(currentSprite)
            spriteBounds = currentSprite.bounds;
        UiImage.UILootAnimation(transform.position, spriteBounds, Vector3.zero);

        AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.PICKUP);
        
        ParticleSystem ps = GetComponentInChildren<ParticleSystem>();
        if (ps)
        {
            ps.Stop();
        }
        yield return null;
        Destroy(gameObject);
    }
}
