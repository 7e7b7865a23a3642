/*
 * Draws a cell-based stat bar. It first draws an empty gauge texture, then redraws the same
 * texture through a cropped source rectangle, tinted, to show the fill. Small gauges fill left to
 * right over 20 cells, with a dim grey block at the right end for cells removed by ReducedMax. Big
 * gauges fill bottom to top over 30 cells. The half-cell blink and the flashing mode are both
 * timed by the first 500 ms of each game-time second.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Cvillian
{
    public class Gauge
    {

        Vector2 position;
        Texture2D blankGaugeTexture;

        /// <summary>
        /// Tint for the fill only; the empty frame is drawn in white and the removed cells in
        /// DimGray.
        /// </summary>
        Color color;

        //Number (out of 20) of cells removed from the green section to reduce its gauge
        int reducedMax;

        //If the gauge is on the half cell value, it will blink every second, if this is true 
        bool blinksForHalfCell;

        //For lectures, flash the gauge bar's value, then set it to 0, then back
        bool isFlashing;

        //Big gauge is happiness & hunger, small gauge is knowledge
        bool bigGauge;

        // out of 20 or out of 30 if bigGauge is true
        // has to be a value that is a multiple of 0.5f
        float filledPortion;

        public Color Color
        {
            get { return color; }
            set { color = value; }
        }

        public int ReducedMax
        {
            get { return reducedMax; }
            set { reducedMax = value; }
        }

        public bool BlinksForHalfCell
        {
            get { return blinksForHalfCell; }
            set { blinksForHalfCell = value; }
        }

        public bool IsFlashing
        {
            get { return isFlashing; }
            set{ isFlashing = value; }
        }

        public float FilledPortion
        {
            get { return filledPortion; }
            set
            {
                // Values at or below zero become 0. Unlike the constructor, the setter stores
                // values unrounded. A small gauge caps at 20 - reducedMax, so with reducedMax 3 a
                // value of 19 is stored as 17. Raising ReducedMax later does not re-clamp a stored
                // value.
                if (value > 0f)
                {
                    if (bigGauge)
                        filledPortion = Math.Min(value, 30f);
                    else
                        filledPortion = Math.Min(value, 20 - reducedMax);
                }
                else
                    filledPortion = 0f;
            }
        }


        public Gauge (IServiceProvider serviceProvider, Vector2 position, Color color, float filledPortion=30f, bool blinksForHalfCell=false, 
                                                     bool isFlashing=false, bool bigGauge=false)
        {
            ContentManager content = new ContentManager(serviceProvider, "Content");
            this.bigGauge = bigGauge;
            // Rounds down to a half-cell step: 7.8 / 0.5 = 15.6, floored to 15, times 0.5 gives
            // 7.5. Only the top is capped here, so the default 30 becomes 20 for a small gauge.
            float roundedFilledPortion = (float)Math.Floor(filledPortion / 0.5f) * 0.5f;

            if (this.bigGauge)
            {
                blankGaugeTexture = content.Load<Texture2D>("Assets/Gauges/GaugeEmptyBig");
                roundedFilledPortion = Math.Min(roundedFilledPortion, 30f);
            }
            else
            {
                blankGaugeTexture = content.Load<Texture2D>("Assets/Gauges/GaugeEmpty");
                roundedFilledPortion = Math.Min(roundedFilledPortion, 20f);
            }

            this.position = position;
            this.color = color;
            this.filledPortion = roundedFilledPortion;
            this.blinksForHalfCell = blinksForHalfCell;
            this.isFlashing = isFlashing;
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            //Multiple of 0.5f
            float roundedFilledPortion = (float)Math.Floor(filledPortion / 0.5f) * 0.5f;

            // Every later draw call overlays part of this same texture on top of the white frame.
            spriteBatch.Draw(blankGaugeTexture, position, Color.White);

            if (!isFlashing)        //Normal
            {
                if (bigGauge)
                {
                    // Each whole cell is 10 pixels, plus one extra pixel, and the slice is
                    // anchored to the bottom. A fill of 12.5 gives 12 * 10 + 1 = 121 pixels,
                    // starting 121 pixels above the bottom edge, so the bar grows upward.
                    spriteBatch.Draw(blankGaugeTexture,
                                     new Vector2(position.X, position.Y + GameConstants.gaugeLargeHeight - ((int)roundedFilledPortion * 10 + 1)),
                                     new Rectangle(0, 0, GameConstants.gaugeLargeWidth, (int)roundedFilledPortion * 10 + 1),
                                     color);
                }
                else
                {
                    // The same width rule is applied horizontally from the left edge; a half cell
                    // is not shown here.
                    spriteBatch.Draw(blankGaugeTexture,
                                     position,
                                     new Rectangle(0, 0, (int)roundedFilledPortion * 10 + 1, GameConstants.gaugeHeight),
                                     color);
                    if (reducedMax > 0)
                    {
                        // Anchored to the right edge: reducedMax 3 gives a 31-pixel slice starting
                        // 31 pixels in from the right.
                        spriteBatch.Draw(blankGaugeTexture,
                                        new Vector2(position.X + GameConstants.gaugeWidth - (reducedMax * 10 + 1), position.Y),
                                        new Rectangle(0, 0, reducedMax * 10 + 1, GameConstants.gaugeHeight),
                                        Color.DimGray);
                    }
                }


                if (roundedFilledPortion % 1f != 0)
                {
                    // Milliseconds is the part of the current second, so the extra cell is shown
                    // for 0–499 ms and hidden for 500–999 ms. With BlinksForHalfCell false the
                    // half cell never shows and the bar looks rounded down.
                    if (gameTime.TotalGameTime.Milliseconds < 500 && blinksForHalfCell)
                    {
                        // For a fill of 12.5 on a big gauge, one 10-pixel cell is drawn from 131
                        // to 121 pixels above the bottom, just over the fill. On a small gauge the
                        // whole fill is redrawn 131 pixels wide instead of 121.
                        if (bigGauge)
                        {
                            spriteBatch.Draw(blankGaugeTexture,
                                             new Vector2(position.X, position.Y + GameConstants.gaugeLargeHeight - ((int)roundedFilledPortion * 10 + 11)),
                                             new Rectangle(0, 0, GameConstants.gaugeLargeWidth, 10),
                                             color);
                        }
                        else
                            spriteBatch.Draw(blankGaugeTexture,
                                             position,
                                             new Rectangle(0, 0, (int)roundedFilledPortion * 10 + 11, GameConstants.gaugeHeight),
                                             color);
                    }
                }
            }
            else        //Flashing: set filled portion to 0 then back
            {
                // The source rectangle has zero height (zero width for small gauges), so no fill
                // is drawn in this half of the cycle.
                if (bigGauge)
                {
                    spriteBatch.Draw(blankGaugeTexture,
                                     position,
                                     new Rectangle(0, 0, GameConstants.gaugeLargeWidth, 0),
                                     color);
                }
                else
                {
                    spriteBatch.Draw(blankGaugeTexture,
                                     position,
                                     new Rectangle(0, 0, 0, GameConstants.gaugeHeight),
                                     color);
                }

                // For the first 500 ms of each second the full gauge is drawn in the tint,
                // ignoring filledPortion and reducedMax, so the bar alternates between full and
                // empty.
                if (gameTime.TotalGameTime.Milliseconds < 500)
                {
                    if (bigGauge)
                        spriteBatch.Draw(blankGaugeTexture,
                                         position,
                                         new Rectangle(0, 0, GameConstants.gaugeLargeWidth, GameConstants.gaugeLargeHeight),
                                         color);
                    else
                        spriteBatch.Draw(blankGaugeTexture,
                                         position,
                                         new Rectangle(0, 0, GameConstants.gaugeWidth, GameConstants.gaugeHeight),
                                         color);
                }
            }
        }

    }
}
