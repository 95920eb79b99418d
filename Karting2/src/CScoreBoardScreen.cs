/*
 * Score board screen built on the base score board layer. The constructor sets the scroll delay,
 * row formats and description label. The accept, X and Y buttons switch to the next board, switch
 * to the previous board and toggle local/global, each after the base handler runs. The arrows and
 * titles are shown or hidden by window name, and closing forces a garbage collection after the
 * base close.
 */
using System;
using Engine;
using Engine.Games;
using Engine.Gui;
using Engine.Input;
using Engine.Online;

namespace Karting2
{
    public class CScoreBoardScreen : CScoreBoardLayer
    {
        public CScoreBoardScreen(CLayerParams param) :
            base(param)
        {
            ScrollingDelay = new TTime(70);
            // Each row holds a right-aligned rank 3 wide and a left-aligned name 16 wide. The
            // value is right-aligned to 9 for scores and left unpadded for times.
            ScoreDisplayFormat = "{0,3}  {1,-16}  {2,9}";
            TimeDisplayFormat = "{0,3}  {1,-16}  {2}";
            ScoreBoardDescriptionLabel = "Description";
        }

        protected override void OnOpen(object param)
        {
            base.OnOpen(param);
        }

        protected override void OnClose(bool closingAllLayers)
        {
            base.OnClose(closingAllLayers);

            GC.Collect();
        }

        public override void Update(TTime elapsed)
        {
            base.Update(elapsed);
        }

        protected override void OnAccept(TAction action, EControllerId controllerId)
        {
            base.OnAccept(action, controllerId);
            ShowNextScoreBoard();
        }

        protected override void OnXButtonPressed(TAction action, EControllerId controllerId)
        {
            base.OnXButtonPressed(action, controllerId);
            ShowPreviousScoreBoard();
        }

        protected override void OnYButtonPressed(TAction action, EControllerId controllerId)
        {
            base.OnYButtonPressed(action, controllerId);
            ToggleLocalGlobal();
        }

        protected override void ShowUpArrow(bool show)
        {
            HideWindow("UpArrow", !show);
        }

        protected override void ShowDownArrow(bool show)
        {
            HideWindow("DownArrow", !show);
        }

        /// <summary>
        /// Exactly one title and one toggle hint are visible: global mode shows GlobalTitle and
        /// ToggleLocal, and local mode shows LocalTitle and ToggleGlobal.
        /// </summary>
        protected override void UpdateTitle(bool showingGlobal)
        {
            HideWindow("GlobalTitle", !showingGlobal);
            HideWindow("LocalTitle", showingGlobal);
            HideWindow("ToggleLocal", !showingGlobal);
            HideWindow("ToggleGlobal", showingGlobal);
        }
    }
}
