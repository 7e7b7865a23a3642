using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Cvillian
{
    /// <summary>
    /// Assigns a string name, string description, and prop icon to an upgrade, 
    /// this data is used to better see how the upgrades will be used in game,
    /// and whether or not they are worth purchasing.
    /// </summary>
    public class Upgrade
    {

        // Fields
        #region Created Variables

        /// <summary>
        /// Assigns the string names, string descriptions, and prop icons to an upgrade, 
        /// this data is used to better see how the upgrades will be used in game,
        /// and whether or not they are worth purchasing.
        /// </summary>
        private string name;
        /// <summary>
        /// The description is shown with the name so the player can judge an upgrade before buying
        /// it.
        /// </summary>
        private string description;
        private Prop icon;
        #endregion

        // Properties
        #region Getters and Setters

        /// <summary>
        /// Gets the upgrade name.
        /// </summary>
        public string Name { get => name; }

        /// <summary>
        /// Gets the upgrade description.
        /// </summary>
        public string Description { get => description; }

        /// <summary>
        /// Gets the upgrade icon.
        /// </summary>
        public Prop Icon { get => icon; }



        #endregion

        // Constructor
        #region Constructor

        /// <summary>
        /// Assigns a string name, string description, and prop icon to an upgrade object.
        /// </summary>
        /// <param name="name"> The name of the upgrade object. </param>
        /// <param name="description"> The description of the upgrade object. </param>
        /// <param name="icon"> The icon to visualize the upgrade object with. </param>
        public Upgrade(string name, string description, Prop icon)
        {
            // Name, description and icon are set only here; there are no setters, so an upgrade
            // cannot be changed after it is created.
            this.name = name;
            this.description = description;
            this.icon = icon;
        }

        #endregion
    }
}
