/*
 * Plays Runk's food round. OpenRunkAtTutorialsLastPage pages the tutorial to its last page, and
 * Space starts the round. Holding Space reaches for food; a grabbed food raises hunger once the
 * bite ends. Other tests check that a Reset mid-bite leaves no bite for the next round, and that
 * Enter only leaves after the round is over.
 */
using System.Linq;
using Cvillian;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace C_villian.Tests
{
    public class RunkTests : GameTest
    {
        /// <summary>
        /// From the Menu to Runk, paging the tutorial to its last page, "Press Space to begin."
        /// </summary>
        void OpenRunkAtTutorialsLastPage()
        {
            GoToPlace(2);
            Assert.Equal(GameConstants.LocationType.Runk, game.player.Location);
            for (int i = 0; i < 6; i++)
                Press(Keys.Enter);
        }

        [Fact]
        public void SpaceOnTheTutorialsLastPageStartsTheRound()
        {
            OpenRunkAtTutorialsLastPage();
            Press(Keys.Space);
            // Tutorials[0] becomes true once the round starts from that page.
            Assert.True(game.foodGame.Tutorials[0]);
            // The first 20 foodProps are the foods; one moving right shows the round is under way.
            Assert.Contains(game.foodProps.Take(20), food => food.Velocity.X > 0);
        }

        [Fact]
        public void GrabbedFoodRaisesHungerByItsPointsOnceTheBiteIsOver()
        {
            OpenRunkAtTutorialsLastPage();
            Press(Keys.Space);
            // Reach with Space until the hand carries a food down.
            int grabbed = -1;
            for (int i = 0; i < 1500 && grabbed < 0; i++)
            {
                Frame(Keys.Space);
                // A food moving at (0, 0.3) is the one carried down; its index among the first 20
                // sets its worth.
                grabbed = game.foodProps.Take(20).ToList().FindIndex(food => food.Velocity == new Vector2(0, 0.3f));
            }
            Assert.True(grabbed >= 0);
            float hunger = game.hungerGauge.FilledPortion;
            for (int i = 0; i < 300 && game.hungerGauge.FilledPortion == hunger; i++)
                Frame();
            // Indices below goodFoodProps add 1.5 and the rest add 0.5, so a grab at index 3 with
            // goodFoodProps at 5 adds 1.5.
            Assert.Equal(hunger + (grabbed < GameConstants.goodFoodProps ? 1.5f : 0.5f), game.hungerGauge.FilledPortion);
        }

        [Fact]
        public void ResetDuringABiteLeavesNoBiteToTheNextRound()
        {
            OpenRunkAtTutorialsLastPage();
            Press(Keys.Space);
            // Reach until the bite begins: the hand is then parked below the screen.
            Prop hand = game.foodProps[32];
            for (int i = 0; i < 1500 && hand.Position.Y <= GameConstants.ScreenHeight; i++)
                Frame(Keys.Space);
            Assert.True(hand.Position.Y > GameConstants.ScreenHeight);

            // Reset comes while the bite is still pending, before its hunger is added.
            game.foodGame.Reset(game.player.Year);
            Press(Keys.Space);
            float hunger = game.hungerGauge.FilledPortion;
            for (int i = 0; i < 5 * 60; i++)
                Frame();
            // Five seconds with no key held leave hunger unchanged, so no bite was carried into
            // this round.
            Assert.Equal(hunger, game.hungerGauge.FilledPortion);
        }

        [Fact]
        public void RoundEndsAfterItsDurationAndEnterReturnsToTheMap()
        {
            OpenRunkAtTutorialsLastPage();
            Press(Keys.Space);
            for (int i = 0; i < 29 * 60; i++)
                Frame();
            // An Enter just before the round is over is ignored, so the player stays in Runk.
            Press(Keys.Enter);
            Assert.Equal(GameConstants.LocationType.Runk, game.player.Location);
            for (int i = 0; i < 2 * 60; i++)
                Frame();
            Press(Keys.Enter);
            Assert.Equal(GameConstants.LocationType.Map, game.player.Location);
            // The round used one of the day's activities.
            Assert.Equal(1, game.player.ActivitiesLeft);
        }
    }
}
