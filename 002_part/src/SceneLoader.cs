/*
 * Lets a UI event load the scene named in SceneToLoad through the Loading singleton.
 */
using UnityEngine;

public class SceneLoader : MonoBehaviour {

	public string SceneToLoad;

	public void Load ()
	{
				Loading.Singleton.LoadLevel(SceneToLoad, false);
	}
 
}
