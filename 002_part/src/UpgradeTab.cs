/*
 * Switches the upgrade window between tabs. OnEnable hides every listed tab's panel and sets its
 * disabled icon, then shows this panel if EnableFirst is set. EnableUpgradeTab does the same
 * hiding, plays a white flash, and shows the panel 0.375 seconds later.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class UpgradeTab : MonoBehaviour
{
    public GameObject Panel;
    public UpgradeTab[] UpgradeTabs;
    public Sprite Disabled, Enabled;
    public Image Icon;
    public bool EnableFirst;
    public WhiteFlashAnimation WhiteFlash;

    void OnEnable()
    {
        UIAlphaAtlasFixup fixup = GetComponentInParent<UIAlphaAtlasFixup>();
        foreach (var upgradeTab in UpgradeTabs)
        {
            upgradeTab.Panel.gameObject.SetActive(false);

            fixup.SetSprite(upgradeTab.Icon, upgradeTab.Disabled);
        }

        if (EnableFirst)
        {
            Panel.SetActive(true);
            fixup.SetSprite(Icon, Enabled);
        }
    }

    public void EnableUpgradeTab()
    {
        UIAlphaAtlasFixup fixup = GetComponentInParent<UIAlphaAtlasFixup>();
        foreach (var upgradeTab in UpgradeTabs)
        {
            upgradeTab.Panel.gameObject.SetActive(false);
            fixup.SetSprite(upgradeTab.Icon, upgradeTab.Disabled);

            // Tab buttons stay disabled until the delayed callback below, so no other tab can be
            // chosen before this panel appears.
            upgradeTab.GetComponent<Button>().enabled = false;
        }
        WhiteFlash.DoAnimation();
        Sequence s = DOTween.Sequence();
        s.AppendInterval(0.375f).OnComplete(() =>
        {
            Panel.SetActive(true);
            foreach (var upgradeTab in UpgradeTabs)
                upgradeTab.GetComponent<Button>().enabled = true;
        });

        // The icon switches at once, while the panel waits for the flash.
        fixup.SetSprite(Icon, Enabled);
    }
}
