/*
 * Keeps the app's persisted state in Xamarin.Essentials storage. Secrets such as the PIN, its
 * attempt counter and the access and refresh tokens go through SetAsync and GetAsync to
 * SecureStorage. Flags, settings, the last map view and cached lists go to Preferences. On an iOS
 * simulator every value sent through SetAsync is written to Preferences instead, so both kinds
 * then share one store. InFilterUnits and Units load lazily into static fields, and SetUnits,
 * SetImmobilizerStates and ClearData reset those fields so the next read reloads.
 */
using Galdelin.Valroren.Pro.Core.Enums;
using Galdelin.Valroren.Pro.Core.Models;
using Galdelin.Valroren.Pro.Core.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Galdelin.Valroren.Pro.Core.Helpers
{
    public static class LocalStorageHelper
    {
        /// <summary>
        /// The store is chosen on each call from App.Instance.IsRunningOniOSSimulator. A value
        /// written through one store cannot be read back through the other.
        /// </summary>
        public static async Task SetAsync(string key, string value)
        {
            if (App.Instance.IsRunningOniOSSimulator)
            {
                Preferences.Set(key, value);
                return;
            }
            await SecureStorage.SetAsync(key, value);
        }

        public static async Task<string> GetAsync(string key)
        {
            if (App.Instance.IsRunningOniOSSimulator)
            {
                // The null default gives the same null for a missing key that
                // SecureStorage.GetAsync returns.
                return Preferences.Get(key, null);
            }
            return await SecureStorage.GetAsync(key);
        }

        /// <summary>
        /// On the simulator this reports true whether or not the key existed; otherwise it returns
        /// SecureStorage.Remove's result.
        /// </summary>
        public static bool Remove(string key)
        {
            if (App.Instance.IsRunningOniOSSimulator)
            {
                Preferences.Remove(key);
                return true;
            }
            return SecureStorage.Remove(key);
        }

        /// <summary>
        /// A missing counter is initialised to "3" and 3 is returned. A stored value that does not
        /// parse leaves TryParse's 0, which reads as no attempts left.
        /// </summary>
        public static async Task<int> GetPinAttempts()
        {
            string attemptsValue = await GetAsync(SecureStorageKey.PinAttemptsRemaining.ToString());
            if (attemptsValue == null)
            {
                await ResetPinAttemptsRemaining();
                return 3;
            }

            int.TryParse(attemptsValue, out int pinAttempts);
            return pinAttempts;
        }


        /// <summary>
        /// The flag lives in Preferences while the PIN itself is in secure storage. SetPin and
        /// ClearPin update both.
        /// </summary>
        public static bool HasPin => Preferences.Get(PreferenceKey.HasPin.ToString(), false);

        public static void ClearPin()
        {
            Preferences.Set(PreferenceKey.HasPin.ToString(), false);
            Remove(SecureStorageKey.Pin.ToString());
        }


        public static async Task SetPin(string pin)
        {
            await SetAsync(SecureStorageKey.Pin.ToString(), pin);
            Preferences.Set(PreferenceKey.HasPin.ToString(), true);
        }

        public static async Task ResetPinAttemptsRemaining() => await SetAsync(SecureStorageKey.PinAttemptsRemaining.ToString(), "3");

        /// <summary>
        /// Floors at zero. With 3 stored it writes "2" and returns 2; once it reaches 0 it returns
        /// 0 without writing.
        /// </summary>
        public static async Task<int> DeductPinAttemptsRemaining()
        {
            int attempts = await GetPinAttempts();
            if (attempts == 0) return 0;
            await SetAsync(SecureStorageKey.PinAttemptsRemaining.ToString(), (attempts - 1).ToString());
            return attempts - 1;
        }

        public static string SelectedLanguage
        {
            get
            {
                // Reads "nl" until a language has been set.
                return Preferences.Get(PreferenceKey.Language.ToString(), "nl");
            }
            set
            {
                Preferences.Set(PreferenceKey.Language.ToString(), value);
            }
        }

        public static AppMode AppMode
        {
            // Stored as the enum's int value, so an unset key reads as the AppMode whose value is
            // 0.
            get => (AppMode)Preferences.Get(PreferenceKey.AppMode.ToString(), 0);
            set => Preferences.Set(PreferenceKey.AppMode.ToString(), (int)value);
        }
        public static Xamarin.Forms.Maps.MapType MapType
        {
            // Stored as an int; an unset key reads as MapType.Street.
            get => (Xamarin.Forms.Maps.MapType)Preferences.Get(PreferenceKey.MapType.ToString(), (int)Xamarin.Forms.Maps.MapType.Street);
            set => Preferences.Set(PreferenceKey.MapType.ToString(), (int)value);
        }

        /// <summary>
        /// Demo mode reads and writes its own key, so accepting the terms in Demo leaves the
        /// regular flag unchanged, and the reverse.
        /// </summary>
        public static bool HasAcceptedTandC
        {
            get
            {
                return AppMode == AppMode.Demo ? Preferences.Get(PreferenceKey.TestHasAcceptedTAndC.ToString(), false) : Preferences.Get(PreferenceKey.HasAcceptedTAndC.ToString(), false);
            }
            set
            {
                if (AppMode == AppMode.Demo)
                {
                    Preferences.Set(PreferenceKey.TestHasAcceptedTAndC.ToString(), value);
                }
                else
                {
                    Preferences.Set(PreferenceKey.HasAcceptedTAndC.ToString(), value);
                }
            }
        }


        /// <summary>
        /// Uses the same split between Demo and regular keys as HasAcceptedTandC.
        /// </summary>
        public static bool HasEmailAddress
        {
            get
            {
                return AppMode == AppMode.Demo ? Preferences.Get(PreferenceKey.TestHasEmailAddress.ToString(), false) : Preferences.Get(PreferenceKey.HasEmailAddress.ToString(), false);
            }
            set
            {
                if (AppMode == AppMode.Demo)
                {
                    Preferences.Set(PreferenceKey.TestHasEmailAddress.ToString(), value);
                }
                else
                {
                    Preferences.Set(PreferenceKey.HasEmailAddress.ToString(), value);
                }
            }
        }


        private const string SessionKey = "session";
        private const string SessionNumberKey = "sessionnumber";

        /// <summary>
        /// The first call creates a GUID with counter 1 and returns "guid-1". Each later call
        /// increments and stores the counter, so the next call gives "guid-2". A stored counter
        /// that does not parse is returned as read without being incremented, and a missing one
        /// leaves a trailing "-".
        /// </summary>
        public static string GetLogSession()
        {
            string sessionGuid = Preferences.Get(SessionKey, null);
            var sessionNumber = "1";

            if (sessionGuid == null)
            {
                sessionGuid = Guid.NewGuid().ToString();
                Preferences.Set(SessionKey, sessionGuid);
                Preferences.Set(SessionNumberKey, sessionNumber);
            }
            else
            {
                sessionNumber = Preferences.Get(SessionNumberKey, null);
                if (int.TryParse(sessionNumber, out int result))
                {
                    result++;
                    sessionNumber = result.ToString();
                    Preferences.Set(SessionNumberKey, sessionNumber);
                }
            }
            return $"{sessionGuid}-{sessionNumber}";
        }

        /// <summary>
        /// Wipes secure storage and all preferences but carries the two log session keys across, so
        /// session numbering continues after a reset.
        /// </summary>
        public static void ClearData()
        {
            // On the simulator, secure values live in Preferences, so the Preferences.Clear below
            // removes them.
            if (!App.Instance.IsRunningOniOSSimulator)
            {
                SecureStorage.RemoveAll();
            }

            // These must be read before Clear, which would otherwise erase them.
            string sessionGuid = Preferences.Get(SessionKey, null);
            string sessionNumber = Preferences.Get(SessionNumberKey, null);
            Preferences.Clear();
            Preferences.Set(SessionKey, sessionGuid);
            Preferences.Set(SessionNumberKey, sessionNumber);
            // Dropping the cached lists makes the next reads of InFilterUnits and Units reload from
            // the now cleared preferences.
            inFilterUnits = null;
            units = null;
        }

        public static Xamarin.Forms.Maps.Position LastMapPosition
        {
            get
            {
                // An unset position reads as (0, 0).
                var lat = Preferences.Get(PreferenceKey.LastMapPositionLat.ToString(), 0.0);
                var lon = Preferences.Get(PreferenceKey.LastMapPositionLon.ToString(), 0.0);
                return new Xamarin.Forms.Maps.Position(lat, lon);
            }
            set
            {
               Preferences.Set(PreferenceKey.LastMapPositionLat.ToString(), value.Latitude);
               Preferences.Set(PreferenceKey.LastMapPositionLon.ToString(), value.Longitude);
            }
        }


        public static double LastMapRadiusMeters
        {
            get
            {
                return Preferences.Get(PreferenceKey.LastMapRadiusMeters.ToString(), 0.0);
            }
            set
            {
                Preferences.Set(PreferenceKey.LastMapRadiusMeters.ToString(), value);
            }
        }

        private static List<int> inFilterUnits;
        public static List<int> InFilterUnits
        {
            get
            {
                // Loaded once from a comma-separated string: "3,7,12" gives [3, 7, 12]. An entry
                // that is not an integer makes int.Parse throw out of this getter.
                if (inFilterUnits == null)
                {
                    string inFilterUnitIds = Preferences.Get(PreferenceKey.InFilterUnits.ToString(), "");
                    if (string.IsNullOrEmpty(inFilterUnitIds))
                    {
                        inFilterUnits = new List<int>();
                    }
                    else
                    {
                        inFilterUnits = new List<int>(inFilterUnitIds.Split(',').Select(x => int.Parse(x)));
                    }
                }
                return inFilterUnits;
            }
        }

        private static List<Unit> units;
        public static List<Unit> Units
        {
            get
            {
                try
                {
                    if (units == null)
                    {
                        string unitsJsonString = Preferences.Get(OfflineKey.Units.ToString(), "");
                        if (string.IsNullOrEmpty(unitsJsonString))
                        {
                            units = new List<Unit>();
                        }
                        else
                        {
                            units = JsonConvert.DeserializeObject<List<Unit>>(unitsJsonString);
                        }
                    }
                    return units;
                }
                catch
                {
                    // On any load or parse failure a fresh empty list is returned without being
                    // cached, so the next read tries again.
                    return new List<Unit>();
                }
            }
        }

        /// <summary>
        /// expires_in is taken as seconds from now: "3600" stores an expiry one hour after the
        /// current UTC time in the "galdelin" preferences set, and both tokens go to secure
        /// storage. If it does not parse, nothing is stored and a warning is logged.
        /// </summary>
        public static async Task SaveTokens(AccessTokenResult tokens)
        {
            if (int.TryParse(tokens.expires_in, out int expiresInSeconds))
            {
                Preferences.Set("expires_at", DateTime.UtcNow.AddSeconds(expiresInSeconds), "galdelin");
                await SetAsync("access_token", tokens.access_token);
                await SetAsync("refresh_token", tokens.refresh_token);
            }
            else
            {
                App.Logger.Log(LogType.Warning, "LocalStorageHelper.SaveTokens", "Unable to save token");
            }
        }

        /// <summary>
        /// Returns null unless both tokens are present; a missing expiry reads as
        /// DateTime.MaxValue.
        /// </summary>
        public static async Task<AccessTokenResult> GetTokens()
        {
            string access_token = await GetAsync("access_token");
            string refresh_token = await GetAsync("refresh_token");
            var expiresAt = Preferences.Get("expires_at", DateTime.MaxValue, "galdelin");

            if (string.IsNullOrEmpty(access_token) || string.IsNullOrEmpty(refresh_token))
            {
                return null;
            }

            return new AccessTokenResult()
            {
                access_token = access_token,
                refresh_token = refresh_token,
                expires_at = expiresAt
            };
        }

        /// <summary>
        /// Changes the cached list and then rewrites the whole stored string. Adding an id that is
        /// already present stores it twice, and RemoveUnitFromFilter drops one occurrence per call.
        /// </summary>
        public static void AddUnitToFilter(int unitId)
        {
            InFilterUnits.Add(unitId);
            SetInFilterUnits();
        }

        public static void RemoveUnitFromFilter(int unitId)
        {
            InFilterUnits.Remove(unitId);
            SetInFilterUnits();
        }

        private static void SetInFilterUnits()
        {
            // An empty list is stored as "", which the getter reads back as an empty list.
            string serializedFilteredUnitIds = String.Join(",", InFilterUnits);
            Preferences.Set(PreferenceKey.InFilterUnits.ToString(), serializedFilteredUnitIds);
        }

        /// <summary>
        /// Dropping the cached list makes the next read of Units load what was just stored.
        /// </summary>
        public static void SetUnits(IEnumerable<Unit> unitsToSave)
        {
            string serializedUnits = JsonConvert.SerializeObject(unitsToSave);
            Preferences.Set(OfflineKey.Units.ToString(), serializedUnits);
            units = null;
        }

        /// <summary>
        /// Writes to the same key as SetUnits, and drops the cached list as SetUnits does.
        /// </summary>
        public static void SetImmobilizerStates(IEnumerable<Unit> unitsToSave)
        {
            string serializedUnits = JsonConvert.SerializeObject(unitsToSave);
            Preferences.Set(OfflineKey.Units.ToString(), serializedUnits);
            units = null;
        }
    }
}
