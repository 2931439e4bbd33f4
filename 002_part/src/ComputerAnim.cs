using UnityEngine;

/// <summary>
/// Checks whether this computer has been unlocked, rebinds the animator and sets computer to appropriate state
/// </summary>
public class ComputerAnim : MonoBehaviour
{
	public Animator AnimationController;

	public string prefName;

	public void Start()
	{
		// -1 means the key is missing. Any stored value, even 0, counts as unlocked.
		if (PlayerPrefs.GetInt(prefName, -1) == -1)
		{
			AnimationController.Rebind();
			AnimationController.Play("Locked");
		}
		else
		{
			AnimationController.Rebind();
			AnimationController.Play("Default");
		}
	}
}
