/*
 * Drives the Classroom lecture end to end on the test clock. Each test presses Enter from the Menu
 * to reach the Map and starts a lecture with StartLecture. It then either attends with Up held or
 * sends no key until energy runs out. Once WaitForMap has brought the Map back, it checks the
 * day's outcome on the player's counters and the gauges.
 */
using System;
using Cvillian;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace C_villian.Tests
{
    public class ClassroomTests : GameTest
    {
        /// <summary>
        /// Five attentive seconds, then one long frame past the lecture's end.
        /// </summary>
        void AttendLecture()
        {
            // 300 frames of 1/60 s each add up to the five seconds.
            for (int i = 0; i < 300; i++)
                Frame(Keys.Up);
            // One 45-second step carries the clock past the lecture's end in a single update
            // instead of 2700 frames.
            Frame(TimeSpan.FromSeconds(45), Keys.Up);
        }

        [Fact]
        public void LectureRunToItsEndIsAttendedAndEndsTheDay()
        {
            Press(Keys.Enter);
            StartLecture();
            AttendLecture();
            // transitionText is set once the day's end has begun, before WaitForMap waits for it
            // to clear.
            Assert.NotNull(game.transitionText);
            Assert.True(game.knowledgeGauge.FilledPortion > 0);
            WaitForMap();

            Assert.Equal(GameConstants.LocationType.Map, game.player.Location);
            Assert.Equal(1, game.player.LectureAttendance);
            Assert.Equal(9, game.player.DaysLeft);
            Assert.Equal(2, game.player.ActivitiesLeft);
            Assert.Equal(6, game.hungerGauge.FilledPortion);
            Assert.Equal(6, game.happinessGauge.FilledPortion);
            // The refilled energy of 90 shows as 18 of the gauge's 20.
            Assert.Equal(18, game.energyGauge.FilledPortion);
        }

        [Fact]
        public void AfterSleepingThroughALectureTheNextOneRuns()
        {
            Press(Keys.Enter);
            StartLecture();
            // No phone for 16 seconds: energy runs out.
            Frame(TimeSpan.FromSeconds(16));
            WaitForMap();
            Assert.Equal(0, game.player.LectureAttendance);

            StartLecture();
            for (int i = 0; i < 60; i++)
                Frame(Keys.Up);
            // A full second of Up in the next lecture leaves gameFinished false, so the
            // slept-through lecture left no finished state behind.
            Assert.False(game.teacher.gameFinished);
            Assert.Equal(GameConstants.LocationType.Classroom, game.player.Location);
        }

        [Fact]
        public void FullKnowledgeAtTheDaysEndPassesTheYear()
        {
            Press(Keys.Enter);
            // 20 fills the knowledge gauge to its top, so this day's end passes the year and
            // refills DaysLeft to 10.
            game.knowledgeGauge.FilledPortion = 20;
            StartLecture();
            AttendLecture();
            WaitForMap();

            Assert.Equal(2, game.player.Year);
            Assert.Equal(10, game.player.DaysLeft);
            Assert.Equal(0, game.knowledgeGauge.FilledPortion);
        }

        [Fact]
        public void HungerAtZeroFailsTheYear()
        {
            Press(Keys.Enter);
            // The first test sees a lecture day end with hunger at 6; started here at 4, the same
            // day takes it to zero.
            game.hungerGauge.FilledPortion = 4;
            // The Map warns of low hunger once.
            Frame();
            // Enter closes that warning before StartLecture presses its own Enter into the
            // Classroom.
            Press(Keys.Enter);
            StartLecture();
            AttendLecture();
            WaitForMap();

            Assert.Equal(1, game.player.Year);
            Assert.Equal(1, game.player.YearsFailed);
            Assert.Equal(10, game.player.DaysLeft);
            Assert.Equal(10, game.hungerGauge.FilledPortion);
            Assert.Equal(10, game.happinessGauge.FilledPortion);
            Assert.Equal(0, game.knowledgeGauge.FilledPortion);
        }
    }
}
