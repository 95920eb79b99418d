/*
 * Drives the game through key presses and simulated play time, then checks the screen text, its
 * layer list and the sound log for single races, time trials, locked tracks, the countdown, pause,
 * vehicle setup, speed units and respawn voices. Each test starts from the main menu and opens a
 * race setup through a fixed menu path. It then tunes the setup and advances the race with Play or
 * PlayUntil until an expected line appears. StartRace clears the sound log before pressing start,
 * so the first Sounds check after it sees only the race's own sounds.
 */
using Engine.Audio.API;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace Karting2.Tests
{
    public class RaceTests : CGameTest
    {
        // Main menu: Single player, then Single race or Time trial.
        private string OpenSingleRace() { return Keys("a", "a"); }
        /// <summary>
        /// Time trial sits one entry below Single race, hence the extra down.
        /// </summary>
        private string OpenTimeTrial() { return Keys("a", "down", "a"); }

        /// <summary>
        /// Moves the cursor from the top row of the setup menu down to Start race and returns the
        /// screen shown after pressing A. The default of 5 fits the single race menu, and the time
        /// trial test passes 4 because its menu has no Difficulty row.
        /// </summary>
        private string StartRace(int downsToStart = 5)
        {
            for (int i = 0; i < downsToStart; ++i)
                Keys("down");
            // Discards the sounds from menu navigation, so the next Sounds call starts with the
            // race's own.
            Sounds();
            return Keys("a");
        }

        [Fact]
        public void SingleRaceRunsFromSetupThroughTheCountdownHudPodiumAndResults()
        {
            string setup = Layer(OpenSingleRace(), "RaceSetupMenu");
            Assert.Contains("Single race", setup);
            Assert.DoesNotContain("Time trial", setup);
            Assert.Contains("> Track: < Harbour >", setup);
            Assert.Contains("Difficulty: < Medium >", setup);
            Assert.Contains("Minimap [minimaps/Harbour]", setup);

            string screen = StartRace();
            // The countdown, HUD and classification layers open together on top of the game mode.
            Assert.Equal(new[] { "[SingleRaceGameMode]", "[CountdownWindow]", "[DriverDisplay]", "[ClassificationDisplay]" }, Layers(screen));
            Assert.Equal("CountdownReady", Sounds());
            // Only the ready sound plays at the start, and the three countdown sounds and Go
            // follow as the lights come on.
            PlayUntil("light 3: GREEN");
            Assert.Equal("Countdown3, Countdown2, Countdown1, CountdownGo", Sounds());

            // After 16.1 seconds the player is on lap 2 with a 16 second best lap, which matches
            // the 48 second total for three laps (3 × 16) in the results.
            string hud = Layer(Play(16100), "DriverDisplay");
            Assert.Contains("Position  1/8  Lap  2/3", hud);
            Assert.Contains("Best lap  00:16.000", hud);
            Assert.Contains("Speed  94  km/h", hud);
            Assert.DoesNotContain("Target time", hud);
            Assert.Contains("1.  Player1  lap 2", Layer(mGame.Screen, "ClassificationDisplay"));

            hud = Layer(PlayUntil("You finished 1st"), "DriverDisplay");
            Assert.Contains("Finished! [hud/CheckeredFlag]", hud);
            Assert.DoesNotContain("You finished 2nd", hud);
            // FinalLap plays once, on the last lap, and 1stPlace plays on finishing.
            Assert.Equal("FinalLap, 1stPlace", Sounds());

            screen = PlayUntil("[PodiumDialog]");
            Assert.Contains("fly-by camera: (15, 2, -36) -> (9, 2, -36)", screen);
            string results = Layer(Keys("a"), "RaceResultsDialog");
            Assert.Contains("1st  Player1  00:48.000", results);
            // Every place after the winner shows its gap to the winner instead of a total time.
            Assert.Contains("2nd  Rosa  +00:00.888", results);
            Assert.Contains("8th  Piet", results);

            // A from the results returns to the setup menu, and B from there goes back to the
            // single player menu.
            Assert.Equal(new[] { "[SingleRaceGameMode]", "[RaceSetupMenu]" }, Layers(Keys("a")));
            Assert.Equal(new[] { "[SinglePlayerMenu]" }, Layers(Keys("b")));
        }

        [Fact]
        public void TracksNotInTheDemoShowLockedAndDisableStart()
        {
            // Two rights from Harbour reach Canyon, which shows as locked while the guide reports
            // trial mode.
            string setup = Layer(Keys("a", "a", "right", "right"), "RaceSetupMenu");
            Assert.Contains("> Track: < Canyon >", setup);
            Assert.Contains("Minimap [minimaps/Canyon]", setup);
            Assert.Contains("Locked: this track is not in the trial.", setup);
            Assert.Contains("Available in the full version.", setup);
            Assert.Contains("Start race (disabled)", setup);

            Guide.IsTrialMode = false;
            // The track spinner is moved away and back so the menu shows Canyon again under the
            // new mode.
            setup = Layer(Keys("left", "right"), "RaceSetupMenu");
            Assert.DoesNotContain("Locked", setup);
            // The appended newline makes the match require that Start race ends its line, so a
            // trailing "(disabled)" would fail it.
            Assert.Contains("  Start race\n", setup + "\n");
        }

        [Fact]
        public void TimeTrialRunsAloneForwardAgainstTheTargetTime()
        {
            // Changes the second row of the single race setup and backs out, so the later check
            // shows that the time trial still forces Forward.
            Keys("a", "a", "down", "right", "b");
            string setup = Layer(Keys("down", "a"), "RaceSetupMenu");
            Assert.Contains("Time trial", setup);
            Assert.Contains("Direction: < Forward > (disabled)", setup);
            Assert.DoesNotContain("Difficulty", setup);

            string hud = Layer(StartRace(4), "DriverDisplay");
            // The player races alone, so the position reads 1/1.
            Assert.Contains("1/1", hud);
            Assert.Contains("Target time  00:16.500", hud);
            Assert.DoesNotContain("New target", hud);

            // The 16 second lap beats the 16.5 second target, so it becomes the new target and
            // TargetReached plays.
            hud = Layer(PlayUntil("New target time!"), "DriverDisplay");
            Assert.Contains("Target time  00:16.000", hud);
            Assert.Contains("TargetReached", Sounds());

            PlayUntil("[PodiumDialog]");
            string results = Layer(Keys("a"), "RaceResultsDialog");
            Assert.Contains("1st  Player1  00:48.000", results);
            Assert.DoesNotContain("2nd", results);
        }

        [Fact]
        public void LapAndDifficultySpinnersSetTheRaceAndHoldWhenTheTrackChanges()
        {
            OpenSingleRace();
            // Two lefts take the laps from the default down to 1.
            Assert.Contains("> Laps: < 1 >", Keys("down", "down", "left", "left"));
            // Changes the difficulty row, then goes back up to the track and cycles it away and
            // back, so that the laps and difficulty must both survive a track change.
            Assert.Contains("> Track: < Harbour >", Keys("down", "right", "up", "up", "up", "right", "left"));
            Assert.Contains("Lap  1/1", Layer(StartRace(), "DriverDisplay"));
            PlayUntil("You finished");
            // With a single lap, FinalLap never plays, and at the changed difficulty Rosa wins.
            Assert.DoesNotContain("FinalLap", Sounds());
            PlayUntil("[PodiumDialog]");
            Assert.Contains("1st  Rosa", Keys("a"));
        }

        [Fact]
        public void CountdownStepsEachSecondAndStopsWhilePaused()
        {
            OpenSingleRace();
            string lights = Layer(StartRace(), "CountdownWindow");
            Assert.Equal("  light 1: off  light 2: off  light 3: off", lights);
            // Light 1 turns red after exactly one second: 950 ms is not enough, and another 50 ms
            // is.
            Assert.DoesNotContain("RED", Play(950));
            Assert.Contains("light 1: RED  light 2: off", Play(50));
            Assert.Equal("CountdownReady, Countdown3", Sounds());

            // Start pauses, so three paused seconds must not advance the lights, and B then
            // resumes.
            Keys("start");
            Assert.DoesNotContain("light 2: RED", Play(3000));
            Keys("b");
            // 3.1 s after resuming covers the two remaining steps to green, and the countdown
            // window closes within another 1.1 s.
            Assert.Contains("light 3: GREEN", Play(3100));
            Assert.Contains("Time  00:00.", mGame.Screen);
            Assert.DoesNotContain("[CountdownWindow]", Play(1100));
        }

        [Fact]
        public void PauseStopsTheClockAndRestartsOrQuitsTheRace()
        {
            OpenSingleRace();
            StartRace();
            PlayUntil("light 3: GREEN");
            string hud = Layer(Play(20000), "DriverDisplay");
            string screen = Keys("start");
            Assert.Contains("[PauseMenu]", screen);
            Assert.Contains("> Restart", screen);
            // Three seconds of play while paused must leave the lap 2 HUD unchanged.
            string paused = Layer(Play(3000), "DriverDisplay");
            Assert.Equal(Layer(screen, "DriverDisplay"), paused);
            Assert.Contains("Lap  2/3", paused);

            // Restart is the first pause entry, and it brings back the countdown with lap 1 and a
            // zeroed clock.
            screen = Keys("a");
            Assert.Equal(new[] { "[SingleRaceGameMode]", "[CountdownWindow]", "[DriverDisplay]", "[ClassificationDisplay]" }, Layers(screen));
            Assert.Contains("Lap  1/3  Time  00:00.000", screen);

            // The entry below Restart quits the race to the setup menu.
            Assert.Equal(new[] { "[SingleRaceGameMode]", "[RaceSetupMenu]" }, Layers(Keys("start", "down", "a")));
        }

        [Fact]
        public void VehicleSetupChangesTheProfileAndIsKeptAfterARestart()
        {
            OpenSingleRace();
            // The fifth row of the race setup opens vehicle setup.
            string setup = Layer(Keys("down", "down", "down", "down", "a"), "VehicleSetupScreen");
            Assert.Contains("> Colour: < Red >", setup);
            Assert.Contains("Vibration: < On >", setup);

            // Two rights turn the colour from Red to Green, and later rows change too. B returns
            // to setup, and Restart then checks that these choices outlast a restarted game.
            Assert.Equal(new[] { "[SingleRaceGameMode]", "[RaceSetupMenu]" }, Layers(Keys("right", "right", "down", "right", "down", "down", "right", "b")));
            Restart();
            OpenSingleRace();
            setup = Layer(Keys("down", "down", "down", "down", "a"), "VehicleSetupScreen");
            Assert.Contains("Colour: < Green >", setup);
            Assert.Contains("Autobrakes: < Off >", setup);
            Assert.Contains("Steering: < Normal >", setup);
            Assert.Contains("Vibration: < Off >", setup);
        }

        [Fact]
        public void HudShowsTheSpeedInTheProfilesUnit()
        {
            // Changes a setting on the menu two rows below Single player before opening a single
            // race, and the checks below expect the speed shown in mph.
            Keys("down", "down", "a", "down", "down", "down", "right", "b");
            Keys("up", "up", "a", "a");
            StartRace();
            PlayUntil("GREEN");
            string hud = Layer(Play(100), "DriverDisplay");
            Assert.Contains("Speed  58  mph", hud);
            Assert.DoesNotContain("km/h", hud);
        }

        [Fact]
        public void RespawnVoiceSaysGetBackInTheRaceEveryThirdTime()
        {
            // Every third respawn call says GetBackInTheRace and the others say OhNo. A final
            // place of 9 adds no sound, while 8 plays 8thPlace.
            CVoicePlayer voice = new CVoicePlayer();
            Sounds();
            for (int i = 0; i < 6; ++i)
                voice.PlayRespawnVoice();
            voice.PlayFinalPlaceVoice(9);
            voice.PlayFinalPlaceVoice(8);
            Assert.Equal("OhNo, OhNo, GetBackInTheRace, OhNo, OhNo, GetBackInTheRace, 8thPlace", Sounds());
        }
    }
}
