/*
 * Shows the wait cursor from construction until Dispose, then restores the cursor that was current
 * before.
 */
using System;
using System.Windows.Forms;

namespace DalteNex.GuiUtil {
//++
// WaitCursor
//--
public class WaitCursor : IDisposable {
    Cursor _wasCursor;
    public WaitCursor() {
        _wasCursor = Cursor.Current;
        Cursor.Current = Cursors.WaitCursor;
        }
    public void Dispose() {
        Cursor.Current = _wasCursor;
        }
    }
} // DalteNex.GuiUtil
