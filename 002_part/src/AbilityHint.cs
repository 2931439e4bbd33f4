/*
 * Clicking this element slides each open, non-special ability card back to its normal height and
 * then closes the hint box through the first card.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AbilityHint : MonoBehaviour, IPointerClickHandler
{
    public AbilityUI[] AbilityCards;
    public void OnPointerClick(PointerEventData eventData)
    {
        foreach (AbilityUI a in AbilityCards)
        {
            if (a.open && !(a is SpecialAbilityUI))
            {
                a.AbilityCard.DOAnchorPos(new Vector2(a.AbilityCard.anchoredPosition.x, a.NormalCardHeight), 0.2f);
                a.open = false;
            }
        }
        // The array needs at least one element, or this index throws.
        AbilityCards[0].CloseHintBox();
    }
}
