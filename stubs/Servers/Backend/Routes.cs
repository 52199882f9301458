// Stand-in for the game's REST backend: what each route ApiModel calls does, on the state in Store.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Servers.Backend
{
    public class Routes
    {
        private readonly Store store;
        private readonly Dictionary<string, Func<Request, Reply>> routes;

        public Routes(Store store)
        {
            this.store = store;
            routes = new Dictionary<string, Func<Request, Reply>>(StringComparer.OrdinalIgnoreCase)
            {
                // start-up and settings
                ["users/generalUserDataV3"] = GeneralUserData,
                ["users/GetConfig"] = GetConfig,
                ["messages_new/getmessage"] = GetMessage,
                ["users/updateCountry"] = UpdateCountry,
                ["users/profileUpdate"] = ProfileUpdate,
                // the licence server: it knows no licence
                ["users/checkLicence"] = _ => Reply.Refuse(BackendServer.InvalidLicence),
                ["users/register"] = _ => Reply.Refuse(BackendServer.InvalidLicence),
                ["users/approveAuthUser"] = _ => Reply.Refuse(BackendServer.InvalidLicence),
                ["users/checkLogin"] = _ => Reply.Refuse(BackendServer.InvalidLicence),
                ["users/deleteAllDevice"] = _ => Reply.Refuse(BackendServer.InvalidLicence),
                // players and teams
                ["users/getChildListV2"] = GetChildList,
                ["users/addUserV2"] = AddPlayer,
                ["users/editChildUserV2"] = EditPlayer,
                ["users/deleteChildUser"] = DeletePlayer,
                ["user_games/getTeamInfoV3"] = GetTeamInfo,
                ["user_games/addTeam"] = AddTeam,
                ["user_games/updateTeam"] = UpdateTeam,
                ["user_games/deleteTeam"] = DeleteTeam,
                ["user_games/getPlayersStatsV4"] = GetPlayersStats,
                // catalog, inventory, purchases
                ["categories/GetCatalog"] = GetCatalog,
                ["users/GetUserInventory"] = GetUserInventory,
                ["user_categories/setPurchase"] = SetPurchase,
                ["redeem_codes/RedeemCode"] = RedeemCode,
                // games, questions, saves
                ["user_games/addGameV4"] = AddGame,
                ["questions/getQuestionsV5"] = GetQuestions,
                ["questions/finalRoundV4"] = FinalRound,
                ["questions/resetQuestions"] = ResetQuestions,
                ["user_games/saveGamesDetailsRound"] = r => SaveGame(r, false),
                ["user_games/saveGamesDetailsV3"] = r => SaveGame(r, true),
                // golden question
                ["golden_question/play"] = PlayGolden,
                ["golden_question/validate"] = ValidateGolden,
                ["golden_question/claim"] = ClaimGolden,
                // support
                ["users/setSupportData"] = SetSupport,
            };
        }

        public Func<Request, Reply> Find(string route) =>
            route != null && routes.TryGetValue(route.Trim('/'), out var handler) ? handler : null;

        // ---- start-up and settings ----

        private Reply GeneralUserData(Request r) =>
            Reply.Ok("", new JObject { ["data"] = new JObject { ["country"] = store.Regions.DeepClone(), ["version"] = store.Versions.DeepClone() } });

        private Reply GetConfig(Request r)
        {
            var regionId = r.Int("regionId");
            if (!store.Regions.Any(x => (int)x["id"] == regionId)) return Reply.Error("Unknown region");
            return Reply.Ok("", new JObject { ["data"] = store.Config.DeepClone() });
        }

        private Reply GetMessage(Request r)
        {
            var regionId = r.Int("region");
            var message = store.Messages.Cast<JObject>().FirstOrDefault(m => (int)m["region"] == regionId || (int)m["region"] == 0);
            var data = new JObject
            {
                ["heading"] = message?["heading"]?.DeepClone(),
                ["message"] = message?["message"]?.DeepClone(),
                ["file"] = message?["file"]?.DeepClone(),
                ["messageType"] = (int?)message?["messageType"] ?? 0,
                ["id"] = (int?)message?["id"] ?? 0,
            };
            return Reply.Ok("", new JObject { ["data"] = data });
        }

        private Reply UpdateCountry(Request r)
        {
            var countryId = r.Int("countryId");
            var region = store.Regions.FirstOrDefault(x => (int)x["id"] == countryId);
            if (region == null) return Reply.Error("Unknown country");
            var user = store.UserFor(r.Int("userId"));
            user.CountryId = countryId;
            user.Country = (string)region["language"];
            return Reply.Ok("Country updated");
        }

        // The request names no user: the profile is kept under the caller's access token, else its device.
        private Reply ProfileUpdate(Request r)
        {
            if (string.IsNullOrWhiteSpace(r.Str("firstName")) || string.IsNullOrWhiteSpace(r.Str("email")))
                return Reply.Error("First name and email are required");
            var key = string.IsNullOrEmpty(r.AccessToken) ? r.Str("deviceToken") ?? "" : r.AccessToken;
            store.Profiles[key] = (JObject)r.Data.DeepClone();
            return Reply.Ok("Profile updated");
        }

        // ---- players and teams ----

        private JObject PlayerJson(Child c) => new JObject
        {
            ["id"] = c.Id.ToString(),
            ["user_id"] = c.ParentId.ToString(),
            ["firstName"] = c.FirstName,
            ["lastName"] = c.LastName,
            ["age"] = c.AgeId,
            ["profilePic"] = c.ProfilePic,
            ["status"] = 1,
            ["AddExtraTime"] = c.AddExtraTime,
        };

        private Reply GetChildList(Request r)
        {
            var userId = r.Int("userParentId");
            var list = new JArray(store.Children.Values.Where(c => c.ParentId == userId).OrderBy(c => c.Id).Select(PlayerJson));
            return Reply.Ok("", new JObject { ["childList"] = list });
        }

        private static int AgeId(Request r)
        {
            var ageId = r.Int("age_id");
            if (ageId >= 1 && ageId <= 3) return ageId;
            switch ((r.Str("age") ?? "").ToUpperInvariant())
            {
                case "JUNIOR": case "1": return 1;
                case "TEEN": case "2": return 2;
                case "ADULT": case "3": return 3;
                default: return 0;
            }
        }

        // Checks a player's form; the picture (base64) comes back decoded.
        private static Reply CheckPlayer(Request r, out byte[] picture)
        {
            picture = null;
            if (string.IsNullOrWhiteSpace(r.Str("firstName"))) return Reply.Error("First name is required");
            if (AgeId(r) == 0) return Reply.Error("Age is required");
            var text = r.Str("profilePic");
            if (string.IsNullOrEmpty(text)) return null;
            try { picture = Gunzip(Convert.FromBase64String(text)); }
            catch (Exception e) when (e is FormatException || e is InvalidDataException) { return Reply.Error("Invalid profile picture"); }
            return null;
        }

        private void FillPlayer(Child child, Request r, byte[] picture)
        {
            child.FirstName = r.Str("firstName").Trim();
            child.LastName = (r.Str("lastName") ?? "").Trim();
            child.AgeId = AgeId(r);
            child.AddExtraTime = r.Bool("AddExtraTime");
            child.Country = r.Str("country");
            child.CountryId = r.Int("country_id");
            if (picture != null) child.ProfilePic = store.AddUpload("uploads/profile", ".jpg", picture);
        }

        // The game sends its JPEG gzip-compressed; an uncompressed picture is kept as it is.
        private static byte[] Gunzip(byte[] bytes)
        {
            if (bytes.Length < 2 || bytes[0] != 0x1f || bytes[1] != 0x8b) return bytes;
            using var input = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress);
            using var output = new MemoryStream();
            input.CopyTo(output);
            return output.ToArray();
        }

        private Reply AddPlayer(Request r)
        {
            var userId = r.Int("userParentId");
            if (userId == 0) return Reply.Error("User id is required");
            var error = CheckPlayer(r, out var picture);
            if (error != null) return error;
            store.UserFor(userId);
            var child = store.AddChild(userId);
            FillPlayer(child, r, picture);
            return Reply.Ok("Player added", new JObject { ["childId"] = child.Id });
        }

        private Reply EditPlayer(Request r)
        {
            if (!store.Children.TryGetValue(r.Int("childId"), out var child)) return Reply.Error("Player not found");
            var error = CheckPlayer(r, out var picture);
            if (error != null) return error;
            FillPlayer(child, r, picture);
            return Reply.Ok("", new JObject { ["data"] = "Player updated" });
        }

        private Reply DeletePlayer(Request r)
        {
            var childId = r.Int("childId");
            if (!store.Children.Remove(childId)) return Reply.Error("Player not found");
            foreach (var team in store.Teams.Values)
            {
                if (team.Members.Contains(childId)) store.SetMembers(team, team.Members.Where(m => m != childId).ToList());
            }
            return Reply.Ok("", new JObject { ["data"] = "Player deleted" });
        }

        private Reply GetTeamInfo(Request r)
        {
            var userId = r.Int("userId");
            var teams = new JArray();
            foreach (var team in store.Teams.Values.Where(t => t.UserId == userId).OrderBy(t => t.Id))
            {
                var members = new JArray();
                foreach (var member in team.Members)
                {
                    store.Children.TryGetValue(member, out var child);
                    members.Add(new JObject
                    {
                        ["user_team_id"] = team.Id,
                        ["user_child_id"] = member,
                        ["id"] = team.MembershipIds[member],
                        ["user_childs"] = child == null ? null : PlayerJson(child),
                    });
                }
                teams.Add(new JObject
                {
                    ["user_id"] = team.UserId,
                    ["teamName"] = team.Name,
                    ["logoId"] = team.LogoId,
                    ["id"] = team.Id,
                    ["user_team_childs"] = members,
                });
            }
            return Reply.Ok("", new JObject { ["data"] = teams });
        }

        // The members of a team: the user's own players, named by "userList" ("101,102").
        private Reply ReadMembers(Request r, int userId, out List<int> members)
        {
            members = (r.Str("userList") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(int.Parse).Distinct().ToList();
            if (members.Count == 0) return Reply.Error("A team needs players");
            foreach (var member in members)
            {
                if (!store.Children.TryGetValue(member, out var child) || child.ParentId != userId) return Reply.Error("Player not found");
            }
            return null;
        }

        private Reply AddTeam(Request r)
        {
            var userId = r.Int("userId");
            var name = (r.Str("teamName") ?? "").Trim();
            if (name.Length == 0) return Reply.Error("Team name is required");
            if (store.Teams.Values.Any(t => t.UserId == userId && string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase)))
                return Reply.Error("Team name already exists");
            var error = ReadMembers(r, userId, out var members);
            if (error != null) return error;
            var team = store.AddTeam(userId);
            team.Name = name;
            team.LogoId = r.Int("logoId");
            store.SetMembers(team, members);
            return Reply.Ok("", new JObject { ["data"] = "Team added", ["teamId"] = team.Id });
        }

        private Reply UpdateTeam(Request r)
        {
            var userId = r.Int("userId");
            if (!store.Teams.TryGetValue(r.Int("teamId"), out var team) || team.UserId != userId) return Reply.Error("Team not found");
            var error = ReadMembers(r, userId, out var members);
            if (error != null) return error;
            if (r.Str("teamNameUpdate") == "1")
            {
                var name = (r.Str("teamName") ?? "").Trim();
                if (name.Length == 0) return Reply.Error("Team name is required");
                if (store.Teams.Values.Any(t => t != team && t.UserId == userId && string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase)))
                    return Reply.Error("Team name already exists");
                team.Name = name;
            }
            team.LogoId = r.Int("logoId");
            store.SetMembers(team, members);
            return Reply.Ok("", new JObject { ["data"] = "Team updated" });
        }

        private Reply DeleteTeam(Request r)
        {
            if (!store.Teams.TryGetValue(r.Int("teamId"), out var team) || team.UserId != r.Int("userId")) return Reply.Error("Team not found");
            store.Teams.Remove(team.Id);
            return Reply.Ok("", new JObject { ["data"] = "Team deleted" });
        }

        // The league table: per player (type "Player") or per team (type "Team"), from the games the user saved.
        private Reply GetPlayersStats(Request r)
        {
            var userId = r.Int("userId");
            var teams = string.Equals(r.Str("type"), "Team", StringComparison.OrdinalIgnoreCase);
            var games = store.Games.Values.Where(g => g.UserId == userId && g.GameType == (teams ? 2 : 1)).ToList();
            var stats = new JArray();

            JObject Stats(int id)
            {
                int played = 0, wins = 0, asked = 0, correct = 0;
                var categories = new List<string>();
                foreach (var game in games)
                {
                    var result = game.Results.Cast<JObject>().FirstOrDefault(x => Reply.ToInt(x["id"]) == id);
                    if (result == null) continue;
                    played++;
                    if (game.Finished && game.Winner == id) wins++;
                    asked += Reply.ToInt(result["questionplayed"]);
                    correct += Reply.ToInt(result["correct"]);
                    foreach (var played_ in (result["category_played"] as JArray ?? new JArray()))
                    {
                        var name = (string)store.CategoryItem(Reply.ToInt(played_["id"]))?["data"]?["category"];
                        if (name != null && !categories.Contains(name)) categories.Add(name);
                    }
                }
                return new JObject
                {
                    ["gamePlayed"] = played, ["wins"] = wins, ["questionAskedCount"] = asked, ["questionCorrect"] = correct,
                    ["category"] = new JArray(categories), ["user_id"] = userId,
                };
            }

            if (teams)
            {
                foreach (var team in store.Teams.Values.Where(t => t.UserId == userId).OrderBy(t => t.Id))
                {
                    var s = Stats(team.Id);
                    s["userName"] = team.Name;
                    s["profilePic"] = "";
                    s["user_child_id"] = 0;
                    s["teamId"] = team.Id;
                    s["age"] = "";
                    s["playerList"] = new JArray(team.Members.Where(store.Children.ContainsKey).Select(m => PlayerJson(store.Children[m])));
                    stats.Add(s);
                }
            }
            else
            {
                foreach (var child in store.Children.Values.Where(c => c.ParentId == userId).OrderBy(c => c.Id))
                {
                    var s = Stats(child.Id);
                    s["userName"] = (child.FirstName + " " + child.LastName).Trim();
                    s["profilePic"] = child.ProfilePic;
                    s["user_child_id"] = child.Id;
                    s["teamId"] = 0;
                    s["age"] = child.AgeId.ToString();
                    s["playerList"] = new JArray(PlayerJson(child));
                    stats.Add(s);
                }
            }
            return Reply.Ok("", new JObject { ["data"] = stats });
        }

        // ---- catalog, inventory, purchases ----

        private static bool IsFree(JObject item)
        {
            var prices = item["Prices"] as JArray;
            return prices != null && prices.Count > 2 && (string)prices[2]["IAP"] == "product_tier0";
        }

        private bool Owns(User user, JObject item) =>
            IsFree(item) || user.OwnedItems.Contains((string)item["Id"]) || user.OwnedPackages.Contains((string)item["Id"]) ||
            (user.SubscriptionActive && ((bool?)item["data"]?["subscribed"] ?? false));

        private Reply GetCatalog(Request r)
        {
            var user = store.UserFor(r.Int("userId"));
            var catalog = (JObject)store.Catalog.DeepClone();
            foreach (JObject item in (JArray)catalog["Items"])
            {
                var data = (JObject)item["data"];
                var id = (int)data["id"];
                var questions = store.Questions.Where(q => q.CategoryId == id).ToList();
                var asked = user.AskedIn(id);
                var used = questions.Count == 0 ? 0 : questions.Count(q => asked.Contains(q.Id)) * 100 / questions.Count;
                data["PercentageUsed"] = used + "%";
                data["generalQuestionCount"] = questions.Count;
                data["generalQuestion"] = questions.Count;
                data["owned"] = Owns(user, item);
                data["purchased"] = Owns(user, item) ? 1 : 0;
            }
            return Reply.Ok("", new JObject { ["data"] = catalog, ["tags"] = store.Tags.DeepClone() });
        }

        // The names of the game's UserInventory class.
        private Reply GetUserInventory(Request r)
        {
            var user = store.UserFor(r.Int("id"));
            return Reply.Ok("", new JObject
            {
                ["data"] = new JObject
                {
                    ["ownedItems"] = new JArray(user.OwnedItems),
                    ["ownedPackages"] = new JArray(user.OwnedPackages),
                    ["isSubscriptionActive"] = user.SubscriptionActive,
                }
            });
        }

        private void Grant(User user, JObject item)
        {
            var id = (string)item["Id"];
            var list = (string)item["ItemType"] == "package" ? user.OwnedPackages : user.OwnedItems;
            if (!list.Contains(id)) list.Add(id);
        }

        // Records what the game reports it bought (the store stand-in declines every purchase unless a test pays).
        private Reply SetPurchase(Request r)
        {
            var user = store.UserFor(r.Int("userId"));
            var type = r.Str("itemType");
            var itemId = r.Int("itemId");
            var item = (type == "package" ? store.Packages : store.Items)
                .FirstOrDefault(i => (string)i["ItemType"] == type && (int?)i["data"]?["id"] == itemId);
            if (item == null) return Reply.Error("Item not found");
            Grant(user, item);
            store.Purchases.Add(new JObject { ["userId"] = user.Id, ["itemId"] = item["Id"], ["itemType"] = type, ["time"] = DateTime.UtcNow });
            return Reply.Ok("", new JObject { ["data"] = "Purchase saved" });
        }

        private Reply RedeemCode(Request r)
        {
            var user = store.UserFor(r.Int("userId"));
            var code = (r.Str("redeemCode") ?? "").Trim();
            if (!store.RedeemCodes.TryGetValue(code, out var redeem)) return Reply.Error("Incorrect_Redeem_Code");
            if (redeem.UsedBy != 0) return Reply.Error("Redeem_Code_Already_Used");
            var item = store.ItemById(redeem.ItemId);
            if (item == null) return Reply.Error("Incorrect_Redeem_Code");
            redeem.UsedBy = user.Id;
            Grant(user, item);
            return Reply.Ok("Redeem code applied");
        }

        // ---- games, questions, saves ----

        private static List<int> Ids(string list) =>
            (list ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(int.Parse).Where(id => id != 0).ToList();

        private Reply AddGame(Request r)
        {
            var userId = r.Int("userParentId");
            if (userId == 0) return Reply.Error("User id is required");
            var players = Ids(r.Str("userList"));
            if (players.Count == 0) return Reply.Error("A game needs players");
            var categories = (r.Data["categoryList"] as JArray ?? new JArray()).Select(Reply.ToInt).ToList();
            if (categories.Count < 6 || categories.Any(c => store.CategoryItem(c) == null)) return Reply.Error("A game needs six categories");

            var gameType = r.Int("gameType") == 2 ? 2 : 1;
            var previous = store.Games.Values.Where(g => g.UserId == userId).OrderBy(g => g.Id).ToList();
            var lastThree = previous.Where(g => g.Finished).TakeLast(3).ToList();

            var game = store.AddGame();
            game.UserId = userId;
            game.GameType = gameType;
            game.GameMode = r.Int("gameMode");
            game.Players = players;
            game.Categories = categories;
            store.UserFor(userId);

            return Reply.Ok("Game added", new JObject
            {
                ["gameId"] = game.Id,
                ["lastGameComplete"] = previous.Count == 0 || previous.Last().Finished,
                ["isWinnerLastThreeGames"] = lastThree.Count == 3 && lastThree.All(g => g.Winner == lastThree[0].Winner && players.Contains(g.Winner)),
                ["sessionToken"] = game.SessionToken,
            });
        }

        // The pool's questions, with those already asked to the user listed beside them (askedQuestionslist: the game
        // keeps them for when the others run out); when all have been asked the pool starts over.
        private static JArray Bank(List<Question> pool, HashSet<int> asked)
        {
            if (pool.Count > 0 && pool.All(q => asked.Contains(q.Id))) asked.Clear();
            return new JArray(pool.Select(q => q.Json.DeepClone()));
        }

        private static string AskedList(HashSet<int> asked) => asked.Count == 0 ? "0" : string.Join(",", asked.OrderBy(x => x));

        private Reply GetQuestions(Request r)
        {
            if (!store.Games.ContainsKey(r.Int("gameId"))) return Reply.Error("Game not found");
            var categoryId = r.Int("categoryId");
            if (store.CategoryItem(categoryId) == null) return Reply.Error("Category not found");
            var user = store.UserFor(r.Int("user_id"));
            var asked = user.AskedIn(categoryId);
            var questions = Bank(store.Questions.Where(q => q.CategoryId == categoryId).ToList(), asked);
            return Reply.Ok("", new JObject { ["data"] = questions, ["askedQuestionslist"] = AskedList(asked) });
        }

        private Reply FinalRound(Request r)
        {
            if (!store.Games.ContainsKey(r.Int("gameId"))) return Reply.Error("Game not found");
            var user = store.UserFor(r.Int("child_id"));
            var questions = Bank(store.FinalQuestions, user.FinalAsked);
            return Reply.Ok("", new JObject { ["data"] = questions, ["askedQuestionslist"] = AskedList(user.FinalAsked) });
        }

        private Reply ResetQuestions(Request r)
        {
            var user = store.UserFor(r.Int("userId"));
            user.AskedIn(r.Int("categoryId")).Clear();
            return Reply.Ok("", new JObject { ["data"] = "Questions reset" });
        }

        // A save records the questions asked (per category and in the final round) and the players' counts so far;
        // the end-of-game save (V3) with a winner closes the game.
        private Reply SaveGame(Request r, bool endOfGame)
        {
            var userId = r.Int("userId");
            if (!store.Games.TryGetValue(r.Int("gameId"), out var game) || game.UserId != userId) return Reply.Error("Game not found");
            var user = store.UserFor(userId);

            foreach (var category in r.Data["category"] as JArray ?? new JArray())
            {
                var asked = user.AskedIn(Reply.ToInt(category["categoryId"]));
                foreach (var id in Ids((string)category["Questions"])) asked.Add(id);
            }
            foreach (var id in Ids((string)r.Data["finalRound"]?["Questions"])) user.FinalAsked.Add(id);
            if (r.Data["child"] is JArray results) game.Results = (JArray)results.DeepClone();

            var winner = r.Int("winner");
            if (endOfGame && winner != 0)
            {
                game.Finished = true;
                game.Winner = winner;
            }
            return Reply.Ok("", new JObject { ["data"] = "Game saved" });
        }

        // ---- golden question ----

        private Reply PlayGolden(Request r)
        {
            var game = store.Games.Values.FirstOrDefault(g => g.SessionToken == r.Str("sessionToken"));
            if (game == null) return Reply.Error("Invalid session token");
            if (!((bool?)store.Config["GoldenQuestionConfig"]?["GoldenQuestionEnabled"] ?? false)) return Reply.Error("Golden question is disabled");
            if (game.GoldenPlayed) return Reply.Error("Golden question already played");
            if (store.Golden.Count == 0) return Reply.Error("No golden question");

            var user = store.UserFor(game.UserId);
            if (store.Golden.All(g => user.GoldenAsked.Contains(g.Question.Id))) user.GoldenAsked.Clear();
            var entry = store.Golden.First(g => !user.GoldenAsked.Contains(g.Question.Id));
            user.GoldenAsked.Add(entry.Question.Id);
            game.GoldenPlayed = true;

            var play = new GoldenPlay
            {
                Token = Guid.NewGuid().ToString("N"), UserId = user.Id, GameId = game.Id, Entry = entry,
                FruitMachineWin = entry.Prize != null,
            };
            store.GoldenPlays[play.Token] = play;

            // The answer stays on the server until the game submits one.
            var question = (JObject)entry.Question.Json.DeepClone();
            question["correct_Answer"] = "";
            return Reply.Ok("", new JObject
            {
                ["fruitMachineWin"] = play.FruitMachineWin,
                ["prizeDetails"] = entry.Prize?.DeepClone(),
                ["goldenQuestion"] = question,
                ["goldenQuestionToken"] = play.Token,
            });
        }

        private Reply ValidateGolden(Request r)
        {
            if (!store.GoldenPlays.TryGetValue(r.Str("goldenQuestionToken") ?? "", out var play)) return Reply.Error("Invalid golden question token");
            if (play.Validated) return Reply.Error("Answer already submitted");
            var correctAnswer = (string)play.Entry.Question.Json["correct_Answer"];
            play.Validated = true;
            play.Correct = string.Equals((r.Str("answer") ?? "").Trim(), correctAnswer?.Trim(), StringComparison.OrdinalIgnoreCase);
            var won = play.Correct && play.FruitMachineWin;
            return Reply.Ok("", new JObject
            {
                ["isCorrect"] = play.Correct,
                ["correctAnswer"] = correctAnswer,
                ["adminApprovalRequired"] = won && play.Entry.AdminApprovalRequired,
                ["discountCode"] = won ? play.Entry.DiscountCode : "",
            });
        }

        private Reply ClaimGolden(Request r)
        {
            if (!store.GoldenPlays.TryGetValue(r.Str("goldenQuestionToken") ?? "", out var play)) return Reply.Error("Invalid golden question token");
            if (!play.Correct || !play.FruitMachineWin) return Reply.Error("No prize to claim");
            if (play.Claimed) return Reply.Error("Prize already claimed");
            foreach (var field in new[] { "firstName", "lastName", "email", "address", "city", "postcode" })
            {
                if (string.IsNullOrWhiteSpace(r.Str(field))) return Reply.Error("Missing " + field);
            }
            play.Claimed = true;
            var claim = (JObject)r.Data.DeepClone();
            claim["userId"] = play.UserId;
            claim["gameId"] = play.GameId;
            claim["discountCode"] = play.Entry.DiscountCode;
            store.Claims.Add(claim);
            return Reply.Ok("Prize claimed");
        }

        // ---- support ----

        private Reply SetSupport(Request r)
        {
            if (string.IsNullOrWhiteSpace(r.Str("emailNo")) || string.IsNullOrWhiteSpace(r.Str("description")))
                return Reply.Error("Email and description are required");
            var form = (JObject)r.Data.DeepClone();
            form["ticketId"] = store.SupportForms.Count + 1;
            form["received"] = DateTime.UtcNow;
            store.SupportForms.Add(form);
            return Reply.Ok("Support request received");
        }

        // ---- routes only tests call ----

        public Reply Test(string route, Request r)
        {
            switch ((route ?? "").Trim('/').ToLowerInvariant())
            {
                // {"code":"ABC-123","itemId":"category_Space"}: a redeem code that grants one catalog item.
                case "redeemcodes":
                    var code = (r.Str("code") ?? "").Trim();
                    var itemId = r.Str("itemId");
                    if (code.Length == 0 || store.ItemById(itemId ?? "") == null) return Reply.Error("A code and a catalog item id are required");
                    store.RedeemCodes[code] = new RedeemCode { Code = code, ItemId = itemId };
                    return Reply.Ok("Redeem code added");
                // What the game handed in: support forms, prize claims, purchases, profiles.
                case "records":
                    return Reply.Ok("", new JObject
                    {
                        ["supportForms"] = store.SupportForms.DeepClone(),
                        ["claims"] = store.Claims.DeepClone(),
                        ["purchases"] = store.Purchases.DeepClone(),
                        ["profiles"] = JObject.FromObject(store.Profiles),
                    });
                default:
                    return new Reply { Code = 404, Body = Reply.Envelope("error", "Unknown test route " + route) };
            }
        }
    }
}
