/*
 * Holds asset loading settings: paths, bundle and zip file names, a version, flags for local-only
 * use and cloud recognition, a loaded AssetBundle and a list of prefab names. Every value is a
 * plain get and set; only assetPath receives an initial value, read from PlayerPrefs when
 * constructed.
 */
using System.Collections.Generic;

using UnityEngine;



public class Parameters {


private AssetBundle _bundleInstance;

public List<string> prefabs=new List<string>();





private string _assetPath=string.Empty;



public string assetPath {get { return _assetPath; } set { _assetPath=value; } }





private string _subPath=string.Empty;



public string subPath {get { return _subPath; } set { _subPath=value; } }





private string _bundleFile=string.Empty;



public string bundleFile {get { return _bundleFile; } set { _bundleFile=value; } }



/// <summary>
/// The bundle is only stored here; this class neither loads nor unloads it.
/// </summary>
public AssetBundle bundleInstance{get { return _bundleInstance; } set { _bundleInstance=value; } }





private string _zipFile=string.Empty;



public string zipFile {get { return _zipFile; } set { _zipFile=value; } }



private string _version=string.Empty;



public string version {get { return _version; } set { _version=value; } }





private bool _onlyLocal;

public bool onlyLocal {get { return _onlyLocal; } set { _onlyLocal=value; } }



private bool _isCloudReco;

public bool isCloudReco {get { return _isCloudReco; } set { _isCloudReco=value; } }







public Parameters() {

// PlayerPrefs.GetString returns its empty default when nothing was saved under this key.
_assetPath= PlayerPrefs.GetString ("assetPath");

}



}
