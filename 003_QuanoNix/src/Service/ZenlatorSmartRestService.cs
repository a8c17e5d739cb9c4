/*
 * Answers data requests either from the REST service or from locally stored offline data, and a
 * Policy decides which source is used. Each public Get method reads the current DataOriginPolicy
 * and posts a helper coroutine to Scheduler. The helper asks the offline manager unless the policy
 * is OnlineOnly, and asks the online service unless it is OfflineOnly. It stores each side's
 * result and error in locals set by callbacks, then waits with WaitUntil until both sides report
 * done. InvokeResponse then passes the preferred side's result to the caller's callback, or the
 * other side's result when the preferred one is null.
 */
using QuanoNix.Model;
using QuanoNix.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace QuanoNix.Service
{
    /// <summary>
    /// Service helper that allows offline functioning without changing source code
    /// </summary>
    public class ZenlatorSmartRestService : SingletonBase<ZenlatorSmartRestService>
    {

        /// <summary>
        /// Chooses which sources a request queries and whose answer wins. The Only values skip the
        /// other source entirely. The Preferably values query both sources and use the second one
        /// only when the preferred result is null.
        /// </summary>
        public enum Policy
        {
            OfflineOnly = 0,
            PreferablyOffline = 1,
            PreferablyOnline = 2,
            OnlineOnly = 3
        }

        /// <summary>
        /// Read once when a public Get method is called and passed by value into its coroutine, so
        /// changing it later only affects requests started afterwards. The default,
        /// PreferablyOffline, still issues the online request too.
        /// </summary>
        public Policy DataOriginPolicy { get; set; } = Policy.PreferablyOffline;

        /// <summary>
        /// Gets current server API Url
        /// </summary>
        public string ApiUrl { get { return ZenlatorRestService.Instance.ApiUrl; } }

        /// <summary>
        /// Requests an Asset
        /// </summary>
        /// <param name="assetOid">Asset ID</param>
        /// <param name="onResponse">Callback to be done on response retrieved</param>
        public void GetAssetData(string assetOid, Action<Asset, RestError> onResponse)
        {
            // Returns at once; onResponse runs later from the coroutine, after both sources have
            // answered or been skipped.
            Scheduler.Instance.PostCoroutine(GetAssetDataHelper(DataOriginPolicy, assetOid, onResponse));
        }

        /// <summary>
        /// Starts the offline and online lookups one after the other without yielding between them,
        /// so both can be in flight together. The closures below write the local results and errors
        /// and set the done flags the final wait checks.
        /// </summary>
        private IEnumerator GetAssetDataHelper(Policy callPolicy, string assetOid, Action<Asset, RestError> onResponse)
        {
            //we should wait until both calls are done
            bool offlineDone = false, onlineDone = false;

            Asset offlineResult = null;
            Asset onlineResult = null;

            RestError offlineError = null;
            RestError onlineError = null;

            // The offline side fetches the whole list of stored assets and searches it for a
            // matching Oid.
            if (callPolicy != Policy.OnlineOnly)
            {
                ZenlatorOfflineManager.Instance.GetAvailableAssets((assets) =>
                {
                    // The null-conditional covers a null list, and FirstOrDefault gives null when
                    // no asset has this Oid; either case becomes a miss with an error.
                    offlineResult = assets?.FirstOrDefault((a) => a.Oid == assetOid);
                    if (offlineResult == null) offlineError = new RestError("Offline projects error");
                    offlineDone = true;
                });
            }
            else
            {
                // Marking a skipped side done up front is what lets the WaitUntil below ever
                // finish.
                offlineDone = true;
            }

            if (callPolicy != Policy.OfflineOnly)
            {
                ZenlatorRestService.Instance.GetAssetData(assetOid, (asset, error) => {
                    // An asset that arrives together with an error is dropped, so a non-null
                    // onlineResult means a response with no error. The error is still kept so
                    // InvokeResponse can hand it on.
                    onlineResult = (asset != null && error == null) ? asset : null;
                    onlineError = error;
                    onlineDone = true;
                });
            }
            else
            {
                onlineDone = true;
            }

            // Unity checks this condition each frame. If a source never calls back, the coroutine
            // never resumes and onResponse is never called.
            yield return new WaitUntil(() => offlineDone && onlineDone);

            // Example: under PreferablyOffline, an asset missing offline but returned online gives
            // onResponse the online asset and a null error.
            InvokeResponse<Asset>(callPolicy, onlineResult, onlineError, offlineResult, offlineError, onResponse);
        }


        /// <summary>
        /// Get editable projects
        /// </summary>
        /// <param name="onResponse">Callback to be done on response retrieved</param>
        /// <param name="withDatasheets">Indicates is project targets has to be retrieved with server</param>
        public void GetProjects(Action<Project[], RestError> onResponse, bool withDatasheets = false)
        {
            Scheduler.Instance.PostCoroutine(GetProjectsHelper(DataOriginPolicy, onResponse, withDatasheets));
        }

        /// <summary>
        /// Same shape as the asset helper, but withDatasheets only reaches the online call; the
        /// offline projects come back as they were stored.
        /// </summary>
        private IEnumerator GetProjectsHelper(Policy callPolicy, Action<Project[], RestError> onResponse, bool withDatasheets = false)
        {
            //we should wait until both calls are done
            bool offlineDone = false, onlineDone = false;

            Project[] offlineResult = null;
            Project[] onlineResult = null;

            RestError offlineError = null;
            RestError onlineError = null;

            if (callPolicy != Policy.OnlineOnly)
            {
                // The status argument is ignored; only the projects array decides success.
                ZenlatorOfflineManager.Instance.GetAvailableProjects((status,projects) =>
                {
                    // An empty offline array counts as a miss. Under PreferablyOffline, zero
                    // stored projects therefore falls back to the online list instead of returning
                    // an empty array.
                    offlineResult = (projects != null && projects.Length > 0) ? projects : null;
                    if (offlineResult == null) offlineError = new RestError("Offline projects error");
                    offlineDone = true;
                });
            }
            else
            {
                offlineDone = true;
            }

            if (callPolicy != Policy.OfflineOnly)
            {
                ZenlatorRestService.Instance.GetProjects((projects, error) =>
                {
                    // A non-null online result always arrives with a null error; a failed call
                    // leaves the result null and keeps the error.
                    onlineResult = (projects != null && error == null) ? projects : null;
                    onlineError = error;
                    onlineDone = true;
                }, withDatasheets);
            }
            else
            {
                onlineDone = true;
            }

            yield return new WaitUntil(() => offlineDone && onlineDone);

            InvokeResponse<Project[]>(callPolicy, onlineResult, onlineError, offlineResult, offlineError, onResponse);
        }


        /// <summary>
        /// Get targets attached to a project
        /// </summary>
        /// <param name="projectOid">Project Zenlator ID</param>
        /// <param name="onResponse">Callback to be done on response retrieved</param>
        /// <param name="withDatasheets">Indicates is target targets has to be retrieved with server</param>
        public void GetTargets(string projectOid, Action<Target[], RestError> onResponse, bool withDatasheets = false)
        {
            Scheduler.Instance.PostCoroutine(GetTargetsHelper(DataOriginPolicy, projectOid, onResponse, withDatasheets));
        }

        /// <summary>
        /// The offline side is two nested callbacks: first the project with projectOid is found
        /// among the stored projects, then its targets are fetched. offlineDone is only set in the
        /// innermost callback or in the not-found branch. The online request starts right after the
        /// first offline call, without waiting for it.
        /// </summary>
        private IEnumerator GetTargetsHelper(Policy callPolicy, string projectOid, Action<Target[], RestError> onResponse, bool withDatasheets = false)
        {
            //we should wait until both calls are done
            bool offlineDone = false, onlineDone = false;

            Target[] offlineResult = null;
            Target[] onlineResult = null;

            RestError offlineError = null;
            RestError onlineError = null;

            if (callPolicy != Policy.OnlineOnly)
            {
                ZenlatorOfflineManager.Instance.GetAvailableProjects((status, projects) =>
                {
                    // Checks for a null array before searching; a missing project and a null list
                    // both lead to the projects error.
                    var project = (projects != null) ? projects.FirstOrDefault((p) => p.Oid == projectOid) : null;
                    if (project != null)
                    {
                        ZenlatorOfflineManager.Instance.GetProjectTargets(project.Oid, (targets) =>
                        {
                            // Unlike the projects helper, an empty targets array is kept as a
                            // valid result; only null becomes an error.
                            offlineResult = targets;
                            if (offlineResult == null) offlineError = new RestError("Offline targets error");
                            offlineDone = true;
                        });
                    }
                    else
                    {
                        // Sets the error before the done flag, so the coroutine never resumes and
                        // sees a finished side that has neither a result nor an error.
                        offlineResult = null; offlineError = new RestError("Offline projects error"); offlineDone = true;
                    }
                });
            }
            else
            {
                offlineDone = true;
            }

            if (callPolicy != Policy.OfflineOnly)
            {
                ZenlatorRestService.Instance.GetTargets(projectOid, (targets, error) =>
                {
                    onlineResult = (targets != null && error == null) ? targets : null;
                    onlineError = error;
                    onlineDone = true;
                }, withDatasheets);
            }
            else
            {
                onlineDone = true;
            }

            yield return new WaitUntil(() => offlineDone && onlineDone);

            InvokeResponse<Target[]>(callPolicy, onlineResult, onlineError, offlineResult, offlineError, onResponse);
        }

        /// <summary>
        /// Get centralized info about a Value Target
        /// </summary>
        /// <param name="targetOid">Target ID</param>
        /// <param name="onResponse">Callback to be done on response retrieved</param>
        public void GetTarget(string targetOid, Action<Target, RestError> onResponse)
        {
            Scheduler.Instance.PostCoroutine(GetTargetHelper(DataOriginPolicy, targetOid, onResponse));
        }

        /// <summary>
        /// The offline side searches project by project and yields between them. The online request
        /// below therefore starts only after the offline scan ends, not alongside it.
        /// </summary>
        private IEnumerator GetTargetHelper(Policy callPolicy, string targetOid, Action<Target, RestError> onResponse)
        {
            //we should wait until both calls are done
            bool offlineDone = false, onlineDone = false;

            Target offlineResult = null;
            Target onlineResult = null;

            RestError offlineError = null;
            RestError onlineError = null;

            if (callPolicy != Policy.OnlineOnly)
            {
                // Locals that carry the project list out of the callback, so the loop below can go
                // through it step by step inside the coroutine.
                Project[] projects = null;
                bool projectsReached = false;

                ZenlatorOfflineManager.Instance.GetAvailableProjects((status,projs) =>
                {
                    projects = projs;
                    projectsReached = true;
                });

                // The project list must be in hand before the loop can index it.
                yield return new WaitUntil(() => projectsReached);

                if (projects != null)
                {
                    // offlineDone is also the found flag: the callback sets it on a match, and
                    // that stops the loop before later projects are queried. Example: with three
                    // projects and the target in the second, GetProjectTargets runs twice.
                    for(int i = 0; i < projects.Count() && !offlineDone; i++)
                    {
                        var targetReached = false;
                        ZenlatorOfflineManager.Instance.GetProjectTargets(projects[i].Oid, (targets) =>
                        {
                            // If several projects hold a target with the same Oid, the first
                            // project in array order wins.
                            var target = targets?.FirstOrDefault((t) => t.Oid == targetOid);
                            if (target != null)
                            {
                                offlineResult = target;
                                offlineDone = true;
                            }
                            targetReached = true;
                        });

                        // Each project's lookup finishes before the next one starts and before the
                        // loop condition reads offlineDone again.
                        yield return new WaitUntil(() => targetReached);
                    }

                    // Reached when every project was searched without a match, including when the
                    // array was empty.
                    if(!offlineDone)
                    {
                        offlineResult = null;
                        offlineError = new RestError("Offline targets error");
                        offlineDone = true;
                    }
                }
                else
                {
                    // A null projects array gets the projects error, while an empty array goes
                    // through the loop and ends with the targets error above.
                    offlineResult = null;
                    offlineError = new RestError("Offline projects error");
                    offlineDone = true;
                }

            }
            else
            {
                offlineDone = true;
            }

            if (callPolicy != Policy.OfflineOnly)
            {
                // The online lookup is by target Oid alone, with no project needed.
                ZenlatorRestService.Instance.GetTarget(targetOid, (target, error) =>
                {
                    onlineResult = (target != null && error == null) ? target : null;
                    onlineError = error;
                    onlineDone = true;
                });
            }
            else
            {
                onlineDone = true;
            }

            yield return new WaitUntil(() => offlineDone && onlineDone);

            InvokeResponse<Target>(callPolicy, onlineResult, onlineError, offlineResult, offlineError, onResponse);
        }

        /// <summary>
        /// Get centralized info about a Datasheet
        /// Use this method to retrieve global datasheets only
        /// </summary>
        /// <param name="datasheetOid">Datasheet ID</param>
        /// <param name="onResponse">Callback to be done on response retrieved</param>
        public void GetDatasheet(string datasheetOid, Action<Datasheet, RestError> onResponse)
        {
            Scheduler.Instance.PostCoroutine(GetDatasheetHelper(DataOriginPolicy, datasheetOid, onResponse));
        }

        /// <summary>
        /// Gathers the datasheets of every target and of every element in all stored projects, and
        /// only picks one by Oid after all projects have been read.
        /// </summary>
        private IEnumerator GetDatasheetHelper(Policy callPolicy, string datasheetOid, Action<Datasheet, RestError> onResponse)
        {
            //we should wait until both calls are done
            bool offlineDone = false, onlineDone = false;

            Datasheet offlineResult = null;
            Datasheet onlineResult = null;

            RestError offlineError = null;
            RestError onlineError = null;

            if (callPolicy != Policy.OnlineOnly)
            {
                Project[] projects = null;
                bool projectsReached = false;

                ZenlatorOfflineManager.Instance.GetAvailableProjects((status, projs) =>
                {
                    projects = projs;
                    projectsReached = true;
                });

                yield return new WaitUntil(() => projectsReached);

                if (projects != null)
                {
                    // Shared by all the callbacks in the loop. It only fills correctly because
                    // each callback finishes before the next project is requested.
                    var datasheets = new List<Datasheet>();

                    // Nothing inside this loop sets offlineDone, so the check never ends it early
                    // and every project is visited.
                    for (int i = 0; i < projects.Count() && !offlineDone; i++)
                    {
                        var targetReached = false;
                        ZenlatorOfflineManager.Instance.GetProjectTargets(projects[i].Oid, (targets) =>
                        {
                            // No targets, and a target or element whose Datasheets or Elements is
                            // null, add nothing.
                            var targetDatasheets = targets?.SelectMany((t) => t.Datasheets ?? new Datasheet[0])?.ToArray();
                            if (targetDatasheets != null) datasheets.AddRange(targetDatasheets);

                            var elementDatasheets = targets?.SelectMany((t) => t.Elements ?? new Element[0]).SelectMany((e) => e.Datasheets ?? new Datasheet[0])?.ToArray();
                            if (elementDatasheets != null) datasheets.AddRange(elementDatasheets);

                            targetReached = true;
                        });

                        yield return new WaitUntil(() => targetReached);
                    }

                    // For each project, target datasheets are added before element datasheets, and
                    // projects are read in order. With duplicate Oids, the first one added wins.
                    offlineResult = datasheets.FirstOrDefault((ds) => ds.Oid == datasheetOid); //Current get datasheet method does not use elements parameter
                    if (offlineResult == null) offlineError = new RestError("Offline datasheet error");
                    offlineDone = true;

                }
                else
                {
                    offlineResult = null;
                    offlineError = new RestError("Offline projects error");
                    offlineDone = true;
                }
                
            }
            else
            {
                offlineDone = true;
            }

            if (callPolicy != Policy.OfflineOnly)
            {
                ZenlatorRestService.Instance.GetDatasheet(datasheetOid, (datasheet, error) =>
                {
                    onlineResult = (datasheet != null && error == null) ? datasheet : null;
                    onlineError = error;
                    onlineDone = true;
                });
            }
            else
            {
                onlineDone = true;
            }

            yield return new WaitUntil(() => offlineDone && onlineDone);

            InvokeResponse<Datasheet>(callPolicy, onlineResult, onlineError, offlineResult, offlineError, onResponse);
        }

        /// <summary>
        /// Get a list of datasheets vinculated to a Value Target
        /// Only retrieves non-global datasheets
        /// </summary>
        /// <param name="targetOid">Target ID</param>
        /// <param name="onResponse">Callback to be done on response retrieved</param>
        public void GetTargetDatasheets(string targetOid, Action<List<Datasheet>, RestError> onResponse)
        {
            Scheduler.Instance.PostCoroutine(GetTargetDatasheetsHelper(DataOriginPolicy, targetOid, onResponse));
        }

        /// <summary>
        /// Uses the same sequential project scan as GetTargetHelper, but returns the matching
        /// target's own datasheets as a list.
        /// </summary>
        private IEnumerator GetTargetDatasheetsHelper(Policy callPolicy, string targetOid, Action<List<Datasheet>, RestError> onResponse)
        {
            //we should wait until both calls are done
            bool offlineDone = false, onlineDone = false;

            List<Datasheet> offlineResult = null;
            List<Datasheet> onlineResult = null;

            RestError offlineError = null;
            RestError onlineError = null;

            if (callPolicy != Policy.OnlineOnly)
            {
                Project[] projects = null;
                bool projectsReached = false;

                ZenlatorOfflineManager.Instance.GetAvailableProjects((status, projs) =>
                {
                    projects = projs;
                    projectsReached = true;
                });

                yield return new WaitUntil(() => projectsReached);

                if (projects != null)
                {
                    for (int i = 0; i < projects.Count() && !offlineDone; i++)
                    {
                        var targetReached = false;
                        ZenlatorOfflineManager.Instance.GetProjectTargets(projects[i].Oid, (targets) =>
                        {
                            var target = targets?.FirstOrDefault((t) => t.Oid == targetOid);
                            if (target != null)
                            {
                                // A found target with null Datasheets gives an empty list, not an
                                // error, so under PreferablyOffline that empty list wins over the
                                // online result.
                                offlineResult = (target.Datasheets ?? new Datasheet[0]).ToList();
                                offlineDone = true;
                            }
                            targetReached = true;
                        });

                        // Resumes once this project's callback has run; on a match, the loop
                        // condition then ends the scan.
                        yield return new WaitUntil(() => targetReached || offlineDone);
                    }

                    if (!offlineDone)
                    {
                        offlineResult = null;
                        offlineError = new RestError("Offline datasheet error");
                        offlineDone = true;
                    }
                }
                else
                {
                    offlineResult = null;
                    offlineError = new RestError("Offline projects error");
                    offlineDone = true;
                }

            }
            else
            {
                offlineDone = true;
            }

            if (callPolicy != Policy.OfflineOnly)
            {
                ZenlatorRestService.Instance.GetTargetDatasheets(targetOid, (datasheets, error) =>
                {
                    onlineResult = (datasheets != null && error == null) ? datasheets : null;
                    onlineError = error;
                    onlineDone = true;
                });
            }
            else
            {
                onlineDone = true;
            }

            yield return new WaitUntil(() => offlineDone && onlineDone);

            InvokeResponse<List<Datasheet>>(callPolicy, onlineResult, onlineError, offlineResult, offlineError, onResponse);
        }

        /// <summary>
        /// Get a list of datasheets that affect an Element
        /// Only retrieves non-global datasheets
        /// </summary>
        /// <param name="targetOid">Target ID</param>
        /// <param name="elementOid">Element ID</param>
        /// <param name="onResponse">Callback to be done on response retrieved</param>
        public void GetTargetElementDatasheets(string targetOid, string elementOid, Action<List<Datasheet>, RestError> onResponse)
        {
            Scheduler.Instance.PostCoroutine(GetTargetElementDatasheetsHelper(DataOriginPolicy, targetOid, elementOid, onResponse));
        }

        /// <summary>
        /// Uses the same project-by-project scan as GetTargetDatasheetsHelper, but the match must
        /// be an element with elementOid inside the target with targetOid.
        /// </summary>
        private IEnumerator GetTargetElementDatasheetsHelper(Policy callPolicy, string targetOid, string elementOid, Action<List<Datasheet>, RestError> onResponse)
        {
            //we should wait until both calls are done
            bool offlineDone = false, onlineDone = false;

            List<Datasheet> offlineResult = null;
            List<Datasheet> onlineResult = null;

            RestError offlineError = null;
            RestError onlineError = null;

            if (callPolicy != Policy.OnlineOnly)
            {
                Project[] projects = null;
                bool projectsReached = false;

                ZenlatorOfflineManager.Instance.GetAvailableProjects((status, projs) =>
                {
                    projects = projs;
                    projectsReached = true;
                });

                yield return new WaitUntil(() => projectsReached);

                if (projects != null)
                {
                    for (int i = 0; i < projects.Count() && !offlineDone; i++)
                    {
                        var targetReached = false;
                        ZenlatorOfflineManager.Instance.GetProjectTargets(projects[i].Oid, (targets) =>
                        {
                            var target = targets?.FirstOrDefault((t) => t.Oid == targetOid);
                            // A missing target, null Elements or no matching element all leave
                            // element null, and the scan moves on to the next project.
                            var element = target?.Elements?.FirstOrDefault((e) => e.Oid == elementOid);
                            if (element != null)
                            {
                                // A matched element with null Datasheets yields an empty list and
                                // still counts as found.
                                offlineResult = (element.Datasheets ?? new Datasheet[0]).ToList();
                                offlineDone = true;
                            }
                            targetReached = true;
                        });

                        yield return new WaitUntil(() => targetReached || offlineDone);
                    }

                    if (!offlineDone)
                    {
                        offlineResult = null;
                        offlineError = new RestError("Offline datasheet error");
                        offlineDone = true;
                    }
                }
                else
                {
                    offlineResult = null;
                    offlineError = new RestError("Offline projects error");
                    offlineDone = true;
                }

            }
            else
            {
                offlineDone = true;
            }

            if (callPolicy != Policy.OfflineOnly)
            {
                ZenlatorRestService.Instance.GetTargetElementDatasheets(targetOid,elementOid, (datasheets, error) =>
                {
                    onlineResult = (datasheets != null && error == null) ? datasheets : null;
                    onlineError = error;
                    onlineDone = true;
                });
            }
            else
            {
                onlineDone = true;
            }

            yield return new WaitUntil(() => offlineDone && onlineDone);

            InvokeResponse<List<Datasheet>>(callPolicy, onlineResult, onlineError, offlineResult, offlineError, onResponse);
        }

        /// <summary>
        /// Retrieve a list of global datasheets available for current user
        /// </summary>
        /// <param name="onResponse">Callback to be done on response retrieved</param>
        public void GetUserDatasheets(Action<List<Datasheet>, RestError> onResponse)
        {
            Scheduler.Instance.PostCoroutine(GetUserDatasheetsHelper(DataOriginPolicy, onResponse));
        }

        /// <summary>
        /// Gathers datasheets from every target and element of all stored projects, as
        /// GetDatasheetHelper does, but keeps those whose Template is marked Global instead of
        /// matching an Oid.
        /// </summary>
        private IEnumerator GetUserDatasheetsHelper(Policy callPolicy, Action<List<Datasheet>, RestError> onResponse)
        {
            //we should wait until both calls are done
            bool offlineDone = false, onlineDone = false;

            List<Datasheet> offlineResult = null;
            List<Datasheet> onlineResult = null;

            RestError offlineError = null;
            RestError onlineError = null;

            if (callPolicy != Policy.OnlineOnly)
            {
                Project[] projects = null;
                bool projectsReached = false;

                ZenlatorOfflineManager.Instance.GetAvailableProjects((status, projs) =>
                {
                    projects = projs;
                    projectsReached = true;
                });

                yield return new WaitUntil(() => projectsReached);

                if (projects != null)
                {
                    var datasheets = new List<Datasheet>();

                    for (int i = 0; i < projects.Count() && !offlineDone; i++)
                    {
                        var targetReached = false;
                        ZenlatorOfflineManager.Instance.GetProjectTargets(projects[i].Oid, (targets) =>
                        {
                            var targetDatasheets = targets?.SelectMany((t) => t.Datasheets ?? new Datasheet[0])?.ToArray();
                            // The Global filter is applied separately to target and element
                            // datasheets, and only once a project's targets are non-null.
                            if (targetDatasheets != null) datasheets.AddRange(targetDatasheets.Where((ds) => ds.Template.Global));

                            var elementDatasheets = targets?.SelectMany((t) => t.Elements ?? new Element[0]).SelectMany((e) => e.Datasheets ?? new Datasheet[0])?.ToArray();
                            if (elementDatasheets != null) datasheets.AddRange(elementDatasheets.Where((ds) => ds.Template.Global));

                            targetReached = true;
                        });

                        yield return new WaitUntil(() => targetReached);
                    }

                    // An empty list still counts as a result, not an error. Stored projects with
                    // no global datasheets therefore return an empty list under PreferablyOffline,
                    // and the online list is not used.
                    offlineResult = datasheets;
                    offlineDone = true;
                }
                else
                {
                    // Only a null projects array makes the offline side fail here.
                    offlineResult = null;
                    offlineError = new RestError("Offline projects error");
                    offlineDone = true;
                }

            }
            else
            {
                offlineDone = true;
            }

            if (callPolicy != Policy.OfflineOnly)
            {
                ZenlatorRestService.Instance.GetUserDatasheets((datasheets, error) =>
                {
                    onlineResult = (datasheets != null && error == null) ? datasheets : null;
                    onlineError = error;
                    onlineDone = true;
                });
            }
            else
            {
                onlineDone = true;
            }

            yield return new WaitUntil(() => offlineDone && onlineDone);

            InvokeResponse<List<Datasheet>>(callPolicy, onlineResult, onlineError, offlineResult, offlineError, onResponse);
        }

        /// <summary>
        /// The class constraint lets null mean "no result", and the Preferably branches test for
        /// exactly that. Only a null preferred result causes the fallback; an error alone does not.
        /// When both results are null, the caller gets the fallback side's error.
        /// </summary>
        private void InvokeResponse<T>(Policy callPolicy, T onlineResult, RestError onlineError, T offlineResult, RestError offlineError, Action<T, RestError> onResponse) where T: class
        {
            if(callPolicy == Policy.OfflineOnly)
            {
                onResponse(offlineResult, offlineError);
            }
            else if (callPolicy == Policy.OnlineOnly)
            {
                onResponse(onlineResult, onlineError);
            }
            else if (callPolicy == Policy.PreferablyOffline)
            {
                // Example: offline null with "Offline projects error" and online null with a
                // network error gives the caller null and the network error.
                if (offlineResult != null)
                {
                    onResponse(offlineResult, offlineError);
                }
                else
                {
                    onResponse(onlineResult, onlineError);
                }
            }
            else if (callPolicy == Policy.PreferablyOnline)
            {
                // A non-null online result comes with a null error, so under PreferablyOnline a
                // successful online call always reaches the caller without an error.
                if (onlineResult != null)
                {
                    onResponse(onlineResult, onlineError);
                }
                else
                {
                    onResponse(offlineResult, offlineError);
                }
            }
        }

    }
}
