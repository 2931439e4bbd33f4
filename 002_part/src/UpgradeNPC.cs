/*
 * Each frame after at least four seconds, with about a one-in-twenty chance, restarts the lights
 * animation from its first frame and resets the timer.
 */
using UnityEngine;

public class UpgradeNPC : MonoBehaviour {
    public Animator LightsAnimator;
    float animationTimer;

	void Update () {
        if (Random.value > 0.95f && animationTimer > 4f)
        {
            LightsAnimator.Rebind();
            LightsAnimator.Play("UpgradeNPC_Lights");
            animationTimer = 0f;
        }
        animationTimer += Time.deltaTime;
	}
}
