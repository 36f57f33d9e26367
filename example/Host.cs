// The start: plays Unity and the native Android app for the scripts in src/. It builds each scene's
// objects as the scenes would, starts on "0Main", and reads one command a line from standard input:
//   OBJECT METHOD [TEXT]   the native app's UnitySendMessage
//   track NAME STATUS      the camera sees (or loses) a trackable
//   touch DX DY            one frame of a one-finger drag
//   click OBJECT           a pointer click
using System;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Vuforia;

public static class Host
{
    /// <summary>
    /// Each simulated frame advances Time.deltaTime by 0.02 s, so 50 frames make one second of game
    /// time, however long they take on the wall clock.
    /// </summary>
    const float FrameTime = 0.02f;

    /// <summary>
    /// The data folder is the first argument or "data" under the working directory; reading stops
    /// at end of input, and blank lines are skipped.
    /// </summary>
    public static void Main(string[] args)
    {
        Start(args.Length > 0 ? args[0] : "data");
        string line;
        while ((line = Console.ReadLine()) != null)
            if (line.Trim() != "") Handle(line);
    }

    // Returns what was printed: the Debug.Log lines and the calls to the native app.
    public static string Start(string dataPath)
    {
        // Clearing the engine first lets Start run more than once in one process without keeping
        // the last run's objects, coroutines, PlayerPrefs, native calls or output.
        Engine.Reset();
        Directory.CreateDirectory(dataPath);
        Application.persistentDataPath = Path.GetFullPath(dataPath);
        Application.platform = RuntimePlatform.Android;
        Screen.width = 1080;
        Screen.height = 1920;
        // Removing before adding keeps Build subscribed exactly once, even when Start is called
        // again.
        SceneManager.sceneLoaded -= Build;
        SceneManager.sceneLoaded += Build;
        // This only queues the scene, so Build runs inside the first frame of RunFrames, when the
        // queued load fires sceneLoaded.
        SceneManager.LoadScene("0Main");
        return RunFrames();
    }

    public static string Handle(string line)
    {
        // With a count of 3 the last word keeps its spaces; for example, "Bridge SetData a b c"
        // gives "Bridge", "SetData" and "a b c".
        string[] words = line.Trim().Split(' ', 3);
        try
        {
            // A command with too few words throws IndexOutOfRangeException, which the catch below
            // prints as an error line; "track CloudTarget" with no status is one such case.
            switch (words[0])
            {
                case "track":
                    // Enum.Parse is case-sensitive here, so "tracked" throws and is reported,
                    // while "TRACKED" is accepted.
                    TrackableBehaviour.Status status = Enum.Parse<TrackableBehaviour.Status>(words[2]);
                    // Every live trackable with that name gets the status; SetStatus ignores it
                    // while the trackable is disabled or the camera or tracker is stopped.
                    foreach (TrackableBehaviour trackable in TrackerManager.Instance.GetStateManager().GetTrackableBehaviours())
                        if (trackable.TrackableName == words[1]) trackable.SetStatus(status);
                    break;
                case "touch":
                    // The drag exists for exactly one frame and is cleared afterwards, so the
                    // frames that RunFrames adds next see no touch.
                    Input.touches = new[] { new Touch { phase = TouchPhase.Moved, deltaPosition = new Vector2(float.Parse(words[1]), float.Parse(words[2])) } };
                    Engine.Frame(FrameTime);
                    Input.touches = new Touch[0];
                    break;
                case "click":
                    // An unknown object name makes Find return null, so the call throws and the
                    // catch prints it.
                    foreach (IPointerClickHandler handler in GameObject.Find(words[1]).GetComponents<IPointerClickHandler>())
                        handler.OnPointerClick(new PointerEventData());
                    break;
                default:
                    GameObject target = GameObject.Find(words[0]);
                    if (target == null) Debug.Log("SendMessage: object " + words[0] + " not found");
                    else target.SendMessage(words[1], words.Length > 2 ? words[2] : "");
                    break;
            }
        }
        catch (Exception e) { Debug.LogError(e.Message); }
        // Frames still run after a failed command, so any work already queued goes on.
        return RunFrames();
    }

    // Frames until no coroutine waits and no scene load is queued: at least 2, at most 10 s.
    static string RunFrames()
    {
        Stopwatch clock = Stopwatch.StartNew();
        // The && binds tighter than the ||, so the first 2 frames always run; after that the loop
        // stops once Engine.Idle is true or 10 000 ms have passed. With nothing pending, exactly 2
        // frames run.
        for (int frames = 0; frames < 2 || !Engine.Idle && clock.ElapsedMilliseconds < 10000; frames++)
        {
            Engine.Frame(FrameTime);
            // The short sleep lets a background download make progress without the loop spinning
            // at full speed.
            if (!Engine.Idle) Thread.Sleep(5);
        }
        // Clearing after reading means each call returns only the lines printed since the last
        // Start or Handle.
        string printed = Engine.Output.ToString();
        Engine.Output.Clear();
        return printed;
    }

    // The scenes, with the fields their inspectors set.
    static void Build(Scene scene, LoadSceneMode mode)
    {
        // A scene name that is not listed here loads with no objects at all.
        switch (scene.name)
        {
            case "0Main":
                new GameObject("Bridge").AddComponent<Bridge>();
                new GameObject("Dlight");
                break;
            case "1Idle":
                BramerenManager manager = Manager(false);
                UnitTest unitTest = new GameObject("UnitTest").AddComponent<UnitTest>();
                unitTest.bramerenManager = manager;
                unitTest.resourceLoaderTracker = manager.GetComponent<ResourceLoaderTracker>();
                break;
            case "2CloudReco":
                Recognition(true);
                break;
            case "3LocalReco":
                Recognition(false);
                break;
            case "test":
                new GameObject("ARCamera");
                new GameObject("test").AddComponent<test>();
                break;
        }
    }

    /// <summary>
    /// All three components sit on one object, so GetComponent on the manager finds the
    /// ResourceLoaderTracker.
    /// </summary>
    static BramerenManager Manager(bool cloud)
    {
        GameObject go = new GameObject("BramerenManager");
        BramerenManager manager = go.AddComponent<BramerenManager>();
        manager.IsCloudReco = cloud;
        go.AddComponent<ResourceLoaderTracker>();
        go.AddComponent<ModelInteractive>();
        return manager;
    }

    static void Recognition(bool cloud)
    {
        new GameObject("ARCamera");
        // The camera and tracker must be running before any track command arrives; otherwise
        // SetStatus ignores it.
        VuforiaManager.Instance.Init();
        if (cloud)
        {
            GameObject recognition = new GameObject("CloudRecognition");
            recognition.AddComponent<CloudRecoBehaviour>();
            GameObject scanLine = new GameObject("ScanLine");
            scanLine.transform.parent = recognition.transform;
            recognition.AddComponent<CloudRecoEventHandler>().scanLine = scanLine;
            GameObject cloudTarget = new GameObject("CloudTarget");
            // The name matches what the command "track CloudTarget STATUS" looks for.
            cloudTarget.AddComponent<TrackableBehaviour>().TrackableName = "CloudTarget";
            ResourceLoaderTracker loader = Manager(true).GetComponent<ResourceLoaderTracker>();
            loader.cloudRecoTarget = cloudTarget.transform;
            loader.downProgress = new GameObject("DownProgress").AddComponent<Text>();
        }
        else Manager(false);

        GameObject popUI = new GameObject("PointPopUI");
        // The pop-up canvas starts disabled.
        popUI.AddComponent<Canvas>().enabled = false;
        popUI.AddComponent<CanvasScaler>();
        GameObject image = new GameObject("Image");
        image.transform.parent = popUI.transform;
        image.AddComponent<RectTransform>();
        popUI.AddComponent<PointPopUI>().image = image.AddComponent<Image>();

        Point popPoint = NewPoint("PointPOPUI", PointType.POPUI);
        popPoint.pOPUISetting.textures = new[] { BlankTexture("pop0"), BlankTexture("pop1") };
        popPoint.pOPUISetting.FPS = 5;
        popPoint.pOPUISetting.idleTime = 0;
        NewPoint("PointHTML", PointType.HTML).hTMLSetting.url = "http://localhost:8000/point.html";
        NewPoint("PointVIDEO", PointType.VIDEO).vIDEOSetting.path = "/sdcard/point.mp4";
        Point jsonPoint = NewPoint("PointJSON", PointType.JSON);
        jsonPoint.jSONSetting.id = " p1 ";
        jsonPoint.jSONSetting.data = "{\"n\":1}";
        new GameObject("test").AddComponent<test>();
    }

    /// <summary>
    /// All four settings are created whatever the type, so a script that reads another type's
    /// setting gets an object rather than null.
    /// </summary>
    static Point NewPoint(string name, PointType type)
    {
        Point point = new GameObject(name).AddComponent<Point>();
        point.pointType = type;
        point.pOPUISetting = new Point.Setting();
        point.hTMLSetting = new Point.HTMLSetting();
        point.vIDEOSetting = new Point.VIDEOSetting();
        point.jSONSetting = new Point.JSONSetting();
        return point;
    }

    static Texture2D BlankTexture(string name)
    {
        Texture2D texture = new Texture2D(200, 100);
        texture.name = name;
        return texture;
    }
}
