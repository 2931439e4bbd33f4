/*
 * Toggles an objective panel open and shut. Each press, ForceOpen or ForceClose stops one named
 * coroutine and starts the other, so opening and closing never run together. Opening fetches the
 * translated objective text, sizes the backing to it, slides the tab and optional timer down, then
 * fades the text in. Closing reverses these steps. Start must run first to record the tab and
 * timer rest positions.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using System.Collections;

public class MissionText : MonoBehaviour, IPointerDownHandler 
{
	public RectTransform Backing;
	public Text ObjectiveText;
	public Image Tab;
	public Sprite TabOpen;
	public Sprite TabClose;
	public Text Timer;
	public float OpenHeight = 180f;
	public float Padding = 30f;
	
	private Vector2 timerPosStart;
	
	private Vector3 startPos;
	
	void Start()
	{
		startPos = Tab.rectTransform.anchoredPosition;
		if (Timer)
		{
			timerPosStart = Timer.rectTransform.anchoredPosition;
		}
	}

	public void OnPointerDown(PointerEventData eventData)
	{		
		// The open state is read from the backing height, so a panel caught mid-animation counts
		// as closed and a press opens it.
		if (Backing.sizeDelta.y != OpenHeight)
		{
			StopCoroutine("ReSizeDown");
			StartCoroutine("ReSizeUp");
		}
		else
		{
			StopCoroutine("ReSizeUp");
			StartCoroutine("ReSizeDown");
		}
	}
	
	IEnumerator ReSizeUp()
	{
		ObjectiveText.text = TranslationManager.Singleton.GetTranslatedString(ObjectiveController.Singleton.CurrentObjective.ObjectiveTextTranslationType, ObjectiveText, true, -1);
		
		// Recomputed on every open: text 200 units tall gives 220, so the tab drops 181.5 and the
		// timer 88.
		OpenHeight = ObjectiveText.rectTransform.sizeDelta.y*(1.1f);
		
  		Backing.DOSizeDelta(new Vector2(Backing.sizeDelta.x, OpenHeight), 0.5f, true);
  		Tab.rectTransform.DOAnchorPos(new Vector3(startPos.x, startPos.y - OpenHeight*(0.825f), 0), 0.5f);
  		if (Timer)
		{
	  		Timer.rectTransform.DOAnchorPos(new Vector3(timerPosStart.x, timerPosStart.y - OpenHeight*(0.4f), 0), 0.5f);
		}
  		yield return new WaitForSeconds(0.5f);
  		// The tween snaps to whole units, so the exact height is set here for the equality test in
  		// OnPointerDown.
  		Backing.sizeDelta = new Vector2(Backing.sizeDelta.x, OpenHeight);
  		ObjectiveText.gameObject.SetActive(true);
  		ObjectiveText.DOFade(1, 0.5f);
  		
  		UIAlphaAtlasFixup alphaFixup = GetComponentInParent<UIAlphaAtlasFixup>();
  		alphaFixup.SetSprite(Tab, TabClose);
	}
	
	IEnumerator ReSizeDown()
	{
		ObjectiveText.DOFade(0, 0.5f);
		// The text fade is mostly done before the backing starts shrinking.
		yield return new WaitForSeconds(0.3f);
  		Backing.DOSizeDelta(new Vector2(Backing.sizeDelta.x, 0), 0.5f);
  		ObjectiveText.gameObject.SetActive(false);
  		Tab.rectTransform.DOAnchorPos(new Vector3(startPos.x, startPos.y, 0), 0.5f);
  		if (Timer)
		{
	  		Timer.rectTransform.DOAnchorPos(new Vector3(timerPosStart.x, timerPosStart.y, 0), 0.5f);
		}
  		UIAlphaAtlasFixup alphaFixup = GetComponentInParent<UIAlphaAtlasFixup>();
  		alphaFixup.SetSprite(Tab, TabOpen);
	}
	
	public void ForceOpen()
	{
		StopCoroutine("ReSizeDown");
		StartCoroutine("ReSizeUp");
	}
	
	public void ForceClose()
	{
		StopCoroutine("ReSizeUp");
		StartCoroutine("ReSizeDown");
	}
		
}
