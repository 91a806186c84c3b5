/*
 * Holds six StringHash tables, each tagged UserOption, for saved form widths, heights, X and Y
 * positions, and maximized and topmost states.
 */
using System.Windows.Forms;

using DalteNex.Util;

namespace DalteNex.GuiUtil
{
    #region class SmartFormOptions

    public class SmartFormOptions : IOptionSet
    {
        [UserOption]
        public StringHash SavedWidths = new StringHash();
        [UserOption]
        public StringHash SavedHeights = new StringHash();
        [UserOption]
        public StringHash SavedPositionsX = new StringHash();
        [UserOption]
        public StringHash SavedPositionsY = new StringHash();
        [UserOption]
        public StringHash SavedMaximized = new StringHash();
        [UserOption]
        public StringHash SavedTopmost = new StringHash();
    }
    #endregion SmartFormOptions
}
