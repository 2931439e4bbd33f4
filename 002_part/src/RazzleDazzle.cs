/*
 * Flashes a screen overlay and applies BLIND through EnemyStateController, using TileRange and
 * Damage. Start moves the overlay onto the main canvas, and SetUpAbility checks cooldown and tech
 * points before ActivateAbility runs.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class RazzleDazzle : Ability
{
    public int Damage;

    public CanvasGroup ScreenFlash;
    public float FlashSpeed = 0.2f;
    public int TileRange = 3;

    private void Start()
    {
        // If several canvases carry the MainCanvas tag, the last one found is used.
        // SetAsFirstSibling places the flash first among that canvas's children, so it draws
        // beneath the rest of the UI.
        Canvas[] canvases = FindObjectsOfType<Canvas>();
        Canvas mainCanvas = null;
        foreach (Canvas c in canvases)
        {
            if (c.tag == "MainCanvas")
            {
                mainCanvas = c;
            }
        }
        ScreenFlash.transform.SetParent(mainCanvas.transform);
        ScreenFlash.transform.SetAsFirstSibling();

    }

    public override bool SetUpAbility()
    {
        if (currentCoolDownValue == 0 && PlayerStateController.Player.CheckTechPoints(TechPointCost))
        {
            CurrentGadget.ActivatedAbility = this;
            PlayerStateController.Player.MovementEnded(false);
            return true;
        }
        return false;
    }

    public override void ActivateAbility()
    {
        ScreenFlash.DOFade(1, FlashSpeed);
        PlayerStateController.Player.PlayerSoundCont.PlayCombatAbility();

        // The sequence starts alongside the fade-in, so its interval lets the fade-in finish
        // before the fade-out begins. With the default 0.2, the flash lasts 0.4 seconds.
        Sequence s = DOTween.Sequence();
        s.AppendInterval(FlashSpeed);
        s.Append(ScreenFlash.DOFade(0, FlashSpeed));



        EnemyStateController.AddStatusEffectSurrounding(TileRange, EnemyStatusEffects.StatusType.BLIND, Damage);

        CurrentGadget.ActivatedAbility = null;
        base.ActivateAbility();
    }

}
