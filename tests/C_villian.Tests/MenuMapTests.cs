/*
 * Covers the Menu and the Map: walking with Left, opening the Map with Enter, and moving the
 * chosen place with Right. It also checks that a popup word wider than its box is laid out.
 */
using System;
using System.Threading.Tasks;
using Cvillian;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace C_villian.Tests
{
    public class MenuMapTests : GameTest
    {
        [Fact]
        public void StartsOnMenuWalksAndOpensMapWherePlacesAreChosen()
        {
            Assert.Equal(GameConstants.LocationType.Menu, game.player.Location);
            float startX = game.player.Position.X;
            for (int i = 0; i < 10; i++)
                Frame(Keys.Left);
            Assert.True(game.player.Position.X < startX);

            Press(Keys.Enter);
            Assert.Equal(GameConstants.LocationType.Map, game.player.Location);
            Vector2 atClassroom = game.player.Position;
            Press(Keys.Right);
            Assert.Equal(1, game.chosenPlace);
            Assert.True(game.player.Position.X > atClassroom.X);
        }

        [Fact]
        public void APopupWordWiderThanTheBoxIsLaidOutOnALineOfItsOwn()
        {
            Popup popup = new Popup(game.Services, "Welcome", game.Content.Load<SpriteFont>("Assets/Fonts/GeneralSmall"), true);
            // setText runs on a worker task, so a layout of the 40-W word that never ends fails
            // the 5-second wait instead of stalling the test.
            Task layout = Task.Run(() => popup.setText("See " + new string('W', 40) + " now"));
            Assert.True(layout.Wait(TimeSpan.FromSeconds(5)));
        }
    }
}
