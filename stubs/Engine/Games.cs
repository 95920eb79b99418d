// Part of the engine stand-in (stubs/Engine): stands in for the engine's game parts: cameras,
// the exception screen, score boards and the two-player lobby, drawn on the text screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Engine.Filesystem.API;
using Engine.Games.API;
using Engine.Gui;
using Engine.Input;
using Engine.Input.API;
using Microsoft.Xna.Framework;

namespace Engine.Games
{
    public interface IFreeCamera
    {
    }

    public interface IFlyByCamera
    {
        TTime Duration { get; set; }
        TVector3 StartPosition { get; set; }
        TVector3 EndPosition { get; set; }
        TVector3 StartTarget { get; set; }
        TVector3 EndTarget { get; set; }
        void Reset();
    }

    // A camera keeps the values the game sets; the screen shows an enabled fly-by.
    internal class CCamera : IFreeCamera, IFlyByCamera
    {
        public bool Enabled { get; set; }
        public TTime Duration { get; set; }
        public TVector3 StartPosition { get; set; }
        public TVector3 EndPosition { get; set; }
        public TVector3 StartTarget { get; set; }
        public TVector3 EndTarget { get; set; }

        public void Reset()
        {
        }
    }

    // Shows an exception's message until a key.
    public class CExceptionHandler : IDisposable
    {
        private readonly Exception mException;

        public CExceptionHandler(Exception exception, PlayerIndex playerIndex, string fontName)
        {
            mException = exception;
        }

        public string Screen
        {
            get { return "[Exception]\n  " + mException.GetType().Name + ": " + mException.Message + "\nkeys: any key ends the game\n"; }
        }

        public void Run()
        {
            Console.Write(Screen);
            CKeyboard.Take(true);
        }

        public void Dispose()
        {
        }
    }

    // Shows one score board at a time in the labels Entry1, Entry2, ... of its layout.
    public class CScoreBoardLayer : CLayer
    {
        private int mBoard;
        private bool mShowingGlobal;
        private int mFirstRow;
        private TTime mSinceScroll;

        public CScoreBoardLayer(CLayerParams param) : base(param)
        {
        }

        public TTime ScrollingDelay { get; set; }
        public string ScoreDisplayFormat { get; set; }
        public string TimeDisplayFormat { get; set; }
        public string ScoreBoardDescriptionLabel { get; set; }

        protected override void OnOpen(object param)
        {
            base.OnOpen(param);
            mBoard = 0;
            mShowingGlobal = false;
            mFirstRow = 0;
            mSinceScroll = ScrollingDelay;
            ShowBoard();
        }

        public override void Update(TTime elapsed)
        {
            mSinceScroll += elapsed;
            base.Update(elapsed);
        }

        public void ShowNextScoreBoard()
        {
            mBoard = (mBoard + 1) % ScoreBoardManager.Boards.Count;
            mFirstRow = 0;
            ShowBoard();
        }

        public void ShowPreviousScoreBoard()
        {
            mBoard = (mBoard + ScoreBoardManager.Boards.Count - 1) % ScoreBoardManager.Boards.Count;
            mFirstRow = 0;
            ShowBoard();
        }

        public void ToggleLocalGlobal()
        {
            mShowingGlobal = !mShowingGlobal;
            mFirstRow = 0;
            ShowBoard();
        }

        protected virtual void ShowUpArrow(bool show)
        {
        }

        protected virtual void ShowDownArrow(bool show)
        {
        }

        protected virtual void UpdateTitle(bool showingGlobal)
        {
        }

        internal override bool TakesInput
        {
            get { return true; }
        }

        // Up and down scroll a row, no faster than ScrollingDelay.
        internal override void HandleKey(TAction action, EControllerId controllerId)
        {
            if (action.Button == "up" || action.Button == "down")
            {
                int rows = Labels("Entry").Count;
                int entries = ScoreBoardManager.Boards[mBoard].List(mShowingGlobal).Count;
                int first = mFirstRow + (action.Button == "up" ? -1 : 1);
                if (mSinceScroll.Milliseconds >= ScrollingDelay.Milliseconds && first >= 0 && first + rows <= Math.Max(entries, rows))
                {
                    mSinceScroll.Clear();
                    mFirstRow = first;
                    ShowBoard();
                }
            }
            else
            {
                base.HandleKey(action, controllerId);
            }
        }

        private void ShowBoard()
        {
            ScoreBoardManager.CBoard board = ScoreBoardManager.Boards[mBoard];
            List<KeyValuePair<string, int>> entries = board.List(mShowingGlobal);
            List<CLabel> rows = Labels("Entry");

            for (int i = 0; i < rows.Count; ++i)
            {
                int rank = mFirstRow + i;
                StringBuilder text = null;
                if (rank < entries.Count)
                {
                    object value = entries[rank].Value;
                    if (board.IsTime)
                    {
                        StringBuilder time = new StringBuilder();
                        new TTime(entries[rank].Value).GetAsStopWatch(time);
                        value = time;
                    }
                    text = new StringBuilder(String.Format(board.IsTime ? TimeDisplayFormat : ScoreDisplayFormat, rank + 1, entries[rank].Key, value));
                }
                rows[i].Text = text;
            }

            ChangeLabelText(ScoreBoardDescriptionLabel, new StringBuilder(board.Description));
            UpdateTitle(mShowingGlobal);
            ShowUpArrow(mFirstRow > 0);
            ShowDownArrow(mFirstRow + rows.Count < entries.Count);
        }
    }

    // Controller 2 joins with its A and leaves with its B; controller 1 starts with A once player 2
    // is in, and goes back with B.
    public class CTwoPlayerLobby : CLayer
    {
        public CTwoPlayerLobby(CLayerParams param) : base(param)
        {
        }

        public string CameraName { get; set; }
        public TVector3 CameraPosition { get; set; }
        public Matrix LeftAvatarTransform { get; set; }
        public Matrix RightAvatarTransform { get; set; }

        private static IController Player2
        {
            get { return ControllerManager.GetActiveController(EControllerId.Controller2); }
        }

        protected override void OnOpen(object param)
        {
            base.OnOpen(param);
            UpdatePlayerName(ControllerManager.GetActiveController(EControllerId.Controller1), true);
            UpdatePlayerName(Player2, false);
            ShowButtons(Player2 != null);
        }

        protected virtual void ShowButtons(bool player2Joined)
        {
        }

        protected virtual void OpenGameModeLayer()
        {
        }

        protected virtual void OpenParentMenu()
        {
        }

        protected virtual void UpdatePlayerName(IController controller, bool leftSide)
        {
        }

        internal override bool TakesInput
        {
            get { return true; }
        }

        internal override void HandleKey(TAction action, EControllerId controllerId)
        {
            bool joined = Player2 != null;
            if (controllerId == EControllerId.Controller2 && ((action.Button == "a" && !joined) || (action.Button == "b" && joined)))
            {
                ControllerManager.EnableController(EControllerId.Controller2, !joined);
                UpdatePlayerName(Player2, false);
                ShowButtons(!joined);
            }
            else if (controllerId == EControllerId.Controller1 && action.Button == "a" && joined)
            {
                CloseThisLayer();
                OpenGameModeLayer();
            }
            else if (controllerId == EControllerId.Controller1 && action.Button == "b")
            {
                ControllerManager.EnableController(EControllerId.Controller2, false);
                CloseThisLayer();
                OpenParentMenu();
            }
        }
    }
}

namespace Engine.Games.API
{
    // Per board, a local list and a global one that stands in for the scores shared with other
    // consoles; both sorted and saved in the save folder.
    public static class ScoreBoardManager
    {
        internal class CBoard
        {
            public int Id;
            public string Description;
            public bool IsTime;
            public List<KeyValuePair<string, int>> Local = new List<KeyValuePair<string, int>>();
            public List<KeyValuePair<string, int>> Global = new List<KeyValuePair<string, int>>();

            public List<KeyValuePair<string, int>> List(bool global)
            {
                return global ? Global : Local;
            }
        }

        internal static readonly List<CBoard> Boards = new List<CBoard>();
        private const string FileName = "ScoreBoards.sav";

        // True once sharing has started; no other console answers here.
        internal static bool Sharing { get; private set; }

        // The boards of RacingGameParams, with the scores saved before.
        internal static void Load(XElement racingGameParams)
        {
            Sharing = false;
            Boards.Clear();
            foreach (XElement element in racingGameParams.Elements("ScoreBoard"))
                Boards.Add(new CBoard { Id = (int)element.Attribute("Id"), Description = (string)element.Attribute("Description"), IsTime = (bool)element.Attribute("Time") });

            string path = FileSystem.GetSavePath(FileName);
            if (!File.Exists(path))
                return;
            using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
            {
                for (int n = reader.ReadInt32(); n > 0; --n)
                {
                    int id = reader.ReadInt32();
                    CBoard board = Boards.Find(b => b.Id == id) ?? new CBoard();
                    foreach (List<KeyValuePair<string, int>> list in new[] { board.Local, board.Global })
                    {
                        for (int count = reader.ReadInt32(); count > 0; --count)
                            list.Add(new KeyValuePair<string, int>(reader.ReadString(), reader.ReadInt32()));
                    }
                }
            }
        }

        public static void StartSharing()
        {
            Sharing = true;
        }

        public static void InsertGlobalScore(int board, int subBoard, string name, int score)
        {
            Insert(board, true, name, score);
        }

        public static void InsertLocalScore(int board, int subBoard, string name, int score)
        {
            Insert(board, false, name, score);
        }

        private static void Insert(int id, bool global, string name, int score)
        {
            CBoard board = Boards.Find(b => b.Id == id);
            if (board == null)
                return;
            List<KeyValuePair<string, int>> list = board.List(global);
            list.Add(new KeyValuePair<string, int>(name, score));
            // Times rank the fastest first, scores the highest first.
            list.Sort((a, b) => board.IsTime ? a.Value.CompareTo(b.Value) : b.Value.CompareTo(a.Value));
            Save();
        }

        private static void Save()
        {
            using (BinaryWriter writer = new BinaryWriter(File.Create(FileSystem.GetSavePath(FileName))))
            {
                writer.Write(Boards.Count);
                foreach (CBoard board in Boards)
                {
                    writer.Write(board.Id);
                    foreach (List<KeyValuePair<string, int>> list in new[] { board.Local, board.Global })
                    {
                        writer.Write(list.Count);
                        foreach (KeyValuePair<string, int> entry in list)
                        {
                            writer.Write(entry.Key);
                            writer.Write(entry.Value);
                        }
                    }
                }
            }
        }
    }
}
