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
            Assert.Matches("^ZENOTF 2\ntgt-poster [0-9a-f]{512}\n$", File.ReadAllText(path));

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
            var unknown = JsonMapper.ToObject<Project>("{\"oid\":\"proj-none\"}");

            Assert.Null(Answer<string>(done => Rest.GetProjectOtf(unknown, done)));
        }
    }
}
