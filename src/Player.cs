/*
 * Tracks the player character's sprite, movement and stats, and chooses the animation from the
 * current location and the keys held. Each Update reads input first, which sets a horizontal
 * movement value and an animation. It then applies physics, makes location-specific animation
 * corrections, and clears movement, so a key must be held every frame to keep walking. Walking
 * only happens in Menu. In Corner the arrow keys pick dance poses, in Classroom they pick
 * attentive or distracted, and in Runk keys are ignored.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System;
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;

namespace Cvillian
{
    class Player
    {
        // Animations
        private Animation idleAnimation;
        private Animation walkUpAnimation;
        private Animation walkDownAnimation;
        private Animation walkLeftAnimation;
        private Animation walkRightAnimation;
        private Animation DDRRightAnimation;
        private Animation DDRLeftAnimation;
        private Animation DDRUpAnimation;
        private Animation DDRDownAnimation;
        private Animation FGUpAnimation;
        private Animation AttentiveAnimation;
        private Animation DistractedAnimationStart;
        private Animation DistractedAnimation;
        private AnimationPlayer sprite;


        /// <summary>
        /// Set from outside through Location; both GetInput and Update branch on it.
        /// </summary>
        private GameConstants.LocationType location;

        ContentManager content;

        // Gameplay-related
        private Gauge hunger;
        private Gauge happiness;
        private Gauge knowledge;
        private int daysLeft; // Corresponds to activites stats at 4
        private int activitiesLeft; //2 every day
        private int lectureAttendance;

        //For determining whether gauges should decrease during the day and how quickly
        private bool visitedCornerToday;
        private bool visitedCornerYesterday;

        private int year;
        private int yearsFailed;
        private bool failed; //i.e. haven't visited CORNER for too long

        private List<Upgrade> unlockedUpgrades;

        public GameConstants.LocationType Location
        {
            get => location;
            set => location = value;
        }

        public ContentManager Content => content;

        public Gauge Hunger
        {
            get => hunger;
        }

        public Gauge Happiness
        {
            get => happiness;
        }

        public Gauge Knowledge
        {
            get => knowledge;
        }

        public int DaysLeft
        {
            get => daysLeft;
            set => daysLeft = value;
        }

        public int ActivitiesLeft
        {
            get => activitiesLeft;
            set => activitiesLeft = value;
        }
        public int LectureAttendance
        {
            get => lectureAttendance;
            set => lectureAttendance = value;
        }

        public bool VisitedCornerToday
        {
            get => visitedCornerToday;
            set => visitedCornerToday = value;
        }

        public bool VisitedCornerYesterday
        {
            get => visitedCornerYesterday;
            set => visitedCornerYesterday = value;
        }

        public int Year
        {
            get => year;
            set => year = value;
        }

        public int YearsFailed
        {
            get => yearsFailed;
            set => yearsFailed = value;
        }

        public bool Failed
        {
            get => failed;
            set => failed = value;
        }

        public List<Upgrade> UnlockedUpgrades
        {
            get => unlockedUpgrades;
            set => unlockedUpgrades = value;
        }

        /// <summary>
        /// Reset sets this to true; nothing in this class sets it to false.
        /// </summary>
        bool isAlive;
        public bool IsAlive
        {
            get { return isAlive; }

        }

        // Physics
        Vector2 position;
        public Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }

        Vector2 velocity;
        public Vector2 Velocity
        {
            get { return velocity; }
            set { velocity = value; }
        }

        // Movement constants
        private const float MoveAcceleration = 13000f;
        private const float MaxMoveSpeed = 1750f;
        private const float GroundDragFactor = 0.48f;
        private const float AirDragFactor = 0.58f;
        private const float MaxJumpTime = 0.35f;
        private const float JumpLaunchVelocity = -3500f;
        /// <summary>
        /// Zero, so ApplyPhysics only ever clamps vertical velocity to ±MaxFallSpeed and never
        /// changes it otherwise.
        /// </summary>
        private const float GravityAcceleration = 0f;
        private const float MaxFallSpeed = 550f;
        private const float JumpControlPower = 0.14f;
        private const float MoveStickScale = 1f;
        private const float AccelerometerScale = 1.5f;

        // Horizontal movement input (-1, 0 or 1)
        private float movement;

        /// <summary>
        /// Uses its argument, not the year field; any value outside 1 to 4 returns an empty string.
        /// </summary>
        public string YearToString(int year)
        {
            if (year == 1)
                return "First";
            else if (year == 2)
                return "Second";
            else if (year == 3)
                return "Third";
            else if (year == 4)
                return "Fourth";
            else
                return "";
        }

        /// <summary>
        /// LoadContent must run before Reset, because Reset plays idleAnimation. The stats are set
        /// after Reset: lectureAttendance starts at 0 and the upgrade list starts empty.
        /// </summary>
        public Player(IServiceProvider serviceProvider, Vector2 position, Gauge knowledge, Gauge hunger, Gauge happiness, int daysLeft=10, int activitiesLeft=2, int year=1)
        {
            content = new ContentManager(serviceProvider, "Content");
            LoadContent();
            Reset(position);

            this.knowledge = knowledge;
            this.hunger = hunger;
            this.happiness = happiness;
            this.daysLeft = daysLeft;
            this.lectureAttendance = 0;
            this.activitiesLeft = activitiesLeft;
            this.year = year;
            unlockedUpgrades = new List<Upgrade>();
        }

        /// <summary>
        /// Every animation is cut from the same character sheet and differs only in the arguments
        /// passed; FGUpAnimation and AttentiveAnimation use identical arguments. ContentManager
        /// caches assets by name, so the repeated loads return one texture.
        /// </summary>
        public void LoadContent()
        {
            // Load animations
            this.idleAnimation = new Animation(content.Load<Texture2D>("Assets/CharacterSheets/Adam_16x16"), 0.1f, true, 6, new int[] { 288, 32 }, 16, 32);
            this.walkDownAnimation = new Animation(content.Load<Texture2D>("Assets/CharacterSheets/Adam_16x16"), 0.1f, true, 6, new int[] { 288, 64 }, 16, 32);
            this.walkUpAnimation = new Animation(content.Load<Texture2D>("Assets/CharacterSheets/Adam_16x16"), 0.1f, true, 6, new int[] { 96, 64 }, 16, 32);
            this.walkLeftAnimation = new Animation(content.Load<Texture2D>("Assets/CharacterSheets/Adam_16x16"), 0.1f, true, 6, new int[] { 192, 64 }, 16, 32);
            this.walkRightAnimation = new Animation(content.Load<Texture2D>("Assets/CharacterSheets/Adam_16x16"), 0.1f, true, 6, new int[] { 0, 64 }, 16, 32);

            this.DDRRightAnimation = new Animation(content.Load<Texture2D>("Assets/CharacterSheets/Adam_16x16"), 0.1f, false, 1, new int[] { 16, 64 }, 16, 32);
            this.DDRLeftAnimation = new Animation(content.Load<Texture2D>("Assets/CharacterSheets/Adam_16x16"), 3, false, 1, new int[] { 208, 64 }, 16, 32);
            this.DDRUpAnimation = new Animation(content.Load<Texture2D>("Assets/CharacterSheets/Adam_16x16"), 0.4f, false, 1, new int[] { 352, 64 }, 16, 32);
            this.DDRDownAnimation = new Animation(content.Load<Texture2D>("Assets/CharacterSheets/Adam_16x16"), 0.4f, false, 1, new int[] { 304, 64 }, 16, 32);

            this.AttentiveAnimation = new Animation(content.Load<Texture2D>("Assets/CharacterSheets/Adam_16x16"), 0.1f, true, 6, new int[] { 96, 32 }, 16, 32);
            this.DistractedAnimationStart = new Animation(content.Load<Texture2D>("Assets/CharacterSheets/Adam_16x16"), 0.1f, false, 4, new int[] { 0, 64 * 3 }, 16, 32);
            this.DistractedAnimation = new Animation(content.Load<Texture2D>("Assets/CharacterSheets/Adam_16x16"), 0.1f, true, 6, new int[] { 48, 64 * 3 }, 16, 32);

            this.FGUpAnimation = new Animation(content.Load<Texture2D>("Assets/CharacterSheets/Adam_16x16"), 0.1f, true, 6, new int[] { 96, 32 }, 16, 32);


        }

        /// <summary>
        /// Can be called again later to place the player with zero velocity and the idle animation;
        /// the stats are left unchanged.
        /// </summary>
        public void Reset(Vector2 position)
        {
            Position = position;
            Velocity = Vector2.Zero;
            this.isAlive = true;
            sprite.PlayAnimation(idleAnimation);
        }

        public void Update(GameTime gameTime, KeyboardState keyboardState)
        {
            // Input is read before physics, so this frame's movement value is used in the same
            // frame.
            GetInput(keyboardState);

            ApplyPhysics(gameTime);
            // Switches to idle once horizontal speed has dropped to about zero. Because GetInput
            // does nothing in Menu when no key is held, the walk animation keeps playing while the
            // player is still sliding after the key is released.
            if (this.Location == GameConstants.LocationType.Menu || this.Location == GameConstants.LocationType.Map)
            {
                if (Math.Abs(Velocity.X) - 0.02f <= 0)
                {
                    sprite.PlayAnimation(idleAnimation);
                }
            }

            // When the distracted start animation is on its last frame (FrameIndex equals
            // FrameCount - 1), DistractedAnimation takes over.
            if (this.sprite.Animation != this.DistractedAnimation && this.sprite.Animation == this.DistractedAnimationStart)
            {
                if (this.sprite.FrameIndex == this.sprite.Animation.FrameCount - 1)
                {
                    this.sprite.PlayAnimation(this.DistractedAnimation);
                }
            }

            // Cleared each frame; a held key sets it again on the next GetInput.
            movement = 0f;
        }

        /// <summary>
        /// Keys are checked in a fixed order (Left, Right, Up, Down, Space) and only the first one
        /// held is used, so holding Left and Right together walks left. Runk is checked before any
        /// key and always plays FGUpAnimation.
        /// </summary>
        private void GetInput(KeyboardState keyboardState)
        {
            if (this.Location == GameConstants.LocationType.Runk)
            {
                sprite.PlayAnimation(FGUpAnimation);
                return;
            }
            else if (keyboardState.IsKeyDown(Keys.Left) || keyboardState.IsKeyDown(Keys.A))
            {
                // Corner plays one pose per arrow key and goes back to idle when no key is held.
                // Locations without a branch here ignore the key.
                if (this.Location == GameConstants.LocationType.Corner)
                {
                    sprite.PlayAnimation(DDRLeftAnimation);

                }
                else if (this.Location == GameConstants.LocationType.Menu)
                {
                    // Only Menu sets movement, so Map never gets walking input from this method.
                    movement = -1f;
                    sprite.PlayAnimation(walkLeftAnimation);
                }
                return;
            }
            else if (keyboardState.IsKeyDown(Keys.Right) || keyboardState.IsKeyDown(Keys.D))
            {
                if (this.Location == GameConstants.LocationType.Corner)
                {
                    sprite.PlayAnimation(DDRRightAnimation);
                }
                else if (this.Location == GameConstants.LocationType.Menu)
                {
                    movement = 1f;
                    sprite.PlayAnimation(walkRightAnimation);
                }
                return;
            }
            else if (keyboardState.IsKeyDown(Keys.Up) || keyboardState.IsKeyDown(Keys.W))
            {
                if (this.Location == GameConstants.LocationType.Corner)
                {
                    sprite.PlayAnimation(DDRUpAnimation);
                }
                else if (this.Location == GameConstants.LocationType.Classroom)
                {
                    sprite.PlayAnimation(AttentiveAnimation);
                }
                return;
            }
            else if (keyboardState.IsKeyDown(Keys.Down) || keyboardState.IsKeyDown(Keys.S))
            {
                if (this.Location == GameConstants.LocationType.Corner)
                {
                    sprite.PlayAnimation(DDRDownAnimation);
                }
            }
            else if(keyboardState.IsKeyDown(Keys.Space))
            {
                // The guard keeps the start animation from restarting every frame while Space is
                // held. Releasing Space reaches the final else, which plays AttentiveAnimation, so
                // the distracted look only lasts while Space stays down.
                if(this.Location==GameConstants.LocationType.Classroom && this.sprite.Animation != this.DistractedAnimation && this.sprite.Animation != this.DistractedAnimationStart)
                {
                    sprite.PlayAnimation(DistractedAnimationStart);
                }
            }
            else
            {   
                if (this.Location == GameConstants.LocationType.Corner)
                {
                    sprite.PlayAnimation(idleAnimation);
                }
                else if (this.Location == GameConstants.LocationType.Classroom)
                {
                    sprite.PlayAnimation(AttentiveAnimation);
                }
            }
        }

        /// <summary>
        /// Input adds speed and AirDragFactor damps it every frame, so speed settles at a steady
        /// value. At 60 frames per second with movement 1, each frame adds 13000 / 60 ≈ 216.7, and
        /// v = (v + 216.7) * 0.58 settles near 299 pixels per second, about 5 pixels per frame.
        /// Because the drag is applied per frame, the steady speed depends on frame rate: at 30
        /// frames per second it is about 598.
        /// </summary>
        public void ApplyPhysics(GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            Vector2 previousPosition = Position;
            velocity.X += movement * MoveAcceleration * elapsed;
            velocity.Y = MathHelper.Clamp(velocity.Y + GravityAcceleration * elapsed, -MaxFallSpeed, MaxFallSpeed);
            velocity.X *= AirDragFactor;
            velocity.X = MathHelper.Clamp(velocity.X, -MaxMoveSpeed, MaxMoveSpeed);
            Position += velocity * elapsed;
            // Position is rounded to whole pixels. If the rounded X is unchanged, the step was
            // under about half a pixel and velocity is set to 0. At 60 frames per second this
            // happens once speed falls below about 30 pixels per second after release.
            Position = new Vector2((float)Math.Round(Position.X), (float)Math.Round(Position.Y));
            if (Position.X == previousPosition.X)
                velocity.X = 0;
            if (Position.Y == previousPosition.Y)
                velocity.Y = 0;
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // No flip effect is used; left and right facing come from separate animations.
            sprite.Draw(gameTime, spriteBatch, Position, 3f, SpriteEffects.None);
        }

    }
}
