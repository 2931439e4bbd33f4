/*
 * Flashes a short banner that scales in with an elastic ease over speed seconds, fades in over
 * 0.2s, then shrinks away in 0.2s. ShowYourTurn shows the given text in green, and ShowPathBlocked
 * shows translated text in red.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class YourTurn : MonoBehaviour
{
   public RectTransform ObjectTransform;
   public Text YourTurnText;

   public void ShowYourTurn (string text = "Your Turn", float speed = 2.0f)
   {
      YourTurnText.text = text;
      TranslationManager.Singleton.SetFont(YourTurnText);

      // Subtracting alpha 1 leaves fully transparent green, so the DOFade below fades it in.
      YourTurnText.color = Color.green - new Color (0, 0, 0, 1);
      ObjectTransform.transform.localScale = Vector3.zero;

      Sequence seq = DOTween.Sequence ();

      // This tween runs outside the sequence, alongside its interval of the same length. With
      // speed 2, the shrink starts as the scale-in ends at 2s and finishes at 2.2s.
      ObjectTransform.DOScale (new Vector3 (1, 1, 1), speed).SetEase (Ease.OutElastic);
      YourTurnText.DOFade (1, 0.2f);

      seq.AppendInterval (speed);

      seq.Append (ObjectTransform.DOScale (Vector3.zero, 0.2f));
   }

   public void ShowPathBlocked (TranslationManager.TranslationType text = TranslationManager.TranslationType.CANT_REACH_HERE, float speed = 2.0f)
   {
      YourTurnText.text = TranslationManager.Singleton.GetTranslatedString(text);
      TranslationManager.Singleton.SetFont(YourTurnText);

      // Same timing as ShowYourTurn; only the text source and the red colour differ.
      YourTurnText.color = Color.red - new Color (0, 0, 0, 1);
      ObjectTransform.transform.localScale = Vector3.zero;

      Sequence seq = DOTween.Sequence ();

      ObjectTransform.DOScale (new Vector3 (1, 1, 1), speed).SetEase (Ease.OutElastic);
      YourTurnText.DOFade (1, 0.2f);

      seq.AppendInterval (speed);

      seq.Append (ObjectTransform.DOScale (Vector3.zero, 0.2f));
   }
}
