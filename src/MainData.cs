/*
 * Parses a configuration JSON string into the xml and bundle names and three maps from target name
 * to para, one each for HTML, VIDEO and JSON targets; entries of any other type are skipped.
 * Target wraps the name and para of a single entry.
 */
using System.Collections.Generic;

using UnityEngine;

using LitJson;



public class MainData {


public Dictionary < string,object >  htmls;



public Dictionary < string,object >  videos;


public Dictionary < string,object >  jsons;





private string _xml = string.Empty ;



public string xml { get { return _xml ; } }



private string _bundle = string.Empty ;



public string bundle { get { return _bundle ; } }



private string _subpath = string.Empty ;



/// <summary>
/// subpath is the only settable value and is not filled by the constructor.
/// </summary>
public string subpath { get { return _subpath ; } set { _subpath=value; }}





public MainData(string jsonStr){



JsonData mdsJSON=JsonMapper.ToObject(jsonStr);



// xml, bundle and targets are read without checks, so the input must carry all three keys.
_xml= mdsJSON["xml"].ToString();



_bundle= mdsJSON["bundle"].ToString();





htmls=new Dictionary < string,object >() ;



videos=new Dictionary < string,object >() ;



jsons=new Dictionary < string,object >() ;



// Every entry needs type, name and para. Dictionary.Add throws on a name repeated within one type:
// two VIDEO entries named a fail, while an HTML a and a VIDEO a both load.
for(int n=0;n < mdsJSON["targets"].Count; n++){



switch (mdsJSON["targets"][n]["type"].ToString()) {



case "HTML":



htmls.Add(mdsJSON["targets"][n]["name"].ToString(),mdsJSON["targets"][n]["para"].ToString());



break;



case "VIDEO":



videos.Add(mdsJSON["targets"][n]["name"].ToString(),mdsJSON["targets"][n]["para"].ToString());



break;



case "JSON":



jsons.Add(mdsJSON["targets"][n]["name"].ToString(),mdsJSON["targets"][n]["para"].ToString());



break;



default:



break;
}



}



}


}

public class Target{



private string _name = string.Empty ;
public string name {get { return _name ; } set { _name =value ; } }


private string _para = string.Empty ;
public string para {get { return _para ; } set { _para =value ; } }





/// <summary>
/// Expects an object with name and para keys; both values are stored as their string form.
/// </summary>
public Target(JsonData data) {
name=data["name"].ToString();



para= data["para"].ToString();



}



}
