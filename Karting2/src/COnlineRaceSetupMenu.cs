/*
 * Runs the lobby screen of an online race and keeps every player's race and vehicle settings in
 * step over the session. Only the host can change the track, direction, laps and collisions
 * spinners. Each change is broadcast as a race-setup message, and clients apply received values to
 * their own spinners. Update drains incoming messages every frame and shows whether a race is
 * already running. Every 800 ms it also redraws the player slots and leaves the menu if the
 * session has ended. Local players are flagged ready while the screen is open, and starting or
 * quitting passes through confirmation steps that differ for host and client.
 */
using Engine;
using Engine.Games;
using Engine.Gui;
using Engine.Input;
using Engine.Physics;
using Engine.Online;
using Engine.Games.Racing;

namespace Karting2
{
    public class COnlineRaceSetupMenu : CRaceSetupMenu
    {
        /// <summary>
        /// Codes read from CMessage.Code to choose a handler in ReceiveMessages; a message with any
        /// other code is ignored on receipt.
        /// </summary>
        internal const int MsgRaceSetup = 200;
        internal const int MsgVehicleSetup = 201;
        private const int MsgStartRace = 202;

        /// <summary>
        /// Accumulates frame time in Update and is cleared on open and each time it passes 800 ms.
        /// </summary>
        private TTime mRefreshTimer;

        public COnlineRaceSetupMenu(CLayerParams param)
            : base(param)
        {
        }

        private ISession Session
        {
            get { return Engine.Online.API.SessionManager.Session; }
        }

        protected override void OnOpen(object param)
        {
            ISession session = Session;
            // With no session both flags are false, so the start button is hidden and every setup
            // spinner is disabled.
            bool isHost = (session != null) && session.IsHost;
            bool isXboxLive = (session != null) && session.IsXboxLive;

            HideWindow("StartRace", !isHost);
            EnableButton("Track", isHost);
            EnableButton("ReverseTrack", isHost);
            EnableButton("Laps", isHost);
            EnableButton("Collisions", isHost);
            RegisterSpinnerCallback("Collisions", OnCollisionSelection);
            HideWindow("RaceInProgress", true);
            // Invite and the three-button footer appear only for Xbox Live sessions; other
            // sessions show the two-button footer instead.
            HideWindow("Invite", !isXboxLive);
            HideWindow("FooterABX", !isXboxLive);
            HideWindow("FooterAB", isXboxLive);

            if (session != null)
                session.LocalPlayersReady = true;

            base.OnOpen(param);
            // Fills the player slots at once rather than waiting for the first timer tick; the
            // timer is then reset, so the next refresh comes a full interval later.
            RefreshPlayersList();
            mRefreshTimer.Clear();
        }

        /// <summary>
        /// Gives this player the host controls but sends no race-setup message, so other players
        /// keep their current values until the next spinner change.
        /// </summary>
        public void OnHostChanged()
        {
            HideWindow("StartRace", false);
            EnableButton("Track", true);
            EnableButton("ReverseTrack", true);
            EnableButton("Laps", true);
            EnableButton("Collisions", true);
        }

        protected override void OnClose(bool closingAllLayers)
        {
            RegisterSpinnerCallback("Collisions", null);
            base.OnClose(closingAllLayers);

            ISession session = Session;
            // Cleared after the base close, so the session stops counting the local players as
            // ready once they leave the lobby.
            if (session != null)
                session.LocalPlayersReady = false;
        }

        protected override void OnCancel(TAction action, EControllerId controllerId)
        {
            // Skips the base cancel. The quit dialog receives OnConfirmQuitSession as its confirm
            // callback, and that method performs the base cancel and the disconnect.
            Engine.Gui.API.LayerManager.OpenLayer("QuitSessionDialog", new CDialogParams(OnConfirmQuitSession, null));
        }

        protected override void OnXButtonPressed(TAction action, EControllerId controllerId)
        {
            base.OnXButtonPressed(action, controllerId);

            ISession session = Session;
            IController controller = Engine.Input.API.ControllerManager.GetActiveController();

            if (session != null && session.IsXboxLive && controller != null)
            {
                // Any exception from showing the invite is caught and dropped, leaving the lobby
                // as it was.
                try
                {
                    Microsoft.Xna.Framework.GamerServices.Guide.ShowGameInvite(controller.PlayerIndex, null);
                }
                catch
                {
                }
            }
        }

        public void OnSessionEnded()
        {
            OnConfirmQuitSession();
        }

        #region Display players list

        /// <summary>
        /// Walks slots Player1, Player2 and so on until a PlayerNName label is missing, so the
        /// number of slots comes from the layout. Each slot is blanked first, then filled if the
        /// session has that many players. For example, with 3 players and 4 slots, slot 4 stays
        /// empty and the loop ends at the missing Player5Name.
        /// </summary>
        public void RefreshPlayersList()
        {
            bool nextPlayerExists = true;
            int playerIndex = 0;

            while (nextPlayerExists)
            {
                nextPlayerExists = false;

                string prefix = "Player" + (playerIndex + 1).ToString();
                CLabel nameLabel = (GetWindow(prefix + "Name") as CLabel);

                if (nameLabel != null)
                {
                    nextPlayerExists = true;
                    string readyIcon = prefix + "IconReady";
                    string busyIcon = prefix + "IconBusy";

                    HideWindow(readyIcon, true);
                    HideWindow(busyIcon, true);
                    nameLabel.Text = null;

                    ISession session = Session;

                    if (session != null && playerIndex < session.AllPlayersCount)
                    {
                        IPlayer player = session.GetPlayerByIndex(playerIndex);

                        if (player != null)
                        {
                            nameLabel.Text = new System.Text.StringBuilder(player.Name);
                            // Exactly one of the two icons is shown: ready when the player reports
                            // ready, busy otherwise.
                            HideWindow(player.IsReady ? readyIcon : busyIcon, false);
                        }
                    }
                }

                ++playerIndex;
            }
        }

        #endregion // Display players list


        #region Updates

        public override void Update(TTime elapsed)
        {
            base.Update(elapsed);

            // Messages are drained every frame, while the slower player-list refresh below waits
            // for the timer.
            ReceiveMessages();
            UpdateRaceInProgressDisplay();

            mRefreshTimer += elapsed;

            // Time from several frames adds up in the timer; once more than 800 ms has built up,
            // the slots are redrawn and the timer restarts from zero.
            if (mRefreshTimer.Milliseconds > 800)
            {
                mRefreshTimer.Clear();
                RefreshPlayersList();

                ISession session = Session;
                // An ended session takes the same quit path as confirming the quit dialog.
                if (session != null && session.HasEnded)
                    OnSessionEnded();
            }
        }

        private void UpdateRaceInProgressDisplay()
        {
            ISession session = Session;
            bool visible = (session != null) && session.IsPlaying;
            HideWindow("RaceInProgress", !visible);
        }

        #endregion // Updates


        #region Button callbacks

        /// <summary>
        /// On the host, if everyone is ready and there is more than one player, the race starts at
        /// once. If the host is alone, NotEnoughPlayersDialog lets the host confirm starting
        /// anyway. If anyone is not ready, PlayersNotReadyDialog opens and nothing starts. Clients
        /// skip these checks and start directly, which happens when the host's start message
        /// arrives through ReceiveMessages. With no session, nothing happens.
        /// </summary>
        protected override void OnStartRace()
        {
            ISession session = Session;
            
            if (session != null)
            {
                if (session.IsHost)
                {
                    if (session.AreAllPlayersReady)
                    {
                        if (session.AllPlayersCount > 1)
                        {
                            OnConfirmStartRace();
                        }
                        else
                        {
                            Engine.Gui.API.LayerManager.OpenLayer("NotEnoughPlayersDialog", new CDialogParams(OnConfirmStartRace, null));
                        }
                    }
                    else
                    {
                        Engine.Gui.API.LayerManager.OpenLayer("PlayersNotReadyDialog");
                    }
                }
                else
                {
                    OnConfirmStartRace();
                }
            }
        }

        private void OnConfirmStartRace()
        {
            ISession session = Session;

            if (session != null)
            {
                if (session.IsHost)
                {
                    // Only the host broadcasts the start code and starts the session's game;
                    // clients reach this method through that message.
                    session.SendMessageToAllPlayers(EMessageTarget.Local, new CMessage(MsgStartRace, true, true, false));
                    session.StartGame();
                }
            }

            // Every player, host or client, runs the base start.
            base.OnStartRace();

            // A Collisions spinner value of 0 enables collisions and any other value disables
            // them; the setting is applied after the race has been started.
            Engine.Physics.API.Simulator.EnableCollisions(1, 1, GetSpinnerValue("Collisions") == 0);
        }

        private void OnConfirmQuitSession()
        {
            // Leaves the menu through the base cancel first, then drops the session connection.
            base.OnCancel(default(TAction), EControllerId.Controller1);
            Engine.Online.API.SessionManager.Disconnect();
        }

        #endregion // Button callbacks

        
        #region Vehicle setup

        protected override void OnOpenVehicleSetupMenu()
        {
            base.OnOpenVehicleSetupMenu();
        }

        protected override void OnCloseVehicleSetupMenu()
        {
            base.OnCloseVehicleSetupMenu();
            // Sends this player's vehicle choice to all players once the vehicle setup menu
            // closes, so only the final selection is shared.
            SendVehicleSetupMessage(null);
        }

        #endregion // Vehicle setup


        #region Spinner callbacks

        protected override void OnTrackSelection(CSpinner spinner, int spinnerValue)
        {
            base.OnTrackSelection(spinner, spinnerValue);
            // Sends only when hosting; on clients SendRaceSetupMessage does nothing.
            SendRaceSetupMessage(null);
        }

        protected override void OnReverseTrack(CSpinner spinner, int spinnerValue)
        {
            base.OnReverseTrack(spinner, spinnerValue);
            SendRaceSetupMessage(null);
        }

        protected override void OnLapSelection(CSpinner spinner, int spinnerValue)
        {
            base.OnLapSelection(spinner, spinnerValue);
            SendRaceSetupMessage(null);
        }

        /// <summary>
        /// Has no base handler; the collisions value is read only when a setup message is built and
        /// when the race starts.
        /// </summary>
        private void OnCollisionSelection(CSpinner spinner, int spinnerValue)
        {
            SendRaceSetupMessage(null);
        }

        #endregion // Spinner callbacks


        #region Network messages

        /// <summary>
        /// Reads only the first local player's queue and handles messages until none remain; null
        /// messages and unknown codes are skipped. Returns true whenever a session exists, whether
        /// or not any message arrived.
        /// </summary>
        private bool ReceiveMessages()
        {
            ISession session = Session;
            if (session != null)
            {
                IPlayer player = session.FirstLocalPlayer;

                if (player != null)
                {
                    while (player.MessagesAvailable)
                    {
                        CMessage message = player.RetrieveMessage();

                        if (message != null)
                        {
                            switch (message.Code)
                            {
                                case MsgStartRace:
                                    OnStartRace();
                                    break;

                                case MsgRaceSetup:
                                    // A message with this code that isn't a CRaceSetupMessage
                                    // arrives here as null and the handler ignores it.
                                    OnRaceSetupMessage(message as CRaceSetupMessage);
                                    break;

                                case MsgVehicleSetup:
                                    OnVehicleSetupMessage(message as CVehicleSetupMessage);
                                    break;
                            }
                        }
                    }
                }

                return true;
            }

            return false;
        }

        private void OnRaceSetupMessage(CRaceSetupMessage msg)
        {
            if (msg != null)
            {
                SetSpinnerValue("Track", msg.TrackSpinnerValue);
                SetSpinnerValue("ReverseTrack", msg.ReverseSpinnerValue);
                SetSpinnerValue("Laps", msg.LapsSpinnerValue);
                SetSpinnerValue("Collisions", msg.CollisionsSpinnerValue);

                // Calls the base handlers rather than this class's overrides, so applying a
                // received setup never goes through SendRaceSetupMessage. Collisions has no base
                // handler and is only set on its spinner.
                base.OnTrackSelection(GetWindow("Track") as CSpinner, msg.TrackSpinnerValue);
                base.OnReverseTrack(GetWindow("ReverseTrack") as CSpinner, msg.ReverseSpinnerValue);
                base.OnLapSelection(GetWindow("Laps") as CSpinner, msg.LapsSpinnerValue);
            }
        }

        /// <summary>
        /// Sends only when hosting. A null destination broadcasts the four current spinner values
        /// to everyone; otherwise only destPlayer receives them.
        /// </summary>
        public void SendRaceSetupMessage(IPlayer destPlayer)
        {
            ISession session = Session;
            if (session != null && session.IsHost)
            {
                CRaceSetupMessage msg = new CRaceSetupMessage();

                msg.TrackSpinnerValue = GetSpinnerValue("Track");
                msg.ReverseSpinnerValue = GetSpinnerValue("ReverseTrack");
                msg.LapsSpinnerValue = GetSpinnerValue("Laps");
                msg.CollisionsSpinnerValue = GetSpinnerValue("Collisions");

                if (destPlayer != null)
                    session.SendMessageToPlayer(EMessageTarget.Local, msg, destPlayer);
                else
                    session.SendMessageToAllPlayers(EMessageTarget.Local, msg);
            }
        }
        
        private void OnVehicleSetupMessage(CVehicleSetupMessage msg)
        {
            if (msg != null)
            {
                ISession session = Engine.Online.API.SessionManager.Session;
                IPlayer player = (session != null) ? session.GetPlayerById(msg.PlayerId) : null;

                if (player != null)
                {
                    // Updates the remote driver's appearance only when the sender is a known
                    // player whose CustomData is a CRemoteDriverProperties; otherwise the message
                    // is dropped.
                    CRemoteDriverProperties properties = player.CustomData as CRemoteDriverProperties;

                    if (properties != null)
                    {
                        properties.AvatarDescription = msg.AvatarDescription;
                        properties.VehicleModelIndex = msg.VehicleModelIndex;
                        properties.VehicleTextureIndex = msg.VehicleTextureIndex;
                    }
                }
            }
        }

        /// <summary>
        /// Any player can send this, not only the host. It needs a session, an active controller
        /// with CProfileData and a first local player; if any of these is missing, nothing is sent.
        /// The message carries the profile's vehicle model and texture indices and the controller's
        /// avatar, under the local player's id.
        /// </summary>
        public void SendVehicleSetupMessage(IPlayer destPlayer)
        {
            ISession session = Session;
            IController controller = Engine.Input.API.ControllerManager.GetActiveController();

            if (session != null && controller != null)
            {
                CProfileData profile = controller.ProfileData as CProfileData;
                IPlayer player = session.FirstLocalPlayer;

                if (profile != null && player != null)
                {
                    CVehicleSetupMessage msg = new CVehicleSetupMessage();
                    msg.PlayerId = player.Id;
                    msg.VehicleModelIndex = profile.VehicleModelIndex;
                    msg.VehicleTextureIndex = profile.VehicleTextureIndex;
                    msg.AvatarDescription = controller.Avatar;

                    if (destPlayer != null)
                        session.SendMessageToPlayer(EMessageTarget.Local, msg, destPlayer);
                    else
                        session.SendMessageToAllPlayers(EMessageTarget.Local, msg);
                }
            }
        }

        #endregion // Network messages
    }
}
