/*
 * Holds marker editing state for one CADImage: marker collections keyed by ulong handle, the
 * active marker, private marker and selection lists, and enabled and dirty flags. A new session
 * starts enabled and not dirty, with empty collections.
 */
namespace MarkerSessions
{
    using System.Collections.Generic;
    using System.Collections;
    using System.Windows.Forms;
    using CADImport;
    using CADImport.Professional;

    internal class MarkerSession
    {
        internal CADImport.CADImage OwnerImage;
        internal Dictionary<ulong, CADCollection<CADImport.Professional.Marker>> MarkersByHandle;
        internal Marker activeMarker;
        private ArrayList markerList;
        private ArrayList selectionList;
        internal bool IsEnabled;
        internal bool IsDirty;

        public MarkerSession(CADImage image)
        {
            this.OwnerImage = image;
            MarkersByHandle = new Dictionary<ulong, CADCollection<Marker>>();
            markerList = new ArrayList();
            selectionList = new ArrayList();
            IsEnabled = true;
        }
    }
}
