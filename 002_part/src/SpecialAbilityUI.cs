/*
 * Special-ability card UI built on AbilityUI. It hides itself in stealth missions and tutorial
 * objectives, and its hint box toggles by sliding between y 0 and -600 over 0.2s. Activating the
 * ability dims the card to 0.4 alpha and shows the countdown object until ResetAbility restores
 * both. The empty SetUpUI and OnDestroy overrides mean the base versions of those do not run.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using DG.Tweening;

public class SpecialAbilityUI : AbilityUI
{
    protected override void Start()
    {
        hintBoxCanvas = HintBox.GetComponentInParent<CanvasGroup>();

        // Deactivation does not stop the rest of Start, so abilityCardImage is still assigned.
        if ( GameTurnController.Singleton.StealthMission || ObjectiveController.Singleton.CurrentObjective is TutorialObjective )
        {
            gameObject.SetActive(false);
        }

        abilityCardImage = AbilityCard.GetComponent<Image>();
    }

    public override void SetUpUI()
    {
        
    }

    protected override IEnumerator Open()
    {
        AbilityTitle.text = AbilityTitleText;
        AbilityHelp.text = AbilityHelpText;

        HintBox.DOAnchorPos(new Vector2(HintBox.anchoredPosition.x, 0), 0.2f);

        hintBoxCanvas.blocksRaycasts = true;

        yield return new WaitForSeconds(0.2f);
    }

    /// <summary>
    /// open drives the toggle. ActivateAbility also sets it, so the next help press after
    /// activation slides the hint box down.
    /// </summary>
    public override void OnHelpPressed()
    {
        if (!open)
        {
            hintBoxOpen = true;

            StartCoroutine("Open");
           
            open = true;
        }
        else
        {
            HintBox.DOAnchorPos(new Vector2(HintBox.anchoredPosition.x, -600), 0.2f);
            
            hintBoxCanvas.blocksRaycasts = false;
            open = false;
            hintBoxOpen = false;
        }
    }

    public override void ActivateAbility ()
    {
        UIAlphaAtlasFixup fixup = GetComponentInParent<UIAlphaAtlasFixup>();

        CountDownObject.SetActive(true);

        CountDownObject.GetComponentInChildren<Text>().DOFade(1, 0);
        // Fading to 0.4 over 0.3s marks the card as used; ResetAbility fades it back to 1.
        AbilityCard.GetComponent<Image>().DOFade(0.4f, 0.3f);

        open = true;
        Used = true;
    }

    public override void CloseHintBox ()
    {
        HintBox.DOAnchorPos(new Vector2(HintBox.anchoredPosition.x, -600), 0.2f);
        hintBoxCanvas.blocksRaycasts = false;

        hintBoxOpen = false;
    }

    public override void ResetAbility()
    {
        CountDownObject.SetActive(false);
        AbilityCard.GetComponent<Image>().DOFade(1, 0.3f);
        Used = false;

        // Punches with a 1.05 scale vector once over 1s to draw attention to the ready card.
        AbilityCard.DOPunchScale(new Vector3(1.05f, 1.05f, 1.05f), 1.0f, 1, 1);
    }

    protected override void OnDestroy ()
    {
        
    }
}
