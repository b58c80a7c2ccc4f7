// Stand-in for the OK (Odnoklassniki) web player API: the page's JS SDK as the game sees it. It
// answers the current user, the page script that asks for the session keys, billing (unpaid unless
// a test pays once), invites and posts (logged).
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;

public class OdnoklassnikiWebplayerAPI : MonoBehaviour
{
    static bool payNext;
    static int pages;
    bool onPage;

    // Test hook: the next showPayment is paid.
    public static void PayNext()
    {
        payNext = true;
    }

    protected virtual void APIMethodCallback(string result)
    {
    }

    protected virtual void JSMethodCallback(string result)
    {
    }

    // The page is one, however many of these objects listen to it.
    protected virtual void Awake()
    {
        onPage = true;
        if (pages++ == 0)
            Engine.PageScript += RunPageScript;
    }

    protected virtual void OnDestroy()
    {
        if (onPage && --pages == 0)
            Engine.PageScript -= RunPageScript;
    }

    static void RunPageScript(string script)
    {
        if (script.Contains("FAPI.Util.getRequestParameters") && script.Contains("GetAppUsers"))
        {
            JsonObject ok = SocialData.Get("ok");
            string keys = SocialData.Text(ok["session_key"]) + "," + SocialData.Text(ok["session_secret_key"]);
            Debug.Log("[OK page] getRequestParameters");
            PluginRunner.Later(() => GameObject.Find("OKAPI")?.SendMessage("GetAppUsers", keys));
        }
        else if (script.Contains("FAPI.UI.postMediatopic"))
        {
            Debug.Log("[OK page] post " + PostText(script));
        }
    }

    static string PostText(string script)
    {
        int start = script.IndexOf('{'), end = script.LastIndexOf('}');
        try
        {
            return (string)JsonNode.Parse(script.Substring(start, end - start + 1))["media"][0]["text"];
        }
        catch (JsonException)
        {
            return script;
        }
    }

    public void CallApiMethod(Dictionary<string, string> parameters)
    {
        parameters.TryGetValue("method", out string method);
        Debug.Log("[OK page] api " + method);
        JsonNode me = SocialData.Get("ok")["me"];
        string answer = method == "users.getCurrentUser"
            ? SocialData.ToJson(new JsonObject
            {
                ["uid"] = SocialData.Text(me["uid"]),
                ["first_name"] = SocialData.Text(me["first_name"]),
                ["last_name"] = SocialData.Text(me["last_name"])
            })
            : "{\"error_code\":3,\"error_msg\":\"Method does not exist\"}";
        StartCoroutine(PluginRunner.NextFrame(() => APIMethodCallback(answer)));
    }

    public void JSshowPayment(string name, string description, string code, int price, string options, string attributes, string currency, string callback)
    {
        string result = payNext ? "ok" : "cancel";
        payNext = false;
        Debug.Log("[OK page] showPayment " + name + " " + description + " " + code + " " + price + " " + currency + " -> " + result);
        StartCoroutine(PluginRunner.NextFrame(() => JSMethodCallback("{\"method\":\"showPayment\",\"result\":\"" + result + "\"}")));
    }

    public void JSshowInvite(string text, string @params, string selected)
    {
        Debug.Log("[OK page] invite " + text + " " + @params);
    }

    // A string as a single-quoted JS literal.
    public static string sqs(string s)
    {
        return "'" + s.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n") + "'";
    }
}
