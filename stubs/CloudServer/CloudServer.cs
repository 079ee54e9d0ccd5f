/*
 * Stand-in for the device cloud web API that DeviceCloudClient and DataService call. A small
 * ASP.NET Core server with minimal APIs that serves every route IDataAPI declares from the
 * in-memory CloudStore: a password-grant token with expiry, users and accounts, locations,
 * devices with their settings, readings and summaries, alarms, trips and the device model
 * catalog. Every route but the token, registration, password reset and trip event file needs a
 * live bearer token and sees only its account's records. Unknown ids answer 404. Run it with
 * "dotnet run --project stubs/CloudServer [url]" (or CLOUD_SERVER_URL), or call Start from code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;
using Microsoft.Extensions.Logging;
using static CloudServer.CloudStore;

namespace CloudServer
{
    public static class CloudServerHost
    {
        /// <summary>
        /// The address DeviceCloudClient.CreateLocalhost() names.
        /// </summary>
        public const string DefaultUrl = "http://localhost:54292";

        public static Task Main(string[] args)
        {
            var url = args.FirstOrDefault() ?? Environment.GetEnvironmentVariable("CLOUD_SERVER_URL") ?? DefaultUrl;
            var app = Build(url, null);
            Console.WriteLine("Stand-in cloud server listening on " + url);
            return app.RunAsync();
        }

        /// <summary>
        /// Builds and starts the server in this process. "http://127.0.0.1:0" picks a free port;
        /// the bound address is then in the returned app's Urls.
        /// </summary>
        public static WebApplication Start(string url = DefaultUrl, string dataFile = null)
        {
            var app = Build(url, dataFile);
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        static WebApplication Build(string url, string dataFile)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.WebHost.UseUrls(url);
            builder.Logging.ClearProviders();
            var app = builder.Build();
            new CloudApi(new CloudStore(dataFile ?? Path.Combine(AppContext.BaseDirectory, "cloud-data.json"))).Map(app);
            return app;
        }
    }

    sealed class CloudApi
    {
        readonly CloudStore _store;

        public CloudApi(CloudStore store) => _store = store;

        static IResult Json(JsonNode node) => Results.Text(node?.ToJsonString() ?? "null", "application/json");
        static IResult List(IEnumerable<JsonNode> nodes) => Json(new JsonArray(nodes.Select(n => n?.DeepClone()).ToArray()));
        static IResult Error(string error, string description) => Results.Json(new Dictionary<string, string> { ["error"] = error, ["error_description"] = description }, statusCode: 400);

        static async Task<JsonObject> Body(HttpRequest request) => (JsonObject)Camel(await JsonNode.ParseAsync(request.Body));

        /// <summary>
        /// Page numbers start at 1; a page size of 0 or less gives every record.
        /// </summary>
        static IEnumerable<JsonNode> Page(IEnumerable<JsonNode> items, int pageSize, int pageIndex) =>
            pageSize <= 0 ? items : items.Skip((Math.Max(pageIndex, 1) - 1) * pageSize).Take(pageSize);

        /// <summary>
        /// Runs the handler for the user whose live bearer token the request carries, one request
        /// at a time; without one it answers 401.
        /// </summary>
        IResult Authed(HttpRequest request, Func<JsonObject, IResult> handler)
        {
            var header = request.Headers.Authorization.ToString();
            var token = header.StartsWith("bearer ", StringComparison.OrdinalIgnoreCase) ? header.Substring(7).Trim() : null;
            lock (_store)
            {
                if (token == null || !_store.Sessions.TryGetValue(token, out var session) || session.ExpiresUtc < DateTime.UtcNow)
                    return Results.Unauthorized();
                var user = User(session.UserName);
                return user == null ? Results.Unauthorized() : handler(user);
            }
        }

        JsonObject User(string userName) => _store.Users.OfType<JsonObject>().FirstOrDefault(u => string.Equals(Str(u, "userName"), userName, StringComparison.OrdinalIgnoreCase));
        JsonObject Account(long id) => _store.Accounts.OfType<JsonObject>().FirstOrDefault(a => Long(a, "id") == id);
        static IEnumerable<JsonObject> Mine(JsonArray items, JsonObject user) => items.OfType<JsonObject>().Where(i => Long(i, "accountId") == Long(user, "accountId"));
        JsonObject Device(JsonObject user, string serial) => Mine(_store.Devices, user).FirstOrDefault(d => Str(d, "serialNumber") == serial?.Trim());
        JsonObject Location(JsonObject user, long id) => Mine(_store.Locations, user).FirstOrDefault(l => Long(l, "id") == id);

        /// <summary>
        /// An admin has every location of the account; any other user, or the user's own record
        /// (assignedOnly), those listed on the user. Transport locations come only when asked for.
        /// </summary>
        IEnumerable<JsonObject> UserLocations(JsonObject user, bool withTransport = false, bool assignedOnly = false)
        {
            var ids = (user["userLocations"] as JsonArray ?? new JsonArray()).Select(l => Long(l, "id")).ToList();
            return Mine(_store.Locations, user).Where(l => (Bool(user, "isAdmin") && !assignedOnly || ids.Contains(Long(l, "id"))) && (withTransport || !Bool(l, "isTransport")));
        }

        // ---------- views of stored records ----------

        JsonObject UserView(JsonObject user)
        {
            var view = (JsonObject)user.DeepClone();
            view["account"] = Account(Long(user, "accountId"))?.DeepClone();
            view["userLocations"] = new JsonArray(UserLocations(user, assignedOnly: true).Select(l => l.DeepClone()).ToArray());
            return view;
        }

        IEnumerable<JsonObject> Readings(string serial, string channel) =>
            _store.Readings.OfType<JsonObject>().Where(r => Str(r, "serialNumber") == serial && (string.IsNullOrEmpty(channel) || Str(r, "channel") == channel));

        IEnumerable<JsonObject> ChannelSettings(string serial) =>
            _store.Settings.OfType<JsonObject>().Where(s => Str(s, "serialNumber") == serial).OrderBy(s => Long(s, "channel"));

        JsonObject LatestReading(string serial, string channel) => Readings(serial, channel).OrderBy(r => Time(r, "timestamp")).LastOrDefault();

        /// <summary>
        /// Puts the reading's value as text on the target and its timestamp when there is one; a
        /// channel without readings leaves the timestamp out (the wire models' DateTime takes no null).
        /// </summary>
        static JsonObject WithReading(JsonObject target, JsonObject reading)
        {
            target["reading"] = Num(reading, "data")?.ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (reading != null)
                target["timestamp"] = reading["timestamp"].DeepClone();
            return target;
        }

        /// <summary>
        /// A channel is in alarm when its latest reading is above its setting's Max or below its
        /// Min; the device takes the first channel alarm, or lost connectivity when flagged.
        /// </summary>
        JsonObject Summary(JsonObject device)
        {
            var serial = Str(device, "serialNumber");
            var channels = new JsonArray();
            var deviceState = Bool(device, "hasLostConnectivity") ? "LostConnectivity" : "NoAlarm";
            var last = DateTime.MinValue;
            foreach (var setting in ChannelSettings(serial))
            {
                var latest = LatestReading(serial, Str(setting, "channel"));
                var value = Num(latest, "data");
                var state = value > Num(setting, "max") ? "MaxAlarmOut" : value < Num(setting, "min") ? "MinAlarmOut" : "NoAlarm";
                if (state != "NoAlarm" && deviceState == "NoAlarm")
                    deviceState = state;
                if (latest != null && Time(latest, "timestamp") > last)
                    last = Time(latest, "timestamp");
                channels.Add(WithReading(new JsonObject
                {
                    ["name"] = Str(setting, "channelName"),
                    ["alarmState"] = state,
                    ["dataType"] = Str(setting, "dataType"),
                    ["unitLabel"] = Str(setting, "unitLabel")
                }, latest));
            }
            var summary = new JsonObject
            {
                ["id"] = Long(device, "id"),
                ["serialNumber"] = serial,
                ["deviceName"] = Str(device, "name"),
                ["channels"] = channels,
                ["wifiStrength"] = Num(device, "wifiStrength") ?? 0,
                ["battery"] = Num(device, "battery") ?? 0,
                ["locationName"] = Str(Location(device, Long(device, "locationId")), "name"),
                ["locationId"] = Long(device, "locationId"),
                ["deviceAlarmState"] = deviceState
            };
            // A device without readings leaves lastTimestamp out, as its channels do.
            if (last != DateTime.MinValue)
                summary["lastTimestamp"] = last;
            return summary;
        }

        JsonObject DeviceView(JsonObject device)
        {
            var view = (JsonObject)device.DeepClone();
            var serial = Str(device, "serialNumber");
            view["deviceModel"] = _store.DeviceModels.FirstOrDefault(m => Long(m, "id") == Long(device, "deviceModelId"))?.DeepClone();
            view["deviceSettings"] = new JsonArray(_store.Settings.Where(s => Str(s, "serialNumber") == serial).Select(s => s.DeepClone()).ToArray());
            view["locationName"] = Str(Location(device, Long(device, "locationId")), "name");
            view["deviceSummary"] = Summary(device);
            return view;
        }

        JsonObject LocationView(JsonObject location, JsonObject user)
        {
            var view = (JsonObject)location.DeepClone();
            view["devices"] = new JsonArray(Mine(_store.Devices, user).Where(d => Long(d, "locationId") == Long(location, "id")).Select(d => (JsonNode)DeviceView(d)).ToArray());
            view["locationUsers"] = new JsonArray(Mine(_store.Users, user).Where(u => UserLocations(u, true).Any(l => Long(l, "id") == Long(location, "id"))).Select(u => u.DeepClone()).ToArray());
            return view;
        }

        /// <summary>
        /// Saves the posted device settings, replacing those of the same serial number and channel.
        /// </summary>
        void SaveSettings(JsonObject device, JsonObject user)
        {
            if (device["deviceSettings"] is not JsonArray settings)
                return;
            var serial = Str(device, "serialNumber");
            foreach (var setting in settings.OfType<JsonObject>())
            {
                var old = _store.Settings.OfType<JsonObject>().FirstOrDefault(s => Str(s, "serialNumber") == serial && Long(s, "channel") == Long(setting, "channel"));
                var copy = (JsonObject)setting.DeepClone();
                copy["serialNumber"] = serial;
                copy["accountId"] = Long(user, "accountId");
                copy["id"] = old != null ? Long(old, "id") : _store.NextId();
                if (old != null)
                    _store.Settings.Remove(old);
                _store.Settings.Add(copy);
            }
        }

        static JsonObject Merge(JsonObject target, JsonObject changes, params string[] keep)
        {
            foreach (var pair in changes.ToList())
            {
                if (!keep.Contains(pair.Key))
                    target[pair.Key] = pair.Value?.DeepClone();
            }
            return target;
        }

        IResult Window(HttpRequest request, string serial, string channel, TimeSpan span, bool alarms) => Authed(request, user =>
        {
            if (Device(user, serial) == null)
                return Results.NotFound();
            var from = DateTime.UtcNow - span;
            return alarms
                ? List(Mine(_store.Alarms, user).Where(a => Str(a, "serialNumber") == serial && (string.IsNullOrEmpty(channel) || Str(a, "channel") == channel) && Time(a, "timestamp") >= from).OrderByDescending(a => Time(a, "timestamp")))
                : List(Readings(serial, channel).Where(r => Time(r, "timestamp") >= from).OrderBy(r => Time(r, "timestamp")));
        });

        JsonObject TripView(JsonObject trip, HttpRequest request, bool lite)
        {
            var view = (JsonObject)trip.DeepClone();
            var id = Str(trip, "id");
            if (lite)
            {
                view.Remove("tripUploadData");
                view.Remove("tripUploadEvents");
                view["tripUploadDataUrl"] = $"{request.Scheme}://{request.Host}/api/Trips/{id}/Data";
                view["tripUploadEventsUrl"] = $"{request.Scheme}://{request.Host}/api/Trips/{id}/Events";
            }
            return view;
        }

        JsonObject Trip(JsonObject user, string id) => Mine(_store.Trips, user).FirstOrDefault(t => Str(t, "id") == id && !Bool(t, "isDeleted"));

        // ---------- routes ----------

        public void Map(WebApplication app)
        {
            // Sign-in and accounts.
            app.MapPost("/token", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                if (form["grant_type"] != "password")
                    return Error("unsupported_grant_type", "Only the password grant is supported.");
                lock (_store)
                {
                    var userName = form["username"].ToString();
                    if (!_store.Credentials.TryGetValue(userName, out var credential) || credential.Password != form["password"] || User(userName) == null)
                        return Error("invalid_grant", "The user name or password is incorrect.");
                    if (credential.Expired)
                        return Error("password_expired", "Your password has expired. Please reset it.");
                    var token = Convert.ToBase64String(Guid.NewGuid().ToByteArray()).TrimEnd('=').Replace('+', '-').Replace('/', '_');
                    _store.Sessions[token] = new Session { UserName = Str(User(userName), "userName"), ExpiresUtc = DateTime.UtcNow + TokenLifetime };
                    return Results.Json(new Dictionary<string, object>
                    {
                        ["access_token"] = token,
                        ["token_type"] = "bearer",
                        ["expires_in"] = (int)TokenLifetime.TotalSeconds,
                        ["userName"] = Str(User(userName), "userName")
                    });
                }
            });

            app.MapPost("/api/Account/ResetPassword", async (HttpRequest request) =>
            {
                var body = await Body(request);
                lock (_store)
                {
                    var user = _store.Users.OfType<JsonObject>().FirstOrDefault(u => string.Equals(Str(u, "email"), Str(body, "email"), StringComparison.OrdinalIgnoreCase));
                    if (user == null)
                        return Results.NotFound();
                    _store.PasswordResets.Add(new JsonObject { ["userName"] = Str(user, "userName"), ["requested"] = DateTime.UtcNow });
                    return Results.Ok();
                }
            });

            app.MapPost("/api/Account/Register/{partnerId}", async (HttpRequest request, int partnerId) =>
            {
                var body = await Body(request);
                lock (_store)
                {
                    var userName = Str(body, "userName") ?? Str(body, "email");
                    if (string.IsNullOrWhiteSpace(userName) || string.IsNullOrEmpty(Str(body, "password")) || Str(body, "password") != Str(body, "confirmPassword"))
                        return Error("invalid_request", "A user name and two matching passwords are needed.");
                    if (_store.Credentials.ContainsKey(userName))
                        return Results.Conflict();
                    var account = new JsonObject
                    {
                        ["id"] = _store.NextId(),
                        ["name"] = Str(body, "companyName"),
                        ["partnerId"] = partnerId,
                        ["isActive"] = true,
                        ["isSuspended"] = false,
                        ["isAnnualSubscription"] = Bool(body, "isAnnualSubscription"),
                        ["isSMSEnabled"] = Bool(body, "isSMSEnabled"),
                        ["serviceLevel"] = "Basic"
                    };
                    _store.Accounts.Add(account);
                    var user = new JsonObject
                    {
                        ["id"] = _store.NextId(),
                        ["accountId"] = Long(account, "id"),
                        ["userName"] = userName,
                        ["email"] = Str(body, "email"),
                        ["firstName"] = Str(body, "firstName"),
                        ["lastName"] = Str(body, "lastName"),
                        ["countryCode"] = Str(body, "countryCode"),
                        ["phoneNumber"] = Str(body, "phoneNumber"),
                        ["isAdmin"] = true,
                        ["isSMSEnabled"] = Bool(body, "isUserSmsEnabled"),
                        ["isEmailEnabled"] = Bool(body, "isUserEmailEnabled"),
                        ["isPushEnabled"] = Bool(body, "isUserPushEnabled"),
                        ["userLocations"] = new JsonArray(),
                        ["userPreferences"] = new JsonArray()
                    };
                    _store.Users.Add(user);
                    _store.Credentials[userName] = new Credential { Password = Str(body, "password") };
                    return Json(UserView(user));
                }
            });

            // Users.
            app.MapGet("/api/Users", (HttpRequest request) => Authed(request, user => List(Mine(_store.Users, user).Select(UserView))));
            app.MapGet("/api/Users/ByUsername/{username}", (HttpRequest request, string username) => Authed(request, user =>
            {
                var found = User(username);
                return found == null || Long(found, "accountId") != Long(user, "accountId") ? Results.NotFound() : Json(UserView(found));
            }));
            app.MapGet("/api/Users/{id:long}", (HttpRequest request, long id) => Authed(request, user =>
            {
                var found = Mine(_store.Users, user).FirstOrDefault(u => Long(u, "id") == id);
                return found == null ? Results.NotFound() : Json(UserView(found));
            }));
            app.MapPost("/api/Users", async (HttpRequest request) =>
            {
                var body = await Body(request);
                return Authed(request, user =>
                {
                    // The users form sends no user name; the email is the sign-in name then.
                    var userName = Str(body, "userName");
                    if (string.IsNullOrWhiteSpace(userName))
                        userName = Str(body, "email");
                    body["userName"] = userName;
                    if (!Bool(user, "isAdmin"))
                        return Results.StatusCode(403);
                    if (string.IsNullOrWhiteSpace(userName) || _store.Credentials.ContainsKey(userName))
                        return Results.Conflict();
                    body["id"] = _store.NextId();
                    body["accountId"] = Long(user, "accountId");
                    _store.Credentials[userName] = new Credential { Password = Str(body, "password") };
                    body.Remove("password");
                    body.Remove("confirmPassword");
                    body.Remove("account");
                    _store.Users.Add(body);
                    return Json(UserView(body));
                });
            });
            app.MapPut("/api/Users", async (HttpRequest request) =>
            {
                var body = await Body(request);
                return Authed(request, user =>
                {
                    var found = Mine(_store.Users, user).FirstOrDefault(u => Long(u, "id") == Long(body, "id"));
                    if (found == null)
                        return Results.NotFound();
                    if (!Bool(user, "isAdmin") && found != user)
                        return Results.StatusCode(403);
                    if (!string.IsNullOrEmpty(Str(body, "password")))
                        _store.Credentials[Str(found, "userName")] = new Credential { Password = Str(body, "password") };
                    Merge(found, body, "id", "accountId", "userName", "password", "confirmPassword", "account");
                    return Json(UserView(found));
                });
            });
            app.MapDelete("/api/Users/{id:long}", (HttpRequest request, long id) => Authed(request, user =>
            {
                var found = Mine(_store.Users, user).FirstOrDefault(u => Long(u, "id") == id);
                if (found == null)
                    return Results.NotFound();
                if (!Bool(user, "isAdmin") && found != user)
                    return Results.StatusCode(403);
                _store.Users.Remove(found);
                _store.Credentials.Remove(Str(found, "userName"));
                return Results.Ok();
            }));

            // Device model catalog.
            app.MapGet("/api/DeviceModels", (HttpRequest request) => Authed(request, user => List(_store.DeviceModels)));

            // Devices.
            app.MapGet("/api/Devices", (HttpRequest request, int pageSize, int pageIndex, bool isActive) => Authed(request, user =>
                List(Page(Mine(_store.Devices, user).Where(d => Bool(d, "isActive") == isActive).Select(DeviceView), pageSize, pageIndex))));
            app.MapGet("/api/Devices/InUserLocations", (HttpRequest request, int pageSize, int pageIndex, bool isActive) => Authed(request, user =>
            {
                var ids = UserLocations(user).Select(l => Long(l, "id")).ToList();
                return List(Page(Mine(_store.Devices, user).Where(d => Bool(d, "isActive") == isActive && ids.Contains(Long(d, "locationId"))).Select(DeviceView), pageSize, pageIndex));
            }));
            app.MapGet("/api/Locations/{id:long}/Devices", (HttpRequest request, long id, int pageSize, int pageIndex) => Authed(request, user =>
                Location(user, id) == null ? Results.NotFound() : List(Page(Mine(_store.Devices, user).Where(d => Long(d, "locationId") == id).Select(DeviceView), pageSize, pageIndex))));
            app.MapGet("/api/Devices/WithLocation", (HttpRequest request) => Authed(request, user =>
            {
                var ids = UserLocations(user, true).Select(l => Long(l, "id")).ToList();
                return List(Mine(_store.Devices, user).Where(d => ids.Contains(Long(d, "locationId"))).Select(DeviceView));
            }));
            app.MapGet("/api/Devices/{serialNumber}", (HttpRequest request, string serialNumber) => Authed(request, user =>
            {
                var device = Device(user, serialNumber);
                return device == null ? Results.NotFound() : Json(DeviceView(device));
            }));
            app.MapPost("/api/Devices/Verify", async (HttpRequest request) =>
            {
                var body = await Body(request);
                return Authed(request, user =>
                {
                    var serial = Str(body, "serialNumber")?.Trim();
                    var made = _store.FactoryDevices.OfType<JsonObject>().FirstOrDefault(f => Str(f, "serialNumber") == serial);
                    var taken = _store.Devices.OfType<JsonObject>().Any(d => Str(d, "serialNumber") == serial && Bool(d, "isActive"));
                    var valid = made != null && Str(made, "deviceKey") == Str(body, "deviceKey") && !taken;
                    return Json(new JsonObject
                    {
                        ["serialNumber"] = serial,
                        ["isValid"] = valid,
                        ["deviceModelId"] = valid ? Long(made, "deviceModelId") : 0,
                        ["message"] = made == null ? "Unknown serial number." : taken ? "The device is already registered." : valid ? null : "The device key does not match."
                    });
                });
            });
            app.MapPost("/api/Devices", async (HttpRequest request) =>
            {
                var body = await Body(request);
                return Authed(request, user =>
                {
                    var serial = Str(body, "serialNumber")?.Trim();
                    if (string.IsNullOrEmpty(serial) || _store.Devices.OfType<JsonObject>().Any(d => Str(d, "serialNumber") == serial))
                        return Results.Conflict();
                    var device = Merge(new JsonObject(), body, "deviceModel", "deviceSettings", "deviceSummary", "locationName");
                    device["id"] = _store.NextId();
                    device["serialNumber"] = serial;
                    device["accountId"] = Long(user, "accountId");
                    device["isActive"] = true;
                    _store.Devices.Add(device);
                    SaveSettings(body, user);
                    return Json(DeviceView(device));
                });
            });
            app.MapPut("/api/Devices", async (HttpRequest request) =>
            {
                var body = await Body(request);
                return Authed(request, user =>
                {
                    var device = Device(user, Str(body, "serialNumber"));
                    if (device == null)
                        return Results.NotFound();
                    Merge(device, body, "id", "accountId", "serialNumber", "deviceModel", "deviceSettings", "deviceSummary", "locationName");
                    SaveSettings(body, user);
                    return Json(DeviceView(device));
                });
            });
            app.MapDelete("/api/Devices/{serialNumber}", (HttpRequest request, string serialNumber) => Authed(request, user =>
            {
                var device = Device(user, serialNumber);
                if (device == null)
                    return Results.NotFound();
                device["isActive"] = false;
                return Results.Ok();
            }));
            app.MapPut("/api/Devices/{serialNumber}/Reactivate", (HttpRequest request, string serialNumber) => Authed(request, user =>
            {
                var device = Device(user, serialNumber);
                if (device == null)
                    return Results.NotFound();
                device["isActive"] = true;
                return Results.Ok();
            }));
            app.MapGet("/api/DeviceData/Latest", (HttpRequest request) => Authed(request, user =>
                List(Mine(_store.Devices, user).Where(d => Bool(d, "isActive")).Select(Summary))));
            app.MapGet("/api/DeviceData/Latest/{serialNumber}", (HttpRequest request, string serialNumber) => Authed(request, user =>
            {
                var device = Device(user, serialNumber);
                return device == null ? Results.NotFound() : Json(Summary(device));
            }));
            app.MapGet("/api/Devices/Predecessors/{modelId}", (HttpRequest request, string modelId) => Authed(request, user =>
            {
                var model = _store.DeviceModels.FirstOrDefault(m => Str(m, "id") == modelId || Str(m, "model") == modelId);
                return model == null ? Results.NotFound() : List(Mine(_store.Devices, user).Where(d => Long(d, "deviceModelId") == Long(model, "id"))
                    .Select(d => new JsonObject { ["name"] = Str(d, "name"), ["serialNumber"] = Str(d, "serialNumber") }));
            }));
            app.MapGet("/api/DeviceSettings", (HttpRequest request) => Authed(request, user => List(Mine(_store.Settings, user))));
            app.MapGet("/api/DeviceSettings/{serialNumber}", (HttpRequest request, string serialNumber) => Authed(request, user =>
                Device(user, serialNumber) == null ? Results.NotFound() : List(Mine(_store.Settings, user).Where(s => Str(s, "serialNumber") == serialNumber))));
            app.MapGet("/api/Devices/{serialNumber}/Summary", (HttpRequest request, string serialNumber) => Authed(request, user =>
                Device(user, serialNumber) == null ? Results.NotFound() : List(ChannelSettings(serialNumber)
                    .Select(s => WithReading(new JsonObject { ["channel"] = Str(s, "channel") }, LatestReading(serialNumber, Str(s, "channel")))))));

            // Device data history.
            app.MapGet("/api/DeviceData/{serialNumber}/{channel}/History/{hours:int}", (HttpRequest request, string serialNumber, string channel, int hours) => Window(request, serialNumber, channel, TimeSpan.FromHours(hours), false));
            app.MapGet("/api/DeviceData/{serialNumber}/{channel}/Day", (HttpRequest request, string serialNumber, string channel) => Window(request, serialNumber, channel, TimeSpan.FromHours(24), false));
            app.MapGet("/api/DeviceData/{serialNumber}/{channel}/Month", (HttpRequest request, string serialNumber, string channel) => Window(request, serialNumber, channel, TimeSpan.FromDays(30), false));
            app.MapGet("/api/DeviceData/{serialNumber}/{channel}/Year", (HttpRequest request, string serialNumber, string channel) => Window(request, serialNumber, channel, TimeSpan.FromDays(365), false));

            // Alarms.
            app.MapGet("/api/DeviceAlarms/{serialNumber}", (HttpRequest request, string serialNumber, int pageSize, int pageIndex) => Authed(request, user =>
                Device(user, serialNumber) == null ? Results.NotFound() : List(Page(Mine(_store.Alarms, user).Where(a => Str(a, "serialNumber") == serialNumber).OrderByDescending(a => Time(a, "timestamp")), pageSize, pageIndex))));
            app.MapPut("/api/DeviceAlarms", async (HttpRequest request) =>
            {
                var body = await Body(request);
                return Authed(request, user =>
                {
                    var alarm = Mine(_store.Alarms, user).FirstOrDefault(a => Long(a, "id") == Long(body, "id"));
                    if (alarm == null)
                        return Results.NotFound();
                    Merge(alarm, body, "id", "accountId", "serialNumber", "timestamp");
                    return Json(alarm);
                });
            });
            app.MapGet("/api/DeviceAlarms/{serialNumber}/{channel}/Day", (HttpRequest request, string serialNumber, string channel) => Window(request, serialNumber, channel, TimeSpan.FromHours(24), true));
            app.MapGet("/api/DeviceAlarms/{serialNumber}/{channel}/Month", (HttpRequest request, string serialNumber, string channel) => Window(request, serialNumber, channel, TimeSpan.FromDays(30), true));
            app.MapGet("/api/DeviceAlarms/{serialNumber}/{channel}/Year", (HttpRequest request, string serialNumber, string channel) => Window(request, serialNumber, channel, TimeSpan.FromDays(365), true));

            // Locations.
            app.MapGet("/api/Locations", (HttpRequest request) => Authed(request, user => List(Mine(_store.Locations, user).Where(l => !Bool(l, "isTransport")))));
            app.MapGet("/api/Locations/Mine", (HttpRequest request) => Authed(request, user => List(UserLocations(user))));
            app.MapGet("/api/Locations/MineWithTransport", (HttpRequest request) => Authed(request, user => List(UserLocations(user, true))));
            app.MapGet("/api/Locations/{id:long}", (HttpRequest request, long id) => Authed(request, user =>
            {
                var location = Location(user, id);
                return location == null ? Results.NotFound() : Json(LocationView(location, user));
            }));
            app.MapGet("/api/Locations/WithDevices", (HttpRequest request, int pageSize, int pageIndex, int status) => Authed(request, user =>
                List(Page(Mine(_store.Locations, user).Where(l => !Bool(l, "isTransport") && (status == 2 || Bool(l, "isActive") == (status == 0))).Select(l => LocationView(l, user)), pageSize, pageIndex))));
            app.MapPost("/api/Locations", async (HttpRequest request) =>
            {
                var body = await Body(request);
                return Authed(request, user =>
                {
                    var location = Merge(new JsonObject(), body, "devices", "locationUsers");
                    location["id"] = _store.NextId();
                    location["accountId"] = Long(user, "accountId");
                    _store.Locations.Add(location);
                    return Json(location);
                });
            });
            app.MapPut("/api/Locations", async (HttpRequest request) =>
            {
                var body = await Body(request);
                return Authed(request, user =>
                {
                    var location = Location(user, Long(body, "id"));
                    if (location == null)
                        return Results.NotFound();
                    return Json(Merge(location, body, "id", "accountId", "devices", "locationUsers"));
                });
            });
            app.MapDelete("/api/Locations/{id:long}", (HttpRequest request, long id) => Authed(request, user =>
            {
                var location = Location(user, id);
                if (location == null)
                    return Results.NotFound();
                _store.Locations.Remove(location);
                foreach (var device in Mine(_store.Devices, user).Where(d => Long(d, "locationId") == id))
                    device["locationId"] = 0;
                return Results.Ok();
            }));

            // Reports are queued for the cloud to build and send.
            app.MapPost("/api/Reports", async (HttpRequest request) =>
            {
                var body = await Body(request);
                return Authed(request, user =>
                {
                    body["id"] = _store.NextId();
                    body["requestedBy"] = Str(user, "userName");
                    body["requested"] = DateTime.UtcNow;
                    _store.Reports.Add(body);
                    return Results.Accepted();
                });
            });

            // Trips.
            app.MapPost("/api/Trips", async (HttpRequest request) =>
            {
                // The file parts carry their name as the disposition type rather than
                // "form-data", which the form reader skips, so the sections are read here.
                if (!request.HasFormContentType)
                    return Results.BadRequest();
                var form = new Dictionary<string, string>();
                var files = new Dictionary<string, JsonNode>();
                var reader = new MultipartReader(HeaderUtilities.RemoveQuotes(MediaTypeHeaderValue.Parse(request.ContentType).Boundary).Value, request.Body);
                for (var section = await reader.ReadNextSectionAsync(); section != null; section = await reader.ReadNextSectionAsync())
                {
                    var disposition = ContentDispositionHeaderValue.Parse(section.ContentDisposition);
                    var text = await new StreamReader(section.Body).ReadToEndAsync();
                    if (disposition.FileName.HasValue)
                        files[Path.GetFileNameWithoutExtension(HeaderUtilities.RemoveQuotes(disposition.FileName).Value)] = Camel(JsonNode.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(text))));
                    else
                        form[HeaderUtilities.RemoveQuotes(disposition.Name).Value] = text;
                }
                // The client sends each event's state as alarmState; the events are served with eventType.
                var events = files.GetValueOrDefault("TripUploadEvents") ?? new JsonArray();
                foreach (var alarm in events.AsArray().OfType<JsonObject>())
                    alarm["eventType"] = Long(alarm, "alarmState");
                return Authed(request, user =>
                {
                    var trip = new JsonObject
                    {
                        ["id"] = Guid.NewGuid().ToString(),
                        ["name"] = form["Name"].ToString(),
                        ["serialNumber"] = form["SerialNumber"].ToString(),
                        ["isAlarmEnabled"] = bool.Parse(form["IsAlarmEnabled"]),
                        ["loggingInterval"] = int.Parse(form["LoggingInterval"]),
                        ["deviceModelId"] = long.Parse(form["DeviceModelId"]),
                        ["startTime"] = DateTime.Parse(form["StartTime"]),
                        ["endTime"] = DateTime.Parse(form["EndTime"]),
                        ["accountId"] = Long(user, "accountId"),
                        ["locationId"] = long.Parse(form["LocationId"]),
                        ["isDeleted"] = false,
                        ["isAlarmWrapped"] = false,
                        ["tripSettings"] = Camel(JsonNode.Parse(form["TripSettings"].ToString())),
                        ["tripUploadData"] = files.GetValueOrDefault("TripUploadData") ?? new JsonArray(),
                        ["tripUploadEvents"] = events
                    };
                    _store.Trips.Add(trip);
                    return Results.Created("/api/Trips/" + Str(trip, "id"), null);
                });
            }).DisableAntiforgery();
            app.MapGet("/api/Trips", (HttpRequest request) => Authed(request, user => List(Mine(_store.Trips, user).Where(t => !Bool(t, "isDeleted")).Select(t => TripView(t, request, false)))));
            app.MapGet("/api/Trips/Lite", (HttpRequest request) => Authed(request, user => List(Mine(_store.Trips, user).Where(t => !Bool(t, "isDeleted")).Select(t => TripView(t, request, true)))));
            app.MapGet("/api/Trips/{id}/CurveData/{sensor}", (HttpRequest request, string id, string sensor) => Authed(request, user =>
            {
                var trip = Trip(user, id);
                return trip == null ? Results.NotFound() : List(((JsonArray)trip["tripUploadData"]).Where(r => Str(r, "channel") == sensor).OrderBy(r => Time(r, "timestamp")));
            }));
            // The event and data files that lite trips point at are fetched without a token.
            app.MapGet("/api/Trips/{id}/Events", (string id) =>
            {
                lock (_store)
                {
                    var trip = _store.Trips.FirstOrDefault(t => Str(t, "id") == id && !Bool(t, "isDeleted"));
                    return trip == null ? Results.NotFound() : Json(trip["tripUploadEvents"]);
                }
            });
            app.MapGet("/api/Trips/{id}/Data", (string id) =>
            {
                lock (_store)
                {
                    var trip = _store.Trips.FirstOrDefault(t => Str(t, "id") == id && !Bool(t, "isDeleted"));
                    return trip == null ? Results.NotFound() : Json(trip["tripUploadData"]);
                }
            });
            app.MapGet("/api/Trips/{id}/Summary", (HttpRequest request, string id) => Authed(request, user =>
            {
                var trip = Trip(user, id);
                if (trip == null)
                    return Results.NotFound();
                return Json(new JsonObject
                {
                    ["id"] = id,
                    ["name"] = Str(trip, "name"),
                    ["serialNumber"] = Str(trip, "serialNumber"),
                    ["startTime"] = trip["startTime"]?.DeepClone(),
                    ["endTime"] = trip["endTime"]?.DeepClone(),
                    ["dataPointCount"] = ((JsonArray)trip["tripUploadData"]).Count,
                    ["alarmEventCount"] = ((JsonArray)trip["tripUploadEvents"]).Count
                });
            }));
            app.MapPost("/api/Trips/Delete", async (HttpRequest request) =>
            {
                var body = await Body(request);
                return Authed(request, user =>
                {
                    var trip = Trip(user, Str(body, "id"));
                    if (trip == null)
                        return Results.NotFound();
                    trip["isDeleted"] = true;
                    return Results.Ok();
                });
            });
        }
    }
}
