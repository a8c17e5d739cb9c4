/*
 * Runs the Player against the sample server and drives the surface visor from start to end.
 * SurfaceVisorTest gathers the steps most tests share: start the museum project, go through Home,
 * Mode selection and the Visor, aim the device at the floor, and place a target through Selection.
 * It also reads the scene description and element positions. Each VisorTests fact then checks one
 * behaviour of the placed scene through the scene text, the screen, the log or the engine objects.
 * Waits go through Until, which pumps frames and, on a time-out, reports the scene and the last
 * log lines.
 */
using System.IO;
using System.Linq;
using System.Text;
using LitJson;
using Player;
using QuanoNix.Model;
using QuanoNix.Service;
using QuanoNix.Util;
using UnityEngine;
using UnityEngine.Video;
using Zenlator.MobileSDK;
using Xunit;

namespace Zenlator.Tests
{
    /// <summary>The surface visor through the Player's scene, its device stand-in and the sample server.</summary>
    public abstract class SurfaceVisorTest : PlayerTest
    {
        /// <summary>
        /// The device object is looked up on each use, so it is the one belonging to whichever
        /// Player the test has started.
        /// </summary>
        protected Device Device => Object.FindObjectOfType<Device>();

        /// <summary>
        /// The property is static, so Device here names the type and DescribeScene is its static
        /// method. Tests match substrings of this text, such as "target &lt;name&gt; (&lt;oid&gt;)
        /// at (x y z)".
        /// </summary>
        protected static string Scene => Device.DescribeScene();

        /// <summary>Opens the museum's surface visor looking 45 degrees down, until the surface is found.</summary>
        protected void OpenSurfaceVisor(bool supportsAR = true)
        {
            StartPlayer(Server.ProjectToken("proj-museum"), supportsAR: supportsAR);
            WaitFor("Home");
            Tap("_viewButton");
            WaitFor("ModeSelection");
            Tap("_surfaceButton");
            WaitFor("Visor");
            // Placements asserted later, such as the gallery at (0 -1.4 1.4), are made with this
            // 45-degree pitch, so changing the pitch moves them.
            Device.Look(45, 0);
            WaitFor("Visor", "Surface detected");
        }

        /// <summary>Places one of the two surface targets through Selection.</summary>
        protected void Place(string option, string name)
        {
            Tap("_detectionButton");
            // Both options are awaited so that "OptionButton#1" and "OptionButton#2" map to Chair
            // table and Gallery corner, in that order.
            WaitFor("Selection", "\"Chair table\"", "\"Gallery corner\"");
            Tap(option);
            WaitFor("Visor", name + " placed");
        }

        /// <summary>Places the gallery and waits for its audio, which loads after the scene is placed.</summary>
        protected void PlaceGallery()
        {
            Place("OptionButton#2", "Gallery corner");
            // Place returns once the target is placed, which is before its audio has loaded. Tests
            // that walk near the narration need this extra wait.
            Until(() => Scene.Contains("audio 1.00 s"));
        }

        /// <summary>Loads a target given as the server's JSON on a new spawn point, until it is placed.</summary>
        protected void LoadTarget(string json, string name)
        {
            // This skips Selection: the JSON is mapped straight to a Target and loaded on a new
            // spawn point. That lets tests build targets the sample server does not offer.
            ZenlatorDynamicLoader.Instance.LoadTarget(JsonMapper.ToObject<Target>(json), ZenlatorSpawnPointManager.Instance.CreateSpawnPoint());
            WaitFor("Visor", name + " placed");
        }

        /// <summary>Runs frames until done; on a time-out tells the scene and the end of the log.</summary>
        protected void Until(System.Func<bool> done)
        {
            try
            {
                // PumpUntil's time-out surfaces as an XunitException. It is caught so the failure
                // can be raised again with the current state attached.
                PumpUntil(done);
            }
            catch (Xunit.Sdk.XunitException)
            {
                // With fewer than 15 log lines the skip count is negative, and Skip then returns
                // the whole log.
                throw new Xunit.Sdk.XunitException("timed out; the scene:\n" + Scene + "\nlog:\n" + string.Join("\n", Log.Skip(Log.Count - 15)));
            }
        }

        /// <summary>
        /// Elements are found by oid under the object named SpawnPoint. GameObject.Find only
        /// returns active objects, so a placed, active spawn point must exist.
        /// </summary>
        protected static GameObject Element(string oid) => GameObject.Find("SpawnPoint").transform.FindDeep(oid).gameObject;

        /// <summary>The screen pixel an element's centre is seen at.</summary>
        protected static Vector2 Pixel(string oid)
        {
            // WorldToScreenPoint also gives depth in z, which is dropped. x and y are pixels from
            // the bottom-left of the screen.
            var pixel = Camera.main.WorldToScreenPoint(Element(oid).transform.position);
            return new Vector2(pixel.x, pixel.y);
        }

        /// <summary>
        /// Like Scene, this is static, so Device names the type and Touch is its static method.
        /// </summary>
        protected static void Touch(string oid) => Device.Touch(Pixel(oid));
    }

    public class VisorTests : SurfaceVisorTest
    {

        [Fact]
        public void WithARTheFloorTheCameraLooksAtIsFoundAndLostAndTheTargetIsPlacedAtTheCrosshair()
        {
            OpenSurfaceVisor();

            // Pitching 10 degrees up takes the floor out of view, so the surface is reported lost
            // before the device looks down again.
            Device.Look(-10, 0);
            WaitFor("Visor", "Surface lost");
            Device.Look(45, 0);
            WaitFor("Visor", "Surface detected");
            Place("OptionButton#2", "Gallery corner");

            // The gallery lands 1.4 m forward and 1.4 m down, at the crosshair of the 45-degree
            // view.
            Assert.Contains("target Gallery corner (tgt-gallery) at (0 -1.4 1.4) rotation (0 180 0)", Scene);
        }

        [Fact]
        public void WithoutARTheGyroscopeFindsTheVirtualFloorAndBackClearsWhatWasPlaced()
        {
            OpenSurfaceVisor(supportsAR: false);

            Place("OptionButton#1", "Chair table");
            // The virtual floor found without AR gives a nearer spot than the AR floor: 0.5 m
            // ahead and 0.5 m down.
            Assert.Contains("target Chair table (tgt-table) at (0 -0.5 0.5)", Scene);

            Back();
            // Mode selection pops itself on return, so back goes home.
            Until(() => Top == "Home");
            // Leaving the visor removes the placed target from the scene.
            Assert.DoesNotContain("target", Scene);
        }

        [Fact]
        public void TheSceneHoldsEveryElementKindBuiltFromTheServersFiles()
        {
            OpenSurfaceVisor();
            PlaceGallery();

            // The scene text is rebuilt on every read, so it is taken once for the assertions that
            // follow.
            var scene = Scene;
            Assert.Contains("Painting (el-painting) active", scene);
            Assert.Contains("picture 16x8", scene);
            Assert.Contains("Statue (el-statue) active at (0 -1.4 1.5)", scene);
            Assert.Contains("mesh 16 vertices in 2 nodes", scene);
            Assert.Contains("label \"Sunny field, 1920\"", scene);
            // The video element points at the downloaded file under DataDir, not at a server
            // address.
            Assert.Contains($"video {Path.Combine(DataDir, "assets", "asset-clip", "video.mp4")}", scene);
            // A group places its child at its own pose: the statue stands on the display.
            Assert.Contains("Statue display (el-display) active at (0 -1.4 1.5)", scene);
        }

        [Fact]
        public void EncryptedCacheIsWrittenEncryptedAndReadBackByTheGltfLoader()
        {
            OpenSurfaceVisor();
            // The mode is set after the visor opens and before placing, so the chair's model is
            // downloaded and cached under it.
            ZenlatorAssetLoader.Instance.Security = ZenlatorAssetLoader.CryptoMode.Encrypted;
            Place("OptionButton#1", "Chair table");

            Assert.Contains("mesh 16 vertices in 2 nodes", Scene);
            var cached = File.ReadAllBytes(Path.Combine(DataDir, "assets", "asset-chair", "cache0.data"));
            // A binary glTF file begins with the ASCII magic "glTF". Its absence in the first four
            // bytes shows the cache is not stored as the plain model.
            Assert.NotEqual("glTF", Encoding.ASCII.GetString(cached, 0, 4));
            // No plain scene.glb may be left beside the encrypted cache.
            Assert.False(File.Exists(Path.Combine(DataDir, "assets", "asset-chair", "scene.glb")));
        }

        [Fact]
        public void OnSceneLoadEventsRunWhenTheTargetIsPlaced()
        {
            OpenSurfaceVisor();
            Place("OptionButton#2", "Gallery corner");

            // The target's OnSceneLoad disables the plaque; the statue's turns it 90 degrees after a second.
            Assert.False(Element("el-plaque").activeSelf);
            // Until is used rather than Assert because the turn comes a second after placement.
            Until(() => Scene.Contains("Statue (el-statue) active at (0 -1.4 1.5) rotation (0 225 0)"));
        }

        [Fact]
        public void ATouchOnAnElementIsAClickThatRunsItsAction()
        {
            OpenSurfaceVisor();
            Place("OptionButton#2", "Gallery corner");

            // The first touch hides the caption and the second shows it again. The caption itself
            // is touched only once it is active again.
            Touch("el-painting");
            Until(() => !Element("el-caption").activeSelf);
            Touch("el-painting");
            Until(() => Element("el-caption").activeSelf);
            Touch("el-caption");
            Until(() => Log.Contains("OpenURL: https://example.com/gallery/sunny-field"));
        }

        [Fact]
        public void WalkingInAndOutOfAnElementsDistanceRaisesProximityEnterAndExit()
        {
            OpenSurfaceVisor();
            PlaceGallery();

            var narration = Element("el-narration").GetComponent<AudioSource>();
            // Walking near the narration element enters its proximity distance, which starts the
            // audio. The later walk of 3 m back leaves that distance.
            Device.Walk(0.25f, 1.05f);
            Until(() => narration.isPlaying);
            Device.Walk(0, -3);
            // Paused before its end: it keeps its place.
            Until(() => !narration.isPlaying);
            Assert.True(narration.time > 0);
        }

        [Fact]
        public void AFinishedAudioOrVideoRaisesMediaFinish()
        {
            OpenSurfaceVisor();
            PlaceGallery();

            // Near the painting the narration plays; when its second is over the painting grows by 1.25.
            Device.Walk(0.25f, 1.05f);
            // Vector3's == allows a tiny tolerance, so float rounding in the 1.25 growth still
            // matches.
            Until(() => Element("el-painting").transform.localScale == new Vector3(0.5f, 0.25f, 1f));

            // A tap plays the two-second clip; half a second after its end, its Reset clears the scene.
            Touch("el-clip");
            // The test waits until the clip plays before waiting for the target to go, so the
            // clearing comes from the clip's end and not from the tap.
            Until(() => Element("el-clip").GetComponentInChildren<VideoPlayer>().isPlaying);
            Until(() => !Scene.Contains("target"));
        }

        [Fact]
        public void DownloadsAreCachedAndReusedWhileAnErrorBodyIsNotCached()
        {
            OpenSurfaceVisor();
            // The pin is a picture: asking for it as a model gets a 404, as does a picture the server does not have.
            LoadTarget("{\"oid\":\"tgt-broken\",\"name\":\"Broken\",\"type\":0,\"events\":[],\"elements\":["
                + "{\"oid\":\"el-broken\",\"name\":\"Broken\",\"enabled\":true,\"type\":1,\"asset\":{\"oid\":\"asset-pin\",\"filename\":\"pin.png\",\"type\":1}},"
                + "{\"oid\":\"el-gone\",\"name\":\"Gone\",\"enabled\":true,\"type\":0,\"asset\":{\"oid\":\"asset-gone\",\"filename\":\"gone.png\",\"type\":0}}]}", "Broken");
            // The 404 for the model must leave no scene.glb behind, so an error body is not kept
            // as the asset.
            Assert.False(File.Exists(Path.Combine(DataDir, "assets", "asset-pin", "scene.glb")));

            // The first placement downloads and caches the gallery, and detection then clears it.
            // Once the server is disposed, the second placement can only be built from the cache.
            PlaceGallery();
            Tap("_detectionButton");
            Until(() => !Scene.Contains("target"));
            Server.Dispose();
            PlaceGallery();

            // The picture and the mesh are both present even though the server is gone.
            Assert.Contains("picture 16x8", Scene);
            Assert.Contains("mesh 16 vertices in 2 nodes", Scene);
        }

        [Fact]
        public void ATargetWithoutEventsStillRunsItsElementsOnSceneLoad()
        {
            OpenSurfaceVisor();
            LoadTarget("{\"oid\":\"tgt-note\",\"name\":\"Note\",\"type\":0,\"elements\":["
                + "{\"oid\":\"el-note\",\"name\":\"Note\",\"enabled\":true,\"type\":2,\"label\":{\"oid\":\"lb-note\",\"type\":1,\"text\":\"Note\"},"
                + "\"events\":[{\"oid\":\"ev-note\",\"type\":5,\"action\":{\"type\":2,\"targetElement\":{\"oid\":\"el-note\",\"type\":2}}}]}]}", "Note");

            // The target JSON has no events key at all. The element's own event must still run
            // when the scene loads, and here it switches the element off.
            Until(() => !Element("el-note").activeSelf);
        }

        [Fact]
        public void AVideoFlaggedAsNotChromaIsShownAndAFailingStreamIsTriedOnce()
        {
            OpenSurfaceVisor();
            LoadTarget("{\"oid\":\"tgt-videos\",\"name\":\"Videos\",\"type\":0,\"events\":[],\"elements\":["
                + "{\"oid\":\"el-flagged\",\"name\":\"Flagged\",\"enabled\":true,\"type\":4,\"asset\":{\"oid\":\"asset-clip\",\"filename\":\"clip.mp4\",\"type\":8,\"metadata\":{\"isChromaVideo\":false}}},"
                + "{\"oid\":\"el-gone\",\"name\":\"Gone\",\"enabled\":true,\"type\":4,\"asset\":{\"oid\":\"asset-gone\",\"filename\":\"gone.mp4\",\"type\":8}}]}", "Videos");

            var flagged = Element("el-flagged").GetComponentInChildren<VideoPlayer>();
            Until(() => flagged.isPrepared);
            // The clip is prepared and its renderer is enabled, so the flagged video is displayed.
            Assert.True(flagged.GetComponent<MeshRenderer>().enabled);
            // The unknown clip fails twice from the cache, then once streamed, and is left there.
            Until(() => Log.Count(line => line.Contains("Error Playing video")) == 3);
            // The test waits one more second and checks that the count stays at three, so no
            // fourth attempt follows.
            var end = System.DateTime.UtcNow.AddSeconds(1);
            Until(() => System.DateTime.UtcNow > end);
            Assert.Equal(3, Log.Count(line => line.Contains("Error Playing video")));
        }

        [Fact]
        public void ALabelShownAgainReplacesItsShadowMesh()
        {
            OpenSurfaceVisor();
            Place("OptionButton#2", "Gallery corner");
            // The MeshFilter is kept because it outlives the meshes that are swapped into it.
            var shadow = Element("el-caption").transform.FindDeep("_meshFilter").GetComponent<MeshFilter>();
            Until(() => shadow.sharedMesh != null);
            var first = shadow.sharedMesh;

            Touch("el-painting");
            Until(() => !Element("el-caption").activeSelf);
            Touch("el-painting");
            Until(() => Element("el-caption").activeSelf && shadow.sharedMesh != first);
            // Unity's == on a destroyed Object compares equal to null, so this checks that the old
            // mesh was destroyed, not merely replaced.
            Assert.True(first == null);
        }

        [Fact]
        public void AnImageTextureIsReadFromItsDownloadAndAnUnknownAssetGivesNone()
        {
            StartPlayer(Server.ProjectToken("proj-museum"));
            WaitFor("Home");

            // Both requests are made before frames are pumped. Result is read only after
            // IsCompleted, so reading it does not block.
            var painting = ZenlatorAssetLoader.Instance.DownloadImageAsTextureTask("asset-painting");
            var unknown = ZenlatorAssetLoader.Instance.DownloadImageAsTextureTask("asset-unknown");
            Until(() => painting.IsCompleted && unknown.IsCompleted);
            Assert.Equal(16, painting.Result.width);
            // The unknown asset completes with null rather than a faulted task; a fault would make
            // Result throw.
            Assert.Null(unknown.Result);
        }

        [Fact]
        public void ALoopingActionRunsEachCallbackOncePerPeriodAlsoAfterAllCallbacksWereCleared()
        {
            StartScene();
            var handler = ZenlatorActionHandler.Instance;
            // Callbacks registered elsewhere are cleared, so only the two counters below react to
            // Reset.
            handler.UnregisterAllActionCallbacks();
            var runs = 0;
            handler.RegisterActionCallback(ActionType.Reset, (action, target, element) => runs++);
            handler.RegisterActionCallback(ActionType.Reset, (action, target, element) => runs++);

            // The action carries a 0.05 s time and a loop flag. Its target is a bare GameObject
            // and its element is null.
            handler.Do(JsonMapper.ToObject<Action>("{\"type\":13,\"params\":{\"time\":0.05,\"loop\":true}}"), new GameObject("Target"), null);

            // Two runs a period: 2, 4, 6... and not 2, 6, 14.
            PumpUntil(() => runs >= 10);
            // Equal is used rather than at-least because PumpUntil stops on the first frame where
            // runs reaches 10. A jump past 10 would fail here.
            Assert.Equal(10, runs);
        }
    }
}
