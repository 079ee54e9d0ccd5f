/*
 * Stand-in for the device cloud's database: the in-memory store behind the stand-in cloud server.
 * It is seeded from cloud-data.json beside the server and keeps every record as the JSON object
 * the API sends, in camelCase. A seed field whose name ends in "HoursAgo" becomes the field
 * without that ending, dated that many hours before the server started, and each reading series
 * becomes one reading a step, the last one taken at start-up. Passwords are kept apart from the
 * user records, so no reply carries them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CloudServer
{
    public sealed class CloudStore
    {
        public static readonly TimeSpan TokenLifetime = TimeSpan.FromHours(1);

        readonly JsonObject _data;
        long _nextId = 1000;

        public sealed class Credential
        {
            public string Password;
            public bool Expired;
        }

        public sealed class Session
        {
            public string UserName;
            public DateTime ExpiresUtc;
        }

        public Dictionary<string, Credential> Credentials { get; } = new Dictionary<string, Credential>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, Session> Sessions { get; } = new Dictionary<string, Session>();
        public DateTime StartedUtc { get; } = DateTime.UtcNow;

        public CloudStore(string dataFile)
        {
            _data = (JsonObject)Camel(JsonNode.Parse(File.ReadAllText(dataFile)));
            Date(_data);
            foreach (var name in new[] { "accounts", "users", "locations", "deviceModels", "devices", "settings", "readings", "alarms", "trips", "factoryDevices", "reports", "passwordResets" })
            {
                if (_data[name] == null)
                    _data[name] = new JsonArray();
            }

            foreach (var user in Users.OfType<JsonObject>())
            {
                Credentials[Str(user, "userName")] = new Credential { Password = Str(user, "password"), Expired = user["passwordExpired"]?.GetValue<bool>() ?? false };
                user.Remove("password");
                user.Remove("passwordExpired");
            }

            var readings = new JsonArray();
            foreach (var series in Readings.OfType<JsonObject>())
            {
                var values = (JsonArray)series["values"];
                var step = TimeSpan.FromMinutes(series["stepMinutes"].GetValue<double>());
                for (var i = 0; i < values.Count; i++)
                {
                    readings.Add(new JsonObject
                    {
                        ["serialNumber"] = Str(series, "serialNumber"),
                        ["channel"] = series["channel"]?.DeepClone(),
                        ["data"] = values[i].DeepClone(),
                        ["timestamp"] = StartedUtc - step * (values.Count - 1 - i)
                    });
                }
            }
            _data["readings"] = readings;
        }

        public JsonArray Accounts => (JsonArray)_data["accounts"];
        public JsonArray Users => (JsonArray)_data["users"];
        public JsonArray Locations => (JsonArray)_data["locations"];
        public JsonArray DeviceModels => (JsonArray)_data["deviceModels"];
        public JsonArray Devices => (JsonArray)_data["devices"];
        public JsonArray Settings => (JsonArray)_data["settings"];
        public JsonArray Readings => (JsonArray)_data["readings"];
        public JsonArray Alarms => (JsonArray)_data["alarms"];
        public JsonArray Trips => (JsonArray)_data["trips"];
        public JsonArray FactoryDevices => (JsonArray)_data["factoryDevices"];
        public JsonArray Reports => (JsonArray)_data["reports"];
        public JsonArray PasswordResets => (JsonArray)_data["passwordResets"];

        public long NextId() => ++_nextId;

        public static string Str(JsonNode node, string name)
        {
            var value = node?[name];
            return value == null ? null : value.GetValueKind() == JsonValueKind.String ? value.GetValue<string>() : value.ToJsonString();
        }

        public static long Long(JsonNode node, string name)
        {
            var value = node?[name];
            if (value == null || value.GetValueKind() == JsonValueKind.Null)
                return 0;
            return value.GetValueKind() == JsonValueKind.String ? long.Parse(value.GetValue<string>()) : value.GetValue<long>();
        }

        public static bool Bool(JsonNode node, string name) => node?[name] is JsonValue v && v.GetValueKind() == JsonValueKind.True;

        public static double? Num(JsonNode node, string name)
        {
            var value = node?[name];
            if (value == null || value.GetValueKind() == JsonValueKind.Null)
                return null;
            return value.GetValueKind() == JsonValueKind.String ? double.Parse(value.GetValue<string>(), System.Globalization.CultureInfo.InvariantCulture) : value.GetValue<double>();
        }

        public static DateTime Time(JsonNode node, string name) => node?[name] == null ? DateTime.MinValue : node[name].GetValue<DateTime>().ToUniversalTime();

        /// <summary>
        /// Gives every object key a lower-case first letter, so bodies written by either JSON
        /// library are stored alike.
        /// </summary>
        public static JsonNode Camel(JsonNode node)
        {
            switch (node)
            {
                case JsonObject obj:
                    var result = new JsonObject();
                    foreach (var pair in obj.ToList())
                    {
                        var key = pair.Key.Length == 0 ? pair.Key : char.ToLowerInvariant(pair.Key[0]) + pair.Key.Substring(1);
                        result[key] = Camel(pair.Value?.DeepClone());
                    }
                    return result;
                case JsonArray array:
                    return new JsonArray(array.Select(item => Camel(item?.DeepClone())).ToArray());
                default:
                    return node;
            }
        }

        void Date(JsonNode node)
        {
            if (node is JsonArray array)
            {
                foreach (var item in array)
                    Date(item);
            }
            else if (node is JsonObject obj)
            {
                foreach (var pair in obj.ToList())
                {
                    if (pair.Key.EndsWith("HoursAgo"))
                    {
                        obj.Remove(pair.Key);
                        obj[pair.Key.Substring(0, pair.Key.Length - "HoursAgo".Length)] = StartedUtc.AddHours(-pair.Value.GetValue<double>());
                    }
                    else
                    {
                        Date(pair.Value);
                    }
                }
            }
        }
    }
}
