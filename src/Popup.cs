/*
 * Shows a text box of word-wrapped lines centred on the screen, optionally paging through a list
 * of strings. Text is split at single spaces and packed greedily into lines no wider than
 * popupWidth minus twice popupMargin, and the line count drives the vertical layout in Draw.
 * Update advances one page on each fresh Enter press and hides the box when the pages run out. The
 * exit hint shows only for a first popup, and only until the first Enter press.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using System;
using Microsoft.Xna.Framework.Input.Touch;

namespace Cvillian
{
    public class Popup
    {

        static string exitString = "Press the \"Enter\" key to close";

        /// <summary>
        /// Kept equal to the number of wrapped lines; Draw uses it to centre the block vertically.
        /// </summary>
        int numLines;
        List<string> textList = new List<string>();

        /// <summary>
        /// The index of the next page to show. It starts at 1 because the list constructor has
        /// already wrapped textList[0].
        /// </summary>
        int textListIndex=1;

        bool display;
        bool firstPopup;

        List<string> stringLineList = new List<string>();
        Color textColor;

        public int TextListIndex => textListIndex;
        public bool Display => display;

        SpriteFont font;
        SpriteFont exitFont;
        Vector2 exitStringSize;
        Vector2 exitStringPosition;

        /// <summary>
        /// Half the height of "U" in the text font; Draw builds its line spacing from multiples of
        /// it.
        /// </summary>
        float textSpacingVertical;

        Texture2D boxTexture;
        static Rectangle boxSourceRect = new Rectangle(0, 0, GameConstants.popupWidth, GameConstants.popupHeight);
        Vector2 boxPosition;
        
        public void setToDisplay()
        {
            display = true;
        }
        
        /// <summary>
        /// Used by Update to replace the lines for each new page. The first word of a line is
        /// always taken, even if it alone is too wide, so each pass of the outer loop uses at least
        /// one word and the loop ends. The width test measures the line plus the next word without
        /// its trailing space, which matches the line after TrimEnd.
        /// </summary>
        public void setText(string text)
        {
            
            this.stringLineList = new List<string>();
            numLines = 0;
            // A run of spaces gives empty words, and each one adds one extra space; empty text
            // still gives one empty line.
            string[] words = text.Split(" ");

            int i = 0;
            //While we haven't split each word into a string
            while (i < words.Length)
            {
                string currentString = "";

                //Create strings of words that fit into the desired length
                while (i < words.Length && (currentString == "" ||
                      font.MeasureString(currentString + words[i]).X < GameConstants.popupWidth - GameConstants.popupMargin * 2))
                {
                    currentString = currentString + words[i] + " ";
                    i++;
                }
                //We've reached a width where no more words will fit, so center the measured string and draw it
                numLines += 1;
                currentString = currentString.TrimEnd(); //Remove the unnecessary whitespace at the end
                stringLineList.Add(currentString);
            }
        }


        public void Hide()
        {
            this.display = false;
        }


        public Popup(IServiceProvider serviceProvider, String text, SpriteFont font, bool display, Vector2 boxPosition=new Vector2(),
                     bool firstPopup = false, Color textColor = new Color())
        {
            ContentManager content = new ContentManager(serviceProvider, "Content");

            boxTexture = content.Load<Texture2D>("Assets/Icons/windowLarge");

            this.font = font;
            this.textSpacingVertical = font.MeasureString("U").Y / 2;
            
            string[] words = text.Split(" ");

            int i = 0;
            //While we haven't split each word into a string
            while(i < words.Length)
            {
                string currentString = "";
      
                //Create strings of words that fit into the desired length
                while (i < words.Length && (currentString == "" ||
                      font.MeasureString(currentString + words[i]).X < GameConstants.popupWidth - GameConstants.popupMargin*2))
                {
                    currentString = currentString + words[i] + " ";
                    i++;
                }
                //We've reached a width where no more words will fit, so center the measured string and draw it
                numLines += 1;
                currentString = currentString.TrimEnd(); //Remove the unnecessary whitespace at the end
                stringLineList.Add(currentString);
            }
            
            this.display = display;
            // The default (0, 0) means the box is centred on the screen, so a box at exactly (0,
            // 0) cannot be requested.
            this.boxPosition = boxPosition == new Vector2() ? 
                                    new Vector2(GameConstants.ScreenWidth/2 - GameConstants.popupWidth /2, GameConstants.ScreenHeight/2 - GameConstants.popupHeight/2)
                                    : boxPosition;
            
            this.exitFont = content.Load<SpriteFont>("Assets/Fonts/GeneralExtraSmall");

            this.exitStringSize = exitFont.MeasureString(exitString);

            // The hint is centred on the screen width, not on the box, and its top sits
            // popupMargin above the box's bottom edge.
            this.exitStringPosition = new Vector2(GameConstants.ScreenWidth / 2 - exitStringSize.X / 2, 
                                    this.boxPosition.Y + GameConstants.popupHeight - GameConstants.popupMargin);
            
            this.firstPopup = firstPopup;
            // A default Color, with all channels 0, is replaced by orange.
            this.textColor = textColor == new Color() ? Color.Orange : textColor;
            
        }
        /// <summary>
        /// Needs a non-empty list, because textList[0] is wrapped at once and indexing an empty
        /// list throws. The list is kept by reference, so pages added to it later are still reached
        /// by Update.
        /// </summary>
        public Popup(IServiceProvider serviceProvider, List<string> textList, SpriteFont font, bool display, Vector2 boxPosition = new Vector2(),
                     bool firstPopup = false, Color textColor = new Color())
        {
            ContentManager content = new ContentManager(serviceProvider, "Content");

            boxTexture = content.Load<Texture2D>("Assets/Icons/windowLarge");
            this.font = font;


            this.textSpacingVertical = font.MeasureString("U").Y / 2;
            this.textList = textList;

            string[] words = textList[0].Split(" ");

            int i = 0;
            //While we haven't split each word into a string
            while (i < words.Length)
            {
                string currentString = "";

                //Create strings of words that fit into the desired length
                while (i < words.Length && (currentString == "" ||
                      font.MeasureString(currentString + words[i]).X < GameConstants.popupWidth - GameConstants.popupMargin * 2))
                {
                    currentString = currentString + words[i] + " ";
                    i++;
                }
                //We've reached a width where no more words will fit, so center the measured string and draw it
                numLines += 1;
                currentString = currentString.TrimEnd(); //Remove the unnecessary whitespace at the end
                stringLineList.Add(currentString);
            }

            this.display = display;
            this.boxPosition = boxPosition == new Vector2() ?
                                    new Vector2(GameConstants.ScreenWidth / 2 - GameConstants.popupWidth / 2, GameConstants.ScreenHeight / 2 - GameConstants.popupHeight / 2)
                                    : boxPosition;

            this.exitFont = content.Load<SpriteFont>("Assets/Fonts/GeneralExtraSmall");

            this.exitStringSize = exitFont.MeasureString(exitString);

            this.exitStringPosition = new Vector2(GameConstants.ScreenWidth / 2 - exitStringSize.X / 2,
                                    this.boxPosition.Y + GameConstants.popupHeight - GameConstants.popupMargin);

            this.firstPopup = firstPopup;
            this.textColor = textColor == new Color() ? Color.Orange : textColor;
        }


        public void Update(KeyboardState keyboardState, KeyboardState previousKeyboardState)
        {
            // Compared with the previous frame's state, so holding Enter advances only one page.
            if (keyboardState.IsKeyDown(Keys.Enter) && !previousKeyboardState.IsKeyDown(Keys.Enter) )
            {
                firstPopup = false;
                // With three pages, the constructor shows page 0 and the index is 1. Enter then
                // shows page 1, then page 2, and the fourth press finds index 3 equal to Count and
                // hides the box. A popup built from a single string has an empty list and hides on
                // the first press.
                if ( textList.Count > 0 && textListIndex < textList.Count)
                {
                    this.setText(textList[textListIndex]);
                    textListIndex++;
                }
                else
                {
                    this.Hide();
                }
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            if (display)
            {
                spriteBatch.Draw(boxTexture, boxPosition, boxSourceRect, Color.White);
               

                int middleOffset = numLines / 2;
                float currentStringSizeX, currentOffsetVertical, middleAppropriateOffset;

                float i = 0;
                foreach (string stringLine in stringLineList)
                {
                    
                   

                    //Center  the popup string 
                    currentStringSizeX = font.MeasureString(stringLine).X;

                    // With s = textSpacingVertical, an odd count uses 3s spacing with the middle
                    // line centred: 3 lines get offsets -3s, 0 and 3s. An even count uses 2.5s
                    // spacing plus a 1.5s shift: 2 lines get -s and 1.5s, with middleOffset from
                    // integer division (4 lines give 2).
                    currentOffsetVertical = i - middleOffset;
                    if (numLines % 2 == 1) //Odd -> Not middle, but above middle
                    {
                        middleAppropriateOffset = currentOffsetVertical * (textSpacingVertical *3);
                    }
                    else //Even -> Middle
                    {
                        middleAppropriateOffset = currentOffsetVertical * (textSpacingVertical * 2.5f) + (textSpacingVertical * 1.5f);
                    }

                   
                    // Horizontal centring uses the screen width, not boxPosition.X, so the lines
                    // sit inside the box only when the box is centred horizontally.
                    spriteBatch.DrawString(
                        font,
                        stringLine,
                        //Center -> Screen Width and Height center - string width and height center
                        new Vector2(GameConstants.ScreenWidth / 2 - (currentStringSizeX / 2), 
                                boxPosition.Y + GameConstants.popupHeight / 2 - textSpacingVertical + (middleAppropriateOffset)), //Vertical center

                        textColor);
                    i++;
                }
                if (firstPopup)
                {
                    spriteBatch.DrawString(
                        exitFont,
                        exitString,
                        exitStringPosition,
                        textColor);
                }

            }

            
        }

    }
}
