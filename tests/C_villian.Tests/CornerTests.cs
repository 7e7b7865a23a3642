/*
 * Plays the Corner's dance game on the test clock. StartSong goes from the Menu through the
 * tutorial and starts a song. The tests then hit an arrow when it reaches the top row, or let
 * every arrow pass. One test swaps in a song of left-left doubles, and another checks that the
 * Corner stays closed once no activities are left.
 */
using System.Collections.Generic;
using System.Linq;
using Cvillian;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace C_villian.Tests
{
    public class CornerTests : GameTest
    {
        /// <summary>
        /// Lane order by index: lane 0 is Left and lane 3 is Right, matching the arrow columns from
        /// arrowStartX.
        /// </summary>
        static Keys[] laneKeys = { Keys.Left, Keys.Down, Keys.Up, Keys.Right };

        /// <summary>
        /// From the Menu to the Corner, through the tutorial's pages, then Space starts the song.
        /// </summary>
        void StartSong()
        {
            GoToPlace(1);
            Assert.Equal(GameConstants.LocationType.Corner, game.player.Location);
            for (int i = 0; i < 9; i++)
                Press(Keys.Enter);
            Press(Keys.Space);
        }

        /// <summary>
        /// Frames with nothing held until the dance game is over.
        /// </summary>
        int PlayUntilGameOver()
        {
            int frames = 0;
            // The 3000-frame cap (50 s at 1/60 s) stops a game that never ends from hanging the
            // test; the assert below then fails it.
            while (!game.ddr.GameOver && frames < 3000)
            {
                Frame();
                frames++;
            }
            Assert.True(game.ddr.GameOver);
            return frames;
        }

        [Fact]
        public void HitAtTheTopRowScoresAndTheScoreTurnsIntoHappiness()
        {
            StartSong();
            Prop arrow = null;
            for (int i = 0; i < 600 && arrow == null; i++)
            {
                Frame();
                // An arrow within one pixel of topArrowStartY has reached the top row, where its
                // lane key scores.
                arrow = game.movingArrows.FirstOrDefault(a => a.Position.Y <= GameConstants.topArrowStartY + 1);
            }
            Assert.NotNull(arrow);
            // Lane from X: an arrow at arrowStartX + 2 * arrowSpacing gives lane 2, so Keys.Up is
            // pressed.
            int lane = ((int)arrow.Position.X - GameConstants.arrowStartX) / GameConstants.arrowSpacing;
            Press(laneKeys[lane]);
            // A hit raises danceGauge above 10 and moves the arrow into stationaryArrows.
            Assert.True(game.danceGauge.FilledPortion > 10);
            Assert.Contains(arrow, game.stationaryArrows);

            PlayUntilGameOver();
            // 400 more frames give the score time to turn into happiness before Enter leaves for
            // the Map.
            for (int i = 0; i < 400; i++)
                Frame();
            Assert.True(game.happinessGauge.FilledPortion > 10);
            Press(Keys.Enter);
            Assert.Equal(GameConstants.LocationType.Map, game.player.Location);
            Assert.True(game.player.VisitedCornerToday);
            Assert.Equal(1, game.player.ActivitiesLeft);
        }

        [Fact]
        public void ArrowsLetPassEmptyTheDanceGaugeAndEndTheGameBeforeTheSong()
        {
            StartSong();
            int frames = PlayUntilGameOver();
            Assert.Equal(0, game.danceGauge.FilledPortion);
            // 30 * 60 frames is 30 s of game time, so the game ended before that.
            Assert.True(frames < 30 * 60);
            // An emptied dance gauge adds nothing, so happiness stays at 10.
            Assert.Equal(10, game.happinessGauge.FilledPortion);
        }

        [Fact]
        public void DoubleArrowsPastTheirLanesEightArrowsAreLeftOut()
        {
            // Left-left doubles on six beats in a row ask for twelve left arrows; the lane has
            // eight, and none is back before the last double.
            List<string> doubles = Enumerable.Range(10, 6).Select(beat => beat + " left left").ToList();
            // With one song in the list, SetRandomSong can only choose it; the game's arrow lists
            // are passed by ref.
            game.ddr.SetRandomSong(new List<DDRSong> { new DDRSong("Assets/Music/DDRSong1", 120, 20, new List<string> { "0 quarter" }, doubles) },
                                   ref game.stationaryArrows, ref game.movingArrows);
            StartSong();
            for (int i = 0; i < 250; i++)
                Frame();
            // No stationary arrow with lane 0's rotation is left, so every left arrow is still in
            // motion.
            Assert.DoesNotContain(game.stationaryArrows, arrow => arrow.Rotation == game.topArrows[0].Rotation);
            Assert.False(game.ddr.GameOver);
        }

        [Fact]
        public void CornerDoesNotOpenWithNoActivitiesLeft()
        {
            // With ActivitiesLeft at zero, the Enter in GoToPlace leaves the player on the Map.
            game.player.ActivitiesLeft = 0;
            GoToPlace(1);
            Assert.Equal(GameConstants.LocationType.Map, game.player.Location);
        }
    }
}
