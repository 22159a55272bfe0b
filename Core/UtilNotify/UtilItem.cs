/*
 * Holds one utility inspection notification as a plain mutable record: a numeric call ID and seven
 * string fields, each reached through a get/set property with no checks.
 */
namespace Norbevik.Core.UtilNotify
{
	/// <summary>
	/// Utility inspection notification record.
	/// </summary>
	public class UtilItem
	{

		#region Variables

            /// <summary>
            /// Starts at zero until a caller sets it; UtilNotifyMain fills it from the CallID
            /// column when reading and sends it as the CallID parameter when adding.
            /// </summary>
            private int mCallID = 0x0;
					 	  				 
			/// <summary>
			/// Dates are kept as strings, so their format is whatever the caller or the stored row
			/// supplies; string fields start empty rather than null, but the setters accept null.
			/// </summary>
			private string mCallDate = string.Empty;			 	  				 
			private string mUtility = string.Empty;			 	  				 
			private string mDeliveryLocation = string.Empty;			 	  				 
			private string mPermitNumber = string.Empty;			 	  				 
			private string mInspectionType = string.Empty;			 	  				 
			private string mInspectionDate = string.Empty;			 	  				 
			private string mSiteAddress = string.Empty;			 	  				 

		#endregion

		#region Initialize and Destroy
		/// <summary>
		/// Constructor
		/// </summary>
		public UtilItem()
		{
		}

		#endregion

		#region Properties

		public int CallID 
		{				
			get { return mCallID; }			
			set { mCallID = value; }
		}			 	  				 

		public string CallDate 
		{				
			get { return mCallDate; }			
			set { mCallDate = value; }
		}			 	  				 

		public string Utility 
		{				
			get { return mUtility; }			
			set { mUtility = value; }
		}			 	  				 

		public string DeliveryLocation 
		{				
			get { return mDeliveryLocation; }			
			set { mDeliveryLocation = value; }
		}			 	  				 

		public string PermitNumber 
		{				
			get { return mPermitNumber; }			
			set { mPermitNumber = value; }
		}			 	  				 

		public string InspectionType 
		{				
			get { return mInspectionType; }			
			set { mInspectionType = value; }
		}			 	  				 

		public string InspectionDate 
		{				
			get { return mInspectionDate; }			
			set { mInspectionDate = value; }
		}			 	  				 

		public string SiteAddress 
		{				
			get { return mSiteAddress; }			
			set { mSiteAddress = value; }
		}			 	  				 



		#endregion
	
	}
}
