using System.IO;
using System.Linq;
using LitJson;
using QuanoNix.Model;
using QuanoNix.Service;
using Xunit;

namespace Zenlator.Tests
{
    public class OtfUpdateCacheTests : SceneTest
    {
        private Project Museum()
        {
            var (projects, _) = Answer<Project[], RestError>(done => Rest.GetProjects(done));
            return projects.First(p => p.Oid == "proj-museum");
        }

        [Fact]
        public void TheOtfIsDownloadedOnceAndReusedWhileUnchanged()
        {
            StartScene(Server.ProjectToken("proj-museum"));
            var project = Museum();

            var path = Answer<string>(done => Rest.GetProjectOtf(project, done));
            Assert.Equal(File.ReadAllBytes(Path.Combine(AppDomainData, "otf", "proj-museum.otf")), File.ReadAllBytes(path));

            // A reused file is handed over at once, without a request.
            Server.Dispose();
            string reused = null;
            Rest.GetProjectOtf(project, p => reused = p);
            Assert.Equal(path, reused);

            // A newer project change time asks the server again; with the server gone the old file
            // is still offered, but only after the failed request.
            var changed = JsonMapper.ToObject<Project>("{\"oid\":\"proj-museum\",\"otfUpdated\":\"2030-01-01T00:00:00.000Z\"}");
            string offered = null;
            Rest.GetProjectOtf(changed, p => offered = p);
            Assert.Null(offered);
            Assert.Equal(path, Answer<string>(done => Rest.GetProjectOtf(changed, done)));
        }

        [Fact]
        public void AReplyThatIsNotAnOtfGivesNothingWhenNoOlderFileExists()
        {
            StartScene(Server.ProjectToken("proj-campus"));
            var (projects, _) = Answer<Project[], RestError>(done => Rest.GetProjects(done));

            Assert.Null(Answer<string>(done => Rest.GetProjectOtf(projects.Single(), done)));
        }

        private static string AppDomainData => Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "data");
    }
}
