/*
 * Checks the licence manager's status around a login answered by the test server. The status
 * starts Unknown, and a login ends it Invalid without writing a .lic file into DataDir. Once the
 * server is gone, regaining focus moves the status to MandatoryCheck.
 */
using System.IO;
using QuanoNix.Scripts.Rest.Modules;
using QuanoNix.Service;
using UnityEngine;
using Xunit;

namespace Zenlator.Tests
{
    public class LicenseTests : SceneTest
    {
        private void LoginAndWaitForTheLicence(ZenlatorLicenseManager.Status expected)
        {
            Answer<AuthData, RestError>(done => Rest.Login("demo@example.com", "demo1234", done));
            PumpUntil(() => ZenlatorLicenseManager.Instance.LicenseStatus == expected);
        }

        [Fact]
        public void TheLicenceCheckAfterLoginEndsInvalidAndWritesNoLicenceFile()
        {
            StartScene();
            Assert.Equal(ZenlatorLicenseManager.Status.Unknown, ZenlatorLicenseManager.Instance.LicenseStatus);

            LoginAndWaitForTheLicence(ZenlatorLicenseManager.Status.Invalid);

            Assert.Empty(Directory.GetFiles(DataDir, "*.lic"));
        }

        [Fact]
        public void WithoutTheServerAndWithoutALicenceFileACheckIsMandatory()
        {
            StartScene();
            LoginAndWaitForTheLicence(ZenlatorLicenseManager.Status.Invalid);
            Server.Dispose();

            // The check that follows focus finds neither a server nor a licence file.
            EngineHost.Focus(true);

            PumpUntil(() => ZenlatorLicenseManager.Instance.LicenseStatus == ZenlatorLicenseManager.Status.MandatoryCheck);
        }
    }
}
