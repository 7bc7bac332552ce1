/*
 * Tab colours. SettingTabColor names the settings window's tabs in their order, so the selected
 * tab index converts to it. ConnectTabColor is the colour a device card hands to the window
 * capture dialog for its tab background, and TabColorConverter turns it into a WPF Color.
 */
using System.Windows;
using System.Windows.Media;

namespace garvafen.ViewModel
{
    public enum SettingTabColor
    {
        Tab_General = 0,
        Tab_Favorite = 1,
        Tab_About = 2
    }

    public enum ConnectTabColor
    {
        Default = 0
    }

    public static class TabColorConverter
    {
        /// <summary>
        /// Returns the boxed Color of a ConnectTabColor. Default is the system highlight colour,
        /// the capture dialog's own tab background.
        /// </summary>
        public static object Convert(object value)
        {
            switch ((ConnectTabColor)value)
            {
                case ConnectTabColor.Default:
                default:
                    return SystemColors.HighlightColor;
            }
        }
    }
}
