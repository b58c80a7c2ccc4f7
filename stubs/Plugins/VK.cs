// Stand-in for the VK plugin (com.playGenesis.VkUnityPlugin: VkApi, VKRequest, VKUser; the VK
// page's JS SDK as VK.Core.JSCore): a sign-in service and its server, answering users.get,
// friends.get and wall.post from social.json on a later frame, as the network would.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using com.playGenesis.VkUnityPlugin;

namespace com.playGenesis.VkUnityPlugin
{
    public class VKToken
    {
        public string user_id = "";
        public string access_token = "";
    }

    public class VKError
    {
        public int error_code;
        public string error_msg;
    }

    public class VKRequest
    {
        public string url;
        public Action<VKRequest> CallBackFunction;
        public string response;
        public VKError error;
    }

    public class VKUser
    {
        public long id;
        public string first_name;
        public string last_name;
        public int sex;
        public string bdate;
        public string photo_50;
        public string photo_100;
        public string photo_200;

        // From one user of a response as MiniJSON reads it.
        public static VKUser Deserialize(object data)
        {
            var user = (Dictionary<string, object>)data;
            string Field(string key) => user.TryGetValue(key, out object v) && v != null ? v.ToString() : null;
            return new VKUser
            {
                id = Convert.ToInt64(Field("id")),
                first_name = Field("first_name"),
                last_name = Field("last_name"),
                sex = Convert.ToInt32(Field("sex")),
                bdate = Field("bdate"),
                photo_50 = Field("photo_50"),
                photo_100 = Field("photo_100"),
                photo_200 = Field("photo_200")
            };
        }
    }

    public class VkApi
    {
        public static VkApi VkApiInstance { get; } = new VkApi();
        public static VKToken CurrentToken { get; private set; } = new VKToken();

        public event Action LoggedIn;
        public bool IsUserLoggedIn { get; private set; }

        static int lastPostId;

        /// <summary>
        /// Signs in as social.json's vk user one frame later, with no VK login screen and no way to
        /// fail or be cancelled.
        /// </summary>
        public void Login()
        {
            PluginRunner.Later(() =>
            {
                // The access token is a fresh random hex string that only this class's own check
                // in Call accepts, not a token VK issued.
                CurrentToken = new VKToken
                {
                    user_id = SocialData.Text(SocialData.Get("vk")["me"]["id"]),
                    access_token = Guid.NewGuid().ToString("N")
                };
                IsUserLoggedIn = true;
                Debug.Log("[VK] login " + CurrentToken.user_id);
                LoggedIn?.Invoke();
            });
        }

        public void Call(VKRequest request)
        {
            int q = request.url.IndexOf('?');
            string method = q < 0 ? request.url : request.url.Substring(0, q);
            string query = q < 0 ? "" : request.url.Substring(q + 1);
            Debug.Log("[VK] " + method + " " + query);
            Dictionary<string, string> args = Query(query);
            JsonObject answer = !IsUserLoggedIn || args.TryGetValue("access_token", out string token) && token != CurrentToken.access_token
                ? Error(5, "User authorization failed")
                : Answer(method, args);
            PluginRunner.Later(() =>
            {
                request.response = SocialData.ToJson(answer);
                if (answer["error"] is JsonNode e)
                    request.error = new VKError { error_code = (int)e["error_code"], error_msg = (string)e["error_msg"] };
                request.CallBackFunction?.Invoke(request);
            });
        }

        internal static Dictionary<string, string> Query(string query)
        {
            var args = new Dictionary<string, string>();
            foreach (string part in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int i = part.IndexOf('=');
                args[Uri.UnescapeDataString(i < 0 ? part : part.Substring(0, i))] = i < 0 ? "" : Uri.UnescapeDataString(part.Substring(i + 1));
            }
            return args;
        }

        // The server's answer to one method call, as VK's JSON: {"response": ...} or {"error": ...}.
        internal static JsonObject Answer(string method, Dictionary<string, string> args)
        {
            JsonObject vk = SocialData.Get("vk");
            JsonNode me = vk["me"];
            string myId = SocialData.Text(me["id"]);
            string Arg(string key) => args.TryGetValue(key, out string v) ? v : "";
            switch (method)
            {
                case "users.get":
                    List<string> ids = Arg("user_ids").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Distinct().ToList();
                    if (ids.Count == 0)
                        ids.Add(myId);
                    JsonNode[] known = new[] { me }.Concat(vk["users"].AsArray()).ToArray();
                    var users = new JsonArray();
                    foreach (string id in ids)
                    {
                        JsonNode user = known.FirstOrDefault(u => SocialData.Text(u["id"]) == id);
                        if (user != null)
                            users.Add(User(user));
                    }
                    return Response(users);
                case "friends.get":
                    string owner = Arg("user_id");
                    // Another user's friends come back here as an empty list, where VK answers
                    // with that user's friends.
                    JsonNode[] friends = owner == "" || owner == myId ? vk["friends"].AsArray().ToArray() : new JsonNode[0];
                    int count = int.TryParse(Arg("count"), out int c) ? c : friends.Length;
                    return Response(new JsonObject
                    {
                        ["count"] = friends.Length,
                        ["items"] = new JsonArray(friends.Take(count).Select(f => f.DeepClone()).ToArray())
                    });
                case "wall.post":
                    // Nothing is written to any wall: each call only gets the next number, counted
                    // from 1 over the whole run.
                    return Response(new JsonObject { ["post_id"] = ++lastPostId });
                default:
                    return Error(3, "Unknown method passed");
            }
        }

        static JsonObject User(JsonNode user)
        {
            JsonObject copy = user.DeepClone().AsObject();
            foreach (string photo in new[] { "photo_50", "photo_100", "photo_200" })
                if (copy[photo] != null)
                    copy[photo] = SocialData.PhotoUrl((string)copy[photo]);
            return copy;
        }

        static JsonObject Response(JsonNode response)
        {
            return new JsonObject { ["response"] = response };
        }

        static JsonObject Error(int code, string message)
        {
            return new JsonObject { ["error"] = new JsonObject { ["error_code"] = code, ["error_msg"] = message } };
        }
    }
}

namespace VK.Core
{
    // The VK page's JS SDK: answers by SendMessage to the callback named on the VKManager object.
    public static class JSCore
    {
        public static void Api(string method, string parameters, string callbackName)
        {
            Debug.Log("[VK page] " + method + " " + parameters);
            string json = SocialData.ToJson(VkApi.Answer(method, VkApi.Query(parameters)));
            PluginRunner.Later(() => GameObject.Find("VKManager")?.SendMessage(callbackName, json));
        }
    }
}
