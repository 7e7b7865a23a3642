/*
 * Holds shared tuning values as mutable static fields: screen and UI sizes, rhythm-game arrow
 * layout, food minigame timings, counts and scales, and transition lengths. The food game reads
 * its times as milliseconds.
 */
using Microsoft.Xna.Framework;

namespace Cvillian
{
    /// <summary>
    /// Shared constants
    /// </summary>
    struct GameConstants
    {
        public enum LocationType
        {
            None,
            Corner,
            Classroom,
            Runk,
            Menu,
            Map,
            Upgrades
        };

        public static int ScreenWidth = 640;
        public static int ScreenHeight = 360;
        public static int playerWidth = 16;
        public static int gaugeWidth = 202;
        public static int gaugeHeight = 22;
        public static int gaugeLargeWidth = 22;
        public static int gaugeLargeHeight = 301;
        public static int buttonWidth = 100;
        public static int buttonHeight = 30;
        public static int popupWidth = 304;
        public static int popupHeight = 176;
        public static int popupMargin = 35;
        public static int iconDimension = 30;
        public static Vector2 iconMargin = new Vector2(20, iconDimension / 2);

        // DDR constants
        public static int millisecsToReachTopArrows = 5400;
        public static int arrowDimension = 46;
        public static int arrowSpacing = 120;
        public static int arrowStartX = 140;
        public static int topArrowStartY = 45;
        /// <summary>
        /// Computed once from ScreenHeight above: 360 + 23 + 1 = 384, just below the bottom edge.
        /// It does not follow later changes to ScreenHeight.
        /// </summary>
        public static int bottomArrowStartY = ScreenHeight + arrowDimension / 2 + 1;
        public static int arrowCollisionBoxOffset = 3; // Since we don't do destination rectangles
        // with the arrow sprite, need to account for this when calculating collisions

        // Food game constants
        public static int foodgameDuration = 30000;
        public static int conveyorBeltStartX = 320;
        public static int conveyorBeltStartY = 70;
        public static int goodFoodAssets = 10;
        public static int grossFoodAssets = 3;
        public static int okFoodAssets = 10;
        public static int emptyFoodAssets = 3;
        /// <summary>
        /// These prop counts set FoodGame's index ranges: good 0-9, ok 10-19, empty 20-25 and gross
        /// 26-31.
        /// </summary>
        public static int goodFoodProps = 10;
        public static int grossFoodProps = 6;
        public static int okFoodProps = 10;
        public static int emptyFoodProps = 6;
        public static int foodFrequency = 800;
        public static int munchFrequency = 100;
        public static int munchDuration = 2000;
        /// <summary>
        /// From level 3, FoodGame multiplies these by 1.33, giving 2 and 7 after truncation.
        /// </summary>
        public static int minFoodSpeed = 2;
        public static int maxFoodSpeed = 6;
        /// <summary>
        /// Scales apply to a 32 px base, so good foods are 48 px and the others 64 px. The paddings
        /// shrink each hit box on every side.
        /// </summary>
        public static float goodScale = 1.5f;
        public static float badScale = 2.0f;
        public static float handScale = 1.0f;
        public static int foodPadding = 10;
        public static int handPadding = 5;


        public static int dayTransitionDuration = 2000;
        public static int yearTransitionDuration = 4000;
        public static int failTransitionDuration = 8000;
    }
}
