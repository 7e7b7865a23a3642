using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Newtonsoft.Json;

namespace Cvillian
{
    /// <summary>
    /// Contains info about the player's progress in the game, specifically which upgrades
    /// are unlocked and maybe some other things later.
    /// </summary>
    public class SaveData
    {
        // Fields (Data to Save)
        #region Data to Save

        /// <summary>
        /// Used to calculate the current year.
        /// </summary>
        public int Year { get; set; }

        /// <summary>
        /// Used for calculating various things like the difficulty level, etc.
        /// </summary>
        public int YearsFailed { get; set; }

        /// <summary>
        /// Displays how many days the player has left before they get kicked out.
        /// </summary>
        public int DaysLeft { get; set; }

        /// <summary>
        /// How many times the player has attended the lecture overall.
        /// </summary>
        public int LectureAttendance { get; set; }

        /// <summary>
        /// Checks if the player has visited the corner yesterday.
        /// </summary>
        public bool VisitedCornerYesterday { get; set; }

        /// <summary>
        /// How many activities the player has left before they must attend the lecture.
        /// </summary>
        public int ActivitiesLeft { get; set; }

        /// <summary>
        /// Used to save the values of the filledportions of each gauge.
        /// </summary>
        public float happinessGaugeFilled { get; set; }

        /// <summary>
        /// Used to save the values of the filledportions of each gauge.
        /// </summary>
        public float hungerGaugeFilled { get; set; }

        /// <summary>
        /// Used to save the values of the filledportions of each gauge.
        /// </summary>
        public float knowledgeGaugeFilled { get; set; }

        /// <summary>
        /// Toggles all the different upgrades available through the shop menu.
        /// </summary>
        public int UnlockedUpgrades { get; set; }

        /// <summary>
        /// Holds the values for every ingame popup that the player has viewed.
        /// </summary>
        public bool[] ClassroomTutorials { get; set; }

        /// <summary>
        /// Holds the values for every ingame popup that the player has viewed.
        /// </summary>
        public bool[] FoodGameTutorials { get; set; }

        /// <summary>
        /// Holds the values for every ingame popup that the player has viewed.
        /// </summary>
        public bool DDRTutorial { get; set; }

        /// <summary>
        /// Holds the values for achievements.
        /// </summary>
        public bool receivedAcademicAward { get; set; }

        /// <summary>
        /// Holds the values for achievements.
        /// </summary>
        public bool hasMissedALecture { get; set; }

        /// <summary>
        /// Holds the values for achievements.
        /// </summary>
        public bool hasHadLowHunger { get; set; }

        /// <summary>
        /// Holds the values for achievements.
        /// </summary>
        public bool hasHadLowHappiness { get; set; }

        /// <summary>
        /// Holds the values for achievements.
        /// </summary>
        public bool hasWarnedAboutLecture { get; set; }

        #endregion
    }
}
