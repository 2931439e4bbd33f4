/*
 * A UI sprite that flies from a looted world object to its loot counter. UILootAnimation places it
 * over the object in screen space, sized from the object's bounds, and starts Animation. Animation
 * tweens the sprite to its target, then adds LootValue to LootCollected and destroys the sprite.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UiLoot : MonoBehaviour
{
    public Transform TweenEndTarget;
    public bool PlaySound = true;
    public int LootValue = 1;
    public float AnimationDuration = 0.5f;

    public Vector3 tweenTarget;
    public LootCollected.LootType LootType;
    public AudioControl.SoundType SoundType;

    Image flashTarget;

    public void UILootAnimation(Vector3 pos, Bounds bounds, Vector3 target, bool alternateTarget = false, int lootValue = 0)
    {
        // A value of zero keeps the inspector LootValue.
        if (lootValue != 0)
            LootValue = lootValue;

        Transform pulseTarget = null;

        gameObject.SetActive(true);
        // LootCollected supplies both the tween end point and the parent the sprite is attached
        // to.
        LootCollected.Singleton.SetTarget(LootType, out TweenEndTarget, out pulseTarget);

        transform.SetParent(pulseTarget);
        GetComponentInParent<UIAlphaAtlasFixup>().UpdateImage(GetComponent<Image>());
        GetComponent<Image>().enabled = true;
        transform.position = Camera.main.WorldToScreenPoint(pos);

        // Width and height come from the screen projections of the bounds' top-left and
        // bottom-right corners, then doubled. Corners at (100, 300) and (140, 260) give 40 by 40
        // and a size of 80 by 80.
        Vector2 bl = (Vector2)Camera.main.WorldToScreenPoint(new Vector2(bounds.min.x, bounds.max.y));
        Vector2 tr = (Vector2)Camera.main.WorldToScreenPoint(new Vector2(bounds.max.x, bounds.min.y));

        Rect rect = new Rect(Screen.width - bl.x, Screen.height - bl.y, tr.x - bl.x, bl.y - tr.y);

        GetComponent<RectTransform>().sizeDelta = new Vector2(rect.width * 2f, rect.height * 2f);
        if (alternateTarget)
            tweenTarget = target;
        else
            tweenTarget = TweenEndTarget.position;
        StartCoroutine("Animation");
    }

    IEnumerator Animation()
    {
        var time = AnimationDuration;
        // Briefcases always take AnimationDuration; other types pick a random time from 0.3 s up
        // to it.
        if (LootType != LootCollected.LootType.BRIEFCASE)
            time = Random.Range(0.3f, AnimationDuration);

        var move = transform.DOMove(tweenTarget, time, true);

        // For KEY_CARD only the move tween runs: no scale, sound, counting or destroy happens in
        // this coroutine.
        if (LootType != LootCollected.LootType.KEY_CARD)
        {
            var randomScale = Random.Range(0.1f, 0.3f);
            transform.DOScale(new Vector2(randomScale, randomScale), time);

            yield return (move.WaitForCompletion());
            if (PlaySound)
                AudioControl.Singleton.PlayOneShot(SoundType);

            LootCollected.Singleton.IncrementLootValue(LootValue, LootType);
            Destroy(this.gameObject);
        }
    }
}
