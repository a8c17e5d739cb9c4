/*
 * Tracks whether the signed-in user's plan license is usable by combining a server plan request
 * with a license cached as a file in Unity's persistent data folder. Awake either refreshes right
 * away from the current auth token or waits for the auth subscriptor to report one. RefreshLicense
 * builds a License from the plan response and the server Date header, saves it, and hands it to
 * CheckLicensePeriod, which maps the time window onto a Status. If the request fails, the cached
 * file is used instead. Status changes go out through LicenseSubscriptor, and Update counts down
 * _pendingSeconds so the license is re-checked when the current window closes.
 */
using LitJson;
using QuanoNix.Model;
using QuanoNix.Util;
using System;
using System.IO;
using System.Text;

namespace QuanoNix.Service
{
    public class ZenlatorLicenseManager : SingletonBehaviour<ZenlatorLicenseManager>
    {
        /// <summary>
        /// 3 * 24 * 3600 = 259200 seconds allowed past EndsAt before the status becomes
        /// MandatoryCheck.
        /// </summary>
        private const long GracePeriodSeconds = 3 * 24 * 3600; //3 days
        /// <summary>
        /// The placeholder is filled with the GetLicenseId result, giving names such as
        /// user_00000000000000000042.lic.
        /// </summary>
        private const string LicenseFileName = "{0}.lic";
        private const bool EncodedLicenseName = false;

        /// <summary>
        /// Subscribers are only invoked when SetLicenseStatus sees a status different from the
        /// current one.
        /// </summary>
        public EventSubscriptor<Status> LicenseSubscriptor { get; set; } = new EventSubscriptor<Status>();
        public Status LicenseStatus { get; private set; } = Status.Unknown;

        private string _licenseToken;
        /// <summary>
        /// Seconds left in the current valid or grace window. CheckLicensePeriod sets it, and it is
        /// -1 when no timed re-check should happen.
        /// </summary>
        private float _pendingSeconds = -1;

        /// <summary>
        /// Persisted shape of a license. StartedAt and EndsAt are Unix seconds, stored under the
        /// short JSON keys given by the aliases.
        /// </summary>
        private class License
        {
            [JsonAlias("valid", false)]
            public bool IsValid { get; set; } = false;

            [JsonAlias("start", false)]
            public long StartedAt { get; set; } = 0;

            [JsonAlias("end", false)]
            public long EndsAt { get; set; } = 0;
        }

        public enum Status
        {
            Unknown = 0,
            Invalid,
            Valid,
            GracePeriod,
            MandatoryCheck
        }

        internal string ID
        {
            get { return GetLicenseId(_licenseToken); }
        }

        internal TokenPayload LicenseTokenPayload
        {
            get { return ZenlatorAuthManager.DecodeToken(_licenseToken); }
        }

        /// <summary>
        /// Re-applying the same status raises no event, so repeated checks with an unchanged result
        /// stay silent.
        /// </summary>
        private void SetLicenseStatus(Status status)
        {
            if (LicenseStatus != status)
            {
                LicenseStatus = status;
                LicenseSubscriptor?.Invoke(LicenseStatus);
            }
        }

        /// <summary>
        /// A user who is already authenticated is checked at once; otherwise the first check waits
        /// for the auth subscriptor to supply a token.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            if (ZenlatorAuthManager.Instance.IsUserAuthenticated)
            {
                OnTokenChanged(ZenlatorAuthManager.Instance.Token);
            }
            else
            {
                ZenlatorAuthManager.Instance.AuthSubscriptor += OnTokenChanged;
            }
        }

        /// <summary>
        /// A Valid license is re-evaluated only from the cached file and the local clock, and the
        /// callback runs synchronously. Any other status triggers a server request, and the
        /// callback runs when that request completes.
        /// </summary>
        internal void CheckLicense(Action<Status> onChecked = null)
        {
            if (LicenseStatus == Status.Valid)
            {
                RefreshLicenseOffline(_licenseToken, true);
                onChecked?.Invoke(LicenseStatus);
            }
            else
            {
                RefreshLicense(_licenseToken, onChecked);
            }
        }

        private bool OnTokenChanged(string authToken)
        {
            RefreshLicense(authToken);
            return false;
        }

        public void Update()
        {
            if (_pendingSeconds > 0)
            {
                // Unscaled delta time keeps the countdown independent of Time.timeScale. Once the
                // countdown crosses zero it triggers a single refresh, and CheckLicensePeriod then
                // sets the next countdown.
                _pendingSeconds -= UnityEngine.Time.unscaledDeltaTime;
                if (_pendingSeconds <= 0)
                {
                    RefreshLicense(_licenseToken);
                }
            }
        }

        public void OnApplicationFocus(bool focus)
        {
            // Runs on both focus gain and focus loss, because the focus flag is ignored.
            CheckLicense();
        }

        public void OnApplicationQuit()
        {
            CheckLicense();
        }


        /// <summary>
        /// Only these roles go through the plan request. Tokens with any other role are treated as
        /// static and leave the status unchanged.
        /// </summary>
        private bool CheckTokenNeedsLicense(string token)
        {
            var role = ZenlatorAuthManager.DecodeToken(token).Role;
            return (role == TokenRole.Internal || role == TokenRole.External ||
                role == TokenRole.WhiteLabel || role == TokenRole.Access);
        }

        private string GetLicenseId(string token)
        {
            var payload = ZenlatorAuthManager.DecodeToken(token);
            if (payload != null)
            {
                // UserId 42 is zero-padded to 20 digits, giving user_00000000000000000042, so each
                // user has a separate license file.
                var userId = payload.UserId.ToString();
                return "user_" + userId.PadLeft(20, '0');
            }
            return null;
        }

        /// <summary>
        /// When checkPeriod is false, the caller evaluates the returned license itself. A null
        /// result means no cached file exists.
        /// </summary>
        private License RefreshLicenseOffline(string authToken, bool checkPeriod)
        {
            //Load saved license
            var now = DateTimeOffset.UtcNow;
            License license = ReadLicenseFile(authToken);
            if (license != null)
            {
                //Check for adjusted time
                var timestamp = now.ToUnixTimeSeconds();
                // StartedAt only moves forward. If StartedAt is 2000 and the clock reads 2500,
                // StartedAt becomes 2500; if the clock is later turned back to 2200, 2200 < 2500
                // matches neither window and yields MandatoryCheck.
                license.StartedAt = Math.Max(timestamp, license.StartedAt);
                SaveLicenseFile(authToken, license);

                if (checkPeriod)
                {
                    CheckLicensePeriod(authToken, timestamp, license);
                }
            }

            return license;
        }

        private void RefreshLicense(string authToken, Action<Status> onDone = null)
        {
            if (!string.IsNullOrEmpty(authToken))
            {
                if (CheckTokenNeedsLicense(authToken))
                {
                    _licenseToken = authToken;

                    // Everything below runs in the request callback, so onDone fires only after
                    // the response or error arrives.
                    ZenlatorRestService.Instance.GetUserPlanInternal((userAccount, headers, error) =>
                    {
                        var now = DateTimeOffset.UtcNow;
                        var timestamp = now;
                        License license = null;

                        if (error == null)
                        {
                            license = new License();

                            //Get server timestamp
                            string dateHeader;
                            // The server Date header is preferred over the local clock. A missing
                            // header keeps the local time.
                            if (headers.TryGetValue("Date", out dateHeader))
                            {
                                if (!DateTimeOffset.TryParse(dateHeader, out timestamp))
                                {
                                    // A failed TryParse leaves timestamp at its default value, so
                                    // the local time is restored here.
                                    timestamp = now;
                                }

                            }
                            long userAccountExpires = 0;
                            // Expires is only used for Unset accounts, and an absent or unparsable
                            // value leaves it at 0.
                            if (userAccount.Expires != null && DateTimeOffset.TryParse(userAccount.Expires, out DateTimeOffset accountExpires))
                            {
                                userAccountExpires = accountExpires.ToUnixTimeSeconds();
                            }

                            if (userAccount.Status == UserStatus.Paid || userAccount.Status == UserStatus.Unset)
                            {
                                license.IsValid = true;

                                license.StartedAt = timestamp.ToUnixTimeSeconds();

                                // Unset accounts with a parsed expiry end at that expiry. Paid
                                // accounts, and Unset accounts without one, end at the next month
                                // boundary.
                                if (userAccount.Status == UserStatus.Unset && userAccountExpires > 0)
                                {
                                    license.EndsAt = userAccountExpires;
                                }
                                else
                                {
                                    // Gives noon on the first day of the following month. Month 5
                                    // yields month 6 of the same year, and month 12 yields 12 % 12
                                    // + 1 = 1 of the next year.
                                    var monthEnds = new DateTime(timestamp.Year + (timestamp.Month >= 12 ? 1 : 0), (timestamp.Month % 12) + 1, 1, 12, 0, 0);
                                    var monthEndOffset = new DateTimeOffset(monthEnds, TimeSpan.Zero);
                                    license.EndsAt = monthEndOffset.ToUnixTimeSeconds();
                                }
                                // Only valid licenses are written, so a refused plan leaves any
                                // earlier cached file in place.
                                SaveLicenseFile(authToken, license);
                            }
                            else
                            {
                                license.IsValid = false;
                                license.StartedAt = 0;
                                license.EndsAt = 0;
                            }
                        }
                        else
                        {
                            // On request failure the cached license is used and timestamp stays at
                            // local time. The period is evaluated just below rather than inside
                            // RefreshLicenseOffline.
                            license = RefreshLicenseOffline(authToken, false);
                        }

                        CheckLicensePeriod(authToken, timestamp.ToUnixTimeSeconds(), license);

                        onDone?.Invoke(LicenseStatus);
                    });
                }
                else
                {
                    //Static tokens
                    onDone?.Invoke(Status.Unknown);
                }
            }
            else
            {
                SetLicenseStatus(Status.Unknown);
                onDone?.Invoke(Status.Unknown);
            }
        }

        /// <summary>
        /// With EndsAt 1000 and StartedAt 500: timestamp 900 gives Valid with 100 seconds pending,
        /// 1100 gives GracePeriod with 1000 + 259200 - 1100 = 259100 pending, and 260200 or later
        /// gives MandatoryCheck.
        /// </summary>
        private void CheckLicensePeriod(string token, long timestamp, License license)
        {
            if (license != null)
            {
                if (license.IsValid)
                {
                    // A timestamp earlier than StartedAt, as after turning the clock back, fails
                    // both window tests and falls through to MandatoryCheck.
                    if (timestamp >= license.StartedAt && timestamp < license.EndsAt)
                    {
                        //License in play period                    
                        _pendingSeconds = license.EndsAt - timestamp;
                        SetLicenseStatus(Status.Valid);
                    }
                    else if (timestamp >= license.StartedAt &&
                             timestamp >= license.EndsAt &&
                             timestamp < license.EndsAt + GracePeriodSeconds)
                    {
                        //License in grace period                    
                        _pendingSeconds = (license.EndsAt + GracePeriodSeconds) - timestamp;
                        SetLicenseStatus(Status.GracePeriod);
                    }
                    else
                    {
                        //License expired                    
                        _pendingSeconds = -1;
                        SetLicenseStatus(Status.MandatoryCheck);
                    }
                }
                else
                {
                    //License invalid                
                    _pendingSeconds = -1;
                    SetLicenseStatus(Status.Invalid);
                }
            }
            else
            {
                //Error checking license
                _pendingSeconds = -1;
                // A null license, meaning no cached file, also forces MandatoryCheck.
                SetLicenseStatus(Status.MandatoryCheck);
            }
        }

        private License ReadLicenseFile(string token)
        {
            var licenseId = GetLicenseId(token);
            var fileName = System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, string.Format(LicenseFileName, licenseId));

            if (File.Exists(fileName))
            {
                // The file holds Base64 of UTF-8 JSON, the reverse of SaveLicenseFile. Content
                // that is not valid Base64 makes Convert.FromBase64String throw.
                byte[] data = Convert.FromBase64String(File.ReadAllText(fileName));
                return LitJson.JsonMapper.ToObject<License>(Encoding.UTF8.GetString(data));
            }
            return null;
        }

        private void SaveLicenseFile(string token, License license)
        {
            var licenseId = GetLicenseId(token);
            var fileName = Path.Combine(UnityEngine.Application.persistentDataPath, string.Format(LicenseFileName, licenseId));

            var json = LitJson.JsonMapper.ToJson(license);
            string encodedJson = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));
            // Overwrites any existing file for the same user.
            File.WriteAllText(fileName, encodedJson);
        }
    }
}
