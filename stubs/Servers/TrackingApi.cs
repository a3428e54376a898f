// Stand-in for the tracking API under /v1 (the paths ValrorenClient calls) and its push-registration
// API under /v1/PushNotifications/PushNotification (NotificationRegistrationService), for the one
// test user of SignIn. Its state is kept in memory, seeded from the workbook's CSV files (units,
// rides, positions, geofences with their event notifications, away modes); messages start empty.
// Every call needs a bearer access token SignIn issued and that has not expired, else it answers
// 401. Test hooks: UnauthorizedCalls, HasEmailAddress, Reset, and what was registered and sent
// (Installations, NotificationRequests).
using System.Globalization;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Servers
{
    public static class TrackingApi
    {
        private static readonly object gate = new object();

        /// <summary>
        /// Enum columns of the workbook (written by name, as the demo sheets are) and their numbers
        /// in the API's JSON.
        /// </summary>
        private static readonly Dictionary<string, string[]> enumNames = new()
        {
            ["ActualState"] = new[] { "Red", "Green", "Orange" },
            ["UnitTypeId"] = new[] { "", "Personenauto", "Werkmaterieel", "Vaartuig", "Vliegtuig", "Strooiwagen", "Scooter", "Other", "Koelunit", "Tag", "Pompen", "Aggregaat" },
            ["UsageType"] = new[] { "NotSet", "Km", "Mi", "Hrs" },
            ["RideType"] = new[] { "Unassigned", "Business", "Private", "Commute" },
        };

        /// <summary>
        /// The events a user can subscribe to per unit (push notifications on the unit details).
        /// </summary>
        private static readonly (string Code, string Name)[] events = { ("IGNON", "Ignition on"), ("IGNOFF", "Ignition off"), ("ALARM", "Alarm") };

        private static GvizSheets workbook;
        private static List<JsonObject> units, rides, positions, geofences, eventNotifications, enhancedSurveillances, messages, pushSubscriptions;
        private static Dictionary<int, bool> immobilizers;
        private static bool acceptedTerms;
        private static int lastId;
        private static int unauthorizedCalls;

        /// <summary>
        /// Test hook: the next this many calls answer 401, whatever their token.
        /// </summary>
        public static int UnauthorizedCalls
        {
            get { lock (gate) return unauthorizedCalls; }
            set { lock (gate) unauthorizedCalls = value; }
        }

        /// <summary>
        /// Whether the account has an e-mail address; saving one sets it.
        /// </summary>
        public static bool HasEmailAddress { get; set; }

        public static string EmailAddress { get; private set; }

        /// <summary>
        /// The push installations by installation id, as the app PUT them.
        /// </summary>
        public static Dictionary<string, JsonObject> Installations { get; } = new();

        /// <summary>
        /// The push notification requests the app POSTed, oldest first.
        /// </summary>
        public static List<JsonObject> NotificationRequests { get; } = new();

        public static void Map(WebApplication app, GvizSheets sheets)
        {
            workbook = sheets;
            Reset();
            var api = app.MapGroup("/v1").AddEndpointFilter(async (context, next) =>
            {
                string authorization = context.HttpContext.Request.Headers.Authorization;
                lock (gate)
                {
                    if (unauthorizedCalls > 0)
                    {
                        unauthorizedCalls--;
                        return Results.Unauthorized();
                    }
                }
                return authorization?.StartsWith("Bearer ") == true && SignIn.IsValidAccessToken(authorization.Substring(7))
                    ? await next(context)
                    : Results.Unauthorized();
            });

            api.MapGet("/Units", () => Locked(() => Results.Json(units)));
            api.MapGet("/Units/{unitId:int}", (int unitId) => Locked(() => Found(ById(units, unitId))));
            api.MapGet("/Units/{unitId:int}/Dashboard", (int unitId) => Locked(() => Found(Dashboard(unitId))));
            api.MapGet("/Units/{unitId:int}/Immobilizer", (int unitId) => Locked(() => immobilizers.TryGetValue(unitId, out var on) ? Results.Json(on) : Results.NotFound()));
            api.MapPut("/Units/{unitId:int}/Immobilizer", async (int unitId, HttpRequest request) =>
            {
                var on = (await Body(request)).GetValue<bool>();
                return Locked(() => immobilizers.ContainsKey(unitId) ? Results.Ok(immobilizers[unitId] = on) : Results.NotFound());
            });

            api.MapGet("/Rides", (int unitId, int pageSize, int pageIndex) => Locked(() => Results.Json(
                rides.Where(r => Int(r["UnitId"]) == unitId).OrderByDescending(r => Date(r["Start"])).Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList())));
            api.MapPut("/Rides/{rideId:int}", async (int rideId, HttpRequest request) =>
            {
                var ride = await Body(request);
                return Locked(() =>
                {
                    var stored = ById(rides, rideId);
                    if (stored == null)
                        return Results.NotFound();
                    stored["RideType"] = Int(ride["RideType"]);
                    return Results.Ok();
                });
            });
            api.MapGet("/Rides/{rideId:int}/Positions", (int rideId) => Locked(() =>
            {
                var ride = ById(rides, rideId);
                return ride == null ? Results.NotFound() : Results.Json(positions
                    .Where(p => Int(p["UnitId"]) == Int(ride["UnitId"]) && Date(p["TimeStamp"]) >= Date(ride["Start"]) && Date(p["TimeStamp"]) <= Date(ride["Stop"]))
                    .ToList());
            }));

            api.MapGet("/Messages", (int pageSize, int pageIndex) => Locked(() => Results.Json(
                messages.OrderByDescending(m => Date(m["Sent"])).Skip(pageIndex * pageSize).Take(pageSize).ToList())));
            api.MapPost("/Messages", async (HttpRequest request) =>
            {
                var message = (JsonObject)await Body(request);
                return Locked(() =>
                {
                    message["Id"] = ++lastId;
                    if (message["MessageData"] is not JsonArray)
                        message["MessageData"] = new JsonArray();
                    foreach (var data in message["MessageData"].AsArray().OfType<JsonObject>())
                    {
                        data["Id"] = ++lastId;
                        data["MessageId"] = message["Id"].DeepClone();
                    }
                    messages.Add(message);
                    return Results.Json(message);
                });
            });
            api.MapPut("/Messages/{id:int}/IsRead", async (int id, HttpRequest request) =>
            {
                var isRead = (await Body(request)).GetValue<bool>();
                return Locked(() =>
                {
                    var message = ById(messages, id);
                    if (message != null)
                        message["IsRead"] = isRead;
                    return Found(message);
                });
            });
            api.MapDelete("/Messages/{id:int}", (int id) => Locked(() =>
            {
                var message = ById(messages, id);
                messages.Remove(message);
                return Found(message);
            }));

            api.MapGet("/Geofences", () => Locked(() => Results.Json(geofences.Select(WithNotifications).ToList())));
            api.MapPost("/Geofences", async (HttpRequest request) =>
            {
                var geofence = (JsonObject)await Body(request);
                return Locked(() =>
                {
                    var notifications = geofence["EventNotifications"] as JsonArray;
                    geofence.Remove("EventNotifications");
                    if (Int(geofence["Id"]) == 0)
                        geofence["Id"] = ++lastId;
                    else if (!geofences.Remove(ById(geofences, Int(geofence["Id"]))))
                        return Results.NotFound();
                    geofences.Add(geofence);
                    foreach (var notification in notifications?.OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>())
                    {
                        notification["GeofenceId"] = geofence["Id"].DeepClone();
                        Upsert(eventNotifications, notification);
                    }
                    return Results.Json(WithNotifications(geofence));
                });
            });
            api.MapDelete("/Geofences/{geofenceId:int}", (int geofenceId) => Locked(() =>
            {
                if (!geofences.Remove(ById(geofences, geofenceId)))
                    return Results.NotFound();
                eventNotifications.RemoveAll(n => Int(n["GeofenceId"]) == geofenceId);
                return Results.Ok();
            }));

            api.MapGet("/EventNotifications", (string unitCode) => Locked(() => Results.Json(eventNotifications.Where(n => (string)n["UnitCode"] == unitCode).ToList())));
            api.MapPost("/EventNotifications", async (HttpRequest request) => UpsertAll(await Body(request)));
            api.MapPut("/EventNotifications", async (HttpRequest request) => UpsertAll(await Body(request)));
            api.MapDelete("/EventNotifications", async (HttpRequest request) =>
            {
                var ids = Ids(await Body(request));
                return Locked(() => Results.Ok(eventNotifications.RemoveAll(n => ids.Contains(Int(n["Id"])))));
            });

            api.MapGet("/EventPushNotifications", (string unitCode) => Locked(() => Results.Json(UnitEvents(unitCode))));
            api.MapPost("/EventPushNotifications", async (HttpRequest request) =>
            {
                var items = (await Body(request)).AsArray();
                return Locked(() =>
                {
                    var added = items.Select(i => i?["Notification"] as JsonObject).Where(n => n != null).ToList();
                    foreach (var notification in added)
                    {
                        notification["Id"] = ++lastId;
                        notification["UserId"] = 1;
                        pushSubscriptions.Add(notification);
                    }
                    return Results.Json(UnitEvents((string)added.FirstOrDefault()?["UnitCode"]));
                });
            });
            api.MapDelete("/EventPushNotifications", async (HttpRequest request) =>
            {
                var ids = Ids(await Body(request));
                return Locked(() => Results.Ok(pushSubscriptions.RemoveAll(n => ids.Contains(Int(n["Id"])))));
            });

            api.MapGet("/EnhancedSurveillances", (string unitCode) => Locked(() => Results.Json(enhancedSurveillances.FirstOrDefault(s => (string)s["UnitCode"] == unitCode))));
            api.MapPost("/EnhancedSurveillances", async (HttpRequest request) =>
            {
                var surveillance = (JsonObject)await Body(request);
                return Locked(() => Results.Json(Upsert(enhancedSurveillances, surveillance)));
            });

            api.MapGet("/Companies/{company}", (string company, HttpRequest request) => company != "Galdelin" ? Results.NotFound() : Results.Json(new Dictionary<string, object>
            {
                ["Id"] = 1,
                ["Name"] = "Galdelin",
                ["Phone"] = "+31000000000",
                ["Email"] = "info@galdelin.example",
                ["Website"] = $"{request.Scheme}://{request.Host}",
                ["TandCUrl"] = $"{request.Scheme}://{request.Host}/terms-and-conditions.pdf",
            }));
            api.MapGet("/TermsAndConditions", () => Locked(() => Results.Json(acceptedTerms)));
            api.MapPost("/TermsAndConditions", () => Locked(() => Results.Ok(acceptedTerms = true)));
            api.MapGet("/EmailAddress", () => Results.Json(HasEmailAddress));
            api.MapPut("/EmailAddress", async (HttpRequest request) =>
            {
                EmailAddress = (await Body(request)).GetValue<string>();
                HasEmailAddress = true;
                return Results.Ok();
            });

            var push = api.MapGroup("/PushNotifications/PushNotification");
            push.MapPut("/installations", async (HttpRequest request) =>
            {
                var installation = (JsonObject)await Body(request);
                return Locked(() => Results.Ok(Installations[(string)installation["installationId"]] = installation));
            });
            push.MapDelete("/installations/{deviceId}/{label}", (string deviceId, string label) => Locked(() =>
                Installations.TryGetValue(deviceId, out var installation) && (string)installation["applabel"] == label && Installations.Remove(deviceId) ? Results.Ok() : Results.NotFound()));
            push.MapGet("/installations/{label}", (string label) => Locked(() => Results.Json(Installations.Values.Any(i => (string)i["applabel"] == label))));
            push.MapGet("/installations/{deviceId}/{label}", (string deviceId, string label) => Locked(() =>
                Results.Json(Installations.TryGetValue(deviceId, out var installation) && (string)installation["applabel"] == label)));
            push.MapPost("/requests", async (HttpRequest request) =>
            {
                var notification = (JsonObject)await Body(request);
                return Locked(() =>
                {
                    NotificationRequests.Add(notification);
                    return Results.Ok();
                });
            });
        }

        /// <summary>
        /// Test hook: the state seeded afresh from the workbook, the e-mail address present, the
        /// terms not accepted, no installations, requests or forced 401s.
        /// </summary>
        public static void Reset()
        {
            lock (gate)
            {
                units = Seed("128901490");
                rides = Seed("860766102");
                positions = Seed("713952812");
                geofences = Seed("720782293");
                eventNotifications = Seed("548852656");
                enhancedSurveillances = Seed("1135232954");
                messages = new List<JsonObject>();
                pushSubscriptions = new List<JsonObject>();
                immobilizers = units.ToDictionary(u => Int(u["Id"]), u => u["ImmobilizerState"]?.GetValue<bool>() ?? true);
                lastId = new[] { units, rides, positions, geofences, eventNotifications, enhancedSurveillances }.SelectMany(l => l).Select(r => Int(r["Id"])).DefaultIfEmpty().Max();
                acceptedTerms = false;
                HasEmailAddress = true;
                EmailAddress = null;
                unauthorizedCalls = 0;
                Installations.Clear();
                NotificationRequests.Clear();
            }
        }

        /// <summary>
        /// The sheet's rows as the API's JSON: numbers (unit codes stay text), TRUE/FALSE, dd/MM/yyyy HH:mm dates (local
        /// time) and enum names become numbers, booleans, ISO dates and the enum's numbers.
        /// </summary>
        private static List<JsonObject> Seed(string gid)
        {
            return workbook.ReadRows(gid).Select(row => new JsonObject(row.Select(cell =>
                KeyValuePair.Create(cell.Key, Value(cell.Key, cell.Value.StartsWith('\'') ? cell.Value.Substring(1) : cell.Value)))))
                .ToList();
        }

        private static JsonNode Value(string column, string text)
        {
            if (enumNames.TryGetValue(column, out var names) && Array.FindIndex(names, n => n.Equals(text, StringComparison.OrdinalIgnoreCase)) is var index && index >= 0)
                return column == "RideType" ? index - 1 : index;
            if (column != "UnitCode" && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                return JsonNode.Parse(text);
            if (bool.TryParse(text, out var flag))
                return flag;
            if (DateTime.TryParseExact(text, "dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var date))
                return new DateTimeOffset(date);
            return text;
        }

        private static JsonObject Dashboard(int unitId)
        {
            var unit = ById(units, unitId);
            if (unit == null)
                return null;
            var unitRides = rides.Where(r => Int(r["UnitId"]) == unitId).OrderBy(r => Date(r["Start"])).ToList();
            var dashboard = new JsonObject { ["Id"] = unitId };
            if (unitRides.Any())
                dashboard["Vehicle"] = new JsonObject
                {
                    ["Id"] = unitId,
                    ["UnitCode"] = unit["UnitCode"]?.DeepClone(),
                    ["Name"] = unit["UnitName"]?.DeepClone(),
                    ["LastLocation"] = unitRides.Last()["StopAddress"]?.DeepClone(),
                    ["CurrentMilage"] = unitRides.Sum(r => r["Distance"]?.GetValue<double>() ?? 0),
                    ["YearlyDrivenPrivateKilometers"] = unitRides.Where(r => Int(r["RideType"]) == 1).Sum(r => r["Distance"]?.GetValue<double>() ?? 0),
                };
            else
                // No rides: equipment, with -1 for the times this stand-in has no value for.
                dashboard["Equipment"] = new JsonObject
                {
                    ["Id"] = unitId,
                    ["UnitCode"] = unit["UnitCode"]?.DeepClone(),
                    ["Name"] = unit["UnitName"]?.DeepClone(),
                    ["LastLocation"] = unit["Address"]?.DeepClone(),
                    ["CurrentOperatingTime"] = -1,
                    ["CurrentIgnitionTime"] = -1,
                    ["CurrentPtoOperatingTime"] = -1,
                };
            return dashboard;
        }

        private static JsonObject WithNotifications(JsonObject geofence)
        {
            var result = (JsonObject)geofence.DeepClone();
            result["EventNotifications"] = new JsonArray(eventNotifications.Where(n => Int(n["GeofenceId"]) == Int(geofence["Id"])).Select(n => n.DeepClone()).ToArray());
            return result;
        }

        private static List<JsonObject> UnitEvents(string unitCode)
        {
            return events.Select(e => new JsonObject
            {
                ["Event"] = new JsonObject { ["Code"] = e.Code, ["Name"] = e.Name },
                ["Notification"] = pushSubscriptions.FirstOrDefault(n => (string)n["UnitCode"] == unitCode && (string)n["EventCode"] == e.Code)?.DeepClone(),
            }).ToList();
        }

        private static IResult UpsertAll(JsonNode body)
        {
            return Locked(() => Results.Json(body.AsArray().OfType<JsonObject>().Select(n => Upsert(eventNotifications, n)).ToList()));
        }

        /// <summary>
        /// Id 0 adds the item with a new id; another id replaces the stored item.
        /// </summary>
        private static JsonObject Upsert(List<JsonObject> list, JsonObject item)
        {
            if (Int(item["Id"]) == 0)
                item["Id"] = ++lastId;
            else
                list.Remove(ById(list, Int(item["Id"])));
            list.Add(item);
            return item;
        }

        private static IResult Locked(Func<IResult> handle)
        {
            lock (gate)
                return handle();
        }

        private static IResult Found(JsonNode item) => item == null ? Results.NotFound() : Results.Json(item);

        private static JsonObject ById(List<JsonObject> list, int id) => list.FirstOrDefault(item => Int(item["Id"]) == id);

        private static int Int(JsonNode node) => node?.GetValue<int>() ?? 0;

        private static DateTimeOffset Date(JsonNode node) => node?.GetValue<DateTimeOffset>() ?? default;

        private static HashSet<int> Ids(JsonNode body) => body.AsArray().Select(Int).ToHashSet();

        private static async Task<JsonNode> Body(HttpRequest request) => await JsonNode.ParseAsync(request.Body);
    }
}
