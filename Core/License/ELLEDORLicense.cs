/*
 * Builds an in-memory license tree: a license holds machines, each machine holds portals, each
 * portal holds service types, and each service type holds modules, with name/value property
 * details on service types and modules. Every level keeps its children in a SortedList keyed by
 * name with a case-insensitive comparer, so lookups ignore case and index-based enumeration
 * follows that sorted order. Add methods create a child only when its name is absent and return
 * true either way, and Get methods return null for unknown names.
 */
using System;
using System.Collections;

namespace Norbevik.Core.License
{
	/// <summary>
	/// Root of the tree; the checksum, version and checksum-version strings are stored as given.
	/// </summary>
	public class ELLEDORLicense
	{
		private System.Collections.SortedList mMachines = new System.Collections.SortedList(new System.Collections.CaseInsensitiveComparer());
		private string mVersion = string.Empty;
		private string mCheckSumVersion = string.Empty;
		private string mCheckSum = string.Empty;

		/// <summary>
		/// Starts with an empty checksum and both versions set to "1.0".
		/// </summary>
		public ELLEDORLicense()
		{
			mCheckSum = "";
			mCheckSumVersion = "1.0";
			mVersion = "1.0";
		}
		public string Version
		{
			get
			{
				return mVersion;
			}
			set
			{
				mVersion = value;
			}
		}
		public string CheckSumVersion
		{
			get
			{
				return mCheckSumVersion;
			}
			set
			{
				mCheckSumVersion = value;
			}
		}
		public string CheckSum
		{
			get
			{
				return mCheckSum;
			}
			set
			{
				mCheckSum = value;
			}
		}
		/// <summary>
		/// Returns the list itself, not a copy, so entries added or removed through it change this
		/// license directly.
		/// </summary>
		public System.Collections.SortedList Machines
		{
			get
			{
				return mMachines;
			}
		}
		/// <summary>
		/// Case-insensitive lookup, so GetMachine("web1") finds a machine added as "Web1"; returns
		/// null when absent, and a null name makes ContainsKey throw ArgumentNullException.
		/// </summary>
		public Machine GetMachine(string name)
		{
			if(mMachines.ContainsKey(name))
			{
				Machine objMachine = (Machine)mMachines[name];
				return objMachine;
			}
			return null;
		}
		/// <summary>
		/// The first add for a name wins: AddMachine("Web1", 4) then AddMachine("WEB1", 8) keeps
		/// PortCount 4, and both calls return true.
		/// </summary>
		public bool AddMachine(string name, int portCount)
		{
			try
			{
				if(!mMachines.ContainsKey(name))
				{
					Machine objMachine = new Machine();
					objMachine.Name = name;
					objMachine.PortCount = portCount;
					mMachines.Add(name, objMachine);
				}
				return true;
			}
			catch(Exception exc)
			{
				throw exc;
			}
		}
	}
	
	/// <summary>
	/// A licensed machine with its port count and its portals.
	/// </summary>
	public class Machine
	{
		private string mName = string.Empty;
		private int mPortCount;
		private System.Collections.SortedList mPortals = new System.Collections.SortedList(new System.Collections.CaseInsensitiveComparer());

		public Machine()
		{
		}
		/// <summary>
		/// Live list, as with the license's machine list.
		/// </summary>
		public System.Collections.SortedList Portals
		{
			get
			{
				return mPortals;
			}
		}
		/// <summary>
		/// Returns null when the portal name is absent under case-insensitive comparison.
		/// </summary>
		public Portal GetPortal(string name)
		{
			if(mPortals.ContainsKey(name))
			{
				Portal objPortal = (Portal)mPortals[name];
				return objPortal;
			}
			return null;
		}
		/// <summary>
		/// A repeated name, in any case, leaves the existing portal untouched and still returns
		/// true.
		/// </summary>
		public bool AddPortal(string name)
		{
			try
			{
				if(!mPortals.ContainsKey(name))
				{
					Portal objPortal = new Portal();
					objPortal.Name = name;
					mPortals.Add(name, objPortal);
				}
				return true;
			}
			catch(Exception exc)
			{
				throw exc;
			}
		}
		public string Name
		{
			get
			{
				return mName;
			}
			set
			{
				mName = value;
			}
		}
		public int PortCount
		{
			get
			{
				return mPortCount;
			}
			set
			{
				mPortCount = value;
			}
		}
	}
	
	/// <summary>
	/// A portal holding its service types keyed by service type name.
	/// </summary>
	public class Portal
	{
		private string mName = string.Empty;
		private System.Collections.SortedList mServiceTypes = new System.Collections.SortedList(new System.Collections.CaseInsensitiveComparer());

		public Portal()
		{}
		public System.Collections.SortedList ServiceTypes
		{
			get
			{
				return mServiceTypes;
			}
		}
		/// <summary>
		/// Returns null when the service type name is absent under case-insensitive comparison.
		/// </summary>
		public ServiceType GetServiceType(string name)
		{
			if(mServiceTypes.ContainsKey(name))
			{
				ServiceType objServiceType = (ServiceType)mServiceTypes[name];
				return objServiceType;
			}
			return null;
		}
		/// <summary>
		/// Builds a service type with no property details; an existing name is left unchanged.
		/// </summary>
		public bool AddServiceType(string name, string displayName, int portCount, bool multiDepartmentYN)
		{
			try
			{
				if(!mServiceTypes.ContainsKey(name))
				{
					ServiceType objServiceType = new ServiceType();
					objServiceType.Name = name;
					objServiceType.PortCount = portCount;
					objServiceType.DisplayName = displayName;
					objServiceType.MultiDepartmentYN = multiDepartmentYN;
					mServiceTypes.Add(name, objServiceType);
				}
				return true;
			}
			catch(Exception exc)
			{
				throw exc;
			}
		}
		/// <summary>
		/// Same as the overload above, but also copies each row of propertyDetails into the new
		/// service type's property list.
		/// </summary>
		public bool AddServiceType(string name, string displayName, int portCount, System.Data.DataTable propertyDetails, bool multiDepartmentYN)
		{
			try
			{
				if(!mServiceTypes.ContainsKey(name))
				{
					ServiceType objServiceType = new ServiceType();
					objServiceType.Name = name;
					objServiceType.PortCount = portCount;
					objServiceType.DisplayName = displayName;
					objServiceType.MultiDepartmentYN = multiDepartmentYN;
					// The table must have "DataName" and "DataValue" columns, or the indexer
					// throws and the exception propagates with nothing added.
					System.Data.DataRowCollection rows = propertyDetails.Rows;
					foreach(System.Data.DataRow row in rows)
					{
						// Rows whose DataName repeats an earlier one, ignoring case, are skipped,
						// so the first row's value is kept.
						if(!objServiceType.PropertyDetails.ContainsKey(row["DataName"].ToString()))
						{
							PropertyDetail objPropertyDetail = new PropertyDetail();
							objPropertyDetail.DataName = row["DataName"].ToString();
							objPropertyDetail.DataValue = row["DataValue"].ToString();
							objServiceType.PropertyDetails.Add(objPropertyDetail.DataName, objPropertyDetail);
						}
					}
					// The service type joins the portal only after all rows are copied.
					mServiceTypes.Add(name, objServiceType);
				}
				return true;
			}
			catch(Exception exc)
			{
				throw exc;
			}
		}
		public string Name
		{
			get
			{
				return mName;
			}
			set
			{
				mName = value;
			}
		}
	}
	
	/// <summary>
	/// A licensed service type with its modules, its property details and port, session and display
	/// settings.
	/// </summary>
	public class ServiceType
	{
		private System.Collections.SortedList mModules = new System.Collections.SortedList(new System.Collections.CaseInsensitiveComparer());
		/// <summary>
		/// Property details keyed case-insensitively by DataName.
		/// </summary>
		private System.Collections.SortedList mPropertyDetails = new System.Collections.SortedList(new System.Collections.CaseInsensitiveComparer());
		private int mPortCount;
		private string mName;
		private int mSessionCount;
		private string mDisplayName;
		private bool mMultiDepartmentYN;

		public ServiceType()
		{
			mName = string.Empty;
			mPortCount = 0;
			mSessionCount = 0;
			// Set through the properties, unlike the other fields, but with the same result.
			DisplayName = string.Empty;
			MultiDepartmentYN = false;
		}
		public System.Collections.SortedList PropertyDetails
		{
			get
			{
				return mPropertyDetails;
			}
		}
		public int SessionCount
		{
			get
			{
				return mSessionCount;
			}
			set
			{
				mSessionCount = value;
			}
		}
		public System.Collections.SortedList Modules
		{
			get
			{
				return mModules;
			}
		}
		/// <summary>
		/// Returns null when the module name is absent under case-insensitive comparison.
		/// </summary>
		public Module GetModule(string name)
		{
			if(mModules.ContainsKey(name))
			{
				object moduleEntry = mModules[name];
				Module objModule = (Module)moduleEntry;
				return objModule;
			}
			return null;
		}
		/// <summary>
		/// Creates a module with no property details; an existing name is left unchanged.
		/// </summary>
		public bool AddModule(string name, bool adminYN, int groupID, string panelID)
		{
			try
			{
				if(!mModules.ContainsKey(name))
				{
					Module objModule = new Module();
					objModule.AdminYN = adminYN;
					objModule.Name = name;
					objModule.PanelId = panelID;
					objModule.GroupID = groupID;
					mModules.Add(name, objModule);
				}
				return true;
			}
			catch(Exception exc)
			{
				throw exc;
			}
		}
		/// <summary>
		/// Like the overload above, but also copies each row's DataName and DataValue into the
		/// module's property details.
		/// </summary>
		public bool AddModule(string name, bool adminYN, int groupID, string panelID, System.Data.DataRow[] dataRows)
		{
			try
			{
				if(!mModules.ContainsKey(name))
				{
					Module objModule = new Module();
					objModule.AdminYN = adminYN;
					objModule.Name = name;
					objModule.PanelId = panelID;
					objModule.GroupID = groupID;
					// Unlike the service-type overload, this loop does not check for repeated
					// names, so two rows with the same DataName, ignoring case, make
					// SortedList.Add throw ArgumentException.
					foreach(System.Data.DataRow row in dataRows)
					{
						PropertyDetail objPropertyDetail = new PropertyDetail();
						objPropertyDetail.DataName = row["DataName"].ToString();
						objPropertyDetail.DataValue = row["DataValue"].ToString();
						objModule.PropertyDetails.Add(objPropertyDetail.DataName, objPropertyDetail);
					}
					// Reached only after every row is copied, so a throw in the loop leaves the
					// module out of the service type.
					mModules.Add(name, objModule);
				}
				return true;
			}
			catch(Exception exc)
			{
				throw exc;
			}
		}
		public int PortCount
		{
			get
			{
				return mPortCount;
			}
			set
			{
				mPortCount = value;
			}
		}
		public string Name
		{
			get
			{
				return mName;
			}
			set
			{
				mName = value;
			}
		}
		public string DisplayName
		{
			get
			{
				return mDisplayName;
			}
			set
			{
				mDisplayName = value;
			}
		}
		public bool MultiDepartmentYN
		{
			get
			{
				return mMultiDepartmentYN;
			}
			set
			{
				mMultiDepartmentYN = value;
			}
		}
	}
	
	/// <summary>
	/// A module inside a service type, with admin flag, panel id, group id and its own property
	/// details.
	/// </summary>
	public class Module
	{
		private string mName = string.Empty;
		private bool mAdminYN = false;
		private string mPanelID = string.Empty;
		private int mGroupID = 0;

		private System.Collections.SortedList mPropertyDetails = new System.Collections.SortedList(new System.Collections.CaseInsensitiveComparer());

		public Module()
		{
			mName = string.Empty;
			mAdminYN = false;
			mGroupID = 0;
			mPanelID = string.Empty;
		}
		public System.Collections.SortedList PropertyDetails
		{
			get
			{
				return mPropertyDetails;
			}
		}
		/// <summary>
		/// Adds one detail; a name already present, in any case, keeps its old value and still
		/// returns true.
		/// </summary>
		public bool AddPropertyDetail(string dataName, string dataValue)
		{
			try
			{
				if(!mPropertyDetails.ContainsKey(dataName))
				{
					PropertyDetail objPropertyDetail = new PropertyDetail();
					objPropertyDetail.DataName = dataName;
					objPropertyDetail.DataValue = dataValue;
					mPropertyDetails.Add(dataName, objPropertyDetail);
				}
				return true;
			}
			catch(Exception exc)
			{
				throw exc;
			}
		}
		public string Name
		{
			get
			{
				return mName;
			}
			set
			{
				mName = value;
			}
		}
		public bool AdminYN
		{
			get
			{
				return mAdminYN;
			}
			set
			{
				mAdminYN = value;
			}
		}
		public string PanelId
		{
			get
			{
				return mPanelID;
			}
			set
			{
				mPanelID = value;
			}
		}
		public int GroupID
		{
			get
			{
				return mGroupID;
			}
			set
			{
				mGroupID = value;
			}
		}
	}

	/// <summary>
	/// One name/value pair; both start as empty strings.
	/// </summary>
	public class PropertyDetail
	{
		private string mDataName;
		private string mDataValue;

		public PropertyDetail()
		{
			mDataName = string.Empty;
			mDataValue = string.Empty;
		}
		public string DataName
		{
			get
			{
				return mDataName;
			}
			set
			{
				mDataName = value;
			}
		}
		public string DataValue
		{
			get
			{
				return mDataValue;
			}
			set
			{
				mDataValue = value;
			}
		}
	}
}
