using System.Collections;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// A dropped coin: it hops out, then its UiImage flies to the HUD counter, which credits the value
/// to LootCollected on arrival.
/// </summary>
public class Collectable : MonoBehaviour
{
    public UiLoot UiImage;
    public float HopTime = 0.3f;

    public void InIt(int value)
    {
        StartCoroutine(Fly(value));
    }

    protected virtual LootCollected.LootType GetLootType()
    {
        return LootCollected.LootType.COIN;
    }

    IEnumerator Fly(int value)
    {
        Vector3 hop = transform.position + new Vector3(Random.Range(-0.5f, 0.5f), Random.Range(0.2f, 0.6f), 0f);
        transform.DOMove(hop, HopTime);
        yield return new WaitForSeconds(HopTime);

        SpriteRenderer sr = GetComponent<SpriteRenderer>();
        Bounds b = new Bounds(transform.position, Vector3.one * 0.5f);
        if (sr && sr.sprite)
            b = sr.sprite.bounds;

        UiImage.LootType = GetLootType();
        // UILootAnimation moves the icon to the HUD, so it outlives this object.
        UiImage.UILootAnimation(transform.position, b, Vector3.zero, false, value);
        Destroy(gameObject);
    }
}
