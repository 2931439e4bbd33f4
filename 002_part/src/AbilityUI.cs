using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using DG.Tweening;

/// <summary>
/// An ability card in the combat UI. Pressing a free card sets its ability up; the help press
/// raises the card and slides the hint box in. A used card is dimmed with its cooldown shown
/// until the ability frees it again.
/// </summary>
public class AbilityUI : MonoBehaviour
{
    // How far a raised card stands above NormalCardHeight.
    public const float RaisedCardOffset = 50f;

    public bool open;
    public bool Used;

    public RectTransform AbilityCard;
    public float NormalCardHeight;
    public RectTransform HintBox;
    public Text AbilityTitle;
    public Text AbilityHelp;
    public string AbilityTitleText;
    public string AbilityHelpText;
    public GameObject CountDownObject;
    public Image CardHolder;
    public Sprite CardHolderPlain;

    [System.NonSerialized]
    public Ability CurrentAbility;

    protected CanvasGroup hintBoxCanvas;
    protected Image abilityCardImage;
    protected bool hintBoxOpen;

    protected virtual void Start()
    {
        hintBoxCanvas = HintBox.GetComponentInParent<CanvasGroup>();
        abilityCardImage = AbilityCard.GetComponent<Image>();

        if (CountDownObject && !Used)
        {
            CountDownObject.SetActive(false);
        }
    }

    /// <summary>
    /// Fills the card from CurrentAbility: title and help texts, card art and the tech point cost
    /// on the card holder.
    /// </summary>
    public virtual void SetUpUI()
    {
        if (CurrentAbility == null)
            return;

        if (TranslationManager.Singleton)
        {
            AbilityTitleText = TranslationManager.Singleton.GetTranslatedString(CurrentAbility.AbilityTitle, AbilityTitle);
            AbilityHelpText = TranslationManager.Singleton.GetTranslatedString(CurrentAbility.AbilityHelp, AbilityHelp);
        }

        Image cardImage = AbilityCard.GetComponent<Image>();
        if (cardImage && CurrentAbility.AbilityUnlockSprite)
        {
            cardImage.sprite = CurrentAbility.AbilityUnlockSprite;
        }

        if (CardHolder)
        {
            Text cost = CardHolder.GetComponentInChildren<Text>();
            if (cost)
            {
                cost.enabled = true;
                cost.text = CurrentAbility.TechPointCost.ToString();
            }
        }

        Used = false;
        open = false;
    }

    /// <summary>
    /// The card's press: a free card sets its ability up during the player's turn.
    /// </summary>
    public virtual void OnCardPressed()
    {
        if (Used || CurrentAbility == null || PauseMenu.Paused || !PlayerStateController.Player)
            return;

        PlayerInput input = PlayerStateController.Player.GetComponent<PlayerInput>();
        if (input && !input.IsTurnActive)
            return;

        if (input)
        {
            input.abilitySelectedThisTurn = CurrentAbility;
        }

        if (CurrentAbility.SetUpAbility() && hintBoxOpen)
        {
            CloseHintBox();
        }
    }

    protected virtual IEnumerator Open()
    {
        AbilityTitle.text = AbilityTitleText;
        AbilityHelp.text = AbilityHelpText;

        AbilityCard.DOAnchorPos(new Vector2(AbilityCard.anchoredPosition.x, NormalCardHeight + RaisedCardOffset), 0.2f);
        HintBox.DOAnchorPos(new Vector2(HintBox.anchoredPosition.x, 0), 0.2f);

        hintBoxCanvas.blocksRaycasts = true;

        yield return new WaitForSeconds(0.2f);
    }

    public virtual void OnHelpPressed()
    {
        if (!open)
        {
            hintBoxOpen = true;

            StartCoroutine("Open");

            open = true;
        }
        else
        {
            AbilityCard.DOAnchorPos(new Vector2(AbilityCard.anchoredPosition.x, NormalCardHeight), 0.2f);
            CloseHintBox();
            open = false;
        }
    }

    public virtual void ActivateAbility()
    {
        int coolDown = CurrentAbility ? CurrentAbility.currentCoolDownValue : 0;

        CountDownObject.SetActive(coolDown > 0);
        Text countDown = CountDownObject.GetComponentInChildren<Text>();
        if (countDown)
        {
            countDown.text = coolDown.ToString();
            countDown.DOFade(1, 0);
        }

        // Dims the card to show it has been used.
        AbilityCard.GetComponent<Image>().DOFade(0.4f, 0.3f);

        if (open)
        {
            AbilityCard.DOAnchorPos(new Vector2(AbilityCard.anchoredPosition.x, NormalCardHeight), 0.2f);
            open = false;
        }
        if (hintBoxOpen)
        {
            CloseHintBox();
        }

        Used = true;
    }

    public virtual void CloseHintBox()
    {
        HintBox.DOAnchorPos(new Vector2(HintBox.anchoredPosition.x, -600), 0.2f);
        if (hintBoxCanvas)
        {
            hintBoxCanvas.blocksRaycasts = false;
        }

        hintBoxOpen = false;
    }

    public virtual void ResetAbility()
    {
        CountDownObject.SetActive(false);

        Image cardImage = AbilityCard.GetComponent<Image>();
        cardImage.DOKill();
        cardImage.DOFade(1, 0.3f);

        Used = false;
    }

    protected virtual void OnDestroy()
    {
        if (AbilityCard)
        {
            AbilityCard.DOKill();
        }
    }
}
