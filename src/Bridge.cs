/*
 * Keeps shared state in a component that survives scene loads; other components find it by type
 * and read or write fields such as screenScale and audioSync.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

using UnityEngine.UI;


using System.Collections.Generic;



using LitJson;



public class Bridge: MonoBehaviour {


[HideInInspector]

[SerializeField]

public ARSTATUS arStatus;

[HideInInspector]

[SerializeField]

public string xmlfile;



[SerializeField]

[HideInInspector]

public bool recoReady;



public Dictionary < string,object >  localRecoJsons;



public Dictionary < string,object > localRecoHtmls;



public Dictionary < string,object > localRecoVideos;





[HideInInspector]

[SerializeField]

public string textureMoviePath;



[HideInInspector]

[SerializeField]

public bool audioSync;



public JsonData localData;



[HideInInspector]

[SerializeField]

public List<GameObject> tempGO;



/// <summary>
/// Divisor PointPopUI applies to the screen size for its canvas reference resolution, so it has to
/// stay nonzero.
/// </summary>
[HideInInspector]

[SerializeField]

public int screenScale=1;





void Start() {



tempGO=new List<GameObject>();



DontDestroyOnLoad(this);



// Dlight is marked persistent before the scene switch below, because loading a scene this way
// unloads the current scene's objects.
DontDestroyOnLoad (GameObject.Find ("Dlight"));



//加载空场景

SceneManager.LoadScene ("1Idle");



localData = null;



}







void Update() {







}

}
