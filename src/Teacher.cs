using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cvillian
{
    /// <summary>
    /// Runs the lecture minigame: the professor turns between facing the class and facing away,
    /// while the player balances knowledge, energy, and the professor's annoyedness.
    /// </summary>
    public class Teacher
    {
        // Fields
        #region Created Variables

        /// <summary>
        /// Saves the animations and start positions necessary for each teacher.
        /// </summary>
        private List<Animation> FacingClassAnimation;
        /// <summary>
        /// Both lists are indexed by teacherIndex in the same order, so the facing and back-turned
        /// animations at one index belong to the same teacher.
        /// </summary>
        private List<Animation> BackTurnedAnimation;
        private AnimationPlayer sprite;
        /// <summary>
        /// Annoyedness stays between 0 and 1; reaching above 1 ends the lecture.
        /// </summary>
        public float annoyedness;
        /// <summary>
        /// Energy stays between 0 and 100 and is shown on its gauge divided by 5, so 90 appears as
        /// 18, the value the constructor sets on the gauge.
        /// </summary>
        public float energy = 90;
        /// <summary>
        /// Knowledge is capped at 30 and is copied into the knowledge gauge's filled portion every
        /// frame while playing.
        /// </summary>
        private float knowledge;

        /// <summary>
        /// Used to visually represent a teacher's energy, annoyedness level, and knowledge.
        /// </summary>
        private Gauge annoyednessGauge;
        private Gauge knowledgeGauge;
        private Gauge energyGauge;
        /// <summary>
        /// The timer gauge holds 30 units, which fill out a 45-second lecture at 2/3 of a unit per
        /// remaining second.
        /// </summary>
        private Gauge timerGauge;

        /// <summary>
        /// Helps the class to decide which teacher to use based on school year.
        /// </summary>
        private int teacherIndex;

        /// <summary>
        /// Saves the current state of the teacher, the time, the difficulty level, the phase time,
        ///  whether or not the game has ended, and whether or not you fell asleep in class from low energy.
        /// </summary>
        public float time;
        /// <summary>
        /// Set only by Play once the cooldown has passed; all the per-frame gauge changes are
        /// skipped while it is false.
        /// </summary>
        private bool playing;
        public bool gameFinished;

        /// <summary>
        /// Used for making sure the teacher switches state after a certain amount of time in order to keep there from
        /// being a constant persistent draw on energy/knowledge/annoyedness.
        /// </summary>
        private float phaseTime = 5;
        private Random rand = new Random();
        public Vector2 defaultPosition;

        /// <summary>
        /// Used for checking when to start and end the minigame based on a later check
        /// from the main DoA class.
        /// </summary>
        public int gameStartTime = -1;
        /// <summary>
        /// Starting at -1 lets the 700 ms cooldown in Play pass as soon as game time reaches 699 ms
        /// on the first lecture.
        /// </summary>
        public int gameEndTime = -1;

        private SoundEffect turnAroundSound;

        private Vector2 position;
        private ContentManager content;

        /// <summary>
        /// Used for minigame difficulty tuning based on school year.
        /// </summary>
        private int[] phaseTimeBackTurnedMin = { 3, 3, 2, 2 };
        /// <summary>
        /// Each table is indexed by difficultyLevel - 1, so difficultyLevel has to be between 1 and
        /// 4. Random.Next excludes the upper bound, so in year 1 the back-turned phase lasts 3 to 7
        /// whole seconds.
        /// </summary>
        private int[] phaseTimeBackTurnedMax = { 8, 7, 6, 5 };
        private int[] phaseTimeFacingClassMin = { 3, 4, 5, 6 };
        /// <summary>
        /// Every year has a facing-class maximum of 8, so from year 1 to 4 only the minimum rises
        /// and the facing phases get longer on average.
        /// </summary>
        private int[] phaseTimeFacingClassMax = { 8, 8, 8, 8 };

        /// <summary>
        /// Displays the text list in order based on school year.
        /// </summary>
        List<string> tutorial1TextList;
        List<string> tutorial2TextList;
        List<string> tutorial3TextList;
        List<string> tutorial4TextList;

        /// <summary>
        /// Creates popup objects for the text list one for each school year from first to fourth.
        /// </summary>
        public Popup tutorial1Popup;
        private Popup tutorial2Popup;
        private Popup tutorial3Popup;
        private Popup tutorial4Popup;

        /// <summary>
        /// Creates a array for the tutorial across school years, tells whether or not a tutorial
        /// has been seen.
        /// </summary>
        private bool[] tutorials;

        #endregion

        // Properties
        #region Getters and Setters

        /// <summary>
        /// Gets and sets the difficulty level, and whether or not the corner was visited yesterday.
        /// </summary>
        public int difficultyLevel { get; set; }
        public bool visitedCornerYesterday { get; set; }

        /// <summary>
        /// Gets and sets the Tutorials bool array usedful for the saving process.
        /// </summary>
        public bool[] Tutorials
        {
            get => tutorials;
            set
            { 
                tutorials = value;
                // Assigning the array, for example from loaded save data, immediately queues the
                // current year's tutorial if it has not been seen. difficultyLevel must already be
                // set and the array must have at least 4 entries.
                if (difficultyLevel == 1 && !tutorials[0])
                {
                    tutorial1Popup.setToDisplay();
                }
                else if (difficultyLevel == 2 && !tutorials[1])
                {
                    tutorial2Popup.setToDisplay();
                }
                else if (difficultyLevel == 3 && !tutorials[2])
                {
                    tutorial3Popup.setToDisplay();

                }
                else if (difficultyLevel == 4 && !tutorials[3])
                {
                    tutorial4Popup.setToDisplay();
                }
            }
        }

        /// <summary>
        /// Gets and sets the position of the teacher.
        /// </summary>
        public Vector2 Position { get => position; set => position = value; }
        public ContentManager Content { get => content; }

        #endregion

        // Constructor
        #region Constructor

        /// <summary>
        /// Sets up the content manager, loads in the content, sets up the energy, knowledge,
        /// and annoyedness gauges, sets up the timergauge, creates the popups onto the text lists,
        /// creates a default position for the teacher, and resets the teacher.
        /// </summary>
        /// <param name="serviceProvider"> Open up the rabbit hole of the service provider. </param>
        /// <param name="position"> Sets up the default position of the teacher at the start. </param>
        /// <param name="energyGauge"> Sets up the energy gauge object. </param>
        /// <param name="knowledgeGauge"> Sets up the knowledge gauge object. </param>
        /// <param name="annoyednessGauge"> Sets up the annoyedness gauge object. </param>
        /// <param name="smallFont"> Sets up which font to use with text. </param>
        /// <param name="difficultyLevel"> Shows which teacherIndex to give in LoadContent based on yearsFailed
        /// in the main DoA class. </param>
        public Teacher(IServiceProvider serviceProvider, Vector2 position, Gauge energyGauge, Gauge knowledgeGauge, Gauge annoyednessGauge, SpriteFont smallFont, int difficultyLevel)
        {

            // LoadContent runs before anything else because Reset, called at the end of this
            // constructor, plays an animation from the lists it fills.
            content = new ContentManager(serviceProvider, "Content");
            LoadContent();

            this.energyGauge = energyGauge;
            this.knowledgeGauge = knowledgeGauge;
            this.annoyednessGauge = annoyednessGauge;

            // 18 on the gauge matches the initial energy of 90 divided by 5.
            energyGauge.FilledPortion = 18;
            annoyednessGauge.FilledPortion = 0;

            // The timer gauge is placed in the top-right corner, one gauge height plus a 10-pixel
            // margin in from the right edge.
            timerGauge = new Gauge(serviceProvider, new Vector2(GameConstants.ScreenWidth - GameConstants.gaugeHeight - 10, 10), Color.LawnGreen, 30, true, false, true);

            string firstLine = "Welcome to the lecture hall! This is where your UVA student will gain more knowledge.";
            string secondLine = "Paying attention in lecture will increase your knowledge, but lower your energy.";
            string thirdLine = "Looking at your phone by pressing \"Space\" will increase your energy.";
            string fourthLine = "If you run out of energy, you'll sleep through the rest of class.";
            string fifthLine = "But if the professor sees you using your phone during class, they will get annoyed.";
            string sixthLine = "If the professor gets too annoyed, you'll be kicked out of class.";
            string seventhLine = "Class will end once the bar on the right is filled, so make sure to balance your time!";
            string eighthLine = "Press \"Space\" to begin.";
            tutorial1TextList = new List<string>()
            {
                firstLine,
                secondLine,
                thirdLine,
                fourthLine,
                fifthLine,
                sixthLine,
                seventhLine,
                eighthLine
            };

            tutorial1Popup = new Popup(serviceProvider, tutorial1TextList, smallFont, false, new Vector2(GameConstants.ScreenWidth / 2 - GameConstants.popupWidth / 2, GameConstants.ScreenHeight / 2 - GameConstants.popupHeight / 2), true);

            string firstLine2 = "Now that it's your second year, your classes have gotten smaller.";
            string secondLine2 = "The professor will be paying more attention to you, so be careful!";
            tutorial2TextList = new List<string>()
            {
                firstLine2,
                secondLine2,
                eighthLine
            };

            tutorial2Popup = new Popup(serviceProvider, tutorial2TextList, smallFont, false, new Vector2(GameConstants.ScreenWidth / 2 - GameConstants.popupWidth / 2, GameConstants.ScreenHeight / 2 - GameConstants.popupHeight / 2), true);

            string firstLine3 = "Now that it's your third year, your classes have gotten smaller.";
            string secondLine3 = "The professor will be paying more attention to you, so be careful!";
            tutorial3TextList = new List<string>()
            {
                firstLine3,
                secondLine3,
                eighthLine
            };

            tutorial3Popup = new Popup(serviceProvider, tutorial3TextList, smallFont, false, new Vector2(GameConstants.ScreenWidth / 2 - GameConstants.popupWidth / 2, GameConstants.ScreenHeight / 2 - GameConstants.popupHeight / 2), true);

            string firstLine4 = "Now that it's your fourth year, your classes have gotten smaller.";
            string secondLine4 = "The professor will be paying more attention to you, so be careful!";
            tutorial4TextList = new List<string>()
            {
                firstLine4,
                secondLine4,
                eighthLine
            };

            tutorial4Popup = new Popup(serviceProvider, tutorial4TextList, smallFont, false, new Vector2(GameConstants.ScreenWidth / 2 - GameConstants.popupWidth / 2, GameConstants.ScreenHeight / 2 - GameConstants.popupHeight / 2), true);

            // This must exist before Reset runs below, because Reset reads tutorials[0..3] to
            // decide which popup to show.
            tutorials = new bool[4];

            defaultPosition = position;
            // The teacher starts off-screen at (-100, 100); Play moves it to defaultPosition when
            // a lecture actually begins.
            Reset(new Vector2(-100, 100), difficultyLevel, false);
        }

        #endregion

        // Methods
        #region Methods

        /// <summary>
        /// Creates animation lists for each teacher of both being back turned and facing class.
        /// </summary>
        public void LoadContent()
        {
            // Bob
            FacingClassAnimation = new List<Animation>()
            {
                new Animation(content.Load<Texture2D>("Assets/CharacterSheets/Bob_16x16"), 0.1f, true, 6, new int[] { 288, 32}, 16, 32)
            };

            BackTurnedAnimation = new List<Animation>()
            {
                new Animation(content.Load<Texture2D>("Assets/CharacterSheets/Bob_16x16"), 0.1f, true, 6, new int[] { 96, 32 }, 16, 32)
            };

            // Alex
            FacingClassAnimation.Add(new Animation(content.Load<Texture2D>("Assets/CharacterSheets/Alex_16x16"), 0.1f, true, 6, new int[] { 288, 32 }, 16, 32));
            BackTurnedAnimation.Add(new Animation(content.Load<Texture2D>("Assets/CharacterSheets/Alex_16x16"), 0.1f, true, 6, new int[] { 96, 32 }, 16, 32));

            // Amelia
            FacingClassAnimation.Add(new Animation(content.Load<Texture2D>("Assets/CharacterSheets/Amelia_16x16"), 0.1f, true, 6, new int[] { 288, 32 }, 16, 32));
            BackTurnedAnimation.Add(new Animation(content.Load<Texture2D>("Assets/CharacterSheets/Amelia_16x16"), 0.1f, true, 6, new int[] { 96, 32 }, 16, 32));

            turnAroundSound = content.Load<SoundEffect>("Assets/Music/Hit damage 1");
        }

        /// <summary>
        /// Resets annoyedness, knowledge, and energy, and difficultyLevel, and switches teacher to a backturned state.
        /// </summary>
        /// <param name="position"> What position the class will reset back to. </param>
        /// <param name="difficultyLevel"> Which teacher to reset to, as well as determining if the tutorial
        /// popup should be shown at the start of the class. </param>
        public void Reset(Vector2 position, int difficultyLevel, bool partyAnimal)
        {
            Position = position;
            energy = 90;
            annoyedness = 0;
            // Resetting always leaves the teacher back-turned, so each lecture starts with the
            // professor facing away.
            sprite.PlayAnimation(BackTurnedAnimation[teacherIndex]);
            // Knowledge carries over from the gauge's current value rather than restarting at
            // zero.
            knowledge = knowledgeGauge.FilledPortion;
            timerGauge.FilledPortion = 30;

            if (visitedCornerYesterday)
            {
                if (partyAnimal)
                {
                    // After a corner visit the previous day, the energy gauge's maximum is reduced
                    // by 4, or only by 2 when partyAnimal is set.
                    energyGauge.ReducedMax = 2;
                }
                else
                {
                    energyGauge.ReducedMax = 4;
                }

            }
            else
            {
                energyGauge.ReducedMax = 0;
            }

            // The gauge shows the energy field divided by 5, capped at its (possibly reduced)
            // maximum.
            energyGauge.FilledPortion = energy / 5;


            this.difficultyLevel = difficultyLevel;

            if (difficultyLevel == 1 && !tutorials[0])
            {
                tutorial1Popup.setToDisplay();
            }
            else if (difficultyLevel == 2 && !tutorials[1])
            {
                tutorial2Popup.setToDisplay();
            }
            else if (difficultyLevel == 3 && !tutorials[2])
            {
                tutorial3Popup.setToDisplay();

            }
            else if (difficultyLevel == 4 && !tutorials[3])
            {
                tutorial4Popup.setToDisplay();
            }
        }

        /// <summary>
        /// Starts the game, which plays music and allows the game to start playing content.
        /// </summary>
        /// <param name="gameTime"> Captures a snapshot of the timing fields in the XNA Framework Game class. </param>
        public void Play(GameTime gameTime, bool partyAnimal)
        {
            if (difficultyLevel == 1 && !tutorials[0])
            {
                // The game stays paused until the player has paged through every line of the
                // popup. A popup that is no longer displayed also counts as finished.
                if (tutorial1Popup.Display && tutorial1Popup.TextListIndex != tutorial1TextList.Count) { return; }
                else
                {
                    tutorial1Popup.Hide();
                    // Marking the tutorial as seen here is what stops it from showing again in
                    // later lectures and lets it be saved.
                    tutorials[0] = true;
                }
            }
            else if (difficultyLevel == 2 && !tutorials[1])
            {
                if (tutorial2Popup.Display && tutorial2Popup.TextListIndex != tutorial2TextList.Count) { return; }
                else
                {
                    tutorial2Popup.Hide();
                    tutorials[1] = true;
                }
            }
            else if (difficultyLevel == 3 && !tutorials[2])
            {
                if (tutorial3Popup.Display && tutorial3Popup.TextListIndex != tutorial3TextList.Count) { return; }
                else
                {
                    tutorial3Popup.Hide();
                    tutorials[2] = true;
                }
            }
            else if (difficultyLevel == 4 && !tutorials[3])
            {
                if (tutorial4Popup.Display && tutorial4Popup.TextListIndex != tutorial4TextList.Count) { return; }
                else
                {
                    tutorial4Popup.Hide();
                    tutorials[3] = true;
                }
            }

            int timeEllapsed = (int)Math.Round(gameTime.TotalGameTime.TotalMilliseconds);
            // A new lecture can only start 700 ms after the previous one ended; this keeps an
            // ended lecture from restarting on the very next frame.
            if (!playing && timeEllapsed - gameEndTime >= 700)
            {
                // Random.Next(3) returns 0 to 2, one index for each of the three teachers loaded
                // in LoadContent.
                teacherIndex = rand.Next(3);

                gameStartTime = timeEllapsed;
                // A lecture always lasts 45 seconds of game time.
                gameEndTime = timeEllapsed + 45000;
                playing = true;
                Reset(defaultPosition, difficultyLevel, partyAnimal);
            }
        }

        /// <summary>
        /// At a stated, uniform rate, the game will increase/decrease the values of energy,
        /// knowledge, and annoyedness, based on the current difficulty and teacher state.
        /// Also, the popups will or will not be displayed based on the school year.
        /// </summary>
        /// <param name="keyboardState"> Used for possibly closing the popups. </param>
        /// <param name="gameTime"> Captures a snapshot of the timing fields in the XNA Framework Game class. </param>
        /// <param name="previousKeyboardState"> Used for possibly closing the popups. </param>
        /// <param name="marathoner"> Gives the Marathoner upgrade for reduced energy loss when not constantly pressing phone. </param>
        /// <param name="gracePeriod"> Gives the Grace Period upgrade, for saving the user by allowing
        /// them to press the phone without increasing annoyedness for a few seconds. </param>
        public void Update(GameTime gameTime, KeyboardState keyboardState, KeyboardState previousKeyboardState, bool marathoner, bool gracePeriod)
        {
            if (difficultyLevel == 1 && !tutorials[0])
            {
                tutorial1Popup.Update(keyboardState, previousKeyboardState);
                // Each TextListIndex value flashes the gauge that the current tutorial line is
                // describing, and the last step turns off the final flash.
                if (tutorial1Popup.TextListIndex == 2)
                {
                    knowledgeGauge.IsFlashing = true;
                }
                else if (tutorial1Popup.TextListIndex == 3)
                {
                    knowledgeGauge.IsFlashing = false;
                    energyGauge.IsFlashing = true;
                }
                else if (tutorial1Popup.TextListIndex == 5)
                {
                    energyGauge.IsFlashing = false;
                    annoyednessGauge.IsFlashing = true;
                }
                else if (tutorial1Popup.TextListIndex == 7)
                {
                    annoyednessGauge.IsFlashing = false;
                    timerGauge.IsFlashing = true;
                }
                else if (tutorial1Popup.TextListIndex == 8)
                {
                    timerGauge.IsFlashing = false;
                }
            }
            else if (difficultyLevel == 2 && !tutorials[1])
            {
                tutorial2Popup.Update(keyboardState, previousKeyboardState);
            }
            else if (difficultyLevel == 3 && !tutorials[2])
            {
                tutorial3Popup.Update(keyboardState, previousKeyboardState);

            }
            else if (difficultyLevel == 4 && !tutorials[3])
            {
                tutorial4Popup.Update(keyboardState, previousKeyboardState);
            }

            if (gameEndTime > 0)
            {
                // When you pass gameEndTime, resets teacher and prepares for a DDR transition.
                if (gameTime.TotalGameTime.TotalMilliseconds > gameEndTime)
                {
                    // This checks the game clock against gameEndTime every frame, so a lecture
                    // that is cut short by energy or annoyedness is still closed again here.
                    playing = false;
                    gameFinished = true;
                    Reset(new Vector2(-100, 100), difficultyLevel, false);
                }
            }

            // Program functions as intended if externally told the game has started through playing bool.
            if (playing)
            {
                // Fields
                float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

                // Pressing space will make you use your phone.
                if (keyboardState.IsKeyDown(Keys.Space))
                {
                    // The phone gives 12 energy per second, which is 2.4 units per second on the
                    // energy gauge.
                    energy += 12 * elapsed;

                    // If teacher is facing class, increase annoyedness under normal circumstances.
                    if (sprite.Animation == FacingClassAnimation[teacherIndex])
                    {
                        // Annoyedness rises by 1 per second of phone use, or 0.5 with gracePeriod,
                        // so it takes about 1 second (or 2) of being seen to end the lecture.
                        annoyedness += elapsed / (gracePeriod ? 2 : 1);
                        // Being caught on the phone restarts the phase timer, so the professor
                        // keeps facing the class for as long as the phone stays in use.
                        time = 0;
                    }
                }

                // Not constantly pressing space drains energy and raises knowledge.
                else
                {
                    // Not using the phone loses 8 energy per second, or 6 with marathoner.
                    // Knowledge rises by 0.2 per second, so the cap of 30 is about 150 seconds
                    // away.
                    energy -= (marathoner ? 6 : 8) * elapsed;
                    annoyedness -= elapsed / 64;
                    knowledge += elapsed / 5;
                }

                // Teacher timer that switches state every PhaseTime in seconds.
                time += elapsed;

                // Each remaining second is worth 2/3 of a gauge unit: 45 seconds gives 30 and 15
                // seconds gives 10.
                timerGauge.FilledPortion = (gameEndTime - (float)gameTime.TotalGameTime.TotalMilliseconds) / 1000 * (2.0f/3.0f);

                if (time > phaseTime)
                {
                    time = 0;

                    turnAroundSound.Play();

                    // If the teacher is facing class, change the animation to back turned.
                    if (sprite.Animation == FacingClassAnimation[teacherIndex])
                    {
                        sprite.PlayAnimation(BackTurnedAnimation[teacherIndex]);
                        // The phase length is a whole number of seconds taken from the table for
                        // the current year.
                        phaseTime = rand.Next(phaseTimeBackTurnedMin[difficultyLevel - 1], phaseTimeBackTurnedMax[difficultyLevel - 1]);
                    }

                    // If the teacher is facing away from the class, change their animation to facing class.
                    else if (sprite.Animation == BackTurnedAnimation[teacherIndex])
                    {
                        sprite.PlayAnimation(FacingClassAnimation[teacherIndex]);
                        phaseTime = rand.Next(phaseTimeFacingClassMin[difficultyLevel - 1], phaseTimeFacingClassMax[difficultyLevel - 1]); ;
                    }

                }

                // If you run out of energy or annoy the teacher too much, you're done.
                if (energy > 100)
                {
                    energy = 100;
                }
                else if (energy < 0)
                {
                    energy = 0;
                    playing = false;
                    gameFinished = true;
                    // Running out of energy ends the lecture right away; Reset refills energy for
                    // the next lecture.
                    Reset(new Vector2(-100, 100), difficultyLevel, false);
                }

                if (annoyedness < 0)
                {
                    annoyedness = 0;
                }
                else if (annoyedness > 1)
                {
                    annoyedness = 1;
                    playing = false;
                    gameFinished = true;
                    Reset(new Vector2(-100, 100), difficultyLevel, false);
                }

                if (knowledge > 30)
                {
                    knowledge = 30;
                }

                // Scaling by 20 maps annoyedness from 0 to 1 onto a gauge from 0 to 20.
                annoyednessGauge.FilledPortion = annoyedness * 20;
                knowledgeGauge.FilledPortion = knowledge;
                energyGauge.FilledPortion = energy / 5;
            }
        }

        /// <summary>
        /// Draws the sprite, knowledgegauge, timergauge, an the tutorial popups based on
        /// which school year the user is in.
        /// </summary>
        /// <param name="gameTime"> Captures a snapshot of the timing fields in the XNA Framework Game class. </param>
        /// <param name="spriteBatch"> Prepares a sprite on the batch for drawing. </param>
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            sprite.Draw(gameTime, spriteBatch, Position, 3, SpriteEffects.None);
            timerGauge.Draw(gameTime, spriteBatch);
            knowledgeGauge.Draw(gameTime, spriteBatch);            
            // All four popups are drawn every frame; whether each one is actually visible is
            // decided by the popup itself.
            tutorial1Popup.Draw(spriteBatch);
            tutorial2Popup.Draw(spriteBatch);
            tutorial3Popup.Draw(spriteBatch);
            tutorial4Popup.Draw(spriteBatch);
        }

        #endregion
    }
}
