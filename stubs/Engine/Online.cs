// Part of the engine stand-in (stubs/Engine): stands in for Xbox Live and System Link sessions,
// inside this one process and with no network traffic. Sessions hosted by other consoles, their
// players and invitations exist only where a test adds them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Engine.Gui;
using Engine.Input;
using Engine.Input.API;
using Engine.Online.API;

namespace Engine.Online
{
    public enum EMessageTarget
    {
        Local
    }

    public class CMessage
    {
        public CMessage(int code, bool reliable, bool inOrder, bool toHost)
        {
            Code = code;
        }

        public int Code { get; }
    }

    public interface IPlayer
    {
        byte Id { get; }
        string Name { get; }
        bool IsLocal { get; }
        bool IsReady { get; }
        object CustomData { get; set; }
        bool MessagesAvailable { get; }
        CMessage RetrieveMessage();
    }

    public interface ISession
    {
        bool IsHost { get; }
        bool IsXboxLive { get; }
        bool IsPlaying { get; }
        bool HasEnded { get; }
        bool AreAllPlayersReady { get; }
        bool LocalPlayersReady { set; }
        int AllPlayersCount { get; }
        IPlayer FirstLocalPlayer { get; }
        IPlayer GetPlayerByIndex(int index);
        IPlayer GetPlayerById(byte id);
        void SendMessageToAllPlayers(EMessageTarget target, CMessage message);
        void SendMessageToPlayer(EMessageTarget target, CMessage message, IPlayer player);
        void StartGame();
        void EndGame();
    }

    public interface ISessionEventHandler
    {
        void OnPlayerJoinedSession(IPlayer player, ISession session);
        void OnPlayerLeftSession(IPlayer player, ISession session);
        void OnGameStarted(ISession session);
        void OnGameEnded(ISession session);
        void OnSessionEnded(ISession session);
        void OnSessionUpdate(TTime elapsed);
        void OnHostChanged(ISession session);
        void OnJoinInvited();
    }

    public interface IInvitationHandler
    {
        void OnInvitationAccepted();
    }

    internal class CPlayer : IPlayer
    {
        private readonly Queue<CMessage> mMessages = new Queue<CMessage>();

        public byte Id { get; set; }
        public string Name { get; set; }
        public bool IsLocal { get; set; }
        public bool IsHost { get; set; }
        public bool IsReady { get; set; }
        public object CustomData { get; set; }

        public bool MessagesAvailable
        {
            get { return mMessages.Count > 0; }
        }

        public CMessage RetrieveMessage()
        {
            return (mMessages.Count > 0) ? mMessages.Dequeue() : null;
        }

        public void Receive(CMessage message)
        {
            mMessages.Enqueue(message);
        }
    }

    // A session: its players, their ready flags and message queues. It raises the events on the
    // handler the sessions menu gave it.
    internal class CSession : ISession
    {
        private readonly List<CPlayer> mPlayers = new List<CPlayer>();
        private byte mNextId;

        public bool IsHost { get; set; }
        public bool IsXboxLive { get; set; }
        public bool IsPlaying { get; private set; }
        public bool HasEnded { get; private set; }
        public int Version { get; set; }
        public ISessionEventHandler Handler { get; set; }

        public bool AreAllPlayersReady
        {
            get { return mPlayers.All(p => p.IsReady); }
        }

        public bool LocalPlayersReady
        {
            set
            {
                foreach (CPlayer player in mPlayers.Where(p => p.IsLocal))
                    player.IsReady = value;
            }
        }

        public int AllPlayersCount
        {
            get { return mPlayers.Count; }
        }

        public IPlayer FirstLocalPlayer
        {
            get { return mPlayers.Find(p => p.IsLocal); }
        }

        public string HostName
        {
            get { return mPlayers.Find(p => p.IsHost)?.Name; }
        }

        public IPlayer GetPlayerByIndex(int index)
        {
            return (index >= 0 && index < mPlayers.Count) ? mPlayers[index] : null;
        }

        public IPlayer GetPlayerById(byte id)
        {
            return mPlayers.Find(p => p.Id == id);
        }

        // Every player on other consoles gets the message.
        public void SendMessageToAllPlayers(EMessageTarget target, CMessage message)
        {
            foreach (CPlayer player in mPlayers.Where(p => !p.IsLocal))
                player.Receive(message);
        }

        public void SendMessageToPlayer(EMessageTarget target, CMessage message, IPlayer player)
        {
            (player as CPlayer)?.Receive(message);
        }

        public void StartGame()
        {
            IsPlaying = true;
            Handler?.OnGameStarted(this);
        }

        public void EndGame()
        {
            IsPlaying = false;
            Handler?.OnGameEnded(this);
        }

        // A player joins and the handler hears of it.
        public CPlayer AddPlayer(string name, bool isLocal, bool isHost = false)
        {
            CPlayer player = new CPlayer { Id = mNextId++, Name = name, IsLocal = isLocal, IsHost = isHost, IsReady = !isLocal };
            mPlayers.Add(player);
            Handler?.OnPlayerJoinedSession(player, this);
            return player;
        }

        // A player leaves; when the host leaves, this console becomes the host.
        public void RemovePlayer(IPlayer player)
        {
            CPlayer leaving = player as CPlayer;
            if (leaving == null || !mPlayers.Remove(leaving))
                return;
            Handler?.OnPlayerLeftSession(leaving, this);
            if (leaving.IsHost && !IsHost)
            {
                IsHost = true;
                ((CPlayer)FirstLocalPlayer).IsHost = true;
                Handler?.OnHostChanged(this);
            }
        }

        public void End()
        {
            HasEnded = true;
            IsPlaying = false;
            Handler?.OnSessionEnded(this);
        }
    }

}

namespace Engine.Gui
{
    using Engine.Online;

    // The session browser: lists the sessions found in the labels Session1, Session2, ...; X
    // hosts, A joins the focused one, Y searches again, B goes back.
    public class CSessionsMenu : CMenu
    {
        public class COpenParams
        {
            public bool XboxLive { get; set; }
            public bool JoinInvitedSession { get; set; }
        }

        private bool mXboxLive;
        private List<CSession> mSessions = new List<CSession>();
        private int mFocus;
        private int mFirstRow;
        private TTime mSinceScroll;

        public CSessionsMenu(CLayerParams param) : base(param)
        {
        }

        public TTime ScrollingDelay { get; set; }
        public string XboxLiveTitleLabel { get; set; }
        public string SystemLinkTitleLabel { get; set; }
        public string StatusLabel { get; set; }
        public string SessionInfoFormat { get; set; }
        public int MaxPlayers { get; set; }
        public int MaxLocalPlayers { get; set; }

        // True when a session has the focus.
        public bool ShowFocus
        {
            get { return mFocus < mSessions.Count; }
        }

        protected virtual ISessionEventHandler SessionEventHandler
        {
            get { return null; }
        }

        protected virtual void OpenOnlineGameModeLayer()
        {
        }

        protected virtual void OpenVersionMismatchDialog(bool olderVersion)
        {
        }

        protected virtual void ShowUpArrow(bool show)
        {
        }

        protected virtual void ShowDownArrow(bool show)
        {
        }

        protected virtual void ShowButtons(bool show)
        {
        }

        protected override void OnOpen(object param)
        {
            base.OnOpen(param);
            COpenParams openParams = param as COpenParams ?? new COpenParams();
            mXboxLive = openParams.XboxLive;
            HideWindow(XboxLiveTitleLabel, !mXboxLive);
            HideWindow(SystemLinkTitleLabel, mXboxLive);

            if (openParams.JoinInvitedSession && SessionManager.InvitedSession != null)
                Join(SessionManager.InvitedSession);
            else
                Refresh();
        }

        public override void Update(TTime elapsed)
        {
            mSinceScroll += elapsed;
            base.Update(elapsed);
        }

        private void Refresh()
        {
            mSessions = SessionManager.FindSessions(mXboxLive);
            mFocus = 0;
            mFirstRow = 0;
            ChangeLabelText(StatusLabel, new StringBuilder(mSessions.Count == 0 ? "No sessions found" : mSessions.Count + " sessions found"));
            ShowSessions();
        }

        private void ShowSessions()
        {
            List<CLabel> rows = Labels("Session");
            for (int i = 0; i < rows.Count; ++i)
            {
                int index = mFirstRow + i;
                CSession session = (index < mSessions.Count) ? mSessions[index] : null;
                rows[i].Text = (session == null) ? null : new StringBuilder((index == mFocus ? "> " : "  ") +
                    String.Format(SessionInfoFormat, session.HostName, session.AllPlayersCount, MaxPlayers, "v" + session.Version, session.IsPlaying ? "racing" : "waiting"));
            }
            ShowUpArrow(mFirstRow > 0);
            ShowDownArrow(mFirstRow + rows.Count < mSessions.Count);
            ShowButtons(true);
        }

        // Joins after the version check, then opens the online game mode.
        private void Join(CSession session)
        {
            if (session.Version != SessionManager.Version)
            {
                OpenVersionMismatchDialog(session.Version < SessionManager.Version);
                return;
            }
            CloseThisLayer();
            SessionManager.Join(session, SessionEventHandler);
            OpenOnlineGameModeLayer();
        }

        internal override void HandleKey(TAction action, EControllerId controllerId)
        {
            if (ControllerManager.GetActiveController(controllerId) == null)
                return;
            if (action.Button == "up" || action.Button == "down")
            {
                int focus = mFocus + (action.Button == "up" ? -1 : 1);
                if (mSinceScroll.Milliseconds >= ScrollingDelay.Milliseconds && focus >= 0 && focus < mSessions.Count)
                {
                    mSinceScroll.Clear();
                    mFocus = focus;
                    mFirstRow = Math.Clamp(mFirstRow, mFocus - Labels("Session").Count + 1, mFocus);
                    ShowSessions();
                }
            }
            else
            {
                base.HandleKey(action, controllerId);
            }
        }

        protected override void OnAccept(TAction action, EControllerId controllerId)
        {
            base.OnAccept(action, controllerId);
            if (ShowFocus)
                Join(mSessions[mFocus]);
        }

        protected override void OnXButtonPressed(TAction action, EControllerId controllerId)
        {
            base.OnXButtonPressed(action, controllerId);
            CloseThisLayer();
            SessionManager.Create(mXboxLive, SessionEventHandler);
            OpenOnlineGameModeLayer();
        }

        protected override void OnYButtonPressed(TAction action, EControllerId controllerId)
        {
            base.OnYButtonPressed(action, controllerId);
            Refresh();
        }
    }
}

namespace Engine.Online.API
{
    public static class SessionManager
    {
        internal const int Version = 1;

        private static CSession sSession;
        private static readonly List<CSession> sNetworkSessions = new List<CSession>();

        public static ISession Session
        {
            get { return sSession; }
        }

        internal static IInvitationHandler InvitationHandler { get; set; }
        internal static CSession InvitedSession { get; private set; }

        internal static void Reset()
        {
            sSession = null;
            sNetworkSessions.Clear();
            InvitationHandler = null;
            InvitedSession = null;
        }

        // A session that another console hosts, with its host player; for tests.
        internal static CSession AddNetworkSession(string hostName, bool xboxLive, int version = Version)
        {
            CSession session = new CSession { IsXboxLive = xboxLive, Version = version };
            session.AddPlayer(hostName, false, true);
            sNetworkSessions.Add(session);
            return session;
        }

        // An invitation accepted in the guide: the game's handler joins the invited session.
        internal static void AcceptInvitation(string hostName)
        {
            InvitedSession = AddNetworkSession(hostName, true);
            InvitationHandler?.OnInvitationAccepted();
        }

        internal static List<CSession> FindSessions(bool xboxLive)
        {
            return sNetworkSessions.Where(s => s.IsXboxLive == xboxLive && !s.HasEnded).ToList();
        }

        internal static void Create(bool xboxLive, ISessionEventHandler handler)
        {
            sSession = new CSession { IsHost = true, IsXboxLive = xboxLive, Version = Version };
            sSession.AddPlayer(ControllerManager.GetActiveController().ProfileName, true, true);
            sSession.Handler = handler;
        }

        internal static void Join(CSession session, ISessionEventHandler handler)
        {
            sNetworkSessions.Remove(session);
            sSession = session;
            session.Handler = handler;
            for (int i = 0; i < session.AllPlayersCount; ++i)
                handler?.OnPlayerJoinedSession(session.GetPlayerByIndex(i), session);
            session.AddPlayer(ControllerManager.GetActiveController().ProfileName, true);
        }

        public static void Disconnect()
        {
            sSession = null;
        }

        internal static void Update(TTime elapsed)
        {
            sSession?.Handler?.OnSessionUpdate(elapsed);
        }
    }
}
