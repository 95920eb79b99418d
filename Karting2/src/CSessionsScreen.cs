/*
 * Session browser for online and system link races, built on the base sessions menu. The
 * constructor sets the scroll delay, title and status labels, the row format and the player limits
 * of 8 in total and 1 local. The overrides supply the online race game mode layer as the session
 * event handler, open that mode or a version mismatch dialog, and show or hide the arrows and
 * buttons.
 */
using Engine;
using Engine.Games;
using Engine.Gui;
using Engine.Gui.API;
using Engine.Input;
using Engine.Online;

namespace Karting2
{
    public class CSessionsScreen : CSessionsMenu
    {
        public CSessionsScreen(CLayerParams param) :
            base(param)
        {
            ScrollingDelay = new TTime(150);
            XboxLiveTitleLabel = "XboxLiveTitle";
            SystemLinkTitleLabel = "SystemLinkTitle";
            StatusLabel = "Status";
            // Each row has a left-aligned field 16 wide and two one-wide values joined by a slash.
            // Two right-aligned fields 4 and 7 wide follow.
            SessionInfoFormat = "{0,-16}  {1,1}/{2,1}  {3,4}  {4,7}";
            MaxPlayers = 8;
            MaxLocalPlayers = 1;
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

        protected override ISessionEventHandler SessionEventHandler
        {
            // The as cast yields null if the layer returned is not a COnlineRaceGameMode.
            get { return LayerManager.GetLayer("OnlineRaceGameMode") as COnlineRaceGameMode; }
        }

        protected override void OpenOnlineGameModeLayer()
        {
            LayerManager.OpenLayer("OnlineRaceGameMode", null);
        }

        protected override void OpenVersionMismatchDialog(bool olderVersion)
        {
            LayerManager.OpenLayer(olderVersion ? "OlderVersionDialog" : "NewerVersionDialog", null);
        }

        protected override void ShowUpArrow(bool show)
        {
            HideWindow("UpArrow", !show);
        }

        protected override void ShowDownArrow(bool show)
        {
            HideWindow("DownArrow", !show);
        }

        protected override void ShowButtons(bool show)
        {
            // Join and its A button hint also depend on ShowFocus, so they stay hidden while
            // ShowFocus is false even when show is true.
            HideWindow("Join", !show || !ShowFocus);
            HideWindow("Back", !show);
            HideWindow("Host", !show);
            HideWindow("Refresh", !show);
            HideWindow("AButton", !show || !ShowFocus);
            HideWindow("BXYButtons", !show);
        }
    }
}
