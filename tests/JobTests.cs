// One test a job of shared/JOBS.md, through the start's scenes and line handler, then the rules the
// jobs rest on. Each test makes its own data in temporary folders and hands it over as file:/// paths.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Vuforia;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// xUnit builds a new JobTests for each test, so every test gets its own data and served folders.
/// Parallel runs are turned off for the assembly because the tests share the scene, PlayerPrefs and
/// Engine state.
/// </summary>
public class JobTests : IDisposable
{
    /// <summary>
    /// The three targets cover the HTML, VIDEO and JSON types. Their names match the three
    /// ImageTarget names in the stamps.xml that Package writes, and "bundle":"models" names the
    /// models entry of that package.
    /// </summary>
    const string Manifest = "{\"xml\":\"stamps.xml\",\"bundle\":\"models\",\"targets\":[{\"type\":\"HTML\",\"name\":\"stampA\",\"para\":\"http://localhost/a\"},"
        + "{\"type\":\"VIDEO\",\"name\":\"stampB\",\"para\":\"/sdcard/b.mp4\"},{\"type\":\"JSON\",\"name\":\"stampC\",\"para\":\"{\\\"k\\\":1}\"}]}";
    /// <summary>
    /// A MODEL meta with an empty url, whose asset car at version 2 lives under subpath c/. The
    /// cloud tests expect it to be cached as cloud/c/car_2 and placed with position (1,2,3),
    /// rotation y 90 and scale 2.
    /// </summary>
    const string Model = "{\"type\":\"MODEL\",\"url\":\"\",\"desc\":\"\",\"asset\":{\"name\":\"car\",\"version\":\"2\",\"subpath\":\"c/\",\"prefab\":\"car\","
        + "\"position\":{\"x\":1,\"y\":2,\"z\":3},\"rotation\":{\"x\":0,\"y\":90,\"z\":0},\"scale\":{\"x\":2,\"y\":2,\"z\":2}}}";

    /// <summary>
    /// The folder handed to Host.Start. The tests look in it for the local/ and cloud/ caches.
    /// </summary>
    readonly string data = Directory.CreateTempSubdirectory().FullName;
    readonly string served = Directory.CreateTempSubdirectory().FullName;

    /// <summary>
    /// Writes served/c/car, which is where the meta's subpath c/ plus asset name car points. The
    /// cloud model test and the FixShader test both load from it.
    /// </summary>
    public JobTests()
    {
        Host.Start(data);
        Directory.CreateDirectory(served + "/c");
        File.WriteAllText(served + "/c/car", "car.prefab\n");
    }

    public void Dispose()
    {
        // The engine is reset before the folders are deleted, so no engine state still points at
        // them.
        Engine.Reset();
        Directory.Delete(data, true);
        Directory.Delete(served, true);
    }

    /// <summary>
    /// Lines go to Host.Handle in order, and their output is joined into one string, so one
    /// Contains or IndexOf check can span several lines.
    /// </summary>
    static string Run(params string[] lines) => string.Concat(lines.Select(Host.Handle));
    static T Find<T>(string name) => GameObject.Find(name).GetComponent<T>();
    static string Scene() => SceneManager.GetActiveScene().name;

    /// <summary>
    /// The zip is fetched from served with an empty subpath. The tests expect it unpacked into
    /// data/local/&lt;zip name without .zip&gt;_&lt;ver&gt;, for example pkg.zip with ver 1 gives
    /// local/pkg_1.
    /// </summary>
    string DownZip(string zip, string ver) =>
        Run("BramerenManager downZipData {\"assetPath\":\"file://" + served + "/\",\"subpath\":\"\",\"zip\":\"" + zip + "\",\"ver\":\"" + ver + "\"}");

    /// <summary>
    /// The default subpath pkg_1/ is the folder that DownZip("pkg.zip", "1") produces. screenScale
    /// is sent as the string "2" and read back as the number 2.
    /// </summary>
    string StartReco(string type, string subpath = "pkg_1/", string assetPath = null) =>
        Run("BramerenManager startReco {\"type\":\"" + type + "\",\"data\":{\"subpath\":\"" + subpath + "\"},\"setup\":{\"assetPath\":\""
            + (assetPath ?? "file://" + served + "/") + "\",\"screenScale\":\"2\"}}");

    void Package(string name, params (string entry, string text)[] extra)
    {
        // ZipArchiveMode.Create throws if the file already exists, so any earlier package of the
        // same name is removed first.
        File.Delete(served + "/" + name);
        using ZipArchive zip = ZipFile.Open(served + "/" + name, ZipArchiveMode.Create);
        // The extra entries come after these three. An extra entry with one of these names adds a
        // second entry rather than replacing the first.
        var entries = new[] { ("main.json", Manifest), ("models", "car.prefab\nhouse.prefab\n"),
            ("stamps.xml", "<QCARConfig><Tracking><ImageTarget name=\"stampA\"/><ImageTarget name=\"stampB\"/><ImageTarget name=\"stampC\"/></Tracking></QCARConfig>") };
        // Each entry's writer is disposed before the next CreateEntry call, because a zip in
        // Create mode allows only one open entry stream at a time.
        foreach ((string entry, string text) in entries.Concat(extra))
            using (StreamWriter writer = new StreamWriter(zip.CreateEntry(entry).Open())) writer.Write(text);
    }

    /// <summary>
    /// Only the startReco output is returned. The download's output is dropped.
    /// </summary>
    string Local()
    {
        Package("pkg.zip");
        DownZip("pkg.zip", "1");
        return StartReco("LOCAL");
    }

    // Answers one request with half of a 100-byte body and holds the rest back.
    static string HalfServer()
    {
        // Port 0 lets the OS pick a free port, which is read back from LocalEndpoint for the
        // returned URL.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // Only one client is accepted, so each URL serves a single request.
        Task.Run(async () =>
        {
            using TcpClient client = await listener.AcceptTcpClientAsync();
            NetworkStream stream = client.GetStream();
            // The request is read once and not parsed. Any request gets the same reply.
            await stream.ReadAsync(new byte[4096]);
            // The header promises 100 bytes but only 50 follow, so a reader sees 50/100 = 0.5. The
            // tests expect this as _DownProgress(0.5) and as 50%.
            await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 100\r\n\r\n" + new string('x', 50)));
            // The connection stays open with the body unfinished for five seconds, which keeps the
            // download running while the test acts on it.
            await Task.Delay(5000);
            listener.Stop();
        });
        return "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
    }

    static void FramesUntil(Func<bool> done)
    {
        // Up to 300 frames of 0.02 s game time, each with 10 ms of real sleep, gives background
        // work a few seconds. On timeout it returns quietly and the assert that follows reports
        // the failure.
        for (int i = 0; i < 300 && !done(); i++)
        {
            Engine.Frame(0.02f);
            Thread.Sleep(10);
        }
    }

    [Fact]
    public void Start_KeepsBridgeAndDlightAndReportsUnavailableInIdle()
    {
        // Starting again returns the printed output, which the constructor's call throws away.
        string printed = Host.Start(data);
        Assert.Equal("1Idle", Scene());
        Assert.NotNull(GameObject.Find("Dlight"));
        Assert.NotNull(Object.FindObjectOfType<Bridge>());
        Assert.Contains("native: _ARStatus(0)", printed);
    }

    [Fact]
    public void StartReco_KeepsSetupAndOpensItsScene()
    {
        // A type other than LOCAL or CLOUD leaves the scene in 1Idle.
        Run("BramerenManager startReco {\"type\":\"OTHER\",\"data\":{}}");
        Assert.Equal("1Idle", Scene());
        StartReco("LOCAL");
        Bridge bridge = Object.FindObjectOfType<Bridge>();
        Assert.Equal("3LocalReco", Scene());
        Assert.Equal(2, bridge.screenScale);
        Assert.Equal("pkg_1/", bridge.localData["subpath"].ToString());
        Assert.Equal("file://" + served + "/", PlayerPrefs.GetString("assetPath"));
    }

    [Fact]
    public void LocalReco_LoadsThePackageAndHandsEachTargetOnceWhileRecoIsOn()
    {
        string printed = Local();
        // Status 1 must be printed before status 2.
        Assert.True(printed.IndexOf("native: _ARStatus(1)") < printed.IndexOf("native: _ARStatus(2)"));
        Assert.NotNull(GameObject.Find("car(Clone)"));
        // The first track of stampB hands its para on as a video path.
        Assert.Contains("native: _RecoSucceedtoPlayVideo(/sdcard/b.mp4)", Run("track stampB TRACKED"));
        // After a hand-off, tracking stampC sends nothing until SwitchReco ON.
        Assert.DoesNotContain("native:", Run("track stampC TRACKED"));
        // The JSON para string is embedded as an object under "data", with the target name as
        // "id".
        Assert.Contains("native: _RecoSucceed({\"id\":\"stampC\",\"data\":{\"k\":1}})", Run("BramerenManager SwitchReco ON", "track stampC TRACKED"));
        // Reco is switched on, but turning the camera off and on again leaves stampA unreported.
        Assert.DoesNotContain("native:", Run("BramerenManager SwitchReco ON", "BramerenManager SwitchCameraDevice OFF", "BramerenManager SwitchCameraDevice ON", "track stampA TRACKED"));
        Assert.Contains("native: _RecoSucceedtoHTML(http://localhost/a)", Run("BramerenManager SwitchReco ON", "track stampA TRACKED"));
    }

    [Fact]
    public void CloudReadiness_ReportsAvailableThenInitialized()
    {
        string printed = StartReco("CLOUD");
        Assert.Equal("2CloudReco", Scene());
        Assert.True(printed.IndexOf("native: _ARStatus(1)") < printed.IndexOf("native: _ARStatus(2)"));
    }

    [Fact]
    public void CloudRecoSucceed_HandsHtmlAndVideoOnAndPlacesTheModel()
    {
        StartReco("CLOUD");
        // A stale version 1 file is put in the cache. After the model loads, only car_2 must
        // remain.
        Directory.CreateDirectory(data + "/cloud/c");
        File.WriteAllText(data + "/cloud/c/car_1", "old");
        // CloudTarget is tracked first, so the model has a target to be placed under as the child
        // named "model".
        Run("track CloudTarget TRACKED", "BramerenManager cloudRecoSucceed " + Model);
        Transform model = GameObject.Find("CloudTarget").transform.FindChild("model");
        Assert.Equal("(1.0, 2.0, 3.0)", model.localPosition.ToString());
        Assert.Equal("(2.0, 2.0, 2.0)", model.localScale.ToString());
        Assert.Equal(new[] { "car_2" }, Directory.GetFiles(data + "/cloud/c").Select(Path.GetFileName));
        // With no argument the meta-is-null line is logged. A VIDEO meta with an empty url logs
        // the url-is-null line instead.
        Assert.Contains("----meta is null", Run("BramerenManager cloudRecoSucceed"));
        Assert.Contains("----url is null", Run("BramerenManager cloudRecoSucceed {\"type\":\"VIDEO\",\"url\":\"\",\"desc\":\"\"}"));
        Assert.Contains("native: _RecoSucceedtoPlayVideo(/v.mp4)", Run("BramerenManager cloudRecoSucceed {\"type\":\"VIDEO\",\"url\":\"/v.mp4\",\"desc\":\"\"}"));
        Assert.Contains("native: _RecoSucceedtoHTML(http://h)", Run("BramerenManager cloudRecoSucceed {\"type\":\"HTML\",\"url\":\"http://h\",\"desc\":\"\"}"));
        // After the hand-offs above, both the camera and cloud reco are expected to be off.
        Assert.False(CameraDevice.Instance.IsActive());
        Assert.False(Find<CloudRecoBehaviour>("CloudRecognition").CloudRecoEnabled);
    }

    [Fact]
    public void DownZipData_SavesAndUnzipsIntoTheVersionFolder()
    {
        Package("pkg.zip", ("img/a.png", "png"));
        string printed = DownZip("pkg.zip", "1");
        // Only the _DownStatus lines are kept, trimmed, and their order is compared.
        string[] statuses = printed.Split('\n').Where(line => line.StartsWith("native: _DownStatus")).Select(line => line.Trim()).ToArray();
        Assert.Equal(new[] { "native: _DownStatus(0)", "native: _DownStatus(3)", "native: _DownStatus(1)", "native: _DownStatus(4)" }, statuses);
        Assert.True(File.Exists(data + "/local/pkg_1/main.json"));
        Assert.True(File.Exists(data + "/local/pkg_1/img/a.png"));
        // The downloaded zip is not left in local/ after unpacking.
        Assert.False(File.Exists(data + "/local/pkg.zip"));
    }

    [Fact]
    public void DownZipData_ReportsProgressInIdleAndStopDownTaskAbortsIt()
    {
        // The message goes through SendMessage, and progress is then read from Engine.Output while
        // frames run.
        GameObject.Find("BramerenManager").SendMessage("downZipData", "{\"assetPath\":\"" + HalfServer() + "\",\"subpath\":\"\",\"zip\":\"pkg.zip\",\"ver\":\"1\"}");
        FramesUntil(() => Engine.Output.ToString().Contains("native: _DownProgress(0.5)"));
        Assert.Contains("native: _DownProgress(0.5)", Engine.Output.ToString());
        Run("BramerenManager StopDownTask");
        Assert.True(Engine.Idle);
        // Only status 0 was sent to the native side, so aborting sends no later status.
        Assert.Equal(new[] { "_DownStatus(0)" }, AndroidJavaClass.calls.Where(call => call.StartsWith("_DownStatus")));
        // An aborted download leaves no local/ folder behind.
        Assert.False(Directory.Exists(data + "/local"));
    }

    [Fact]
    public void Camera_SwitchesDirectionTorchAndDevice()
    {
        StartReco("CLOUD");
        Assert.DoesNotContain("Failed", Run("BramerenManager SwitchCameraDirection"));
        Assert.True(CameraDevice.Instance.IsActive());
        Assert.Contains("Successfully turned flash True", Run("BramerenManager SwitchFlashTorch 1"));
        Run("BramerenManager SwitchCameraDevice OFF");
        Assert.False(CameraDevice.Instance.IsActive());
        // The torch cannot be set while the camera device is off.
        Assert.Contains("Failed to set the flash torch False", Run("BramerenManager SwitchFlashTorch 0"));
        Run("BramerenManager SwitchCameraDevice ON");
        Assert.True(CameraDevice.Instance.IsActive());
    }

    [Fact]
    public void SwitchReco_TurnsCloudRecoAndScanLineOffAndOn()
    {
        StartReco("CLOUD");
        Run("BramerenManager SwitchReco OFF");
        Assert.False(Find<CloudRecoBehaviour>("CloudRecognition").CloudRecoEnabled);
        Assert.Null(GameObject.Find("ScanLine"));
        Run("BramerenManager SwitchReco ON");
        Assert.True(Find<CloudRecoBehaviour>("CloudRecognition").CloudRecoEnabled);
        Assert.NotNull(GameObject.Find("ScanLine"));
    }

    [Fact]
    public void PauseAndResumeReco_ReportCacheAndStopThenRestartTheCamera()
    {
        StartReco("CLOUD");
        // The data folder is still empty here, so the cache size is reported as 0.
        Assert.Contains("native: _TotalCache(0)", Run("BramerenManager PauseReco"));
        Assert.False(CameraDevice.Instance.IsActive());
        Assert.False(Find<CloudRecoBehaviour>("CloudRecognition").CloudRecoEnabled);
        Run("BramerenManager ResumeReco");
        Assert.True(CameraDevice.Instance.IsActive());
        Assert.True(Find<CloudRecoBehaviour>("CloudRecognition").CloudRecoEnabled);
    }

    [Fact]
    public void AlertMessage_GoesToTheNativeApp()
    {
        Assert.Contains("native: _AlertMessage(two words)", Run("BramerenManager AlertMessage two words"));
    }

    [Fact]
    public void RecoReady_SetsTheRequestFlagAndResendsTheArStatus()
    {
        StartReco("CLOUD");
        Assert.Contains("native: _ARStatus(2)", Run("BramerenManager RecoReady"));
        Assert.Equal(1, PlayerPrefs.GetInt("stateRequestFromiOS"));
    }

    [Fact]
    public void TotalCacheRoundsToTwoDecimalsAndCleanCacheEmptiesTheFolder()
    {
        Directory.CreateDirectory(data + "/local/a");
        // 1,300,000 bytes / 1,048,576 = 1.2398, which rounds to 1.24.
        File.WriteAllBytes(data + "/local/a/f", new byte[1300000]);
        Assert.Contains("native: _TotalCache(1.24)", Run("BramerenManager TotalCache"));
        Run("BramerenManager CleanCache");
        // CleanCache removes the local/ folder itself, not just the files inside it.
        Assert.Empty(Directory.GetFileSystemEntries(data));
    }

    [Fact]
    public void GoIdle_DestroysModelsStopsTheCameraAndClearsLocalData()
    {
        // Local() leaves a car(Clone) from the package bundle in the scene.
        Local();
        Run("BramerenManager goIdle");
        Assert.Equal("1Idle", Scene());
        Assert.Null(GameObject.Find("car(Clone)"));
        Assert.False(CameraDevice.Instance.IsActive());
        Assert.False(VuforiaRuntimeUtilities.IsVuforiaEnabled());
        Assert.Null(Object.FindObjectOfType<Bridge>().localData);
    }

    [Fact]
    public void PointClicks_OpenThePopupOrGoToTheNativeApp()
    {
        StartReco("CLOUD");
        Assert.Contains("native: _RecoSucceedtoPlayVideo(/sdcard/point.mp4)", Run("click PointVIDEO"));
        Assert.Contains("native: _RecoSucceed({\"id\":\"p1\",\"data\":{\"n\":1}})", Run("click PointJSON"));
        Assert.Contains("native: _RecoSucceedtoHTML(http://localhost:8000/point.html)", Run("click PointHTML"));
        Run("click PointPOPUI");
        Assert.True(Find<Canvas>("PointPopUI").enabled);
    }

    [Fact]
    public void PointPopUI_AnimatesHoldsIdleTimeLoopsAndCloses()
    {
        StartReco("LOCAL");
        // The popup canvas is expected to scale against a reference resolution of 540 by 960.
        Assert.Equal(540, Find<CanvasScaler>("PointPopUI").referenceResolution.x);
        Assert.Equal(960, Find<CanvasScaler>("PointPopUI").referenceResolution.y);
        // With 0.2 s frames and 0.3 s of idle time, the popup shows pop1 on the third frame only
        // and then holds pop0 again.
        Find<Point>("PointPOPUI").pOPUISetting.idleTime = 0.3f;
        Run("click PointPOPUI");
        Image image = Find<Image>("Image");
        string frames = "";
        for (int i = 0; i < 5; i++)
        {
            Engine.Frame(0.2f);
            frames += image.sprite.name + " ";
        }
        Assert.Equal("pop0 pop0 pop1 pop0 pop0 ", frames);
        Assert.Equal(215, Find<RectTransform>("Image").sizeDelta.y);
        // audioSync is set by hand so the test can check that closing the popup clears it.
        Object.FindObjectOfType<Bridge>().audioSync = true;
        Run("PointPopUI close");
        Assert.False(Find<Canvas>("PointPopUI").enabled);
        Assert.False(Object.FindObjectOfType<Bridge>().audioSync);
    }

    [Fact]
    public void PlaneAnimation_HoldsIdleTimeLoopsAndRestartsWhenItsStampIsLost()
    {
        Local();
        // The package has no animated plane, so one is built under stampA with its own material.
        GameObject plane = new GameObject("plane");
        plane.transform.parent = GameObject.Find("stampA").transform;
        MeshRenderer renderer = plane.AddComponent<MeshRenderer>();
        renderer.material = new Material(Shader.Find("Standard"));
        PlaneAnimation animation = plane.AddComponent<PlaneAnimation>();
        animation.idleTime = 0.3f;
        animation.FPS = 10;
        animation.textures = new[] { new Texture2D(1, 1) { name = "t0" }, new Texture2D(1, 1) { name = "t1" } };
        string frames = "";
        for (int i = 0; i < 5; i++)
        {
            Engine.Frame(0.2f);
            frames += renderer.material.mainTexture.name + " ";
        }
        // The same timing as the popup: with FPS 10 and 0.3 s of idle time, t1 shows on one frame
        // of the five.
        Assert.Equal("t0 t0 t1 t0 t0 ", frames);
        // Losing the stamp's pose hides the plane. Tracking it again restarts the animation at t0.
        Run("track stampA NO_POSE");
        Assert.False(renderer.enabled);
        Run("track stampA TRACKED");
        Assert.Equal("t0", renderer.material.mainTexture.name);
    }

    [Fact]
    public void ModelInteractive_RotatesTheModelWithOneFingerDrag()
    {
        StartReco("CLOUD");
        // Starting from rotation (0,90,0), the drag 10 4 gives (4,90,-10). The drag's second value
        // is added to x, and its first value is taken from z.
        Run("track CloudTarget TRACKED", "BramerenManager cloudRecoSucceed " + Model, "touch 10 4");
        Assert.Equal("(4.0, 90.0, -10.0)", GameObject.Find("CloudTarget").transform.FindChild("model").localEulerAngles.ToString());
    }

    [Fact]
    public void FixShader_GivesEveryMaterialTheRuntimeShaderOfItsName()
    {
        // The prefab loaded from the bundle comes with a shader that is not the runtime Standard
        // shader. One frame after FixShader is added, the two must be the same object.
        GameObject model = (GameObject)Object.Instantiate(new WWW("file://" + served + "/c/car").assetBundle.LoadAsset("car.prefab"));
        Assert.NotSame(Shader.Find("Standard"), model.GetComponent<MeshRenderer>().material.shader);
        model.AddComponent<FixShader>();
        Engine.Frame(0.02f);
        Assert.Same(Shader.Find("Standard"), model.GetComponent<MeshRenderer>().material.shader);
    }

    [Fact]
    public void TestObject_GoesToTestAndBackToIdle()
    {
        StartReco("CLOUD");
        Run("test goTest");
        Assert.Equal("test", Scene());
        Run("test goIdle");
        Assert.Equal("1Idle", Scene());
        // The test scene's ARCamera does not survive the return to idle.
        Assert.Null(GameObject.Find("ARCamera"));
    }

    [Fact]
    public void UnitTest_CallsBramerenManager()
    {
        // The UnitTest object starts its own download, with no argument.
        GameObject.Find("UnitTest").SendMessage("downZip", null);
        Assert.Contains("native: _DownStatus(0)", Run("UnitTest stopDown", "UnitTest GCCollect"));
        Assert.True(Engine.Idle);
        Run("UnitTest startCloudReco");
        Assert.Equal("2CloudReco", Scene());
        // Starting again puts the scene back in idle before the local reco.
        Host.Start(data);
        Run("UnitTest startLocalReco");
        Assert.Equal("3LocalReco", Scene());
        Assert.Equal("001test_0/", Object.FindObjectOfType<Bridge>().localData["subpath"].ToString());
    }

    [Fact]
    public void Messages_ParseManifestAndMeta()
    {
        // With the HTML type renamed to OTHER, that target is dropped and htmls is empty.
        MainData mainData = new MainData(Manifest.Replace("\"HTML\"", "\"OTHER\""));
        Assert.Equal("stamps.xml", mainData.xml);
        Assert.Empty(mainData.htmls);
        Assert.Equal("/sdcard/b.mp4", mainData.videos["stampB"]);
        Assert.Equal("{\"k\":1}", mainData.jsons["stampC"]);
        // Two VIDEO targets both named stampB must throw an ArgumentException.
        Assert.ThrowsAny<ArgumentException>(() => new MainData(Manifest.Replace("stampC", "stampB").Replace("\"JSON\"", "\"VIDEO\"")));
        Meta meta = new Meta(Model.Replace("\"z\":3", "\"z\":-1.5"));
        Assert.Equal("c/", meta.asset.subpath);
        Assert.Equal(-1.5f, meta.asset.position.z);
        // A meta without an asset parses with asset left null.
        Assert.Null(new Meta("{\"type\":\"HTML\",\"url\":\"u\",\"desc\":\"\"}").asset);
        Assert.Equal("n", new Target(LitJson.JsonMapper.ToObject("{\"name\":\"n\",\"para\":\"p\"}")).name);
    }

    [Fact]
    public void DownZipRules_SkipEntriesOutsideDeleteOlderVersionsAndReportErrors()
    {
        // The "../x.txt" entry would resolve outside pkg_1. It is skipped, and the rest still
        // unpacks.
        Package("pkg.zip", ("../x.txt", "out"));
        DownZip("pkg.zip", "1");
        Assert.False(File.Exists(data + "/local/x.txt"));
        Assert.True(Directory.Exists(data + "/local/pkg_1"));
        // Downloading version 2 of the same zip leaves only pkg_2 in local/.
        Package("pkg.zip");
        DownZip("pkg.zip", "2");
        Assert.Equal(new[] { "pkg_2" }, Directory.GetDirectories(data + "/local").Select(Path.GetFileName));
        Assert.Contains("native: _DownStatus(2)", DownZip("missing.zip", "1"));
        Package("cut.zip");
        byte[] zip = File.ReadAllBytes(served + "/cut.zip");
        // The file is cut 10 bytes before the first central directory header ("PK\1\2"). It still
        // downloads, but unpacking fails, so status 5 is expected in place of 4.
        File.WriteAllBytes(served + "/cut.zip", zip[..(zip.AsSpan().IndexOf("PK\u0001\u0002"u8) - 10)]);
        string printed = DownZip("cut.zip", "1");
        Assert.Contains("native: _DownStatus(5)", printed);
        Assert.DoesNotContain("native: _DownStatus(4)", printed);
    }

    [Fact]
    public void CloudModelRules_CacheProgressAndLoss()
    {
        Directory.CreateDirectory(data + "/cloud/c");
        File.WriteAllText(data + "/cloud/c/car_2", "car.prefab\n");
        // The asset path points nowhere, so the model can only come from the cached car_2. The
        // local-load log line confirms it.
        StartReco("CLOUD", assetPath: "file:///nowhere/");
        Assert.Contains("----从本地加载资源", Run("track CloudTarget TRACKED", "BramerenManager cloudRecoSucceed " + Model));
        Transform target = GameObject.Find("CloudTarget").transform;
        Assert.NotNull(target.FindChild("model"));
        // Losing the target removes the model child.
        Run("track CloudTarget NO_POSE");
        Assert.Null(target.FindChild("model"));

        File.Delete(data + "/cloud/c/car_2");
        // With no cache entry, the model is fetched from the half-sending server, and the
        // DownProgress text should reach 50%.
        StartReco("CLOUD", assetPath: HalfServer());
        Run("track CloudTarget TRACKED");
        GameObject.Find("BramerenManager").SendMessage("cloudRecoSucceed", Model);
        Text progress = Find<Text>("DownProgress");
        FramesUntil(() => progress.text == "正在缓存50%");
        Assert.Equal("正在缓存50%", progress.text);
        Assert.True(progress.enabled);
        // The download is stopped so the pending request does not outlive the test.
        Run("BramerenManager StopDownTask");
    }

    [Fact]
    public void NativeRules_EditorAndStoppedCamera()
    {
        // In the editor, neither startReco nor AlertMessage sends anything to the native side.
        Application.platform = RuntimePlatform.OSXEditor;
        Assert.DoesNotContain("native:", StartReco("CLOUD") + Run("BramerenManager AlertMessage hi"));
        Host.Start(data);
        StartReco("CLOUD");
        Run("BramerenManager SwitchCameraDevice OFF");
        // With the camera off, point clicks of the JSON and HTML types send nothing, while the
        // VIDEO click still goes through.
        Assert.DoesNotContain("native:", Run("click PointJSON", "click PointHTML"));
        Assert.Contains("native: _RecoSucceedtoPlayVideo", Run("click PointVIDEO"));
    }

    [Fact]
    public void StartRecoWithoutSetup_KeepsTheSavedAssetPath()
    {
        StartReco("CLOUD");
        // A startReco with no setup keeps the assetPath saved by the earlier startReco, and the
        // cloud model still loads from it.
        Run("BramerenManager goIdle", "BramerenManager startReco {\"type\":\"CLOUD\",\"data\":{}}");
        Assert.Equal("file://" + served + "/", PlayerPrefs.GetString("assetPath"));
        Run("track CloudTarget TRACKED", "BramerenManager cloudRecoSucceed " + Model);
        Assert.NotNull(GameObject.Find("CloudTarget").transform.FindChild("model"));
    }
}
