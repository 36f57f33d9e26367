/*
 * Makes an object a clickable point that, when clicked, opens content chosen by pointType: a
 * PointPopUI animation, an HTML url, a video path or a JSON message, the last three passed to
 * BramerenManager. The nested serializable classes hold the settings for each type, edited in the
 * Inspector.
 */
using UnityEngine;


using UnityEngine.EventSystems;







public enum PointType {

POPUI,

HTML,

VIDEO,

JSON

}



public class Point : MonoBehaviour,IPointerClickHandler

{



public PointType pointType;



public Setting pOPUISetting;



public HTMLSetting hTMLSetting;



public VIDEOSetting vIDEOSetting;



public JSONSetting jSONSetting;





void  Start (){

}



// Update is called once per frame

void  Update (){



}





//IPointerClickHandler 成员



public void OnPointerClick( PointerEventData eventData )

{

Debug.Log("----OnPointClick:"+this.gameObject.name );


// Clicks reach this handler only when the scene has an EventSystem and a raycaster that can hit
// this object.
openContent(pointType);

}



private void  openContent (PointType type){



// Both are looked up on every click; whichever case runs needs its object present in the scene.
BramerenManager bramerenManager = GameObject.FindObjectOfType<BramerenManager>();



PointPopUI pointPopUI = GameObject.FindObjectOfType<PointPopUI>();



switch (type) {


case PointType.POPUI:



pointPopUI.open (this.gameObject,pOPUISetting);



break;



case PointType.HTML:



bramerenManager.recoSucceedtoHTML (hTMLSetting.url);



break;



case PointType.VIDEO:



bramerenManager.recoSucceedtoPlayVideo (vIDEOSetting.path);



break;



case PointType.JSON:



// id is trimmed and quoted while data is inserted raw, so data must already be valid JSON: id " a1
// " with data [1,2] gives {"id":"a1","data":[1,2]}.
bramerenManager.recoSucceed ("{\"id\":\""+jSONSetting.id.Trim()+"\",\"data\":"+jSONSetting.data+"}");

break;



}


}

[System.Serializable]



public class Setting {



public float idleTime;



/// <summary>
/// Each frame lasts 1/FPS seconds, so 5 gives 0.2 seconds.
/// </summary>
public float FPS = 5  ;



public bool audioSync ;



/// <summary>
/// Starts with one empty slot; PointPopUI.open reads the width and height of every entry, so each
/// slot needs a texture.
/// </summary>
public Texture2D[] textures = new Texture2D[1];



}

[System.Serializable]



public class HTMLSetting {



//html网页url



public string url;



}



[System.Serializable]



public class VIDEOSetting {



//视频在设备上的路径



public string path;



}



[System.Serializable]



public class JSONSetting {



public string id;



public string data;



}



}
