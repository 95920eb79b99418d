/*
 * Drives the championship through the text screen with the real data files and checks each step:
 * the locked setup of each race, the standings after it, resuming after a restart, and the total
 * posted to the score boards. Other tests call the profile, the standings screen and the score
 * board manager directly with made-up times, to check accumulation, gap formatting, loading and
 * scrolling. Each test gets a fresh save folder from the base class, so only a Restart within the
 * same test can see what an earlier step saved.
 */
using Engine;
using Engine.Games.API;
using Engine.Games.Racing;
using Engine.Gui.API;
using Engine.Input.API;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace Karting2.Tests
{
    public class ChampionshipTests : CGameTest
    {
        public ChampionshipTests()
        {
            // The base constructor has already started the game in trial mode by the time this
            // runs; the championship entries are disabled in the trial, as MenuTests shows, so
            // every test here turns it off.
            Guide.IsTrialMode = false;
        }

        /// <summary>
        /// Starts the race on the championship setup screen and goes through the podium and results.
        /// </summary>
        private string RunRace()
        {
            // Five downs and then A start the race from the setup menu's initial focus; each key
            // is followed by one 50 ms frame.
            Keys("down", "down", "down", "down", "down", "a");
            // PlayUntil gives the race up to 200 s of 50 ms frames before the assertion fails.
            PlayUntil("[PodiumDialog]");
            // The returned screen is the one after the second A, which callers read for the
            // standings and the next race's setup.
            return Keys("a", "a");
        }

        /// <summary>
        /// Times are milliseconds, and entries go in the order given, so any ordering seen later
        /// comes from the code that receives them.
        /// </summary>
        private static CRaceResults Results(params (string name, int time)[] entries)
        {
            CRaceResults results = new CRaceResults();
            foreach ((string name, int time) in entries)
                results.Add(name, new TTime(time));
            return results;
        }

        [Fact]
        public void ChampionshipRunsItsRacesInOrderResumesAfterARestartAndPostsTheTotal()
        {
            // From the main menu, A opens the single-player menu and two downs reach New
            // championship; the assertions expect every race setting shown as disabled.
            string setup = Layer(Keys("a", "down", "down", "a"), "ChampionshipRaceSetupMenu");
            Assert.Contains("Race 1/4", setup);
            Assert.Contains("Track: < Harbour > (disabled)", setup);
            Assert.Contains("Laps: < 2 > (disabled)", setup);
            Assert.Contains("Difficulty: < Medium > (disabled)", setup);

            string screen = RunRace();
            string standings = Layer(screen, "ChampionshipClassificationScreen");
            // After race 1 the standings still say Race 1/4, while the setup beneath has already
            // moved on to race 2 with another track and direction.
            Assert.Contains("Championship standings\n  Race 1/4", standings);
            Assert.Contains("  1  Player1            00:32.000", standings);
            setup = Layer(screen, "ChampionshipRaceSetupMenu");
            Assert.Contains("Race 2/4", setup);
            Assert.Contains("Track: < Forest > (disabled)", setup);
            Assert.Contains("Direction: < Reverse > (disabled)", setup);

            // Restart builds a new game over the same save folder, and the single-player menu must
            // then offer to resume.
            Restart();
            // The appended newline makes the match fail when the entry is followed by "
            // (disabled)", so this checks the entry is enabled, even when it is the layer's last
            // line.
            Assert.Contains("  Resume championship\n", Layer(Keys("a"), "SinglePlayerMenu") + "\n");
            // The fourth entry resumes, reopening the standings of race 1 over the setup of race
            // 2; the A below dismisses them.
            screen = Keys("down", "down", "down", "a");
            Assert.Contains("Race 1/4", Layer(screen, "ChampionshipClassificationScreen"));
            Assert.Contains("Race 2/4", Layer(screen, "ChampionshipRaceSetupMenu"));
            Keys("a");

            // Races 2 and 3 each end on the standings, which A closes before the next race.
            RunRace();
            Keys("a");
            RunRace();
            Keys("a");
            screen = RunRace();
            // After the fourth race the title changes, no race number is shown, the setup menu has
            // closed and resuming is disabled again.
            standings = Layer(screen, "ChampionshipClassificationScreen");
            Assert.Contains("Final championship standings", standings);
            Assert.DoesNotContain("Race ", standings);
            Assert.Equal(new[] { "[ChampionshipClassificationScreen]", "[SinglePlayerMenu]" }, Layers(screen));
            Assert.Contains("Resume championship (disabled)", Layer(screen, "SinglePlayerMenu"));
            Assert.Contains("[ChampionshipCompletedDialog]", Keys("a"));

            // The four race times the runs produce, 32000 + 30000 + 38000 + 51000 = 151000 ms, are
            // posted as one total to the first board, the same locally and globally.
            int total = 32000 + 30000 + 38000 + 51000;
            Assert.Equal(new[] { new System.Collections.Generic.KeyValuePair<string, int>("Player1", total) }, ScoreBoardManager.Boards[0].Local);
            Assert.Equal(ScoreBoardManager.Boards[0].Local, ScoreBoardManager.Boards[0].Global);
            Assert.False(CChampionshipGameMode.InProgress);
        }

        [Fact]
        public void NewChampionshipOverOneInProgressKeepsOnlyItsOwnRaces()
        {
            Keys("a", "down", "down", "a");
            RunRace();
            // A closes the standings and B leaves the race 2 setup, leaving only the single-player
            // menu.
            Assert.Equal(new[] { "[SinglePlayerMenu]" }, Layers(Keys("a", "b")));

            // Starting a new championship while one is in progress asks first; the next A
            // confirms.
            Assert.Contains("[NewChampionshipDialog]", Keys("down", "down", "a"));
            Assert.Contains("Race 1/4", Layer(Keys("a"), "ChampionshipRaceSetupMenu"));
            // The standings show 00:32.000 for one race rather than 01:04.000, so the abandoned
            // championship's race was not carried into the new one.
            Assert.Contains("  1  Player1            00:32.000", Layer(RunRace(), "ChampionshipClassificationScreen"));
        }

        [Fact]
        public void ProfileAccumulatesEachDriversTimeAndLoadsWhatItSaved()
        {
            CProfileData data = ControllerManager.GetProfileData<CProfileData>();
            // Player1 sums to 31000 + 29000 = 60000 and Rosa to 30000 + 30500 = 60500; Ana, only
            // in the second race, has 40000, and a driver never added reads as zero.
            data.SetRaceResults(Results(("Rosa", 30000), ("Player1", 31000)));
            data.SetRaceResults(Results(("Player1", 29000), ("Ana", 40000), ("Rosa", 30500)));
            Assert.Equal(60000, data.GetAccumulatedTime("Player1").Milliseconds);
            Assert.Equal(60500, data.GetAccumulatedTime("Rosa").Milliseconds);
            Assert.True(data.GetAccumulatedTime("Nobody").IsZero);
            // Entries come back ordered by total, lowest first: Ana 40000, Player1 60000, Rosa
            // 60500.
            Assert.Equal("Ana", data.ChampionshipResults.GetEntry(0).mDriverName);
            Assert.Equal("Rosa", data.ChampionshipResults.GetEntry(2).mDriverName);

            data.ChampionshipStage = 2;
            data.VehicleTextureIndex = 3;
            data.Save();
            // The restarted game's profile must hold the stage, the texture index and all three
            // totals.
            Restart();
            CProfileData loaded = ControllerManager.GetProfileData<CProfileData>();
            Assert.Equal(2, loaded.ChampionshipStage);
            Assert.Equal(3, loaded.VehicleTextureIndex);
            Assert.Equal(3, loaded.ChampionshipResults.NumEntries);
            Assert.Equal(40000, loaded.GetAccumulatedTime("Ana").Milliseconds);
        }

        [Fact]
        public void ClassificationLinesUpTheLeadersTimeWithTheGapsAndHidesTheLastRaceNumber()
        {
            CChampionshipClassificationScreen.COpenParams open = new CChampionshipClassificationScreen.COpenParams();
            // RaceIndex counts from zero, so index 1 of 4 shows as Race 2/4.
            open.RaceIndex = 1;
            open.RaceCount = 4;
            open.ChampionshipResults = Results(("Rosa", 95500), ("Player1", 97250), ("Ana", 94000));
            LayerManager.OpenLayer("ChampionshipClassificationScreen", open);
            string[] rows = Layer(mGame.Screen, "ChampionshipClassificationScreen").Split('\n');
            // Rows keep the given order; the first shows its full time and the others their gap to
            // it: 97250 − 95500 gives +00:01.750 and 94000 − 95500 gives -00:01.500.
            Assert.Equal(new[] { "  Championship standings", "  Race 2/4   ", ">   1  Rosa               01:35.500", "    2  Player1           +00:01.750",
                "    3  Ana               -00:01.500", "  A: continue" }, rows);
            // Opened straight over the main menu, the screen closes on A and leaves only that
            // menu.
            Assert.Equal(new[] { "[MainMenu]" }, Layers(Keys("a")));

            // RaceIndex 3 is the last of 4, so the race line is dropped, the title says Final and
            // A opens the completed dialog.
            open.RaceIndex = 3;
            open.ChampionshipResults = Results(("Player1", 90000));
            LayerManager.OpenLayer("ChampionshipClassificationScreen", open);
            rows = Layer(mGame.Screen, "ChampionshipClassificationScreen").Split('\n');
            Assert.Equal(new[] { "  Final championship standings", ">   1  Player1            01:30.000", "  A: continue" }, rows);
            Assert.Contains("[ChampionshipCompletedDialog]", Keys("a"));
        }

        [Fact]
        public void ScoreBoardsShowEachBoardLocalOrGlobalAndScrollNoFasterThanTheDelay()
        {
            // Driver i gets 200000 − i × 1000 ms, so Driver7 has the lowest time, 193000 =
            // 03:13.000, and Driver3 has 197000 = 03:17.000.
            for (int i = 1; i <= 7; ++i)
                ScoreBoardManager.InsertLocalScore((int)EScoreBoardId.Championship, 0, "Driver" + i, 200000 - i * 1000);
            ScoreBoardManager.InsertGlobalScore((int)EScoreBoardId.Championship, 0, "Faraway", 150000);

            string board = Layer(Keys("down", "down", "down", "a"), "ScoreBoardScreen");
            // The lowest time ranks first, five rows fit, and the v line marks rows below.
            Assert.StartsWith("  Scoreboards: local\n  Championship: total time of a whole championship\n    1  Driver7           03:13.000", board);
            Assert.EndsWith("    5  Driver3           03:17.000\n  v\n  Y: global scores  A: next board  X: previous board  B: back", board);

            // The two downs come 50 ms apart and scroll only one row, putting Driver6 on top;
            // after 100 ms more of frames the next down scrolls again, to Driver5, where rows 3 to
            // 7 all fit and the v line goes.
            board = Layer(Keys("down", "down"), "ScoreBoardScreen");
            Assert.Contains("  ^\n    2  Driver6", board);
            Play(100);
            board = Layer(Keys("down"), "ScoreBoardScreen");
            Assert.Contains("  ^\n    3  Driver5", board);
            Assert.DoesNotContain("  v", board);

            // Y switches to the global list, which holds only Faraway; A and X step through the
            // boards and B returns to the main menu.
            board = Layer(Keys("y"), "ScoreBoardScreen");
            Assert.StartsWith("  Scoreboards: global\n  Championship: total time of a whole championship\n    1  Faraway           02:30.000\n  Y: local scores", board);
            Assert.Contains("Single race: race times", Keys("a"));
            Assert.Contains("Championship: total time", Keys("x"));
            Assert.Equal(new[] { "[MainMenu]" }, Layers(Keys("b")));

            Restart();
            Assert.Contains("    1  Driver7", Keys("down", "down", "down", "a"));
        }
    }
}
