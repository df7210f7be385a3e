// Stands in for the game's server: what it keeps per device (save, friends, help requests) and its answer to each
// action ServerActions sends, in the form the game's callbacks parse. Kept in memory and in DIR/server.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Encodings.Web;
using System.Text.Json.Nodes;

namespace GameServer;

public class User
{
    public long id;
    public string device;
    public long? facebook_id;
    public string username;
    public string userpic;
    public long exp;
    public long money;
    public long diamonds;
    public double pay_sum;
    public string state;
    public string sys_info;
    public List<long> friends = new List<long>();
    public List<long> asked = new List<long>(); // friend requests this user sent
}

public class Help
{
    public long in_user_id;  // who asked for help
    public long out_user_id; // who helped (0: nobody yet)
    public string help_type;
    public long help_id;
    public long help_sub_id;
    public int accepted;
}

public class GameData
{
    List<User> users = new List<User>();
    List<Help> helps = new List<Help>();

    const string FAIL = "fail";
    const string OK = "ok";
    static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    readonly string file;
    readonly string config;
    readonly object sync = new object();

    public GameData(string dataDir, string config)
    {
        Directory.CreateDirectory(dataDir);
        file = Path.Combine(dataDir, "server.json");
        this.config = config;

        if (File.Exists(file))
        {
            var saved = JsonSerializer.Deserialize<Saved>(File.ReadAllText(file), Options);
            users = saved.users;
            helps = saved.helps;
        }
    }

    class Saved
    {
        public List<User> users = new List<User>();
        public List<Help> helps = new List<Help>();
    }

    public string Answer(Dictionary<string, string> p)
    {
        lock (sync)
        {
            string device;
            string action;
            if (!p.TryGetValue("device", out device) || string.IsNullOrEmpty(device) || !p.TryGetValue("action", out action))
                return FAIL;

            User me = users.FirstOrDefault(u => u.device == device);
            if (me == null)
            {
                me = new User { id = users.Count == 0 ? 1 : users.Max(u => u.id) + 1, device = device };
                users.Add(me);
            }

            // The game sends its player's numbers with each request once its state is loaded.
            me.exp = Number(p, "exp", me.exp);
            me.money = Number(p, "money", me.money);
            me.diamonds = Number(p, "diamonds", me.diamonds);
            if (p.ContainsKey("pay_sum"))
                me.pay_sum = double.Parse(p["pay_sum"], CultureInfo.InvariantCulture);

            string answer = Act(action, me, p);
            if (answer != FAIL)
                Store();

            return answer;
        }
    }

    string Act(string action, User me, Dictionary<string, string> p)
    {
        User friend = p.ContainsKey("friend_id") ? users.FirstOrDefault(u => u.id.ToString() == p["friend_id"]) : null;

        switch (action)
        {
            case "get_versions":
                return new JsonObject { ["appVersion"] = 5, ["configVersion"] = 10, ["serverTime"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() }.ToJsonString(Options);

            case "get_configuration":
                return File.Exists(config) ? File.ReadAllText(config) : FAIL;

            case "pick_save":
                if (p.ContainsKey("facebook_id"))
                {
                    Link(me, long.Parse(p["facebook_id"]));
                    me.username = Value(p, "username", me.username);
                    me.userpic = Value(p, "userpic", me.userpic);
                }
                return new JsonObject { ["id"] = me.id, ["save"] = me.state ?? string.Empty }.ToJsonString(Options);

            case "save_state":
                me.state = Value(p, "state", me.state);
                me.sys_info = Value(p, "sys_info", me.sys_info);
                return OK;

            case "delete_save":
                me.state = null;
                return OK;

            case "set_facebook_id": // an account already linked to another player's save: that save, for the player to choose
                User owner = users.FirstOrDefault(u => u != me && u.facebook_id == long.Parse(p["facebook_id"]) && u.state != null);
                if (owner != null)
                    return new JsonObject { ["id"] = owner.id, ["save"] = owner.state }.ToJsonString(Options);
                Link(me, long.Parse(p["facebook_id"]));
                return OK;

            case "get_friends":
                return Friends(me, Value(p, "friends_ids", string.Empty));

            case "add_friend":
                if (friend == null || friend == me)
                    return FAIL;
                if (friend.asked.Remove(me.id))
                {
                    Befriend(me, friend);
                    return "1";
                }
                if (!me.friends.Contains(friend.id) && !me.asked.Contains(friend.id))
                    me.asked.Add(friend.id);
                return "0";

            case "remove_friend":
                if (friend == null)
                    return FAIL;
                me.friends.Remove(friend.id);
                friend.friends.Remove(me.id);
                me.asked.Remove(friend.id);
                friend.asked.Remove(me.id);
                return OK;

            case "get_user_location": // the tutorial's neighbour (-100) has no save: a new farm
                return friend == null ? string.Empty : friend.state ?? string.Empty;

            case "get_help_requests":
                return HelpRequests(me, Value(p, "user_ids", string.Empty));

            case "request_help":
                helps.RemoveAll(h => h.in_user_id == me.id && Same(h, p));
                helps.Add(new Help { in_user_id = me.id, help_type = p["object_type"], help_id = long.Parse(p["object_id"]), help_sub_id = long.Parse(p["object_sub_id"]) });
                return OK;

            case "help_user":
                foreach (Help h in helps.Where(h => friend != null && h.in_user_id == friend.id && h.out_user_id == 0 && Same(h, p)))
                    h.out_user_id = me.id;
                return OK;

            case "accept_user_help":
                foreach (Help h in helps.Where(h => friend != null && h.in_user_id == me.id && h.out_user_id == friend.id && Same(h, p)))
                    h.accepted = 1;
                return OK;

            case "remove_user_help":
                helps.RemoveAll(h => h.in_user_id == me.id && Same(h, p));
                return OK;

            case "take_help_reward":
                helps.RemoveAll(h => friend != null && h.in_user_id == friend.id && h.out_user_id == me.id && h.accepted == 1 && Same(h, p));
                return OK;
        }

        return FAIL;
    }

    // A Facebook account is linked to one player.
    void Link(User me, long facebookId)
    {
        foreach (User other in users.Where(u => u.facebook_id == facebookId))
            other.facebook_id = null;
        me.facebook_id = facebookId;
    }

    static void Befriend(User a, User b)
    {
        a.asked.Remove(b.id);
        if (!a.friends.Contains(b.id))
            a.friends.Add(b.id);
        if (!b.friends.Contains(a.id))
            b.friends.Add(a.id);
    }

    // user_friends, random_friends (players who are neither friends nor asked), out_requests, in_requests.
    string Friends(User me, string facebookIds)
    {
        var facebook = facebookIds.Split(',', StringSplitOptions.RemoveEmptyEntries);
        foreach (User other in users.Where(u => u != me && u.facebook_id != null && facebook.Contains(u.facebook_id.ToString())))
            Befriend(me, other);

        var others = users.Where(u => u != me).ToList();
        var result = new JsonObject
        {
            ["user_friends"] = List(others.Where(u => me.friends.Contains(u.id)).Select(u => Info(u))),
            ["random_friends"] = List(others.Where(u => !me.friends.Contains(u.id) && !me.asked.Contains(u.id) && !u.asked.Contains(me.id)).Take(10).Select(u => Info(u))),
            ["out_requests"] = List(others.Where(u => me.asked.Contains(u.id)).Select(u => Request(Info(u), me.id, u.id))),
            ["in_requests"] = List(others.Where(u => u.asked.Contains(me.id)).Select(u => Request(Info(u), u.id, me.id)))
        };

        return result.ToJsonString(Options);
    }

    static JsonObject Request(JsonObject info, long outUserId, long inUserId)
    {
        info["out_user_id"] = outUserId;
        info["in_user_id"] = inUserId;
        info["accepted"] = 0;
        return info;
    }

    // Each record carries the other player's info under "id": my requests, helps to me (by the helper),
    // friends' requests (by the asker), and helps of mine the asker accepted (rewards to take).
    string HelpRequests(User me, string userIds)
    {
        var friendIds = userIds.Split(',', StringSplitOptions.RemoveEmptyEntries);
        var result = new JsonObject
        {
            ["my_help_requests"] = List(helps.Where(h => h.in_user_id == me.id).Select(h => Record(h, me))),
            ["helps_to_me"] = List(helps.Where(h => h.in_user_id == me.id && h.out_user_id != 0).Select(h => Record(h, Find(h.out_user_id)))),
            ["friend_help_requests"] = List(helps.Where(h => friendIds.Contains(h.in_user_id.ToString())).Select(h => Record(h, Find(h.in_user_id)))),
            ["help_rewards"] = List(helps.Where(h => h.out_user_id == me.id && h.accepted == 1).Select(h => Record(h, Find(h.in_user_id))))
        };

        return result.ToJsonString(Options);
    }

    JsonObject Record(Help h, User user)
    {
        JsonObject record = Info(user);
        record["out_user_id"] = h.out_user_id;
        record["in_user_id"] = h.in_user_id;
        record["help_type"] = h.help_type;
        record["help_id"] = h.help_id;
        record["help_sub_id"] = h.help_sub_id;
        record["accepted"] = h.accepted;
        return record;
    }

    User Find(long id)
    {
        return users.FirstOrDefault(u => u.id == id) ?? new User { id = id };
    }

    static JsonObject Info(User u)
    {
        return new JsonObject { ["id"] = u.id, ["facebook_id"] = u.facebook_id, ["username"] = u.username, ["userpic"] = u.userpic, ["exp"] = u.exp };
    }

    static JsonArray List(IEnumerable<JsonObject> items)
    {
        return new JsonArray(items.ToArray<JsonNode>());
    }

    static bool Same(Help h, Dictionary<string, string> p)
    {
        return h.help_type == Value(p, "object_type", null) && h.help_id.ToString() == Value(p, "object_id", null) &&
               h.help_sub_id.ToString() == Value(p, "object_sub_id", null);
    }

    static string Value(Dictionary<string, string> p, string key, string fallback)
    {
        string value;
        return p.TryGetValue(key, out value) ? value : fallback;
    }

    static long Number(Dictionary<string, string> p, string key, long fallback)
    {
        long value;
        return p.ContainsKey(key) && long.TryParse(p[key], NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : fallback;
    }

    void Store()
    {
        string temp = file + ".tmp";
        File.WriteAllText(temp, JsonSerializer.Serialize(new Saved { users = users, helps = helps }, Options));
        File.Move(temp, file, true);
    }
}
