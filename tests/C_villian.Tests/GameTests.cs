using System;
using C_villian;
using Cvillian;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

// Only one Game may exist at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace C_villian.Tests
{
    /// <summary>
    /// Runs the real Game1 on its own clock: each Frame is one 1/60 s update with the keys held.
    /// </summary>
    public class GameTests : IDisposable
    {
        internal TestGame game = new TestGame();
        TimeSpan total = TimeSpan.Zero;
        static TimeSpan step = TimeSpan.FromSeconds(1 / 60.0);

        public GameTests()
        {
            game.RunOneFrame();
        }

        public void Dispose() => game.Dispose();

        internal GameTime Frame(params Keys[] keys)
        {
            total += step;
            GameTime gameTime = new GameTime(total, step);
            game.Update(gameTime, new KeyboardState(keys));
            game.DrawFrame(gameTime);
            return gameTime;
        }

        /// <summary>
        /// A press: one frame with the key down, one with it up.
        /// </summary>
        internal void Press(Keys key)
        {
            Frame(key);
            Frame();
        }

        [Fact]
        public void StartsOnMenuWalksAndOpensMapWherePlacesAreChosen()
        {
            Assert.Equal(GameConstants.LocationType.Menu, game.player.Location);
            float startX = game.player.Position.X;
            for (int i = 0; i < 10; i++)
                Frame(Keys.Left);
            Assert.True(game.player.Position.X < startX);

            Press(Keys.Enter);
            Assert.Equal(GameConstants.LocationType.Map, game.player.Location);
            Vector2 atClassroom = game.player.Position;
            Press(Keys.Right);
            Assert.Equal(1, game.chosenPlace);
            Assert.True(game.player.Position.X > atClassroom.X);
        }
    }

    internal class TestGame : Game1
    {
        public void DrawFrame(GameTime gameTime) => Draw(gameTime);
    }
}
