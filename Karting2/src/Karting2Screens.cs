namespace Karting2
{
using System;
using System.Text;
using Engine;
using Engine.Audio;
using Engine.Audio.API;
using Engine.Online;
using Engine.Online.API;
using Engine.Games.Racing;
using Engine.Games;
using Engine.Graphics;
using Engine.Graphics.API;
using Engine.Gui;
using Engine.Gui.API;
using Engine.Input;
using Engine.Input.API;

/// <summary>
/// Show the race setup screen allowing the player to select track and options
/// </summary>
public class CRaceSetupMenu : CMenu
{
	/// <summary>
	/// Constructor
	/// </summary>
	///
	public
	CRaceSetupMenu( CLayerParams param ): base( param )
	{
        mGameMode = null;
    }

	#region ILayer members

	protected override void OnOpen( object param )
	{
		RegisterButtonCallback( "StartRace", OnStartRace );
		RegisterButtonCallback( "VehicleSetup", OnOpenVehicleSetupMenu );
		RegisterSpinnerCallback( "Track", OnTrackSelection );
		RegisterSpinnerCallback( "ReverseTrack", OnReverseTrack );
		RegisterSpinnerCallback( "Laps", OnLapSelection );

        mVehicleSetupMenuIsOpen = false;

        mGameMode = param as IGameMode;
        if( mGameMode != null )
        {
            HideWindow( "SingleRaceTitle",  !mGameMode.IsSingleRace );
            HideWindow( "TimeTrialTitle",   !mGameMode.IsTimeTrial );
            HideWindow( "SplitScreenTitle", !mGameMode.IsSplitScreen );
            HideWindow( "OnlineRaceTitle",  !mGameMode.IsOnlineRace );

            if( mGameMode.IsTimeTrial )
            {
                // Time trials are always run forward, so the reverse option is turned off and set
                // to 0. Online races leave the button as it was.
                EnableButton( "ReverseTrack", false );
                SetSpinnerValue( "ReverseTrack", 0 );
            }
            else if( !mGameMode.IsOnlineRace )
            {
                EnableButton( "ReverseTrack", true );
            }

            // Difficulty is shown and hooked up only for single races. OnClose clears its callback
            // in every mode anyway.
            HideWindow( "Difficulty", !mGameMode.IsSingleRace );
            if( mGameMode.IsSingleRace )
            {
                RegisterSpinnerCallback( "Difficulty", OnDifficultySelection );
            }

            // The same name is used to open the setup layer and to check later whether it is still
            // open.
            mVehicleSetupMenuName = mGameMode.IsSplitScreen ? "TwoPlayerVehicleSetupScreen" : "VehicleSetupScreen";
        }

        HideWindow( "FullVersion", true );
        EnableButton( "StartRace", true );

		base.OnOpen( null );
	}

	protected override void OnClose( bool closingAllLayers )
	{
		RegisterButtonCallback( "StartRace", null );
		RegisterButtonCallback( "VehicleSetup", null );
		RegisterSpinnerCallback( "Track", null );
		RegisterSpinnerCallback( "ReverseTrack", null );
		RegisterSpinnerCallback( "Laps", null );
		RegisterSpinnerCallback( "Difficulty", null );

        if( mGameMode != null )
        {
            mGameMode = null;
        }

		base.OnClose( closingAllLayers );
	}

    protected override void OnCancel( TAction action, EControllerId controllerId )
	{
        base.OnCancel( action, controllerId );

        if( mGameMode != null )
        {
            mGameMode.OnCancelRaceSetup();
        }

        CloseThisLayer();
	}

	public override void Update( TTime elapsed )
	{
        base.Update( elapsed );

        // Nothing here is told when the vehicle setup layer closes, so its state is checked every
        // frame. OnCloseVehicleSetupMenu runs once, on the first frame after the layer is gone.
        if( mVehicleSetupMenuIsOpen && !LayerManager.LayerIsOpen( mVehicleSetupMenuName ) )
        {
            mVehicleSetupMenuIsOpen = false;
            OnCloseVehicleSetupMenu();
        }
	}

	#endregion

	#region Callbacks

	protected virtual void OnStartRace()
	{
        if( mVehicleSetupMenuIsOpen )
        {
            LayerManager.CloseLayer( mVehicleSetupMenuName );
            mVehicleSetupMenuIsOpen = false;
        }

        if( mGameMode != null )
        {
            mGameMode.StartRace();
        }

        RegisterButtonCallback( "StartRace", null ); // avoid restarting our race after resume

        CloseThisLayer();
	}

	protected virtual void OnOpenVehicleSetupMenu()
	{
        LayerManager.OpenLayer( mVehicleSetupMenuName );
	    mVehicleSetupMenuIsOpen = true;
	}

	protected virtual void OnCloseVehicleSetupMenu()
    {
    }

    protected virtual void OnTrackSelection( CSpinner spinner, int spinnerValue )
    {
        if( mGameMode != null )
        {
            // SelectRace resets the race params for the new track, so the reverse flag, lap count
            // and difficulty chosen earlier are saved here and written back after the call. Without
            // this, changing track would undo the player's other choices.
            bool reverseEnabled = mGameMode.CurrentRaceParams.ReverseTrack;
            int lapCount = mGameMode.CurrentRaceParams.LapCount;
            int difficulty = mGameMode.CurrentRaceParams.Difficulty;

            mGameMode.SelectRace( spinnerValue );

            mGameMode.CurrentRaceParams.ReverseTrack = reverseEnabled;
            mGameMode.CurrentRaceParams.LapCount = lapCount;
            mGameMode.CurrentRaceParams.Difficulty = difficulty;

            CTrackParams track = CDatabase.Singleton.GetTrackParams( mGameMode.CurrentRaceParams.TrackName );
            if( track != null )
            {
                CWindow map = GetWindow( "Minimap" );
                if( map != null )
                {
                    map.TextureName = track.MiniMap;
                }

                HideWindow( "LockedPanel", true );
                HideWindow( "FullVersion", true );
                EnableButton( "StartRace", true );

                // In the demo, tracks not available in the demo still preview their minimap, but
                // Start Race is disabled.
                if( !track.AvailableInDemo && CPlatform.IsDemoVersion )
                {
                    HideWindow( "LockedPanel", false );
                    HideWindow( "FullVersion", false );
                    EnableButton( "StartRace", false );
                }
            }
        }
    }

    protected virtual void OnReverseTrack( CSpinner spinner, int spinnerValue )
    {
        if( mGameMode != null )
        {
            // Any non-zero spinner value means reverse.
            mGameMode.CurrentRaceParams.ReverseTrack = spinnerValue == 0 ? false : true;
        }
    }

    protected virtual void OnLapSelection( CSpinner spinner, int spinnerValue )
    {
        if( mGameMode != null && spinner != null )
        {
            int lapCount = spinner.CurrentLabel.StringToInt();
            // The lap count is read from the label text and held at a minimum of one lap.
            mGameMode.CurrentRaceParams.LapCount = CMath.Max( lapCount, 1 );
        }
    }

    private void OnDifficultySelection( CSpinner spinner, int spinnerValue )
    {
        if( mGameMode != null )
        {
            mGameMode.CurrentRaceParams.Difficulty = spinnerValue;
        }
    }

	#endregion

    private IGameMode mGameMode;
    private string mVehicleSetupMenuName;
    private bool mVehicleSetupMenuIsOpen;
}

public class CCountdownWindow : CLayer, ICountdownLayer
{
	public CCountdownWindow( CLayerParams param ): base( param )
	{
        Paused = false;
    }

    public bool Paused { get; set; }

    private void ShowLights( string label, bool show1, bool show2, bool show3  )
    {
        // The light windows are named by colour plus 1 to 3, for example "Red2".
        HideWindow( label + "1", !show1 );
        HideWindow( label + "2", !show2 );
        HideWindow( label + "3", !show3 );
    }

    protected override void OnOpen( object param )
	{
		base.OnOpen( param );

	    mTimer.Clear();
	    mColor = EColor.Black;

        // All three lights start black. Red and green are turned on step by step in Update.
        ShowLights( "Black", true, true, true );
        ShowLights( "Red", false, false, false );
        ShowLights( "Green", false, false, false );

        SoundPlayer.PlaySound( "CountdownReady" );
	}

	protected override void OnClose( bool closingAllLayers )
	{
		base.OnClose( closingAllLayers );
	}

	public override void Update( TTime elapsed )
	{
	    // The timer does not advance while the layer is paused or fading, so a pause never
	    // shortens a light step.
	    if( !Paused && !IsFadingIn && !IsFadingOut )
        {
            mTimer += elapsed;
            // The lights move one step each time more than 1000 ms has built up: Black, Red1,
            // Red2, Red3, Green, and then the layer closes. That makes about five seconds from
            // open to close, and GreenLight is true only during the last second.
            if( mTimer.Milliseconds > 1000 )
            {
                // Clear drops any time beyond 1000 ms, so a long frame does not carry over into
                // the next step.
                mTimer.Clear();

                switch( mColor )
                {
                    case EColor.Black:
                        ShowLights( "Black", false, true, true );
                        ShowLights( "Red", true, false, false );
                        mColor = EColor.Red1;
                        SoundPlayer.PlaySound( "Countdown3" );
                        break;

                    case EColor.Red1:
                        ShowLights( "Black", false, false, true );
                        ShowLights( "Red", true, true, false );
                        mColor = EColor.Red2;
                        SoundPlayer.PlaySound( "Countdown2" );
                        break;

                    case EColor.Red2:
                        ShowLights( "Black", false, false, false );
                        ShowLights( "Red", true, true, true );
                        mColor = EColor.Red3;
                        SoundPlayer.PlaySound( "Countdown1" );
                        break;

                    case EColor.Red3:
                        ShowLights( "Red", false, false, false );
                        ShowLights( "Green", true, true, true );
                        mColor = EColor.Green;
                        SoundPlayer.PlaySound( "CountdownGo" );
                        break;

                    case EColor.Green:
                        CloseThisLayer();
                        break;
                }
            }
        }

        base.Update( elapsed );
	}

	public bool GreenLight
	{
		get
		{
			return( mColor == EColor.Green );
		}
	}

	/// <summary>
    /// Sequence of colors
    /// </summary>
    private enum EColor
	{
		Black,			// black lights look gray
		Red1,
		Red2,
		Red3,
		Green
	}

    private TTime mTimer;
    private EColor mColor;
}

/// <summary>
/// Main menu of the game
/// </summary>
public class
CMainMenu : CMenu
{
	/// <summary>
	/// Constructor
	/// </summary>
	///
	public
	CMainMenu( CLayerParams param ): base( param )
	{
    }

	#region ILayer members

	protected override void OnOpen( object param )
	{
        RegisterButtonCallback( "Unlock", OnUnlock );

        HideWindow( "Unlock", !CPlatform.IsDemoVersion );

        mCheckPurchase = false;
        mPurchaseTimer.Clear();

		base.OnOpen( null );
	}

	protected override void OnClose( bool closingAllLayers )
	{
        RegisterButtonCallback( "Unlock", null );

        mCheckPurchase = false;

		base.OnClose( closingAllLayers );
	}

	public override void Update( TTime elapsed )
	{
        if( mCheckPurchase )
        {
            mPurchaseTimer += elapsed;
            // The purchase is checked every 500 ms after the marketplace dialog is shown, because
            // the only sign of a completed purchase is IsDemoVersion turning false. Polling stops
            // once that happens or when the menu closes.
            if( mPurchaseTimer.Milliseconds > 500 )
            {
                mPurchaseTimer.Clear();
                if( !CPlatform.IsDemoVersion )
                {
                    HideWindow( "Unlock", true );
                    mCheckPurchase = false;

                    // Focus is reset because the Unlock button that had focus has just been
                    // hidden.
                    ClearFocus();
                    ResetFocus();

                    LayerManager.OpenLayer( "PurchaseConfirmationDialog" );
                }
            }
        }

        base.Update( elapsed );
	}

	#endregion

	#region Callbacks

	private void OnUnlock()
	{
        IController controller = ControllerManager.GetActiveController( 0 );
        if( controller != null && controller.CanPurchase )
        {
            // The flag is raised before the marketplace dialog opens, so the polling in Update is
            // already running when the purchase completes.
            mCheckPurchase = true;

            // show the market dialog and wait for purchase
            CPlatform.ShowMarketplaceDialog( controller.PlayerIndex );
        }
        else
        {
            // show a dialog to inform the player that purchases are not allowed
            LayerManager.OpenLayer( "PurchaseNotAllowedDialog" );
        }
	}

	#endregion

    private bool mCheckPurchase;
    private TTime mPurchaseTimer;
}

public class
CInvitationHandler : IInvitationHandler
{
	#region IInvitationHandler members

	public
	void OnInvitationAccepted()
	{
        // close everything in case we receive the invitation from an in-game scene
        LayerManager.CloseAllLayers();

        CSessionsMenu.COpenParams sessionParams = new CSessionsMenu.COpenParams();
        sessionParams.XboxLive = true;
        sessionParams.JoinInvitedSession = true;
        LayerManager.OpenLayer( "SessionsScreen", sessionParams );
	}

	#endregion
}

public class
CSinglePlayerMenu : CMenu
{
	public
	CSinglePlayerMenu( CLayerParams param ): base( param )
	{
    }

	protected override void OnOpen( object param )
	{
        RegisterButtonCallback( "NewChampionship",   OnNewChampionship );
        RegisterButtonCallback( "ResumeChampionship", OnResumeChampionship );

		RegisterFocusCallback( "SingleRace",          OnSingleRaceFocus );
		RegisterFocusCallback( "TimeTrial",           OnTimeTrialFocus );
        RegisterFocusCallback( "NewChampionship",    OnNewChampionshipFocus );
        RegisterFocusCallback( "ResumeChampionship",  OnResumeChampionshipFocus );

		HideWindow( "SingleRaceHelp", true );
		HideWindow( "TimeTrialHelp", true );
        HideWindow( "NewChampionshipHelp", true );
        HideWindow( "ResumeChampionshipHelp", true );

        HideWindow( "FullVersion", true );
        EnableButton( "NewChampionship", !CPlatform.IsDemoVersion );
        // Resume needs the full version and a championship already in progress.
        EnableButton( "ResumeChampionship", !CPlatform.IsDemoVersion && CChampionshipGameMode.InProgress );

        base.OnOpen( null );
	}

	protected override void OnClose( bool closingAllLayers )
	{
        RegisterButtonCallback( "NewChampionship",    null );
        RegisterButtonCallback( "ResumeChampionship",  null );

		RegisterFocusCallback( "SingleRace",          null );
		RegisterFocusCallback( "TimeTrial",           null );
		RegisterFocusCallback( "NewChampionship",    null );
		RegisterFocusCallback( "ResumeChampionship",  null );

		base.OnClose( closingAllLayers );
	}

	private void OnSingleRaceFocus( bool gain )
	{
		HideWindow( "SingleRaceHelp", !gain );
	}

	private void OnTimeTrialFocus( bool gain )
	{
		HideWindow( "TimeTrialHelp", !gain );
	}

	private void OnNewChampionshipFocus( bool gain )
	{
		HideWindow( "NewChampionshipHelp", !gain );
        // The full-version notice shows only while this button has focus and the game is a demo.
        HideWindow( "FullVersion", !gain || !CPlatform.IsDemoVersion );
	}

    private void OnResumeChampionshipFocus( bool gain )
	{
		HideWindow( "ResumeChampionshipHelp", !gain );
        HideWindow( "FullVersion", !gain || !CPlatform.IsDemoVersion );
	}

    private void OnNewChampionship()
    {
        // An existing championship is overwritten only after the player confirms. If none is in
        // progress, the new one starts at once.
        if( CChampionshipGameMode.InProgress )
        {
            LayerManager.OpenLayer( "NewChampionshipDialog",
                                    new CDialogParams( new CDialog.AcceptCallback( OnConfirmOverwrite ), null ) ); 
        }
        else
        {
            OnConfirmOverwrite();
        }
    }

    private void OnConfirmOverwrite()
    {
        // close self
        CloseThisLayer();

        CChampionshipGameMode.COpenParams openParams = new CChampionshipGameMode.COpenParams();
        // Restart tells the championship mode to begin again. Resume opens the mode without
        // parameters.
        openParams.Restart = true;
        LayerManager.OpenLayer( "ChampionshipGameMode", openParams );
    }

    private void OnResumeChampionship()
    {
        // close self
        CloseThisLayer();

        LayerManager.OpenLayer( "ChampionshipGameMode" );
    }
}

/// <summary>
/// Core race systems.
/// </summary>
internal class
COnlineRaceGameMode : CGameMode,
                      ISessionEventHandler
{
    public
    COnlineRaceGameMode( CLayerParams param ) : base( param )
    {
	    IsOnlineRace = true;
    }

    /// <summary>
    /// Get the free camera for use in simulation
    /// </summary>
    protected override IFreeCamera FreeCamera
    {
        get
        {
            return CameraManager.GetCamera<IFreeCamera>( "Free" );
        }
    }

    private ISession Session
    {
        get
        {
            return SessionManager.Session;
        }
    }

    private COnlineRaceSetupMenu RaceSetupMenu
    {
        get
        {
            return LayerManager.GetLayer( "OnlineRaceSetupMenu" ) as COnlineRaceSetupMenu;
        }
    }

	/// <summary>
	/// Called to initialize an object when it's just been made active
	/// </summary>
	protected override void OnOpen( object param )
	{
        base.OnOpen( param );

        ISession session = Session;
        // Host status is read once when the mode opens. OnHostChanged sets it again if hosting
        // moves to this machine.
        IsOnlineHost = (session != null && session.IsHost);

        // show the race setup screen
        LayerManager.OpenLayer( RaceSetupMenu, this );
	}

	protected override void OnClose( bool closingAllLayers )
	{
        // we may be closing before the race setup screen was closed
        base.OnClose( closingAllLayers );

        // When only this mode closes, the player goes back to the multiplayer menu. When all
        // layers close, nothing is reopened.
        if( !closingAllLayers )
        {
            LayerManager.OpenLayer( "MultiplayerMenu" );
        }
    }

    public override void Update( Engine.TTime elapsed )
    {
        base.Update( elapsed );

        // displace the disqualified dialog after the options screen, in case the first local driver
        // is disqualified just after removing the pause menu
        if( FirstLocalDriverDisqualified )
        {
            LayerManager.OpenLayer( "DisqualifiedDialog" );
            QuitRace( false );
        }
    }

    /// <summary>
    /// Quit the current race
    /// </summary>
    public override void QuitRace( bool closingAllLayers )
    {
        // notify our session
        ISession session = Session;
        if( session != null )
        {
            // The host ends the game for everyone, and clients then receive OnGameEnded. A client
            // that is still playing only sends a message.
            if( session.IsHost )
            {
                session.EndGame();
            }
            else if( session.IsPlaying )
            {
                // notify the host about the race quitting
                session.SendMessageToAllPlayers( EMessageTarget.Local, new CMessage( 205, true, false, true ) );
            }
        }

        // Session notification happens before the base quit, while the session state is still the
        // one the race used.
        base.QuitRace( closingAllLayers );

        // close the notification window in case it's open
        LayerManager.CloseLayer( "OnlineNotificationWindow" );

        if( !closingAllLayers )
        {
            // The player goes back to race setup inside the same session instead of leaving the
            // online mode.
            LayerManager.OpenLayer( RaceSetupMenu, this );
        }
    }

	public void OnPlayerJoinedSession( IPlayer player, ISession session )
	{
        if( player != null )
        {
            if( !player.IsLocal )
            {
                // Only remote players get CRemoteDriverProperties attached. Local players are left
                // unchanged.
                player.CustomData = new CRemoteDriverProperties();
            }

            COnlineRaceSetupMenu raceSetupScreen = RaceSetupMenu;
            if( raceSetupScreen != null )
            {
                raceSetupScreen.RefreshPlayersList();

                // send the setup params to the new player if we are the host
                if( session != null )
                {
                    // send race setup params to remote players only
                    if( session.IsHost && !player.IsLocal )
                    {
                        raceSetupScreen.SendRaceSetupMessage( player );
                    }
                    
                    // send vehicle setup params, local or no
                    raceSetupScreen.SendVehicleSetupMessage( player.IsLocal ? null : player );
                }
            }

            // notify the notification window if it's open
            CNotificationWindow notification = LayerManager.GetLayer( "OnlineNotificationWindow" ) as CNotificationWindow;
            if( notification != null && notification.IsOpen )
            {
                notification.AddNotification( player.Name + " has joined the session", 3000 );
            }
        }
    }

    public void OnPlayerLeftSession( IPlayer player, ISession session )
    {
        COnlineRaceSetupMenu raceSetupScreen = RaceSetupMenu;
        if( raceSetupScreen != null )
        {
            raceSetupScreen.RefreshPlayersList();
        }

        if( player != null )
        {
            // remove the player from the paused race
            RemoveDriver( player.Name );
        }

        // notify the notification window if it's open
        CNotificationWindow notification = LayerManager.GetLayer( "OnlineNotificationWindow" ) as CNotificationWindow;
        if( player != null && notification != null && notification.IsOpen )
        {
            notification.AddNotification( player.Name + " has left the session", 3000 );
        }
    }

    public void OnGameStarted( ISession session )
    {
    }

    public void OnGameEnded( ISession session )
    {
        // this event should only be present on clients, since the host makes the call
        if( session != null )
        {
            // Local players are marked ready again so the next race can start.
            session.LocalPlayersReady = true;

            // exit the race in non-host systems
            if( !session.IsHost )
            {
                QuitRace( false );
            }
        }
    }

    public void OnSessionEnded( ISession session )
	{
        LayerManager.OpenLayer( "SessionDisconnectedDialog" );

        // refresh the RaceSetupMenu in case it's open due to an interupted race
        COnlineRaceSetupMenu raceSetupScreen = RaceSetupMenu;
        if( raceSetupScreen != null && raceSetupScreen.IsOpen )
        {
            raceSetupScreen.OnSessionEnded();
        }

        // leave the race session
        if( RaceActive )
        {
            QuitRace( false );
        }
	}

    public void OnSessionUpdate( TTime elapsed )
    {
    }

    public void OnHostChanged( ISession session )
    {
        if( session != null && session.IsHost )
        {
            IsOnlineHost = true;
            COnlineRaceSetupMenu raceSetupScreen = RaceSetupMenu;
            if( raceSetupScreen != null )
            {
                raceSetupScreen.OnHostChanged();
            }

            // notify the notification window if it's open
            CNotificationWindow notification = LayerManager.GetLayer( "OnlineNotificationWindow" ) as CNotificationWindow;
            if( notification != null && notification.IsOpen )
            {
                notification.AddNotification( "You are the new host", 3000 );
            }
        }
    }

    public void OnJoinInvited()
    {
    }
}

/// <summary>
/// Classification display for the carting2 game
/// </summary>
public class
CClassificationDisplay : CClassificationDisplayLayer
{
	public
	CClassificationDisplay( CLayerParams param ) : base( param )
	{
        RankingLabelPrefix   = "Ranking";
        PositionLabelPrefix  = "Position";
        NameLabelPrefix      = "Name";
    }

	/// <summary>
	/// Called to initialize an object when it's just been made active
	/// </summary>
	protected override void OnOpen( object param )
	{
        base.OnOpen( param );
    }

	protected override void OnClose( bool closingAllLayers )
	{
        base.OnClose( closingAllLayers );
    }
}

/// <summary>
/// Race results displayed after every championship race
/// </summary>
public class CChampionshipClassificationScreen : CDialog
{
	public
	CChampionshipClassificationScreen( CLayerParams param ): base( param )
	{
    }

	protected override void OnOpen( object param )
	{
		base.OnOpen( null );

        mCompleted = false;

        COpenParams openParams = param as COpenParams;
        if( openParams != null )
        {
            // if last race in the championship
            mCompleted = openParams.RaceIndex >= openParams.RaceCount - 1;

            // hide the championship title if it's time to show the final results
            HideWindow( "Title", mCompleted );
            HideWindow( "FinalTitle", !mCompleted );

            // do not show the race number if this is the last race in the championship
            ShowRaceNumber( openParams.RaceIndex, openParams.RaceCount );

            // rank race results
            ShowResults( openParams.ChampionshipResults );
        }
    }

	protected override void OnClose( bool closingAllLayers )
	{
		base.OnClose( closingAllLayers );

        // open the championship completed screen
        if( mCompleted && !closingAllLayers )
        {
            LayerManager.OpenLayer( "ChampionshipCompletedDialog" );
        }
    }

    /// <summary>
    /// Show the race number
    /// </summary>
    private void ShowRaceNumber( int index, int total )
    {
        CLabel raceNumber = GetWindow( "RaceNumber" ) as CLabel;
        if( raceNumber != null )
        {
            // The race number stays hidden on the last race, the same condition that sets
            // mCompleted.
            raceNumber.Visible = index < total - 1;

            // example: 1/5
            int i = 5;
            StringBuilder text = raceNumber.Text;

            CStringHelper.CopyNumberDigitsLeftAlign( index+1, text, ref i );
            // The slash is written only when space remains, so a short label text cannot be
            // indexed past its end.
            if( i < text.Length ) text[i++] = '/';
            CStringHelper.CopyNumberDigitsLeftAlign( total, text, ref i );

            CStringHelper.FillString( ' ', text, i );
        }
    }

    /// <summary>
    /// Show the results obtained
    /// </summary>
    private void ShowResults( CRaceResults results )
    {
        // There is one row for each of the Entry1 to Entry8 windows. Results with more than eight
        // entries show only the first eight.
        int maxEntries = 8;
        TTime baseTime = new TTime();

        // display underlying data
        for( int i=0; i<maxEntries; ++i )
        {
            StringBuilder entryText = null;

            // ChampionshipResults must be set whenever COpenParams is passed. Rows past NumEntries
            // keep null text, which clears rows left over from an earlier race.
            if( i < results.NumEntries )
            {
                CRaceResults.TEntry entry = results.GetEntry( i );

                // use the track least lap time for the best on the first position. build default text (without time)
                string timeString = i == 0 ? " " + TTime.StopWatchString : TTime.StopWatchSignedString;
                // The position is right-aligned in 3 characters and the name is left-aligned in
                // 16. The time placeholder is added at the end so the time can later be written
                // over it in place.
                entryText = new StringBuilder( String.Format( "{0,3}  {1,-16}  {2}", i+1, entry.mDriverName, timeString ) );

                // copy the time using the reserved string length. position the decimal dot in the same place as the row above
                if( i == 0 )
                {
                    // save this time as the time of the leader driver
                    baseTime = entry.mRaceTime;
                    // The leader's placeholder has one leading space in place of a sign. Writing
                    // one character further along puts its decimal point in the same column as the
                    // signed gaps below.
                    entry.mRaceTime.GetAsStopWatch( entryText, entryText.Length - timeString.Length + 1 );
                }
                else
                {
                    // in other positions, the same horizontal position of the decimal dot must be obtained, but signed
                    (entry.mRaceTime - baseTime).GetAsStopWatchSigned( entryText, entryText.Length - timeString.Length );
                }
            }

            // set or clear the text for each entry
            CButton entryButton = GetWindow( "Entry" + (i+1).ToString() ) as CButton;
            if( entryButton != null )
            {
                entryButton.Text = entryText;
            }
        }
    }

    #region Inner classes

    /// <summary>
    /// Opening parameters
    /// </summary>
    public class
    COpenParams
    {
	    public COpenParams()
	    {
            RaceIndex = 0;
            RaceCount = 0;
            ChampionshipResults = null;
        }

        /// <summary>
        /// Index of the race whose result are being shown
        /// </summary>
        public int RaceIndex
        {
            get;
            set;
        }

        /// <summary>
        /// Total number of races the championship has
        /// </summary>
        public int RaceCount
        {
            get;
            set;
        }

        /// <summary>
        /// Optional cumulative results
        /// </summary>
        public CRaceResults ChampionshipResults
        {
            get;
            set;
        }
    }

    #endregion

    private bool mCompleted;  // true if the results of the last championship race are shown
}

/// <summary>
/// Setup vehicle page
/// </summary>
public
class CVehicleSetupScreen : CVehicleSetupMenu
{
	public
	CVehicleSetupScreen( CLayerParams param ) : base( param )
	{
        // override the meshes to make them different and independent from game races
        CameraName = "VehicleSetup";
        CameraPosition = new TVector3( 0, 1.05f, -4f );
        CameraRotation = new TAngle3( 0.0f, 20f, 0f );

        VehicleRotationRate = 20f;

        ChassisMeshName = "mesh_chassis";
        FrontLeftWheelMeshName = "mesh_wheel_FL";
        FrontRightWheelMeshName = "mesh_wheel_FR";
        RearLeftWheelMeshName = "mesh_wheel_RL";
        RearRightWheelMeshName = "mesh_wheel_RR";

        SunburnSceneName = "scenes/KartSetup";
	}

	protected override void OnOpen( object param )
	{
        RegisterSpinnerCallback( "Color", OnColorSelection );
        RegisterSpinnerCallback( "Autobrakes", OnAutobrakesSelection );
        RegisterSpinnerCallback( "Steering", OnSteeringSelection );
        RegisterSpinnerCallback( "Vibration", OnVibrationSelection );

        base.OnOpen( param );
    }

	protected override void OnClose( bool closingAllLayers )
	{
        RegisterSpinnerCallback( "Color", null );
        RegisterSpinnerCallback( "Autobrakes", null);
        RegisterSpinnerCallback( "Steering", null );
        RegisterSpinnerCallback( "Vibration", null );

        base.OnClose( closingAllLayers );
    }

	public override void Update( TTime elapsed )
	{
        base.Update( elapsed );
	}
}

/// <summary>
/// Options screen
/// </summary>
public
class COptionsScreen : COptionsMenu
{
	public
    COptionsScreen( CLayerParams param ) : base( param )
	{
    }

	/// <summary>
	/// Called to initialize an object when it's just been made active
	/// </summary>
	protected override void OnOpen( object param )
	{
        RegisterSpinnerCallback( "MusicVolume", OnMusicVolumeChanged );
        RegisterSpinnerCallback( "SoundVolume", OnSoundVolumeChanged );
        RegisterSpinnerCallback( "VoiceVolume", OnVoiceVolumeChanged );
        RegisterSpinnerCallback( "SpeedDisplay", OnSpeedDisplayChanged );

        base.OnOpen( param );
    }

	protected override void OnClose( bool closingAllLayers )
	{
        RegisterSpinnerCallback( "MusicVolume", null );
        RegisterSpinnerCallback( "SoundVolume", null );
        RegisterSpinnerCallback( "VoiceVolume", null );
        RegisterSpinnerCallback( "SpeedDisplay", null );

        base.OnClose( closingAllLayers );
    }
}

/// <summary>
/// Show the pause menu allowing the player to quit a race or any other game mode
/// </summary>
public class CPauseMenu : CMenu
{
	/// <summary>
	/// Constructor
	/// </summary>
	///
	public
	CPauseMenu( CLayerParams param ): base( param )
	{
        mGameMode = null;
    }

	#region ILayer members

	protected override void OnOpen( object param )
	{
        // The race is paused for as long as this menu is open. OnClose unpauses it, so every way
        // out of the menu resumes the race.
        mGameMode = param as IGameMode;
        if( mGameMode != null )
        {
            mGameMode.PauseRace( true );
        }

        RegisterButtonCallback( "Restart", OnRestart );
        RegisterButtonCallback( "Quit",    OnQuit    );

        // Restart is allowed offline, and online only for the host, because the host is the one
        // that controls the session's game.
        bool restartEnabled = ( mGameMode == null || !mGameMode.IsOnlineRace || mGameMode.IsOnlineHost );
        EnableButton( "Restart", restartEnabled );

        base.OnOpen( null );
	}

	protected override void OnClose( bool closingAllLayers )
	{
        RegisterButtonCallback( "Restart", null );
        RegisterButtonCallback( "Quit",    null );

        if( mGameMode != null )
        {
            mGameMode.PauseRace( false );
            mGameMode = null;
        }

        base.OnClose( closingAllLayers );
    }

	#endregion

	#region Callbacks

	private void OnRestart()
	{
        if( mGameMode != null )
        {
            mGameMode.RestartRace();
        }

        CloseThisLayer();
	}

	private void OnQuit()
	{
        if( mGameMode != null )
        {
            // Pausing is turned off before quitting so the race is not left in the paused state.
            mGameMode.PauseRace( false ); // restore mouse pointer
            mGameMode.QuitRace( false );
        }

        CloseThisLayer();
	}

	#endregion

    private IGameMode mGameMode;
}

}
