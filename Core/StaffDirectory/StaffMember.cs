/*
 * Holds one directory entry as settable properties that StaffDirectoryMain fills from cached rows
 * or sends to StaffAddItem. Strings start empty, numbers at 0 and the out-of-office flag false;
 * EmployeeType starts as Staff, the value the directory load requests.
 */
namespace Norbevik.Core.StaffDirectory
{
	/// <summary>
	/// Summary description for StaffMember.
	/// </summary>
	public class StaffMember
	{
		/// <summary>
		/// This is the only constructor, so the MapLastNameFirstYN initializer below is always
		/// replaced by this argument. The lookups pass in the directory's flag.
		/// </summary>
		public StaffMember(bool mapLastNameFirst)
		{
            MapLastNameFirstYN = mapLastNameFirst;
		}

		#region Declares
		private string mFirstName=string.Empty;
		private string mLastName=string.Empty;
		private string mExtension=string.Empty;
		private string mKeyPadMapping=string.Empty;
		/// <summary>
		/// Pin is an int here, while InspectorStaffMember.Pin is a string.
		/// </summary>
		private int mPin=0;
		private bool mOutOfOfficeYN=false;
		private int mOutOfOfficePromptID=0;
		private string mOutOfOfficePromptText=string.Empty;
		private string mOutOfOfficePromptNumber=string.Empty;
		private int mNamePromptID=0;
		private string mNamePromptText=string.Empty;
		private string mNamePromptNumber=string.Empty;
		private int mOptionalGreetingPromptID=0;
		private string mOptionalGreetingPromptNumber=string.Empty;
		private string mOptionalGreetingPromptText=string.Empty;
		private string mOutOfOfficePhone=string.Empty;
		private int mStaffID=0;
		/// <summary>
		/// Kept as text; nothing in this class parses it as a date.
		/// </summary>
		private string mExpireOutOfOfficeOn = string.Empty;
        /// <summary>
        /// Matches the employeeType the directory load passes, so a member added without changing
        /// this field is sent as Staff.
        /// </summary>
        private string mEmployeeType = "Staff";
        private string mProductXRefIdentifier = string.Empty;
        private bool mMapLastNameFirstYN=true;
		#endregion

		#region Properties
		public string FirstName{get{return mFirstName;}set{mFirstName=value;}}
		public string LastName{get{return mLastName;}set{mLastName=value;}}
        public string Extension{get{return mExtension;}set{mExtension=value;}}
		public string KeyPadMapping{get{return mKeyPadMapping;}set{mKeyPadMapping=value;}}
		public int Pin{get{return mPin;}set{mPin=value;}}
		public bool OutOfOfficeYN{get{return mOutOfOfficeYN;}set{mOutOfOfficeYN=value;}}
        public bool MapLastNameFirstYN{get{return mMapLastNameFirstYN;}set{mMapLastNameFirstYN=value;}}
		public int OutOfOfficePromptID{get{return mOutOfOfficePromptID;}set{mOutOfOfficePromptID=value;}}
		public string OutOfOfficePromptText{get{return mOutOfOfficePromptText;}set{mOutOfOfficePromptText=value;}}
		public string OutOfOfficePromptNumber{get{return mOutOfOfficePromptNumber;}set{mOutOfOfficePromptNumber=value;}}
		public int NamePromptID{get{return mNamePromptID;}set{mNamePromptID=value;}}
		public string NamePromptNumber{get{return mNamePromptNumber;}set{mNamePromptNumber=value;}}
		public string NamePromptText{get{return mNamePromptText;}set{mNamePromptText=value;}}
		public int OptionalGreetingPromptID{get{return mOptionalGreetingPromptID;}set{mOptionalGreetingPromptID=value;}}
		public string OptionalGreetingPromptText{get{return mOptionalGreetingPromptText;}set{mOptionalGreetingPromptText=value;}}
		public string OptionalGreetingPromptNumber{get{return mOptionalGreetingPromptNumber;}set{mOptionalGreetingPromptNumber=value;}}
		public string OutOfOfficePhone{get{return mOutOfOfficePhone;}set{mOutOfOfficePhone=value;}}
		public int StaffID{get{return mStaffID;}set{mStaffID=value;}}
		public string ExpireOutOfOfficeOn{get{return mExpireOutOfOfficeOn;}set{mExpireOutOfOfficeOn=value;}}
        public string EmployeeType{get{return mEmployeeType;}set{mEmployeeType=value;}}
        public string ProductXRefIdentifier{get{return mProductXRefIdentifier;}set{mProductXRefIdentifier=value;}}
		#endregion
	}
}
