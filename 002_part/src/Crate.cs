using System.Collections;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// A crate of loot. A metal crate only opens once a stink-bomb blast has cleared MetalCrate; every
/// opened crate counts toward "LootedAmount", which unlocks Alan's spy card.
/// </summary>
public class Crate : LootableObject
{
    public bool MetalCrate;

    private bool opened;

    protected override IEnumerator LootAnimation()
    {
        if (MetalCrate)
        {
            // Tapping a metal crate only rattles it.
            transform.DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), 0.3f);
            yield break;
        }
        if (opened)
            yield break;
        opened = true;

        PlayerPrefs.SetInt("LootedAmount", PlayerPrefs.GetInt("LootedAmount", 0) + 1);

        Animator anim = GetComponent<Animator>();
        if (anim)
        {
            anim.Rebind();
            anim.Play("Looted");
        }

        StartCoroutine(base.LootAnimation());

        // Alan's card is only checked when he is in the scene.
        if (SpyCardPrefab && AlanInScene())
        {
            Alan alan = new Alan();
            Spy alanSpy;
            if (alan.SpawnCard(out alanSpy))
            {
                var newPickUp = Instantiate(SpyCardPrefab, transform.position, Quaternion.identity);
                newPickUp.AssociatedSpy = alanSpy;
                newPickUp.Collect();
            }
        }
        yield return null;
    }

    bool AlanInScene()
    {
        foreach (Spy spy in FindObjectsOfType<Spy>())
        {
            if (spy.TypeOfSpy == Spy.SpyType.ALAN)
                return true;
        }
        return false;
    }
}
