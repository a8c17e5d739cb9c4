/*
 * Keeps a local copy of each project's otf file under the app's persistent data path, with a JSON
 * index recording which OtfUpdated timestamp each stored file matches. GetProjectOtf reuses the
 * stored file when its index entry is at least as new as the project's timestamp. Otherwise it
 * downloads through a coroutine posted to the Scheduler and replaces that project's index entry on
 * success. On failure the caller gets the older file if one exists, else null. VerifyProjectOtf
 * records an entry for a file already on disk without any network access. The index is always read
 * whole and rewritten whole.
 */
using System;
using System.Collections;
using System.Linq;
using LitJson;
using UnityEngine;
using UnityEngine.Networking;
using QuanoNix.Model;
using QuanoNix.Service;
using System.Collections.Generic;
using System.IO;
using QuanoNix.Util;

namespace QuanoNix.Aux
{
    public class OtfUpdateCache
    {
        /// <summary>
        /// One index entry; OtfUpdated is a timestamp string that must be in a format
        /// DateTimeOffset.Parse accepts.
        /// </summary>
        public class OtfUpdate
        {
            public string ProjectOid { get; set; }
            public string OtfUpdated { get; set; }
        }

        public void GetProjectOtf(Project project, Action<string> onAvailable)
        {
            var cachePath = $"{Application.persistentDataPath}/otf/otfUpdateCache";
            // Each project's file is named after its Oid, in the same directory as the index.
            var otfPath = $"{Application.persistentDataPath}/otf/{project.Oid}.otf";
            
            var otfs = new List<OtfUpdate>();
            // If there's a cache read it
            var cache = new FileInfo(cachePath);
            if (cache.Exists)
            {
                var reader = cache.OpenText();
                otfs = JsonMapper.ToObject<OtfUpdate[]>(reader).ToList();
                reader.Close();

                // If the otf we need is already stored, exit
                var cachedOtf = otfs.Find(otf => otf.ProjectOid == project.Oid);
                // A cache hit needs both timestamps non-null, the cached one equal or newer, and
                // the file still on disk; a null timestamp on either side always forces a
                // download.
                if (cachedOtf != null && cachedOtf.OtfUpdated != null && project.OtfUpdated != null && DateTimeOffset.Parse(cachedOtf.OtfUpdated) >= DateTimeOffset.Parse(project.OtfUpdated) && File.Exists(otfPath) ) {
                    Debug.Log("Otf already exists in otf cache, skipping download");
                    // Here onAvailable runs synchronously, while on the download path it runs
                    // later from the coroutine, so callers must handle both.
                    onAvailable(otfPath);
                    return;
                }
            }

            // Get otf file from server
            var restService = ZenlatorRestService.Instance;
            var authManager = ZenlatorAuthManager.Instance;
            var url = $"{restService.ApiUrl}/projects/{project.Oid}/targets/otf?token=" + authManager.Token;
            
            Debug.Log($"Requesting otf: {restService.ApiUrl}/projects/{project.Oid}/targets/otf");
            var www = UnityWebRequest.Get(url);

            SendWebRequest(www, otfPath, success =>
            {
                if (success) {
                    // With no project timestamp no index entry is written, so the next call
                    // downloads again.
                    if (project.OtfUpdated != null) {
                        if (!cache.Directory.Exists) {
                            cache.Directory.Create();
                        }

                        // The index is read again, as another project's download may have
                        // written it meanwhile.
                        cache.Refresh();
                        otfs = cache.Exists ? JsonMapper.ToObject<OtfUpdate[]>(File.ReadAllText(cachePath)).ToList() : new List<OtfUpdate>();

                        // Removing before adding keeps at most one entry per project.
                        otfs.RemoveAll(otf => otf.ProjectOid == project.Oid);
                        var otfUpdate = new OtfUpdate
                        {
                            ProjectOid = project.Oid,
                            OtfUpdated = project.OtfUpdated
                        };
                        otfs.Add(otfUpdate);

                        StreamWriter writer = cache.CreateText();
                        writer.Write(JsonMapper.ToJson(otfs.ToArray()));
                        writer.Close();
                    }
                    
                    onAvailable(otfPath);
                }
                else {
                    Debug.Log("Error retrieving otf file from remote! Trying to use an outdated otf file...");
                    // Null tells the caller that no otf is available at all.
                    onAvailable(File.Exists(otfPath) ? otfPath : null);
                }
            });
        }
        
        private void SendWebRequest(UnityWebRequest www, string filePath, Action<bool> onDone)
        {
            Scheduler.Instance.PostCoroutine(SendWebRequestHelper(www, filePath, onDone));
        }

        private IEnumerator SendWebRequestHelper(UnityWebRequest www, string filePath, Action<bool> onDone)
        {
            // Downloading into a temp file leaves a previously stored otf intact if the request
            // fails or returns another content type.
            var tmpFilePath = filePath + ".tmp";
            www.downloadHandler = new DownloadHandlerFile(tmpFilePath)
                {
                    removeFileOnAbort = true
                };
            
            Debug.Log("Otf doesn't exist or is outdated, downloading");
            yield return www.SendWebRequest();

            // A missing Content-Type header yields null, which the ?? turns into failure.
            var headerOk = www.GetResponseHeader("Content-Type")?.Equals("application/otf", StringComparison.OrdinalIgnoreCase) ?? false;
            if (!www.isHttpError && !www.isNetworkError && headerOk) {
                // Overwrite is true, so an older otf at the same path is replaced.
                File.Copy(tmpFilePath, filePath, true);
                File.Delete(tmpFilePath);
                www.Dispose();
                onDone(true);
            }
            else {
                www.Dispose();
                onDone(false);
            }
        }

        /// <summary>
        /// Records an index entry for an otf already on disk, using the project's current
        /// timestamp; nothing is written if the file is missing.
        /// </summary>
        internal void VerifyProjectOtf(Project project)
        {
            var cachePath = $"{Application.persistentDataPath}/otf/otfUpdateCache";
            var otfPath = $"{Application.persistentDataPath}/otf/{project.Oid}.otf";
            var otfs = new List<OtfUpdate>();
            OtfUpdate oldOtf = null;
            OtfUpdate newOtf = null;
            
            // If there's a cache read it
            var cache = new FileInfo(cachePath);
            if (cache.Exists)
            {
                StreamReader reader = cache.OpenText();
                otfs = JsonMapper.ToObject<OtfUpdate[]>(reader).ToList();
                reader.Close();
                
                oldOtf = otfs.Find(otf => otf.ProjectOid == project.Oid);
            }
            
            // Check if project otf exists
            if (File.Exists(otfPath))
            {
                newOtf = new OtfUpdate
                {
                    ProjectOid = project.Oid,
                    OtfUpdated = project.OtfUpdated
                };
                otfs.Add(newOtf);
            }
            
            if (newOtf != null)
            {
                var replace = true;
                // The entry is kept only when the old one has a timestamp and the project has none
                // or an equal or older one; an old entry without a timestamp is always replaced.
                if (oldOtf?.OtfUpdated != null)
                {
                    if (project.OtfUpdated == null
                        || DateTimeOffset.Parse(oldOtf.OtfUpdated) >= DateTimeOffset.Parse(project.OtfUpdated)) {
                        replace = false;
                    }
                }

                if (replace)
                {
                    // Save/update cache file
                    if (!cache.Directory.Exists) {
                        cache.Directory.Create();
                    }
                    // This removes both the old entry and the newOtf added above, so newOtf ends
                    // up listed once.
                    otfs.RemoveAll(otf => otf.ProjectOid == project.Oid);
                    otfs.Add(newOtf);
                    StreamWriter writer = cache.CreateText();
                    writer.Write(JsonMapper.ToJson(otfs.ToArray()));
                    writer.Close();
                }
            }
        }
    }
}
