/*
 * Steps through a horizontal strip of equally sized frames cut from one texture and draws the
 * current frame. Animation holds a fixed description: texture, seconds per frame, looping, frame
 * count, the first frame's top-left corner and the frame size. AnimationPlayer tracks which frame
 * of one Animation is showing and how much time has built up, and its Draw call both advances and
 * draws. PlayAnimation must be called before Draw, which throws if no animation is set. Because
 * AnimationPlayer is a struct, each copy keeps its own frame index and time.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Cvillian
{
    internal class Animation
    {
        #region Fields

        private Texture2D texture;
        /// <summary>
        /// Seconds each frame stays on screen, compared against accumulated game time in
        /// AnimationPlayer.Draw.
        /// </summary>
        private float frameTime;
        private bool isLooping;
        private int frameCount;
        private int[] frameOrigin; // top left corner of the first animation frame
        private int frameWidth;
        private int frameHeight;

        #endregion
        #region Properties

        public Texture2D Texture
        {
            get => texture;
        }
        public float FrameTime
        {
            get => frameTime;
        }
        public bool IsLooping
        {
            get => isLooping;
        }
        public int FrameCount
        {
            get => frameCount;
        }
        public int[] FrameOrigin
        {
            get => frameOrigin;
        }
        public int FrameWidth
        {
            get => frameWidth;
        }
        public int FrameHeight
        {
            get => frameHeight;
        }

        #endregion
        #region Constructor

        public Animation ( Texture2D texture, float frameTime, bool isLooping, int frameCount, int[] frameOrigin, int frameWidth, int frameHeight )
        {
            this.texture = texture;
            this.frameTime = frameTime;
            this.isLooping = isLooping;
            this.frameCount = frameCount;
            this.frameOrigin = frameOrigin;
            this.frameWidth = frameWidth;
            this.frameHeight = frameHeight;
        }

        #endregion
    }
    internal struct AnimationPlayer
    {
        #region Fields

        private Animation animation;
        private int frameIndex;
        /// <summary>
        /// Seconds built up since the current frame began; leftover time carries over to later
        /// calls.
        /// </summary>
        private float time;

        #endregion
        #region Properties

        public Animation Animation
        {
            get => animation;
        }
        public int FrameIndex
        {
            get => frameIndex;
        }
        public Vector2 Origin
        {
            get
            {
                // Bottom-centre of a frame, so the position given to Draw is where the sprite's
                // bottom edge is centred.
                return new Vector2( Animation.FrameWidth / 2.0f, Animation.FrameHeight );
            }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Compares by reference, so calling again with the animation already playing keeps its
        /// frame and time, while a different animation restarts at frame 0.
        /// </summary>
        public void PlayAnimation ( Animation animation )
        {
            // Exit if we're already playing this animation
            if ( ( Animation == animation ) ) 
                return;
            // If it's a new animation, start at the first frame
            this.animation = animation;
            frameIndex = 0;
            time = 0.0f;
        }

        /// <summary>
        /// Frames sit side by side from FrameOrigin, so frame n starts n frame widths to the right:
        /// origin (0, 64), width 32 and frame 3 give a source X of 96 and a Y of 64.
        /// </summary>
        public void Draw ( GameTime gameTime, SpriteBatch spriteBatch, Vector2 position, float scale, SpriteEffects spriteEffects )
        {
            // Process passing time
            if ( Animation == null )
                throw new NotSupportedException( "No animation is currently playing." );
            time += (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Uses up whole frame times, so one long step can advance several frames: with
            // FrameTime 0.1 and 0.25 s built up, two frames advance and 0.05 remains. Looping
            // wraps past the last frame to 0, for example frame 4 of 5 goes to 0, while a
            // non-looping animation stays on its last frame.
            while ( time > Animation.FrameTime )
            {
                time -= Animation.FrameTime;

                // Advance the frame index; either wrap or clamp to the end
                if ( Animation.IsLooping )
                    frameIndex = ( FrameIndex + 1 ) % Animation.FrameCount;
                else
                    frameIndex = Math.Min( FrameIndex + 1, Animation.FrameCount - 1 );
            }

            // Calculate the source rectangle of the current frame
            Rectangle source = new Rectangle( Animation.FrameOrigin[0] + FrameIndex * Animation.FrameWidth, Animation.FrameOrigin[1], Animation.FrameWidth, Animation.FrameHeight );
            
            // Draw the current frame
            spriteBatch.Draw( Animation.Texture, position, source, Color.White, 0, Origin, scale, spriteEffects, 0f );
        }

        #endregion
    }
}
