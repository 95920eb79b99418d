/*
 * Configures the in-race heads-up display on top of the base driver display layer. The constructor
 * maps the base layer's digit labels, speed readouts, target panel, minimap icons and curve
 * indicators to window names in the layout. The Show overrides toggle named message windows,
 * hiding each one when show is false. The out-of-bounds request is the exception and changes
 * nothing.
 */
using Engine;
using Engine.Audio.API;
using Engine.Content.API;
using Engine.Filesystem.API;
using Engine.Games;
using Engine.Games.Racing;
using Engine.Gui;
using Engine.Input;
using Engine.Online;

namespace Karting2
{
    public class CDriverDisplay : CDriverDisplayLayer
    {
        public CDriverDisplay(CLayerParams param) :
            base(param)
        {
            PositionDigitsLabel = "PositionDigits";
            LapDigitsLabel = "LapDigits";
            TimeDigitsLabel = "TimeDigits";
            BestTimeDigitsLabel = "BestDigits";
            TargetTimeDigitsLabel = "TargetTimeDigits";
            TargetTimeLabel = "TargetTime";
            TargetTimeWindow = "TargetTimePanel";

            SpeedDigitsLabel = "SpeedDigits";
            SpeedMPHLabel = "SpeedMPH";
            SpeedKMHLabel = "SpeedKMH";

            NewTargetMessageWindow = "NewTarget";
            MinimapWindow = "Minimap";
            LocalDriverIcon = "MinimapIconBig";
            NonLocalDriverIcon = "MinimapIconSmall";
            CurveIndicatorMaxTime = new TTime(1500);
            CurveIndicatorDistance = 0.6f;
            // The six indicator window names run wide, 90 and closed for the left side, then the
            // same three for the right side.
            CurveIndicators = new string[] {
                "CurveWideLeft", "Curve90Left", "CurveClosedLeft",
                "CurveWideRight", "Curve90Right", "CurveClosedRight"
            };
        }

        protected override void OnOpen(object param)
        {
            base.OnOpen(param);
        }

        protected override void OnClose(bool closingAllLayers)
        {
            base.OnClose(closingAllLayers);
        }

        public override void Update(TTime elapsed)
        {
            base.Update(elapsed);
        }

        /// <summary>
        /// Left empty, so no window reacts to the out-of-bounds state.
        /// </summary>
        public override void ShowOutOfBoundsMessage(bool show)
        {
        }

        public override void ShowRewindingMessage(bool show)
        {
            HideWindow("Rewinding", !show);
        }

        public override void ShowRewindLimitMessage(bool show)
        {
            HideWindow("RewindLimit", !show);
        }

        public override void ShowRewindNotAvailableMessage(bool show)
        {
            HideWindow("RewindNotAvailable", !show);
        }

        public override void ShowCheckeredFlag(bool show)
        {
            HideWindow("CheckeredFlag", !show);
            // Only the window matching the current Place is shown with the flag, and a place
            // outside 1 to 8 shows none. Example: Place 3 with show true leaves Place3 visible and
            // the other seven hidden.
            HideWindow("Place1", Place != 1 || !show);
            HideWindow("Place2", Place != 2 || !show);
            HideWindow("Place3", Place != 3 || !show);
            HideWindow("Place4", Place != 4 || !show);
            HideWindow("Place5", Place != 5 || !show);
            HideWindow("Place6", Place != 6 || !show);
            HideWindow("Place7", Place != 7 || !show);
            HideWindow("Place8", Place != 8 || !show);
        }

        public override void ShowWrongWaySign(bool show)
        {
            HideWindow("WrongWay", !show);
        }
    }
}
