/*
 * Scene-switch helpers: goIdle destroys the object named ARCamera and loads the idle scene, goTest
 * loads the test scene, and both then unload unused assets and force garbage collection.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Vuforia;

public class test : MonoBehaviour {

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	public void goIdle(){
		GameObject go = GameObject.Find ("ARCamera");
		Destroy (go);
		go = null;
		SceneManager.LoadScene("1Idle");
		Resources.UnloadUnusedAssets ();
		System.GC.Collect ();
	}

	public void goTest(){
		SceneManager.LoadScene("test");
		Resources.UnloadUnusedAssets ();
		System.GC.Collect ();
	}
}
