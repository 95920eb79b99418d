/*
 * Multiplayer entry menu offering local, Xbox Live and system link play. On open, it wires the
 * button and focus callbacks and disables both networked options in the demo version. It also
 * hides every help panel until a button gains focus, then starts score board sharing. Both
 * networked choices close this menu and open the sessions screen with the XboxLive flag set to
 * match. For Xbox Live, the active controller must first be allowed to play online.
 */
using Engine;
using Engine.Gui;
using Engine.Gui.API;
using Engine.Games.API;
using Engine.Input;
using Engine.Input.API;

namespace Karting2
{
    public class CMultiplayerMenu : CMenu
    {
        public CMultiplayerMenu(CLayerParams param) :
            base(param)
        {
        }

        protected override void OnOpen(object param)
        {
            RegisterButtonCallback("XboxLive", new CButton.Callback(OnPlayXboxLive));
            RegisterButtonCallback("SystemLink", new CButton.Callback(OnPlaySystemLink));

            RegisterFocusCallback("Local", new CButton.FocusCallback(OnLocalFocus));
            RegisterFocusCallback("XboxLive", new CButton.FocusCallback(OnXboxLiveFocus));
            RegisterFocusCallback("SystemLink", new CButton.FocusCallback(OnSystemLinkFocus));

            // In the demo, both networked buttons are disabled, and their focus callbacks show the
            // FullVersion panel instead.
            EnableButton("XboxLive", !CPlatform.IsDemoVersion);
            EnableButton("SystemLink", !CPlatform.IsDemoVersion);

            HideWindow("LocalHelp", true);
            HideWindow("XboxLiveHelp", true);
            HideWindow("SystemLinkHelp", true);
            HideWindow("FullVersion", true);

            // The base open gets null rather than param, and it runs only after the callbacks and
            // window states are set.
            base.OnOpen(null);

            ScoreBoardManager.StartSharing();
        }

        protected override void OnClose(bool closingAllLayers)
        {
            RegisterButtonCallback("XboxLive", null);

            RegisterFocusCallback("Local", null);
            RegisterFocusCallback("XboxLive", null);
            RegisterFocusCallback("SystemLink", null);

            base.OnClose(closingAllLayers);
        }

        private void OnPlayXboxLive()
        {
            IController controller = ControllerManager.GetActiveController(0);

            // A missing controller is handled like one not allowed online: the dialog opens and
            // this menu stays open.
            if ((controller != null) && controller.CanPlayOnline)
            {
                CloseThisLayer();

                CSessionsMenu.COpenParams sessionsMenuParams = new CSessionsMenu.COpenParams();
                sessionsMenuParams.XboxLive = true;
                sessionsMenuParams.JoinInvitedSession = false;
                LayerManager.OpenLayer("SessionsScreen", sessionsMenuParams);
            }
            else
            {
                LayerManager.OpenLayer("OnlinePlayNotAllowedDialog", null);
            }
        }

        private void OnPlaySystemLink()
        {
            CloseThisLayer();

            CSessionsMenu.COpenParams sessionsMenuParams = new CSessionsMenu.COpenParams();
            sessionsMenuParams.XboxLive = false;
            sessionsMenuParams.JoinInvitedSession = false;
            LayerManager.OpenLayer("SessionsScreen", sessionsMenuParams);
        }

        private void OnLocalFocus(bool gain)
        {
            HideWindow("LocalHelp", !gain);
        }

        private void OnXboxLiveFocus(bool gain)
        {
            HideWindow("XboxLiveHelp", !gain);
            // FullVersion is visible only while this button has focus in the demo version.
            HideWindow("FullVersion", !gain || !CPlatform.IsDemoVersion);
        }

        private void OnSystemLinkFocus(bool gain)
        {
            HideWindow("SystemLinkHelp", !gain);
            HideWindow("FullVersion", !gain || !CPlatform.IsDemoVersion);
        }
    }
}
