/*
 * Pairs a service level's integer key with its description; the setters store any value without
 * checks.
 */
namespace Norbevik.Products.TransitData
{
    public class ServiceLevelRecord
    {
        private int mServiceLevelID;
        /// <summary>
        /// Starts as an empty string, so an unset description reads as empty rather than null.
        /// </summary>
        private string mServiceLevelDescription = string.Empty;

        public ServiceLevelRecord() { }

        public int ServiceLevelID
        {
            get { return mServiceLevelID; }
            set { mServiceLevelID = value; }
        }

        public string ServiceLevelDescription
        {
            get { return mServiceLevelDescription; }
            set { mServiceLevelDescription = value; }
        }
    }//class
}//namespace
