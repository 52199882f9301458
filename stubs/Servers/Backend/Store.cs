// Stand-in for the game's REST backend: the state it keeps, in memory, loaded from the seed files beside the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Servers.Backend
{
    public class Question
    {
        public int Id;
        public int CategoryId;
        public JObject Json;
    }

    public class GoldenEntry
    {
        public Question Question;
        public JObject Prize;
        public string DiscountCode;
        public bool AdminApprovalRequired;
    }

    public class User
    {
        public int Id;
        public string Country;
        public int CountryId;
        public readonly List<string> OwnedItems = new List<string>();
        public readonly List<string> OwnedPackages = new List<string>();
        public bool SubscriptionActive;
        // Questions asked to this user, by category id, as the game's saves report them.
        public readonly Dictionary<int, HashSet<int>> Asked = new Dictionary<int, HashSet<int>>();
        public readonly HashSet<int> FinalAsked = new HashSet<int>();
        public readonly HashSet<int> GoldenAsked = new HashSet<int>();

        public HashSet<int> AskedIn(int categoryId)
        {
            if (!Asked.TryGetValue(categoryId, out var set))
            {
                set = new HashSet<int>();
                Asked[categoryId] = set;
            }
            return set;
        }
    }

    public class Child
    {
        public int Id;
        public int ParentId;
        public string FirstName;
        public string LastName;
        public int AgeId;
        public string ProfilePic = "";
        public bool AddExtraTime;
        public string Country;
        public int CountryId;
    }

    public class Team
    {
        public int Id;
        public int UserId;
        public string Name;
        public int LogoId;
        public List<int> Members = new List<int>();
        // Membership ids (user_team_childs[].id), one per member.
        public Dictionary<int, int> MembershipIds = new Dictionary<int, int>();
    }

    public class Game
    {
        public int Id;
        public int UserId;
        public int GameType; // 1 single players, 2 teams
        public int GameMode;
        public List<int> Players = new List<int>();
        public List<int> Categories = new List<int>();
        public string SessionToken;
        public bool Finished;
        public int Winner;
        // The latest per-player counts the game saved (they are totals for the game so far).
        public JArray Results = new JArray();
        public bool GoldenPlayed;
    }

    public class GoldenPlay
    {
        public string Token;
        public int UserId;
        public int GameId;
        public GoldenEntry Entry;
        public bool FruitMachineWin;
        public bool Validated;
        public bool Correct;
        public bool Claimed;
    }

    public class RedeemCode
    {
        public string Code;
        public string ItemId;
        public int UsedBy;
    }

    public class Store
    {
        public readonly object Gate = new object();

        public JArray Regions;
        public JArray Versions;
        public JObject Config;
        public JObject Catalog;
        public JArray Tags;
        public JArray Messages;
        public List<Question> Questions = new List<Question>();
        public List<Question> FinalQuestions = new List<Question>();
        public List<GoldenEntry> Golden = new List<GoldenEntry>();
        public string StorageDir;

        public readonly Dictionary<int, User> Users = new Dictionary<int, User>();
        public readonly Dictionary<int, Child> Children = new Dictionary<int, Child>();
        public readonly Dictionary<int, Team> Teams = new Dictionary<int, Team>();
        public readonly Dictionary<int, Game> Games = new Dictionary<int, Game>();
        public readonly Dictionary<string, GoldenPlay> GoldenPlays = new Dictionary<string, GoldenPlay>();
        public readonly Dictionary<string, RedeemCode> RedeemCodes = new Dictionary<string, RedeemCode>(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, JObject> Profiles = new Dictionary<string, JObject>();
        public readonly Dictionary<string, byte[]> Uploads = new Dictionary<string, byte[]>();
        public readonly JArray SupportForms = new JArray();
        public readonly JArray Claims = new JArray();
        public readonly JArray Purchases = new JArray();

        private int nextChildId = 101;
        private int nextTeamId = 201;
        private int nextMembershipId = 301;
        private int nextGameId = 1001;
        private int nextUploadId = 1;

        public static Store Load(string seedDir, string storageDir)
        {
            var store = new Store { StorageDir = storageDir };

            var regions = Read(seedDir, "regions.json");
            store.Regions = (JArray)regions["country"];
            store.Versions = (JArray)regions["version"] ?? new JArray();

            store.Config = Read(seedDir, "config.json");

            var catalog = Read(seedDir, "catalog.json");
            store.Tags = (JArray)catalog["tags"] ?? new JArray();
            catalog.Remove("tags");
            store.Catalog = catalog;

            var questions = Read(seedDir, "questions.json");
            store.Questions = ((JArray)questions["questions"]).Select(q => ToQuestion((JObject)q)).ToList();
            store.FinalQuestions = ((JArray)questions["finalRound"]).Select(q => ToQuestion((JObject)q)).ToList();
            foreach (JObject g in (JArray)questions["golden"])
            {
                store.Golden.Add(new GoldenEntry
                {
                    Question = ToQuestion((JObject)g["question"]),
                    Prize = (JObject)g["prize"],
                    DiscountCode = (string)g["discountCode"] ?? "",
                    AdminApprovalRequired = (bool?)g["adminApprovalRequired"] ?? false,
                });
            }

            store.Messages = (JArray)Read(seedDir, "messages.json")["messages"];
            return store;
        }

        private static JObject Read(string dir, string name) => JObject.Parse(File.ReadAllText(Path.Combine(dir, name)));

        private static Question ToQuestion(JObject json) => new Question
        {
            Id = (int)json["questionMasterId"],
            CategoryId = (int?)json["category_id"] ?? 0,
            Json = json,
        };

        // ---- users and their players ----

        // The licence server refuses every login, so a user exists from the first request that names its id.
        public User UserFor(int id)
        {
            if (!Users.TryGetValue(id, out var user))
            {
                user = new User { Id = id, Country = "UK", CountryId = 1 };
                Users[id] = user;
            }
            return user;
        }

        public Child AddChild(int parentId)
        {
            var child = new Child { Id = nextChildId++, ParentId = parentId };
            Children[child.Id] = child;
            return child;
        }

        public Team AddTeam(int userId)
        {
            var team = new Team { Id = nextTeamId++, UserId = userId };
            Teams[team.Id] = team;
            return team;
        }

        public void SetMembers(Team team, List<int> members)
        {
            team.Members = members;
            team.MembershipIds = members.ToDictionary(m => m, m => team.MembershipIds.TryGetValue(m, out var id) ? id : nextMembershipId++);
        }

        public Game AddGame()
        {
            var game = new Game { Id = nextGameId++, SessionToken = Guid.NewGuid().ToString("N") };
            Games[game.Id] = game;
            return game;
        }

        // Stores an uploaded picture and gives its path on the storage host.
        public string AddUpload(string folder, string extension, byte[] bytes)
        {
            var path = $"{folder}/{nextUploadId++}{extension}";
            Uploads[path] = bytes;
            return path;
        }

        // ---- catalog ----

        public IEnumerable<JObject> Items => ((JArray)Catalog["Items"]).Cast<JObject>();
        public IEnumerable<JObject> Packages => ((JArray)Catalog["package"] ?? new JArray()).Cast<JObject>();

        public JObject CategoryItem(int categoryId) =>
            Items.FirstOrDefault(i => (int?)i["data"]?["id"] == categoryId);

        public JObject ItemById(string itemId) =>
            Items.Concat(Packages).FirstOrDefault(i => string.Equals((string)i["Id"], itemId, StringComparison.OrdinalIgnoreCase));
    }
}
