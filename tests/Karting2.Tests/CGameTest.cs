using System;
using System.IO;
using System.Linq;
using Engine;
using Engine.Audio.API;
using Engine.Filesystem.API;
using Engine.Games.Racing;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

// The engine's state is static, as the engine's is: one game at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Karting2.Tests
{
    /// <summary>
    /// Starts the game with the real data files, as Program does, saving into a folder of its own;
    /// keys and frames go through the same calls the text screen uses.
    /// </summary>
    public abstract class CGameTest : IDisposable
    {
        protected readonly string mSaveFolder = Path.Combine(Path.GetTempPath(), "karting2-" + Guid.NewGuid());
        protected CRacingGame mGame;

        protected CGameTest()
        {
            FileSystem.SaveFolder = mSaveFolder;
            Guide.IsTrialMode = true;
            Restart();
        }

        /// <summary>
        /// Starts the game again, as a person does after quitting it.
        /// </summary>
        protected void Restart()
        {
            // The game's classes are created by name from its assembly.
            Assert.NotNull(typeof(CProfileData).Assembly);
            mGame = new CRacingGame("GameParams", "RacingGameParams");
        }

        /// <summary>
        /// Types the keys, a frame after each, and returns the screen.
        /// </summary>
        protected string Keys(params string[] keys)
        {
            foreach (string key in keys)
            {
                Assert.True(mGame.Key(key));
                mGame.Update(new TTime(50));
            }
            return mGame.Screen;
        }

        /// <summary>
        /// Plays frames of 50 ms for that long and returns the screen.
        /// </summary>
        protected string Play(int milliseconds)
        {
            for (int t = 0; t < milliseconds; t += 50)
                mGame.Update(new TTime(50));
            return mGame.Screen;
        }

        /// <summary>
        /// Plays until the screen shows the text.
        /// </summary>
        protected string PlayUntil(string text, int maxMilliseconds = 200000)
        {
            for (int t = 0; t < maxMilliseconds && !mGame.Screen.Contains(text); t += 50)
                mGame.Update(new TTime(50));
            Assert.Contains(text, mGame.Screen);
            return mGame.Screen;
        }

        /// <summary>
        /// The lines of an open layer on the screen.
        /// </summary>
        protected static string Layer(string screen, string name)
        {
            string[] lines = screen.Split('\n');
            int start = Array.IndexOf(lines, "[" + name + "]");
            Assert.True(start >= 0, name + " is not open:\n" + screen);
            return String.Join("\n", lines.Skip(start + 1).TakeWhile(l => l.StartsWith(" ") || l.StartsWith(">")));
        }

        /// <summary>
        /// The open layers, oldest first.
        /// </summary>
        protected static string[] Layers(string screen)
        {
            return screen.Split('\n').Where(l => l.StartsWith("[")).ToArray();
        }

        protected static string Sounds()
        {
            string sounds = String.Join(", ", SoundPlayer.Played);
            SoundPlayer.Played.Clear();
            return sounds;
        }

        public void Dispose()
        {
            Guide.IsTrialMode = true;
            if (Directory.Exists(mSaveFolder))
                Directory.Delete(mSaveFolder, true);
        }
    }
}
