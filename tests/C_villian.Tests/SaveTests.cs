/*
 * Checks what the save file carries into a new game, and that a one-time popup stays shown once.
 * The first test sets a non-default value on every saved field and lets an upgrade unlock write
 * the file. It then disposes the game, starts a new one that loads the file, and compares each
 * value.
 */
using Cvillian;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace C_villian.Tests
{
    public class SaveTests : GameTest
    {
        [Fact]
        public void SavedGameLoadsIntoANewGameWithTheSameValues()
        {
            // Every value differs from a new game's default, so a field the load ignores shows up
            // as a failed assert.
            Player player = game.player;
            player.Year = 3;
            player.YearsFailed = 1;
            player.DaysLeft = 7;
            player.ActivitiesLeft = 1;
            player.LectureAttendance = 12;
            player.VisitedCornerYesterday = true;
            game.hungerGauge.FilledPortion = 8.5f;
            game.happinessGauge.FilledPortion = 6;
            game.knowledgeGauge.FilledPortion = 13;
            game.teacher.Tutorials[0] = true;
            game.foodGame.Tutorials[0] = true;
            game.ddr.ShownTutorial = true;
            game.receivedAcademicAward = true;
            game.hasWarnedAboutLecture = true;
            // Unlocking an upgrade saves the game.
            GoToPlace(3);
            // Two Rights select upgrade index 2, and Enter unlocks it; Year 3 leaves picks to
            // spend.
            for (int i = 0; i < 2; i++)
                Press(Keys.Right);
            Press(Keys.Enter);
            // The game is disposed first because only one Game may exist at once; the save file
            // stays on disk.
            game.Dispose();

            StartGame();
            Assert.Equal(3, game.player.Year);
            Assert.Equal(1, game.player.YearsFailed);
            Assert.Equal(7, game.player.DaysLeft);
            Assert.Equal(1, game.player.ActivitiesLeft);
            Assert.Equal(12, game.player.LectureAttendance);
            Assert.True(game.player.VisitedCornerYesterday);
            Assert.Equal(8.5f, game.hungerGauge.FilledPortion);
            Assert.Equal(6, game.happinessGauge.FilledPortion);
            Assert.Equal(13, game.knowledgeGauge.FilledPortion);
            Assert.Equal(new[] { game.upgrades[2] }, game.player.UnlockedUpgrades);
            Assert.Equal(new[] { true, false, false, false }, game.teacher.Tutorials);
            // The seen tutorial's popup is not shown again after loading.
            Assert.False(game.teacher.tutorial1Popup.Display);
            Assert.Equal(new[] { true, false, false, false }, game.foodGame.Tutorials);
            Assert.False(game.ddr.DDRTutorial.Display);
            Assert.True(game.receivedAcademicAward && game.hasWarnedAboutLecture);
            // The flags never set stay false after the load.
            Assert.False(game.hasMissedALecture || game.hasHadLowHunger || game.hasHadLowHappiness);
        }

        [Fact]
        public void OneTimePopupShowsOnlyOnce()
        {
            // Hunger at 5 makes the Map show its low-hunger popup on the first visit.
            game.hungerGauge.FilledPortion = 5;
            Press(Keys.Enter);
            Assert.True(game.popup.Display);
            Press(Keys.Enter);
            Assert.False(game.popup.Display);
            Assert.Equal(GameConstants.LocationType.Map, game.player.Location);

            // Escape and Enter leave and reopen the Map; the popup does not come back, and
            // hasHadLowHunger records it.
            Press(Keys.Escape);
            Press(Keys.Enter);
            Assert.Equal(GameConstants.LocationType.Map, game.player.Location);
            Assert.False(game.popup.Display);
            Assert.True(game.hasHadLowHunger);
        }
    }
}
