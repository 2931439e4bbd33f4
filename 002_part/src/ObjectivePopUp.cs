/*
 * Shows the current objective's intro pop-up and the later progress notices with DOTween.
 * SetupPopUp reads the objective from ObjectiveController, fills in text and icons, plays the
 * centre pop-up that shrinks into the corner and opens the mission text, and schedules that text
 * to close. ShowNumberLeftPopUp and ShowDeliverIntelPopUp reuse one left pop-up. Both do nothing
 * until SetupPopUp has stored the objective, which is also where alphaFixup is cached. OnEnable
 * records the left pop-up's resting positions, and each notice restores them before it animates.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ObjectivePopUp : MonoBehaviour
{
   public RectTransform CornerPopUp;
   public RectTransform Popup;

   public CanvasGroup Group;

   public Text ObjectiveDesc;
   public Text NumberToCollect;
   public Image Icon;
   public MissionText MissionTextObject;

   public RectTransform LeftPopUp;
   public Image LeftIcon;
   public Text LeftText;

   /// <summary>
   /// Resetting to these positions stops the upward bob and the icon's flight to the corner from
   /// adding up over repeated notices.
   /// </summary>
   Vector2 leftStart;
   Vector2 leftIconStart;

   Objective objective;

   UIAlphaAtlasFixup alphaFixup;

   private void OnEnable ()
   {
      leftStart = LeftPopUp.anchoredPosition;
      leftIconStart = LeftIcon.rectTransform.anchoredPosition;
   }

   public void SetupPopUp ()
   {
      objective = ObjectiveController.Singleton.CurrentObjective;

      ObjectiveDesc.text = TranslationManager.Singleton.GetTranslatedString (objective.ObjectiveTextTranslationType);

      if (objective == TutorialManager.Singleton.TutorialObjective)
      {
      }

      NumberToCollect.text = objective.NumberToCollect.ToString ();

      alphaFixup = GetComponentInParent<UIAlphaAtlasFixup> ();

      alphaFixup.SetSprite (Icon, objective.ObjectiveIcon);
      alphaFixup.SetSprite (LeftIcon, objective.ObjectiveIcon);

      gameObject.SetActive (true);

      // The fade after the first interval has zero duration, so the pop-up appears all at once
      // after one second.
      Group.alpha = 0;

      Sequence seq = DOTween.Sequence ();
      seq.AppendInterval (1.0f);
      seq.Append (Group.DOFade (1, 0));

      seq.Append (Popup.DOPunchScale (new Vector3 (0.4f, 0.4f, 0.4f), 0.5f, 1, 1));

      // Timeline from the call: 1s wait, instant show, 0.5s punch, 1.3s hold, then a 0.4s move to
      // the corner while scaling to zero over 1s. The mission text therefore opens about 3.8s in.
      seq.AppendInterval (1.3f).OnComplete (() =>
      {
         Popup.transform.DOMove (CornerPopUp.position, 0.4f);
         Popup.DOScale (Vector3.zero, 1).OnComplete (() => {
            MissionTextObject.ForceOpen ();
         });
      });

      // This sequence runs alongside the first, so ForceClose fires 7s after the call, about 3.2s
      // after ForceOpen.
      Sequence missionTextOpenClose = DOTween.Sequence ();
      missionTextOpenClose.AppendInterval (7.0f);
      missionTextOpenClose.OnComplete (() => MissionTextObject.ForceClose ());
   }

   public void ShowNumberLeftPopUp (int numLeft, int numTotal)
   {
      if (objective != null)
      {
         // For example, 3 left of 5 shows "3/5".
         LeftText.text = numLeft.ToString () + "/" + numTotal.ToString ();

         LeftPopUp.gameObject.SetActive (true);
         LeftPopUp.transform.localScale = Vector3.zero;

         // The sequence below is targeted at LeftPopUp, so this also kills a previous notice's
         // sequence and looping bob. Killing the canvas and icon tweens too stops leftover fades
         // and moves from fighting the new ones.
         LeftPopUp.DOKill ();

         LeftPopUp.anchoredPosition = leftStart;

         CanvasGroup canvas = LeftPopUp.GetComponent<CanvasGroup> ();

         canvas.DOKill ();

         LeftIcon.transform.DOKill ();
         LeftIcon.rectTransform.anchoredPosition = leftIconStart;

         Vector3 punch = LeftPopUp.anchoredPosition;
         punch.y += 100;
         // Bobs 100 units up and back every 0.5s with no end; only the next DOKill on LeftPopUp
         // stops it.
         LeftPopUp.DOAnchorPos (punch, 0.5f).SetLoops (-1, LoopType.Yoyo);

         Sequence seq = DOTween.Sequence ().SetTarget (LeftPopUp);
         seq.AppendInterval (1.0f);
         seq.Append (canvas.DOFade (1, 0.2f));
         seq.Append (LeftPopUp.DOScale (Vector3.one, 0.4f));
         seq.AppendInterval (0.4f);

         // At 1s the panel fades in over 0.2s and scales up over 0.4s, then holds 1.9s. At 3.5s
         // the icon flies to the corner while the panel fades out over 1s, staying active at scale
         // one.
         seq.AppendInterval (1.5f).OnComplete (() =>
         {
            LeftIcon.transform.DOKill ();
            LeftIcon.transform.DOMove (CornerPopUp.transform.position, 1.0f);
            canvas.DOFade (0, 1.0f);
         });
      }
   }

   public void ShowDeliverIntelPopUp ()
   {
      if (objective != null)
      {
         alphaFixup.SetSprite (LeftIcon, objective.SecondObjectiveIcon);

         // The check reads the controller's current objective, not the stored one.
         if (ObjectiveController.Singleton.CurrentObjective is FindAndDeliverTimedObjective)
         {
            LeftText.text = TranslationManager.Singleton.GetTranslatedString (TranslationManager.TranslationType.DELIVER_DATA);
         }
         else
         {
            LeftText.text = TranslationManager.Singleton.GetTranslatedString (TranslationManager.TranslationType.DELIVER_INTEL);
         }

         LeftPopUp.gameObject.SetActive (true);
         LeftPopUp.transform.localScale = Vector3.zero;

         LeftPopUp.DOKill ();

         LeftPopUp.anchoredPosition = leftStart;

         CanvasGroup canvas = LeftPopUp.GetComponent<CanvasGroup> ();

         canvas.DOKill ();

         LeftIcon.transform.DOKill ();
         LeftIcon.rectTransform.anchoredPosition = leftIconStart;

         Vector3 punch = LeftPopUp.anchoredPosition;
         punch.y += 100;
         LeftPopUp.DOAnchorPos (punch, 0.5f).SetLoops (-1, LoopType.Yoyo);

         Sequence seq = DOTween.Sequence ().SetTarget (LeftPopUp);
         // Same animation as the count notice, except it appears after 0.25s instead of 1s.
         seq.AppendInterval (0.25f);
         seq.Append (canvas.DOFade (1, 0.2f));
         seq.Append (LeftPopUp.DOScale (Vector3.one, 0.4f));
         seq.AppendInterval (0.4f);

         seq.AppendInterval (1.5f).OnComplete (() =>
         {
            LeftIcon.transform.DOKill ();
            LeftIcon.transform.DOMove (CornerPopUp.transform.position, 1.0f);
            canvas.DOFade (0, 1.0f);
         });
      }
   }
}
