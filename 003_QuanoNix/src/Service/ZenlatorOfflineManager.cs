/*
 * Manages projects kept on the device for offline use: it downloads a project archive, unpacks it
 * into per-license or public folders under the app's persistent data path, and answers queries
 * about what is stored there. Every public method first requires an authenticated user, and most
 * also run a license check, continuing only on Valid or GracePeriod and otherwise reporting false,
 * null or Unknown. A download runs as a coroutine that fetches a zip, extracts it to a temp
 * folder, copies assets and otf files to shared folders, copies the project files, merges
 * assets.json and then deletes the temp folder. Lookups search the license folder before the
 * public folder.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LitJson;
using QuanoNix.Model;
using QuanoNix.Util;
using UnityEngine;
using UnityEngine.Networking;
using UnityGLTF;

// ReSharper disable once CheckNamespace
namespace QuanoNix.Service
{
    public class ZenlatorOfflineManager : SingletonBase<ZenlatorOfflineManager>
    {
        #region CONSTANTS
        private const string OfflineFolderName = "offline";
        private const string PublicProjectsFolderName = "public";
        private const string TempFolderName = "temp";
        private const string AssetsFolderName = "assets";
        private const string OtfFolderName = "otf";
        private const string ProjectFileName = "project.json";
        private const string AssetsFileName = "assets.json";
        #endregion

        /// <summary>
        /// Results reported by CheckProjectUpToDate. Unknown means the user is not authenticated or
        /// the cloud list failed. NotDownloaded means there is no local project.json. Unavailable
        /// means the cloud list lacks the project Oid. Outdated and UpToDate come from comparing
        /// the Updated timestamps.
        /// </summary>
        public enum ProjectStatus
        {
            Unknown = 0,
            NotDownloaded = 1,
            Unavailable = 2,
            Outdated = 3,
            UpToDate = 4,
        }
        
        /// <summary>
        /// Download a single project to this device
        /// </summary>
        /// <param name="project"></param>
        /// <param name="onProgress"></param>
        /// <param name="onDone"></param>
        public void DownloadProject(Project project, Action<float> onProgress, Action<bool> onDone)
        {
            // The user is unauthenticated, so this reports failure without contacting the license
            // manager.
            if (!SingletonBehaviour<ZenlatorAuthManager>.Instance.IsUserAuthenticated)
                onDone(false);
            else
            {
                // CheckLicense answers through a callback, and the download coroutine is posted
                // only for a Valid or GracePeriod status.
                SingletonBehaviour<ZenlatorLicenseManager>.Instance.CheckLicense(status =>
                {
                    if (status != ZenlatorLicenseManager.Status.Valid && status != ZenlatorLicenseManager.Status.GracePeriod)
                    {
                        onDone?.Invoke(false);
                    }
                    else
                    {
                        Scheduler.Instance.PostCoroutine(DownloadProjectCoroutine(project, onProgress, onDone));
                    }
                });
            }
        }

        /// <summary>
        /// Deletes a locally stored project for an authenticated user
        /// </summary>
        /// <param name="projectOid"></param>
        /// <returns>Operation result</returns>
        public bool DeleteOfflineProject(string projectOid)
        {
            // Only authentication is required here; no license check is made.
            if (!ZenlatorAuthManager.Instance.IsUserAuthenticated)
                return false;

            var currentLicenseFolder = SingletonBehaviour<ZenlatorLicenseManager>.Instance.ID;
            var authoredFolder = Path.Combine(Application.persistentDataPath, OfflineFolderName, currentLicenseFolder);
            var publicFolder = Path.Combine(Application.persistentDataPath, OfflineFolderName, PublicProjectsFolderName);

            // Searches the license folder first and stops at the first exact, case-sensitive name
            // match. If the same Oid exists under both roots, one call removes only the license
            // copy. Assets copied into the shared asset directory and their assets.json entries
            // stay in place.
            var candidateRoots = new string[] { authoredFolder, publicFolder };
            foreach (string root in candidateRoots)
            {
                var rootDI = new DirectoryInfo(root);
                if (rootDI.Exists)
                {
                    var projectFolders = rootDI.GetDirectories();
                    foreach (DirectoryInfo di in projectFolders)
                    {
                        if (!di.Name.Equals(projectOid, StringComparison.Ordinal))
                            continue;
                        
                        di.Delete(true);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Check if an offline project is up to date
        /// </summary>
        /// <param name="projectOid"></param>
        /// <param name="onResponse"></param>
        public void CheckProjectUpToDate(string projectOid, Action<ProjectStatus> onResponse)
        {
            // Only authentication is checked here, with no license check.
            if (!ZenlatorAuthManager.Instance.IsUserAuthenticated)
            {
                onResponse(ProjectStatus.Unknown);
                return;
            }

            // A project counts as downloaded only if its project.json is found under one of the
            // two roots.
            var offlineProject = GetOfflineProject(projectOid);
            if (offlineProject == null)
            {
                onResponse(ProjectStatus.NotDownloaded);
                return;
            }
            
            ZenlatorRestService.Instance.GetProjects((projects, error) =>
            {
                if (projects == null || error != null)
                {
                    onResponse(ProjectStatus.Unknown);
                    return;
                }

                // The local copy is matched to the cloud list by Oid.
                var cloudProject = projects.FirstOrDefault(p => p.Oid == offlineProject.Oid);
                if (cloudProject == null)
                {
                    onResponse(ProjectStatus.Unavailable);
                    return;
                }
                
                // Both Updated strings are parsed as DateTimeOffset. For example, a local value
                // two hours earlier than the cloud value gives Outdated, while an equal or later
                // local value gives UpToDate.
                if (DateTimeOffset.Parse(offlineProject.Updated) < DateTimeOffset.Parse(cloudProject.Updated))
                    onResponse(ProjectStatus.Outdated);
                else
                    onResponse(ProjectStatus.UpToDate);
            }, false);
        }

        /// <summary>
        /// Get projects available for offline use
        /// </summary>
        /// <param name="onResponse"></param>
        public void GetAvailableProjects(Action<ZenlatorLicenseManager.Status, Project[]> onResponse)
        {
            // The status travels with the projects so callers can tell an unauthenticated user
            // (Unknown) from a license that is not Valid or GracePeriod.
            if (!SingletonBehaviour<ZenlatorAuthManager>.Instance.IsUserAuthenticated)
            {
                onResponse.Invoke(ZenlatorLicenseManager.Status.Unknown, null);
                return;
            }

            SingletonBehaviour<ZenlatorLicenseManager>.Instance.CheckLicense(status =>
            {
                if (status != ZenlatorLicenseManager.Status.Valid && status != ZenlatorLicenseManager.Status.GracePeriod)
                {
                    onResponse.Invoke(status, null);
                }
                else
                {
                    // Reads project files from disk synchronously inside the license callback.
                    onResponse.Invoke(status, GetOfflineProjects());
                }
            });
        }

        /// <summary>
        /// Get targets for a downloaded project
        /// </summary>
        /// <param name="projectOid"></param>
        /// <param name="onResponse"></param>
        public void GetProjectTargets(string projectOid, Action<Target[]> onResponse)
        {
            if (!SingletonBehaviour<ZenlatorAuthManager>.Instance.IsUserAuthenticated)
            {
                onResponse.Invoke(null);
                return;
            }
            
            SingletonBehaviour<ZenlatorLicenseManager>.Instance.CheckLicense(status =>
            {
                if (status != ZenlatorLicenseManager.Status.Valid && status != ZenlatorLicenseManager.Status.GracePeriod)
                {
                    onResponse.Invoke(null);
                }
                else
                {
                    // This can still be null when neither root holds the project's project.json.
                    onResponse.Invoke(GetOfflineTargets(projectOid));
                }
            });
        }

        /// <summary>
        /// Retrieves all assets downloaded from user projects
        /// </summary>
        /// <param name="onResponse"></param>
        public void GetAvailableAssets(Action<Asset[]> onResponse)
        {
            if (!SingletonBehaviour<ZenlatorAuthManager>.Instance.IsUserAuthenticated)
            {
                onResponse.Invoke(null);
                return;
            }

            SingletonBehaviour<ZenlatorLicenseManager>.Instance.CheckLicense(status =>
            {
                if (status != ZenlatorLicenseManager.Status.Valid && status != ZenlatorLicenseManager.Status.GracePeriod)
                {
                    onResponse.Invoke(null);
                }
                else
                {
                    // Gives the merged list from the license and public assets.json files.
                    onResponse.Invoke(GetOfflineAssets());
                }
            });
        }

        /// <summary>
        /// Check if an specific project has offline data
        /// </summary>
        /// <param name="projectOid"></param>
        /// <param name="onResponse"></param>
        public void CheckProjectHasOfflineData(string projectOid, Action<bool> onResponse)
        {
            if (!SingletonBehaviour<ZenlatorAuthManager>.Instance.IsUserAuthenticated)
            {
                onResponse.Invoke(false);
                return;
            }
            
            SingletonBehaviour<ZenlatorLicenseManager>.Instance.CheckLicense(status =>
            {
                if (status != ZenlatorLicenseManager.Status.Valid && status != ZenlatorLicenseManager.Status.GracePeriod)
                {
                    onResponse.Invoke(false);
                }
                else
                {
                    // True as soon as a project folder exists, whether or not it has a
                    // project.json.
                    onResponse.Invoke(GetHasOfflineData(projectOid));
                }
            });
        }
        
        private IEnumerator DownloadProjectCoroutine(Project project, Action<float> onProgress, Action<bool> onComplete)
        {
            // The endpoint is chosen by project Oid, and the auth token is sent as a query
            // parameter.
            var url = $"{ZenlatorRestService.Instance.ApiUrl}/projects/{project.Oid}/download?token={ZenlatorAuthManager.Instance.Token}";
            var request = new UnityWebRequest(url, "GET");
            // The buffer handler keeps the whole archive in memory until it is written to disk
            // below.
            request.downloadHandler = new DownloadHandlerBuffer(); 
            request.SetRequestHeader("Content-Type", "application/json");
            var downloadOperation = request.SendWebRequest();
            
            var lastProgress = 0f;
            while (!downloadOperation.isDone)
            {
                // Progress is reported only when it changes by more than Mathf.Epsilon, so
                // repeated values are not re-sent each frame.
                if (Mathf.Abs(downloadOperation.webRequest.downloadProgress - lastProgress) > Mathf.Epsilon)
                {
                    lastProgress = downloadOperation.webRequest.downloadProgress;
                    onProgress(lastProgress);
                }
                yield return null;
            }
            
            // Progress reaches 1 even for a failed request, because this runs before the error
            // check.
            onProgress(1f);
            
            if (request.isNetworkError || request.isHttpError)
            {
                // On failure the request is disposed and nothing is written to disk.
                request.Dispose();
                onComplete(false);
                yield break;
            }
            
            // extract project zip
            var tempPath = Path.Combine(Application.persistentDataPath, TempFolderName);
            // The zip and its extraction folder are both named after the project Oid inside temp.
            var zipPath = Path.Combine(tempPath, $"{project.Oid}.zip");
            var extractPath = Path.Combine(tempPath, project.Oid);
            // Removes any earlier extraction so leftover files are not copied into the offline
            // folders.
            if (Directory.Exists(extractPath))
                Directory.Delete(extractPath, true);
            Directory.CreateDirectory(extractPath);
            
            // The request is disposed only after its downloaded bytes are written, since the data
            // comes from its download handler.
            yield return WriteAllBytesAsync(zipPath, request.downloadHandler.data).AsCoroutine();
            request.Dispose();
            // Extraction runs on a thread-pool task, and the zip is deleted once it has been
            // unpacked.
            yield return UnzipAsync(zipPath,extractPath).AsCoroutine();
            File.Delete(zipPath);

            // copy assets and project file to project folder
            if (!Directory.Exists(ZenlatorAssetLoader.Instance.AssetDir))
                Directory.CreateDirectory(ZenlatorAssetLoader.Instance.AssetDir);
            
            // Asset files go to the shared asset directory except assets.json, which UpdateAssets
            // merges separately.
            var assetsPath = Path.Combine(extractPath, AssetsFolderName);
            yield return CopyFiles(new DirectoryInfo(assetsPath), new DirectoryInfo(ZenlatorAssetLoader.Instance.AssetDir), new string[] { AssetsFileName });

            var sourceOtfPath = Path.Combine(extractPath, OtfFolderName);
            var targetOtfPath = $"{Application.persistentDataPath}/{OtfFolderName}/";
            
            var sourceOtf = new DirectoryInfo(sourceOtfPath);
            var targetOtf = new DirectoryInfo(targetOtfPath);
            if (sourceOtf.Exists)
            {
                if (!Directory.Exists(targetOtfPath))
                {
                    Directory.CreateDirectory(targetOtfPath);
                }
                yield return CopyFiles(sourceOtf, targetOtf);
                // Otf verification runs only when the archive has an otf folder.
                ZenlatorRestService.Instance.Cache.VerifyProjectOtf(project);
            }

            // Copies temp/<Oid>/<Oid> into the project's offline folder.
            yield return CreateProjectInfo(project);
            
            // update assets file
            UpdateAssets(project);

            // Temp must be deleted only after UpdateAssets, because that step reads the new
            // assets.json from temp.
            Directory.Delete(tempPath, true);
            
            onComplete(true);
        }

        private async Task WriteAllBytesAsync(string path, byte[] data)
        {
            // File.Create overwrites any existing zip at this path.
            var stream = File.Create(path);
            await stream.WriteAsync(data, 0, data.Length);
            stream.Close();
        }

        private Task UnzipAsync(string zipPath, string extractPath)
        {
            return Task.Run(() => { ZipUtil.Unzip(zipPath, extractPath); });
        }
        
        /// <summary>
        /// Copies recursively and overwrites existing files. It yields after each file so the copy
        /// spreads over several frames. The name filter is case-insensitive and applies at every
        /// depth, so a filter of assets.json also skips Assets.JSON in subfolders.
        /// </summary>
        private IEnumerator CopyFiles(DirectoryInfo source, DirectoryInfo target, string[] filter = null)
        {
            // Copy each file into the new directory.
            foreach (FileInfo fi in source.GetFiles())
            {
                if (filter == null || !filter.Contains(fi.Name, StringComparer.OrdinalIgnoreCase))
                {
                    fi.CopyTo(Path.Combine(target.ToString(), fi.Name), true);
                }
                yield return null;
            }
                

            // Copy each subdirectory using recursion.
            foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
            {
                // Creates the matching target subfolder if it is missing, then yields the nested
                // copy for it.
                DirectoryInfo nextTargetSubDir = target.CreateSubdirectory(diSourceSubDir.Name);
                yield return CopyFiles(diSourceSubDir, nextTargetSubDir, filter);
            }
        }

        private IEnumerator CreateProjectInfo(Project project)
        {
            // Copy project files to project folder
            var sourcePath = Path.Combine(Application.persistentDataPath, TempFolderName, project.Oid, project.Oid);
            // A project with a Launchpad goes under offline/public/<Oid>; any other project goes
            // under offline/<license ID>/<Oid>.
            var destinationPath = Path.Combine(
                Application.persistentDataPath, 
                OfflineFolderName,
                project.Launchpad != null ? PublicProjectsFolderName : SingletonBehaviour<ZenlatorLicenseManager>.Instance.ID,
                project.Oid);
            
            // CreateDirectory also creates the parent root folder, which UpdateAssets then writes
            // assets.json into.
            if (!Directory.Exists(destinationPath))
                Directory.CreateDirectory(destinationPath);
            
            yield return CopyFiles(new DirectoryInfo(sourcePath), new DirectoryInfo(destinationPath));
        }

        /// <summary>
        /// Merges the downloaded assets.json into the stored one for the same root folder.
        /// </summary>
        private void UpdateAssets(Project project)
        {
            // Get new assets file
            var newAssetsPath = Path.Combine(Application.persistentDataPath, TempFolderName, project.Oid, AssetsFolderName, AssetsFileName);
            
            // Get local stored offile assets file
            var offlineFolder = project.Launchpad != null ? PublicProjectsFolderName : SingletonBehaviour<ZenlatorLicenseManager>.Instance.ID; 
            var offlineAssetsPath = Path.Combine(Application.persistentDataPath, OfflineFolderName, offlineFolder, AssetsFileName);
            
            Asset[] offlineAssets = null;
            Asset[] newAssets = null;
            
            // Check the new asset file exists
            if (File.Exists(newAssetsPath))
            {
                newAssets = JsonMapper.ToObject<Asset[]>(File.ReadAllText(newAssetsPath));
            }

            // Check if there is an assets file already created
            if (File.Exists(offlineAssetsPath))
            {
                offlineAssets = JsonMapper.ToObject<Asset[]>(File.ReadAllText(offlineAssetsPath));
            }
            
            Asset[] allAssets = null;
            if (offlineAssets != null && newAssets != null)
            {
                // Union yields the stored entries first and skips later entries with an equal Oid.
                // For example, stored {A,B} plus new {B',C} gives {A,B,C}, keeping the stored B.
                allAssets = offlineAssets.Union(newAssets, new LambdaEqualityComparer<Asset>((asset1, asset2) => asset1.Oid == asset2.Oid)).ToArray();
            }
            else if (newAssets != null)
            {
                // If only the stored file exists, allAssets stays null and the stored file is left
                // untouched.
                allAssets = newAssets;
            }
            
            // Update offline assets
            if (allAssets != null)
            {
                string assetsFileContents = JsonMapper.ToJson(allAssets);
                File.WriteAllText(offlineAssetsPath, assetsFileContents);
            }
        }

        /// <summary>
        /// Only subfolders with a project.json are included. A project present under both roots
        /// appears twice.
        /// </summary>
        private Project[] GetOfflineProjects()
        {
            var result = new System.Collections.Generic.List<Project>();
            var currentLicenseFolder = SingletonBehaviour<ZenlatorLicenseManager>.Instance.ID;
            var authoredFolder = Path.Combine(Application.persistentDataPath, OfflineFolderName, currentLicenseFolder);
            var publicFolder = Path.Combine(Application.persistentDataPath, OfflineFolderName, PublicProjectsFolderName);

            var candidateRoots = new string[] { authoredFolder, publicFolder };
            foreach (string root in candidateRoots)
            {
                var rootDI = new DirectoryInfo(root);
                if (!rootDI.Exists)
                    continue;

                var projectFolders = rootDI.GetDirectories();
                foreach (DirectoryInfo di in projectFolders)
                {
                    var projectFile = Path.Combine(di.FullName, ProjectFileName);
                    if (File.Exists(projectFile))
                    {
                        string projectFileContents = File.ReadAllText(projectFile);
                        result.Add(JsonMapper.ToObject<Project>(projectFileContents));
                    }
                }
            }

            return result.ToArray();
        }

        private Target[] GetOfflineTargets(string projectOid)
        {
            var paths = new string[]
            {
                Path.Combine(Application.persistentDataPath, OfflineFolderName, SingletonBehaviour<ZenlatorLicenseManager>.Instance.ID, projectOid, ProjectFileName),
                Path.Combine(Application.persistentDataPath, OfflineFolderName, PublicProjectsFolderName, projectOid,ProjectFileName),
            };

            foreach (var path in paths)
            {
                if (File.Exists(path))
                {
                    string projectFileContents = File.ReadAllText(path);
                    // The file is read as OfflineProject rather than Project to get its Targets.
                    return JsonMapper.ToObject<OfflineProject>(projectFileContents).Targets;
                }
            }

            return null;
        }
        
        /// <summary>
        /// The license folder is searched first, so its copy wins over a public copy with the same
        /// Oid.
        /// </summary>
        private Project GetOfflineProject(string projectOid)
        {
            var paths = new string[]
            {
                Path.Combine(Application.persistentDataPath, OfflineFolderName, SingletonBehaviour<ZenlatorLicenseManager>.Instance.ID, projectOid, ProjectFileName),
                Path.Combine(Application.persistentDataPath, OfflineFolderName, PublicProjectsFolderName, projectOid, ProjectFileName),
            };

            foreach (var path in paths)
            {
                if (File.Exists(path))
                {
                    string projectFileContents = File.ReadAllText(path);
                    return JsonMapper.ToObject<Project>(projectFileContents);
                }
            }

            return null;
        }
        
        /// <summary>
        /// Missing files count as empty lists. License entries come first in the Union, so on a
        /// duplicate Oid the license entry wins over the public one.
        /// </summary>
        private Asset[] GetOfflineAssets()
        {
            // Get local stored offile assets file
            var publicAssetsPath = Path.Combine(Application.persistentDataPath, OfflineFolderName, PublicProjectsFolderName, AssetsFileName);
            var offlineAssetsPath = Path.Combine(Application.persistentDataPath, OfflineFolderName, SingletonBehaviour<ZenlatorLicenseManager>.Instance.ID, AssetsFileName);
            
            Asset[] publicAssets = null;
            Asset[] offlineAssets = null;
            
            // Check if there is an assets file already created
            if (File.Exists(publicAssetsPath))
            {
                publicAssets = JsonMapper.ToObject<Asset[]>(File.ReadAllText(publicAssetsPath));
            }
            else
            {
                publicAssets = new Asset[0];
            }
                
            if (File.Exists(offlineAssetsPath))
            {
                offlineAssets = JsonMapper.ToObject<Asset[]>(File.ReadAllText(offlineAssetsPath));
            }
            else
            {
                offlineAssets = new Asset[0];
            }
            return offlineAssets.Union(publicAssets, new LambdaEqualityComparer<Asset>((asset1, asset2) => asset1.Oid == asset2.Oid)).ToArray();
        }

        /// <summary>
        /// Checks folder existence only, so an empty project folder still counts as offline data.
        /// </summary>
        private bool GetHasOfflineData(string projectOid)
        {
            var paths = new string[]
            {
                Path.Combine(Application.persistentDataPath, OfflineFolderName, SingletonBehaviour<ZenlatorLicenseManager>.Instance.ID, projectOid),
                Path.Combine(Application.persistentDataPath, OfflineFolderName, PublicProjectsFolderName, projectOid),
            };
            
            foreach (var path in paths)
            {
                var di = new DirectoryInfo(path);
                if (di.Exists)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
