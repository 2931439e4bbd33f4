/*
 * Plays a comic slide sequence in which each slide has a texture, positioned speech text and an
 * optional voice clip, and the canvas fades out and back in between slides. Awake shows slide 0
 * and can start looping ambience. NextSlide and PreviousSlide move the shared frameNumber index
 * and pass it to SetCurrentSlide. NextSlide calls onComplete instead of moving past the last
 * slide.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class SlideShow : MonoBehaviour
{
	public delegate void CompletionCallback();

	[System.Serializable]
	public struct SlideInformation
	{
		public Texture SlideTexture;
		public Vector3 TextBoxPos;
		public AudioClip Vo;
		public TranslationManager.CutsceneTranslationType Text;
	}
	
	public RawImage TargetImage;
	public Text			SpeechBubble;
	public RectTransform CounterDownSlider;
	public CanvasGroup CanvasObjects;

	public SlideInformation[] Slides;

	// Audio
	public AudioSource VoAudioSource;
	public AudioSource AmbienceAudioSource;
	public AudioClip ComicAmbience;
	public bool PlayAmbience;

	public CompletionCallback onComplete;

	private const float ANIMATE_TIME = .15f;
	private int frameNumber;
	private float timer;
	private float frameLength = 2.5f;
	private float finalWidth;
	private float currentWidth;
	private float elpasedTime;

	private void Awake()
	{
		// Reads the slider's full width before any slide change sets it to zero.
		finalWidth = CounterDownSlider.sizeDelta.x;

		if (Slides.Length > 0)
		{
			SetCurrentSlide(0);

			if (PlayAmbience)
			{
				AmbienceAudioSource.clip = ComicAmbience;
				AmbienceAudioSource.loop = true;
				AmbienceAudioSource.Play();
				AmbienceAudioSource.volume = 0.1f;
			}
		}
	}

	private void Update()
	{
		if (VoAudioSource.isPlaying)
		{
			return;
		}
	}

	public void SetCurrentSlide(int index)
	{
		timer = frameLength + ANIMATE_TIME;
		// The slide contents change only after the fade-out finishes, while the canvas is
		// invisible, and then the canvas fades back in over the same 0.15 seconds.
		CanvasObjects.DOFade(0f, ANIMATE_TIME).OnComplete(() =>
            {
                CanvasObjects.DOFade(1f, ANIMATE_TIME);
            
			    TargetImage.texture = Slides[index].SlideTexture;

			    if (Slides[index].Text == TranslationManager.CutsceneTranslationType.CUT_SCENE_BLANK)
			    {
				    SpeechBubble.text = string.Empty;
			    }
			    else
			    {
				    SpeechBubble.text = TranslationManager.Singleton.GetTranslatedString(Slides[index].Text, SpeechBubble, true, -1);
			    }

			    // Stops the previous voice line even when the new slide has no clip, so voice
			    // lines never overlap or carry over.
			    VoAudioSource.Stop();
			    if (Slides[index].Vo != null)
			    {
				    VoAudioSource.clip = Slides[index].Vo;
				    VoAudioSource.Play();
			    }

			    SpeechBubble.rectTransform.anchoredPosition = Slides[index].TextBoxPos;
			    CounterDownSlider.sizeDelta = new Vector2(0, CounterDownSlider.sizeDelta.y);
			    elpasedTime = 0;
            });
	}

	public void NextSlide()
	{
		// onComplete must be assigned before the last slide is reached, because it is called here
		// without a check.
		if (frameNumber == Slides.Length - 1)
		{
			onComplete();
			return;
		}
		
		++frameNumber;
		SetCurrentSlide(frameNumber);
	}

	public void PreviousSlide()
	{
		// Stays on the first slide instead of moving below index 0.
		if (frameNumber == 0) return;
		
		--frameNumber;
		SetCurrentSlide(frameNumber);
	}
}
