/*
 * Plays a flash by tweening this object's scale and its Image alpha with DOTween.
 */
using UnityEngine;
using DG.Tweening;

public class WhiteFlashAnimation : MonoBehaviour {

	private Vector2 startSize = new Vector2(1.0f,1.0f);
	private Vector2 maxSize = new  Vector2(150.0f,100.0f);


	public void DoAnimation () {

		// Kills running tweens and snaps scale and alpha to 1, so a replay starts from the same
		// state.
		ResetFlash ();

		// Width goes to 108 (150 × 0.72) in 0.0375 s, holds for 0.0375 s, then drops to 90 in
		// 0.0075 s. A second sequence runs in parallel: after 0.15 s height goes to 30 in 0.075 s,
		// and after a 0.0075 s pause the image grows to 150 by 100 in 0.075 s while its alpha
		// fades over 0.5625 s.
		var mySequence = DOTween.Sequence().Append(transform.DOScaleX(maxSize.x * .72f, .0375f)).AppendInterval(.0375f)
				.Append(transform.DOScaleX(maxSize.x * .6f, .0075f));

		var mySequence2 = DOTween.Sequence()
            .AppendInterval(0.15f)
				.Append(transform.DOScaleY(maxSize.y * .3f, .075f))
				.AppendInterval(0.0075f) .OnComplete(() => {
				transform.DOScaleX(maxSize.x, .075f);
				transform.DOScaleY(maxSize.y, .075f);
				transform.GetComponent<UnityEngine.UI.Image>().DOFade(0f, 9.0f/16.0f);
			});

	}

	public void ResetFlash()
	{
		transform.DOKill ();
		transform.GetComponent<UnityEngine.UI.Image> ().DOKill ();
		transform.DOScaleX (startSize.x, 0.0f);
		transform.DOScaleY (startSize.y, 0.0f);
		transform.GetComponent<UnityEngine.UI.Image> ().DOFade (1.0f, 0.0f);

	}
}
