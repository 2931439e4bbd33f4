/*
 * Restarts a short vertical shake of a UI element from a given position; OnEnable shakes from the
 * element's current position.
 */
using DG.Tweening;
using UnityEngine;

public class UpgradeScreenShake : MonoBehaviour
{
    private Vector2 startPos;

    public static void ScreenShake(RectTransform transformObj, Vector3 pos)
    {
        // Killing tweens and resetting the position first keeps overlapping shakes from drifting;
        // the shake runs 0.2 seconds, up to 20 units vertically, with snapping on.
        transformObj.DOKill();
        transformObj.position = pos;
        transformObj.DOShakePosition(0.2f, new Vector3(0, 20, 0), 1, 90, true);
    }

    void OnEnable()
    {
        RectTransform transformObj = GetComponent<RectTransform>();
        ScreenShake(transformObj, transformObj.position);
    }
}
