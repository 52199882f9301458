using Meldaren.Data;
using Meldaren.Host;
using Meldaren.Models;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Xunit;

namespace Meldaren.Tests
{
    // The game's own models against the stand-in backend and the Photon relay (ServersFixture): the failures the
    // callers branch on.
    [Collection("Host")]
    public class ServerAndPhotonTests
    {
        [Fact]
        public void ARefusedRequestReachesTheCallersErrorBranch()
        {
            var scene = Devices.StartRegistered("api", 5302);
            try
            {
                // An unknown region: GlobalConfigModel's failure callback with the server's message, the config left as it was.
                var config = GlobalConfigModel.GlobalConfig;
                bool configured = false;
                string configError = null;
                // The servers refuse region 9999. The wait ends on either callback, so a success
                // fails the next assert instead of timing out.
                scene.Get<GlobalConfigModel>().GetGlobalConfig(9999, () => configured = true, e => configError = e);
                Assert.True(PlayerLoop.RunUntil(() => configured || configError != null, 30));
                Assert.False(configured);
                Assert.Equal("Unknown region", configError);
                // Same, not Equal: the failure must leave the very same config object in place.
                Assert.Same(config, GlobalConfigModel.GlobalConfig);
            }
            finally { scene.Destroy(); }
        }

        // ---- PhotonModel ----

        // A device with its models initialised (PhotonModel.Init connects it as its own user to the relay).
        static Scene ConnectedDevice()
        {
            // PhotonNetwork is static, so any connection left by an earlier test is dropped first.
            // Otherwise IsConnected could be true before this device connects.
            Disconnect();
            var scene = Scene.Build(Devices.NewName("tv"));
            var initializer = scene.Get<ModelsInitializer>();
            initializer.InitializeModels();
            Assert.True(PlayerLoop.RunUntil(() => initializer.AllModelsInitialized, 30));
            // The method group is passed as the condition and polled on each loop pass.
            Assert.True(PlayerLoop.RunUntil(scene.Get<PhotonModel>().IsConnected, 20), "not connected to the relay");
            return scene;
        }

        static void Disconnect()
        {
            if (PhotonNetwork.IsConnected) PhotonNetwork.Disconnect();
            // The wait's result is not asserted, so teardown goes on even if the disconnect is
            // slow.
            PlayerLoop.RunUntil(() => !PhotonNetwork.IsConnected, 10);
        }

        [Fact]
        public void AJoinCodeTooShortIsRefusedOnTheDevice()
        {
            var scene = ConnectedDevice();
            try
            {
                // Connected, yet nothing goes to the relay: refused at once with the code the join views branch on (-1).
                var photon = scene.Get<PhotonModel>();
                (int code, string message) joinFailed = (0, null);
                photon.OnJoinedRoomFailedEvent += (code, message) => joinFailed = (code, message);
                // The code is padded and three characters long. No wait follows, so the refusal
                // must come within the call.
                photon.JoinRoom(" Ab3 ");
                Assert.Equal((-1, Constants.CHECK_GAME_CODE), joinFailed);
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
                // Handlers are attached before Disconnect so the cause and both failures are
                // caught.
                photon.OnServerDisconnected += c => cause = c;
                (int code, string message) joinFailed = (0, null), createFailed = (0, null);
                photon.OnJoinedRoomFailedEvent += (code, message) => joinFailed = (code, message);
                photon.OnCreateRoomFailedEvent += (code, message) => createFailed = (code, message);

                photon.Disconnect();
                Assert.True(PlayerLoop.RunUntil(() => cause != null, 20));
                Assert.Equal(DisconnectCause.DisconnectByClientLogic, cause);
                Assert.False(photon.IsConnected());

                // Each failure is checked right after its call, so both refusals must come
                // synchronously while disconnected. Create fails with Photon's own error code.
                photon.JoinRoom("abcdef");
                Assert.Equal(-1, joinFailed.code);
                photon.CreateRoom("");
                Assert.Equal(ErrorCode.OperationNotAllowedInCurrentState, createFailed.code);

                // A disconnect the device asked for is not followed by a reconnect.
                PlayerLoop.RunFor(6);
                // This is checked only after the loop has run on, so a reconnect would have had
                // time to show.
                Assert.False(PhotonNetwork.IsConnected);
            }
            finally { Disconnect(); scene.Destroy(); }
        }
    }
}
