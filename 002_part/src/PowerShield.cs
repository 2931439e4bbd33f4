/*
 * Gives the player a temporary defence boost with shield visuals that lasts a set number of turns.
 * SetUpAbility checks cooldown and tech points, sets itself as CurrentGadget's activated ability
 * and ends movement. ActivateAbility then raises defence and starts the effects. Each
 * UpdateTurnBasedAbilities call counts a turn and removes the boost once ActiveTurnCount is
 * reached.
 */
using UnityEngine;
using DG.Tweening;

public class PowerShield : Ability
{
    public ParticleSystem ShieldEffect;
    public ParticleSystem GroundEffect;
    public SpriteRenderer Shield;

    int currentTurnCount = 0;
	public int ActiveTurnCount = 2;
	/// <summary>
	/// Holds -1 while inactive; otherwise holds the exact amount that was added, so the same amount
	/// is subtracted on expiry.
	/// </summary>
	int defenceIncrement = -1;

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
		//if ability not activated at this point
		if (defenceIncrement == -1)
        {
            PlayerStateController.Player.PlayerSoundCont.PlaySpyGadgetAbility(PlayerSound.SpyGadgetSound.POWER_SHIELD);
            ShieldEffect.transform.SetParent(PlayerStateController.Player.transform);
			ShieldEffect.transform.localPosition = new Vector2(0, 0.5f);
			ShieldEffect.Play();

			Shield.transform.SetParent(PlayerStateController.Player.transform);
			Shield.gameObject.SetActive(true);
			Shield.transform.localPosition = new Vector2(0, 0.3f);
			Shield.transform.localScale = Vector3.zero;
			// Once the pop-in finishes, endless yoyo loops pulse alpha and scale until they are
			// killed on expiry.
			Shield.transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBounce).OnComplete(delegate() {
                Shield.DOFade(0.3f, 0.4f).SetLoops(-1, LoopType.Yoyo);
				Shield.transform.DOScale(new Vector3(1.2f, 1.2f, 1.2f), 0.4f).SetLoops(-1, LoopType.Yoyo);
			});

            GroundEffect.transform.SetParent(PlayerStateController.Player.transform);
            GroundEffect.transform.localPosition = new Vector2(0, -0.25f);
			GroundEffect.Play();

            PlayerStateController.Player.Shielded = true;
            int startDef = PlayerStateController.Player.Stats[0].Defense;
            // This is 40% of current defence, truncated, so a defence of 25 gives 10.
            defenceIncrement = (int)(startDef * 0.4f);
            PlayerStateController.Player.Stats[0].Defense += defenceIncrement;
			currentTurnCount = 0;
            base.ActivateAbility();
        }
    }

    public override void UpdateTurnBasedAbilities()
    {
        base.UpdateTurnBasedAbilities();
        // Activation resets the count to 0, so with ActiveTurnCount 2 the boost ends on the second
        // call after activation.
        currentTurnCount++;
        CurrentGadget.ActivatedAbility = null;

        if(defenceIncrement > -1 && currentTurnCount == ActiveTurnCount)
        {
            ShieldEffect.Stop();

            // The endless loops must be killed first, or they would keep running against the
            // fade-out.
            Shield.DOKill();
            Shield.transform.DOKill();
			Shield.DOFade(0, 0.2f).OnComplete(delegate() {
                // Alpha is restored instantly after hiding, so the next activation starts opaque.
                Shield.DOFade(1, 0);
                Shield.gameObject.SetActive(false);
			});


            PlayerStateController.Player.Shielded = false;
            PlayerStateController.Player.Stats[0].Defense -= defenceIncrement;
            defenceIncrement = -1;
        }
    }

}
