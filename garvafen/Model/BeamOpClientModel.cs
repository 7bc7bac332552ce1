/*
 * Holds one process-wide ObservableCollection of nint values, created on the first read of
 * BeamOpClientList and shared by every caller after that.
 */
using System.Collections.ObjectModel;

namespace garvafen.Model
{
    class BeamOpClientModel
    {
        private static ObservableCollection<nint> beamopclientlist;
        public static ObservableCollection<nint> BeamOpClientList
        {
            get
            {
                // There is no setter, so once created the same collection instance is returned on
                // every read.
                if (beamopclientlist == null)
                {
                    beamopclientlist = new ObservableCollection<nint>();
                }
                return beamopclientlist;
            }
        }
    }
}
