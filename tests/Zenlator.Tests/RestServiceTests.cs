/*
 * Calls the REST service against the test server and checks what reaches each callback: login and
 * the auth manager's state, account data, projects and targets, an element put and then deleted,
 * QR search, and the error codes for a wrong password, an unparseable body and a server that is
 * down. Each test starts the scene first, with a project token or none, and several sign in as the
 * demo user before their calls. Answer runs frames until the callback has fired. RawRestService
 * exposes the protected RestCall so that a call can target a body that is not JSON.
 */
using System.Collections.Generic;
using System.Linq;
using QuanoNix.Model;
using QuanoNix.Scripts.Rest.Modules;
using QuanoNix.Service;
using Xunit;

namespace Zenlator.Tests
{
    public class RestServiceTests : SceneTest
    {
        /// <summary>
        /// Fails the test at once if the demo login errors, and returns the JWT so a test can
        /// compare it with the token the auth manager holds.
        /// </summary>
        private string Login()
        {
            var (auth, error) = Answer<AuthData, RestError>(done => Rest.Login("demo@example.com", "demo1234", done));
            Assert.Null(error);
            return auth.Jwt;
        }

        [Fact]
        public void LoginSetsTheTokenAndItsRole()
        {
            StartScene();
            var jwt = Login();

            // Login has effects beyond its callback: the auth manager singleton afterwards holds
            // the same token and reports the WhiteLabel role.
            Assert.Equal(jwt, ZenlatorAuthManager.Instance.Token);
            Assert.True(ZenlatorAuthManager.Instance.IsUserAuthenticated);
            Assert.Equal(TokenRole.WhiteLabel, ZenlatorAuthManager.Instance.Role);
        }

        [Fact]
        public void LoginWithAWrongPasswordReachesTheCallbackAsARestError()
        {
            StartScene();
            var (auth, error) = Answer<AuthData, RestError>(done => Rest.Login("demo@example.com", "wrong", done));

            // A 401 arrives through the same callback as a success, with null data and at least
            // one message, and leaves the user signed out.
            Assert.Null(auth);
            Assert.Equal(401, error.Code);
            Assert.NotEmpty(error.Messages);
            Assert.False(ZenlatorAuthManager.Instance.IsUserAuthenticated);
        }

        [Fact]
        public void TheAccountCallsReadTheSignedInUsersData()
        {
            StartScene();
            Login();

            var (profile, profileError) = Answer<Profile, RestError>(done => Rest.GetUserProfile(done));
            Assert.Null(profileError);
            Assert.Equal("demo@example.com", profile.Email);

            var (datasheets, datasheetsError) = Answer<List<DatasheetRef>, RestError>(done => Rest.GetDatasheets(done));
            Assert.Null(datasheetsError);
            Assert.NotEmpty(datasheets);

            var (projects, _) = Answer<Project[], RestError>(done => Rest.GetProjectsWithLaunchpads(done));
            // Single throws unless exactly one project has a launchpad, so this also checks that
            // every other project has none.
            Assert.Equal("CAMPUS01", projects.Single(p => p.Launchpad != null).Launchpad.ShareCode);
        }

        [Fact]
        public void ProjectsAndTargetsComeFromTheServer()
        {
            StartScene();
            Login();

            var (projects, error) = Answer<Project[], RestError>(done => Rest.GetProjects(done));
            Assert.Null(error);
            // Assert.Equal compares the sequences element by element, so the server's order,
            // museum then campus, is checked too.
            Assert.Equal(new[] { "proj-museum", "proj-campus" }, projects.Select(p => p.Oid));

            var (targets, targetsError) = Answer<Target[], RestError>(done => Rest.GetTargets("proj-museum", done));
            Assert.Null(targetsError);
            // Four targets come back in the server's order; two of them are surfaces.
            Assert.Equal(new[] { TargetType.Marker, TargetType.Surface, TargetType.Surface, TargetType.QR }, targets.Select(t => t.Type).ToArray());
        }

        [Fact]
        public void AProjectTokenSeesOnlyItsProject()
        {
            // With a project token and no login, only that project is returned; Assert.Single
            // fails on zero projects or on several.
            StartScene(Server.ProjectToken("proj-campus"));

            var (projects, _) = Answer<Project[], RestError>(done => Rest.GetProjects(done));

            Assert.Equal("proj-campus", Assert.Single(projects).Oid);
        }

        [Fact]
        public void PutThenDeleteAnElement()
        {
            StartScene();
            Login();
            var (target, _) = Answer<Target, RestError>(done => Rest.GetTarget("tgt-table", done));
            var element = target.Elements.Single();
            // The position is changed only on the local copy; the put sends it, and the stored
            // element in the reply carries (2, 1, 0.5) back.
            element.Position = new UnityEngine.Vector3(2f, 1f, 0.5f);

            var (stored, putError) = Answer<Element, RestError>(done => Rest.PutTargetElement("tgt-table", element, done));
            Assert.Null(putError);
            Assert.Equal(new UnityEngine.Vector3(2f, 1f, 0.5f), stored.Position);

            // Delete answers true while the element exists; once the target lists no elements,
            // deleting the same oid again answers false.
            Assert.True(Answer<bool>(done => Rest.DeleteTargetElement("tgt-table", element.Oid, done)));
            var (after, _) = Answer<Target, RestError>(done => Rest.GetTarget("tgt-table", done));
            Assert.Empty(after.Elements);
            Assert.False(Answer<bool>(done => Rest.DeleteTargetElement("tgt-table", element.Oid, done)));
        }

        [Fact]
        public void SearchQrFindsATargetByItsText()
        {
            StartScene();
            Login();
            var (projects, _) = Answer<Project[], RestError>(done => Rest.GetProjects(done));
            var museum = projects.First(p => p.Oid == "proj-museum");

            var (found, error) = Answer<string[], RestError>(done => Rest.SearchQR(museum, "ZEN-QR-001", done));
            Assert.Null(error);
            Assert.Equal(new[] { "tgt-qr" }, found);

            var (none, _) = Answer<string[], RestError>(done => Rest.SearchQR(museum, "nothing", done));
            Assert.Empty(none);
        }

        [Fact]
        public void AnUnparseableBodyReachesTheCallbackAsCode422()
        {
            StartScene(Server.ProjectToken("proj-museum"));
            var raw = new RawRestService(Server.Port);

            // The otf route replies with the ZENOTF text checked in OtfUpdateCacheTests rather
            // than JSON, so parsing into Project[] fails and the callback gets null data with code
            // 422.
            var (data, error) = Answer<Project[], RestError>(done => raw.Call("projects/proj-museum/targets/otf?token=" + Server.ProjectToken("proj-museum"), done));

            Assert.Null(data);
            Assert.Equal(422, error.Code);
        }

        [Fact]
        public void AServerThatIsDownGivesANetworkErrorWithCode0()
        {
            StartScene();
            // The server is disposed after the scene starts, so the request gets no reply; code 0
            // marks a network error, not an HTTP status.
            Server.Dispose();

            var (projects, error) = Answer<Project[], RestError>(done => Rest.GetProjects(done));

            Assert.Null(projects);
            Assert.Equal(0, error.Code);
        }

        /// <summary>
        /// Reaches the protected RestCall, to point it at an endpoint whose body is not JSON.
        /// </summary>
        private class RawRestService : RestServiceBase
        {
            private readonly int _port;

            public RawRestService(int port)
            {
                _port = port;
            }

            /// <summary>
            /// Points RestCall at the test server's /api root on its port.
            /// </summary>
            public override string ApiUrl => $"http://127.0.0.1:{_port}/api";

            public void Call<R>(string endpoint, System.Action<R, RestError> onResponse) where R : class
            {
                // A GET with no body; R is the type the reply is parsed into, which lets a test
                // ask for Project[] from any endpoint.
                RestCall(endpoint, "GET", null, onResponse);
            }
        }
    }
}
