/*
 * Checks the main menu and its submenus through keys and frames, the run loop fed from console
 * input, the program's exception screen, trial-mode locks and options kept across a restart.
 * RunWithInput lets a test feed Run or the entry point a script of lines and read what was
 * printed, restoring the console output afterwards so later output reaches the test runner.
 */
using System;
using System.IO;
using Engine.Content.API;
using Engine.Games.API;
using Engine.Input;
using Engine.Input.API;
using Engine.Physics.API;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace Karting2.Tests
{
    public class MenuTests : CGameTest
    {
        /// <summary>
        /// The captured text is returned only if run returns; if it throws, the console output is
        /// restored and the exception passes on to the test.
        /// </summary>
        private static string RunWithInput(Action run, string input)
        {
            TextWriter stdout = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetIn(new StringReader(input));
            Console.SetOut(output);
            try
            {
                run();
            }
            finally
            {
                Console.SetOut(stdout);
            }
            return output.ToString();
        }

        [Fact]
        public void StartShowsTheMainMenuAndQuitOrTheEndOfInputEndsIt()
        {
            Assert.Equal(new[] { "[MainMenu]" }, Layers(mGame.Screen));
            Assert.Contains("> Single player", mGame.Screen);

            // Run stops at quit, so the last down is never applied: focus ends on Multiplayer and
            // Options is never printed.
            string output = RunWithInput(mGame.Run, "down\nquit\ndown\n");
            Assert.Contains("> Multiplayer", output);
            Assert.DoesNotContain("> Options", output);

            // The second run starts where the first left focus, on Multiplayer, so one down
            // reaches Options and the end of input then ends the run.
            output = RunWithInput(mGame.Run, "down\n");
            Assert.Contains("> Options", output);
        }

        [Fact]
        public void ExceptionScreenShowsTheMessageAfterResettingThePhysics()
        {
            string content = ContentManager.RootDirectory;
            // A new empty folder as content root makes loading GameParams.xml fail; collisions
            // within group 1 are turned off first so the assertion below can show the exception
            // path reset the physics.
            ContentManager.RootDirectory = Directory.CreateDirectory(mSaveFolder).FullName;
            Simulator.EnableCollisions(1, 1, false);
            try
            {
                // The entry point gets an empty argument array; its output must start with the
                // exception layer and name the missing file.
                string output = RunWithInput(() => typeof(CMainMenu).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] }), "a\n");
                Assert.StartsWith("[Exception]", output);
                Assert.Contains("GameParams.xml", output);
                Assert.True(Simulator.CollisionsEnabled(1, 1));
            }
            finally
            {
                // Restoring the root lets later tests load the real data.
                ContentManager.RootDirectory = content;
            }
        }

        [Fact]
        public void UnlockNeedsAProfileThatCanPurchaseAndHidesOnceTheTrialEnds()
        {
            // Four downs reach the unlock entry; in trial mode, with a profile that may not
            // purchase, A opens a dialog instead, and the next A closes it.
            Assert.Contains("[PurchaseNotAllowedDialog]", Keys("down", "down", "down", "down", "a"));
            Keys("a");

            ((CController)ControllerManager.GetActiveController()).CanPurchase = true;
            // Once the profile may purchase, A leaves only the main menu, and the unlock entry
            // stays focused after a second of frames.
            string screen = Keys("a");
            Assert.Equal(new[] { "[MainMenu]" }, Layers(screen));
            Assert.Contains("> Unlock the full game", Play(1000));

            // Ending the trial removes the entry within 550 ms of frames, moves focus to Single
            // player and opens the confirmation dialog.
            Guide.IsTrialMode = false;
            screen = Play(550);
            Assert.DoesNotContain("Unlock", screen);
            Assert.Contains("> Single player", screen);
            Assert.Contains("[PurchaseConfirmationDialog]", screen);
        }

        [Fact]
        public void SinglePlayerMenuShowsTheFocusedHelpAndLocksTheChampionshipInTheTrial()
        {
            string menu = Layer(Keys("a"), "SinglePlayerMenu");
            Assert.Contains("> Single race", menu);
            // Help text follows the focus: only the focused entry's line is shown.
            Assert.Contains("Race seven computer drivers", menu);
            Assert.DoesNotContain("against the clock", menu);
            Assert.Contains("New championship (disabled)", menu);
            Assert.Contains("Resume championship (disabled)", menu);
            Assert.DoesNotContain("full version", menu);

            menu = Layer(Keys("down"), "SinglePlayerMenu");
            Assert.Contains("against the clock", menu);
            Assert.DoesNotContain("Race seven computer drivers", menu);

            // A on a disabled entry shows the full-version note, which moving the focus away
            // clears.
            menu = Layer(Keys("down", "a"), "SinglePlayerMenu");
            Assert.Contains("> New championship (disabled)", menu);
            Assert.Contains("Available in the full version.", menu);
            Assert.DoesNotContain("Available in the full version.", Layer(Keys("up"), "SinglePlayerMenu"));

            Assert.Equal(new[] { "[MainMenu]" }, Layers(Keys("b")));
        }

        [Fact]
        public void MultiplayerMenuLocksOnlinePlayInTheTrialAndStartsScoreSharing()
        {
            string menu = Layer(Keys("down", "a"), "MultiplayerMenu");
            // Opening the menu is enough to turn score sharing on.
            Assert.True(ScoreBoardManager.Sharing);
            Assert.Contains("> Local", menu);
            Assert.Contains("split screen", menu);
            Assert.Contains("Xbox Live (disabled)", menu);
            Assert.Contains("System Link (disabled)", menu);

            // The third entry shows its own help and, when pressed in the trial, the full-version
            // note.
            menu = Layer(Keys("down", "down", "a"), "MultiplayerMenu");
            Assert.Contains("> System Link (disabled)", menu);
            Assert.Contains("local network", menu);
            Assert.Contains("Available in the full version.", menu);

            Assert.Equal(new[] { "[MainMenu]" }, Layers(Keys("b")));
        }

        [Fact]
        public void OptionsAreKeptInTheProfileAfterARestart()
        {
            string options = Layer(Keys("down", "down", "a"), "OptionsScreen");
            Assert.Contains("> Music volume: < 8 >", options);

            // Right raises music to 9, down and left set sound to 7, two more downs skip voice to
            // reach speed and right picks mph; B leaves, and voice stays at 8.
            Keys("right", "down", "left", "down", "down", "right", "b");
            Restart();
            options = Layer(Keys("down", "down", "a"), "OptionsScreen");
            Assert.Contains("Music volume: < 9 >", options);
            Assert.Contains("Sound volume: < 7 >", options);
            Assert.Contains("Voice volume: < 8 >", options);
            Assert.Contains("Speed: < mph >", options);
        }
    }
}
