/*
 * Tests the Upgrades place, reached at Map index 3. Each year passed earns one pick, and the
 * Marathoner upgrade lowers the energy a second of attention costs. EnergyForASecondOfAttention
 * runs a lecture to its end and measures 60 attentive frames, so it can be called before and after
 * the unlock.
 */
using Cvillian;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace C_villian.Tests
{
    public class UpgradeTests : GameTest
    {
        [Fact]
        public void EachYearPassedEarnsOnePick()
        {
            GoToPlace(3);
            Assert.Equal(GameConstants.LocationType.Upgrades, game.player.Location);
            // In year 1 there is no pick, so Enter unlocks nothing.
            Press(Keys.Enter);
            Assert.Empty(game.player.UnlockedUpgrades);

            // Year 2 gives one pick, and this sequence spends it on upgrades[0].
            game.player.Year = 2;
            Press(Keys.Enter);
            Press(Keys.Right);
            Press(Keys.Enter);
            Assert.Equal(new[] { game.upgrades[0] }, game.player.UnlockedUpgrades);
            Press(Keys.Escape);
            Assert.Equal(GameConstants.LocationType.Map, game.player.Location);
        }

        /// <summary>
        /// The energy a second of attention costs in a lecture started from the Map's Classroom.
        /// </summary>
        float EnergyForASecondOfAttention()
        {
            // Three Lefts move the Map's choice down to the Classroom at index 0, from as far as
            // the Upgrades at index 3.
            for (int i = 0; i < 3; i++)
                Press(Keys.Left);
            StartLecture();
            // One frame of Up comes before the reading, so all 60 measured frames are attentive.
            Frame(Keys.Up);
            float energy = game.teacher.energy;
            for (int i = 0; i < 60; i++)
                Frame(Keys.Up);
            float used = energy - game.teacher.energy;
            // A 45-second step ends the lecture, as AttendLecture does.
            Frame(System.TimeSpan.FromSeconds(45), Keys.Up);
            WaitForMap();
            return used;
        }

        [Fact]
        public void MarathonerReachesTheLectureAndDrainsLessEnergy()
        {
            game.player.Year = 2;
            Press(Keys.Enter);
            float without = EnergyForASecondOfAttention();

            // Three Rights reach the Upgrades, four more select upgrades[4], and Escape returns to
            // the Map.
            for (int i = 0; i < 3; i++)
                Press(Keys.Right);
            Press(Keys.Enter);
            for (int i = 0; i < 4; i++)
                Press(Keys.Right);
            Press(Keys.Enter);
            Press(Keys.Escape);
            Assert.Contains(game.upgrades[4], game.player.UnlockedUpgrades);
            float with = EnergyForASecondOfAttention();
            Assert.True(with < without, $"{with} < {without}");
        }
    }
}
