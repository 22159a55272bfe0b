/*
 * Defines a direction enum and two data holders for routes and route stops, where each property
 * just reads and writes its own backing field with no validation. TransitInfo describes a route
 * and its direction. RouteStopRecord carries a stop's identifiers, sequence and description, plus
 * the same service level key and description pair that ServiceLevelRecord holds. Both classes have
 * a RouteNumber, but nothing here links them or shares state between them.
 */
namespace Norbevik.Products.TransitData
{
    /// <summary>
    /// Only the first two members are pinned, to 0 and 1; InBound, OutBound and Loop follow
    /// implicitly as 2, 3 and 4, so inserting a member before them shifts those numbers.
    /// </summary>
    public enum enumDirectionalType
    {
        Northbound = 0,
        Southbound = 1,
        InBound,
        OutBound,
        Loop
    }

    public class TransitInfo
    {
        /// <summary>
        /// Left at its default of 0, a new TransitInfo reports Northbound until DirectionalType is
        /// set.
        /// </summary>
        private enumDirectionalType mDirectionalType;
        private int mRouteID;
        private int mRouteNumber;
        /// <summary>
        /// The string fields start as empty strings, so an unset name reads as empty rather than
        /// null, though a setter can still store null.
        /// </summary>
        private string mRouteShortName = string.Empty;
        private string mRouteLongName = string.Empty;
        private string mRouteType = string.Empty;
        private bool mTrolleyYN;
        private bool mActiveMessageYN;

        public TransitInfo()
        {
        } //TransitInfo

        public enumDirectionalType DirectionalType
        {
            get { return mDirectionalType; }
            set { mDirectionalType = value; }
        } //DirectionalType

        public int RouteID
        {
            get { return mRouteID; }
            set { mRouteID = value; }
        } //RouteID

        public int RouteNumber
        {
            get { return mRouteNumber; }
            set { mRouteNumber = value; }
        } //RouteNumber

        public string RouteShortName
        {
            get { return mRouteShortName; }
            set { mRouteShortName = value; }
        } //RouteShortName

        public string RouteLongName
        {
            get { return mRouteLongName; }
            set { mRouteLongName = value; }
        } //RouteLongName

        public string RouteType
        {
            get { return mRouteType; }
            set { mRouteType = value; }
        } //RouteType

        public bool TrolleyYN
        {
            get { return mTrolleyYN; }
            set { mTrolleyYN = value; }
        } //TrolleyYN

        public bool ActiveMessageYN
        {
            get { return mActiveMessageYN; }
            set { mActiveMessageYN = value; }
        } //ActiveMessageYN
    } //class

    public class RouteStopRecord
    {
        private int mID;
        private int mRouteNumber;
        private int mStopID;
        private int mStopSequence;
        private bool mPublishedYN;
        private string mStopDescription = string.Empty;
        /// <summary>
        /// Direction is kept here as free text rather than as enumDirectionalType, so no set of
        /// allowed values is enforced.
        /// </summary>
        private string mDirectional = string.Empty;
        private string mServiceLevelDescription = string.Empty;
        private int mServiceLevelID;

        public RouteStopRecord() { }

        public int ID
        {
            get { return mID; }
            set { mID = value; }
        }

        public int ServiceLevelID
        {
            get { return mServiceLevelID; }
            set { mServiceLevelID = value; }
        }

        public int RouteNumber
        {
            get { return mRouteNumber; }
            set { mRouteNumber = value; }
        }

        /// <summary>
        /// Any integer is accepted; nothing here checks that sequences are unique or contiguous
        /// across records.
        /// </summary>
        public int StopSequence
        {
            get { return mStopSequence; }
            set { mStopSequence = value; }
        }

        public string StopDescription
        {
            get { return mStopDescription; }
            set { mStopDescription = value; }
        }

        public string Directional
        {
            get { return mDirectional; }
            set { mDirectional = value; }
        }

    
        public string ServiceLevelDescription
        {
            get { return mServiceLevelDescription; }
            set { mServiceLevelDescription = value; }
        }

        public int StopID
        {
            get { return mStopID; }
            set { mStopID = value; }
        }

        public bool PublishedYN
        {
            get { return mPublishedYN; }
            set { mPublishedYN = value; }
        }
    }//class
}//namespace
