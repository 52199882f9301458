using System.Text.RegularExpressions;
using Meldaren.Data;
using Meldaren.Host;
using Meldaren.Models;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Xunit;

namespace Meldaren.Tests
{
    // The game's own ApiModel against the stand-in backend, and its own PhotonModel against the Photon relay
    // (ServersFixture): the round trips and the failures the callers branch on.
    [Collection("Host")]
    public class ServerAndPhotonTests
    {
        static T Await<T>(Action<Action<T>, Action<string>> call, out string error) where T : class
        {
            T reply = null;
            string failed = null;
            call(r => reply = r, e => failed = e ?? "");
            Assert.True(PlayerLoop.RunUntil(() => reply != null || failed != null, 30), "no reply");
            error = failed;
            return reply;
        }

        [Fact]
        public void AGameGetsQuestionsAndOnceSavedTheyAreNotAskedAgain()
        {
            var scene = Devices.StartRegistered("api", 5301);
            try
            {
                var api = scene.Get<ApiModel>();
                const int userId = 5301;
                var categories = new List<int> { 1, 2, 3, 4, 5, 6 };
                ApiModel.AddGameResponse NewGame() => Await<ApiModel.AddGameResponse>((ok, fail) => api.AddGame(new ApiModel.AddGameRequest
                    { UserId = userId, GameType = 1, GameMode = 1, UserList = "11,12", CategoryList = categories }, ok, fail), out _);
                ApiModel.GetQuestionsResponse Questions(int gameId) => Await<ApiModel.GetQuestionsResponse>((ok, fail) => api.GetQuestions(
                    new ApiModel.GetQuestionsRequest { GameId = gameId, UserId = userId, CategoryId = "1", Region = "GB" }, ok, fail), out _);

                var game = NewGame();
                Assert.True(game.GameId > 0);
                Assert.False(string.IsNullOrEmpty(game.SessionToken));
                var first = Questions(game.GameId);
                Assert.True(first.Questions.Count >= 3);
                Assert.Equal("0", first.AskedQuestionslist);

                // The game saves the two questions it asked (as GameModel.SaveGameToServer does, end of game).
                var asked = first.Questions.Take(2).Select(q => q.QuestionMasterID).ToList();
                var saved = Await<ApiModel.SaveGameDetailsResponse>((ok, fail) => api.SaveGameDetails(new ApiModel.SaveGameDetailsRequest
                {
                    UserId = userId, GameId = game.GameId, Winner = 11,
                    Category = new() { new ApiModel.SaveGameDetailsRequest.CategoryData { CategoryId = 1, Questions = string.Join(",", asked) } },
                    FinalRound = new ApiModel.SaveGameDetailsRequest.FinalRoundData { Questions = "" },
                    CategoryAge = new(), Player = new(),
                }, ok, fail), out var saveError);
                Assert.Null(saveError);
                Assert.NotNull(saved);

                var next = NewGame();
                Assert.NotEqual(game.GameId, next.GameId);
                var second = Questions(next.GameId);
                Assert.Empty(second.Questions.Select(q => q.QuestionMasterID).Intersect(asked));
                Assert.Equal(first.Questions.Count - 2, second.Questions.Count);
                Assert.Equal(asked.OrderBy(x => x), second.AskedQuestionslist.Split(',').Select(int.Parse));
            }
            finally { scene.Destroy(); }
        }

        [Fact]
        public void RefusedRequestsReachTheCallersErrorBranch()
        {
            var scene = Devices.StartRegistered("api", 5302);
            try
            {
                // An unknown region: GlobalConfigModel's failure callback, the config left as it was.
                bool configured = false;
                string configError = null;
                scene.Get<GlobalConfigModel>().GetGlobalConfig(9999, () => configured = true, e => configError = e);
                Assert.True(PlayerLoop.RunUntil(() => configured || configError != null, 30));
                Assert.False(configured);
                Assert.Equal("Unknown region", configError);

                // Questions for a game the server never made, and a save of it: OnError with the server's message.
                var api = scene.Get<ApiModel>();
                Await<ApiModel.GetQuestionsResponse>((ok, fail) => api.GetQuestions(
                    new ApiModel.GetQuestionsRequest { GameId = 987654, UserId = 5302, CategoryId = "1" }, ok, fail), out var questionsError);
                Assert.Equal("Game not found", questionsError);
                Await<ApiModel.SaveGameDetailsResponse>((ok, fail) => api.SaveGameDetails(
                    new ApiModel.SaveGameDetailsRequest { UserId = 5302, GameId = 987654 }, ok, fail), out var saveError);
                Assert.Equal("Game not found", saveError);
            }
            finally { scene.Destroy(); }
        }

        // ---- PhotonModel ----

        // A device with its models initialised (PhotonModel.Init connects it as its own user to the relay).
        static Scene ConnectedDevice()
        {
            Disconnect();
            var scene = Scene.Build(Devices.NewName("tv"));
            var initializer = scene.Get<ModelsInitializer>();
            initializer.InitializeModels();
            Assert.True(PlayerLoop.RunUntil(() => initializer.AllModelsInitialized, 30));
            Assert.True(PlayerLoop.RunUntil(scene.Get<PhotonModel>().IsConnected, 20), "not connected to the relay");
            return scene;
        }

        static void Disconnect()
        {
            if (PhotonNetwork.IsConnected) PhotonNetwork.Disconnect();
            PlayerLoop.RunUntil(() => !PhotonNetwork.IsConnected, 10);
        }

        [Fact]
        public void JoinCodesAreSixCharactersAndOnlyAnOpenRoomCanBeJoined()
        {
            var scene = ConnectedDevice();
            try
            {
                var photon = scene.Get<PhotonModel>();
                (int code, string message) joinFailed = (0, null);
                photon.OnJoinedRoomFailedEvent += (code, message) => joinFailed = (code, message);
                string created = null, hostState = null, host = null;
                photon.OnCreatedRoomSuccessEvent += (state, room, hostId) => (hostState, created, host) = (state, room, hostId);

                // A host's new room: a six-character code without look-alikes, this device the host.
                photon.CreateRoom("");
                Assert.True(PlayerLoop.RunUntil(() => created != null, 20));
                Assert.Matches(new Regex("^[a-hjkmnp-z2-9]{6}$"), created);
                Assert.Equal("WaitingForPlayers", hostState);
                Assert.Equal(photon.MyUserId, host);
                Assert.True(photon.IsHost && photon.IsRoomCreated);
                photon.LeaveRoom();
                Assert.True(PlayerLoop.RunUntil(() => !PhotonNetwork.InRoom && photon.IsConnected(), 20));

                // Too short: refused on the device with the code the join views branch on (-1).
                photon.JoinRoom(" Ab3 ");
                Assert.Equal((-1, Constants.CHECK_GAME_CODE), joinFailed);

                // A well-formed code of no room (the host left its room, so it is gone): the relay says so.
                joinFailed = (0, null);
                photon.JoinRoom(created.ToUpperInvariant());
                Assert.True(PlayerLoop.RunUntil(() => joinFailed.code != 0, 20));
                Assert.Equal(ErrorCode.GameDoesNotExist, joinFailed.code);
                Assert.False(PhotonNetwork.InRoom);
            }
            finally { Disconnect(); scene.Destroy(); }
        }

        [Fact]
        public void DisconnectedTheDeviceIsToldAndCannotCreateOrJoin()
        {
            var scene = ConnectedDevice();
            try
            {
                var photon = scene.Get<PhotonModel>();
                DisconnectCause? cause = null;
                photon.OnServerDisconnected += c => cause = c;
                (int code, string message) joinFailed = (0, null), createFailed = (0, null);
                photon.OnJoinedRoomFailedEvent += (code, message) => joinFailed = (code, message);
                photon.OnCreateRoomFailedEvent += (code, message) => createFailed = (code, message);

                photon.Disconnect();
                Assert.True(PlayerLoop.RunUntil(() => cause != null, 20));
                Assert.Equal(DisconnectCause.DisconnectByClientLogic, cause);
                Assert.False(photon.IsConnected());

                photon.JoinRoom("abcdef");
                Assert.Equal(-1, joinFailed.code);
                photon.CreateRoom("");
                Assert.Equal(ErrorCode.OperationNotAllowedInCurrentState, createFailed.code);

                // A disconnect the device asked for is not followed by a reconnect.
                PlayerLoop.RunFor(6);
                Assert.False(PhotonNetwork.IsConnected);
            }
            finally { Disconnect(); scene.Destroy(); }
        }
    }
}
