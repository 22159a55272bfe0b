/*
 * Holds one inspector's details as plain settable properties. AddInspectorStaffMember copies all
 * seven into request parameters, so strings left unset are sent empty and Subset and StaffID are
 * sent as 0.
 */
namespace Norbevik.Core.StaffDirectory
{
	/// <summary>
	/// Summary description for InspectorStaffMember.
	/// </summary>
	public class InspectorStaffMember
	{
		public InspectorStaffMember()
		{
		}

		#region Declares
		private string mFirstName=string.Empty;
		private string mLastName=string.Empty;
		private string mInitials=string.Empty;
		private string mPin=string.Empty;
		private string mUserID=string.Empty;
		private int mSubset=0;
		private int mStaffID=0;
        #endregion

		#region Properties
		public string FirstName{get{return mFirstName;}set{mFirstName=value;}}
		public string LastName{get{return mLastName;}set{mLastName=value;}}
		public string Initials{get{return mInitials;}set{mInitials=value;}}
		public string Pin{get{return mPin;}set{mPin=value;}}
		public string UserID{get{return mUserID;}set{mUserID=value;}}
		public int Subset{get{return mSubset;}set{mSubset=value;}}
		public int StaffID{get{return mStaffID;}set{mStaffID=value;}}
        #endregion
	}
}
