/*
 * Draws the tray icon's context menu (NotifyIconWrapper) with the system's professional look,
 * without the rounded edges and the border around the item list.
 */
using System.Windows.Forms;

namespace garvafen.ViewModel
{
    public class renderer : ToolStripProfessionalRenderer
    {
        public renderer()
        {
            RoundedEdges = false;
        }
    }
}
