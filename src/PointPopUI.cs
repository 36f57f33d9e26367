/*
 * Shows a popup image on this object's canvas that animates through a point's textures. open
 * builds sprites from the setting, resets the frame timer, makes the image opaque and enables the
 * canvas; Update then draws frames while the canvas is enabled; close clears the sprites, hides
 * the image and disables the canvas. Both open and close copy the audio sync state onto Bridge
 * when one was found.
 */
using UnityEngine;

using UnityEngine.UI;




public class PointPopUI : MonoBehaviour {





public Image image;



[SerializeField]



[HideInInspector]



private GameObject activePoint;



private Point.Setting pointSetting;



private Sprite[] sprite;



private Canvas mCanvas;



private int cFrame = 0;



private float time = 0.0f;



private Bridge bridge;



void Start () {



activePoint = null;



mCanvas = GetComponent <Canvas>();



bridge = GameObject.FindObjectOfType<Bridge>();

if(bridge!=null){

setReferenceResolution(bridge.screenScale);

}

}



void Update () {



// DrawAnimation reads sprite and pointSetting, which only open fills, so the canvas must be
// enabled through open.
if(mCanvas.enabled) DrawAnimation();

}



public void open(GameObject point, Point.Setting setting){

if(bridge!=null) bridge.audioSync = setting.audioSync;



cFrame = 0;



time = 0.0f;



sprite = new Sprite[setting.textures.Length];



for (int i = 0; i < setting.textures.Length; i++) {



// Each sprite covers the whole texture with a centered pivot.
sprite[i] = Sprite.Create ( setting.textures[i] ,new Rect (0F,0F, setting.textures[i].width,setting.textures[i].height), new Vector2(0.5F,0.5F) );



sprite[i].name = setting.textures[i].name;



}



pointSetting = setting;



activePoint = point;



image.color= new Color(1, 1, 1, 1) ;



mCanvas.enabled = true;



}



public void close(){



sprite = null;



image.sprite = null;



image.color= new Color(1, 1, 1, 0);



activePoint = null;



pointSetting = null;



if(bridge!=null) bridge.audioSync = false;



if (mCanvas) {



mCanvas.enabled = false;



}

}

/// <summary>
/// 高清屏启动下， Canvas 缩放比 = 设备实际分辨率/分辨率缩放值,缩放值越大，元素越小
/// </summary>
/// <param name="screenScale"></param>
public void setReferenceResolution(int screenScale){

Debug.Log("----Screen.width:"+Screen.width+",Screen.height"+Screen.height);
Debug.Log("----Screen.scale:"+screenScale);
// Integer division: a 1080 by 1920 screen with screenScale 2 gives a reference resolution of 540
// by 960.
GetComponent<CanvasScaler>().referenceResolution=new Vector2(Screen.width/screenScale,Screen.height/screenScale);

}
private void DrawAnimation(){

RectTransform rectTransform = image.GetComponent<RectTransform>();

image.sprite = sprite[cFrame];

// Width is fixed at 430 and height follows the sprite's aspect ratio: a 200 by 100 sprite gives
// 430 by 215.
rectTransform.sizeDelta = new Vector2 (  430 ,  430 * image.sprite.textureRect.height / image.sprite.textureRect.width  ) ;

time += Time.deltaTime;



// Same timing as the frame loop in PlaneAnimation, using the idleTime and FPS of the setting
// passed to open.
if(cFrame == 0 && time <= pointSetting.idleTime){

}



else if(time >= 1d / pointSetting.FPS) {

cFrame++ ;

time = 0.0f ;

if(cFrame >= sprite.Length) cFrame = 0 ;



}

}

}
