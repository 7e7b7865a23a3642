using System;
using System.IO;
using Cvillian;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;

// Only one Game may exist at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace C_villian.Tests
{
    /// <summary>
    /// Runs the real Game1 on its own clock: each Frame is one update and one draw with the keys
    /// held, 1/60 s apart unless told otherwise.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        internal TestGame game;
        TimeSpan total = TimeSpan.Zero;
        static TimeSpan step = TimeSpan.FromSeconds(1 / 60.0);

        protected GameTest()
        {
            // Each test starts a new game.
            File.Delete(Game1.savePath);
            StartGame();
        }

        internal void StartGame()
        {
            game = new TestGame();
            game.RunOneFrame();
            // A disposed Game shuts the sound system down, and sound effects start it only once a
            // process; loading a song starts it again.
            game.Content.Load<Song>("Assets/Music/Munchin");
        }

        public void Dispose() => game.Dispose();

        internal void Frame(params Keys[] keys) => Frame(step, keys);

        internal void Frame(TimeSpan elapsed, params Keys[] keys)
        {
            total += elapsed;
            GameTime gameTime = new GameTime(total, elapsed);
            game.Update(gameTime, new KeyboardState(keys));
            game.DrawFrame(gameTime);
        }

        /// <summary>
        /// A press: one frame with the key down, one with it up.
        /// </summary>
        internal void Press(Keys key)
        {
            Frame(key);
            Frame();
        }

        /// <summary>
        /// From the Menu to the Map, then to the place at that index on the Map.
        /// </summary>
        internal void GoToPlace(int place)
        {
            Press(Keys.Enter);
            for (int i = 0; i < place; i++)
                Press(Keys.Right);
            Press(Keys.Enter);
        }

        /// <summary>
        /// From the Map into the Classroom: pages the tutorial away, then holds Space until the
        /// lecture is under way.
        /// </summary>
        internal void StartLecture()
        {
            Press(Keys.Enter);
            Assert.Equal(GameConstants.LocationType.Classroom, game.player.Location);
            for (int i = 0; i < 10; i++)
                Press(Keys.Enter);
            for (int i = 0; i < 100 && game.teacher.gameEndTime < 0; i++)
                Frame(Keys.Space);
            Assert.True(game.teacher.gameEndTime > 0);
        }

        /// <summary>
        /// Frames with nothing held until the day's transition has brought the Map; Enter closes
        /// a one-time popup on the way.
        /// </summary>
        internal void WaitForMap()
        {
            for (int i = 0; i < 600 && game.transitionText != null; i++)
            {
                if (game.popup != null && game.popup.Display)
                    Press(Keys.Enter);
                Frame();
            }
        }
    }

    internal class TestGame : Game1
    {
        public void DrawFrame(GameTime gameTime) => Draw(gameTime);
    }
}
