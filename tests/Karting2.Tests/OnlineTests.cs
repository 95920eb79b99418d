using System.Linq;
using Engine.Input;
using Engine.Input.API;
using Engine.Online;
using Engine.Online.API;
using Engine.Physics.API;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace Karting2.Tests
{
    public class OnlineTests : CGameTest
    {
        public OnlineTests()
        {
            // As in ChampionshipTests, the game has already started in trial mode by now, and the
            // online entries are disabled in the trial.
            Guide.IsTrialMode = false;
        }

        private static CSession Session
        {
            // Casts the current session to the concrete type so tests can add, remove and end;
            // with no session open this returns null.
            get { return (CSession)SessionManager.Session; }
        }

        private static int[] Codes(IPlayer player)
        {
            // Reads at most ten messages, stopping once none is waiting; reading takes them off
            // the player, so each call sees only what arrived since the last one.
            return Enumerable.Range(0, 10).TakeWhile(i => player.MessagesAvailable).Select(i => player.RetrieveMessage().Code).ToArray();
        }

        // Main menu: Multiplayer, then System Link.
        private string OpenSystemLink()
        {
            return Keys("down", "a", "down", "down", "a");
        }

        [Fact]
        public void XboxLiveNeedsAProfileAllowedToPlayOnline()
        {
            // The second multiplayer entry needs a profile allowed online; A closes the dialog,
            // and with the permission set, A opens an empty session list.
            Assert.Contains("[OnlinePlayNotAllowedDialog]", Keys("down", "a", "down", "a"));
            Keys("a");
            ((CController)ControllerManager.GetActiveController()).CanPlayOnline = true;
            string sessions = Layer(Keys("a"), "SessionsScreen");
            Assert.StartsWith("  Xbox Live sessions\n  No sessions found", sessions);
        }

        [Fact]
        public void SessionsScreenListsTheSessionsFoundAndChecksTheirVersion()
        {
            SessionManager.AddNetworkSession("Older", false, SessionManager.Version - 1);
            SessionManager.AddNetworkSession("Newer", false, SessionManager.Version + 1);
            // The session added with true is left out of this list, so 2 are found; the shown v0
            // and v2 put the current version at 1.
            SessionManager.AddNetworkSession("Live", true);
            string sessions = Layer(OpenSystemLink(), "SessionsScreen");
            Assert.Equal("  System Link sessions\n  2 sessions found\n  > Older             1/8    v0  waiting\n    Newer             1/8    v2  waiting\n"
                + "  [buttons/A]  A: join\n  [buttons/BXY]  B: back  X: host a session  Y: search again", sessions);

            // Joining a session of another version opens a dialog for each direction; A closes the
            // first and down moves to Newer.
            Assert.Contains("[OlderVersionDialog]", Keys("a"));
            Assert.Contains("[NewerVersionDialog]", Keys("a", "down", "a"));
            for (int i = 0; i < 4; ++i)
                SessionManager.AddNetworkSession("Host" + i, false);
            // A closes the dialog and Y searches again; five rows fit, Older, Newer and Host0 to
            // Host2, and the v line marks more below.
            sessions = Layer(Keys("a", "y"), "SessionsScreen");
            Assert.Contains("6 sessions found", sessions);
            Assert.Contains("    Host2", sessions);
            Assert.DoesNotContain("Host3", sessions);
            Assert.Contains("  v\n", sessions);

            for (int i = 0; i < 5; ++i)
            {
                // The 150 ms of frames after each down spaces the presses, ending on Host3 with
                // the list scrolled one row so Newer is on top.
                Keys("down");
                Play(150);
            }
            sessions = Layer(mGame.Screen, "SessionsScreen");
            Assert.Contains("  ^\n    Newer", sessions);
            Assert.Contains("  > Host3", sessions);
            Assert.Contains("[OnlineRaceGameMode]", Keys("a"));
            // After the join the session counts the host and the local player.
            Assert.Equal(2, SessionManager.Session.AllPlayersCount);
        }

        [Fact]
        public void HostSendsItsSetupChecksThePlayersAndRacesThemWithoutCollisions()
        {
            Keys("x");
            string setup = Layer(OpenSystemLink() + Keys("x"), "OnlineRaceSetupMenu");
            // X on the session list hosts, making the local player host with the setup spinners
            // enabled.
            Assert.True(Session.IsHost);
            Assert.Contains("Online race\n> Track: < Harbour >", setup);
            Assert.Contains("Players:\n  Player1  ready\n  A: select  B: leave the session", setup);
            // Five downs reach Start race, which will not start with only the host present.
            Assert.Contains("[NotEnoughPlayersDialog]", Keys("down", "down", "down", "down", "down", "a"));
            Keys("b");

            // A joining remote player receives codes 200 and 201, in that order.
            CPlayer remote = Session.AddPlayer("Remote", false);
            Assert.IsType<Engine.Games.Racing.CRemoteDriverProperties>(remote.CustomData);
            Assert.Equal(new[] { 200, 201 }, Codes(remote));
            remote.IsReady = false;
            // A remote player not ready shows as busy within 850 ms of frames and blocks the
            // start.
            Assert.Contains("  Remote  busy", Play(850));
            Assert.Contains("[PlayersNotReadyDialog]", Keys("a"));
            remote.IsReady = true;

            // Changing a spinner as host sends only code 200 to the remote player.
            Keys("b", "up", "up", "right");
            Assert.Equal(new[] { 200 }, Codes(remote));
            // Starting sends code 202, starts play and turns off collisions within group 1.
            string screen = Keys("down", "down", "a");
            Assert.Equal(new[] { 202 }, Codes(remote));
            Assert.True(Session.IsPlaying);
            Assert.False(Simulator.CollisionsEnabled(1, 1));
            Assert.Contains("[OnlineNotificationWindow]", screen);

            // A player joining mid-race is announced in the notification window.
            Session.AddPlayer("Late", false);
            Assert.Contains("  Late has joined the session", mGame.Screen);
            PlayUntil("[PodiumDialog]");
            // Both players appear in the results; A returns to the setup menu and the session
            // stops playing.
            string results = Layer(Keys("a"), "RaceResultsDialog");
            Assert.Contains("Player1", results);
            Assert.Contains("Remote", results);
            Assert.Contains("[OnlineRaceSetupMenu]", Keys("a"));
            Assert.False(Session.IsPlaying);

            // B asks before leaving; A leaves, closes the session and returns to the multiplayer
            // menu.
            Assert.Contains("[QuitSessionDialog]", Keys("b"));
            Assert.Equal(new[] { "[MultiplayerMenu]" }, Layers(Keys("a")));
            Assert.Null(SessionManager.Session);
        }

        [Fact]
        public void ClientFollowsTheHostsSetupAndStartAndBecomesTheHostWhenItLeaves()
        {
            CSession hosted = SessionManager.AddNetworkSession("Host", false);
            IPlayer host = hosted.GetPlayerByIndex(0);
            // Joining as client disables the spinners, hides Start race and sends code 201 to the
            // host.
            string setup = Layer(OpenSystemLink() + Keys("a"), "OnlineRaceSetupMenu");
            Assert.Contains("Track: < Harbour > (disabled)", setup);
            Assert.DoesNotContain("Start race", setup);
            Assert.Equal(new[] { 201 }, Codes(host));

            IPlayer me = Session.FirstLocalPlayer;
            // Messages sent to the local player are handled on the next frame, which each left key
            // provides; left itself changes nothing on the disabled spinners, and a bare code 200
            // leaves the track as it was.
            Session.SendMessageToPlayer(EMessageTarget.Local, new CMessage(200, true, true, false), me);
            Assert.Contains("Track: < Harbour > (disabled)", Keys("left"));
            CRaceSetupMessage raceSetup = new CRaceSetupMessage();
            // Spinner values are indices: track 1 shows Forest and laps 0 shows 1.
            raceSetup.TrackSpinnerValue = 1;
            raceSetup.LapsSpinnerValue = 0;
            Session.SendMessageToPlayer(EMessageTarget.Local, raceSetup, me);
            setup = Layer(Keys("left"), "OnlineRaceSetupMenu");
            Assert.Contains("Track: < Forest > (disabled)", setup);
            Assert.Contains("Laps: < 1 > (disabled)", setup);
            ((COnlineRaceSetupMenu)Engine.Gui.API.LayerManager.GetLayer("OnlineRaceSetupMenu")).SendRaceSetupMessage(null);
            Assert.Empty(Codes(host));

            // Code 202 from the host starts the one-lap race; in the pause menu, restarting is
            // disabled for a client.
            Session.SendMessageToPlayer(EMessageTarget.Local, new CMessage(202, true, true, false), me);
            string screen = Keys("left");
            Assert.Contains("Lap  1/1", Layer(screen, "DriverDisplay"));
            Assert.Contains("Restart (disabled)", Keys("start"));
            Keys("b");

            // When the host leaves, the local player becomes host, and after the race the setup
            // has Start race and an enabled track spinner still on Forest.
            Session.RemovePlayer(host);
            Assert.Contains("  You are the new host", mGame.Screen);
            Assert.Contains("Host has left the session", mGame.Screen);
            PlayUntil("[PodiumDialog]");
            setup = Layer(Keys("a", "a"), "OnlineRaceSetupMenu");
            Assert.Contains("  Start race", setup);
            Assert.Contains("> Track: < Forest >\n", setup);

            Session.End();
            // Ending the session leaves the multiplayer menu and a disconnected dialog in either
            // order, so the layers are sorted before comparing.
            Assert.Equal(new[] { "[MultiplayerMenu]", "[SessionDisconnectedDialog]" }, Layers(mGame.Screen).OrderBy(l => l).ToArray());
        }

        [Fact]
        public void AcceptedInvitationClosesEveryLayerAndJoinsTheInvitedSession()
        {
            Keys("a", "a");
            // Accepting an invitation closes whatever layers were open and joins the inviting
            // player's online session, with its setup menu over the race mode.
            SessionManager.AcceptInvitation("Friend");
            string screen = mGame.Screen;
            Assert.Equal(new[] { "[OnlineRaceGameMode]", "[OnlineRaceSetupMenu]" }, Layers(screen));
            Assert.Equal("Friend", Session.GetPlayerByIndex(0).Name);
            Assert.True(Session.IsXboxLive);
            Assert.Contains("X: invite friends", screen);
            // The invite hint is shown, yet X leaves the text screen unchanged.
            Assert.Equal(screen, Keys("x"));
        }
    }
}
