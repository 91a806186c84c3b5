/*
 * Hands out a static, shared sequence of small tile offsets for placing forms; ResetTileOffset
 * restarts it.
 */
using System.Resources;
using System.Windows.Forms;

namespace DalteNex.GuiUtil
{
    public sealed class GuiInfo
    {
        #region offsets
        public const int FormOffsetModulus = 8;

        private static int formOffsetCounter = -FormOffsetModulus / 2;

        public static void ResetTileOffset()
        {
            formOffsetCounter = -FormOffsetModulus / 2;
        }

        public static int GetNextTileOffset()
        {
            int ret = formOffsetCounter;
            // Sequence: -4, -3, -2, -1, 0, 1 up to 7, then wraps to 0, so after the first pass
            // values stay in 0 to 7.
            formOffsetCounter = (formOffsetCounter + 1) % FormOffsetModulus;
            return ret;
        }
        #endregion offsets
    }
}
