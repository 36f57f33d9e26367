/*
 * Connects a Vuforia AR scene to native host code. Native code sends JSON strings that are parsed
 * with LitJson into Meta and Asset, or into loader Parameters. Those messages load scenes, toggle
 * the camera and recognition, and start bundle or zip downloads through ResourceLoaderTracker.
 * Status, progress and recognition results go back as static calls on one Java class, and these
 * calls are skipped when running in the editor. State is shared through a Bridge object found in
 * the scene. startReco sets bridge.localData before the local scene loads, and Update later uses
 * it once Vuforia is enabled.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Vuforia;
using System.IO;
using LitJson;

//对应模型实体类，用于解析msg
public class Meta{
    private string _type;
    private string _url;
    public Asset asset;
    private string _desc;
    /// <summary>
    /// Reads type, url and desc from the JSON without checks, so all three keys must exist. asset
    /// is built only for type MODEL and stays null otherwise.
    /// </summary>
    public Meta(string jsonStr){
        //解析JSON消息
        JsonData json = JsonMapper.ToObject(jsonStr);
        type = json["type"].ToString();   
        url = json["url"].ToString();   
        desc = json["desc"].ToString();   
        // Exact, case-sensitive match. cloudRecoSucceed's MODEL branch depends on asset being set
        // here.
        if (type == "MODEL") {
			asset = new Asset(json["asset"]);
		
		}
    }

    public string type{
        get { return _type; }
        set { _type = value; }
    }
    public string url{
        get { return _url; }
        set { _url = value; }
    }

    public string desc{
        get { return _desc; }
        set { _desc = value; }
    }
}

//3D模型资源实体类
public class Asset{
    private string _name;
    private string _version;
    private string _subpath;
    private string _prefab;
    private Vector3 _position;
    private Vector3 _rotation;
    private Vector3 _scale;

    /// <summary>
    /// Needs name, version, subpath and prefab, plus position, rotation and scale objects each
    /// holding x, y and z.
    /// </summary>
    public Asset(JsonData data){
        name = data["name"].ToString();
        version = data["version"].ToString();
        subpath = data["subpath"].ToString();
        prefab = data["prefab"].ToString();

        _position = vector3(data["position"]);
        _rotation = vector3(data["rotation"]);
        _scale = vector3(data["scale"]);
    }
	public string name{
		get { return _name; }
		set { _name = value; }
	}
	public string version{
		get { return _version; }
		set { _version = value; }
	}
	public string subpath{
		get { return _subpath; }
		set { _subpath = value; }
	}
	public string prefab{
		get { return _prefab; }
		set { _prefab = value; }
	}

	public Vector3 position{
		get { return _position; }
	}
	public Vector3 rotation{
		get { return _rotation; }
	}
	public Vector3 scale{
		get { return _scale; }
	}

    /// <summary>
    /// Each component goes through ToString and float.Parse, which uses the current culture. For
    /// example {"x":1,"y":2.5,"z":0} becomes (1, 2.5, 0).
    /// </summary>
    private Vector3 vector3(JsonData data){
        string x = data["x"].ToString();
        string y = data["y"].ToString();
        string z = data["z"].ToString();
        return new Vector3(float.Parse(x), float.Parse(y), float.Parse(z));
    }
}

//AR状态
public enum ARSTATUS{
	/// <summary>
	/// Sent to native as its int value: UNAVAILABLE 0, AVAILABLE 1, INITIALIZED 2. Reordering the
	/// members changes what native receives.
	/// </summary>
	UNAVAILABLE,
	AVAILABLE,
	INITIALIZED
}

//zip下载状态
public enum DOWNSTATUS{
	/// <summary>
	/// Cast to int in DownStatus: DOWNING 0 through EXTRACTERROR 5. The order is part of the native
	/// contract.
	/// </summary>
	DOWNING,
	DOWNEND,
	DOWNERROR,
	EXTRACTING,
	EXTRACTEND,
	EXTRACTERROR
}

//自定义Java 接口
public class BramerenManager : MonoBehaviour {
	private string androidJavaClassName = "com.ralnovex.artroncloudpic.ConnectUnityToAndroid";  
	/// <summary>
	/// Each wrapper opens the Java class, calls the static method of the same name and disposes the
	/// handle. The public callers skip these calls when isEditor is true.
	/// </summary>
	private void _RecoSucceed (string jsonstr) {
		using (AndroidJavaClass androidJavaClass = new AndroidJavaClass (androidJavaClassName)) {
			androidJavaClass.CallStatic ("_RecoSucceed", jsonstr);
		}
	}
	private void _RecoSucceedtoHTML (string url) {
		using (AndroidJavaClass androidJavaClass = new AndroidJavaClass (androidJavaClassName)) {
			androidJavaClass.CallStatic ("_RecoSucceedtoHTML", url);
		}
	}
	private void _ARStatus (int status) {
		Debug.Log("UNITY_ANDROID");
		using (AndroidJavaClass androidJavaClass = new AndroidJavaClass (androidJavaClassName)) {
			androidJavaClass.CallStatic ("_ARStatus", status);
		}
	}
	private void _AlertMessage (string msg) {
		using (AndroidJavaClass androidJavaClass = new AndroidJavaClass (androidJavaClassName)) {
			androidJavaClass.CallStatic ("_AlertMessage", msg);
		}
	}
	/// <summary>
	/// Receives megabytes rounded to two decimals by TotalCache.
	/// </summary>
	private void _TotalCache (float length) {
		using (AndroidJavaClass androidJavaClass = new AndroidJavaClass (androidJavaClassName)) {
			androidJavaClass.CallStatic ("_TotalCache", length);
		}
	}
	private void _RecoSucceedtoPlayVideo (string url) {
		using (AndroidJavaClass androidJavaClass = new AndroidJavaClass (androidJavaClassName)) {
			androidJavaClass.CallStatic ("_RecoSucceedtoPlayVideo", url);
		}
	}
	private void _DownStatus (int status) {
		using (AndroidJavaClass androidJavaClass = new AndroidJavaClass (androidJavaClassName)) {
			androidJavaClass.CallStatic ("_DownStatus", status);
		}
	}
	private void _DownProgress (float percent) {
		using (AndroidJavaClass androidJavaClass = new AndroidJavaClass (androidJavaClassName)) {
			androidJavaClass.CallStatic ("_DownProgress", percent);
		}
	}
	public Asset currentAsset;
	public bool IsCloudReco;//true代表原始图标，false代表本地印章
	public bool localRecoStatus;//是否开启印章识别
	/// <summary>
	/// Starts at the enum default and is flipped only after both Init and Start succeed in
	/// SwitchCameraDirection.
	/// </summary>
	private CameraDevice.CameraDirection cameraDirection;
	//判断是否是在Unity上运行
	private bool isEditor;
	//unity与原生数据共享类
	private Bridge bridge;
	private CloudRecoBehaviour cloudRecoBehaviour;
	private ResourceLoaderTracker resourceLoaderTracker;
	/// <summary>
	/// While true in cloud mode, Update keeps reporting AR status until recognition is ready.
	/// RecoReady sets it again.
	/// </summary>
	private bool stateRequestFromiOS;
	/// <summary>
	/// One-shot flag so Update loads local data only once per scene.
	/// </summary>
	private bool firstReco;

	// Use this for initialization
	void Awake () {
	}

	// Use this for initialization
	void Start () {
		//从当前场景获取对象类
		cloudRecoBehaviour = Object.FindObjectOfType (typeof(CloudRecoBehaviour)) as CloudRecoBehaviour;
		// bridge comes from a persistent object; the rest of this class assumes one exists.
		resourceLoaderTracker = GetComponent<ResourceLoaderTracker>();
		//从其他场景GameObject中获取DontDestroyOnLoad的类(每次新建对象,这个对象持有)
        bridge = FindObjectOfType<Bridge>();
		// Native calls are skipped when isEditor is true, which is in the macOS, Windows and Linux editors.
		isEditor = (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor
			|| Application.platform == RuntimePlatform.LinuxEditor);
		
		//设置AR初始化状态
		if (SceneManager.GetActiveScene().name == "1Idle") {
			bridge.arStatus = ARSTATUS.UNAVAILABLE;
			ARStatus (bridge.arStatus);
		} else {
			// In non-idle scenes, these flags arm both branches of Update.
			firstReco = true;
			stateRequestFromiOS = true;
		}

		if (!IsCloudReco) {
			if (SceneManager.GetActiveScene().name == "3LocalReco") {
				localRecoStatus = true;
			}
		}
	}

	/// <summary>
	/// Cloud branch: reports AVAILABLE once the camera is active, then INITIALIZED once recoReady()
	/// holds. Clearing the flag stops both reports. Local branch: waits for Vuforia, then loads
	/// local data once.
	/// </summary>
	void Update(){
		if (stateRequestFromiOS && IsCloudReco) {
			//摄像初始化成功出发
			if (CameraDevice.Instance.IsActive () && bridge.arStatus != ARSTATUS.AVAILABLE) {
				bridge.arStatus = ARSTATUS.AVAILABLE;
				ARStatus (bridge.arStatus);
			}

			if (recoReady ()) {
				Debug.Log ("----响应请求Unity Vuforia状态");
				stateRequestFromiOS = false;
				bridge.arStatus = ARSTATUS.INITIALIZED;
				ARStatus (bridge.arStatus);
			}
		}

		if (firstReco && !IsCloudReco) {
			if (VuforiaRuntimeUtilities.IsVuforiaEnabled ()) {
				firstReco = false;
				// bridge.recoReady is set right after the coroutine is started, not when it
				// finishes.
				loadLocalData();
				bridge.recoReady = true;

			}
		}
	}

    // 切换摄像头方向前置or后置
    public void SwitchCameraDirection(){
        // Stops the tracker before restarting the camera in the opposite direction. If Init or
        // Start fails, the early return leaves the tracker stopped and cameraDirection unchanged.
        var objTracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
        if (objTracker != null){
            objTracker.Stop();
        }
        CameraDevice.Instance.Stop();
        CameraDevice.Instance.Deinit();
		if (!CameraDevice.Instance.Init(cameraDirection == CameraDevice.CameraDirection.CAMERA_FRONT ? CameraDevice.CameraDirection.CAMERA_BACK : CameraDevice.CameraDirection.CAMERA_FRONT))
		{
			Debug.Log("Failed to init camera");
			return;
		}
		if (!CameraDevice.Instance.Start())
		{
			Debug.Log("Failed to start camera");
			return;
		}

		cameraDirection = cameraDirection == CameraDevice.CameraDirection.CAMERA_FRONT ? CameraDevice.CameraDirection.CAMERA_BACK : CameraDevice.CameraDirection.CAMERA_FRONT;
		if (objTracker != null){
            objTracker.Start();
        }
    }

    // 切换闪光灯 on ==1 代表开
    public void SwitchFlashTorch(string on){
		// "0" means off and any other integer means on, so "1" gives true. Non-numeric text makes
		// int.Parse throw.
		bool isOn = (int.Parse(on) == 0) ? false : true; 
		if (CameraDevice.Instance.SetFlashTorchMode(isOn)){
			Debug.Log("Successfully turned flash " + isOn);
		}else{
			Debug.Log("Failed to set the flash torch " + isOn);
		}
	}

    // ON开启识别 OFF 关闭识别
    public void SwitchReco(string ON) { //类型都分为原始图片识别，还有自定义印章 同理 关闭 开启 识别

		// Only the exact string "ON" enables; any other value disables. Cloud mode toggles cloud
		// recognition and the scan line, local mode starts or stops the object tracker.
		bool isOn = (ON == "ON") ? true : false;
		localRecoStatus = isOn;
		Debug.Log("----SwitchReco:" + isOn);
		if (IsCloudReco) {
			cloudRecoBehaviour.CloudRecoEnabled = isOn;
            Object.FindObjectOfType<CloudRecoEventHandler>().ShowScanLine(isOn);
		} else {//本地章识别
			if (isOn == true) {
				TrackerManager.Instance.GetTracker<ObjectTracker> ().Start ();
			} else {
				TrackerManager.Instance.GetTracker<ObjectTracker> ().Stop ();
			}
		}

		//InitTrackerData
		TrackerManager.Instance.GetTracker<ObjectTracker> ().TargetFinder.ClearTrackables (false);
	}

    // ON 激活摄像设备 OFF 关闭摄像设备
    public void SwitchCameraDevice(string ON){
		Debug.Log("----SwitchCameraDevice:" + (ON == "ON"));
		if (ON == "ON") {
			CameraDevice.Instance.Start ();
		} else {
			// Turning the camera off also clears localRecoStatus; turning it on does not restore
			// it.
			localRecoStatus = false;
			CameraDevice.Instance.Stop ();
		}
	}

    //压后台
    public void PauseReco() {
		Debug.Log("----关闭识别");
        if(!isEditor){
            // The cache size is reported to native before recognition stops.
            TotalCache();
        }
        if (IsCloudReco) {
			// The cloud loader is reset before cloud recognition is disabled and the camera stops.
			resourceLoaderTracker.resetCloudReco ();
			cloudRecoBehaviour.CloudRecoEnabled = false;
			CameraDevice.Instance.Stop ();
			Object.FindObjectOfType<CloudRecoEventHandler> ().ShowScanLine (false);
		}else{
			TrackerManager.Instance.GetTracker<ObjectTracker> ().Stop ();
			CameraDevice.Instance.Stop ();
		}

	}
    //从后台返回
    public void ResumeReco() {
		Debug.Log("----开启识别");
		if (IsCloudReco) {
			// Mirrors PauseReco: the camera starts first, then the scan line and recognition.
			CameraDevice.Instance.Start ();
			Object.FindObjectOfType<CloudRecoEventHandler>().ShowScanLine(true);
			cloudRecoBehaviour.CloudRecoEnabled = true;

		}else{
			CameraDevice.Instance.Start ();
			TrackerManager.Instance.GetTracker<ObjectTracker> ().Start ();
		}

	}

    // 方法就是 alert()
    public void AlertMessage(string msg) {
		Debug.Log ("----发送警告信息:" + msg);
        if(!isEditor){
            _AlertMessage(msg);
        }
	}

    // 告诉原生AR状态
    public void RecoReady(){
		Debug.Log("----请求Unity Vuforia状态");
		// Besides the persisted flag, setting stateRequestFromiOS makes Update send the AR status
		// again.
		PlayerPrefs.SetInt("stateRequestFromiOS", 1);
		stateRequestFromiOS = true;
	}

	//unity请求下载zip状态
	public void DownStatus(DOWNSTATUS status){
		Debug.Log ("----Zip下载状态：" + status);
		if (!isEditor) {
			_DownStatus ((int)status);
		}
	}

	//unity请求下载AR资源状态
	public void ARStatus(ARSTATUS status){
		Debug.Log ("----AR状态：" + status);
		if (!isEditor) {
			_ARStatus ((int)status);
		}
	}

	//unity dowmload zip progress
	public void DownProgress(float percent){
		Debug.Log ("----Zip下载进度：" + percent);
		if (!isEditor) {
			_DownProgress (percent);
		}
	}

	/// <summary>
	/// Cloud mode uses Vuforia's cloud initialization state; local mode uses the flag set after
	/// loadLocalData.
	/// </summary>
	public bool recoReady(){
		return IsCloudReco ? cloudRecoBehaviour.CloudRecoInitialized : bridge.recoReady;
	}

    //清理缓存
	public void CleanCache(){
		Debug.Log("----清除缓存: ");
		// Empties persistentDataPath, keeping the root folder, then clears Unity's cached asset
		// bundles.
		cleanCache(Application.persistentDataPath);
		Caching.CleanCache ();
	}

	/// <summary>
	/// Deletes files first and recurses into each subfolder before removing it, so Directory.Delete
	/// only ever sees empty folders.
	/// </summary>
	private void cleanCache(string folder)
	{
		foreach (string path in Directory.GetFiles(folder))
		{
			File.Delete(path);
		}

		foreach(string str in Directory.GetDirectories(folder)){
			cleanCache(str);
			Directory.Delete(str);
		}
	}

	//整理缓存
	public void TotalCache(){
		float length = totalCache(Application.persistentDataPath);
		// Bytes to MB rounded to two decimals. For 1,500,000 bytes: 1.4305 MB × 100 = 143.05, plus
		// 0.5 is 143.55, truncated to 143, giving 1.43.
		float mb = (int)(length / 1024 / 1024 * 100 + 0.5) / 100F;
		Debug.Log ("----缓存: " + mb + "MB");
		if(!isEditor){
			_TotalCache(mb);
		}
	}

	/// <summary>
	/// Recursive sum of file lengths under folder, accumulated as float.
	/// </summary>
	private float totalCache(string folder)
	{
		float sum = 0;
		foreach (string path in Directory.GetFiles(folder))
		{
			FileInfo fi = new FileInfo(path);
			sum += fi.Length;
		}

		foreach(string str in Directory.GetDirectories(folder)){
			sum += totalCache(str);
		}
		return sum;
	}

	//关闭资源包
	public void goIdle(){
		// Destroys every temporary object recorded on the bridge, then clears the list so it
		// cannot be destroyed twice.
		for (int i = 0; i < bridge.tempGO.Count; i++)
		{
			Destroy(bridge.tempGO[i]);
		}
		bridge.tempGO.Clear();

		CameraDevice.Instance.Stop();
		CameraDevice.Instance.Deinit();
		//We unload Vuforia, so the next time we need to launch it again
		VuforiaManager.Instance.Deinit();
		VuforiaRuntimeUtilities.ForceDisableTrackables();

		VideoBackgroundManager.Instance.SetVideoBackgroundEnabled (false);
		SceneManager.LoadScene("1Idle");
		GC_Collect();

		// Reset after the idle scene is requested, so the next startReco and Update start from an
		// empty state.
		bridge.localData = null;
		bridge.recoReady = false;
	}
    
    //垃圾回收
	public void GC_Collect(){
		Resources.UnloadUnusedAssets ();
		System.GC.Collect ();
	}

	//停止下载zip包
	public void StopDownTask(){
		// Disposes any running download and clears the reference so the check stays valid on a
		// second call.
		if(resourceLoaderTracker.www != null){
			resourceLoaderTracker.www.Dispose();
			resourceLoaderTracker.www = null;
		}
	}

	public void recoSucceed(string jsonstr)
	{
		Debug.Log("----识别成功,传递json参数:" + jsonstr);
		// Only forwards results while the camera is active. Recognition is switched off before
		// native is notified.
		if (!isEditor && CameraDevice.Instance.IsActive()) {//解决在其他界面的识别问题
			SwitchReco ("OFF");//关闭识别更可靠
			_RecoSucceed (jsonstr);
		}

	}

	public void recoSucceedtoHTML(string url){
		Debug.Log("----识别成功,打开HTML:" + url);
		if (!isEditor && CameraDevice.Instance.IsActive()) {//解决在其他界面的识别问题
			SwitchReco ("OFF");
			// Unlike recoSucceed, this also stops the camera before native opens the page.
			SwitchCameraDevice ("OFF");//关闭识别更可靠
			_RecoSucceedtoHTML (url);
		}
	}
    
    public void recoSucceedtoPlayVideo(string url)
	{
		Debug.Log("----识别成功,播放视频:" + url);
		// Unlike the other two, this does not check whether the camera is active.
		if (!isEditor) {
			SwitchReco ("OFF");//关闭识别更可靠
			_RecoSucceedtoPlayVideo (url);
		}
	}


    //公开方法 【与原生交互接口（开启云识别）】
    public void cloudRecoSucceed(string jsonStr){
        // An empty message is ignored. Anything else must be JSON that Meta can parse.
        if(jsonStr == string.Empty){
            Debug.Log("----meta is null");
            return;
        }
		Meta meta = new Meta(jsonStr);
		switch (meta.type) {
			case "HTML":
				Debug.Log ("----type is HTML");
				if(meta.url != string.Empty){
					recoSucceedtoHTML(meta.url);
				}else{
					Debug.Log ("----url is null");
				}
				break;
			case "MODEL":
				Debug.Log ("----type is MODEL");
            	currentAsset = meta.asset;
				Parameters para = new Parameters();
				para.subPath = meta.asset.subpath;
				para.bundleFile = meta.asset.name;
				// The prefab name gets ".prefab" appended, so "Car" becomes "Car.prefab".
				para.prefabs.Add(meta.asset.prefab+".prefab");
				para.version = meta.asset.version;
				resourceLoaderTracker.loadBundle(para);
				break;
			case "VIDEO":
				Debug.Log ("----type is VIDEO");
				if(meta.url != string.Empty){
					recoSucceedtoPlayVideo(meta.url);
				}else{
					Debug.Log ("----url is null");
				}
			break;
			// Unknown or missing types are only logged.
			default:
				Debug.Log ("----type is null");
			break;
		}
	}

	public void downZipData(string jsonStr){
		// Maps JSON keys assetPath, subpath, zip and ver onto the loader parameters.
		JsonData json = JsonMapper.ToObject (jsonStr);
		Parameters para = new Parameters ();
		para.assetPath = json ["assetPath"].ToString ();
		para.subPath = json ["subpath"].ToString ();
		para.zipFile = json ["zip"].ToString ();
		para.version = json ["ver"].ToString ();
		resourceLoaderTracker.downZip (para);
	}

    //【开启本地识别】
	private void loadLocalData(){
		Debug.Log("----loadLocalData start");
		//根据subpath读取地址
		Parameters para = new Parameters();
		// Requires bridge.localData to have been set by startReco's setup block.
		para.subPath = bridge.localData["subpath"].ToString(); 
		StartCoroutine(resourceLoaderTracker.loadLocalData(para));
		Debug.Log("----loadLocalData end");
	}

	public void startReco(string jsonStr){
		Debug.Log("----startReco:" + jsonStr);
		JsonData json = JsonMapper.ToObject(jsonStr);

		// setup is optional. When present, it stores the server path in PlayerPrefs, the integer
		// screenScale and the data object for local recognition.
		if(json.ContainsKey("setup")){
			PlayerPrefs.SetString("assetPath",json["setup"]["assetPath"].ToString());
			Debug.Log("----设置资源SERVER路径:"+PlayerPrefs.GetString("assetPath"));
			bridge.screenScale = int.Parse(json["setup"]["screenScale"].ToString());
			bridge.localData = json["data"];
		}

		// CLOUD and LOCAL load their scenes; any other type is ignored.
		switch(json["type"].ToString()){
			case "CLOUD":
				Debug.Log("----准备启动云识别");
			    SceneManager.LoadScene("2CloudReco");
				break;
			case "LOCAL":
				Debug.Log("----准备启动本地识别");
				SceneManager.LoadScene("3LocalReco");
				break;
			default:
			break;
		}

	}

}
