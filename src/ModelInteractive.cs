/*
 * Rotates a target transform in world space from mouse drags in the macOS editor or from
 * single-finger touch drags. Input is handled only while cloud recognition is on or the first
 * renderer under this object is enabled. Start looks up BramerenManager and freezes the target's
 * rigidbody rotation so physics does not turn it against the manual rotation.
 */
using System;

using UnityEngine;




public class ModelInteractive : MonoBehaviour
{
//lookAt Model
public Transform target;

float distance = 30.0f;


float xSpeed = 150.0f; //水平速度
float ySpeed = 150.0f;//垂直速度

float yMinLimit = -180;
float yMaxLimit = 180;

private float x = 0.0f;
private float y = 0.0f;

private Vector2 oldPosition1;
private Vector2 oldPosition2;
bool flag_Roable=true;

private DateTime oldTime;
private DateTime nowTime;

private BramerenManager bramerenManager;


void Start()
{
bramerenManager =GameObject.FindObjectOfType<BramerenManager>();

// Reads element 0 of the renderers on this object or its children, so at least one renderer must
// exist unless cloud recognition is on, which skips that check.
if(target==null||(!bramerenManager.IsCloudReco&&!this.GetComponentsInChildren<Renderer>()[0].enabled)) return;
Debug.Log("----模型交互----:"+target);
//make the rigidbody not change rotation   
if (target.gameObject.GetComponent<Rigidbody>())
{
target.gameObject.GetComponent<Rigidbody>().freezeRotation = true;
}

oldTime=System.DateTime.Now;
}
void Update()
{
if(target==null||(!bramerenManager.IsCloudReco&&!this.GetComponentsInChildren<Renderer>()[0].enabled)) return;

nowTime=System.DateTime.Now;
System.TimeSpan oldAcrossTime=new System.TimeSpan(oldTime.Ticks);//上次的时间间隔

System.TimeSpan nowAcrossTime=new System.TimeSpan(nowTime.Ticks);//本次的时间间隔

// TimeSpan.Seconds is only the seconds part, 0 to 59, so a 65 second gap yields 5 and does not
// pass the test below.
System.TimeSpan diff_Time=nowAcrossTime.Subtract(oldAcrossTime).Duration();

if(diff_Time.Seconds>8&&!Input.anyKey){
flag_Roable=true;
oldTime=System.DateTime.Now;
}

if(Input.anyKey)
{
if (Input.GetMouseButton(0)&&Application.platform==RuntimePlatform.OSXEditor)
{
Debug.Log("----旋转----"+new Vector3(Input.GetAxis("Mouse Y"), 0, -(Input.GetAxis("Mouse X")))*4);
Debug.Log("----target.rotation old:"+target.rotation);

// Mouse Y tilts about world X and negated Mouse X turns about world Z, scaled by 4: a Mouse X of
// 0.5 turns -2 degrees about Z.
target.Rotate(new Vector3(Input.GetAxis("Mouse Y"), 0, -(Input.GetAxis("Mouse X"))) *4, Space.World);

Debug.Log("----target.rotation new:"+target.rotation);

}

if((Input.touchCount == 1)){//第一个手指触屏
if (Input.GetTouch(0).phase == TouchPhase.Moved)//手指在屏幕上移动
{

Debug.Log("----旋转----"+new Vector3(Input.GetTouch(0).deltaPosition.y,0,-Input.GetTouch(0).deltaPosition.x)*1);

Debug.Log("----target.rotation old:"+target.rotation);
// Touch delta in pixels maps to degrees one to one: a 10 pixel rightward drag turns -10 degrees
// about world Z.
target.Rotate(new Vector3(Input.GetTouch(0).deltaPosition.y,0,-Input.GetTouch(0).deltaPosition.x)*1, Space.World);

Debug.Log("----target.rotation new:"+target.rotation);

}


}

}



}


/// <summary>
/// Compares the distance between the previous two touch points with that of the current pair: 100
/// then 120 returns true, and equal distances return false.
/// </summary>
bool isEnlarge(Vector2 oP1, Vector2 oP2, Vector2 nP1, Vector2 nP2)
{
//函数传入上一次触摸两点的位置与本次触摸两点的位置计算出用户的手势
float leng1 = Mathf.Sqrt((oP1.x - oP2.x) * (oP1.x - oP2.x) + (oP1.y - oP2.y) * (oP1.y - oP2.y));
float leng2 = Mathf.Sqrt((nP1.x - nP2.x) * (nP1.x - nP2.x) + (nP1.y - nP2.y) * (nP1.y - nP2.y));
if (leng1 < leng2)
{
//放大手势
return true;
}
else
{
//缩小手势
return false;
}
}
}
