/*
 * Test component whose public methods each forward a fixed JSON request or a command to the
 * assigned BramerenManager, covering local and cloud recognition, zip download, stopping a
 * download and garbage collection.
 */
using UnityEngine;

public class UnitTest : MonoBehaviour {
	
	public BramerenManager bramerenManager;
	public ResourceLoaderTracker resourceLoaderTracker;
	
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
	
	public void startLocalReco () {
		// Clears all saved PlayerPrefs keys first, so values stored by earlier runs, such as the
		// localPath key, do not carry over into this local run.
		PlayerPrefs.DeleteAll ();
		string text = "{\"type\":\"LOCAL\",\"data\":{\"subpath\":\"001test_0/\"},\"setup\":{\"assetPath\":\"http://assets.example:8001/public/brameren/local/ios/\",\"videoPath\":\"\",\"screenScale\":\"1\"}}";
		bramerenManager.startReco(text);
	}
	
	public void startCloudReco () {
		string text = "{\"type\":\"CLOUD\",\"data\":{\"subpath\":\"kangxi_0/\"},\"setup\":{\"assetPath\":\"http://assets.example:8001/public/brameren/cloud/ios/\",\"videoPath\":\"\",\"screenScale\":\"1\"}}";
		bramerenManager.startReco(text);
	}
	
	public void downZip () {
		// Unlike the recognition requests, this one names the zip file and a ver value.
		string text = "{\"assetPath\":\"http://files.example:8001/public/brameren/local/zips/ios/\",\"zip\":\"005798nav.zip\",\"subpath\":\"\",\"ver\":\"3\"}";
		bramerenManager.downZipData (text);
	}
	
	public void stopDown () {
		bramerenManager.StopDownTask ();
	}

	public void GCCollect()
	{
		bramerenManager.GC_Collect ();
	}
}
