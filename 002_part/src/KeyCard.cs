/*
 * Collectible key card that shows a random sprite and, when looted once, hides itself in the
 * world, flies its UI image onto the on-screen card stack and registers with
 * LockedDoorController.Singleton. Destroying the card also destroys its UI image.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SocialPlatforms.Impl;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class KeyCard : LootableObjectObjective {
    public bool Collected = false;
    public Sprite[] Sprites;
    public UiLoot   UiImage;

    private SpriteRenderer sprite;
    public override void Start() {
        base.Start();

        sprite = GetComponent<SpriteRenderer>();
        // Random.Range with int arguments excludes the upper bound, so any index from 0 to
        // Sprites.Length - 1 can be chosen.
        sprite.sprite = Sprites[Random.Range(0, Sprites.Length)];
        ShowByDefault = true;
    }

    protected override IEnumerator LootAnimation() {
        // Collected stops a second loot from adding the same card to the collection again.
        if (!Collected) {
            sprite.enabled = false;
            Collected = true;

            //Move the collected card until it has reached the end of the stack of collected card
            if (LockedDoorController.Singleton.CollectedCard.Count > 0) {
                // This is read before IncreaseCardCollection(this) below, so the last entry is the
                // previously collected card; the target sits half this image's height below it.
                int length = LockedDoorController.Singleton.CollectedCard.Count;
                Vector3 target = LockedDoorController.Singleton.CollectedCard[length - 1].UiImage.transform.position;
                target.y -= UiImage.GetComponent<RectTransform>().sizeDelta.y * 0.5f;

                UiImage.UILootAnimation(transform.position, GetComponent<SpriteRenderer>().sprite.bounds, target, true);
            } else {
                UiImage.UILootAnimation(transform.position, GetComponent<SpriteRenderer>().sprite.bounds, Vector3.zero, false);
            }

            LockedDoorController.Singleton.DropDownBacking();
            LockedDoorController.Singleton.IncreaseCardCollection(this);

            AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.PICKUP);
            UiImage.GetComponentInParent<UIAlphaAtlasFixup>().
                SetSprite(UiImage.GetComponent<Image>(), sprite.sprite);
        }

        yield return null;
    }

    private void OnDestroy() {
        if (UiImage) {
            Destroy(UiImage.gameObject);
        }
    }
}
