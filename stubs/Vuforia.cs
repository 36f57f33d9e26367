// Stand-in for Vuforia (camera, object tracker, data sets, trackables and cloud reco). Vuforia cannot
// run here, so this holds only what src/ and example/ call: the camera and tracker are plain state,
// a data set is read from its XML, and the host sets what the camera sees with SetStatus.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace Vuforia
{
    public class CameraDevice
    {
        public enum CameraDirection { CAMERA_DEFAULT, CAMERA_BACK, CAMERA_FRONT }

        public static CameraDevice Instance { get; } = new CameraDevice();
        private bool initialized, active;
        private CameraDirection direction;

        public bool Init(CameraDirection cameraDirection)
        {
            if (initialized) return false;
            initialized = true;
            direction = cameraDirection;
            return true;
        }

        public bool Deinit()
        {
            Stop();
            initialized = false;
            return true;
        }

        public bool Start() => active = initialized;
        public bool Stop() { active = false; return true; }
        public bool IsActive() => active;

        // The torch needs a running camera.
        public bool SetFlashTorchMode(bool on) => active;
    }

    // What Vuforia's AR camera brings up in a recognition scene: the camera and the ObjectTracker.
    public class VuforiaManager
    {
        public static VuforiaManager Instance { get; } = new VuforiaManager();
        internal bool initialized;

        public void Init()
        {
            initialized = true;
            CameraDevice.Instance.Init(CameraDevice.CameraDirection.CAMERA_DEFAULT);
            CameraDevice.Instance.Start();
            TrackerManager.Instance.GetTracker<ObjectTracker>().Start();
        }

        public void Deinit()
        {
            initialized = false;
            TrackerManager.Instance.GetTracker<ObjectTracker>().Stop();
            CameraDevice.Instance.Deinit();
        }
    }

    public static class VuforiaRuntimeUtilities
    {
        public static bool IsVuforiaEnabled() => VuforiaManager.Instance.initialized;

        public static void ForceDisableTrackables()
        {
            foreach (TrackableBehaviour trackable in Engine.Live<TrackableBehaviour>()) trackable.enabled = false;
        }
    }

    public class VideoBackgroundManager
    {
        public static VideoBackgroundManager Instance { get; } = new VideoBackgroundManager();
        private bool enabled = true;
        public void SetVideoBackgroundEnabled(bool value) { enabled = value; }
    }

    public class VuforiaUnity
    {
        public enum StorageType { STORAGE_APP, STORAGE_APPRESOURCE, STORAGE_ABSOLUTE }
    }

    public class TrackerManager
    {
        public static TrackerManager Instance { get; } = new TrackerManager();
        private readonly ObjectTracker objectTracker = new ObjectTracker();
        public T GetTracker<T>() where T : ObjectTracker => objectTracker as T;
        public StateManager GetStateManager() => new StateManager();
    }

    public class StateManager
    {
        public IEnumerable<TrackableBehaviour> GetTrackableBehaviours() => Engine.Live<TrackableBehaviour>();
    }

    public class ObjectTracker
    {
        internal bool active;
        public TargetFinder TargetFinder { get; } = new TargetFinder();
        public bool Start() => active = true;
        public void Stop() { active = false; }
        public DataSet CreateDataSet() => new DataSet();

        // Each target of the data set gets a GameObject with its TrackableBehaviour.
        public bool ActivateDataSet(DataSet dataSet)
        {
            foreach (string name in dataSet.targets)
                new GameObject(name).AddComponent<TrackableBehaviour>().TrackableName = name;
            return true;
        }
    }

    // Cloud results are handed in by the native app here, so the finder holds no trackables of its own.
    public class TargetFinder
    {
        public void ClearTrackables(bool destroyGameObjects) { }
    }

    public class DataSet
    {
        internal List<string> targets = new List<string>();

        // Every element with a name under Tracking is a target; false when the file can't be read.
        public bool Load(string path, VuforiaUnity.StorageType storageType)
        {
            try
            {
                targets = XDocument.Load(path).Descendants("Tracking").Elements()
                    .Select(target => (string)target.Attribute("name")).Where(name => name != null).ToList();
                return true;
            }
            catch (System.Exception) { return false; }
        }
    }

    public interface ITrackableEventHandler
    {
        void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus);
    }

    public class TrackableBehaviour : MonoBehaviour
    {
        public enum Status { UNKNOWN, UNDEFINED, NOT_FOUND, NO_POSE, DETECTED, TRACKED, EXTENDED_TRACKED }

        private readonly List<ITrackableEventHandler> handlers = new List<ITrackableEventHandler>();
        private Status status = Status.UNKNOWN;
        public string TrackableName { get; set; }

        public void RegisterTrackableEventHandler(ITrackableEventHandler handler) { handlers.Add(handler); }

        // The camera sees (or loses) this target; nothing is seen while the camera or tracker is stopped.
        public void SetStatus(Status newStatus)
        {
            if (!enabled || !CameraDevice.Instance.IsActive() || !TrackerManager.Instance.GetTracker<ObjectTracker>().active) return;
            Status previous = status;
            status = newStatus;
            foreach (ITrackableEventHandler handler in handlers.ToList())
                Engine.Invoke(() => handler.OnTrackableStateChanged(previous, newStatus));
        }
    }

    public class CloudRecoBehaviour : MonoBehaviour
    {
        public bool CloudRecoEnabled = true;
        public bool CloudRecoInitialized { get; private set; }
        void Start() { CloudRecoInitialized = true; }
    }

    public class TurnOffBehaviour : MonoBehaviour { }
}
