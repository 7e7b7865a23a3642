using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Cvillian
{
    /// <summary>
    /// A class that contains robust and flexible data for static images. Allows the programmer to specify
    /// things like image file, position, exact rectangle within an image, origin, scale, rotation,
    /// velocity, color, and transparency.
    /// </summary>
    public class Prop
    {

        // Fields
        #region Created Variables
        private Texture2D image;
        private Vector2 position;
        private Rectangle sourceRect;
        private Vector2 origin;
        private float scale;
        private float rotation;
        private Vector2 velocity;
        private Color color;
        private float transparency;
        private ContentManager content;
        #endregion

        // Properties
        #region Getters and Setters

        /// <summary>
        /// Gets and sets the image of a prop.
        /// </summary>
        public Texture2D Image { get => image; set => image = value; }

        /// <summary>
        /// Gets and sets the position of a prop, read rounded to the nearest pixel.
        /// </summary>
        public Vector2 Position { get => new Vector2((float)Math.Round(position.X), (float)Math.Round(position.Y)); set => position = value; }

        /// <summary>
        /// Gets and sets the sourceRect of a prop.
        /// </summary>
        public Rectangle SourceRect { get => sourceRect; set => sourceRect = value; }

        /// <summary>
        /// Gets the rotation of a prop.
        /// </summary>
        public float Rotation  { get => rotation; }

        /// <summary>
        /// Gets and sets the velocity of a prop.
        /// </summary>
        public Vector2 Velocity { get => velocity; set => velocity = value; }

        /// <summary>
        /// Gets and sets the color of a prop.
        /// </summary>
        public Color Color { get => color; set => color = value; }

        /// <summary>
        /// Gets and sets the transparency of a prop.
        /// </summary>
        public float Transparency { get => transparency; set => transparency = value; }

        /// <summary>
        /// Gets the content of the prop.
        /// </summary>
        public ContentManager Content { get => content; }

        #endregion

        // Constructors
        #region Constructors

        /// <summary>
        /// Creates and instantiates the variables for a prop directly from a file path.
        /// </summary>
        /// <param name="serviceProvider"> Specifies how the GameService location will be managed. </param>
        /// <param name="filePath"> Marks the file path for the image being loaded. </param>
        /// <param name="position"> Specifies the position of the prop. </param>
        /// <param name="sourceRect"> Specifies which spot to take the image from. </param>
        /// <param name="origin"> Specifies where the image will instantiate around. </param>
        /// <param name="scale"> Specifies how much the prop will be scaled. </param>
        /// <param name="rotation"> Specifies how much the prop will be rotated in radians. </param>
        /// <param name="velocity"> Specifies a physical velocity for the prop. </param>
        /// <param name="color"> Specifies the color the image will be. </param>
        /// <param name="transparency"> Specifies how transparent the image will be shown as. </param>
        public Prop(
            IServiceProvider serviceProvider, string filePath, Vector2 position,
            Rectangle sourceRect, Vector2 origin = default, float scale = 1.0f,
            float rotation = 0.0f, Vector2 velocity = default, Color color = default, float transparency = 0)
        {
            // Each prop owns its own ContentManager rooted at "Content", so its loads are not
            // shared with the game's main content manager and unloading one leaves the others
            // untouched.
            content = new ContentManager(serviceProvider, "Content");
            // The file path is relative to the Content root and has no extension, as the MonoGame
            // content pipeline expects.
            image = content.Load<Texture2D>(filePath);
            this.position = position;
            this.sourceRect = sourceRect;
            this.scale = scale;
            this.rotation = rotation;
            this.origin = origin;
            this.velocity = velocity;
            // A default Color is transparent black, which would make the prop invisible, so an
            // unspecified color falls back to White, which leaves the texture untinted.
            if (color == default(Color)) this.color = Color.White;
            else this.color = color;
            this.transparency = transparency;
        }

        /// <summary>
        /// Creates and instantiates the variables for a prop directly from a texture2D.
        /// </summary>
        /// <param name="serviceProvider"> Specifies how the GameService location will be managed. </param>
        /// <param name="texture"> The texture2D used in the prop. </param>
        /// <param name="position"> Specifies the position of the prop. </param>
        /// <param name="sourceRect"> Specifies which spot to take the image from. </param>
        /// <param name="origin"> Specifies where the image will instantiate around. </param>
        /// <param name="scale"> Specifies how much the prop will be scaled. </param>
        /// <param name="rotation"> Specifies how much the prop will be rotated in radians. </param>
        /// <param name="velocity"> Specifies a physical velocity for the prop. </param>
        /// <param name="color"> Specifies the color the image will be. </param>
        /// <param name="transparency"> Specifies how transparent the image will be shown as. </param>
        public Prop(
            IServiceProvider serviceProvider, Texture2D texture, Vector2 position,
            Rectangle sourceRect, Vector2 origin = default, float scale = 1.0f,
            float rotation = 0.0f, Vector2 velocity = default, Color color = default, float transparency = 0)
        {
            // A content manager is still created here even though the texture is passed in, so the
            // Content property is never null for either constructor.
            content = new ContentManager(serviceProvider, "Content");
            image = texture;
            this.position = position;
            this.sourceRect = sourceRect;
            this.scale = scale;
            this.rotation = rotation;
            this.origin = origin;
            this.velocity = velocity;
            // Same fallback as the file-path constructor: default (transparent black) becomes
            // White so the prop stays visible.
            if (color == default(Color)) this.color = Color.White;
            else this.color = color;
            this.transparency = transparency;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Updates the position of the prop based on the velocity and elapsed time.
        /// </summary>
        /// <param name="gameTime"> Captures a snapshot of the timing fields in the XNA Framework Game class. </param>
        public void Update(GameTime gameTime)
        {
            // Velocity is in pixels per millisecond, not per second. For example, a velocity of
            // (0.1, 0) over a 16 ms frame moves the prop about 1.6 pixels.
            // The exact position is kept, so steps smaller than a pixel add up; Position and Draw
            // round it, which keeps sprites on whole pixels.
            position += (float)gameTime.ElapsedGameTime.TotalMilliseconds * velocity;
        }

        /// <summary>
        /// Draws the image to the screen, along with its image, rectangle, color, rotation, position, and size.
        /// </summary>
        /// <param name="gameTime"> Captures a snapshot of the timing fields in the XNA Framework Game class. </param>
        /// <param name="spriteBatch"> Prepares a sprite on the batch for drawing. </param>
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // Transparency runs from 0 (opaque) to 1 (invisible); the color is multiplied by 1
            // minus it. A transparency of 0.25 draws the prop at 75% of its color and alpha.
            spriteBatch.Draw(image, Position, sourceRect, color * (1.0f - transparency),rotation, origin, scale, SpriteEffects.None, 0);
        }

        #endregion
    }
}
