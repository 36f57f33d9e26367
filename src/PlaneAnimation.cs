/*
 * Plays a flipbook on this object's material by swapping _MainTex through textures at FPS frames
 * per second, holding frame 0 for idleTime seconds first. While the renderer is disabled the frame
 * and timer reset, so the next showing starts over.
 */
using UnityEngine;




public class PlaneAnimation : MonoBehaviour {

public float idleTime;

public float FPS = 4;

public bool audioSync;

public Texture2D[] textures;

private Texture cTexture;

private Material cMaterial;

private string propertyType;



private int cFrame = 0;

private float time = 0.0f;



void Start () {

init();

cMaterial = this.GetComponent<Renderer>().material;

}



public void init(){

cFrame=0;

time=0;



}



void Update () {

if(this.GetComponent<Renderer>().enabled)

DrawAnimation();

else

init();



}



//同一动画要求图片尺寸相同

//采用自定义fps 替代accumTime计时器方法 防止过度绘制，提高在手机端的fps

private void DrawAnimation(){

cMaterial.SetTexture("_MainTex", textures[cFrame]);

time += Time.deltaTime;

// Frame 0 waits until time passes idleTime; later frames advance once time reaches 1/FPS, so FPS 4
// gives 0.25 seconds per frame, and the last frame wraps to 0.
if(cFrame==0&&time<=idleTime){

}else if(time >= 1d / FPS) {

cFrame++ ;

time=0;

if(cFrame >= textures.Length) cFrame = 0 ;

}



}

}
