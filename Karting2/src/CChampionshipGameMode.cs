/*
 * Runs a multi-race championship as a game mode layer and keeps progress in the profile data of
 * controller 0, so a championship can be left and resumed later. On open, the race is chosen from
 * the stored stage, or race 0 on restart. The race setup menu then opens, and the standings also
 * open when resuming past the first race. When a finished race is quit, its results are saved and
 * the stage advances, then the standings are shown. After the final race, the accumulated time
 * goes to the score boards, progress is cleared and the layer closes, which reopens the single
 * player menu.
 */
using Engine;
using Engine.Games;
using Engine.Games.API;
using Engine.Games.Racing;
using Engine.Graphics.API;
using Engine.Gui;
using Engine.Gui.API;
using Engine.Input;
using Engine.Input.API;

namespace Karting2
{
    public class CChampionshipGameMode : CGameMode
    {
        /// <summary>
        /// Parameters read by OnOpen; a null parameter or one of another type behaves as if Restart
        /// were false.
        /// </summary>
        public class COpenParams
        {
            public COpenParams()
            {
                Restart = false;
            }

            public bool Restart
            {
                get;
                set;
            }
        }

        public CChampionshipGameMode(CLayerParams param) :
            base(param)
        {
        }

        protected override IFreeCamera FreeCamera
        {
            get { return CameraManager.GetCamera<IFreeCamera>("Free"); }
        }

        private static CProfileData GetProfileData()
        {
            return ControllerManager.GetProfileData<CProfileData>(0);
        }

        public static bool InProgress
        {
            get
            {
                CProfileData data = GetProfileData();
                // Without profile data this is false; otherwise it is true once the saved stage is
                // past race 0.
                return (data == null) ? false : (data.ChampionshipStage > 0);
            }
        }

        protected override void OnOpen(object param)
        {
            base.OnOpen(param);

            COpenParams open = param as COpenParams;
            bool restart = (open != null) && open.Restart;

            // convert stored championship stage to current race index:
            CProfileData data = GetProfileData();
            // Example: a stored stage of 2 resumes at race index 2, the third race, while a
            // restart or missing profile starts at 0.
            int raceIndex = ((data != null) && !restart) ? data.ChampionshipStage : 0;
            if (restart && (data != null))
                data.ClearChampionshipResults();
            SelectRace(raceIndex);

            LayerManager.OpenLayer("ChampionshipRaceSetupMenu", this);

            // Standings show only when resuming, and they cover the last completed race: a stage
            // of 2 shows race index 1.
            if (raceIndex > 0)
            {
                ShowClassification(data, raceIndex - 1);
            }
        }

        protected override void OnClose(bool closingAllLayers)
        {
            base.OnClose(closingAllLayers);

            if (!closingAllLayers)
            {
                LayerManager.OpenLayer("SinglePlayerMenu");
            }
        }

        public override void Update(TTime elapsed)
        {
            base.Update(elapsed);
        }

        public override void QuitRace(bool closingAllLayers)
        {
            // Read before base.QuitRace runs, so the stored results and the finished flag are
            // those of the race being quit.
            bool finished = RaceFinished;
            CRaceResults results = GetRaceResults();
            bool openSetupMenu = true;

            base.QuitRace(closingAllLayers);

            if (finished)
            {
                bool advancedToNextRace = AdvanceToNextRace(results);

                if (!closingAllLayers)
                {
                    // display championship standings:
                    CProfileData data = GetProfileData();
                    // After advancing, CurrentRaceIndex already points at the next race, so minus
                    // one is the race just run; without advancing, the race just run was the last
                    // one, RaceCount - 1.
                    ShowClassification(data, advancedToNextRace ? CurrentRaceIndex - 1 : RaceCount - 1);

                    // Championship over: post the score, rewind to race 0 and clear the saved
                    // results so InProgress turns false before closing this mode opens the single
                    // player menu.
                    if (!advancedToNextRace)
                    {
                        UpdateScoreBoards(data);
                        SelectRace(0);

                        if (data != null)
                        {
                            data.ClearChampionshipResults();
                            data.Save();
                        }

                        // Closing here goes through OnClose, which opens the single player menu,
                        // so the setup menu must not be reopened below.
                        CloseThisLayer();
                        openSetupMenu = false;
                    }
                }
            }

            if (openSetupMenu && !closingAllLayers)
            {
                LayerManager.OpenLayer("ChampionshipRaceSetupMenu", this);
            }
        }

        /// <summary>
        /// Saves the results of the race just run and moves on unless it was the last race.
        /// Example: with RaceCount 4 and current index 3, 3 &lt; 3 is false, so it returns false
        /// and the stage is left unchanged. The profile is saved in both cases.
        /// </summary>
        private bool AdvanceToNextRace(CRaceResults results)
        {
            CProfileData data = GetProfileData();

            if (data != null)
            {
                data.SetRaceResults(results);
            }

            // move to next race and update profile data:
            bool advance = CurrentRaceIndex < (RaceCount - 1);

            if (advance)
            {
                MoveToNextRace();

                if (data != null)
                {
                    data.ChampionshipStage = CurrentRaceIndex;
                }
            }

            if (data != null)
            {
                data.Save();
            }

            return advance;
        }

        /// <summary>
        /// Opens the standings screen with the saved championship results up to raceIndex; without
        /// profile data nothing opens.
        /// </summary>
        private void ShowClassification(CProfileData data, int raceIndex)
        {
            if (data != null)
            {
                CChampionshipClassificationScreen.COpenParams standingsParams =
                    new CChampionshipClassificationScreen.COpenParams();

                standingsParams.RaceIndex = raceIndex;
                standingsParams.RaceCount = RaceCount;
                standingsParams.ChampionshipResults = data.ChampionshipResults;
                
                LayerManager.OpenLayer("ChampionshipClassificationScreen", standingsParams);
            }
        }

        /// <summary>
        /// Posts the active player's accumulated championship time to both the global and local
        /// championship boards, under the profile name; it is skipped when either the profile data
        /// or the active controller is missing.
        /// </summary>
        private void UpdateScoreBoards(CProfileData data)
        {
            IController activeController = ControllerManager.GetActiveController(0);

            if ((data != null) && (activeController != null))
            {
                int time = data.GetAccumulatedTime(activeController.ProfileName).Milliseconds;
                ScoreBoardManager.InsertGlobalScore((int)EScoreBoardId.Championship, 0, activeController.ProfileName, time);
                ScoreBoardManager.InsertLocalScore((int)EScoreBoardId.Championship, 0, activeController.ProfileName, time);
            }
        }
    }
}
