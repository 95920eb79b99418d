/*
 * Shows the setup screen for the current championship race in read-only form. The IGameMode passed
 * on open supplies the track, direction, lap count and difficulty. Those values go into spinners
 * that stay disabled, along with the track minimap and a race-number counter. Only Start Race and
 * Vehicle Setup respond: starting hands control to the game mode and closes the layer, and
 * cancelling notifies the game mode before closing. If no IGameMode is passed in, the screen still
 * opens but shows nothing race-specific.
 */
using Engine;
using Engine.Graphics;
using Engine.Gui;
using Engine.Input;
using System.Text;
using Engine.Games.Racing;

namespace Karting2
{
    public class CChampionshipRaceSetupMenu : CMenu
    {
        /// <summary>
        /// Set from the open parameter and null when that parameter is not an IGameMode, in which
        /// case the display updates and game-mode calls all skip.
        /// </summary>
        private IGameMode mGameMode;
        private CLabel mRaceNumberLabel;

        public CChampionshipRaceSetupMenu(CLayerParams param)
            : base(param)
        {
            mGameMode = null;
        }

        private CProfileData GetProfileData()
        {
            return Engine.Input.API.ControllerManager.GetProfileData<CProfileData>();
        }

        protected override void OnOpen(object param)
        {
            RegisterButtonCallback("StartRace", OnStartRace);
            RegisterButtonCallback("VehicleSetup", OnVehicleSetup);
            mRaceNumberLabel = GetWindow("RaceNumber") as CLabel;
            mGameMode = param as IGameMode;
            // These spinners are disabled, so they only show the values that UpdateSpinners sets
            // below.
            EnableButton("Track", false);
            EnableButton("ReverseTrack", false);
            EnableButton("Laps", false);
            EnableButton("Difficulty", false);
            // These updates need mGameMode and mRaceNumberLabel assigned above; if called earlier
            // they would find null and do nothing.
            UpdateSpinners();
            UpdateMinimap();
            UpdateInfoPanel();
            base.OnOpen(null);
        }

        protected override void OnClose(bool closingAllLayers)
        {
            // Passing null removes the callbacks registered in OnOpen.
            RegisterButtonCallback("StartRace", null);
            RegisterButtonCallback("VehicleSetup", null);
            mRaceNumberLabel = null;

            if (mGameMode != null)
                mGameMode = null;

            base.OnClose(closingAllLayers);
        }

        protected override void OnCancel(TAction action, EControllerId controllerId)
        {
            base.OnCancel(action, controllerId);

            if (mGameMode != null)
                mGameMode.OnCancelRaceSetup();

            CloseThisLayer();
        }

        private void OnStartRace()
        {
            if (mGameMode != null)
                mGameMode.StartRace();
            
            CloseThisLayer();
        }

        private void OnVehicleSetup()
        {
            if (mGameMode != null)
            {
                Engine.Gui.API.LayerManager.OpenLayer("VehicleSetupScreen");
            }
        }

        private void UpdateMinimap()
        {
            if (mGameMode != null)
            {
                CTrackParams trackParams = CDatabase.Singleton.GetTrackParams(mGameMode.CurrentRaceParams.TrackName);

                if (trackParams != null)
                {
                    CWindow minimapWnd = GetWindow("Minimap");

                    if (minimapWnd != null)
                        minimapWnd.TextureName = trackParams.MiniMap;
                }
            }
        }

        private void UpdateInfoPanel()
        {
            if (mGameMode != null && mRaceNumberLabel != null)
            {
                int n = 5;
                StringBuilder sb = mRaceNumberLabel.Text;
                // Writing starts at index 5, which leaves the first five characters of the label's
                // buffer untouched, and n is passed by ref so each write continues where the last
                // ended. For race index 2 of 6 this writes 3, then a slash, then 6, and pads the
                // rest with spaces so no digits from a longer earlier value remain.
                CStringHelper.CopyNumberDigitsLeftAlign(mGameMode.CurrentRaceIndex + 1, sb, ref n);

                // The slash goes in only if the buffer still has room; the text is edited in place
                // through the indexer and never grows.
                if (n < sb.Length)
                    sb[n++] = '/';

                CStringHelper.CopyNumberDigitsLeftAlign(mGameMode.RaceCount, sb, ref n);
                CStringHelper.FillString(' ', sb, n);
            }
        }

        private void UpdateSpinners()
        {
            if (mGameMode != null)
            {
                int trackIndex = CDatabase.Singleton.GetTrackIndex(mGameMode.CurrentRaceParams.TrackName);

                // A track name the database doesn't know (index below 0) leaves the track spinner
                // unchanged.
                if (trackIndex >= 0)
                    SetSpinnerValue("Track", trackIndex);

                SetSpinnerValue("ReverseTrack", mGameMode.CurrentRaceParams.ReverseTrack ? 1 : 0);
                // The lap spinner is zero-based, so 3 laps selects index 2.
                SetSpinnerValue("Laps", mGameMode.CurrentRaceParams.LapCount - 1);
                SetSpinnerValue("Difficulty", mGameMode.CurrentRaceParams.Difficulty);
            }
        }
    }
}
