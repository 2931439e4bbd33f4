/*
 * Shows a pop-up describing one ability of a gadget. SetCurrentGadget must be called before
 * OpenWindow, which picks the ability and activates the object; OnEnable then fades in and fills
 * title, description and icon from that ability. CloseWindow fades out before deactivating, while
 * Update keeps spinning the shine.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

public class AbilityInfoPopUp : MonoBehaviour
{
    [Serializable]
    public struct InfoPanel
    {
        public Text Title;

        public Text Description;

        public Image Icon;
    }

    public InfoPanel Info;

    public Transform Shine;

    public CanvasGroup MainGroup;

    private Gadget currentGadget;

    private Ability currentAbility;

    public void OnEnable()
    {
        // Resetting alpha first makes every opening fade in from invisible.
        this.MainGroup.alpha = 0f;
        this.MainGroup.DOFade(1f, 0.5f);
        this.Info.Title.text = TranslationManager.Singleton.GetTranslatedString(this.currentAbility.AbilityTitle, this.Info.Title, true, -1);
        this.Info.Description.text = TranslationManager.Singleton.GetTranslatedString(this.currentAbility.AbilityHelp, this.Info.Description, false, -1);
        this.Info.Icon.GetComponentInParent<UIAlphaAtlasFixup>().SetSprite(this.Info.Icon, this.currentAbility.AbilityUnlockSprite);
    }

    public void SetCurrentGadget(Gadget g)
    {
        this.currentGadget = g;
    }

    public void OpenWindow(int index)
    {
        // Indices below 3 read the Abilities array; any index of 3 or more, e.g. 3 or 7, selects
        // the special ability.
        if (index < 3)
        {
            this.currentAbility = this.currentGadget.Abilities[index];
        }
        else
        {
            this.currentAbility = this.currentGadget.SpecialAbilityPrefab;
        }
        base.gameObject.SetActive(true);
    }

    public void CloseWindow()
    {
        // The object is deactivated only after the half-second fade completes.
        this.MainGroup.DOFade(0f, 0.5f).OnComplete(delegate
        {
            base.gameObject.SetActive(false);
        });
    }

    private void Update()
    {
        // Turns 20 degrees per second around z; at 60 fps each frame adds about 0.33 degrees.
        this.Shine.localRotation = Quaternion.Euler(new Vector3(0f, 0f, this.Shine.localRotation.eulerAngles.z + 20f * Time.deltaTime));
    }
}
