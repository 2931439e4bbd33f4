using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base of the gadget abilities. A card press sets the ability up (arms it on its gadget); the
/// player's hit event activates it, which spends tech points, starts the cooldown and marks the
/// card used. The cooldown counts down once per round and frees the card when it reaches zero.
/// </summary>
public class Ability : MonoBehaviour
{
    public TranslationManager.TranslationType AbilityTitle;
    public TranslationManager.TranslationType AbilityHelp;
    public Sprite AbilityUnlockSprite;

    public int TechPointCost;
    // Rounds the card stays used after an activation; 0 and 1 both free it at the next round.
    public int CoolDown = 0;
    // A target-selectable ability waits for the player to tap a foe; the others fire on the press.
    public bool TargetSelectable;

    [System.NonSerialized]
    public int currentCoolDownValue = 0;
    [System.NonSerialized]
    public Gadget CurrentGadget;
    [System.NonSerialized]
    public AbilityUI UIControls;

    bool coolingDown;

    public virtual bool SetUpAbility()
    {
        if (currentCoolDownValue == 0 && PlayerStateController.Player.CheckTechPoints(TechPointCost))
        {
            CurrentGadget.ActivatedAbility = this;
            if (!TargetSelectable)
            {
                PlayerStateController.Player.MovementEnded(false);
            }
            return true;
        }
        return false;
    }

    public virtual void ActivateAbility()
    {
        PlayerStateController.Player.UpdateTechpoints(TechPointCost);
        currentCoolDownValue = CoolDown;
        coolingDown = true;

        PlayerInput input = PlayerStateController.Player.GetComponent<PlayerInput>();
        if (input)
        {
            input.abilityActivatedThisTurn = this;
        }

        if (UIControls)
        {
            UIControls.ActivateAbility();
        }
    }

    public virtual void UpdateCoolDown()
    {
        if (!coolingDown)
            return;

        if (currentCoolDownValue > 0)
        {
            currentCoolDownValue--;
        }

        if (currentCoolDownValue == 0)
        {
            coolingDown = false;
            if (UIControls)
            {
                UIControls.ResetAbility();
            }
        }
        else if (UIControls && UIControls.CountDownObject)
        {
            Text countDown = UIControls.CountDownObject.GetComponentInChildren<Text>();
            if (countDown)
                countDown.text = currentCoolDownValue.ToString();
        }
    }

    public virtual void UpdateTurnBasedAbilities()
    {
    }
}
