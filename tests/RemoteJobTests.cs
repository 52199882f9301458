using System.Diagnostics;
using System.Text;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Host;
using Meldaren.Models;
using Meldaren.UI;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace Meldaren.Tests
{
    // Jobs across devices: the TV is this process's scene, hosting a room; the phone is a second process, the host
    // program (`Meldaren.Host.dll --device phone-…`) with the fixture's settings, driven by stdin taps and read by
    // its `--- screen ---` output.
    [Collection("Host")]
    public class RemoteJobTests
    {
        readonly ServersFixture servers;
        public RemoteJobTests(ServersFixture servers) => this.servers = servers;

        // The phone: a host process; Screen is the last screen it printed.
        sealed class Phone : IDisposable
        {
            readonly Process process;
            readonly object gate = new object();
            readonly StringBuilder output = new StringBuilder();
            string screen = "", building;
            public readonly string Device;

            public Phone(string dataFolder, string device = null)
            {
                Device = device ?? Devices.NewName("phone");
                // Its stored settings as a returning player has them: the first-game pop-up already seen.
                var folder = Path.Combine(dataFolder, Device);
                Directory.CreateDirectory(folder);
                if (device == null) File.WriteAllText(Path.Combine(folder, "PlayerPrefs.json"), "{\"FirstGame\":1}");

                var repo = AppContext.BaseDirectory;
                while (!File.Exists(Path.Combine(repo, "Meldaren.sln"))) repo = Path.GetDirectoryName(repo.TrimEnd(Path.DirectorySeparatorChar));
                var configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
                var dll = Path.Combine(repo, "host", "bin", configuration, "net10.0", "Meldaren.Host.dll");
                var start = new ProcessStartInfo("dotnet", $"\"{dll}\" --device {Device}")
                    { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
                process = Process.Start(start);
                process.OutputDataReceived += (_, e) => { if (e.Data != null) Line(e.Data); };
                process.ErrorDataReceived += (_, e) => { if (e.Data != null) lock (gate) output.AppendLine("[err] " + e.Data); };
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
            }

            // A screen is what follows "--- screen ---" (the views as lines "[View]", their texts indented; log lines
            // of later frames may follow) up to the next one.
            void Line(string line)
            {
                lock (gate)
                {
                    output.AppendLine(line.Length > 300 ? line.Substring(0, 300) + " …" : line);
                    if (line == "--- screen ---") building = "";
                    else if (building != null) building += line + "\n";
                    if (building != null) screen = building;
                }
            }

            public string Screen { get { lock (gate) return screen; } }

            public string Output { get { lock (gate) return output.ToString(); } }

            public bool Shows(string view) => Screen.Split('\n').Contains("[" + view + "]");

            public void Tap(string line)
            {
                process.StandardInput.WriteLine(line);
                process.StandardInput.Flush();
            }

            // Waits (running this process's player loop, so the TV goes on) until the phone shows the view.
            public void WaitFor(string view, float seconds = 60)
            {
                bool shown = PlayerLoop.RunUntil(() => Shows(view), seconds);
                Assert.True(shown,
                    $"the phone did not show {view}; its last screen:\n{Screen}\n--- its output (end) ---\n{Tail(Output, 8000)}");
            }

            static string Tail(string s, int n) => s.Length <= n ? s : s.Substring(s.Length - n);

            public void Dispose()
            {
                try { if (!process.HasExited) process.Kill(true); process.WaitForExit(10000); }
                catch (InvalidOperationException) { }
                process.Dispose();
            }
        }

        static void DisconnectThisProcess()
        {
            if (PhotonNetwork.IsConnected) PhotonNetwork.Disconnect();
            PlayerLoop.RunUntil(() => !PhotonNetwork.IsConnected, 10);
        }

        // The TV hosts a new game as the setup leaves it (two players, six categories) and SelectCategoriesView then
        // does: PlayGameView shown and the room created; the game is added on the server and put in the room.
        static Scene HostLobby(int userId)
        {
            DisconnectThisProcess();
            var tv = Devices.StartRegistered("tv", userId);
            Assert.True(PlayerLoop.RunUntil(tv.Get<PhotonModel>().IsConnected, 20));
            var setup = tv.Get<GameSetupModel>();
            setup.BeginGameSetup();
            setup.SetPlayersType(Players.Type.Individual);
            setup.OnPlayerSelected(new PlayerData { PlayerId = "21", FirstName = "Ann", DisplayName = "Ann", Age = AgeLevel.Age.ADULT, CharacterName = CharacterData.CharacterName.Einstein, ProfilePicturePath = "" });
            setup.OnPlayerSelected(new PlayerData { PlayerId = "22", FirstName = "Bo", DisplayName = "Bo", Age = AgeLevel.Age.TEEN, CharacterName = CharacterData.CharacterName.Carver, ProfilePicturePath = "" });
            bool verified = false;
            setup.VerifyPlayersCharacters(() => verified = true, alert => Assert.Fail(alert.MessageTerm));
            Assert.True(verified);
            setup.CompletePlayersGameSetup();
            var categories = tv.Get<CategoriesModel>().Categories.Values.SelectMany(list => list)
                .GroupBy(c => c.Id).Select(g => g.First()).Take(6).ToList();
            setup.CompleteCategoriesGameSetup(categories);

            tv.Show(tv.View("PlayGameView"), tv.View("HomeRegisteredView"));
            tv.Get<PhotonController>().CreateRoom("");
            var photon = tv.Get<PhotonModel>();
            var game = tv.Get<GameModel>();
            Assert.True(PlayerLoop.RunUntil(() => photon.IsRoomCreated && game.GameData?.GameId > 0 && photon.GetGameDataFromRoom()?.GameId > 0, 30),
                "the TV did not host:\n" + tv.Screen());
            return tv;
        }

        // The phone, from its first screen (registration refused), to the room of the code: the unregistered home's
        // join button, the code typed, join.
        static void JoinWithCode(Phone phone, string code)
        {
            phone.WaitFor("RegisterGameView");
            phone.Tap("RegisterGameView.ButtonCloseTapped");
            phone.WaitFor("HomeUnregisteredView");
            phone.Tap("HomeUnregisteredView.ButtonJoinGameTapped");
            phone.WaitFor("JoinGameOverlayView");
            phone.Tap("JoinGameOverlayView.inputField " + code);
            phone.Tap("JoinGameOverlayView.ButtonJoinTapped");
        }

        // The TV's lobby with the phone in it (J3 done).
        Phone JoinedPhone(Scene tv)
        {
            var photon = tv.Get<PhotonModel>();
            var phone = new Phone(servers.DataFolder);
            JoinWithCode(phone, photon.RoomName);
            phone.WaitFor("SelectRemotePlayerView");
            Assert.True(PlayerLoop.RunUntil(() => photon.PlayerCounter == 2, 20));
            return phone;
        }

        [Fact]
        public void J21_VoiceChatIsOfferedWhenAPhoneJoinsAndTheMicButtonTogglesIt()
        {
            Scene tv = null;
            Phone phone = null;
            try
            {
                tv = HostLobby(5403);
                var voice = tv.Get<VoiceModel>();
                var transmits = new List<bool>();
                voice.OnTransmitVoice += on => transmits.Add(on);
                var micButton = ((PlayGameView)tv.View("PlayGameView")).MicButton;
                Assert.False(micButton.gameObject.activeSelf);  // alone in the room: no voice chat

                phone = JoinedPhone(tv);
                var modal = tv.View("ModalView");
                Assert.True(PlayerLoop.RunUntil(() => modal.IsVisible, 10), tv.Screen());
                Assert.Contains("TURN_ON_MIC_ALERT_MESSAGE", tv.Screen());
                Assert.Null(tv.Tap("ModalView.ButtonTapped Yes"));
                Assert.True(PlayerLoop.RunUntil(() => voice.IsTransmittingAudio, 10));
                Assert.True(micButton.gameObject.activeSelf);
                Assert.True(voice.Recorder.RecordingEnabled);

                Assert.Null(tv.Tap("PlayGameView.MicButton"));
                Assert.False(voice.IsTransmittingAudio);
                Assert.False(voice.Recorder.RecordingEnabled);
                Assert.Null(tv.Tap("PlayGameView.MicButton"));
                Assert.True(voice.IsTransmittingAudio);
                Assert.Equal(new[] { true, false, true }, transmits);

                // Out of the room, the voice client goes too.
                tv.Get<PhotonController>().LeaveRoom();
                Assert.True(PlayerLoop.RunUntil(() => !voice.IsTransmittingAudio, 10));
            }
            finally
            {
                phone?.Dispose();
                DisconnectThisProcess();
                tv?.Destroy();
            }
        }

        // The game started from the lobby: the phone took the first player, the TV pressed play; both at SelectQuestionView.
        static void StartGame(Scene tv, Phone phone, int players = 1)
        {
            var photon = tv.Get<PhotonModel>();
            for (int i = 0; i < players; i++)
                phone.Tap("SelectRemotePlayerView.Players " + i);
            phone.Tap("SelectRemotePlayerView.ButtonContinueTapped");
            phone.WaitFor("ModalView");
            phone.Tap("ModalView.ButtonTapped Button No");
            phone.WaitFor("PlayGameView");
            Assert.True(PlayerLoop.RunUntil(() => photon.GetAllRemotePlayers().ContainsValue(phone.Device), 20));

            Assert.Null(tv.Tap("PlayGameView.ButtonPlayTapped"));
            var selectQuestion = tv.View("SelectQuestionView");
            Assert.True(PlayerLoop.RunUntil(() => selectQuestion.IsVisible, 60), "TV:\n" + tv.Screen() + "\nphone:\n" + phone.Screen);
            phone.WaitFor("SelectQuestionView");
        }

        [Fact]
        public void J20_APhoneThatDroppedOutRejoinsTheRoomAndComesBackToTheGame()
        {
            Scene tv = null;
            Phone phone = null;
            try
            {
                tv = HostLobby(5404);
                var photon = tv.Get<PhotonModel>();
                phone = JoinedPhone(tv);
                StartGame(tv, phone);
                var left = new List<int>();
                var entered = new List<int>();
                photon.OnPlayerRemoveRoom += id => left.Add(id);
                photon.OnPlayerEnterRoom += id => entered.Add(id);
                var mine = photon.GetAllRemotePlayers().Single(p => p.Value == phone.Device).Key;

                // The phone's app dies mid-game: the TV sees its player leave.
                var device = phone.Device;
                phone.Dispose();
                Assert.True(PlayerLoop.RunUntil(() => left.Contains(mine), 20));
                Assert.Equal(1, photon.PlayerCounter);

                // Started again, past the refused registration to the home screen: at the end of its opening animation
                // it finds the saved game and rejoins by itself, loads the game, joins the room and shows it where it is.
                phone = new Phone(servers.DataFolder, device);
                phone.WaitFor("RegisterGameView");
                phone.Tap("RegisterGameView.ButtonCloseTapped");
                phone.WaitFor("HomeUnregisteredView");
                phone.WaitFor("SelectQuestionView");
                Assert.True(PlayerLoop.RunUntil(() => entered.Contains(mine) && photon.PlayerCounter == 2, 20));
                Assert.Contains("CategoryName: History", phone.Screen);
                Assert.Equal(device, photon.GetAllRemotePlayers()[mine]);
                Assert.True(tv.View("SelectQuestionView").IsVisible);
            }
            finally
            {
                phone?.Dispose();
                DisconnectThisProcess();
                tv?.Destroy();
            }
        }

        // J14 as far as it goes here: the phone plays its players' turn through the host.
        [Fact]
        public void J14_ThePhonePlaysItsTurnAndTheHostAppliesItsChoice()
        {
            Scene tv = null;
            Phone phone = null;
            try
            {
                tv = HostLobby(5402);
                var photon = tv.Get<PhotonModel>();
                var game = tv.Get<GameController>();
                phone = JoinedPhone(tv);
                StartGame(tv, phone, players: 2);  // the phone plays both players: whoever starts, it is its turn
                Assert.Equal(new[] { phone.Device, phone.Device }, photon.GetAllRemotePlayers().Values);
                Assert.Equal(phone.Device, photon.RoomTurnPlayerId);
                Assert.False(game.IsBoardAssign());

                // The phone asks for a random question: first its board, the physical one, confirmed; the host gets
                // the choice and applies it to the player whose turn it is, on its own device.
                var boards = new List<Board.Type>();
                photon.SelectBoardTypeEvent += board => boards.Add(board);
                phone.Tap("SelectQuestionView.ButtonRandomQuestionTapped");
                phone.WaitFor("SelectBoardTypeView");
                phone.Tap("SelectBoardTypeView.physicalBoard");
                phone.Tap("SelectBoardTypeView.ButtonConfirmTapped");
                Assert.True(PlayerLoop.RunUntil(() => boards.Count > 0, 20));
                Assert.Equal(new[] { Board.Type.Physical }, boards);
                Assert.True(game.IsBoardAssign());
                Assert.Equal(Board.Type.Physical, game.GetPlayerSelectBoardType());
                Assert.True(tv.View("SelectQuestionView").IsVisible);
            }
            finally
            {
                phone?.Dispose();
                DisconnectThisProcess();
                tv?.Destroy();
            }
        }

        // Issue 9, "room exists": a host that dropped out restores its saved game while a phone keeps the room open.
        // Re-creating the saved code fails with 32766 (GameIdAlreadyExists); the next try joins the room instead,
        // and the device is its host again.
        [Fact]
        public void AHostRestoringItsGameFindsItsRoomTakenAndJoinsIt()
        {
            Scene tv = null;
            Phone phone = null;
            try
            {
                tv = HostLobby(5405);
                var photon = tv.Get<PhotonModel>();
                var code = photon.RoomName;
                phone = JoinedPhone(tv);

                PhotonNetwork.Disconnect();  // the TV's connection drops; the phone stays in the room
                Assert.True(PlayerLoop.RunUntil(() => !photon.IsConnected() && !PhotonNetwork.InRoom, 20));
                photon.Connect("");
                Assert.True(PlayerLoop.RunUntil(photon.IsConnected, 20));

                var failures = new List<int>();
                string joined = null;
                photon.OnCreateRoomFailedEvent += (returnCode, message) => failures.Add(returnCode);
                photon.OnJoinedRoomSuccessEvent += room => joined = room;
                var saved = new ReconnectData { State = "PlayGameView", SyncData = new SyncData { RoomName = code, HostPlayerId = photon.MyUserId } };
                var gameData = tv.Get<GameModel>().GameData;

                photon.ConnectAutoSaveGame(saved, gameData, null);
                Assert.True(PlayerLoop.RunUntil(() => failures.Count > 0, 20));
                Assert.Equal(new[] { (int)Photon.Realtime.ErrorCode.GameIdAlreadyExists }, failures);
                Assert.False(PhotonNetwork.InRoom);

                photon.ConnectAutoSaveGame(saved, gameData, null);
                Assert.True(PlayerLoop.RunUntil(() => joined != null, 20));
                Assert.Equal(code, joined);
                Assert.True(photon.IsHost);
                Assert.Equal(2, photon.PlayerCounter);
                Assert.Equal(gameData.GameId, photon.GetGameDataFromRoom().GameId);
            }
            finally
            {
                phone?.Dispose();
                DisconnectThisProcess();
                tv?.Destroy();
            }
        }

        [Fact]
        public void J3_APhoneJoinsTheTvsGameWithItsCode()
        {
            Scene tv = null;
            Phone phone = null;
            try
            {
                tv = HostLobby(5401);
                var photon = tv.Get<PhotonModel>();
                var entered = new List<int>();
                photon.OnPlayerEnterRoom += id => entered.Add(id);

                phone = new Phone(servers.DataFolder);
                JoinWithCode(phone, photon.RoomName.ToUpperInvariant());
                phone.WaitFor("SelectRemotePlayerView");

                Assert.True(PlayerLoop.RunUntil(() => photon.PlayerCounter == 2, 20));
                Assert.Contains(phone.Device, PhotonNetwork.PlayerListOthers.Select(p => p.UserId));
                Assert.Equal(new[] { phone.Device }, photon.OnlinePlayers);
                Assert.NotEmpty(entered);
                Assert.True(photon.IsHost);
                Assert.Contains("PlayerName: Ann", phone.Screen);
                Assert.Contains("PlayerName: Bo", phone.Screen);
                Assert.False(phone.Shows("ModalView"), phone.Screen);
            }
            finally
            {
                phone?.Dispose();
                DisconnectThisProcess();
                tv?.Destroy();
            }
        }
    }
}
