/*
 * Runs a rhythm minigame in which arrow props rise from below the screen toward a fixed row of
 * four top arrows in time with a song, and each key press is graded by how far the nearest arrow
 * in that lane is from the row. The caller owns two lists passed by ref, an idle pool
 * (stationaryArrows) and the rising arrows (movingArrows), and arrows move between them as they
 * are spawned, hit or missed. Update runs every frame: it drives the tutorial popup, spawns arrows
 * from the song's beat-change and double-arrow tables, reads keys through GetInput and
 * ProcessInput, and after Stop drains the score into the happiness gauge while a sound plays. Play
 * starts the song only once the tutorial is hidden, and Reset or SetRandomSong prepare a fresh
 * run.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using System;
using System.Collections.Generic;

namespace Cvillian
{
    public class DDR
    {
        #region Fields

        // Core / admin
        private bool debugMode;
        /// <summary>
        /// Set by Stop and cleared by Reset; while it is true, the timing word and streak are
        /// hidden and Draw starts the corner fade.
        /// </summary>
        private bool gameOver;
        private Location corner;
        private int year;
        /// <summary>
        /// perfectionish widens the Perfect window in Play; dancingMachine turns on the 10% streak
        /// bonus in UpdateScoreSystems.
        /// </summary>
        private bool perfectionish;
        private bool dancingMachine;
        private System.Random rand = new System.Random();
        // Timing
        private int songStartTime;
        /// <summary>
        /// Song length in milliseconds; playing past it calls Stop, and the timer gauge shows the
        /// share of it still to play.
        /// </summary>
        private int songDuration;
        /// <summary>
        /// Milliseconds since songStartTime, recomputed from total game time on each playing frame
        /// rather than summed, so it does not drift.
        /// </summary>
        private int millisecsPlayed;
        private Song songMedia;
        private bool songPlaying;
        /// <summary>
        /// Last fourth-note index that was considered for spawning; a note acts only once because
        /// spawning needs currFourthNote to be greater than this.
        /// </summary>
        private int currBeat;
        private float arrowSpeed;
        /// <summary>
        /// Time an arrow takes to rise from the bottom edge to the top-arrow row; spawning runs
        /// this far ahead of the music.
        /// </summary>
        private float millisecsToTop;
        /// <summary>
        /// Current beat-change entry, "start value" split on spaces, where start is a fourth-note
        /// index and value is "quarter" or "half".
        /// </summary>
        private string currBeatChange;
        /// <summary>
        /// Current double-arrow entry, "start dir1 dir2"; an empty string means the song has no
        /// double arrows.
        /// </summary>
        private string currDoubleArrow;
        // Scoring
        private Gauge timerGauge;
        /// <summary>
        /// Half-width, in pixels of Y, of the Perfect band around the top row; Play sets it to 6
        /// when perfectionish and to 4 otherwise.
        /// </summary>
        private int perfectWindow = 4;
        /// <summary>
        /// Great and Good bands, each wider than Perfect; an arrow further than goodWindow from the
        /// row scores Boo.
        /// </summary>
        private static int greatWindow = 10;
        private static int goodWindow = 20;
        /// <summary>
        /// How long, in milliseconds, a timing word stays on screen before Update clears it.
        /// </summary>
        private static int scoreDurationInMillisecs = 300;
        private string timingScore = "";
        // Intro
        private bool shownTutorial;
        private Popup ddrTutorial;
        /// <summary>
        /// How long the flash image and the row highlight last after a key is released or a hit
        /// lands.
        /// </summary>
        private static int flashDurationInMillisecs = 150;
        private double arrowHighlightStartTime;
        private double arrowLeftFlashStartTime;
        private double arrowDownFlashStartTime;
        private double arrowRightFlashStartTime;
        private double arrowUpFlashStartTime;
        /// <summary>
        /// Sprite-sheet cells for the highlighted top arrows, one per direction; they are swapped
        /// onto the top-arrow props for a short time after a hit.
        /// </summary>
        private static Rectangle topHighlightLeftArrowSourceRect = new Rectangle( 0, 0, 196, 196 );
        private static Rectangle topHighlightDownArrowSourceRect = new Rectangle( 0, 190, 196, 196 );
        private static Rectangle topHighlightUpArrowSourceRect = new Rectangle( 0, 380, 196, 196 );
        private static Rectangle topHighlightRightArrowSourceRect = new Rectangle( 0, 580, 196, 196 );
        // Drawing
        private Prop topLeftArrow;
        private Prop topDownArrow;
        private Prop topUpArrow;
        private Prop topRightArrow;
        private Texture2D arrowFlashSheet;
        private SpriteFont ddrFont;
        private SpriteFont generalFont;
        private SpriteFont generalFontSmall;
        /// <summary>
        /// Measured once so Draw can centre the streak number and the word "combo" together as one
        /// line.
        /// </summary>
        private float comboWordWidth;
        // Loading content
        private ContentManager content;
        private SoundEffect buttonPress;
        private SoundEffectInstance buttonPressInstance;
        private SoundEffect gaugeFilling;
        private SoundEffectInstance gaugeFillingInstance;
        /// <summary>
        /// sfxStarted marks that the end-of-game filling sound has started; sfxFinished latches
        /// once it stops, so the sound does not start again before Reset.
        /// </summary>
        private bool sfxStarted;
        private bool sfxFinished;
        /// <summary>
        /// Per-second rates set by Stop, so the score drains to zero and happiness fills by its
        /// share over the length of the filling sound.
        /// </summary>
        private float scoreDecreaseSpeed;
        private float happinessIncreaseSpeed;
        // Input
        private bool isLeftDown;
        /// <summary>
        /// Key-held flags from the previous GetInput call, with isLeftDown above; a lane is scored
        /// only on the frame its key goes from up to down, so holding a key hits at most one arrow.
        /// </summary>
        private bool isDownDown;
        private bool isUpDown;
        private bool isRightDown;
        /// <summary>
        /// Rotations that tell the arrow props' directions apart; double arrows are found by
        /// matching a stationary arrow's Rotation against these, with down being 0.
        /// </summary>
        private float leftArrowRotation = (float)Math.PI / 2f;
        private float downArrowRotation;
        private float upArrowRotation = (float)Math.PI;
        private float rightArrowRotation = -(float)Math.PI / 2f;
        // DDR current values
        private DDRSong ddrSong;
        /// <summary>
        /// Game time at which timingScore was last set, used to clear the word after
        /// scoreDurationInMillisecs.
        /// </summary>
        private double scoreStartTime;
        /// <summary>
        /// Consecutive Great-or-better hits; it is drawn from 4 upward and feeds the dancingMachine
        /// bonus.
        /// </summary>
        private int streak;
        private float currScore;
        private Gauge danceGauge;
        private Gauge happinessGauge;

        #endregion
        #region Properties

        public bool GameOver
        {
            get => gameOver;
        }

        public DDRSong DdrSong
        {
            get => ddrSong;
        }
        public bool ShownTutorial
        {
            get => shownTutorial;
            set => shownTutorial = value;
        }
        public Popup DDRTutorial
        {
            get => ddrTutorial;
        }

        #endregion
        #region Constructors

        /// <summary>
        /// Loads the song, sounds, fonts and flash sheet through a ContentManager rooted at
        /// "Content", and builds the tutorial popup. The song's BeatChanges must hold at least one
        /// entry, because the first one is read here. Arrow speed and travel time come from the
        /// song's FourthNoteInterval, here and again in Reset.
        /// </summary>
        public DDR ( IServiceProvider serviceProvider, Location corner, DDRSong ddrSong, Gauge danceGauge, Gauge happinessGauge, ref Prop topLeftArrow, ref Prop topDownArrow, ref Prop topUpArrow, ref Prop topRightArrow, bool debugMode = false )
        {
            // Load content
            content = new ContentManager( serviceProvider, "Content" );
            
            // Core / admin
            this.debugMode = debugMode;
            this.corner = corner;
            // Calculate song properties

            songMedia = content.Load<Song>( ddrSong.SongFilePath );
            this.ddrSong = ddrSong;
            this.danceGauge = danceGauge;
            this.happinessGauge = happinessGauge;
            
            millisecsPlayed = 0;
            // The song length bounds both spawning and the end-of-song check in Update.
            songDuration = (int)(songMedia.Duration.TotalMilliseconds);
            currBeatChange = ddrSong.BeatChanges[0];
            if ( ddrSong.DoubleArrows.Count > 0 )
                currDoubleArrow = ddrSong.DoubleArrows[0];
            else
                currDoubleArrow = "";
            // Timer gauge
            timerGauge = new Gauge( serviceProvider, new Vector2( GameConstants.ScreenWidth - GameConstants.gaugeHeight - 10, 10 ), Color.LawnGreen, 30f, true, false, true );
            buttonPress = content.Load<SoundEffect>( "Assets/Music/ddrButton" );
            buttonPressInstance = buttonPress.CreateInstance();
            buttonPressInstance.Volume = 0.85f;
            buttonPressInstance.Pitch = 0.8f;
            gaugeFilling = content.Load<SoundEffect>( "Assets/Music/gauge_filling" );
            gaugeFillingInstance = gaugeFilling.CreateInstance();

            // A negative Y velocity makes arrows rise one arrowDimension per fourth-note interval;
            // millisecsToTop then divides the distance from the bottom edge to the top row by that
            // speed.
            arrowSpeed = -1 * GameConstants.arrowDimension / ddrSong.FourthNoteInterval;
            millisecsToTop = ( GameConstants.ScreenHeight - GameConstants.topArrowStartY ) / ( -1f * arrowSpeed );
            this.topLeftArrow = topLeftArrow;
            this.topDownArrow = topDownArrow;
            this.topUpArrow = topUpArrow;
            this.topRightArrow = topRightArrow;

            arrowFlashSheet = content.Load<Texture2D>( "Assets/Minigames/Corner/DDRArrowsFlash" );
            ddrFont = content.Load<SpriteFont>( "Assets/Fonts/DDRTimingScore" );
            generalFont = content.Load<SpriteFont>( "Assets/Fonts/General" );
            generalFontSmall = content.Load<SpriteFont>( "Assets/Fonts/GeneralSmall" );
            comboWordWidth = ddrFont.MeasureString( "combo" ).X;

            string welcome = "Welcome to the Corner! Here you can dance and restore happiness.";
            string howToPlay1 = "This minigame is played by listening to the music and matching the beat.";
            string howToPlay2 = "This minigame is played by listening to the music and matching the beat.";
            string howToPlay3 = "Use WASD or the arrow keys to hit the moving arrows once they line up at the top.";
            string howToPlay4 = "The closer you are to the beat, the higher your score will be.";
            string dGaugeDescrip = "The dance gauge above shows how well you are doing.";
            string dGaugeDescrip2 = "If you miss enough beats, the gauge will empty and you'll be kicked out.";
            string dGaugeDescrip3 = "But don't worry, you'll still get happiness for the points you earned.";
            string cornerReduction = "Lastly, going out to the corner will reduce your max energy the next day in lecture.";
            string challengeSongs = "That's everything, go make some moves! Just press \"Space\" to start.";
            // The popup pages through these strings in order; Update watches its TextListIndex to
            // flash the dance gauge at index 6 and to let Space hide the popup at index 10.
            List<string> ddrTutorialList = new List<string> { welcome, howToPlay1, howToPlay2, howToPlay3, howToPlay4, dGaugeDescrip, dGaugeDescrip2, dGaugeDescrip3, cornerReduction, challengeSongs };
            ddrTutorial = new Popup( serviceProvider, ddrTutorialList, generalFontSmall, true );
        }

        #endregion
        #region Methods

        #region Gameplay/Processing
        /// <summary>
        /// Handles the four lanes the same way, each bound to a WASD key and an arrow key. While a
        /// key is held, its top arrow shows the flash sheet and the flash time is refreshed. Only
        /// on the first frame of a press does it search movingArrows for an arrow in that lane,
        /// score it through ProcessInput and play the press sound. A released key keeps the flash
        /// for flashDurationInMillisecs, and any scored hit highlights all four top arrows for the
        /// same span.
        /// </summary>
        public void GetInput ( GameTime gameTime, KeyboardState keyboardState, ref List<Prop> stationaryArrows, ref List<Prop> movingArrows )
        {
            // Becomes true when any lane scores an arrow this frame, which sets off the row
            // highlight at the end.
            bool playerPressedButton = false;

            // Left
            if ( keyboardState.IsKeyDown( Keys.A ) || keyboardState.IsKeyDown( Keys.Left ) )
            {
                // Flash pressed button
                topLeftArrow.Image = arrowFlashSheet;
                arrowLeftFlashStartTime = gameTime.TotalGameTime.TotalMilliseconds;
                // Highlight moving arrows with matching cooridinate
                if ( !isLeftDown ) 
                {
                    // movingArrows is in spawn order and every arrow rises at the same speed, so
                    // earlier entries are higher; the search stops at the first arrow still a full
                    // arrowDimension or more below the row, since every later one is lower still.
                    for ( int i = 0; i < movingArrows.Count; i++ )
                    {
                        // Break out if arrows are not relevant anymore
                        if ( movingArrows[i].Position.Y >= GameConstants.topArrowStartY + GameConstants.arrowDimension )
                            break;

                        // Lanes are matched by exact X: left is at arrowStartX, and down, up and
                        // right each sit one arrowSpacing further.
                        if ( movingArrows[i].Position.X == GameConstants.arrowStartX )
                        {
                            ProcessInput( gameTime, movingArrows[i], ref stationaryArrows, ref movingArrows );
                            playerPressedButton = true;
                            break;
                        }
                    }

                    // If already playing sound, restart it
                    if ( buttonPressInstance.State == SoundState.Playing )
                        buttonPressInstance.Stop();
                    // The press sound plays on every fresh press, whether or not an arrow was hit.
                    buttonPressInstance.Play();
                }
                isLeftDown = true;
            }
            else
            {
                isLeftDown = false;
                // Keeps the flash image for a short time after release, counted from the last
                // frame the key was held.
                if ( gameTime.TotalGameTime.TotalMilliseconds - arrowLeftFlashStartTime < flashDurationInMillisecs )
                    topLeftArrow.Image = arrowFlashSheet;
            }
            // Down
            if ( keyboardState.IsKeyDown( Keys.S ) || keyboardState.IsKeyDown( Keys.Down ) )
            {
                // Flash pressed button
                topDownArrow.Image = arrowFlashSheet;
                arrowDownFlashStartTime = gameTime.TotalGameTime.TotalMilliseconds;
                // Highlight moving arrows with matching cooridinate
                if ( !isDownDown )
                {
                    for ( int i = 0; i < movingArrows.Count; i++ )
                    {
                        // Break out if arrows are not relevant anymore
                        if ( movingArrows[i].Position.Y >= GameConstants.topArrowStartY + GameConstants.arrowDimension )
                            break;

                        if ( movingArrows[i].Position.X == GameConstants.arrowStartX + GameConstants.arrowSpacing )
                        {
                            ProcessInput( gameTime, movingArrows[i], ref stationaryArrows, ref movingArrows );
                            playerPressedButton = true;
                            break;
                        }
                    }

                    // If already playing sound, restart it
                    if ( buttonPressInstance.State == SoundState.Playing )
                        buttonPressInstance.Stop();
                    buttonPressInstance.Play();
                }
                isDownDown = true;
            }
            else
            {
                isDownDown = false;
                if ( gameTime.TotalGameTime.TotalMilliseconds - arrowDownFlashStartTime < flashDurationInMillisecs )
                    topDownArrow.Image = arrowFlashSheet;
            }
            // Up
            if ( keyboardState.IsKeyDown( Keys.W ) || keyboardState.IsKeyDown( Keys.Up ) )
            {
                // Flash pressed button
                topUpArrow.Image = arrowFlashSheet;
                arrowUpFlashStartTime = gameTime.TotalGameTime.TotalMilliseconds;
                // Highlight moving arrows with matching cooridinate
                if ( !isUpDown )
                {
                    for ( int i = 0; i < movingArrows.Count; i++ )
                    {
                        // Break out if arrows are not relevant anymore
                        if ( movingArrows[i].Position.Y >= GameConstants.topArrowStartY + GameConstants.arrowDimension )
                            break;

                        if ( movingArrows[i].Position.X == GameConstants.arrowStartX + (GameConstants.arrowSpacing * 2) )
                        {
                            ProcessInput( gameTime, movingArrows[i], ref stationaryArrows, ref movingArrows );
                            playerPressedButton = true;
                            break;
                        }
                    }

                    // If already playing sound, restart it
                    if ( buttonPressInstance.State == SoundState.Playing )
                        buttonPressInstance.Stop();
                    buttonPressInstance.Play();
                }
                isUpDown = true;
            }
            else
            {
                isUpDown = false;
                if ( gameTime.TotalGameTime.TotalMilliseconds - arrowUpFlashStartTime < flashDurationInMillisecs )
                    topUpArrow.Image = arrowFlashSheet;
            }
            // Right
            if ( keyboardState.IsKeyDown( Keys.D ) || keyboardState.IsKeyDown( Keys.Right ) )
            {
                // Flash pressed button
                topRightArrow.Image = arrowFlashSheet;
                arrowRightFlashStartTime= gameTime.TotalGameTime.TotalMilliseconds;
                // Highlight moving arrows with matching cooridinate
                if ( !isRightDown )
                {
                    for ( int i = 0; i < movingArrows.Count; i++ )
                    {
                        // Break out if arrows are not relevant anymore
                        if ( movingArrows[i].Position.Y >= GameConstants.topArrowStartY + GameConstants.arrowDimension )
                            break;

                        if ( movingArrows[i].Position.X == GameConstants.arrowStartX + ( GameConstants.arrowSpacing * 3 ) )
                        {
                            ProcessInput( gameTime, movingArrows[i], ref stationaryArrows, ref movingArrows );
                            playerPressedButton = true;
                            break;
                        }
                    }

                    // If already playing sound, restart it
                    if ( buttonPressInstance.State == SoundState.Playing )
                        buttonPressInstance.Stop();
                    buttonPressInstance.Play();
                }
                isRightDown = true;
            }
            else
            {
                isRightDown = false;
                if ( gameTime.TotalGameTime.TotalMilliseconds - arrowRightFlashStartTime < flashDurationInMillisecs )
                    topRightArrow.Image = arrowFlashSheet;
            }

            // Highlight top arrows
            if ( playerPressedButton )
            {
                // The highlight start time is refreshed on each hit, and the check below keeps the
                // highlight cells in place on later frames until flashDurationInMillisecs has
                // passed.
                arrowHighlightStartTime = gameTime.TotalGameTime.TotalMilliseconds;
                topLeftArrow.SourceRect = topHighlightLeftArrowSourceRect;
                topDownArrow.SourceRect = topHighlightDownArrowSourceRect;
                topUpArrow.SourceRect = topHighlightUpArrowSourceRect;
                topRightArrow.SourceRect = topHighlightRightArrowSourceRect;
            }
            if ( gameTime.TotalGameTime.TotalMilliseconds - arrowHighlightStartTime < flashDurationInMillisecs )
            {
                topLeftArrow.SourceRect = topHighlightLeftArrowSourceRect;
                topDownArrow.SourceRect = topHighlightDownArrowSourceRect;
                topUpArrow.SourceRect = topHighlightUpArrowSourceRect;
                topRightArrow.SourceRect = topHighlightRightArrowSourceRect;
            }
        }

        /// <summary>
        /// Drives one frame in order: tutorial state, expiry of the timing word, the end-of-song
        /// check, then, only while the song plays, input, spawning, the streak reset and the
        /// empty-gauge end. After that it handles missed arrows and finally the end-of-game score
        /// transfer. Both lists are changed in place as arrows are spawned, hit and missed.
        /// </summary>
        public void Update ( GameTime gameTime, KeyboardState keyboardState, KeyboardState previousKeyboardState, ref List<Prop> stationaryArrows, ref List<Prop> movingArrows )
        {
            // Popup update to receive text
            ddrTutorial.Update( keyboardState, previousKeyboardState );
            // Guage update for tutorial listing
            if ( ddrTutorial.TextListIndex == 6 )
                danceGauge.IsFlashing = true;
            else
                danceGauge.IsFlashing = false;

            // Special case as DDR screen gets shown
            if ( ddrTutorial.TextListIndex == 10 && keyboardState.IsKeyDown( Keys.Space ) )
                ddrTutorial.Hide();


            // Boo and Good also clear the streak later in this method, on frames while the word is
            // still set, which covers misses that never pass through UpdateStreak.
            if ( gameTime.TotalGameTime.TotalMilliseconds - scoreStartTime > scoreDurationInMillisecs )
                timingScore = "";

            // Song end condition
            if ( millisecsPlayed > songDuration && !gameOver )
                Stop( gameTime );

            // Gameplay
            if ( songPlaying )
            {
                // Interpret input
                GetInput( gameTime, keyboardState, ref stationaryArrows, ref movingArrows );

                // Increment time passing
                millisecsPlayed = (int)( Math.Round( gameTime.TotalGameTime.TotalMilliseconds ) ) - songStartTime;

                // Calculate current fourth note
                int currFourthNote = (int)( Math.Round( ( millisecsPlayed + millisecsToTop ) / ddrSong.FourthNoteInterval ) );
                // Decrement timing gauge
                timerGauge.FilledPortion = ( (float)( songDuration - millisecsPlayed ) / songDuration ) * 30f;

                // Iterate BeatChange and DoubleArrow
                if ( ddrSong.BeatChanges.Count > 1 && currFourthNote > int.Parse( ddrSong.BeatChanges[1].Split( " " )[0] ) )
                {
                    // currFourthNote counts fourth notes from the song start, moved ahead by
                    // millisecsToTop so arrows spawn early enough to reach the row on their beat:
                    // an interval of 500, millisecsToTop of 1200 and 3000 ms played give
                    // round(4200 / 500) = 8. Once that passes the start of the second entry, the
                    // table advances and its first entry becomes current.
                    ddrSong.IncrementBeatChange();
                    currBeatChange = ddrSong.BeatChanges[0];
                }
                // The current entry gives where its pattern starts and whether arrows come on
                // every fourth note ("quarter") or every other one ("half").
                int nextBeatStart = int.Parse( currBeatChange.Split( " " )[0] );
                string nextBeatValue = currBeatChange.Split( " " )[1];
                // Double-arrow entries advance when the note reaches the next entry's start, using
                // >= where beat changes use >.
                if ( ddrSong.DoubleArrows.Count > 1 && currFourthNote >= int.Parse( ddrSong.DoubleArrows[1].Split( " " )[0] ) )
                {
                    ddrSong.IncrementDoubleArrow();
                    currDoubleArrow = ddrSong.DoubleArrows[0];
                }
                // With no double arrows, 0 is used but never matched, because each match also
                // needs currDoubleArrow to be non-empty.
                int nextDoubleStart;
                if ( currDoubleArrow != "" )
                    nextDoubleStart = int.Parse( currDoubleArrow.Split( " " )[0] );
                else
                    nextDoubleStart = 0;

                // A note spawns only if it is at or past the current pattern's start, is newer
                // than currBeat, and an arrow sent now would reach the row before the song ends.
                // For "half", only notes with the same parity as the start count: starting at 12,
                // notes 12 and 14 spawn and 13 does not, though currBeat still moves to 13.
                bool newMovingArrow = false;
                bool newMovingDoubleArrows = false;
                // Create new moving arrows
                if ( currFourthNote >= nextBeatStart && currFourthNote > currBeat && millisecsPlayed < songDuration - millisecsToTop )
                {
                    currBeat = currFourthNote;
                    switch ( nextBeatValue )
                    {
                        case "quarter":
                            newMovingArrow = true;
                            if ( currDoubleArrow != "" && currBeat == nextDoubleStart )
                                newMovingDoubleArrows = true;
                            break;
                        case "half":
                            if ( ( nextBeatStart % 2 ) == ( currFourthNote % 2 ) )
                            {
                                newMovingArrow = true;
                                if ( currDoubleArrow != "" && currBeat == nextDoubleStart )
                                    newMovingDoubleArrows = true;
                            }
                            break;
                    }
                }
                // A single arrow comes from the pool only when this note is not a double-arrow
                // note; a double-arrow note sends its two listed directions instead.
                if ( newMovingArrow && !newMovingDoubleArrows )
                {
                    // Choose random arrow from selection and send that up the moving arrow list
                    int randIndex = rand.Next( stationaryArrows.Count );
                    // A random stationary arrow goes to the end of movingArrows with upward
                    // velocity, which keeps movingArrows in spawn order for GetInput's search.
                    Prop newArrow = stationaryArrows[randIndex];
                    newArrow.Velocity = new Vector2( 0, arrowSpeed );
                    stationaryArrows.Remove( newArrow );
                    movingArrows.Add( newArrow );
                }
                if ( newMovingDoubleArrows )
                {
                    // Get arrow directions
                    string dArrow1 = currDoubleArrow.Split( " " )[1];
                    // The entry's second and third fields name the two directions, and each is
                    // turned into the rotation that marks that arrow prop.
                    string dArrow2 = currDoubleArrow.Split( " " )[2];
                    string[] dArrowList = new string[] { dArrow1, dArrow2 };
                    float[] rotationList = new float[2];
                    for ( int i = 0; i < 2; i++ )
                    {
                        switch ( dArrowList[i] )
                        {
                            case "left": rotationList[i] = leftArrowRotation; break;
                            case "down": rotationList[i] = downArrowRotation; break;
                            case "up": rotationList[i] = upArrowRotation; break;
                            case "right": rotationList[i] = rightArrowRotation; break;
                        }
                    }
                    // Find and send arrows of the corresponding rotation up the moving list
                    for ( int j = 0; j < 2; j++ )
                    {
                        // Linear search of the pool for the first arrow whose rotation matches the
                        // direction.
                        int index = 0;
                        // A direction with no stationary arrow left sends no arrow.
                        while ( index < stationaryArrows.Count && stationaryArrows[index].Rotation != rotationList[j] )
                            index++;
                        if ( index == stationaryArrows.Count )
                            continue;

                        stationaryArrows[index].Velocity = new Vector2( 0, arrowSpeed );
                        movingArrows.Add( stationaryArrows[index] );
                        // Removing the arrow from the pool before the second search means a
                        // repeated direction picks a different prop.
                        stationaryArrows.RemoveAt( index );
                    }
                }
                // Reset streak as input gets procssed
                if ( timingScore == "Good" || timingScore == "Boo" )
                    streak = 0;

                // Empty gauge condition
                if ( danceGauge.FilledPortion == 0 && !debugMode && !gameOver )
                    Stop( gameTime );
            }

            // Detect arrow offscreen
            int i2 = 0;
            // Checks from the front of movingArrows, which holds the highest arrows. Each arrow
            // that has risen a full arrowDimension past the row goes back to the pool and counts
            // as Boo, costing dance gauge without passing through UpdateStreak. The index never
            // advances, because ResetArrow removes the front entry, so the loop ends at the first
            // arrow still in play. This runs even when the song is not playing.
            while ( i2 < movingArrows.Count && movingArrows[i2].Position.Y < ( GameConstants.topArrowStartY - GameConstants.arrowDimension ) )
            {
                ResetArrow( movingArrows[i2], ref stationaryArrows, ref movingArrows );
                // Scoring
                timingScore = "Boo";
                UpdateScoreSystems( timingScore );
                scoreStartTime = gameTime.TotalGameTime.TotalMilliseconds;
            }

            // End game stuff
            // Prevents sound glitch when skipping song
            if ( sfxStarted && gaugeFillingInstance.State == SoundState.Stopped )
            {
                // Once the filling sound has started and then stopped, this latch keeps the start
                // condition below from playing it again.
                sfxStarted = false;
                sfxFinished = true;
            }
            // Corner fade allows for end screen, sfx glitch fix, prevents tiny score but no sound at the end
            if ( gaugeFillingInstance.State == SoundState.Stopped && !sfxFinished && corner.FadeCounter == 1f && currScore != 0f )
            {
                // The filling sound starts only after the corner fade has finished and there is a
                // nonzero score to transfer.
                gaugeFillingInstance.Volume = .5f;
                gaugeFillingInstance.Play();
                sfxStarted = true;
            }
            // Decrement scores while the filling sound plays
            if ( currScore > 0 && gaugeFillingInstance.State == SoundState.Playing )
            {
                // Each frame the sound plays, the score falls and happiness rises at the rates set
                // by Stop; the score is clamped at 0, and happiness stops rising once the score
                // reaches 0 or the sound ends.
                currScore -= scoreDecreaseSpeed * (float)gameTime.ElapsedGameTime.TotalSeconds;
                if ( currScore < 0 )
                    currScore = 0;
                happinessGauge.FilledPortion += happinessIncreaseSpeed * (float)gameTime.ElapsedGameTime.TotalSeconds;
            }
        }
        /// <summary>
        /// Picks a random song other than the current one by drawing again until the chosen
        /// reference differs, then calls Reset to load it and return every arrow to the pool.
        /// </summary>
        public void SetRandomSong ( List<DDRSong> songList, ref List<Prop> stationaryArrows, ref List<Prop> movingArrows )
        {
            DDRSong newDdrSong = ddrSong;
            while ( newDdrSong == ddrSong )
            {
                int randIndex = rand.Next( songList.Count );
                newDdrSong = songList[randIndex];
            }
            ddrSong = newDdrSong;

            Reset( ref stationaryArrows, ref movingArrows );
        }
        #endregion
        #region Drawing
        /// <summary>
        /// The timing word and streak are hidden after game over, and the streak appears only above
        /// 3. The score sits in the bottom-left during play and moves to the screen centre once the
        /// fade counter reaches 1, when the happiness gauge and its label are drawn too. The corner
        /// fade starts here once gameOver is set and no fade is already running.
        /// </summary>
        public void Draw ( GameTime gameTime, SpriteBatch spriteBatch )
        {
            // Draw score
            float scoreWidth = ddrFont.MeasureString( timingScore ).X;
            if ( !gameOver )
                spriteBatch.DrawString( ddrFont, timingScore, new Vector2( GameConstants.ScreenWidth / 2 - scoreWidth / 2, GameConstants.ScreenHeight / 3 ), Color.Orange );
            // Draw streak
            float streakWidth = ddrFont.MeasureString( streak.ToString() ).X;
            if ( streak > 3 && !gameOver )
            {
                // The number starts half the combined width left of centre, and "combo" follows
                // it, offset by the number's width.
                spriteBatch.DrawString( ddrFont, streak.ToString(), new Vector2( GameConstants.ScreenWidth / 2 - ( comboWordWidth + streakWidth ) / 2, GameConstants.ScreenHeight / 2 ), Color.Orange );
                spriteBatch.DrawString( ddrFont, "combo", new Vector2( GameConstants.ScreenWidth / 2 - ( comboWordWidth + streakWidth ) / 2 + streakWidth, GameConstants.ScreenHeight / 2 ), Color.DarkBlue );
            }
            // Draw gauge
            danceGauge.Draw( gameTime, spriteBatch );
            timerGauge.Draw( gameTime, spriteBatch );

            // Display score
            int score = (int)( Math.Round( currScore ) );
            Vector2 scoreFont = ddrFont.MeasureString( score.ToString() );
            if ( corner.FadeCounter != 1f )
                spriteBatch.DrawString( ddrFont, score.ToString(), new Vector2( 5, GameConstants.ScreenHeight - scoreFont.Y - 5 ), Color.DarkBlue );
            else
                spriteBatch.DrawString( ddrFont, score.ToString(), new Vector2( GameConstants.ScreenWidth / 2 - scoreFont.X / 2, GameConstants.ScreenHeight / 2 - scoreFont.Y / 2 ), Color.DarkBlue );

            // Tutorial
            DDRTutorial.Draw( spriteBatch );

            // End game screen
            if ( gameOver && !corner.IsFading )
                corner.FadeToBlack( 3f );
            if ( corner.FadeCounter == 1f )
            {
                spriteBatch.DrawString( generalFont, "Happiness", new Vector2( GameConstants.ScreenWidth - GameConstants.gaugeWidth - 10, GameConstants.ScreenHeight - GameConstants.gaugeHeight - 40 ), Color.White );
                happinessGauge.Draw( gameTime, spriteBatch );
            }
        }
        #endregion
        #region Play/Stop/Reset
        /// <summary>
        /// Does nothing while the tutorial is displayed. Otherwise it starts the song, records the
        /// start time that Update measures millisecsPlayed from, and stores the year and perks;
        /// year feeds Stop's happiness formula, and perfectionish widens the Perfect window.
        /// </summary>
        public void Play ( GameTime gameTime, int year, bool perfectionish, bool dancingMachine )
        {
            if ( !DDRTutorial.Display )
            {
                MediaPlayer.Play( songMedia );
                songPlaying = true;
                songStartTime = (int)Math.Round( gameTime.TotalGameTime.TotalMilliseconds );

                this.year = year;
                this.perfectionish = perfectionish;
                this.dancingMachine = dancingMachine;
                if ( this.perfectionish )
                    perfectWindow = 6;
                else
                    perfectWindow = 4;
            }
        }

        /// <summary>
        /// Ends the run and sets up the end-of-game transfer, with both rates spread over the
        /// filling sound's length. Happiness earned is 20 × score / 1,000,000, scaled by 1 − 0.125
        /// × (year − 1) and capped so the gauge does not pass 20. For example, 500,000 points in
        /// year 3 give 0.75 × 0.5 × 20 = 7.5, and with happiness at 15 only 5 is added.
        /// </summary>
        public void Stop ( GameTime gameTime )
        {
            if ( MediaPlayer.State != MediaState.Stopped )
                MediaPlayer.Stop();
            songPlaying = false;
            gameOver = true;
            scoreDecreaseSpeed = currScore / (float)gaugeFilling.Duration.TotalSeconds;
            int maxScore = 1000000;
            float hMul = 1 - 0.125f * ( year - 1 );
            float hPointsToAdd = hMul * ( currScore / maxScore ) * 20;
            float hToAdd = Math.Min( 20 - happinessGauge.FilledPortion, hPointsToAdd );
            happinessIncreaseSpeed = hToAdd / (float)gaugeFilling.Duration.TotalSeconds;
        }

        /// <summary>
        /// Reloads the current song and prepares a fresh run: the song tables rewind, the counters,
        /// streak and score return to zero, the dance gauge goes to 10, the timer gauge is full,
        /// and the end-of-game flags and corner fade are cleared. Moving arrows are returned
        /// through a copy of the list, because ResetArrow removes from movingArrows while the loop
        /// runs.
        /// </summary>
        public void Reset ( ref List<Prop> stationaryArrows, ref List<Prop> movingArrows )
        {
            songMedia = content.Load<Song>( ddrSong.SongFilePath );
            songDuration = (int)( songMedia.Duration.TotalMilliseconds );
            // A new song can have another tempo, so the arrows' speed and travel time follow it.
            arrowSpeed = -1 * GameConstants.arrowDimension / ddrSong.FourthNoteInterval;
            millisecsToTop = ( GameConstants.ScreenHeight - GameConstants.topArrowStartY ) / ( -1f * arrowSpeed );
            ddrSong.Reset();
            millisecsPlayed = 0;
            // currBeat goes back to 0 so the song's first fourth notes can spawn again.
            currBeat = 0;
            currBeatChange = ddrSong.BeatChanges[0];
            if ( ddrSong.DoubleArrows.Count > 0 )
                currDoubleArrow = ddrSong.DoubleArrows[0];
            else
                currDoubleArrow = "";
            // Reset arrows
            foreach ( Prop arrow in movingArrows.ToArray() )
                ResetArrow( arrow, ref stationaryArrows, ref movingArrows );
            // Reset scores
            streak = 0;
            currScore = 0f;
            danceGauge.FilledPortion = 10f;
            timerGauge.FilledPortion = 30f;
            // Reset gameOver
            sfxStarted = false;
            sfxFinished = false;
            gameOver = false;
            corner.ResetFade();
        }
        #endregion
        #region ResetArrow/GetScore/ScoreProcessing
        /// <summary>
        /// Grades the hit, then updates the streak before the score systems, so the bonus check in
        /// UpdateScoreSystems sees a streak that includes this hit; finally the arrow goes back to
        /// the pool.
        /// </summary>
        public void ProcessInput ( GameTime gameTime, Prop movingArrow, ref List<Prop> stationaryArrows, ref List<Prop> movingArrows )
        {
            timingScore = GetScore( movingArrow );
            UpdateStreak( timingScore );
            UpdateScoreSystems( timingScore );
            scoreStartTime = gameTime.TotalGameTime.TotalMilliseconds;
            ResetArrow( movingArrow, ref stationaryArrows, ref movingArrows );
        }

        public void ResetArrow ( Prop arrow, ref List<Prop> stationaryArrows, ref List<Prop> movingArrows )
        {
            // Parks the arrow, at rest, half an arrowDimension below the bottom edge in its own X
            // lane, ready to be sent up again.
            arrow.Position = new Vector2( arrow.Position.X, GameConstants.ScreenHeight + ( GameConstants.arrowDimension / 2 ) );
            arrow.Velocity = Vector2.Zero;
            stationaryArrows.Add( arrow );
            movingArrows.Remove( arrow );
        }

        /// <summary>
        /// Grades by the arrow's Y distance from the top row, checking bands from the narrowest
        /// outward: exactly on the row is Marvelous, within perfectWindow is Perfect, within 10
        /// Great, within 20 Good, and anything else Boo. For example, 5 pixels off is Great
        /// normally and Perfect with perfectionish's window of 6.
        /// </summary>
        public string GetScore ( Prop arrow )
        {
            // Middle is 0, counting outwards
            if ( arrow.Position.Y <= GameConstants.topArrowStartY && arrow.Position.Y >= GameConstants.topArrowStartY )
                return "Marvelous!!!";
            else if ( arrow.Position.Y <= GameConstants.topArrowStartY + perfectWindow && arrow.Position.Y >= GameConstants.topArrowStartY - perfectWindow )
                return "Perfect!!";
            if ( arrow.Position.Y <= GameConstants.topArrowStartY + greatWindow && arrow.Position.Y >= GameConstants.topArrowStartY - greatWindow )
                return "Great!";
            if ( arrow.Position.Y <= GameConstants.topArrowStartY + goodWindow && arrow.Position.Y >= GameConstants.topArrowStartY - goodWindow )
                return "Good";
            else
                return "Boo";
        }

        /// <summary>
        /// Any grade other than Good or Boo, Marvelous included, adds one to the streak.
        /// </summary>
        public void UpdateStreak ( string timingScore )
        {
            // Reset streak if score is not great or perfect
            if ( ( timingScore == "Good" ) || ( timingScore == "Boo" ) )
                streak = 0;
            else
                streak++;
        }

        /// <summary>
        /// Adds score and moves the dance gauge for each grade: Boo costs 2 gauge and no score;
        /// Good adds 20% of StepScore minus 10, with no gauge gain; Great adds 60% minus 10 and 0.5
        /// gauge; Perfect adds the full StepScore minus 10 and 1 gauge; Marvelous adds the full
        /// StepScore and 2 gauge. With dancingMachine and a streak of 4 or more, the score gain is
        /// multiplied by 1.1: with a StepScore of 1000, Great gives 590, or 649 with the bonus.
        /// Good never gets the bonus through ProcessInput, because UpdateStreak has already reset
        /// the streak.
        /// </summary>
        public void UpdateScoreSystems ( string timingScore )
        {
            switch ( timingScore )
            {
                case "Boo":
                    danceGauge.FilledPortion -= 2f;
                    break;
                case "Good":
                    if ( dancingMachine && streak >= 4 )
                        currScore += ( ddrSong.StepScore * .2f - 10f ) * 1.1f;
                    else
                        currScore += ddrSong.StepScore * .2f - 10f;
                    break;
                case "Great!":
                    if ( dancingMachine && streak >= 4 )
                        currScore += ( ddrSong.StepScore * .6f - 10f ) * 1.1f;
                    else
                        currScore += ddrSong.StepScore * .6f - 10f;
                    danceGauge.FilledPortion += .5f;
                    break;
                case "Perfect!!":
                    if ( dancingMachine && streak >= 4 )
                        currScore += ( ddrSong.StepScore - 10f ) * 1.1f;
                    else
                        currScore += ddrSong.StepScore - 10f;
                    danceGauge.FilledPortion += 1f;
                    break;
                case "Marvelous!!!":
                    if ( dancingMachine && streak >= 4 )
                        currScore += ddrSong.StepScore * 1.1f;
                    else
                        currScore += ddrSong.StepScore;
                    danceGauge.FilledPortion += 2f;
                    break;
            }
        }
        #endregion
        #endregion
    }
}
