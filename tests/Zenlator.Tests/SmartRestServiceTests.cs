/*
 * Checks where the smart REST service takes its data under each origin policy while the offline
 * store refuses because the licence is invalid. Every policy that may go online answers from the
 * server, and OfflineOnly returns the store's refusal. The offline manager's own calls show that
 * refusal directly. The async wrapper turns the callbacks into tasks that complete with the data
 * or fault with the RestError. Login starts the scene and signs in the demo user at the start of
 * each test.
 */
using System;
using LitJson;
using System.Linq;
using QuanoNix.Model;
using QuanoNix.Scripts.Rest.Modules;
using QuanoNix.Service;
using Xunit;
using ZenlatorSDK.Rest;
using Policy = QuanoNix.Service.ZenlatorSmartRestService.Policy;

namespace Zenlator.Tests
{
    public class SmartRestServiceTests : SceneTest
    {
        /// <summary>
        /// Starts the scene as part of signing in, so tests call this instead of StartScene; the
        /// login's result is not checked here.
        /// </summary>
        private void Login()
        {
            StartScene();
            Answer<AuthData, RestError>(done => Rest.Login("demo@example.com", "demo1234", done));
        }

        [Theory]
        [InlineData(Policy.OnlineOnly)]
        [InlineData(Policy.PreferablyOnline)]
        [InlineData(Policy.PreferablyOffline)]
        public void ProjectsAndTargetsComeFromTheServerWhileTheOfflineStoreIsClosed(Policy policy)
        {
            Login();
            // The policy is set on the singleton after login and applies to the calls that follow.
            ZenlatorSmartRestService.Instance.DataOriginPolicy = policy;

            var (projects, error) = Answer<Project[], RestError>(done => ZenlatorSmartRestService.Instance.GetProjects(done));
            Assert.Null(error);
            // All three policies give the same two projects, PreferablyOffline included, because
            // the offline store is closed.
            Assert.Equal(new[] { "proj-museum", "proj-campus" }, projects.Select(p => p.Oid).ToArray());

            var (targets, targetsError) = Answer<Target[], RestError>(done => ZenlatorSmartRestService.Instance.GetTargets("proj-campus", done));
            Assert.Null(targetsError);
            Assert.Equal(new[] { "tgt-lobby", "tgt-hall", "tgt-campus-map" }, targets.Select(t => t.Oid).ToArray());
        }

        [Fact]
        public void AssetDataComesFromTheServerWhileTheOfflineStoreIsClosed()
        {
            Login();
            ZenlatorSmartRestService.Instance.DataOriginPolicy = Policy.PreferablyOffline;

            var (asset, error) = Answer<Asset, RestError>(done => ZenlatorSmartRestService.Instance.GetAssetData("asset-painting", done));
            Assert.Null(error);
            // Asset data falls back to the server in the same way under PreferablyOffline.
            Assert.Equal("painting.png", asset.Filename);
        }

        [Fact]
        public void OfflineOnlyAnswersTheOfflineStoresRefusal()
        {
            Login();
            ZenlatorSmartRestService.Instance.DataOriginPolicy = Policy.OfflineOnly;

            var (projects, error) = Answer<Project[], RestError>(done => ZenlatorSmartRestService.Instance.GetProjects(done));
            // OfflineOnly does not fall back to the server: both calls answer null data with an
            // error.
            Assert.Null(projects);
            Assert.NotNull(error);

            var (targets, targetsError) = Answer<Target[], RestError>(done => ZenlatorSmartRestService.Instance.GetTargets("proj-campus", done));
            Assert.Null(targets);
            Assert.NotNull(targetsError);
        }

        [Fact]
        public void TheOfflineStoreRefusesBehindTheRefusedLicence()
        {
            Login();

            // This callback gives the status first and the data second; an Invalid licence comes
            // with null projects.
            var (status, projects) = Answer<ZenlatorLicenseManager.Status, Project[]>(done => ZenlatorOfflineManager.Instance.GetAvailableProjects(done));
            Assert.Equal(ZenlatorLicenseManager.Status.Invalid, status);
            Assert.Null(projects);
            Assert.Null(Answer<Target[]>(done => ZenlatorOfflineManager.Instance.GetProjectTargets("proj-museum", done)));
            // The download refuses too, answering false; the project passed to it holds only an
            // oid parsed from JSON.
            Assert.False(Answer<bool>(done => ZenlatorOfflineManager.Instance.DownloadProject(
                JsonMapper.ToObject<Project>("{\"oid\":\"proj-museum\"}"), progress => { }, done)));
        }

        [Fact]
        public void TheAsyncServiceAwaitsTheProjectsAndFaultsOnAnError()
        {
            Login();
            ZenlatorSmartRestService.Instance.DataOriginPolicy = Policy.PreferablyOffline;

            var projects = AsyncZenlatorSmartRestService.Instance.GetProjects();
            // The task completes only as frames run, so PumpUntil drives it before Result is read.
            PumpUntil(() => projects.IsCompleted);
            Assert.Equal(2, projects.Result.Length);

            Server.Dispose();
            var targets = AsyncZenlatorSmartRestService.Instance.GetTargets("proj-museum");
            PumpUntil(() => targets.IsCompleted);
            Assert.True(targets.IsFaulted);
            // Task.Exception is an AggregateException; the inner exception's message carries the
            // RestError with code 0 from the dead server.
            Assert.StartsWith("RestError 0", targets.Exception.InnerException.Message);
        }
    }
}
