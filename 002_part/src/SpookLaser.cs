/*
 * Frightens and damages the player's current target, then shows a phantom sprite above the player
 * that punches in scale and fades away. Unlike the other abilities here, SetUpAbility does not end
 * the player's movement.
 */
using UnityEngine;
using DG.Tweening;

public class SpookLaser : Ability
{
    public int Damage;
    public SpriteRenderer Phantom;

    public override bool SetUpAbility()
    {
        if (currentCoolDownValue == 0 && PlayerStateController.Player.CheckTechPoints(TechPointCost))
        {
            CurrentGadget.ActivatedAbility = this;
            return true;
        }
        return false;
    }

    public override void ActivateAbility()
    {
        EnemyStateController e = (EnemyStateController)PlayerStateController.Player.targetFoe;
        // With no target selected, only the sound and the phantom play.
        if (e)
        {
            e.AddStatusEffectSingle(EnemyStatusEffects.StatusType.FEAR);
            e.TakeDamage(null, Damage);
        }

        PlayerStateController.Player.PlayerSoundCont.PlayCombatAbility();

        Phantom.transform.SetParent(PlayerStateController.Player.transform);
        Phantom.transform.transform.localPosition = new Vector3(0, 1.5f, 0);
        // The character's scale is copied with its sign, so a flipped character flips the phantom
        // too.
        Phantom.transform.localScale = PlayerStateController.Player.CurrentCharacter.transform.localScale;
        Phantom.DOFade(1, 0);
        Phantom.transform.DOPunchScale(new Vector3(1.5f, 1.5f, 1.5f), 0.4f, 10, 1);

        Sequence s = DOTween.Sequence();
        // The phantom stays visible for 1.5 seconds, then fades over 0.3 seconds.
        s.AppendInterval(1.5f);
        s.Append(Phantom.DOFade(0, 0.3f));

        CurrentGadget.ActivatedAbility = null;
        base.ActivateAbility();
    }
}
