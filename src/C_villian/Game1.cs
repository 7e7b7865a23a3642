/*
 * Runs a small MonoGame student game: a Menu, a Map, a Classroom lecture and three other places,
 * of which two are minigames (dancing at the Corner and eating at Runk) and one is an Upgrades
 * shop. LoadContent builds the gauges, the player, the teacher and one Location per screen, then
 * the arrows, food props and upgrades, and only then reads save.json into them. Each frame, Update
 * gives the keys to an open popup first, then to a running transition, and otherwise to the logic
 * of the screen named by player.Location. A finished lecture calls EndDay, which drains the
 * gauges, decides between the next day, the next year, a failed year or graduation, starts a timed
 * transition and saves. Draw paints the current Location, the player when no fade runs, and that
 * screen's texts and gauges, with the popup on top. Input edges come from comparing keyboardState
 * with previousKeyboardState, so every early return in Update still records the previous state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Newtonsoft.Json;
using Cvillian;

namespace C_villian
{
    /// <summary>
    /// Owns the window, the screens and the day loop: one Location per screen, the player and
    /// the gauges, and the minigames the Map leads to.
    /// </summary>
    public class Game1 : Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;

        // Keyboard input is compared with the previous frame's state so one press acts once.
        KeyboardState keyboardState;
        KeyboardState previousKeyboardState;

        SpriteFont generalFont;
        SpriteFont generalFontSmall;

        internal Gauge hungerGauge;
        internal Gauge happinessGauge;
        internal Gauge knowledgeGauge;
        internal Player player;
        internal Gauge energyGauge;
        internal Gauge annoyednessGauge;
        internal Teacher teacher;

        // The Corner: DDR moves its arrows between these two lists; the corner Location moves
        // and draws them.
        internal DDR ddr;
        internal List<DDRSong> ddrSongs;
        internal Gauge danceGauge;
        internal List<Prop> stationaryArrows;
        internal List<Prop> movingArrows;
        internal Prop[] topArrows;
        Texture2D arrowSheet;
        /// <summary>
        /// One 196x196 cell at the sheet's top-left corner; LoadCorner scales it to arrowDimension
        /// and turns it about its centre (98, 98), and UpdateCorner restores it on the top arrows
        /// every frame.
        /// </summary>
        static Rectangle arrowFrame = new Rectangle(0, 0, 196, 196);
        bool songStarted;
        bool cornerPlayed;

        // Runk: the foods (good, ok, empty, gross), then the hand, then the bite, in the order
        // FoodGame indexes them; FoodGame moves and draws them itself.
        internal FoodGame foodGame;
        internal List<Prop> foodProps;

        // Upgrades, one per flag that the minigames take, in this order; the player stands under
        // the chosen one.
        internal List<Upgrade> upgrades;
        internal int chosenUpgrade;
        /// <summary>
        /// Indices into upgrades, in the same order as the rows of texts in LoadUpgrades; the same
        /// index is the bit that Save and Load use for that upgrade in the saved UnlockedUpgrades
        /// mask.
        /// </summary>
        const int perfectionish = 0, dancingMachine = 1, freshman15 = 2, peptoBismol = 3, marathoner = 4, gracePeriod = 5, partyAnimal = 6;
        internal Dictionary<GameConstants.LocationType, Location> locations;

        /// <summary>
        /// The Map's places, left to right; the player stands at the chosen one.
        /// </summary>
        static GameConstants.LocationType[] places = { GameConstants.LocationType.Classroom, GameConstants.LocationType.Corner,
                                                       GameConstants.LocationType.Runk, GameConstants.LocationType.Upgrades };
        internal int chosenPlace;

        static Vector2 menuPosition = new Vector2(GameConstants.ScreenWidth / 2, 300);
        static Vector2 classroomPosition = new Vector2(GameConstants.ScreenWidth / 2, GameConstants.ScreenHeight - 10);
        static Vector2 cornerPosition = new Vector2(60, GameConstants.ScreenHeight - 10);
        static Vector2 runkPosition = new Vector2(520, GameConstants.ScreenHeight - 10);

        /// <summary>
        /// A day, year or fail transition: its text shows over the current Location's fade until
        /// transitionEndTime, then the game goes to transitionTarget. Null text: none running.
        /// </summary>
        internal string transitionText;
        double transitionEndTime;
        GameConstants.LocationType transitionTarget;

        /// <summary>
        /// The one-time popup on screen, if any; each of these flags marks one shown, and they
        /// are saved so that none shows twice.
        /// </summary>
        internal Popup popup;
        internal bool hasHadLowHunger;
        internal bool hasHadLowHappiness;
        internal bool hasWarnedAboutLecture;
        internal bool hasMissedALecture;
        internal bool receivedAcademicAward;

        /// <summary>
        /// The save sits next to the executable; Save overwrites it whole, and a graduation deletes
        /// it.
        /// </summary>
        internal static string savePath = Path.Combine(AppContext.BaseDirectory, "save.json");

        // Happiness sits under the "Happiness" label that DDR draws; hunger and knowledge stand
        // in the same row to its left, clear of the minigames' timer gauge.
        static Vector2 happinessPosition = new Vector2(GameConstants.ScreenWidth - GameConstants.gaugeWidth - 10,
                                                       GameConstants.ScreenHeight - GameConstants.gaugeHeight - 10);
        /// <summary>
        /// Hunger stands 212 pixels left of happiness and knowledge 424 pixels left, so the three
        /// gauges keep a fixed spacing in one row.
        /// </summary>
        static Vector2 hungerPosition = happinessPosition - new Vector2(212, 0);
        static Vector2 knowledgePosition = happinessPosition - new Vector2(424, 0);
        static Vector2 energyPosition = new Vector2(10, 30);
        static Vector2 annoyednessPosition = new Vector2(10, 90);

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = GameConstants.ScreenWidth;
            graphics.PreferredBackBufferHeight = GameConstants.ScreenHeight;
            Content.RootDirectory = "Content";
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            generalFont = Content.Load<SpriteFont>("Assets/Fonts/General");
            generalFontSmall = Content.Load<SpriteFont>("Assets/Fonts/GeneralSmall");

            // Hunger and happiness start at 10 and knowledge at 0, the same values StartYear
            // restores at the start of a year.
            happinessGauge = new Gauge(Services, happinessPosition, Color.Gold, 10);
            hungerGauge = new Gauge(Services, hungerPosition, Color.Orange, 10);
            knowledgeGauge = new Gauge(Services, knowledgePosition, Color.DeepSkyBlue, 0);

            // The player gets the three gauges it shares with the minigames, and starts on the
            // Menu until the player presses Enter.
            player = new Player(Services, menuPosition, knowledgeGauge, hungerGauge, happinessGauge);
            player.Location = GameConstants.LocationType.Menu;

            energyGauge = new Gauge(Services, energyPosition, Color.LimeGreen, 18);
            annoyednessGauge = new Gauge(Services, annoyednessPosition, Color.Red, 0);
            // Energy and annoyedness belong to the lecture only; UpdateMap overwrites the
            // teacher's difficultyLevel with the current year before each lecture.
            teacher = new Teacher(Services, new Vector2(GameConstants.ScreenWidth / 2, 150), energyGauge, knowledgeGauge, annoyednessGauge, generalFontSmall, 1);

            locations = new Dictionary<GameConstants.LocationType, Location>();
            // Each screen's background is found by its enum name, so the Corner's is
            // "Assets/Backgrounds/Corner"; adding a screen means adding it here and an asset under
            // that name.
            foreach (GameConstants.LocationType type in new[] { GameConstants.LocationType.Menu, GameConstants.LocationType.Map,
                                                                GameConstants.LocationType.Classroom, GameConstants.LocationType.Corner,
                                                                GameConstants.LocationType.Runk, GameConstants.LocationType.Upgrades })
                locations[type] = new Location(Services, GraphicsDevice, spriteBatch, "Assets/Backgrounds/" + type);

            // These three read the locations dictionary or the gauges made above, and Load writes
            // into the teacher, foodGame, ddr and upgrades, so Load must come after all of them.
            LoadCorner();
            LoadRunk();
            LoadUpgrades();
            if (File.Exists(savePath))
                Load(JsonConvert.DeserializeObject<SaveData>(File.ReadAllText(savePath)));
        }

        /// <summary>
        /// The songs, the arrows in their lanes (left, down, up, right, turned as DDR reads them)
        /// and the DDR game that plays them.
        /// </summary>
        void LoadCorner()
        {
            // Beat changes read "<fourthNote> quarter|half" and double arrows "<fourthNote> <dir>
            // <dir>". Arrows go out from fourth note 7 until the song's last fourth note, and a
            // segment's first note still follows the segment before it: Song1 sends 34 + 10 + 20
            // arrows and 3 more for its doubles, Song2 12 + 30 and 2 more.
            ddrSongs = new List<DDRSong>
            {
                new DDRSong("Assets/Music/DDRSong1", 120, 67, new List<string> { "0 quarter", "40 half", "60 quarter" },
                            new List<string> { "20 left right", "50 up down", "70 left up" }),
                new DDRSong("Assets/Music/DDRSong2", 100, 44, new List<string> { "0 half", "30 quarter" },
                            new List<string> { "16 left up", "40 down right" })
            };
            // The arrow sheet goes through the Corner's own content manager, not the game's.
            Location corner = locations[GameConstants.LocationType.Corner];
            arrowSheet = corner.Content.Load<Texture2D>("Assets/Minigames/Corner/DDRArrows");
            // One rotation per lane, applied to the same arrow cell, so a single image serves all
            // four directions.
            float[] laneRotations = { (float)Math.PI / 2f, 0f, (float)Math.PI, -(float)Math.PI / 2f };
            float scale = GameConstants.arrowDimension / 196f;
            Vector2 origin = new Vector2(98, 98);
            topArrows = new Prop[4];
            stationaryArrows = new List<Prop>();
            movingArrows = new List<Prop>();
            // Each of the four lanes gets one fixed target arrow at topArrowStartY and eight
            // arrows parked half an arrow below the bottom edge, so 32 arrows wait in
            // stationaryArrows and DDR moves them into movingArrows as notes come.
            for (int lane = 0; lane < 4; lane++)
            {
                int x = GameConstants.arrowStartX + lane * GameConstants.arrowSpacing;
                topArrows[lane] = new Prop(Services, arrowSheet, new Vector2(x, GameConstants.topArrowStartY), arrowFrame, origin, scale, laneRotations[lane]);
                corner.AddProp(topArrows[lane]);
                for (int i = 0; i < 8; i++)
                {
                    // Starting at ScreenHeight plus half an arrow puts the centred arrow just out
                    // of view.
                    Prop arrow = new Prop(Services, arrowSheet, new Vector2(x, GameConstants.ScreenHeight + GameConstants.arrowDimension / 2), arrowFrame, origin, scale, laneRotations[lane]);
                    corner.AddProp(arrow);
                    stationaryArrows.Add(arrow);
                }
            }
            danceGauge = new Gauge(Services, new Vector2(10, 0), Color.HotPink, 10);
            // The first visit plays a song drawn here; Next(Count) returns 0 or 1 for the two
            // songs. Later visits draw a new one in UpdateMap.
            ddr = new DDR(Services, corner, ddrSongs[new Random().Next(ddrSongs.Count)], danceGauge, happinessGauge,
                          ref topArrows[0], ref topArrows[1], ref topArrows[2], ref topArrows[3]);
        }

        /// <summary>
        /// The food sheet has one row of 32x32 cells: the good images, the ok, the empty and the
        /// gross ones. There are two props for each empty and each gross image.
        /// </summary>
        void LoadRunk()
        {
            Texture2D foodSheet = Content.Load<Texture2D>("Assets/Minigames/Runk/Foods");
            Vector2 parked = new Vector2(-100, -100);
            int[] propCounts = { GameConstants.goodFoodProps, GameConstants.okFoodProps, GameConstants.emptyFoodProps, GameConstants.grossFoodProps };
            int[] assetCounts = { GameConstants.goodFoodAssets, GameConstants.okFoodAssets, GameConstants.emptyFoodAssets, GameConstants.grossFoodAssets };
            foodProps = new List<Prop>();
            // firstCell is the sheet column where the current category's images begin; it advances
            // by that category's asset count after each category.
            int firstCell = 0;
            for (int category = 0; category < 4; category++)
            {
                // i modulo the asset count cycles a category's props over its images: with 2
                // images and 4 props, the props take cells firstCell, firstCell+1, firstCell,
                // firstCell+1. The sheet x is 32 times that cell.
                for (int i = 0; i < propCounts[category]; i++)
                    foodProps.Add(new Prop(Services, foodSheet, parked, new Rectangle(32 * (firstCell + i % assetCounts[category]), 0, 32, 32), default,
                                           category == 0 ? GameConstants.goodScale : GameConstants.badScale));
                firstCell += assetCounts[category];
            }
            // The hand waits below the screen, where FoodGame parks it after a bite, clear of the
            // parked foods it would otherwise grab.
            foodProps.Add(new Prop(Services, "Assets/Minigames/Runk/Hand", new Vector2(-100, GameConstants.ScreenHeight + 100), new Rectangle(0, 0, 30, 45), default, GameConstants.handScale));
            // The bite image is the last prop, after the hand, matching the order FoodGame
            // indexes.
            foodProps.Add(new Prop(Services, "Assets/Minigames/Runk/Munch", parked, new Rectangle(0, 0, 32, 32)));
            foodGame = new FoodGame(Services, foodProps, hungerGauge, generalFontSmall);
        }

        void LoadUpgrades()
        {
            // Row order fixes each upgrade's index, so it must stay in step with the constants and
            // with the saved bit mask; reordering rows would change which upgrades an old save
            // unlocks.
            string[,] texts =
            {
                { "Perfectionish", "A wider window for a \"Perfect!!\" at the Corner." },
                { "Dancing Machine", "Combos of four or more at the Corner score 10% more." },
                { "Freshman 15", "Healthy foods at Runk refill twice the hunger." },
                { "Pepto Bismol", "The first gross food at Runk drains no hunger." },
                { "Marathoner", "Paying attention in lecture drains less energy." },
                { "Grace Period", "The professor gets annoyed half as fast by your phone." },
                { "Party Animal", "A night at the Corner takes less of the next lecture's energy." }
            };
            Location shop = locations[GameConstants.LocationType.Upgrades];
            upgrades = new List<Upgrade>();
            for (int i = 0; i < texts.GetLength(0); i++)
            {
                // The icon sheet is one row of square cells, and upgrade i takes cell i, so its x
                // is i times iconDimension.
                Prop icon = new Prop(Services, "Assets/Icons/Upgrades", IconPosition(i), new Rectangle(i * GameConstants.iconDimension, 0, GameConstants.iconDimension, GameConstants.iconDimension));
                shop.AddProp(icon);
                upgrades.Add(new Upgrade(texts[i, 0], texts[i, 1], icon));
            }
        }

        /// <summary>
        /// Icons run left to right from x 155, one icon width plus the margin apart, all at y 80;
        /// index 2 sits at 155 + 2 * (iconDimension + iconMargin.X).
        /// </summary>
        static Vector2 IconPosition(int index) => new Vector2(155 + index * (GameConstants.iconDimension + GameConstants.iconMargin.X), 80);

        /// <summary>
        /// Looks the Upgrade object itself up in the player's list, so it depends on the list
        /// holding the same instances as upgrades.
        /// </summary>
        bool Unlocked(int upgrade) => player.UnlockedUpgrades.Contains(upgrades[upgrade]);

        /// <summary>
        /// One pick for each year passed.
        /// </summary>
        int PicksLeft => player.Year - 1 - player.UnlockedUpgrades.Count;

        void Load(SaveData data)
        {
            player.Year = data.Year;
            player.YearsFailed = data.YearsFailed;
            player.DaysLeft = data.DaysLeft;
            player.LectureAttendance = data.LectureAttendance;
            player.VisitedCornerYesterday = data.VisitedCornerYesterday;
            player.ActivitiesLeft = data.ActivitiesLeft;
            happinessGauge.FilledPortion = data.happinessGaugeFilled;
            hungerGauge.FilledPortion = data.hungerGaugeFilled;
            knowledgeGauge.FilledPortion = data.knowledgeGaugeFilled;
            // Bit i of the mask selects upgrades[i]: a mask of 5 has bits 0 and 2 and unlocks
            // Perfectionish and Freshman 15, kept in list order.
            player.UnlockedUpgrades = upgrades.Where((upgrade, i) => (data.UnlockedUpgrades & 1 << i) != 0).ToList();
            // Teacher shows its first tutorial from the start; a seen one is hidden again.
            teacher.Tutorials = data.ClassroomTutorials;
            if (data.ClassroomTutorials[0])
                teacher.tutorial1Popup.Hide();
            // FoodGame and DDR receive their tutorial flags straight; only DDR's popup is hidden
            // here when already seen.
            foodGame.Tutorials = data.FoodGameTutorials;
            ddr.ShownTutorial = data.DDRTutorial;
            if (data.DDRTutorial)
                ddr.DDRTutorial.Hide();
            // Restoring these flags keeps each one-time popup from showing again after a restart.
            receivedAcademicAward = data.receivedAcademicAward;
            hasMissedALecture = data.hasMissedALecture;
            hasHadLowHunger = data.hasHadLowHunger;
            hasHadLowHappiness = data.hasHadLowHappiness;
            hasWarnedAboutLecture = data.hasWarnedAboutLecture;
        }

        /// <summary>
        /// The game is saved on the way out, by Escape on the Menu or by closing the window.
        /// </summary>
        protected override void OnExiting(object sender, ExitingEventArgs args)
        {
            // Saving comes first, while the player and gauges still hold the state being left.
            Save();
            base.OnExiting(sender, args);
        }

        void Save()
        {
            SaveData data = new SaveData
            {
                Year = player.Year,
                YearsFailed = player.YearsFailed,
                DaysLeft = player.DaysLeft,
                LectureAttendance = player.LectureAttendance,
                VisitedCornerYesterday = player.VisitedCornerYesterday,
                ActivitiesLeft = player.ActivitiesLeft,
                happinessGaugeFilled = happinessGauge.FilledPortion,
                hungerGaugeFilled = hungerGauge.FilledPortion,
                knowledgeGaugeFilled = knowledgeGauge.FilledPortion,
                UnlockedUpgrades = Enumerable.Range(0, upgrades.Count).Where(Unlocked).Sum(i => 1 << i),
                ClassroomTutorials = teacher.Tutorials,
                FoodGameTutorials = foodGame.Tutorials,
                DDRTutorial = ddr.ShownTutorial,
                receivedAcademicAward = receivedAcademicAward,
                hasMissedALecture = hasMissedALecture,
                hasHadLowHunger = hasHadLowHunger,
                hasHadLowHappiness = hasHadLowHappiness,
                hasWarnedAboutLecture = hasWarnedAboutLecture
            };
            // The whole save is rewritten as one JSON text each time.
            File.WriteAllText(savePath, JsonConvert.SerializeObject(data));
        }

        /// <summary>
        /// Shows a one-time popup when its flag is not set yet, and sets it.
        /// </summary>
        bool ShowOnce(ref bool shown, string text)
        {
            // Returns false when the popup was shown before, so callers can tell whether a popup
            // has just opened.
            if (shown)
                return false;
            shown = true;
            // Replaces any earlier popup; only one is on screen at a time.
            popup = new Popup(Services, text, generalFontSmall, true, default, true);
            return true;
        }

        protected override void Update(GameTime gameTime)
        {
            // The public frame reads the live keyboard; the internal overload takes any state, so
            // a frame can be run with chosen keys.
            Update(gameTime, Keyboard.GetState());
            base.Update(gameTime);
        }

        /// <summary>
        /// One frame of the game with the given keys held.
        /// </summary>
        internal void Update(GameTime gameTime, KeyboardState keyboardState)
        {
            this.keyboardState = keyboardState;
            // While a popup is displayed, Enter only closes it.
            if (popup != null && popup.Display)
            {
                // Recording the state before returning keeps the Enter that closes the popup from
                // counting as a new press on the next frame.
                popup.Update(keyboardState, previousKeyboardState);
                previousKeyboardState = keyboardState;
                return;
            }
            if (transitionText != null)
            {
                // On the first frame past the end time the fading Location is reset, then GoTo
                // changes player.Location; in the other order the fade of the screen just left
                // would stay set.
                if (gameTime.TotalGameTime.TotalMilliseconds >= transitionEndTime)
                {
                    locations[player.Location].ResetFade();
                    transitionText = null;
                    GoTo(transitionTarget);
                }
                // Keys pressed during a transition are recorded but acted on by nothing.
                previousKeyboardState = keyboardState;
                return;
            }
            switch (player.Location)
            {
                case GameConstants.LocationType.Menu:
                    if (Pressed(Keys.Enter))
                        GoTo(GameConstants.LocationType.Map);
                    else if (Pressed(Keys.Escape))
                        Exit();
                    break;
                case GameConstants.LocationType.Map:
                    UpdateMap();
                    break;
                case GameConstants.LocationType.Classroom:
                    teacher.Update(gameTime, keyboardState, previousKeyboardState, Unlocked(marathoner), Unlocked(gracePeriod));
                    // IsKeyDown, not Pressed, so Play is called on every frame Space is held.
                    if (keyboardState.IsKeyDown(Keys.Space))
                        teacher.Play(gameTime, Unlocked(partyAnimal));
                    // A lecture ran to its end when the clock has passed its end time; sleep or
                    // annoyance finishes it before then.
                    if (teacher.gameFinished)
                        EndDay(gameTime, gameTime.TotalGameTime.TotalMilliseconds > teacher.gameEndTime);
                    break;
                case GameConstants.LocationType.Corner:
                    UpdateCorner(gameTime);
                    break;
                case GameConstants.LocationType.Runk:
                    // Once Update says the round is over, Play is not called again.
                    if (foodGame.Update(gameTime, keyboardState, previousKeyboardState, player.Position))
                    {
                        // After the round, only a fresh Enter leaves; Space no longer reaches
                        // Play.
                        if (Pressed(Keys.Enter))
                            GoTo(GameConstants.LocationType.Map);
                    }
                    else if (keyboardState.IsKeyDown(Keys.Space))
                        foodGame.Play(gameTime, Unlocked(freshman15), Unlocked(peptoBismol));
                    break;
                case GameConstants.LocationType.Upgrades:
                    UpdateUpgrades();
                    break;
            }
            // The player and Location update after the switch, so on a frame that called GoTo they
            // already update the new screen.
            player.Update(gameTime, keyboardState);
            locations[player.Location].Update(gameTime);
            previousKeyboardState = keyboardState;
        }

        /// <summary>
        /// True only on the frame a key goes from up to down, so holding a key acts once.
        /// </summary>
        bool Pressed(Keys key) => keyboardState.IsKeyDown(key) && !previousKeyboardState.IsKeyDown(key);

        void UpdateMap()
        {
            // The choice is held between 0 and 3, the ends of places.
            if (Pressed(Keys.Left) && chosenPlace > 0)
                chosenPlace--;
            else if (Pressed(Keys.Right) && chosenPlace < places.Length - 1)
                chosenPlace++;
            // Set every frame, so the player follows the choice; PlacePosition gives its x.
            player.Position = PlacePosition(chosenPlace);

            // The || short-circuits and ShowOnce runs only for a gauge at 5 or below; when a popup
            // opens, the return keeps this frame's Enter from also picking a place. Once the flag
            // is set, ShowOnce returns false and the Map works as usual.
            if ((hungerGauge.FilledPortion <= 5 && ShowOnce(ref hasHadLowHunger, "Your student is getting hungry! Eat at Runk to fill the hunger gauge again."))
                || (happinessGauge.FilledPortion <= 5 && ShowOnce(ref hasHadLowHappiness, "Your student is getting unhappy! Dance at the Corner to fill the happiness gauge again.")))
                return;
            GameConstants.LocationType place = places[chosenPlace];
            // Only the Corner and Runk spend an activity; the Classroom and Upgrades can be
            // entered at any time.
            bool activityChosen = place == GameConstants.LocationType.Corner || place == GameConstants.LocationType.Runk;
            if (Pressed(Keys.Enter) && activityChosen && player.ActivitiesLeft == 0)
                ShowOnce(ref hasWarnedAboutLecture, "No activities are left today. Go to the lecture in the Classroom to end the day.");
            else if (Pressed(Keys.Enter))
            {
                if (place == GameConstants.LocationType.Classroom)
                {
                    // Assigning Tutorials again queues the year's tutorial if it is not seen yet.
                    teacher.difficultyLevel = player.Year;
                    teacher.visitedCornerYesterday = player.VisitedCornerYesterday;
                    // Clearing the finished flag and end time stops the last lecture's end from
                    // ending the new day at once.
                    teacher.gameFinished = false;
                    teacher.gameEndTime = -1;
                    teacher.Tutorials = teacher.Tutorials;
                }
                else if (place == GameConstants.LocationType.Corner)
                {
                    // The activity is spent on entering, before the minigame is played.
                    player.ActivitiesLeft--;
                    // The first visit keeps the song from LoadCorner; each later visit draws a new
                    // one and hands the arrow lists to DDR to reset.
                    if (cornerPlayed)
                        ddr.SetRandomSong(ddrSongs, ref stationaryArrows, ref movingArrows);
                    cornerPlayed = true;
                    // Lets Space start the song once on this visit.
                    songStarted = false;
                }
                else if (place == GameConstants.LocationType.Runk)
                {
                    player.ActivitiesLeft--;
                    // Runk restarts each visit with the current year.
                    foodGame.Reset(player.Year);
                }
                GoTo(place);
            }
            else if (Pressed(Keys.Escape))
                GoTo(GameConstants.LocationType.Menu);
        }

        void UpdateUpgrades()
        {
            if (Pressed(Keys.Left) && chosenUpgrade > 0)
                chosenUpgrade--;
            else if (Pressed(Keys.Right) && chosenUpgrade < upgrades.Count - 1)
                chosenUpgrade++;
            // The player stands under the chosen icon: its centre in x and 270 below the icons' y
            // of 80, so at y 350.
            player.Position = IconPosition(chosenUpgrade) + new Vector2(GameConstants.iconDimension / 2, 270);

            // An upgrade unlocks only on a fresh Enter, with a pick left and the choice not
            // unlocked yet.
            if (Pressed(Keys.Enter) && PicksLeft > 0 && !Unlocked(chosenUpgrade))
            {
                player.UnlockedUpgrades.Add(upgrades[chosenUpgrade]);
                // Saved at once, so an unlock survives a crash or a forced close.
                Save();
            }
            else if (Pressed(Keys.Escape))
                GoTo(GameConstants.LocationType.Map);
        }

        void UpdateCorner(GameTime gameTime)
        {
            // The top arrows go back to the plain sheet and frame, so a flash lasts only while
            // DDR sets it again.
            foreach (Prop arrow in topArrows)
            {
                arrow.Image = arrowSheet;
                arrow.SourceRect = arrowFrame;
            }
            ddr.Update(gameTime, keyboardState, previousKeyboardState, ref stationaryArrows, ref movingArrows);
            // Once the tutorial is closed it is marked shown, and Save keeps it from coming back.
            if (!ddr.DDRTutorial.Display)
                ddr.ShownTutorial = true;
            // songStarted lets Play run once per visit, and only after the tutorial is gone.
            if (!songStarted && !ddr.DDRTutorial.Display && keyboardState.IsKeyDown(Keys.Space))
            {
                ddr.Play(gameTime, player.Year, Unlocked(perfectionish), Unlocked(dancingMachine));
                songStarted = true;
            }
            // Leaving needs the song over, the Corner's FadeCounter exactly 1 and a fresh Enter.
            if (ddr.GameOver && locations[GameConstants.LocationType.Corner].FadeCounter == 1 && Pressed(Keys.Enter))
            {
                // EndDay reads this flag to decide how much happiness the day costs.
                player.VisitedCornerToday = true;
                GoTo(GameConstants.LocationType.Map);
            }
        }

        /// <summary>
        /// Places run at x 100, 240, 380 and 520, all at y 150.
        /// </summary>
        static Vector2 PlacePosition(int place) => new Vector2(100 + place * 140, 150);

        /// <summary>
        /// Changes the screen, and puts the player where that screen shows it.
        /// </summary>
        void GoTo(GameConstants.LocationType location)
        {
            player.Location = location;
            // The Menu resets the player to its spot; the Upgrades screen sets no position here,
            // as UpdateUpgrades places the player each frame.
            if (location == GameConstants.LocationType.Menu)
                player.Reset(menuPosition);
            else if (location == GameConstants.LocationType.Map)
                player.Position = PlacePosition(chosenPlace);
            else if (location == GameConstants.LocationType.Classroom)
                player.Position = classroomPosition;
            else if (location == GameConstants.LocationType.Corner)
                player.Position = cornerPosition;
            else if (location == GameConstants.LocationType.Runk)
                player.Position = runkPosition;
        }

        /// <summary>
        /// Ends the day after a lecture: the gauges fall, the day's counters move on, then the
        /// year is passed, failed, or the next day starts, each behind its transition.
        /// </summary>
        void EndDay(GameTime gameTime, bool attended)
        {
            if (attended)
                player.LectureAttendance++;
            else
                ShowOnce(ref hasMissedALecture, "You missed part of the lecture, so it does not count as attended.");
            // A day always costs 4 hunger.
            hungerGauge.FilledPortion -= 4;
            // A Corner visit today costs no happiness, one yesterday costs 2, otherwise 4: from
            // 10, two days with no visit leave 6.
            happinessGauge.FilledPortion -= player.VisitedCornerToday ? 0 : player.VisitedCornerYesterday ? 2 : 4;
            // Today's visit becomes yesterday's for the next day and the next lecture.
            player.VisitedCornerYesterday = player.VisitedCornerToday;
            player.VisitedCornerToday = false;
            player.ActivitiesLeft = 2;
            player.DaysLeft--;
            // Either gauge at exactly 0 fails the year.
            player.Failed = hungerGauge.FilledPortion == 0 || happinessGauge.FilledPortion == 0;

            // A full knowledge gauge is checked first, so it passes the year even on a day that
            // empties a gauge or uses the last day.
            if (knowledgeGauge.FilledPortion >= 20)
            {
                ShowOnce(ref receivedAcademicAward, "Your knowledge gauge is full: you received an academic award!");
                if (player.Year == 4)
                {
                    // NewGame resets everything, and the return skips the Save below, so no file
                    // exists until the next save, such as the one on exit.
                    NewGame();
                    File.Delete(savePath);
                    StartTransition(gameTime, "You graduated!", GameConstants.yearTransitionDuration, GameConstants.LocationType.Menu);
                    return;
                }
                player.Year++;
                knowledgeGauge.FilledPortion = 0;
                player.DaysLeft = 10;
                // Passing a year resets knowledge and days but keeps hunger, happiness and the
                // activity count.
                StartTransition(gameTime, player.YearToString(player.Year) + " Year", GameConstants.yearTransitionDuration, GameConstants.LocationType.Map);
            }
            else if (player.Failed || player.DaysLeft == 0)
            {
                // The text is built before StartYear; the year does not change, so the same year
                // is played again.
                string text = "You failed your " + player.YearToString(player.Year).ToLower() + " year. Try it again!";
                player.YearsFailed++;
                StartYear();
                StartTransition(gameTime, text, GameConstants.failTransitionDuration, GameConstants.LocationType.Map);
            }
            else
                StartTransition(gameTime, player.DaysLeft + " days left", GameConstants.dayTransitionDuration, GameConstants.LocationType.Map);
            // Every ending but graduation saves the new day.
            Save();
        }

        /// <summary>
        /// The year starts again from its first day.
        /// </summary>
        void StartYear()
        {
            // Only the days and the three gauges restart; the year, upgrades and activities are
            // left as they are.
            player.DaysLeft = 10;
            player.Failed = false;
            knowledgeGauge.FilledPortion = 0;
            hungerGauge.FilledPortion = 10;
            happinessGauge.FilledPortion = 10;
        }

        /// <summary>
        /// A new game: the first year, no progress and no upgrades.
        /// </summary>
        void NewGame()
        {
            // StartYear runs first, then the fields it leaves alone are reset as well.
            StartYear();
            player.Year = 1;
            player.YearsFailed = 0;
            player.LectureAttendance = 0;
            player.ActivitiesLeft = 2;
            player.VisitedCornerToday = false;
            player.VisitedCornerYesterday = false;
            player.UnlockedUpgrades.Clear();
        }

        void StartTransition(GameTime gameTime, string text, int duration, GameConstants.LocationType target)
        {
            // The screen is black halfway through; the text stays over it until the end.
            locations[player.Location].FadeToBlack(duration / 2000f);
            transitionText = text;
            transitionEndTime = gameTime.TotalGameTime.TotalMilliseconds + duration;
            transitionTarget = target;
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            // PointClamp samples the nearest texel, so scaled sprites stay sharp-edged.
            spriteBatch.Begin(samplerState: SamplerState.PointClamp);
            Location location = locations[player.Location];
            location.Draw(gameTime, spriteBatch);
            // The player is hidden while the screen fades, including during a transition.
            if (!location.IsFading)
                player.Draw(gameTime, spriteBatch);
            if (transitionText != null)
                DrawCentred(generalFont, transitionText, GameConstants.ScreenHeight / 2 - 10, Color.White * location.FadeCounter);
            else switch (player.Location)
            {
                case GameConstants.LocationType.Menu:
                    DrawCentred(generalFont, player.YearToString(player.Year) + " Year", 60, Color.White);
                    DrawCentred(generalFontSmall, "Press \"Enter\" to start", 110, Color.White);
                    break;
                case GameConstants.LocationType.Map:
                    DrawMap(gameTime);
                    break;
                case GameConstants.LocationType.Classroom:
                    DrawGauge(energyGauge, "Energy", energyPosition, gameTime);
                    DrawGauge(annoyednessGauge, "Annoyedness", annoyednessPosition, gameTime);
                    spriteBatch.DrawString(generalFontSmall, "Knowledge", knowledgePosition + new Vector2(0, -20), Color.White);
                    teacher.Draw(gameTime, spriteBatch);
                    break;
                case GameConstants.LocationType.Corner:
                    ddr.Draw(gameTime, spriteBatch);
                    break;
                case GameConstants.LocationType.Runk:
                    foodGame.Draw(gameTime, spriteBatch);
                    DrawGauge(hungerGauge, "Hunger", hungerPosition, gameTime);
                    break;
                case GameConstants.LocationType.Upgrades:
                    DrawUpgrades();
                    break;
            }
            // Drawn last, so the popup lies over every screen.
            popup?.Draw(spriteBatch);
            spriteBatch.End();
            base.Draw(gameTime);
        }

        void DrawMap(GameTime gameTime)
        {
            for (int i = 0; i < places.Length; i++)
            {
                string name = places[i].ToString();
                Vector2 size = generalFontSmall.MeasureString(name);
                // Each name is centred under its place, 5 pixels down, with the chosen one in
                // yellow.
                spriteBatch.DrawString(generalFontSmall, name, PlacePosition(i) + new Vector2(-size.X / 2, 5),
                                       i == chosenPlace ? Color.Yellow : Color.White);
            }
            // The four status lines run from y 200, 25 pixels apart.
            string[] lines = { player.YearToString(player.Year) + " Year", "Days left: " + player.DaysLeft,
                               "Activities left: " + player.ActivitiesLeft, "Lectures attended: " + player.LectureAttendance };
            for (int i = 0; i < lines.Length; i++)
                spriteBatch.DrawString(generalFontSmall, lines[i], new Vector2(10, 200 + i * 25), Color.White);
            DrawGauge(knowledgeGauge, "Knowledge", knowledgePosition, gameTime);
            DrawGauge(hungerGauge, "Hunger", hungerPosition, gameTime);
            DrawGauge(happinessGauge, "Happiness", happinessPosition, gameTime);
        }

        /// <summary>
        /// Draws a small gauge with its label just above the gauge's position.
        /// </summary>
        void DrawGauge(Gauge gauge, string label, Vector2 gaugePosition, GameTime gameTime)
        {
            // The label sits 20 pixels above the gauge's top-left corner.
            spriteBatch.DrawString(generalFontSmall, label, gaugePosition + new Vector2(0, -20), Color.White);
            gauge.Draw(gameTime, spriteBatch);
        }

        void DrawUpgrades()
        {
            DrawCentred(generalFont, "Upgrades", 20, Color.White);
            for (int i = 0; i < upgrades.Count; i++)
                if (Unlocked(i))
                    spriteBatch.DrawString(generalFontSmall, "Got", IconPosition(i) + new Vector2(3, GameConstants.iconDimension + 2), Color.Yellow);
            Upgrade chosen = upgrades[chosenUpgrade];
            DrawCentred(generalFont, chosen.Name + (Unlocked(chosenUpgrade) ? " (unlocked)" : ""), 150, Color.Yellow);
            DrawCentred(generalFontSmall, chosen.Description, 180, Color.White);
            // PicksLeft is shown even at 0, when Enter unlocks nothing.
            DrawCentred(generalFontSmall, "Picks left: " + PicksLeft + "    \"Enter\" unlocks, \"Escape\" goes back", 210, Color.White);
        }

        void DrawCentred(SpriteFont font, string text, float y, Color color)
        {
            // Centring subtracts half the measured width from the screen's middle, so a text 200
            // wide starts 100 left of centre.
            spriteBatch.DrawString(font, text, new Vector2(GameConstants.ScreenWidth / 2 - font.MeasureString(text).X / 2, y), color);
        }
    }
}
