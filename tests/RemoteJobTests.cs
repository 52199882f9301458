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
using static Meldaren.Tests.Devices;

namespace Meldaren.Tests
{
    // Jobs across devices: the TV is this process's scene, hosting a room; the phone is a second process, the host
    // program (`Meldaren.Host.dll --device phone-…`) with the fixture's settings, driven by stdin taps and read by
    // its `--- screen ---` output.
    [Collection("Host")]
    public class RemoteJobTests
    {
        /// <summary>
        /// The collection's shared servers; their data folder is handed to each phone.
        /// </summary>
        readonly ServersFixture servers;
        public RemoteJobTests(ServersFixture servers) => this.servers = servers;

        // The phone: a host process; Screen is the last screen it printed.
        sealed class Phone : IDisposable
        {
            readonly Process process;
            readonly object gate = new object();
            readonly StringBuilder output = new StringBuilder();
            /// <summary>
            /// building is null until the first "--- screen ---" line, so screen stays "" until
            /// then.
            /// </summary>
            string screen = "", building;
            public readonly string Device;

            public Phone(string dataFolder, string device = null)
            {
                // A name can be passed in so that a restarted phone is the same device, with the
                // same saved game.
                Device = device ?? Devices.NewName("phone");
                var repo = AppContext.BaseDirectory;
                while (!File.Exists(Path.Combine(repo, "Meldaren.sln"))) repo = Path.GetDirectoryName(repo.TrimEnd(Path.DirectorySeparatorChar));
                // This is the parent of the test's own output folder. For example,
                // ".../bin/Debug/net10.0/" gives "Debug", so the host built in the same
                // configuration is started.
                var configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
                var dll = Path.Combine(repo, "host", "bin", configuration, "net10.0", "Meldaren.Host.dll");
                // The path is quoted so that a repository path with spaces still reaches dotnet as
                // one argument.
                var start = new ProcessStartInfo("dotnet", $"\"{dll}\" --device {Device}")
                    { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
                process = Process.Start(start);
                // A null Data marks the end of the stream and is skipped. The handlers are
                // attached before the reads begin, so no line is lost.
                process.OutputDataReceived += (_, e) => { if (e.Data != null) Line(e.Data); };
                process.ErrorDataReceived += (_, e) => { if (e.Data != null) lock (gate) output.AppendLine("[err] " + e.Data); };
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
            }

            // A screen is what follows "--- screen ---" (the views as lines "[View]", their texts indented; log lines
            // of later frames may follow) up to the next one.
            void Line(string line)
            {
                // Output events arrive on other threads while the test thread reads Screen and
                // Output, so every access goes through gate.
                lock (gate)
                {
                    // Only the kept log is cut to 300 characters; screen lines are stored whole
                    // below.
                    output.AppendLine(line.Length > 300 ? line.Substring(0, 300) + " …" : line);
                    if (line == "--- screen ---") building = "";
                    else if (building != null) building += line + "\n";
                    // Screen is updated after every line, so it can hold a screen that is still
                    // being printed. A new marker restarts it empty.
                    if (building != null) screen = building;
                }
            }

            public string Screen { get { lock (gate) return screen; } }

            public string Output { get { lock (gate) return output.ToString(); } }

            /// <summary>
            /// Only a whole "[View]" line counts. A text that merely mentions the view's name does
            /// not.
            /// </summary>
            public bool Shows(string view) => Screen.Split('\n').Contains("[" + view + "]");

            public void Tap(string line)
            {
                process.StandardInput.WriteLine(line);
                // Flushed so the phone reads the tap now and not when the buffer fills.
                process.StandardInput.Flush();
            }

            // Waits (running this process's player loop, so the TV goes on) until the phone shows the view.
            public void WaitFor(string view, float seconds = 60)
            {
                // This process's player loop keeps running while waiting, so the TV goes on
                // serving the room the phone talks to.
                bool shown = PlayerLoop.RunUntil(() => Shows(view), seconds);
                Assert.True(shown,
                    $"the phone did not show {view}; its last screen:\n{Screen}\n--- its output (end) ---\n{Tail(Output, 8000)}");
            }

            static string Tail(string s, int n) => s.Length <= n ? s : s.Substring(s.Length - n);

            public void Dispose()
            {
                // Kill(true) ends the whole process tree. The InvalidOperationException is ignored
                // so that process.Dispose still runs.
                try { if (!process.HasExited) process.Kill(true); process.WaitForExit(10000); }
                catch (InvalidOperationException) { }
                process.Dispose();
            }
        }

        static void DisconnectThisProcess()
        {
            if (PhotonNetwork.IsConnected) PhotonNetwork.Disconnect();
            // The wait lets the next test start from a disconnected PhotonNetwork; on timeout it
            // goes on without failing.
            PlayerLoop.RunUntil(() => !PhotonNetwork.IsConnected, 10);
        }

        // The phone, from its first screen (registration refused), to the room of the code: the unregistered home's
        // join button, the code typed, the user agreement accepted (unless not agreed), join.
        static void JoinWithCode(Phone phone, string code, bool agreed = true)
        {
            phone.WaitFor("RegisterGameView");
            phone.Tap("RegisterGameView.ButtonCloseTapped");
            phone.WaitFor("HomeUnregisteredView");
            phone.Tap("HomeUnregisteredView.ButtonJoinGameTapped");
            // Whichever of the two comes first, with no assertion here; the WaitFor below fails if
            // the overlay never shows.
            PlayerLoop.RunUntil(() => phone.Shows("FirstGameInfoPopupView") || phone.Shows("UnregisteredJoinGameOverlayView"), 10);
            if (phone.Shows("FirstGameInfoPopupView")) phone.Tap("FirstGameInfoPopupView.ButtonJustPlayTapped");  // a first game
            phone.WaitFor("UnregisteredJoinGameOverlayView");
            phone.Tap("UnregisteredJoinGameOverlayView.inputField " + code);
            // Without the toggle the join is sent with the agreement unticked.
            if (agreed) phone.Tap("UnregisteredJoinGameOverlayView.userAgreementToggle");
            phone.Tap("UnregisteredJoinGameOverlayView.ButtonJoinTapped");
        }

        // The TV's lobby with the phone in it (J3 done).
        Phone JoinedPhone(Scene tv)
        {
            var photon = tv.Get<PhotonModel>();
            var phone = new Phone(servers.DataFolder);
            JoinWithCode(phone, photon.RoomName);
            phone.WaitFor("SelectRemotePlayerView");
            // A count of 2 is the TV and the phone.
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
                tv = Lobby();
                var voice = tv.Get<VoiceModel>();
                var transmits = new List<bool>();
                voice.OnTransmitVoice += on => transmits.Add(on);
                var micButton = ((PlayGameView)tv.View("PlayGameView")).MicButton;
                // Checked before any phone joins, so its later showing is due to the join.
                Assert.False(micButton.gameObject.activeSelf);  // alone in the room: no voice chat

                phone = JoinedPhone(tv);
                var modal = tv.View("ModalView");
                Assert.True(PlayerLoop.RunUntil(() => modal.IsVisible, 10), tv.Screen());
                Assert.Contains("TURN_ON_MIC_ALERT_MESSAGE", tv.Screen());
                // Accepting the offer turns transmission on, which is the first true in transmits.
                Tap(tv, "ModalView.ButtonTapped Yes");
                Assert.True(PlayerLoop.RunUntil(() => voice.IsTransmittingAudio, 10));
                Assert.True(micButton.gameObject.activeSelf);
                Assert.True(voice.Recorder.RecordingEnabled);

                Tap(tv, "PlayGameView.MicButton");
                Assert.False(voice.IsTransmittingAudio);
                Assert.False(voice.Recorder.RecordingEnabled);
                Tap(tv, "PlayGameView.MicButton");
                Assert.True(voice.IsTransmittingAudio);
                // One entry per change: on from the alert, then off and on again from the two taps
                // on the mic button.
                Assert.Equal(new[] { true, false, true }, transmits);

            }
            finally { End(tv, phone); }
        }

        // The game started from the lobby: the phone took the first player(s) (the TV's mic offer declined), the TV
        // pressed play; both at SelectQuestionView.
        static void StartGame(Scene tv, Phone phone, int players = 1)
        {
            var photon = tv.Get<PhotonModel>();
            for (int i = 0; i < players; i++)
                phone.Tap("SelectRemotePlayerView.Players " + i);
            phone.Tap("SelectRemotePlayerView.ButtonContinueTapped");
            phone.WaitFor("ModalView");
            phone.Tap("ModalView.ButtonTapped Button No");
            phone.WaitFor("PlayGameView");
            // The remote players map player ids to device names. This waits until the TV has one
            // mapped to the phone.
            Assert.True(PlayerLoop.RunUntil(() => photon.GetAllRemotePlayers().ContainsValue(phone.Device), 20));
            // The TV's mic offer may not be up; it is declined only if it is shown.
            if (tv.View("ModalView").IsVisible) Tap(tv, "ModalView.ButtonTapped Button No");

            Tap(tv, "PlayGameView.ButtonPlayTapped");
            Until(tv, () => tv.View("SelectQuestionView").IsVisible, "TV's first turn; phone:\n" + phone.Screen, 60);
            phone.WaitFor("SelectQuestionView");
        }

        // Devices.End for both: the phone's process, then this process's TV.
        static void End(Scene tv, Phone phone)
        {
            // The phone goes first, then the TV, then the Photon connection. Each step is skipped
            // when its part was never made.
            phone?.Dispose();
            if (tv != null) Devices.End(tv);
            DisconnectThisProcess();
        }

        [Fact]
        public void J20_APhoneThatDroppedOutRejoinsTheRoomAndComesBackToTheGame()
        {
            Scene tv = null;
            Phone phone = null;
            try
            {
                tv = Lobby();
                var photon = tv.Get<PhotonModel>();
                phone = JoinedPhone(tv);
                StartGame(tv, phone);
                var left = new List<int>();
                var entered = new List<int>();
                photon.OnPlayerRemoveRoom += id => left.Add(id);
                photon.OnPlayerEnterRoom += id => entered.Add(id);
                // The id of the player the phone holds; Single fails unless exactly one player
                // maps to the phone.
                var mine = photon.GetAllRemotePlayers().Single(p => p.Value == phone.Device).Key;

                // The phone's app dies mid-game: the TV sees its player leave.
                var device = phone.Device;
                phone.Dispose();
                Assert.True(PlayerLoop.RunUntil(() => left.Contains(mine), 20));
                // Only the TV is left in the room.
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
                Assert.False(phone.Shows("ModalView"), phone.Screen);
                // The same player id maps back to the same device, so the rejoin took the player
                // it had before.
                Assert.Equal(device, photon.GetAllRemotePlayers()[mine]);
                Assert.True(tv.View("SelectQuestionView").IsVisible);
            }
            finally { End(tv, phone); }
        }

        // J14: the phone holds one player. A tap out of its turn gets NotYourTurnView; in its turn it answers in
        // controller view, the TV shows the result and moves the turn.
        [Fact]
        public void J14_ThePhonePlaysItsTurnInControllerViewAndNotOutOfIt()
        {
            Scene tv = null;
            Phone phone = null;
            try
            {
                tv = Lobby();
                var photon = tv.Get<PhotonModel>();
                var game = tv.Get<GameModel>();
                phone = JoinedPhone(tv);
                StartGame(tv, phone);
                var mine = photon.GetAllRemotePlayers().Single(p => p.Value == phone.Device).Key;

                void NotYourTurn()
                {
                    // The turn is remembered, and RunFor(2) gives the refused tap time to move it
                    // if it wrongly could.
                    var turn = game.GameData.CurrentPlayer.UserId;
                    phone.Tap("SelectQuestionView.CategoryButtons 0");
                    phone.WaitFor("NotYourTurnView", 10);
                    PlayerLoop.RunFor(2);
                    Assert.Equal(turn, game.GameData.CurrentPlayer.UserId);
                    Assert.True(tv.View("SelectQuestionView").IsVisible);
                }

                // Which player goes first varies, so the phone's turn may have to wait for the
                // TV's player.
                if (game.GameData.CurrentPlayer.UserId != mine)  // the TV's player first: the phone's tap is refused, then the TV plays
                {
                    NotYourTurn();
                    GameJobTests.Answer(tv, GameJobTests.Question(tv, 2), right: false);
                    Tap(tv, "QuestionResultOverlayView.ButtonNextTapped");
                    Until(tv, () => tv.View("SelectQuestionView").IsVisible && game.GameData.CurrentPlayer.UserId == mine, "the phone's turn");
                    phone.WaitFor("SelectQuestionView");
                }

                phone.Tap("SelectQuestionView.CategoryButtons 1");
                phone.WaitFor("SelectBoardTypeView");
                phone.Tap("SelectBoardTypeView.physicalBoard");
                phone.Tap("SelectBoardTypeView.ButtonConfirmTapped");
                phone.WaitFor("QuestionView");
                Assert.True(PlayerLoop.RunUntil(() => !phone.Shows("QuestionIntroView"), 30), phone.Screen);
                PlayerLoop.RunFor(4);
                phone.Tap("QuestionView.ButtonControllerViewSwitchedTapped");
                phone.WaitFor("ControllerView");
                PlayerLoop.RunFor(3);
                // A wrong answer's index: 1 when the right answer is A (index 0), otherwise 0. For
                // example, a right answer of C taps 0, which is A.
                var wrong = "ABCD".IndexOf(game.GameData.CurrentQuestion.CorrectAnswer) == 0 ? 1 : 0;
                phone.Tap("ControllerView.answerButtons " + wrong);
                Shown(tv, "QuestionResultOverlayView");
                Assert.Contains("WRONG_ANSWER", tv.Screen());
                Tap(tv, "QuestionResultOverlayView.ButtonNextTapped");
                var leaderboard = tv.View("LeaderboardView");  // the phone's player last in the round: its ranking first
                Until(tv, () => tv.View("SelectQuestionView").IsVisible || leaderboard.IsVisible, "the turn ended");
                // The leaderboard is shown only when the round has ended; it is continued past so
                // the next turn starts.
                if (leaderboard.IsVisible) Tap(tv, "LeaderboardView.ButtonContinueTapped");
                Until(tv, () => tv.View("SelectQuestionView").IsVisible && game.GameData.CurrentPlayer.UserId != mine, "the turn moved on");
                phone.WaitFor("SelectQuestionView");
                NotYourTurn();
            }
            finally { End(tv, phone); }
        }

        // J20 for the host: the TV's app dies mid-game while the phone keeps the room; started again (the same device
        // and user), its home finds the saved game and rejoins the room by itself, back where the game is; the phone's
        // wait for the host ends and it plays on.
        [Fact]
        public void J20_TheTvStartedAgainRestoresTheGameAndThePhonePlaysOn()
        {
            Scene tv = null;
            Phone phone = null;
            try
            {
                tv = Lobby();
                // The device id and user are kept, so the restarted TV is the same device and user
                // and finds its saved game.
                var device = tv.Get<PhotonModel>().MyUserId;
                var user = tv.Get<GameRegistrationModel>().UserId;
                phone = JoinedPhone(tv);
                // With both players on the phone, every turn is the phone's, so the game can go on
                // from it alone.
                StartGame(tv, phone, players: 2);  // the phone plays both players
                var gameId = tv.Get<GameModel>().GameData.GameId;

                // The scene is destroyed and then Photon is disconnected, so the room sees the
                // host leave while the phone keeps it.
                tv.Destroy();
                DisconnectThisProcess();
                phone.WaitFor("ModalView");  // the host left: wait for it

                tv = StartRegistered("tv", user, device);
                Until(tv, () => tv.View("SelectQuestionView").IsVisible, "the TV back in its game; phone:\n" + phone.Screen, 60);
                var photon = tv.Get<PhotonModel>();
                // The restarted TV is host again.
                Assert.True(photon.IsHost);
                Assert.Equal(gameId, tv.Get<GameModel>().GameData.GameId);
                Assert.True(PlayerLoop.RunUntil(() => !phone.Shows("ModalView") && phone.Shows("SelectQuestionView"), 30), phone.Screen);

                phone.Tap("SelectQuestionView.CategoryButtons 1");  // its turn: the game goes on from the phone
                phone.WaitFor("SelectBoardTypeView");
                phone.Tap("SelectBoardTypeView.physicalBoard");
                phone.Tap("SelectBoardTypeView.ButtonConfirmTapped");
                Until(tv, () => tv.View("QuestionView").IsVisible, "the phone's question on the TV", 60);
            }
            finally { End(tv, phone); }
        }

        [Fact]
        public void J3_APhoneJoinsTheTvsGameWithItsCode()
        {
            Scene tv = null;
            Phone phone = null;
            try
            {
                tv = Lobby();
                var photon = tv.Get<PhotonModel>();
                var entered = new List<int>();
                photon.OnPlayerEnterRoom += id => entered.Add(id);

                phone = new Phone(servers.DataFolder);
                // The code is sent upper-cased. The same code later joins, so the room code is
                // taken in either case.
                JoinWithCode(phone, photon.RoomName.ToUpperInvariant(), agreed: false);
                Assert.True(PlayerLoop.RunUntil(() => phone.Screen.Contains("errorHint: "), 10), phone.Screen);  // refused: its hint
                // Gives a wrongly let-in phone 3 seconds to show up in the count, without failing
                // on timeout; the next line checks that it did not.
                PlayerLoop.RunUntil(() => photon.PlayerCounter > 1, 3);
                Assert.Equal(1, photon.PlayerCounter);
                // The agreement's link opens it over the overlay, its PDF loaded; the sentence's other words tick the box.
                phone.Tap("UnregisteredJoinGameOverlayView.linkOpener User Agreement");
                phone.WaitFor("UserAgreementOverlay");
                // The phone's log line "Load completed = " shows that the agreement's PDF was
                // loaded.
                Assert.True(PlayerLoop.RunUntil(() => phone.Output.Contains("Load completed = "), 10), phone.Output);
                phone.Tap("UserAgreementOverlay.ButtonCloseTapped");
                Assert.True(PlayerLoop.RunUntil(() => !phone.Shows("UserAgreementOverlay"), 10), phone.Screen);
                Assert.True(phone.Shows("UnregisteredJoinGameOverlayView"), phone.Screen);
                phone.Tap("UnregisteredJoinGameOverlayView.linkOpener I have read");
                phone.Tap("UnregisteredJoinGameOverlayView.ButtonJoinTapped");
                phone.WaitFor("SelectRemotePlayerView");

                Assert.True(PlayerLoop.RunUntil(() => photon.PlayerCounter == 2, 20));
                Assert.Contains(phone.Device, PhotonNetwork.PlayerListOthers.Select(p => p.UserId));
                // OnlinePlayers lists only the phone, not the TV itself.
                Assert.Equal(new[] { phone.Device }, photon.OnlinePlayers);
                Assert.NotEmpty(entered);
                Assert.True(photon.IsHost);
                Assert.Contains("PlayerName: Bea", phone.Screen);
                Assert.Contains("PlayerName: Carl", phone.Screen);
                Assert.False(phone.Shows("ModalView"), phone.Screen);
            }
            finally { End(tv, phone); }
        }
    }
}
