/*
 * Holds one screen's background and a list of props, updates and draws them, and can overlay a
 * black fade that builds up over a given number of seconds. Props are drawn after the background
 * in list order, so later props cover earlier ones, and the fade covers everything. The fade only
 * advances inside Draw, so it only progresses while the location is being drawn.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Cvillian
{
    public class Location
    {

        IServiceProvider serviceProvider;
        Texture2D blackTexture;
        bool isFading;
        float fadeTime;

        float fadeCounter; //Goes from 0-1
        Texture2D background;
        List<Prop> props;

        ContentManager content;
        public bool IsFading => isFading;
        public float FadeCounter => fadeCounter;
        public Texture2D Background => background;
        public List<Prop> Props => props;

        public void AddProp(string filePath,
                            Vector2 position,
                            Rectangle sourceRect,
                            Vector2 origin,
                            float scale = 1f,
                            float rotation = 0f,
                            Vector2 movement = new Vector2())
        {
            // The prop is built with this location's service provider, so callers pass only
            // placement and motion values.
            this.props.Add(new Prop(this.serviceProvider, filePath, position, sourceRect, origin, scale, rotation, movement));
        }

        public void AddProp(Prop prop)
        {
            this.props.Add(prop);
        }

        //Content manager should be accessible to outside classes for Locations
        // which might need to load custom textures
        public ContentManager Content
        {
            get => content;
        }

        public Location(IServiceProvider serviceProvider, GraphicsDevice graphicsDevice, SpriteBatch spriteBatch, String backgroundImagePath)
        {
            content = new ContentManager(serviceProvider, "Content");
            this.background = content.Load<Texture2D>(backgroundImagePath);
            this.props = new List<Prop>();
            this.serviceProvider = serviceProvider;

            // This 1x1 black texture is stretched over the whole screen to make the fade overlay.
            blackTexture = new Texture2D(graphicsDevice, 1, 1);
            blackTexture.SetData(new Color[] { Color.Black });
        }

        public void Update(GameTime gameTime)
        {
            foreach (Prop prop in props)
                prop.Update(gameTime);
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(background, new Vector2(0, 0), Color.White);
            foreach (Prop prop in props)
                prop.Draw(gameTime, spriteBatch);

            // Draw faded transition
            if (isFading)
            {
                // Adds this frame's share of the fade. With fadeTime 3 at 60 frames per second,
                // each frame adds about 0.0056, so the counter reaches 1 after 3 seconds and then
                // stays at 1.
                this.fadeCounter += (float)gameTime.ElapsedGameTime.TotalSeconds / fadeTime;
                if (this.fadeCounter > 1)
                {
                    fadeCounter = 1;
                }
                // Multiplying white by fadeCounter also scales alpha, so the overlay goes from
                // invisible to opaque black.
                spriteBatch.Draw(blackTexture, new Rectangle(0, 0, GameConstants.ScreenWidth, GameConstants.ScreenHeight), Color.White * fadeCounter);
            }

        }

        public void FadeToBlack(float fadeTime = 3)
        {
            // Calling this during a fade changes the speed but keeps the current counter; only
            // ResetFade sets it back to 0.
            this.fadeTime = fadeTime;
            this.isFading = true;
        }
        public void ResetFade()
        {
            isFading = false;
            fadeCounter = 0;
        }

    }
}
