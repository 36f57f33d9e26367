/*
 * Reacts to a trackable on the same object changing status. On Start it registers with that
 * TrackableBehaviour. On each change it enables the child renderers only for DETECTED, TRACKED or
 * EXTENDED_TRACKED. When the trackable is found and local recognition is on, its name is looked up
 * in Bridge's HTML, video and JSON tables, in that order. The first match is passed to the
 * matching BramerenManager method.
 */
using UnityEngine;
using Vuforia;

//本地印章识别: 识别到的印章交给原生
public class DefaultTrackableEventHandler : MonoBehaviour, ITrackableEventHandler {

	private TrackableBehaviour mTrackableBehaviour;

	void Start () {
		mTrackableBehaviour = GetComponent<TrackableBehaviour>();
		if (mTrackableBehaviour) {
			mTrackableBehaviour.RegisterTrackableEventHandler(this);
		}
	}

	public void OnTrackableStateChanged(
		TrackableBehaviour.Status previousStatus,
		TrackableBehaviour.Status newStatus)
	{
		bool found = newStatus == TrackableBehaviour.Status.DETECTED ||
			newStatus == TrackableBehaviour.Status.TRACKED ||
			newStatus == TrackableBehaviour.Status.EXTENDED_TRACKED;
		foreach (Renderer component in GetComponentsInChildren<Renderer>()) {
			component.enabled = found;
		}
		if (found) {
			OnTrackingFound();
		}
	}

	private void OnTrackingFound()
	{
		BramerenManager bramerenManager = FindObjectOfType<BramerenManager>();
		Bridge bridge = FindObjectOfType<Bridge>();
		string name = mTrackableBehaviour.TrackableName;
		//是否开启印章识别
		if (!bramerenManager.localRecoStatus) {
			return;
		}
		if (bridge.localRecoHtmls.ContainsKey(name)) {
			bramerenManager.recoSucceedtoHTML(bridge.localRecoHtmls[name].ToString());
		} else if (bridge.localRecoVideos.ContainsKey(name)) {
			bramerenManager.recoSucceedtoPlayVideo(bridge.localRecoVideos[name].ToString());
		} else if (bridge.localRecoJsons.ContainsKey(name)) {
			// For example, the name s1 with the JSON {"n":1} gives {"id":"s1","data":{"n":1}},
			// with the JSON inserted as it stands.
			bramerenManager.recoSucceed("{\"id\":\"" + name + "\",\"data\":" + bridge.localRecoJsons[name] + "}");
		}
	}
}
