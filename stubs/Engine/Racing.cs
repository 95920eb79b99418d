// Part of the engine stand-in (stubs/Engine): stands in for the engine's racing game: the game
// loop on a text screen, the track database, profiles, the race setup menus and the race itself.
// There is no physics, steering or track geometry: each driver covers its laps at its pace, so
// wrong way, out of bounds, respawn, rewind, curve warnings and disqualification never happen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Engine.Audio.API;
using Engine.Content.API;
using Engine.Filesystem.API;
using Engine.Games;
using Engine.Games.API;
using Engine.Graphics.API;
using Engine.Gui;
using Engine.Gui.API;
using Engine.Input;
using Engine.Input.API;
using Engine.Online;
using Engine.Online.API;
using Engine.Physics.API;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace Engine.Games.Racing
{
    // Loads Content/gameParams.xml and Content/racingGameParams.xml, creates every layer, turns
    // controller 1 on and opens the first layer. Run() plays frames of 50 ms, feeds the typed
    // keys to the layers and prints the screen.
    public class CRacingGame : IDisposable
    {
        private static readonly TTime FrameTime = new TTime(50);

        public CRacingGame(string gameParams, string racingGameParams)
        {
            XElement game = ContentManager.Load(gameParams);
            XElement racing = ContentManager.Load(racingGameParams);

            LayerManager.Reset();
            SoundPlayer.Played.Clear();
            CameraManager.Cameras.Clear();
            Simulator.Reset();
            SessionManager.Reset();
            CDatabase.Singleton = new CDatabase(racing);
            ScoreBoardManager.Load(racing);
            ControllerManager.Reset((string)game.Attribute("ProfileData"));

            foreach (XElement layer in game.Elements("Layer"))
                LayerManager.Add((CLayer)CReflectionHelper.CreateInstance((string)layer.Attribute("Class"), new CLayerParams(layer)));

            string invitationHandler = (string)game.Attribute("InvitationHandler");
            if (invitationHandler != null)
                SessionManager.InvitationHandler = (IInvitationHandler)CReflectionHelper.CreateInstance(invitationHandler);

            ControllerManager.EnableController(EControllerId.Controller1, true);
            LayerManager.OpenLayer((string)game.Attribute("FirstLayer"));
        }

        // A typed line: a key (up, down, left, right, a, b, x, y, start), "2 a" for controller
        // 2's; false for quit.
        public bool Key(string line)
        {
            // The arrow keys of a terminal arrive as their escape sequences.
            line = Regex.Replace(line, "\x1b[\\[O]([ABCD])", m => new[] { "up", "down", "right", "left" }[m.Groups[1].Value[0] - 'A']);
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 1 && words[0] == "quit")
                return false;

            int controller = 1;
            if (words.Length == 2 && int.TryParse(words[0], out controller))
                words = new[] { words[1] };
            if (words.Length != 1 || controller < 1 || controller > 4)
                return true;

            List<CLayer> open = LayerManager.OpenLayers;
            CLayer target = open.LastOrDefault(l => l is CDialog) ?? open.LastOrDefault(l => l.TakesInput);
            if (target != null)
                target.HandleKey(new TAction(words[0]), (EControllerId)(controller - 1));
            return true;
        }

        // One frame: every open layer is updated, oldest first.
        public void Update(TTime elapsed)
        {
            foreach (CLayer layer in LayerManager.OpenLayers.ToList())
            {
                if (layer.IsOpen)
                    layer.Update(elapsed);
            }
            SessionManager.Update(elapsed);
        }

        // The open layers, oldest first, the sounds played since the last print, the fly-by
        // camera and the keys.
        public string Screen
        {
            get
            {
                StringBuilder screen = new StringBuilder();
                foreach (CLayer layer in LayerManager.OpenLayers)
                    layer.Describe(screen);
                if (SoundPlayer.Played.Count > 0)
                    screen.Append("sounds: ").Append(String.Join(", ", SoundPlayer.Played)).Append('\n');
                foreach (CCamera camera in CameraManager.Cameras.Values.Where(c => c.Enabled && !c.Duration.IsZero))
                    screen.Append("fly-by camera: ").Append(camera.StartPosition).Append(" -> ").Append(camera.EndPosition).Append('\n');
                screen.Append("keys: up down left right a b x y start, '2 a' for controller 2, quit\n");
                return screen.ToString();
            }
        }

        public void Run()
        {
            Print();
            while (true)
            {
                for (string line; (line = CKeyboard.Take(false)) != "";)
                {
                    if (line == null || !Key(line))
                        return;
                    Print();
                }

                Update(FrameTime);

                if (Screen != mShown && (DateTime.Now - mPrinted).TotalMilliseconds >= 250)
                    Print();
                Thread.Sleep(FrameTime.Milliseconds);
            }
        }

        private string mShown;
        private DateTime mPrinted;

        private void Print()
        {
            if (!Console.IsOutputRedirected)
                Console.Write("\x1b[2J\x1b[H");
            Console.Write(Screen);
            Console.Out.Flush();
            SoundPlayer.Played.Clear();
            mShown = Screen;
            mPrinted = DateTime.Now;
        }

        public void Dispose()
        {
        }
    }

    public interface IGameMode
    {
        bool IsSingleRace { get; }
        bool IsTimeTrial { get; }
        bool IsSplitScreen { get; }
        bool IsOnlineRace { get; }
        bool IsOnlineHost { get; }
        CRaceParams CurrentRaceParams { get; }
        int CurrentRaceIndex { get; }
        int RaceCount { get; }
        void SelectRace(int index);
        void StartRace();
        void OnCancelRaceSetup();
        void PauseRace(bool pause);
        void RestartRace();
        void QuitRace(bool closingAllLayers);
    }

    public class CRaceParams
    {
        public string TrackName { get; internal set; }
        public bool ReverseTrack { get; set; }
        public int LapCount { get; set; }
        public int Difficulty { get; set; }

        internal CRaceParams Copy()
        {
            return (CRaceParams)MemberwiseClone();
        }
    }

    public class CTrackParams
    {
        public string Name { get; internal set; }
        public string MiniMap { get; internal set; }
        public bool AvailableInDemo { get; internal set; }
        internal float LapLength;
        internal int LapTime;
        internal TTime TargetTime;
        internal Matrix Podium;
    }

    public class CRemoteDriverProperties
    {
        public AvatarDescription AvatarDescription { get; set; }
        public int VehicleModelIndex { get; set; }
        public int VehicleTextureIndex { get; set; }
    }

    // The tracks, championship races, computer drivers and voice player of RacingGameParams.
    public class CDatabase
    {
        internal readonly List<CTrackParams> Tracks = new List<CTrackParams>();
        internal readonly List<CRaceParams> ChampionshipRaces = new List<CRaceParams>();
        internal readonly List<KeyValuePair<string, float>> ComputerDrivers = new List<KeyValuePair<string, float>>();
        internal readonly IVoicePlayer VoicePlayer;

        internal CDatabase(XElement racing)
        {
            VoicePlayer = (IVoicePlayer)CReflectionHelper.CreateInstance((string)racing.Attribute("VoicePlayer"));
            foreach (XElement t in racing.Elements("Track"))
            {
                float[] podium = ((string)t.Attribute("Podium")).Split(' ').Select(float.Parse).ToArray();
                Tracks.Add(new CTrackParams
                {
                    Name = (string)t.Attribute("Name"),
                    MiniMap = (string)t.Attribute("MiniMap"),
                    AvailableInDemo = (bool)t.Attribute("AvailableInDemo"),
                    LapLength = (float)t.Attribute("LapLength"),
                    LapTime = (int)t.Attribute("LapTime"),
                    TargetTime = new TTime((int)t.Attribute("TargetTime")),
                    Podium = Matrix.CreateTranslation(podium[0], podium[1], podium[2])
                });
            }
            foreach (XElement r in racing.Elements("ChampionshipRace"))
                ChampionshipRaces.Add(new CRaceParams { TrackName = (string)r.Attribute("Track"), LapCount = (int)r.Attribute("Laps"), ReverseTrack = (bool)r.Attribute("Reverse"), Difficulty = (int)r.Attribute("Difficulty") });
            foreach (XElement d in racing.Elements("Driver"))
                ComputerDrivers.Add(new KeyValuePair<string, float>((string)d.Attribute("Name"), (float)d.Attribute("Pace")));
        }

        public static CDatabase Singleton { get; internal set; }

        public CTrackParams GetTrackParams(string name)
        {
            return Tracks.Find(t => t.Name == name);
        }

        // The track's index, negative when there is no such track.
        public int GetTrackIndex(string name)
        {
            return Tracks.FindIndex(t => t.Name == name);
        }
    }

    public class CRaceResults
    {
        public struct TEntry
        {
            public string mDriverName;
            public TTime mRaceTime;
        }

        private readonly List<TEntry> mEntries = new List<TEntry>();

        public int NumEntries
        {
            get { return mEntries.Count; }
        }

        public TEntry GetEntry(int index)
        {
            return mEntries[index];
        }

        internal void Add(string driverName, TTime raceTime)
        {
            mEntries.Add(new TEntry { mDriverName = driverName, mRaceTime = raceTime });
        }

        // Adds each driver's time to its entry; drivers not here yet get a new one.
        public void Accumulate(CRaceResults results)
        {
            for (int i = 0; i < results.NumEntries; ++i)
            {
                TEntry entry = results.GetEntry(i);
                int index = mEntries.FindIndex(e => e.mDriverName == entry.mDriverName);
                if (index < 0)
                    mEntries.Add(entry);
                else
                    mEntries[index] = new TEntry { mDriverName = entry.mDriverName, mRaceTime = mEntries[index].mRaceTime + entry.mRaceTime };
            }
        }

        // Fastest first.
        public void Sort()
        {
            TEntry[] sorted = mEntries.OrderBy(e => e.mRaceTime.Milliseconds).ToArray();
            mEntries.Clear();
            mEntries.AddRange(sorted);
        }

        public void Save(BinaryWriter writer)
        {
            writer.Write(mEntries.Count);
            foreach (TEntry entry in mEntries)
            {
                writer.Write(entry.mDriverName);
                writer.Write(entry.mRaceTime.Milliseconds);
            }
        }

        public void Load(BinaryReader reader)
        {
            mEntries.Clear();
            for (int n = reader.ReadInt32(); n > 0; --n)
                Add(reader.ReadString(), new TTime(reader.ReadInt32()));
        }
    }

    // A profile's settings, saved in the save folder under its user name.
    public class CCommonProfileData
    {
        private readonly string mUserName;

        public CCommonProfileData(string userName)
        {
            mUserName = userName;
            MusicVolume = SoundVolume = VoiceVolume = 8;
        }

        public int VehicleModelIndex { get; set; }
        public int VehicleTextureIndex { get; set; }
        public int Autobrakes { get; set; }
        public int Steering { get; set; }
        public int Vibration { get; set; }
        public int MusicVolume { get; set; }
        public int SoundVolume { get; set; }
        public int VoiceVolume { get; set; }
        public int SpeedUnit { get; set; }   // 0 km/h, 1 mph

        private int[] Settings
        {
            get { return new[] { VehicleModelIndex, VehicleTextureIndex, Autobrakes, Steering, Vibration, MusicVolume, SoundVolume, VoiceVolume, SpeedUnit }; }
            set
            {
                VehicleModelIndex = value[0]; VehicleTextureIndex = value[1]; Autobrakes = value[2]; Steering = value[3]; Vibration = value[4];
                MusicVolume = value[5]; SoundVolume = value[6]; VoiceVolume = value[7]; SpeedUnit = value[8];
            }
        }

        private string Path
        {
            get { return FileSystem.GetSavePath(mUserName + ".sav"); }
        }

        protected virtual void SaveData(BinaryWriter writer)
        {
        }

        protected virtual void LoadData(BinaryReader reader)
        {
        }

        // Writes the common settings, then the game's own data.
        public void Save()
        {
            using (BinaryWriter writer = new BinaryWriter(File.Create(Path)))
            {
                foreach (int value in Settings)
                    writer.Write(value);
                SaveData(writer);
            }
        }

        // Reads what Save wrote, in the same order, when it was saved before.
        internal void Load()
        {
            if (!File.Exists(Path))
                return;
            using (BinaryReader reader = new BinaryReader(File.OpenRead(Path)))
            {
                Settings = Settings.Select(v => reader.ReadInt32()).ToArray();
                LoadData(reader);
            }
        }
    }

    public interface ICountdownLayer
    {
        bool Paused { get; set; }
        bool GreenLight { get; }
    }

    public interface IVoicePlayer
    {
        void PlayFinalLapVoice();
        void PlayTargetReachedVoice();
        void PlayFinalPlaceVoice(int place);
        void PlayRespawnVoice();
    }

    // A game mode: its race list and the race stand-in.
    public class CGameMode : CLayer, IGameMode
    {
        internal class CDriver
        {
            public string Name;
            public bool IsLocal;
            public float Pace;
            public float Laps;          // laps covered
            public bool Finished;
            public TTime RaceTime;
            public TTime LapStart;
            public TTime BestLap;
        }

        private enum EStage
        {
            None,
            Racing,
            Podium,
            Results
        }

        private static readonly string[] RaceLayers = { "CountdownWindow", "DriverDisplay", "ClassificationDisplay", "PodiumDialog", "RaceResultsDialog" };

        private readonly List<CRaceParams> mRaces = new List<CRaceParams>();
        internal readonly List<CDriver> Drivers = new List<CDriver>();
        private EStage mStage;
        private bool mPaused;
        internal TTime Clock;

        public CGameMode(CLayerParams param) : base(param)
        {
        }

        public bool IsSingleRace { get; protected set; }
        public bool IsTimeTrial { get; protected set; }
        public bool IsSplitScreen { get; protected set; }
        public bool IsOnlineRace { get; protected set; }
        public bool IsOnlineHost { get; protected set; }

        protected virtual IFreeCamera FreeCamera
        {
            get { return null; }
        }

        public CRaceParams CurrentRaceParams { get; private set; }
        public int CurrentRaceIndex { get; private set; }

        public int RaceCount
        {
            get { return mRaces.Count; }
        }

        internal CTrackParams Track
        {
            get { return CDatabase.Singleton.GetTrackParams(CurrentRaceParams.TrackName); }
        }

        protected bool RaceActive
        {
            get { return mStage != EStage.None; }
        }

        protected bool RaceFinished
        {
            get { return mStage == EStage.Podium || mStage == EStage.Results; }
        }

        // Nothing disqualifies a driver without physics.
        protected bool FirstLocalDriverDisqualified
        {
            get { return false; }
        }

        internal CDriver FirstLocalDriver
        {
            get { return Drivers.Find(d => d.IsLocal); }
        }

        // Finished drivers by time, then the others by distance.
        internal List<CDriver> Standings
        {
            get { return Drivers.OrderBy(d => d.Finished ? 0 : 1).ThenBy(d => d.Finished ? d.RaceTime.Milliseconds : -d.Laps).ToList(); }
        }

        // The championship list for a mode that is none of the others, else a race per track:
        // 3 laps, forward, difficulty 1.
        protected override void OnOpen(object param)
        {
            base.OnOpen(param);
            mRaces.Clear();
            if (IsSingleRace || IsTimeTrial || IsSplitScreen || IsOnlineRace)
                mRaces.AddRange(CDatabase.Singleton.Tracks.Select(t => new CRaceParams { TrackName = t.Name, LapCount = 3, Difficulty = 1 }));
            else
                mRaces.AddRange(CDatabase.Singleton.ChampionshipRaces);
            SelectRace(0);
        }

        protected override void OnClose(bool closingAllLayers)
        {
            EndRace();
            base.OnClose(closingAllLayers);
        }

        public void SelectRace(int index)
        {
            CurrentRaceIndex = index;
            CurrentRaceParams = mRaces[index].Copy();
        }

        protected void MoveToNextRace()
        {
            SelectRace(CurrentRaceIndex + 1);
        }

        public void OnCancelRaceSetup()
        {
            CloseThisLayer();
        }

        // The local drivers (one per session player online) and, but in a time trial or online,
        // computer drivers up to eight.
        public void StartRace()
        {
            Drivers.Clear();
            ISession session = SessionManager.Session;
            if (IsOnlineRace && session != null)
            {
                for (int i = 0; i < session.AllPlayersCount; ++i)
                    Drivers.Add(new CDriver { Name = session.GetPlayerByIndex(i).Name, IsLocal = session.GetPlayerByIndex(i).IsLocal, Pace = 1 });
            }
            else
            {
                for (int i = 0; i < ControllerManager.ActiveControllersCount; ++i)
                    Drivers.Add(new CDriver { Name = ControllerManager.GetActiveController(i).ProfileName, IsLocal = true, Pace = 1 });
            }

            if (!IsTimeTrial && !IsOnlineRace)
            {
                // Difficulty 0 slows the computer drivers by 10 %, 2 leaves their pace as it is.
                float scale = 1.1f - 0.05f * CurrentRaceParams.Difficulty;
                foreach (KeyValuePair<string, float> driver in CDatabase.Singleton.ComputerDrivers.Take(8 - Drivers.Count))
                    Drivers.Add(new CDriver { Name = driver.Key, Pace = driver.Value * scale });
            }

            mStage = EStage.Racing;
            OpenRaceLayers();
        }

        private static void CloseRaceLayers()
        {
            foreach (string layer in RaceLayers)
                LayerManager.CloseLayer(layer);
        }

        private void OpenRaceLayers()
        {
            Clock.Clear();
            mPaused = false;
            LayerManager.OpenLayer("CountdownWindow");
            LayerManager.OpenLayer("DriverDisplay", this);
            LayerManager.OpenLayer("ClassificationDisplay", this);
            if (IsOnlineRace)
                LayerManager.OpenLayer("OnlineNotificationWindow");
        }

        public void PauseRace(bool pause)
        {
            mPaused = pause;
            ICountdownLayer countdown = LayerManager.GetLayer("CountdownWindow") as ICountdownLayer;
            if (countdown != null)
                countdown.Paused = pause;
        }

        // Every driver back on the grid, and the countdown again.
        public void RestartRace()
        {
            CloseRaceLayers();
            foreach (CDriver driver in Drivers)
            {
                driver.Laps = 0;
                driver.Finished = false;
                driver.RaceTime = driver.LapStart = driver.BestLap = new TTime();
            }
            mStage = EStage.Racing;
            OpenRaceLayers();
        }

        public virtual void QuitRace(bool closingAllLayers)
        {
            EndRace();
        }

        private void EndRace()
        {
            CloseRaceLayers();
            Drivers.Clear();
            mStage = EStage.None;
            mPaused = false;
            CameraManager.EnableCamera("FlyBy", false);
        }

        protected CRaceResults GetRaceResults()
        {
            CRaceResults results = new CRaceResults();
            foreach (CDriver driver in Standings.Where(d => d.Finished))
                results.Add(driver.Name, driver.RaceTime);
            return results;
        }

        protected void RemoveDriver(string name)
        {
            Drivers.RemoveAll(d => d.Name == name);
        }

        internal override bool TakesInput
        {
            get { return true; }
        }

        internal override void HandleKey(TAction action, EControllerId controllerId)
        {
            if (action.Button == "start" && mStage == EStage.Racing && ControllerManager.GetActiveController(controllerId) != null)
                LayerManager.OpenLayer("PauseMenu", this);
            else
                base.HandleKey(action, controllerId);
        }

        public override void Update(TTime elapsed)
        {
            base.Update(elapsed);

            ILayer countdown = LayerManager.GetLayer("CountdownWindow");
            bool clockRunning = !mPaused && (countdown == null || !countdown.IsOpen || ((ICountdownLayer)countdown).GreenLight);

            if (mStage == EStage.Racing && clockRunning)
            {
                Clock += elapsed;
                foreach (CDriver driver in Drivers.Where(d => !d.Finished).ToList())
                    Drive(driver, elapsed);

                if (Drivers.All(d => d.Finished))
                {
                    // Every driver is home: the podium, then the results.
                    mStage = EStage.Podium;
                    CloseRaceLayers();
                    LayerManager.CloseLayer("OnlineNotificationWindow");
                    LayerManager.OpenLayer("PodiumDialog", Track.Podium);
                }
            }
            else if (mStage == EStage.Podium && !LayerManager.LayerIsOpen("PodiumDialog"))
            {
                mStage = EStage.Results;
                LayerManager.OpenLayer("RaceResultsDialog", GetRaceResults());
            }
            else if (mStage == EStage.Results && !LayerManager.LayerIsOpen("RaceResultsDialog"))
            {
                QuitRace(false);
            }
        }

        // The driver covers elapsed / (lap time x pace) laps; the lap line and the finish are
        // timed to the millisecond within the frame.
        private void Drive(CDriver driver, TTime elapsed)
        {
            CTrackParams track = Track;
            float lapTime = track.LapTime * driver.Pace;
            int lap = (int)driver.Laps;
            driver.Laps += elapsed.Milliseconds / lapTime;
            if ((int)driver.Laps == lap)
                return;

            TTime crossed = Clock - new TTime((int)Math.Round((driver.Laps - (int)driver.Laps) * lapTime));
            TTime lapDone = crossed - driver.LapStart;
            driver.LapStart = crossed;
            if (driver.BestLap.IsZero || lapDone.Milliseconds < driver.BestLap.Milliseconds)
                driver.BestLap = lapDone;

            IVoicePlayer voice = CDatabase.Singleton.VoicePlayer;
            CDriverDisplayLayer display = LayerManager.GetLayer("DriverDisplay") as CDriverDisplayLayer;
            bool shownOnDisplay = driver == FirstLocalDriver && display != null;

            if (IsTimeTrial && driver.IsLocal && lapDone.Milliseconds < track.TargetTime.Milliseconds)
            {
                // A lap under the target time becomes the new target.
                track.TargetTime = lapDone;
                voice.PlayTargetReachedVoice();
                if (shownOnDisplay)
                    display.ShowNewTargetMessage();
            }

            if ((int)driver.Laps >= CurrentRaceParams.LapCount)
            {
                driver.Finished = true;
                driver.RaceTime = crossed;
                if (driver.IsLocal)
                {
                    int place = Drivers.Count(d => d.Finished);
                    voice.PlayFinalPlaceVoice(place);
                    if (shownOnDisplay)
                    {
                        display.Place = place;
                        display.ShowCheckeredFlag(true);
                    }
                }
            }
            else if (driver.IsLocal && (int)driver.Laps == CurrentRaceParams.LapCount - 1)
            {
                voice.PlayFinalLapVoice();
            }
        }
    }

    // The first local driver's HUD: position, lap, race time, best lap, speed, the target time in
    // a time trial, the checkered flag and the minimap.
    public class CDriverDisplayLayer : CLayer
    {
        private CGameMode mGameMode;

        public CDriverDisplayLayer(CLayerParams param) : base(param)
        {
        }

        public string PositionDigitsLabel { get; set; }
        public string LapDigitsLabel { get; set; }
        public string TimeDigitsLabel { get; set; }
        public string BestTimeDigitsLabel { get; set; }
        public string TargetTimeDigitsLabel { get; set; }
        public string TargetTimeLabel { get; set; }
        public string TargetTimeWindow { get; set; }
        public string SpeedDigitsLabel { get; set; }
        public string SpeedMPHLabel { get; set; }
        public string SpeedKMHLabel { get; set; }
        public string NewTargetMessageWindow { get; set; }
        public string MinimapWindow { get; set; }
        public string LocalDriverIcon { get; set; }
        public string NonLocalDriverIcon { get; set; }
        public TTime CurveIndicatorMaxTime { get; set; }
        public float CurveIndicatorDistance { get; set; }
        public string[] CurveIndicators { get; set; }

        // The first local driver's final place.
        public int Place { get; internal set; }

        protected override void OnOpen(object param)
        {
            base.OnOpen(param);
            mGameMode = param as CGameMode;
            Place = 0;
            ShowCheckeredFlag(false);
            HideWindow(NewTargetMessageWindow, true);

            bool timeTrial = mGameMode != null && mGameMode.IsTimeTrial;
            HideWindow(TargetTimeWindow, !timeTrial);
            HideWindow(TargetTimeLabel, !timeTrial);
            HideWindow(TargetTimeDigitsLabel, !timeTrial);

            CWindow minimap = GetWindow(MinimapWindow);
            if (minimap != null && mGameMode != null)
                minimap.TextureName = mGameMode.Track.MiniMap;

            CCommonProfileData profile = ControllerManager.GetProfileData<CCommonProfileData>();
            bool mph = profile != null && profile.SpeedUnit == 1;
            HideWindow(SpeedMPHLabel, !mph);
            HideWindow(SpeedKMHLabel, mph);
            Update(new TTime());
        }

        internal void ShowNewTargetMessage()
        {
            HideWindow(NewTargetMessageWindow, false);
        }

        public override void Update(TTime elapsed)
        {
            base.Update(elapsed);
            CGameMode.CDriver driver = (mGameMode != null) ? mGameMode.FirstLocalDriver : null;
            if (driver == null)
                return;

            int laps = mGameMode.CurrentRaceParams.LapCount;
            ChangeLabelText(PositionDigitsLabel, new StringBuilder((mGameMode.Standings.IndexOf(driver) + 1) + "/" + mGameMode.Drivers.Count));
            ChangeLabelText(LapDigitsLabel, new StringBuilder(Math.Min((int)driver.Laps + 1, laps) + "/" + laps));
            ChangeLabelText(TimeDigitsLabel, StopWatch(driver.Finished ? driver.RaceTime : mGameMode.Clock));
            ChangeLabelText(BestTimeDigitsLabel, StopWatch(driver.BestLap));
            ChangeLabelText(TargetTimeDigitsLabel, StopWatch(mGameMode.Track.TargetTime));

            // Lap length over lap time, in m/ms, is 3600 times the speed in km/h.
            CTrackParams track = mGameMode.Track;
            bool moving = !driver.Finished && !mGameMode.Clock.IsZero;
            float kmh = moving ? track.LapLength * 3600f / (track.LapTime * driver.Pace) : 0f;
            bool mph = GetWindow(SpeedMPHLabel) != null && GetWindow(SpeedMPHLabel).Visible;
            ChangeLabelText(SpeedDigitsLabel, new StringBuilder(((int)(mph ? kmh / 1.609344f : kmh)).ToString()));
        }

        internal static StringBuilder StopWatch(TTime time)
        {
            StringBuilder text = new StringBuilder();
            time.GetAsStopWatch(text);
            return text;
        }

        public virtual void ShowOutOfBoundsMessage(bool show)
        {
        }

        public virtual void ShowRewindingMessage(bool show)
        {
        }

        public virtual void ShowRewindLimitMessage(bool show)
        {
        }

        public virtual void ShowRewindNotAvailableMessage(bool show)
        {
        }

        public virtual void ShowCheckeredFlag(bool show)
        {
        }

        public virtual void ShowWrongWaySign(bool show)
        {
        }
    }

    // The live standings, a row per driver in the labels Ranking1, Position1, Name1, ...
    public class CClassificationDisplayLayer : CLayer
    {
        private CGameMode mGameMode;

        public CClassificationDisplayLayer(CLayerParams param) : base(param)
        {
        }

        public string RankingLabelPrefix { get; set; }
        public string PositionLabelPrefix { get; set; }
        public string NameLabelPrefix { get; set; }

        protected override void OnOpen(object param)
        {
            base.OnOpen(param);
            mGameMode = param as CGameMode;
            Update(new TTime());
        }

        public override void Update(TTime elapsed)
        {
            base.Update(elapsed);
            List<CGameMode.CDriver> standings = (mGameMode != null) ? mGameMode.Standings : new List<CGameMode.CDriver>();
            for (int row = 1; GetWindow(NameLabelPrefix + row) != null; ++row)
            {
                bool used = row <= standings.Count;
                foreach (string prefix in new[] { RankingLabelPrefix, PositionLabelPrefix, NameLabelPrefix })
                    HideWindow(prefix + row, !used);
                if (!used)
                    continue;

                CGameMode.CDriver driver = standings[row - 1];
                ChangeLabelText(RankingLabelPrefix + row, new StringBuilder(row + "."));
                ChangeLabelText(NameLabelPrefix + row, new StringBuilder(driver.Name));
                ChangeLabelText(PositionLabelPrefix + row, driver.Finished ? CDriverDisplayLayer.StopWatch(driver.RaceTime)
                    : new StringBuilder("lap " + Math.Min((int)driver.Laps + 1, mGameMode.CurrentRaceParams.LapCount)));
            }
        }
    }

    // The vehicle setup of one profile: colour, autobrakes, steering and vibration spinners
    // (named with a suffix per player), set from the profile and saved into it on close.
    public class CVehicleSetupMenu : CMenu
    {
        public CVehicleSetupMenu(CLayerParams param) : base(param)
        {
        }

        public string CameraName { get; set; }
        public TVector3 CameraPosition { get; set; }
        public TAngle3 CameraRotation { get; set; }
        public float VehicleRotationRate { get; set; }
        public string ChassisMeshName { get; set; }
        public string FrontLeftWheelMeshName { get; set; }
        public string FrontRightWheelMeshName { get; set; }
        public string RearLeftWheelMeshName { get; set; }
        public string RearRightWheelMeshName { get; set; }
        public string SunburnSceneName { get; set; }

        // The spinner name suffix of each player shown: "" for the first.
        internal virtual string[] PlayerSuffixes
        {
            get { return new[] { "" }; }
        }

        internal static CCommonProfileData Profile(int player)
        {
            return ControllerManager.GetProfileData<CCommonProfileData>(player);
        }

        protected override void OnOpen(object param)
        {
            for (int player = 0; player < PlayerSuffixes.Length; ++player)
            {
                CCommonProfileData profile = Profile(player);
                if (profile == null)
                    continue;
                string suffix = PlayerSuffixes[player];
                SetSpinnerValue("Color" + suffix, profile.VehicleTextureIndex);
                SetSpinnerValue("Autobrakes" + suffix, profile.Autobrakes);
                SetSpinnerValue("Steering" + suffix, profile.Steering);
                SetSpinnerValue("Vibration" + suffix, profile.Vibration);
            }
            base.OnOpen(param);
        }

        protected override void OnClose(bool closingAllLayers)
        {
            base.OnClose(closingAllLayers);
            for (int player = 0; player < PlayerSuffixes.Length; ++player)
                Profile(player)?.Save();
        }

        internal static void Set(int player, Action<CCommonProfileData> change)
        {
            CCommonProfileData profile = Profile(player);
            if (profile != null)
                change(profile);
        }

        protected void OnColorSelection(CSpinner spinner, int spinnerValue) { Set(0, p => p.VehicleTextureIndex = spinnerValue); }
        protected void OnAutobrakesSelection(CSpinner spinner, int spinnerValue) { Set(0, p => p.Autobrakes = spinnerValue); }
        protected void OnSteeringSelection(CSpinner spinner, int spinnerValue) { Set(0, p => p.Steering = spinnerValue); }
        protected void OnVibrationSelection(CSpinner spinner, int spinnerValue) { Set(0, p => p.Vibration = spinnerValue); }
    }

    // Both local players' vehicle setups; the second player's spinners carry the suffix 2.
    public class CTwoPlayerVehicleSetupMenu : CVehicleSetupMenu
    {
        public CTwoPlayerVehicleSetupMenu(CLayerParams param) : base(param)
        {
        }

        public string Camera1Name { get; set; }
        public string Camera2Name { get; set; }
        public TVector3 Camera1Position { get; set; }
        public TVector3 Camera2Position { get; set; }
        public TAngle3 Camera1Rotation { get; set; }
        public TAngle3 Camera2Rotation { get; set; }
        public TVector3 Vehicle1Position { get; set; }
        public TVector3 Vehicle2Position { get; set; }
        public TAngle3 Vehicle1Rotation { get; set; }
        public TAngle3 Vehicle2Rotation { get; set; }

        internal override string[] PlayerSuffixes
        {
            get { return new[] { "", "2" }; }
        }

        protected void OnColorSelectionPlayer1(CSpinner spinner, int spinnerValue) { OnColorSelection(spinner, spinnerValue); }
        protected void OnAutobrakesSelectionPlayer1(CSpinner spinner, int spinnerValue) { OnAutobrakesSelection(spinner, spinnerValue); }
        protected void OnSteeringSelectionPlayer1(CSpinner spinner, int spinnerValue) { OnSteeringSelection(spinner, spinnerValue); }
        protected void OnVibrationSelectionPlayer1(CSpinner spinner, int spinnerValue) { OnVibrationSelection(spinner, spinnerValue); }
        protected void OnColorSelectionPlayer2(CSpinner spinner, int spinnerValue) { Set(1, p => p.VehicleTextureIndex = spinnerValue); }
        protected void OnAutobrakesSelectionPlayer2(CSpinner spinner, int spinnerValue) { Set(1, p => p.Autobrakes = spinnerValue); }
        protected void OnSteeringSelectionPlayer2(CSpinner spinner, int spinnerValue) { Set(1, p => p.Steering = spinnerValue); }
        protected void OnVibrationSelectionPlayer2(CSpinner spinner, int spinnerValue) { Set(1, p => p.Vibration = spinnerValue); }
    }

    // Music, sound and voice volumes and the speed unit, shown from the profile and saved into it
    // on close.
    public class COptionsMenu : CMenu
    {
        public COptionsMenu(CLayerParams param) : base(param)
        {
        }

        protected override void OnOpen(object param)
        {
            CCommonProfileData profile = CVehicleSetupMenu.Profile(0);
            if (profile != null)
            {
                SetSpinnerValue("MusicVolume", profile.MusicVolume);
                SetSpinnerValue("SoundVolume", profile.SoundVolume);
                SetSpinnerValue("VoiceVolume", profile.VoiceVolume);
                SetSpinnerValue("SpeedDisplay", profile.SpeedUnit);
            }
            base.OnOpen(param);
        }

        protected override void OnClose(bool closingAllLayers)
        {
            base.OnClose(closingAllLayers);
            CVehicleSetupMenu.Profile(0)?.Save();
        }

        protected void OnMusicVolumeChanged(CSpinner spinner, int spinnerValue) { CVehicleSetupMenu.Set(0, p => p.MusicVolume = spinnerValue); }
        protected void OnSoundVolumeChanged(CSpinner spinner, int spinnerValue) { CVehicleSetupMenu.Set(0, p => p.SoundVolume = spinnerValue); }
        protected void OnVoiceVolumeChanged(CSpinner spinner, int spinnerValue) { CVehicleSetupMenu.Set(0, p => p.VoiceVolume = spinnerValue); }
        protected void OnSpeedDisplayChanged(CSpinner spinner, int spinnerValue) { CVehicleSetupMenu.Set(0, p => p.SpeedUnit = spinnerValue); }
    }
}
