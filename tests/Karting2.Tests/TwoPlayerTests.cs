/*
 * Exercises the two player path: controller 2 joining and leaving the lobby, the split screen race
 * setup, per player vehicle setup, and the return to the multiplayer menu. Keys prefixed with "2 "
 * are pressed on the second controller and all others on the first. Besides the screen text, the
 * tests check the active controllers, each profile's vehicle texture and the camera manager's
 * multiple camera flag.
 */
using Engine.Graphics.API;
using Engine.Input;
using Engine.Input.API;
using Xunit;

namespace Karting2.Tests
{
    public class TwoPlayerTests : CGameTest
    {
        [Fact]
        public void SecondPlayerJoinsSetsUpAKartAndRacesInSplitScreen()
        {
            string lobby = Layer(Keys("down", "a", "a"), "TwoPlayerLobbyScreen");
            Assert.Equal("  Two players\n  Player1\n  Player 2: A to join", lobby);
            // Player 1 cannot start until player 2 joins, so A leaves the lobby on screen.
            Assert.Equal(new[] { "[TwoPlayerLobbyScreen]" }, Layers(Keys("a")));
            Assert.Equal("  Two players\n  Player1  Player2\n  Player 1: A to start  Player 2: B to leave", Layer(Keys("2 a"), "TwoPlayerLobbyScreen"));
            Assert.Equal(lobby, Layer(Keys("2 b"), "TwoPlayerLobbyScreen"));
            // Leaving with B deactivates controller 2 again.
            Assert.Null(ControllerManager.GetActiveController(EControllerId.Controller2));

            string setup = Layer(Keys("2 a", "a"), "RaceSetupMenu");
            Assert.Contains("Split screen race", setup);
            Assert.DoesNotContain("Difficulty", setup);
            Assert.True(CameraManager.AllowMultipleCameras);

            string vehicles = Layer(Keys("down", "down", "down", "a"), "TwoPlayerVehicleSetupScreen");
            Assert.Contains("Player 1\n> Colour: < Red >", vehicles);
            Assert.Contains("Player 2\n  Colour: < Red >", vehicles);
            // The downs move the cursor to player 2's colour, so only player 2's texture index
            // changes to 1.
            Keys("down", "down", "down", "down", "right", "b");
            Assert.Equal(0, ControllerManager.GetProfileData<CProfileData>(0).VehicleTextureIndex);
            Assert.Equal(1, ControllerManager.GetProfileData<CProfileData>(1).VehicleTextureIndex);

            Keys("down", "a");
            PlayUntil("[PodiumDialog]");
            string results = Layer(Keys("a"), "RaceResultsDialog");
            Assert.Contains("1st  Player1  00:48.000", results);
            // Both players finish together, so player 2's gap is zero.
            Assert.Contains("2nd  Player2  +00:00.000", results);
        }

        [Fact]
        public void LeavingTurnsControllerTwoOffAndReturnsToTheMultiplayerMenu()
        {
            Keys("down", "a", "a", "2 a");
            // B from the lobby with player 2 joined returns to the multiplayer menu with one
            // controller left.
            Assert.Equal(new[] { "[MultiplayerMenu]" }, Layers(Keys("b")));
            Assert.Equal(1, ControllerManager.ActiveControllersCount);

            Keys("a", "2 a", "a");
            // Leaving from the split screen setup must also drop controller 2 and turn multiple
            // cameras off.
            Assert.Equal(new[] { "[MultiplayerMenu]" }, Layers(Keys("b")));
            Assert.Equal(1, ControllerManager.ActiveControllersCount);
            Assert.False(CameraManager.AllowMultipleCameras);
        }
    }
}
