/*
 * Defines two ways values can be compared: as strings or 32-bit integers.
 */
using System.Windows.Forms;

namespace FBScannerGridStyleControls
{
    public enum AutoFilterSortType
    {
        AsString,
        AsInt32
    }
}
