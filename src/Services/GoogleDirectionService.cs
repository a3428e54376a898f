/*
 * Asks the Google Directions web service for a route between a ride's start and stop points and
 * turns its steps into positions; failures are logged and give null.
 */
using Galdelin.Valroren.Pro.Core.Helpers;
using Galdelin.Valroren.Pro.Core.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Galdelin.Valroren.Pro.Core.Services
{
    internal static class GoogleDirectionService
    {
        internal static async Task<IEnumerable<UnitPosition>> GetRoute(Ride ride, string apiKey)
        {
            try
            {
                var url = $"https://maps.googleapis.com/maps/api/directions/json?";
                // Both ends are formatted by FormatGPS and the API key is appended last; the
                // caller supplies the key.
                var json = await RequestHelper.Get(url + $"origin={ride.StartGps.FormatGPS()}&destination={ride.StopGps.FormatGPS()}&key=" + apiKey);
                var route = JsonConvert.DeserializeObject<Models.Root>(json);
                return GetUnitPositions(route);
            }
            catch (Exception e)
            {
                App.Logger.LogException($"{nameof(GoogleDirectionService)}.{nameof(GetRoute)}", e);
                // default here is null, so callers receive null rather than an empty list when the
                // request or parsing fails.
                return default;
            }

        }

        private static IEnumerable<UnitPosition> GetUnitPositions(Models.Root root)
        {
            try
            {
                List<UnitPosition> direction = new List<UnitPosition>();
                // Only the first route's first leg is read, one position per step start; e.g. a
                // leg of 4 steps gives 4 points, and the last step's end point is not added.
                foreach (var item in root?.routes?[0].legs?[0].steps)
                {
                    direction.Add(new UnitPosition
                    {
                        Lat = item.start_location.lat,
                        Lon = item.start_location.lng,
                    });
                }
                return direction;
            }
            catch (Exception e)
            {
                App.Logger.LogException($"{nameof(GoogleDirectionService)}.{nameof(GetUnitPositions)}", e);
                return default;
            }

        }

        private static string GetDistance(Models.Root route)
        {
            try
            {
                return route.routes?[0].legs?[0].distance.text;
            }
            catch (Exception e)
            {
                App.Logger.LogException($"{nameof(GoogleDirectionService)}.{nameof(GetDistance)}", e);
                return default;
            }
        }
    }
}
