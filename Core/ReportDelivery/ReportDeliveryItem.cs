/*
 * Holds one report delivery schedule entry as a plain serializable data object: schedule and
 * report IDs, user and email address, monthly, weekly and active flags, a days-of-week string,
 * report details, XML text and three free-form parameter strings. A second class pairs a portal
 * string with an untyped list of service types. Neither class validates or acts on its values;
 * both only store what callers assign.
 */
using System;

namespace Norbevik.Core.ReportDelivery
{
	#region Helper Class

    [Serializable]
	public class ReportDeliveryItem
	{
		#region Constructor

		/// <summary>
		/// Leaves the ints at 0, the flags false and every string at string.Empty from the field
		/// initializers.
		/// </summary>
		public ReportDeliveryItem()
		{}

        /// <summary>
        /// Copies each argument into its field unchanged, so a null string argument replaces the
        /// string.Empty default and the matching property then returns null. The days argument
        /// becomes DaysOfWeek.
        /// </summary>
        public ReportDeliveryItem(int reportDeliveryScheduleID, string userName, int reportID, string emailAddress,
            bool monthlyYN, bool weeklyYN, string days, bool activeYN, 
			string reportName, 
			string serviceType, string reportDescription, string xmlText, 
            string miscParameters1, string miscParameters2, string miscParameters3)
		{
			_reportDeliveryScheduleID = reportDeliveryScheduleID;
            _userName = userName;
            _reportID = reportID;
            _emailAddress = emailAddress;
			_monthlyYN = monthlyYN;
            _weeklyYN = weeklyYN;
			_daysOfWeek = days;
			_activeYN = activeYN;
			_reportName = reportName;
			_serviceType = serviceType;
			_reportDescription = reportDescription;
			_xmlText = xmlText;
            _miscParameters1 = miscParameters1;
            _miscParameters2 = miscParameters2;
            _miscParameters3 = miscParameters3;
		}
		#endregion

		#region Private Variable

        private int _reportDeliveryScheduleID;
        private int _reportID;
        private bool _monthlyYN;
        private bool _weeklyYN;
        private bool _activeYN;

        /// <summary>
        /// Empty-string defaults mean an item built with the parameterless constructor reports no
        /// null strings until a caller assigns one.
        /// </summary>
        private string _userName = string.Empty;
        private string _emailAddress = string.Empty;
        private string _daysOfWeek = string.Empty;
		private string _reportName = string.Empty;
		private string _serviceType = string.Empty;
		private string _reportDescription = string.Empty;
		private string _xmlText = string.Empty;
        private string _miscParameters1 = string.Empty;
        private string _miscParameters2 = string.Empty;
        private string _miscParameters3 = string.Empty;

		#endregion

		#region Public Properties

        public int ReportDeliveryScheduleID
        {
            get { return _reportDeliveryScheduleID; }
            set { _reportDeliveryScheduleID = value; }
        }
        public string UserName
		{
			get{return _userName;}
            set { _userName = value; }
		}
        public int ReportID
        {
            get { return _reportID; }
            set { _reportID = value; }
        }
		public string EmailAddress
		{
			get{return _emailAddress;}
            set { _emailAddress = value; }
		}
        public bool MonthlyYN
        {
            get { return _monthlyYN; }
            set { _monthlyYN = value; }
        }
        public bool WeeklyYN
        {
            get { return _weeklyYN; }
            set { _weeklyYN = value; }
        }
        /// <summary>
        /// Stored exactly as given; no format or day names are checked here.
        /// </summary>
        public string DaysOfWeek
        {
            get { return _daysOfWeek; }
            set { _daysOfWeek = value; }
        }
        public bool ActiveYN
        {
            get { return _activeYN; }
            set { _activeYN = value; }
        }
        /// <summary>
        /// ReportName, ServiceType and ReportDescription have no setter, so only the full
        /// constructor can fill them; an item built without it keeps them empty.
        /// </summary>
        public string ReportName
		{
			get{return _reportName;}
		}
		public string ServiceType
		{
			get{return _serviceType;}
		}
		public string ReportDescription
		{
			get{return _reportDescription;}
		}
		public string XMLText
		{
			get{return _xmlText;}
            set { _xmlText = value; }
		}
        public string MiscParameters1
        {
            get { return _miscParameters1; }
            set { _miscParameters1 = value; }
        }
        public string MiscParameters2
        {
            get { return _miscParameters2; }
            set { _miscParameters2 = value; }
        }
        public string MiscParameters3
        {
            get { return _miscParameters3; }
            set { _miscParameters3 = value; }
        }
		#endregion
	}
    /// <summary>
    /// Holds a portal string together with a list of service types.
    /// </summary>
    [Serializable]
    public class SelectedServiceTypes
    {
        private string _portal = string.Empty;
        /// <summary>
        /// Has no initializer, so ServiceTypes stays null until a list is assigned; adding items
        /// before that throws a NullReferenceException.
        /// </summary>
        private System.Collections.ArrayList _serviceTypes;

        public string Portal
        {
            get { return _portal; }
            set { _portal = value; }
        }

        public System.Collections.ArrayList ServiceTypes
        {
            get { return _serviceTypes; }
            set { _serviceTypes = value; }
        }
    }

	#endregion
}
