using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

#if UNITY_5_3_OR_NEWER
using UnityEngine.SceneManagement;
#endif

using LitJson;
using Vuforia;
using ICSharpCode.SharpZipLib.Zip;


public class ResourceLoaderTracker : MonoBehaviour, ITrackableEventHandler
{
	public Transform cloudRecoTarget;
	public Text downProgress;

	private bool showDownProgress = false;
	private string assetSubPath = string.Empty;
	private bool cloudRecoFound = false;
	private bool cloudRecoFoundFirstShowModel = true;
	private BramerenManager bramerenManager;

	private TrackableBehaviour mTrackableBehaviour;
	private int indicatorStep = 1;
	public WWW www = null;
	List<Material> thisMaterial;
	List<string> shaders;

	private Bridge bridge;
	private MainData cMainData;
	private int totalCount;
	private int doneCount;

	void Start ()
	{
		bramerenManager = GetComponent<BramerenManager>();
		bridge = FindObjectOfType<Bridge>();
		if (bramerenManager.IsCloudReco) {
			mTrackableBehaviour = cloudRecoTarget.GetComponent<TrackableBehaviour>();
			if (mTrackableBehaviour) {
				mTrackableBehaviour.RegisterTrackableEventHandler(this);
			}
			assetSubPath = "cloud/";
		} else {
			assetSubPath = "local/";
		}
	}

	void Update() 
	{
		if (bramerenManager.IsCloudReco && cloudRecoTarget) {
			if (downProgress) {
				if (showDownProgress && www != null 
					&& !www.isDone && www.error == null && cloudRecoFound)
				{
					downProgress.enabled = true;
					downProgress.text = "正在缓存" + (int)(www.progress * 100 + 0.5f) + "%";
				}
				else
					downProgress.enabled = false;
			}
			if (cloudRecoTarget.FindChild("model") != null && cloudRecoFound && cloudRecoFoundFirstShowModel) {
				OnTrackingFound();
				cloudRecoFoundFirstShowModel = false;
			}

		}

		if (SceneManager.GetActiveScene ().name == "1Idle") {
			if (showDownProgress && www != null 
				&& !www.isDone && www.error == null)
				bramerenManager.DownProgress(www.progress);
		}
	}

	public void OnTrackableStateChanged(
		TrackableBehaviour.Status previousStatus,
		TrackableBehaviour.Status newStatus)
	{
		if (newStatus == TrackableBehaviour.Status.DETECTED ||
		    newStatus == TrackableBehaviour.Status.TRACKED ||
		    newStatus == TrackableBehaviour.Status.EXTENDED_TRACKED) {
			Debug.Log ("----ResourceLoaderTracker----发现");
			cloudRecoFound = true;
		} else if (previousStatus == TrackableBehaviour.Status.NO_POSE 
			&& newStatus == TrackableBehaviour.Status.UNKNOWN) {
			return ;
		} else {
			Debug.Log("----ResourceLoaderTracker----丢失");
			cloudRecoFound = false;
			cloudRecoFoundFirstShowModel = true;
			if (bramerenManager.IsCloudReco)
				destroyModel();
		}
	}

	private void destroyModel() 
	{
		Transform _model = cloudRecoTarget.FindChild("model");
		if (_model != null) {
			Destroy (_model.gameObject);
			_model = null;
			Debug.Log("----实例销毁");
		}
		GetComponent<ModelInteractive>().target = null;
	}

	public void resetCloudReco() 
	{
		cloudRecoFound = false;
		cloudRecoFoundFirstShowModel = true;
		destroyModel();
	}

	private void OnTrackingFound()
	{
		Transform _model = cloudRecoTarget.FindChild("model");
		if (_model != null)
		{
			GetComponent<ModelInteractive>().target = _model;
			Debug.Log("----添加交互动作:" + GetComponent<ModelInteractive>().target);
			_model.localPosition = bramerenManager.currentAsset.position;
			_model.localEulerAngles = bramerenManager.currentAsset.rotation;
			_model.localScale = bramerenManager.currentAsset.scale;
			_model.gameObject.SetActive(true);
		}
	}

	void FixShader(GameObject go) 
	{
		thisMaterial = new List<Material>(6);
		shaders = new List<string>(6);
		MeshRenderer[] _MeshRenderers = go.GetComponentsInChildren<MeshRenderer>();
		int j = _MeshRenderers.Length;
		for (int i = 0; i < j; ++i)
		{
			int k = _MeshRenderers[i].materials.Length;
			for (int l=0; l<k; ++l)
			{
				var item = _MeshRenderers[i].materials[l];
				thisMaterial.Add(item);
				shaders.Add(item.shader.name);
			}
		}
		SkinnedMeshRenderer[] _SkinnedMeshRenderers = go.GetComponentsInChildren<SkinnedMeshRenderer>();
		j = _SkinnedMeshRenderers.Length;
		for (int i = 0; i < j; ++i)
		{
			int k = _SkinnedMeshRenderers[i].materials.Length;
			for (int l = 0; l<k; ++l)
			{
				var item = _SkinnedMeshRenderers[i].materials[l];
				thisMaterial.Add(item);
				shaders.Add(item.shader.name);
			}
		}
		for (int j1 = 0; j1 < thisMaterial.Count; ++j1) 
			thisMaterial[j1].shader = Shader.Find(shaders[j1]);
	}

	/// <summary>
	/// 删除历史版本
	/// </summary>
	/// <param name="path">目的路径</param>
	/// <param name="filename">文件名</param>
	/// <param name="newVersion">新版本版本</param>
	private void deleteHistoryVersion(string path, string filename, string newVersion) 
	{
		Debug.Log ("----查找历史版本");
		string[] files = Directory.GetFiles(path);
		foreach (string file in files)
		{
			string[] _file = Path.GetFileName(file).Split('_');
			if (_file.Length > 1 && _file[0] == filename && _file[1] != newVersion)
			{
				Debug.Log("----删除历史版本File: " + file);
				File.Delete(file);
			}
		}

		string[] folders = Directory.GetDirectories(path);
		foreach (string folder in folders)
		{
			string[] _file = folder.Substring(path.LastIndexOf('/') + 1).Split('_');
			if (_file.Length > 1 && _file[0] == filename && _file[1] != newVersion)
			{
				Debug.Log("----删除历史版本Folder: " + folder);
				deleteDirectory(folder);
			}
		}
	}

	private void deleteDirectory(string folder) 
	{
		string[] files = Directory.GetFiles(folder);
		foreach (string file in files)
		{
			File.Delete(file);
		}
		string[] folders = Directory.GetDirectories(folder);
		foreach (string fd in folders)
		{
			deleteDirectory(fd);
		}
		Directory.Delete(folder);
	}

	public void loadBundle(Parameters paras) 
	{
		Debug.Log ("----loadBundle start");
		paras.isCloudReco = bramerenManager.IsCloudReco;
		string localFile = Application.persistentDataPath + "/" + assetSubPath + paras.subPath + paras.bundleFile 
			+ (paras.version == string.Empty ? string.Empty : "_" + paras.version);
		Debug.Log (localFile);
		if (paras.onlyLocal || File.Exists(localFile)) {
			Debug.Log ("----从本地加载资源");
			if (!File.Exists(localFile)) {
				Debug.Log("----本地资源不存在:" + localFile);
			} else {
				StartCoroutine(loadBundleFromLocal(paras));
			}
		}
		else {
			Debug.Log ("----从网络加载资源");
			StartCoroutine(loadBundleFromServer(paras));
		}
		Debug.Log ("----loadBundle end");
	}

	IEnumerator loadBundleFromServer(Parameters paras) 
	{
		Debug.Log("----loadBundleFromServer start");
		showDownProgress = true;
		www = new WWW(paras.assetPath + paras.subPath + paras.bundleFile);
		Debug.Log("----URL:" + www.url);
		yield return www;
		if (www.error != null) {
			Debug.Log("----发生错误:" + www.error.ToString());
			showDownProgress = false;
		} else {
			string localPath = Application.persistentDataPath + "/" + assetSubPath + paras.subPath;
			if (!Directory.Exists(localPath)) {
				Directory.CreateDirectory(localPath);
			}
			string localFile = localPath + paras.bundleFile + (paras.version == string.Empty ? string.Empty : "_" + paras.version);
			if (!File.Exists(localFile)) {
				File.WriteAllBytes(localFile, www.bytes);
				Debug.Log("----文件写入本地成功:" + localFile);
			} else {
				Debug.Log("----文件写入失败！");
			}
			deleteHistoryVersion(localPath, paras.bundleFile, paras.version);
			paras.bundleInstance = www.assetBundle;
			loadAsset(paras);
			Debug.Log("----从网络加载资源成功");
		}
		showDownProgress = false;
		www.Dispose();
		www = null;
		Debug.Log("----loadBundleFromServer end");
	}

	IEnumerator loadBundleFromLocal(Parameters paras)
	{
		Debug.Log ("----loadBundleFromLocal start");
		www = new WWW("file:///" + Application.persistentDataPath + "/" + assetSubPath + paras.subPath 
			+ paras.bundleFile + (paras.version == string.Empty ? string.Empty : "_" + paras.version));
		Debug.Log("----URL:" + www.url);
		yield return www;
		if (www.error != null) {
			Debug.Log("----发生错误:" + www.error.ToString());
		} else {
			Debug.Log("----本地资源WWW请求成功");
			paras.bundleInstance = www.assetBundle;
			loadAsset(paras);
			Debug.Log("----从本地加载资源成功");
		}
		www.Dispose();
		www = null;
		Debug.Log ("----loadBundleFromLocal end");
	}

	void loadAsset(Parameters paras) 
	{
		Debug.Log("----loadAsset start");
		if (paras.isCloudReco) {
			Debug.Log("----云识别,开始LoadAsset:" + paras.prefabs[0]);
			UnityEngine.Object prefab = paras.bundleInstance.LoadAsset(paras.prefabs[0]);
			GameObject model = Instantiate(prefab) as GameObject;
			model.name = "model";
			model.transform.parent = cloudRecoTarget;
			FixShader(model);
			bridge.tempGO.Add(model);
		}
		else {
			Debug.Log ("----本地识别,开始LoadAllAssets");
			UnityEngine.Object[] prefabs = paras.bundleInstance.LoadAllAssets();
			Debug.Log ("----资源数量:" + prefabs.Length);
			for (int i = 0; i < prefabs.Length; ++i) {
				if (prefabs[i].GetType() == typeof(GameObject)) {
					GameObject model = Instantiate(prefabs[i]) as GameObject;
					Debug.Log ("----实例化:" + prefabs[i].name);
					FixShader(model);
					bridge.tempGO.Add(model);
				}
			}
			bridge.arStatus = ARSTATUS.AVAILABLE;
			bramerenManager.ARStatus(bridge.arStatus);
			loadDataSet();
			bridge.arStatus = ARSTATUS.INITIALIZED;
			bramerenManager.ARStatus(bridge.arStatus);
		}
		Debug.Log("----实例化完成");
		paras.bundleInstance.Unload(false);
		paras.bundleInstance = null;
		bramerenManager.GC_Collect();
		Debug.Log("----loadAsset end");
	}

	public void downZip(Parameters paras) {
		StartCoroutine("loadZipFromServer", paras);
	}

	IEnumerator loadZipFromServer(Parameters paras) {
		string localPath = Application.persistentDataPath + "/" + assetSubPath + paras.subPath;
		showDownProgress = true;
		bramerenManager.DownStatus(DOWNSTATUS.DOWNING);
		www = new WWW(paras.assetPath + paras.subPath + paras.zipFile);
		yield return www;
		Debug.Log(www.url);
		if (www.error != null) {
			Debug.Log("----发生错误:" + www.error.ToString());
			showDownProgress = false;
			bramerenManager.DownStatus(DOWNSTATUS.DOWNERROR);
		} else {
			if (!Directory.Exists(localPath)) {
				Directory.CreateDirectory(localPath);
			}
			// 覆盖重名文件
			string localzipfile = localPath + paras.zipFile;
			if (File.Exists(localzipfile))
				File.Delete(localzipfile);
			File.WriteAllBytes(localzipfile, www.bytes);
			Debug.Log("----文件写入本地成功:" + localPath + paras.zipFile);
			Parameters _paras = new Parameters();
			_paras.zipFile = localzipfile;
			_paras.version = paras.version;
			StartCoroutine(UnzipWithPath(_paras));
			Debug.Log("----删除历史版本");
			deleteHistoryVersion(localPath, Path.GetFileNameWithoutExtension(localzipfile), paras.version);
			bramerenManager.DownStatus(DOWNSTATUS.DOWNEND);
		}
		showDownProgress = false;
		www.Dispose();
		www = null;
	}

	IEnumerator UnzipWithPath(Parameters paras)
	{
		Debug.Log(Path.GetDirectoryName(paras.zipFile));
		string dirPath = Path.GetDirectoryName(paras.zipFile) 
			+ "/" + Path.GetFileNameWithoutExtension(paras.zipFile) + "_" + paras.version;
		if (!Directory.Exists(dirPath)) {
			Directory.CreateDirectory(dirPath);
		}
		Debug.Log("开始解压,目标路径:" + dirPath);
		bramerenManager.DownStatus(DOWNSTATUS.EXTRACTING);
		ZipEntry zip = null;
		ZipInputStream zipInStream = new ZipInputStream(System.IO.File.OpenRead(paras.zipFile));// 文件流
		while ((zip = zipInStream.GetNextEntry()) != null)
		{
			Debug.Log("----文件:" + zip.Name + ", zipStream: " + zipInStream);
			try {
				UnzipFile(zip, zipInStream, dirPath);
			}
			catch (Exception) {
				Debug.Log("----解压失败");
				bramerenManager.DownStatus(DOWNSTATUS.EXTRACTERROR);
				zipInStream.Close();
				throw;
			}
			doneCount ++;
			if (doneCount % indicatorStep == 0)
				yield return new WaitForEndOfFrame();
		}
		try {
			zipInStream.Close();
		}
		catch (Exception ex) {
			Debug.Log("----解压失败");
			bramerenManager.DownStatus(DOWNSTATUS.EXTRACTERROR);
			throw ex;
		}
		Debug.Log("----解压完成：" + paras.zipFile);
		bramerenManager.DownStatus(DOWNSTATUS.EXTRACTEND);
		System.IO.File.Delete(paras.zipFile);
	}

	private static void UnzipFile(ZipEntry zip, ZipInputStream zipInStream, string dirPath)
	{
		if (!string.IsNullOrEmpty(zip.Name))
		{
			string path = dirPath + "/" + zip.Name;
			if (!IsInsideFolder(path, dirPath))
			{
				Debug.Log("----跳过目录外的文件:" + zip.Name);
				return;
			}
			if (IsDirectory(path))
			{
				if (!System.IO.Directory.Exists(path))
				{
					System.IO.Directory.CreateDirectory(path);
				}
			}
			else
			{
				System.IO.Directory.CreateDirectory(Path.GetDirectoryName(path));
				if (System.IO.File.Exists(path))
					System.IO.File.Delete(path);
				System.IO.FileStream fileStream = System.IO.File.Create(path);
				int size = 2048;
				byte[] buffer = new byte[2048];
				while (true)
				{
					size = zipInStream.Read(buffer, 0, buffer.Length);
					if (size > 0)
					{
						fileStream.Write(buffer, 0, size);
					}
					else
					{
						break;
					}
				}
				fileStream.Close();
			}
		}
	}

	private static bool IsInsideFolder(string path, string folder)
	{
		string baseFull = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
			+ Path.DirectorySeparatorChar;
		string targetFull = Path.GetFullPath(path);
		return targetFull.StartsWith(baseFull, StringComparison.Ordinal);
	}

	private static bool IsDirectory(string path)
	{
		if (path[path.Length - 1] == '/')
		{
			return true;
		}
		return false;
	}

	bool initLocalScene(MainData mainData) {
		Debug.Log ("----initLocalSence start");
		Parameters paras = new Parameters();
		paras.bundleFile = mainData.bundle;
		paras.subPath = mainData.subpath;
		paras.onlyLocal = true;
		if (paras.bundleFile != string.Empty) loadBundle(paras);
		else if (!bramerenManager.IsCloudReco) loadDataSet();
		Debug.Log ("----initLocalSence end");
		return true;
	}

	public IEnumerator loadLocalData(Parameters paras) {
		Debug.Log("----loadLocalData start");
		showDownProgress = false;
		string jsonfile = "file:///" + Application.persistentDataPath + "/local/" + paras.subPath + "main.json";
		WWW www = new WWW (jsonfile);
		yield return www;
		Debug.Log (www.url);
		if (www.error != null) {
			Debug.Log ("----发生错误:" + www.error.ToString ());
		} else {
			Debug.Log(www.text);
			MainData mainData = new MainData (www.text);
			mainData.subpath = paras.subPath;
			bridge.xmlfile = Application.persistentDataPath + "/local/" + mainData.subpath + mainData.xml;
			PlayerPrefs.SetString("localPath", Application.persistentDataPath + "/local/" + mainData.subpath);
			bridge.localRecoHtmls = mainData.htmls;
			bridge.localRecoVideos = mainData.videos;
			bridge.localRecoJsons = mainData.jsons;
			yield return initLocalScene(mainData);
			Debug.Log("----loadLocalData end");
		}
		www.Dispose();
		www = null;
	}

	void loadDataSet() 
	{
		ObjectTracker objectTracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
		DataSet dataSet = objectTracker.CreateDataSet();
		if (dataSet.Load(bridge.xmlfile, VuforiaUnity.StorageType.STORAGE_ABSOLUTE)) {
			objectTracker.Stop();
			objectTracker.ActivateDataSet(dataSet);
			objectTracker.Start();
			Debug.Log("----数据集加载成功:" + bridge.xmlfile);
			initTrackable();
		} else {
			Debug.LogError("----数据集加载失败:" + bridge.xmlfile);
		}
	}

	public void initTrackable()
	{
		IEnumerable<TrackableBehaviour> tbs = TrackerManager.Instance.GetStateManager().GetTrackableBehaviours();
		foreach (TrackableBehaviour tb in tbs)
		{
			if (bridge.localRecoHtmls.ContainsKey(tb.TrackableName) 
				|| bridge.localRecoVideos.ContainsKey(tb.TrackableName) 
				|| bridge.localRecoJsons.ContainsKey(tb.TrackableName)) {
				tb.gameObject.name = tb.TrackableName;
				tb.gameObject.AddComponent<DefaultTrackableEventHandler>();
				tb.gameObject.AddComponent<TurnOffBehaviour>();
			}
		}
	}
}
