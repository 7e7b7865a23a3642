/*
 * Runs a timed grab-and-eat minigame over a shared list of props. Reset picks the difficulty and
 * shows that level's tutorial once. Play is called until the tutorial is dismissed, then sets the
 * food speeds, the points and the pool of foods that can spawn. Update then advances one frame at
 * a time: it spawns foods onto two belt lanes, raises the hand on Space, detects a grab, plays a
 * bite animation and adds the food's points to the hunger gauge. Foods are tracked only by their
 * index in the prop list, and the round ends once time is up and the hand is at rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Cvillian
{
    /// <summary>
    /// FoodGame, when player has landed in Runk and wants to refill their "hunger meter," loads
    /// this class to allow the player to play our version Runk pool
    /// </summary>
    public class FoodGame
    {
        // Game state
        private int difficultyLevel;

        private List<string> tutorial1TextList;
        private List<string> tutorial2TextList;
        private List<string> tutorial3TextList;
        private List<string> tutorial4TextList;

        private Popup tutorial1Popup;
        private Popup tutorial2Popup;
        private Popup tutorial3Popup;
        private Popup tutorial4Popup;

        /// <summary>
        /// Hunger points added per bite, set by Play from the difficulty and upgrades. grossPoints
        /// is assigned only at difficulty 4, which is the only level whose food pool includes gross
        /// foods.
        /// </summary>
        private float goodPoints;
        private float okPoints;
        private float grossPoints;
        /// <summary>
        /// When false, the next gross bite scores zero and sets this flag to true. Play starts it
        /// false only when hasPeptoBismol is set, so that upgrade cancels exactly one gross bite
        /// per round.
        /// </summary>
        private bool firstGrossFoodYet;

        /// <summary>
        /// Prop layout by index: good foods, then ok, then empty, then gross, then the hand at
        /// handIndex and the bite sprite right after it. With the current constants these are 0-9,
        /// 10-19, 20-25, 26-31, 32 and 33.
        /// </summary>
        private List<Prop> props;
        /// <summary>
        /// Indices of foods waiting to be spawned, and indices of foods currently crossing a belt.
        /// </summary>
        private List<int> stationaryFoods;
        private List<int> movingFoods;
        /// <summary>
        /// Index of the food the hand is carrying, or -1 when the hand is empty.
        /// </summary>
        private int grabbedFood;

        private Gauge hungerGauge;
        private Gauge timerGauge;

        /// <summary>
        /// Timestamps, in total game milliseconds, for the bite animation. munchFrame selects one
        /// of the four munchOffsets, which are positions relative to the player.
        /// </summary>
        private int munchStartTime;
        private int lastMunchTime;
        private Vector2[] munchOffsets = new Vector2[] {new Vector2(-80, -100), new Vector2(-5, -100),
            new Vector2(-55, -115), new Vector2(-35, -115)};
        private bool munching;
        private int munchFrame;
        private Song munchingSound;

        private Texture2D conveyorBeltSheet;
        private Animation topConveyorBelt;
        private AnimationPlayer topConveyorBeltPlayer;
        private Animation bottomConveyorBelt;
        private AnimationPlayer bottomConveyorBeltPlayer;

        private int gameStartTime;
        /// <summary>
        /// Spawning happens each time foodFrequency ms have passed since lastFoodTime. ended stays
        /// true after time runs out until the next Reset.
        /// </summary>
        private int lastFoodTime;
        private bool playing;
        private bool ended;
        private Random rand = new Random();

        private int minFoodSpeed;
        private int maxFoodSpeed;
        private int foodFrequency;
        private bool hasFreshman15;
        private bool hasPeptoBismol;

        /// <summary>
        /// Entries 0-3 record whether the tutorial for difficulty 1-4 has been passed. Play sets an
        /// entry once its popup is done, and Reset and Update only show or update a popup whose
        /// entry is still false.
        /// </summary>
        private bool[] tutorials;
        /// <summary>
        /// First index after all the food props, which is 32 with the current constants. The hand
        /// sits at this index and the bite sprite at the next one.
        /// </summary>
        private int handIndex = GameConstants.goodFoodProps + GameConstants.okFoodProps + GameConstants.emptyFoodProps + GameConstants.grossFoodProps;

        /// <summary>
        /// Initializes a minigame instance from the given Props to update and draw.
        /// </summary>
        public FoodGame(IServiceProvider serviceProvider, List<Prop> Props, Gauge hungerGauge, SpriteFont smallFont)
        {
            ContentManager content =
                new ContentManager(serviceProvider, "Content");

            this.conveyorBeltSheet = content.Load<Texture2D>(@"Assets/Minigames/Runk/ConveyorBelt");
            // The two belts share one sprite sheet but have separate animations and players. Draw
            // places them 70 px apart vertically.
            this.topConveyorBelt = new Animation(conveyorBeltSheet, 0.2f, true, 4, new int[2], 539, 66);
            this.topConveyorBeltPlayer = new AnimationPlayer();
            this.topConveyorBeltPlayer.PlayAnimation(topConveyorBelt);
            this.bottomConveyorBelt = new Animation(conveyorBeltSheet, 0.2f, true, 4, new int[2], 539, 66);
            this.bottomConveyorBeltPlayer = new AnimationPlayer();
            this.bottomConveyorBeltPlayer.PlayAnimation(bottomConveyorBelt);

            string tutorial1Text1 = "Welcome to Runk! This is where you'll restore your UVA student's hunger.";
            string tutorial1Text2 = "You'll grab food off the conveyor belt by pressing \"Space\".";
            string tutorial1Text3 = "Fruits and vegetables will refill your hunger meter much faster,";
            string tutorial1Text4 = "while desserts will only refill a little bit.";
            string tutorial1Text5 = "You have limited time to eat, and it will take time to eat each food,";
            string tutorial1Text6 = "so be sure to grab the best ones!";
            string startText = "Press \"Space\" to begin.";
            this.tutorial1TextList = new List<string> { tutorial1Text1, tutorial1Text2, tutorial1Text3, tutorial1Text4,
                tutorial1Text5, tutorial1Text6, startText};
            this.tutorial1Popup = new Popup(serviceProvider, tutorial1TextList, smallFont, false,
                new Vector2(GameConstants.ScreenWidth / 2 - GameConstants.popupWidth / 2, GameConstants.ScreenHeight / 2 - GameConstants.popupHeight / 2 - 80),
                false, new Microsoft.Xna.Framework.Color());

            string tutorial2Text1 = "Since it's your second year, things have changed at Runk.";
            string tutorial2Text2 = "This time, watch out for empty plates and dishes!";
            string tutorial2Text3 = "They'll still waste your time, but you won't refill any hunger from them.";
            this.tutorial2TextList = new List<string> { tutorial2Text1, tutorial2Text2, tutorial2Text3, startText };
            this.tutorial2Popup = new Popup(serviceProvider, tutorial2TextList, smallFont, false,
                new Vector2(GameConstants.ScreenWidth / 2 - GameConstants.popupWidth / 2, GameConstants.ScreenHeight / 2 - GameConstants.popupHeight / 2 - 80),
                true, new Microsoft.Xna.Framework.Color());

            string tutorial3Text1 = "Now that it's your third year, things are chaotic in Runk.";
            string tutorial3Text2 = "Your reflexes will have to be sharper to grab the healthy foods!";
            this.tutorial3TextList = new List<string> { tutorial3Text1, tutorial3Text2, startText };
            this.tutorial3Popup = new Popup(serviceProvider, tutorial3TextList, smallFont, false,
                new Vector2(GameConstants.ScreenWidth / 2 - GameConstants.popupWidth / 2, GameConstants.ScreenHeight / 2 - GameConstants.popupHeight / 2 - 80),
                true, new Microsoft.Xna.Framework.Color());

            string tutorial4Text1 = "In your fourth year, things have gone downhill at Runk...";
            string tutorial4Text2 = "Beware of the gross purple and green foods, they'll make you sick and drain your hunger!";
            this.tutorial4TextList = new List<string> { tutorial4Text1, tutorial4Text2, startText };
            this.tutorial4Popup = new Popup(serviceProvider, tutorial4TextList, smallFont, false,
                new Vector2(GameConstants.ScreenWidth / 2 - GameConstants.popupWidth / 2, GameConstants.ScreenHeight / 2 - GameConstants.popupHeight / 2 - 80),
                true, new Microsoft.Xna.Framework.Color());

            // All false at construction. The Tutorials property lets a caller read or replace this
            // array.
            this.tutorials = new bool[4];

            this.timerGauge = new Gauge(serviceProvider, new Vector2(GameConstants.ScreenWidth - GameConstants.gaugeHeight - 10, 10), Microsoft.Xna.Framework.Color.LawnGreen, 30, true, false, true);

            this.hungerGauge = hungerGauge;
            this.props = Props;

            this.hasPeptoBismol = false;
            this.hasFreshman15 = false;
            this.playing = false;
            this.munchingSound = content.Load<Song>(@"Assets/Music/Munchin");
        }

        // Returns the tutorial parameter
        public bool[] Tutorials
        {
            get { return this.tutorials; }
            set { this.tutorials = value; }
        }

        /// <summary>
        /// Play function, begins the game as long as the conditions are satisfied
        /// </summary>
        public void Play(GameTime gameTime, bool freshman15, bool peptoBismol)
        {
            // Repeat calls during a running round return here, so the round's start time and food
            // pools are not rebuilt.
            if (this.playing)
            {
                return;
            }

            this.hasFreshman15 = freshman15;
            this.hasPeptoBismol = peptoBismol;

            // The round waits for the current level's unseen tutorial. While that popup is shown
            // and its index has not reached its text count, Play returns without starting.
            // Otherwise the popup is hidden and its flag is set, so it is not shown again.
            if (this.difficultyLevel == 1 && !this.tutorials[0])
            {
                if (this.tutorial1Popup.Display && this.tutorial1Popup.TextListIndex != this.tutorial1TextList.Count)
                {
                    return;
                } else
                {
                    this.tutorial1Popup.Hide();
                    this.tutorials[0] = true;
                }
            } else if (this.difficultyLevel == 2 && !this.tutorials[1])
            {
                if (this.tutorial2Popup.Display && this.tutorial2Popup.TextListIndex != this.tutorial2TextList.Count)
                {
                    return;
                }
                else
                {
                    this.tutorial2Popup.Hide();
                    this.tutorials[1] = true;
                }
            } else if (this.difficultyLevel == 3 && !this.tutorials[2])
            {
                if (this.tutorial3Popup.Display && this.tutorial3Popup.TextListIndex != this.tutorial3TextList.Count)
                {
                    return;
                } else
                {
                    this.tutorial3Popup.Hide();
                    this.tutorials[2] = true;
                }
            } else if (this.difficultyLevel == 4 && !this.tutorials[3])
            {
                if (this.tutorial4Popup.Display && this.tutorial4Popup.TextListIndex != this.tutorial4TextList.Count)
                {
                    return;
                } else
                {
                    this.tutorial4Popup.Hide();
                    this.tutorials[3] = true;
                }
            }

            // This is total game time, not time since the round began. Elapsed round time is this
            // value minus gameStartTime.
            int millisecondsSinceGameStart = (int)Math.Round(gameTime.TotalGameTime.TotalMilliseconds);

            if (this.difficultyLevel == 4)
            {
                this.grossPoints = -1.5f;
            }

            // Levels 3 and 4 speed foods up by about a third and lower the good-food points. With
            // min 2 and max 6, the casts give 2 and 7 (6 x 1.33 = 7.98 truncates to 7).
            // hasFreshman15 doubles good points in both branches: 1.0 becomes 2.0 here, and 1.5
            // becomes 3.0 below.
            if (this.difficultyLevel >= 3)
            {
                this.minFoodSpeed = (int)(GameConstants.minFoodSpeed * 1.33);
                this.maxFoodSpeed = (int)(GameConstants.maxFoodSpeed * 1.33);

                this.goodPoints = 1.0f;
                if (this.hasFreshman15)
                {
                    this.goodPoints = 2.0f;
                }
                this.okPoints = 0.5f;
            } else
            {
                this.minFoodSpeed = GameConstants.minFoodSpeed;
                this.maxFoodSpeed = GameConstants.maxFoodSpeed;

                this.goodPoints = 1.5f;
                if (this.hasFreshman15)
                {
                    this.goodPoints = 3.0f;
                }
                this.okPoints = 0.5f;
            }

            this.foodFrequency = GameConstants.foodFrequency;
            // Pool size grows with the level: 20 foods at level 1, 26 at levels 2 and 3, and 32 at
            // level 4. Because indices start at 0, each level adds the next category in the prop
            // layout.
            int numFoods = GameConstants.goodFoodProps + GameConstants.okFoodProps;
            if (this.difficultyLevel >= 2)
            {
                numFoods += GameConstants.emptyFoodProps;
            }
            if (this.difficultyLevel == 4)
            {
                numFoods += GameConstants.grossFoodProps;
                if (this.hasPeptoBismol)
                {
                    this.firstGrossFoodYet = false;
                } else
                {
                    this.firstGrossFoodYet = true;
                }
            }

            this.stationaryFoods = new List<int>();
            for (int i = 0; i < numFoods; i++)
            {
                this.stationaryFoods.Add(i);
            }
            this.movingFoods = new List<int>();

            this.gameStartTime = millisecondsSinceGameStart;
            // Backdating by one foodFrequency makes the first food spawn on the round's first
            // Update.
            this.lastFoodTime = millisecondsSinceGameStart - this.foodFrequency;
            this.playing = true;
            this.grabbedFood = -1;
        }

        /// <summary>
        /// Prepares a round at the given level. It refills the timer gauge to 30 and shows the
        /// level's tutorial if its flag is false. If a round is still running, it also clears the
        /// belts and any bite in progress. Play must then be called to start the round.
        /// </summary>
        public void Reset(int difficultyLevel)
        {
            this.difficultyLevel = difficultyLevel;
            this.ended = false;
            this.timerGauge.FilledPortion = 30;
            if (this.difficultyLevel == 1 && !this.tutorials[0])
                this.tutorial1Popup.setToDisplay();
            if (this.difficultyLevel == 2 && !this.tutorials[1])
                this.tutorial2Popup.setToDisplay();
            else if (this.difficultyLevel == 3 && !this.tutorials[2])
                this.tutorial3Popup.setToDisplay();
            else if (this.difficultyLevel == 4 && !this.tutorials[3])
                this.tutorial4Popup.setToDisplay();
            // Moving foods are parked offscreen and stopped, and a bite under way is dropped, so a
            // replay does not start with leftover food on the belts or a bite nobody took.
            if (this.playing)
            {
                for (int i = 0; i < this.movingFoods.Count; i++)
                {
                    int index = this.movingFoods.ElementAt(i);
                    Prop prop = this.props.ElementAt(index);

                    prop.Position = new Vector2(-100, -100);
                    prop.Velocity = new Vector2(0, 0);
                }
                // Stopping the hand lets Update snap it back to the player. The bite sprite is
                // parked offscreen.
                this.props.ElementAt(this.handIndex).Velocity = new Vector2(0, 0);
                this.props.ElementAt(this.handIndex + 1).Position = new Vector2(-100, -100);
                this.munching = false;
                this.movingFoods.Clear();
                this.playing = false;
            }
        }

        /// <summary>
        /// Returns true if MiniGame has ended, false otherwise
        /// </summary>
        public bool Update(GameTime gameTime, KeyboardState keyboardState, KeyboardState previousKeyboardState, Vector2 playerPosition)
        {
            int millisecondsSinceGameStart = (int)Math.Round(gameTime.TotalGameTime.TotalMilliseconds);
            
            if (this.difficultyLevel == 1 && !this.tutorials[0])
            {
                this.tutorial1Popup.Update(keyboardState, previousKeyboardState);
                // During the level 1 tutorial, the timer gauge starts flashing when the popup
                // index reaches 5 and stops when it reaches 6.
                if (tutorial1Popup.TextListIndex == 5)
                {
                    this.timerGauge.IsFlashing = true;
                }else if (tutorial1Popup.TextListIndex == 6)
                {
                    this.timerGauge.IsFlashing = false;
                }
            } else if (this.difficultyLevel == 2 && !this.tutorials[1])
            {
                this.tutorial2Popup.Update(keyboardState, previousKeyboardState);
            } else if (this.difficultyLevel == 3 && !this.tutorials[2])
            {
                this.tutorial3Popup.Update(keyboardState, previousKeyboardState);
            } else if (this.difficultyLevel == 4 && !this.tutorials[3])
            {
                this.tutorial4Popup.Update(keyboardState, previousKeyboardState);
            } 

            if (this.playing)
            {
                Prop hand = this.props.ElementAt(this.handIndex);
                // Whole seconds left out of 30. For example, at 12,500 ms elapsed, integer
                // division gives 12 and the gauge shows 18.
                this.timerGauge.FilledPortion = 30 - (millisecondsSinceGameStart - this.gameStartTime) / 1000;
                
                // The round ends only when time is up and the hand is at rest, so any raise, grab
                // or bite in progress finishes first. During a bite the hand keeps a nonzero
                // velocity until scoring sets it to zero. The rest of this frame still runs, and
                // setting playing to false stops the next frame.
                if (hand.Velocity.Y == 0 && millisecondsSinceGameStart - gameStartTime >= GameConstants.foodgameDuration)
                {
                    for (int i = 0; i < this.movingFoods.Count; i++)
                    {
                        int index = this.movingFoods.ElementAt(i);
                        Prop prop = this.props.ElementAt(index);

                        prop.Position = new Vector2(-100, -100);
                        prop.Velocity = new Vector2(0, 0);
                    }
                    this.movingFoods.Clear();
                    this.playing = false;
                    this.ended = true;
                } 

                // Grab check, run only while the hand is empty. It tests every food index in this
                // level's range, and the loop breaks at the first hit. When several foods overlap
                // the hand, the lowest index wins, so good foods come before ok ones.
                if (this.grabbedFood == -1)
                {
                    int numFoods = GameConstants.okFoodProps + GameConstants.goodFoodProps;
                    if (this.difficultyLevel >= 2)
                    {
                        numFoods += GameConstants.emptyFoodProps;
                    }
                    if (this.difficultyLevel == 4)
                    {
                        numFoods += GameConstants.grossFoodProps;
                    }

                    for (int i = 0; i < numFoods; i++)
                    {
                        Prop prop = this.props.ElementAt(i);

                        float scale;
                        if (i < GameConstants.goodFoodProps)
                        {
                            scale = GameConstants.goodScale;
                        } else
                        {
                            scale = GameConstants.badScale;
                        }

                        // Hit boxes are the sprite sizes shrunk by padding on every side. A good
                        // food (scale 1.5) is 48 - 20 = 28 px square, other foods are 64 - 20 = 44
                        // px, and the hand is 20 by 35 px.
                        Rectangle foodHitBox = new Rectangle(
                            (int)prop.Position.X + GameConstants.foodPadding, 
                            (int)prop.Position.Y + GameConstants.foodPadding, 
                            (int)(32 * scale) - 2 * GameConstants.foodPadding, 
                            (int)(32 * scale) - 2 * GameConstants.foodPadding);
                        Rectangle handHitBox = new Rectangle(
                            (int)hand.Position.X + GameConstants.handPadding, 
                            (int)hand.Position.Y + GameConstants.handPadding, 
                            (int)(30 * GameConstants.handScale) - 2 * GameConstants.handPadding, 
                            (int)(45 * GameConstants.handScale) - 2 * GameConstants.handPadding);

                        if (foodHitBox.Intersects(handHitBox))
                        {
                            // Hand and food then fall together at the same speed. The food leaves
                            // movingFoods, so the right-edge check no longer recycles it.
                            hand.Velocity = new Vector2(0, 0.3f);
                            prop.Velocity = new Vector2(0, 0.3f);
                            this.grabbedFood = i;
                            this.movingFoods.Remove(i);
                            break;
                        }

                    }

                }

                if (this.grabbedFood != -1)
                {
                    Prop foodProp = this.props.ElementAt(this.grabbedFood);
                    // The bite starts once the carried food falls to 80 px above the bottom edge,
                    // which is Y 280 at a screen height of 360.
                    if (foodProp.Position.Y >= GameConstants.ScreenHeight - 80)
                    {
                        this.munching = true;
                        this.munchFrame = 0;
                        this.munchStartTime = millisecondsSinceGameStart;
                        // Backdated by munchFrequency plus one, so the bite branch below places
                        // the first bite frame on this same frame.
                        this.lastMunchTime = this.munchStartTime - GameConstants.munchFrequency - 1;
                        MediaPlayer.Play(munchingSound);

                        // The hand is parked below the screen with a small nonzero velocity. That
                        // blocks both the snap back to the player and a Space launch until scoring
                        // sets the velocity to zero. The stop check for a returning hand also
                        // skips it while grabbedFood is set.
                        hand.Position = new Vector2(-100, GameConstants.ScreenHeight + 100);
                        hand.Velocity = new Vector2(0, 0.1f);
                        foodProp.Velocity = new Vector2(0, 0);
                        foodProp.Position = new Vector2(-100, -100);
                    }
                }

                if (this.munching)
                {
                    // For munchDuration (2000 ms), the bite sprite moves to the next of four
                    // offsets every munchFrequency (100 ms). That gives about 20 frames, wrapping
                    // from frame 3 back to 0.
                    if (millisecondsSinceGameStart - this.munchStartTime < GameConstants.munchDuration)
                    {
                        if (millisecondsSinceGameStart - this.lastMunchTime >= GameConstants.munchFrequency)
                        {
                            Prop munchProp = this.props.ElementAt(this.handIndex + 1);
                            munchProp.Position = new Vector2(playerPosition.X + (int)munchOffsets[this.munchFrame].X,
                                playerPosition.Y + (int)munchOffsets[this.munchFrame].Y);

                            this.lastMunchTime = millisecondsSinceGameStart;
                            this.munchFrame++;
                            if (this.munchFrame > 3)
                            {
                                this.munchFrame = 0;
                            }
                        }
                    } else
                    {
                        // Points depend on the index range. At level 4, indices from 26 up are
                        // gross foods. From level 2, indices 20 and up are empty dishes worth 0.
                        // Indices 10-19 are ok foods, and 0-9 are good foods.
                        float pointsFromBite;
                        if (this.difficultyLevel == 4 && this.grabbedFood >= GameConstants.goodFoodProps + GameConstants.okFoodProps + GameConstants.emptyFoodProps)
                        {
                            if (this.firstGrossFoodYet == true)
                            {
                                // For example, at level 4 without hasPeptoBismol, each gross bite
                                // adds -1.5 to the hunger gauge.
                                pointsFromBite = this.grossPoints;
                            } else
                            {
                                pointsFromBite = 0;
                                this.firstGrossFoodYet = true;
                            }
                        }
                        else if (this.difficultyLevel >= 2 && this.grabbedFood >= GameConstants.goodFoodProps + GameConstants.okFoodProps)
                        {
                            pointsFromBite = 0;
                        } else if (this.grabbedFood >= GameConstants.goodFoodProps)
                        {
                            pointsFromBite = this.okPoints;

                        } else
                        {
                            
                            pointsFromBite = this.goodPoints;
                        }

                        this.hungerGauge.FilledPortion = this.hungerGauge.FilledPortion + pointsFromBite;

                        // The eaten food goes back to the spawn pool. Setting the hand's velocity
                        // to zero lets the checks below snap it back to the player.
                        this.stationaryFoods.Add(this.grabbedFood);
                        this.grabbedFood = -1;
                        hand.Velocity = new Vector2(0, 0);
                        this.munching = false;
                        MediaPlayer.Stop();
                        
                        Prop munchProp = this.props.ElementAt(this.handIndex + 1);
                        munchProp.Position = new Vector2(-100, -100);
                    }
                }

                // Space launches a resting hand upward, but only after the round's first 500 ms,
                // so a key still held from starting the round does not fire it. The key state is
                // not edge-triggered, so holding Space relaunches the hand each time it comes to
                // rest.
                if (hand.Velocity.Y == 0 && keyboardState.IsKeyDown(Keys.Space) && millisecondsSinceGameStart - gameStartTime > 500)
                {
                    hand.Velocity = new Vector2(0, -0.5f);
                }

                // At the top (Y -40) the hand turns back down at 0.25, slower than its 0.5 rise.
                if (hand.Position.Y <= -40)
                {
                    hand.Velocity = new Vector2(0, 0.25f);
                }

                // An empty returning hand stops once it passes 100 px above the player. A resting
                // hand is then pinned 15 px right of and 100 px above the player on every frame,
                // so it follows the player.
                if (hand.Position.Y > playerPosition.Y - 100 && this.grabbedFood == -1)
                {
                    hand.Velocity = new Vector2(0, 0);
                }

                if (hand.Velocity.Y == 0)
                {
                    hand.Position = new Vector2(playerPosition.X + 15, playerPosition.Y - 100);
                }

                // Spawns at most one food every foodFrequency (800 ms). lastFoodTime advances even
                // when the pool is empty, so the next attempt waits a full interval.
                if (millisecondsSinceGameStart - this.lastFoodTime >= this.foodFrequency)
                {
                    if (this.stationaryFoods.Count != 0)
                    {
                        int index = this.rand.Next(this.stationaryFoods.Count);
                        int value = this.stationaryFoods.ElementAt(index);

                        int yPosition;
                        float speed;

                        // The inclination chooses the lane and the speed band. The base roll
                        // Next(100) > 50 is true for 49 of 100 values. From level 3 the roll is
                        // adjusted by category: good foods are forced true for 74 of 100 values,
                        // empty and gross foods are forced false for 74, and ok foods are forced
                        // false for 66. Otherwise the base roll stands.
                        bool isGoodFoodInclination = false;
                        if (this.rand.Next(100) > 50)
                        {
                            isGoodFoodInclination = true;
                        }

                        if (this.difficultyLevel >= 3 && value < GameConstants.goodFoodProps)
                        {
                            if (this.rand.Next(100) > 25)
                            {
                                isGoodFoodInclination = true;
                            }
                        }
                        else if (this.difficultyLevel >= 3 && value >= GameConstants.goodFoodProps + GameConstants.okFoodProps)
                        {
                            if (this.rand.Next(100) > 25)
                            {
                                isGoodFoodInclination = false;
                            }
                        }
                        else if (this.difficultyLevel >= 3 && value >= GameConstants.goodFoodProps)
                        {
                            if (this.rand.Next(100) > 33)
                            {
                                isGoodFoodInclination = false;
                            }
                        }

                        // True puts the food on the upper lane, with Y from 70 - 66 = 4 up to 21
                        // (the bound 70 - 48 = 22 is exclusive). Its speed comes from the upper
                        // two thirds of the range. For example, at level 1 the range is 4 and a
                        // third is 1, so Next(3) + 1 + 2 gives 3 to 5.
                        if (isGoodFoodInclination)
                        {
                            int minY = GameConstants.conveyorBeltStartY - 66;
                            int maxY = GameConstants.conveyorBeltStartY - (int)(GameConstants.goodScale * 32);

                            yPosition = this.rand.Next(maxY - minY) + minY;

                            speed = this.rand.Next(this.maxFoodSpeed - this.minFoodSpeed - (this.maxFoodSpeed - this.minFoodSpeed) / 3) + (this.maxFoodSpeed - this.minFoodSpeed) / 3 + this.minFoodSpeed;
                        } else
                        {
                            // The lower lane uses Y from 70 to 79 (70 + 74 - 64 = 80 is exclusive)
                            // and the lower speed band. At level 1, Next(3) + 2 gives 2 to 4. At
                            // levels 3 and 4 the range is 5, giving 2 to 5 here and 3 to 6 on the
                            // upper lane.
                            int minY = GameConstants.conveyorBeltStartY;
                            int maxY = GameConstants.conveyorBeltStartY + 74 - (int)(GameConstants.badScale * 32);

                            yPosition = this.rand.Next(maxY - minY) + minY;

                            speed = this.rand.Next(this.maxFoodSpeed - this.minFoodSpeed - (this.maxFoodSpeed - this.minFoodSpeed) / 3) + this.minFoodSpeed;
                        }

                       

                        this.stationaryFoods.RemoveAt(index);
                        this.movingFoods.Add(value);
                        // Foods enter at the left edge (X 0) and move right with a horizontal
                        // velocity of speed / 15.
                        this.props.ElementAt(value).Position = new Vector2(0, yPosition);
                        this.props.ElementAt(value).Velocity = new Vector2(speed / 15, 0);
                    }

                    this.lastFoodTime = millisecondsSinceGameStart;
                }

                // Foods past the right edge are parked offscreen, stopped and returned to the
                // spawn pool.
                for (int i = 0; i < this.movingFoods.Count; i++)
                {
                    int index = this.movingFoods[i];
                    if (this.props.ElementAt(index).Position.X >= GameConstants.ScreenWidth)
                    {
                        this.props.ElementAt(index).Position = new Vector2(-100, -100);
                        this.props.ElementAt(index).Velocity = new Vector2(0, 0);
                        this.movingFoods.RemoveAt(i);
                        this.stationaryFoods.Add(index);
                    }
                }

                // Props are updated only while a round is running, and only after all the velocity
                // changes above.
                foreach (Prop prop in this.props)
                {
                    prop.Update(gameTime);
                }
            }
            // True from the frame when time runs out until Reset clears it.
            return this.ended;
        }

        /// <summary>
        /// Draw function, draws the necessary items on screen every update
        /// </summary>
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // Once the round has ended, the belts and the timer are hidden, but the props are
            // still drawn.
            if (!this.ended)
            {
                this.topConveyorBeltPlayer.Draw(gameTime, spriteBatch, new Vector2(GameConstants.conveyorBeltStartX, GameConstants.conveyorBeltStartY), 1.0f, SpriteEffects.None);
                this.bottomConveyorBeltPlayer.Draw(gameTime, spriteBatch, new Vector2(GameConstants.conveyorBeltStartX, GameConstants.conveyorBeltStartY + 70), 1.0f, SpriteEffects.None);
            }
            foreach (Prop prop in this.props)
            {
                prop.Draw(gameTime, spriteBatch);
            }
            if (!this.ended)
            {
                this.timerGauge.Draw(gameTime, spriteBatch);
            }
            // Draw is called on all four popups, whatever the level.
            this.tutorial1Popup.Draw(spriteBatch);
            this.tutorial2Popup.Draw(spriteBatch);
            this.tutorial3Popup.Draw(spriteBatch);
            this.tutorial4Popup.Draw(spriteBatch);
        }
    }
}
