using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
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
        internal Dictionary<GameConstants.LocationType, Location> locations;

        /// <summary>
        /// The Map's places, left to right; the player stands at the chosen one.
        /// </summary>
        static GameConstants.LocationType[] places = { GameConstants.LocationType.Classroom, GameConstants.LocationType.Corner,
                                                       GameConstants.LocationType.Runk, GameConstants.LocationType.Upgrades };
        static string[] placeNames = { "Classroom", "Corner", "Runk", "Upgrades" };
        internal int chosenPlace;

        static Vector2 menuPosition = new Vector2(GameConstants.ScreenWidth / 2, 300);

        // Happiness sits under the "Happiness" label that DDR draws; hunger and knowledge stack
        // above it, each row 60 pixels apart.
        static int gaugeX = GameConstants.ScreenWidth - GameConstants.gaugeWidth - 10;
        static int gaugeY = GameConstants.ScreenHeight - GameConstants.gaugeHeight - 10;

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

            happinessGauge = new Gauge(Services, new Vector2(gaugeX, gaugeY), Color.Gold, 10);
            hungerGauge = new Gauge(Services, new Vector2(gaugeX, gaugeY - 60), Color.Orange, 10);
            knowledgeGauge = new Gauge(Services, new Vector2(gaugeX, gaugeY - 120), Color.DeepSkyBlue, 0);

            player = new Player(Services, menuPosition, knowledgeGauge, hungerGauge, happinessGauge);
            player.Location = GameConstants.LocationType.Menu;

            locations = new Dictionary<GameConstants.LocationType, Location>();
            foreach (GameConstants.LocationType type in new[] { GameConstants.LocationType.Menu, GameConstants.LocationType.Map })
                locations[type] = new Location(Services, GraphicsDevice, spriteBatch, "Assets/Backgrounds/" + type);
        }

        protected override void Update(GameTime gameTime)
        {
            Update(gameTime, Keyboard.GetState());
            base.Update(gameTime);
        }

        /// <summary>
        /// One frame of the game with the given keys held.
        /// </summary>
        internal void Update(GameTime gameTime, KeyboardState keyboardState)
        {
            this.keyboardState = keyboardState;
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
            }
            player.Update(gameTime, keyboardState);
            locations[player.Location].Update(gameTime);
            previousKeyboardState = keyboardState;
        }

        bool Pressed(Keys key) => keyboardState.IsKeyDown(key) && !previousKeyboardState.IsKeyDown(key);

        void UpdateMap()
        {
            if (Pressed(Keys.Left) && chosenPlace > 0)
                chosenPlace--;
            else if (Pressed(Keys.Right) && chosenPlace < places.Length - 1)
                chosenPlace++;
            player.Position = PlacePosition(chosenPlace);

            if (Pressed(Keys.Escape))
                GoTo(GameConstants.LocationType.Menu);
        }

        static Vector2 PlacePosition(int place) => new Vector2(100 + place * 140, 150);

        /// <summary>
        /// Changes the screen, and puts the player where that screen shows it.
        /// </summary>
        void GoTo(GameConstants.LocationType location)
        {
            player.Location = location;
            if (location == GameConstants.LocationType.Menu)
                player.Reset(menuPosition);
            else if (location == GameConstants.LocationType.Map)
                player.Position = PlacePosition(chosenPlace);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            spriteBatch.Begin(samplerState: SamplerState.PointClamp);
            Location location = locations[player.Location];
            location.Draw(gameTime, spriteBatch);
            switch (player.Location)
            {
                case GameConstants.LocationType.Menu:
                    DrawCentred(generalFont, player.YearToString(player.Year) + " Year", 60, Color.White);
                    DrawCentred(generalFontSmall, "Press \"Enter\" to start", 110, Color.White);
                    break;
                case GameConstants.LocationType.Map:
                    DrawMap(gameTime);
                    break;
            }
            if (!location.IsFading)
                player.Draw(gameTime, spriteBatch);
            spriteBatch.End();
            base.Draw(gameTime);
        }

        void DrawMap(GameTime gameTime)
        {
            for (int i = 0; i < places.Length; i++)
            {
                Vector2 size = generalFontSmall.MeasureString(placeNames[i]);
                spriteBatch.DrawString(generalFontSmall, placeNames[i], PlacePosition(i) + new Vector2(-size.X / 2, 5),
                                       i == chosenPlace ? Color.Yellow : Color.White);
            }
            string[] lines = { player.YearToString(player.Year) + " Year", "Days left: " + player.DaysLeft,
                               "Activities left: " + player.ActivitiesLeft, "Lectures attended: " + player.LectureAttendance };
            for (int i = 0; i < lines.Length; i++)
                spriteBatch.DrawString(generalFontSmall, lines[i], new Vector2(10, 220 + i * 30), Color.White);
            DrawGauge(knowledgeGauge, "Knowledge", new Vector2(gaugeX, gaugeY - 120), gameTime);
            DrawGauge(hungerGauge, "Hunger", new Vector2(gaugeX, gaugeY - 60), gameTime);
            DrawGauge(happinessGauge, "Happiness", new Vector2(gaugeX, gaugeY), gameTime);
        }

        /// <summary>
        /// Draws a small gauge with its label just above the gauge's position.
        /// </summary>
        void DrawGauge(Gauge gauge, string label, Vector2 gaugePosition, GameTime gameTime)
        {
            spriteBatch.DrawString(generalFontSmall, label, gaugePosition + new Vector2(0, -20), Color.White);
            gauge.Draw(gameTime, spriteBatch);
        }

        void DrawCentred(SpriteFont font, string text, float y, Color color)
        {
            spriteBatch.DrawString(font, text, new Vector2(GameConstants.ScreenWidth / 2 - font.MeasureString(text).X / 2, y), color);
        }
    }
}
