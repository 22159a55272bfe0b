using System;
using System.Text;
using System.Security.Cryptography;
using System.Collections ;
using System.Data ; 
using Norbevik.Core.DataManager ; 

namespace Norbevik.Core.License
{
	public class LicenseMain:DataMain
	{
		private int mSessionID;
		private Log mLog;
		private Log.enumReturn mLogRet; 
		private DataMain.dmEnumReturn mRetValDM; 
		private ELLEDORLicense mLicenseObject;

		public enum enumReturn
		{
			NoError,
			Ambiguous,
			LicenseNotImported,
			UnableToLoadLicense,
			InvalidLicenseChecksum,
			UnableToSetChecksum,
			ConnectFailed, 
			ProcessRequestFailed, 
			DisconnectFailed, 
			ResetFailed, 
			RequiredSessionIDNotSupplied, 
			Unknown = 99
		}
		public ELLEDORLicense LicenseObject
		{
			get
			{
				return this.mLicenseObject;
			}
		}
		public LicenseMain(int sessionID, out enumReturn retVal)
		{
			retVal = enumReturn.NoError;
			try
			{				
				if(sessionID == 0)
				{
					retVal = enumReturn.RequiredSessionIDNotSupplied;
				}
				else
				{
					this.mSessionID = sessionID;
					this.mLog = new Log(out this.mLogRet);
					this.mLog.SessionID = this.mSessionID;
					this.mLog.Source = "cybeZo";
					this.mLog.ServiceType = "Core";
					bool success = this.GetLicense(0, out retVal);
					if(!success && retVal != enumReturn.LicenseNotImported)
					{
						this.mLog.AddValue("cybeZo", "Could not load license into object", out this.mLogRet);
						this.mLog.LogDebug(Log.LogDebugEnum.Error, out this.mLogRet);
						retVal = enumReturn.UnableToLoadLicense;
					}
				}
			}
			catch(Exception exc)
			{
				base.LogEvent(exc);
				retVal = enumReturn.Unknown;
			}
		}
		/// <summary>
		/// Dispose of memory used.
		/// </summary>
		public override void Dispose()
		{
			try
			{
				this.mLicenseObject = null ; 
				if (this.mLog != null)
				{
					this.mLog.Dispose();
					this.mLog = null;
				}
			}
			catch
			{
			}
			finally
			{
				GC.SuppressFinalize(this);
			}
		}
		~LicenseMain()
		{
			Dispose() ; 
		}
		/// <summary>
		/// Checks the license object to see if the specified machine in the license.
		/// </summary>
		/// <param name="machine">The name of the machine to check</param>
		/// <param name="retValLic">Return enumeration for possible exception or success</param>
		/// <returns>Boolean to determine if the machine is in the license</returns>
		public virtual bool IsLicensed(string machine, out enumReturn retValLic)
		{
			retValLic = enumReturn.NoError;
			bool isLicensed = false;
			try
			{
				Machine objMachine = this.mLicenseObject.GetMachine(machine);
				if (!(objMachine == null))
				{
					isLicensed = true;
				}
				else
				{
					isLicensed = false;
				}
			}
			catch(Exception exc)
			{
				retValLic = enumReturn.Unknown;
				base.LogEvent(exc);
				return false;
			}
			return isLicensed;
		}
		/// <summary>
		/// Checks the license object to see if the specified machine and port is in the license.
		/// </summary>
		/// <param name="machine">The name of the machine to check</param>
		/// <param name="port">The port to check</param>
		/// <param name="retValLic">Return enumeration for possible exception or success</param>
		/// <returns>Boolean to determine if the machine and port are in the license</returns>
		public virtual bool IsLicensed(string machine, int port, out enumReturn retValLic)
		{
			retValLic = enumReturn.NoError;
			bool isLicensed = false;
			try
			{
				Machine objMachine = this.mLicenseObject.GetMachine(machine);
				if (!(objMachine == null))
				{
					if (port > objMachine.PortCount )
					{
						isLicensed = false;
					}
					else
					{
						isLicensed = true;
					}
				}
			}
			catch(Exception exc)
			{
				retValLic = enumReturn.Unknown;
				base.LogEvent(exc);
				return false;
			}
			return isLicensed;
		}
		/// <summary>
		/// Checks the license object to see if the specified machine and portal is in the license.
		/// </summary>
		/// <param name="machine">The name of the machine</param>
		/// <param name="portal">The portal name</param>
		/// <param name="retValLic">Return enumeration for possible exception or success</param>
		/// <returns>Boolean to determine if the machine and portal are in the license</returns>
		public virtual bool IsLicensed(string machine, string portal, out enumReturn retValLic)
		{
			retValLic = enumReturn.NoError;
			bool isLicensed = false;
			try
			{
				Machine objMachine = this.mLicenseObject.GetMachine(machine);
				if (!(objMachine == null))
				{
					Portal objELLEDORPortal = objMachine.GetPortal (portal);
					if (!(objELLEDORPortal == null))
					{
						isLicensed = true;
					}
					else
					{
						isLicensed = false;
					}
				}
			}
			catch(Exception exc)
			{
				retValLic = enumReturn.Unknown;
				base.LogEvent(exc);
				return false;
			}
			return isLicensed;
		}
		/// <summary>
		/// Checks the license object to see if the service type is licensed.
		/// </summary>
		/// <param name="machine">The machine to check</param>
		/// <param name="portal">The portal to check</param>
		/// <param name="serviceType">The service type</param>
		/// <param name="retValLic">Return enumeration for possible exception or success</param>
		/// <returns>Boolean to determine if the service type is licensed</returns>
		public virtual bool IsServiceTypeLicensed(string machine, string portal, string serviceType, out enumReturn retValLic)
		{
			return IsLicensed (machine, portal, serviceType, "", out retValLic);
		}
		/// <summary>
		/// Checks the license object to see if the service type is licensed.
		/// </summary>
		/// <param name="machine">The machine to check</param>
		/// <param name="portal">The portal to check</param>
		/// <param name="serviceType">The service type</param>
		/// <param name="propertyName">The properity name to check</param>
		/// <param name="retValLic">Return enumeration for possible exception or success</param>
		/// <returns>Boolean to determine if the service type is licensed</returns>
		public virtual bool IsLicensed(string machine, string portal, string serviceType, string propertyName, out enumReturn retValLic)
		{
			retValLic = enumReturn.NoError;
			bool isLicensed = false;
			try
			{
				
				if (IsLicensed(machine, portal, out retValLic))
				{				
					ServiceType objELLEDORServiceType = this.mLicenseObject.GetMachine(machine).GetPortal (portal).GetServiceType (serviceType);
					if (!(objELLEDORServiceType == null))
					{
						if (propertyName != string.Empty)
						{
							if (objELLEDORServiceType.PropertyDetails.ContainsKey(propertyName))
							{
								PropertyDetail objProptertyDetail = (PropertyDetail) objELLEDORServiceType.PropertyDetails[propertyName];                   
								if (objProptertyDetail.DataValue.ToUpper() == "TRUE")
								{
									isLicensed = true;
								}
								else
								{
									isLicensed = false;
								}
							}
							else
							{
								isLicensed = false;
							}
						}
						else
						{
							isLicensed = true;
						}
					}
					else
					{
						isLicensed = false;
					}
				}
			}
			catch(Exception exc)
			{
				retValLic = enumReturn.Unknown;
				base.LogEvent(exc);
				return false;
			}
			return isLicensed;
		}
		/// <summary>
		/// Checks the license object to see if the module is licensed.
		/// </summary>
		/// <param name="machine">The machine to check</param>
		/// <param name="portal">The portal to check</param>
		/// <param name="serviceType">The service type to check</param>
		/// <param name="module">The module to check</param>
		/// <param name="retValLic">Return enumeration for possible exception or success</param>
		/// <returns>Boolean to determine if the module is licensed</returns>
		public virtual bool IsModuleLicensed(string machine, string portal, string serviceType, string module, out enumReturn retValLic)
		{
			return IsLicensed (machine, portal, serviceType, module, "", out retValLic);
		}
		/// <summary>
		/// Checks the license object to see if the module is licensed.
		/// </summary>
		/// <param name="machine">The machine to check</param>
		/// <param name="portal">The portal to check</param>
		/// <param name="serviceType">The service type to check</param>
		/// <param name="module">The module to check</param>
		/// <param name="propertyName">The property name to check</param>
		/// <param name="retValLic">Return enumeration for possible exception or success</param>
		/// <returns>Boolean to determine if the module is licensed</returns>
		public virtual bool IsLicensed(string machine, string portal, string serviceType, string module, string propertyName, out enumReturn retValLic)
		{
			retValLic = enumReturn.NoError;
			bool isLicensed = false;
			try
			{
				ServiceType objELLEDORServiceType1 = IsLicensed(machine, portal, out retValLic) ? this.mLicenseObject.GetMachine(machine).GetPortal (portal).GetServiceType (serviceType) : null;
				if (!(objELLEDORServiceType1 == null))
				{
					Module objELLEDORModule = objELLEDORServiceType1.GetModule (module);
					if (!(objELLEDORModule == null))
					{
						if (propertyName != string.Empty)
						{
							if (objELLEDORModule.PropertyDetails.ContainsKey(propertyName))
							{
								PropertyDetail objPropertyDetail = (PropertyDetail) objELLEDORModule.PropertyDetails[propertyName];                   
								if (objPropertyDetail.DataValue.ToUpper() == "TRUE")
								{
									isLicensed = true;
								}
								else
								{
									isLicensed = false;
								}
							}
						}
						else
						{
							isLicensed = true;
						}
					}
					else
					{
						isLicensed = false;
					}
				}
			}
			catch(Exception exc)
			{
				retValLic = enumReturn.Unknown;
				base.LogEvent(exc);
				return false;
			}
			return isLicensed;
		}
		/// <summary>
		/// Checks the license object to see if the service type is licensed.
		/// </summary>
		/// <param name="machine">The machine to check</param>
		/// <param name="portal">The portal to check</param>
		/// <param name="serviceType">The service type</param>
		/// <param name="languages">A sorted list of language that are licensed</param>
		/// <param name="retValLic">Return enumeration for possible exception or success</param>
		/// <returns>Boolean to determine if the service type is licensed</returns>
		public virtual bool Languages(string machine, string portal, string serviceType, out SortedList languages, out enumReturn retValLic)
		{
			retValLic = enumReturn.NoError;
			bool isLicensed = false;
			languages = new SortedList();
			try
			{
				ServiceType objELLEDORServiceType1 = IsLicensed(machine, portal, out retValLic) ? this.mLicenseObject.GetMachine(machine).GetPortal (portal).GetServiceType (serviceType) : null;
				if (!(objELLEDORServiceType1 == null))
				{
					Module objELLEDORModule = objELLEDORServiceType1.GetModule ("Languages");
					if (!(objELLEDORModule == null))
					{
						for(int i=0; i < objELLEDORModule.PropertyDetails.Count; i++)
						{
							PropertyDetail objPropertyDetail = (PropertyDetail) objELLEDORModule.PropertyDetails.GetByIndex(i);
							languages.Add(objPropertyDetail.DataName, objPropertyDetail.DataValue);
						}
					}
					else
					{
						isLicensed = false;
					}
					return true;
				}
			}
			catch(Exception exc)
			{
				retValLic = enumReturn.Unknown;
				base.LogEvent(exc);
				return false;
			}
			return isLicensed;
		}
		private string GetCheckSum(string ptext)
		{
			string checksum = "" ; 
			MD5CryptoServiceProvider objMD5 = new MD5CryptoServiceProvider();
			checksum = Convert.ToBase64String(objMD5.ComputeHash(Encoding.UTF8.GetBytes(ptext)));
			return checksum;
		}
		private bool SetCheckSum(out enumReturn retValLic)
		{
			retValLic = enumReturn.NoError ; 
			try
			{
				return true;
			}
			catch(Exception exc)
			{
				retValLic = enumReturn.Unknown ; 
				base.LogEvent(exc);
				return false;
			}
		}
		public bool DisableLicense(int licenseID, out enumReturn retVal)
		{
			retVal = enumReturn.NoError ; 
			this.mRetValDM = DataMain.dmEnumReturn.NoError ; 
			
			bool returnValue = true;
			System.Collections.SortedList SLStoredProcIn = new System.Collections.SortedList();
			System.Collections.SortedList keyPropertiesOut = new System.Collections.SortedList(new CaseInsensitiveComparer());
			
			try
			{		
				if (!this.Connect(out this.mRetValDM))
				{
					returnValue = false;
					retVal = enumReturn.ConnectFailed;
				}
				else
				{
					SLStoredProcIn.Add("licenseID", licenseID);
					if( !this.ProcessRequest("DisableLicense", SLStoredProcIn, DataMain.DataReturn.AsNonQuery, "", ref keyPropertiesOut, out this.mRetValDM) )
					{
						retVal = enumReturn.ProcessRequestFailed;
						returnValue = false;
					}
					else if(this.mRetValDM == dmEnumReturn.NoError)
					{
						returnValue = true;
					}
					else
					{
						returnValue = false;
						retVal = enumReturn.Unknown ; 
					}
				}
			}
			catch (Exception e)
			{
				this.mLog.LogDebug(e, out this.mLogRet);
				retVal = enumReturn.Unknown ; 
				returnValue = false;
			}
				
			finally
			{
				// Disconnect
				if (!this.Disconnect(out this.mRetValDM))
				{
					retVal = enumReturn.DisconnectFailed;
					returnValue = false;
				}

			}
			return (returnValue);
		}
		public bool ValidateLicense(out enumReturn retValLic)
		{
			retValLic = enumReturn.NoError ; 
			try
			{
				if (this.mLicenseObject == null || this.mLicenseObject.CheckSum == "")
				{
					retValLic = enumReturn.LicenseNotImported ; 
					return false;
				}
				return true;
			}
			catch(Exception exc)
			{
				retValLic = enumReturn.Unknown ; 
				base.LogEvent(exc);
				return false;
			}
		}
		public bool GetLicense(int licenseID, out enumReturn retVal)
		{
			retVal = enumReturn.NoError ; 
			this.mRetValDM = DataMain.dmEnumReturn.NoError ; 
			
			bool returnValue = true;
			System.Collections.SortedList SLStoredProcIn = new System.Collections.SortedList();
			System.Collections.SortedList keyPropertiesOut = new System.Collections.SortedList(new CaseInsensitiveComparer());

			this.mLicenseObject = new ELLEDORLicense ();

			try
			{		
				if (!this.Connect(out this.mRetValDM))
				{
					returnValue = false;
					retVal = enumReturn.ConnectFailed;
				}
				else
				{
					SLStoredProcIn.Add("licenseID", licenseID);
					SLStoredProcIn.Add("licensedMachinesYN", 1);

					if( !this.ProcessRequest("LicenseGetItem", SLStoredProcIn, DataMain.DataReturn.AsDataSet, "License", ref keyPropertiesOut, out this.mRetValDM) )
					{
						retVal = enumReturn.ProcessRequestFailed;
						returnValue = false;
					}
					else
					{
						DataSet licenseObjectDS = this.DataSetOut;

						if((licenseObjectDS.Tables.Count>0)&&(licenseObjectDS.Tables[0].Rows.Count>0))
						{
							DataTable licenseDT = licenseObjectDS.Tables[0];
							DataRow licenseRow = licenseDT.Rows[0];
							licenseDT.Dispose();
							this.mLicenseObject.CheckSum = licenseRow["CheckSum"].ToString();
	
							DataTable machineDT = licenseObjectDS.Tables[1];
							foreach(DataRow machineRow in machineDT.Rows)
							{
								if (machineRow["PortCount"] != System.DBNull.Value)
								{
									this.mLicenseObject.AddMachine(machineRow["MachineName"].ToString(), Convert.ToInt16(machineRow["PortCount"]));
								}
							}
							machineDT.Dispose();

						
							DataSet portalObjectDS;
							returnValue = GetLicensedPortals(licenseID, out portalObjectDS);
						
							DataTable portalDT = portalObjectDS.Tables[0];
							for(int i=0; i < this.mLicenseObject.Machines.Count; i++)
							{
								Machine objMachine = (Machine) this.mLicenseObject.Machines.GetByIndex(i);
								foreach(DataRow portalRow in portalDT.Rows)
								{
									if (objMachine.Name == portalRow["MachineName"].ToString())  //and portal is licensed
									{
										objMachine.AddPortal(portalRow["PortalName"].ToString());
									}
								}
							}
							portalDT.Dispose();

							portalObjectDS.Dispose();

							DataSet serviceTypeObjectDS;
							returnValue = GetLicensedServiceTypes (licenseID, out serviceTypeObjectDS);
						
							DataTable serviceTypeDT = serviceTypeObjectDS.Tables[0];
							DataTable serviceTypePropertyDT = serviceTypeObjectDS.Tables[1];
							for(int i=0; i < this.mLicenseObject.Machines.Count; i++)
							{
								Machine objMachine = (Machine) this.mLicenseObject.Machines.GetByIndex(i);

								for(int j=0; j < objMachine.Portals.Count; j++)
								{
									Portal objPortal = (Portal) objMachine.Portals.GetByIndex(j);
									foreach(DataRow serviceTypeRow in serviceTypeDT.Rows)
									{
										if ((objPortal.Name == serviceTypeRow["PortalName"].ToString()) && (objMachine.Name == serviceTypeRow["MachineName"].ToString()))  //and service type is licensed
										{
											if( Convert.ToInt16(serviceTypeRow["Properties"]) == 0 )
											{
												objPortal.AddServiceType(serviceTypeRow["ServiceType"].ToString(), serviceTypeRow["ServiceTypeDisplayName"].ToString(), Convert.ToInt16(serviceTypeRow["PortCount"]), Convert.ToBoolean(serviceTypeRow["MultiDepartmentYN"]));
											}
											else
											{
												objPortal.AddServiceType(serviceTypeRow["ServiceType"].ToString(), serviceTypeRow["ServiceTypeDisplayName"].ToString(), Convert.ToInt16(serviceTypeRow["PortCount"]), new DataView(serviceTypePropertyDT, "ServiceType = '" + serviceTypeRow["ServiceType"].ToString().Replace("'", "''") + "'", "", DataViewRowState.CurrentRows).ToTable(), Convert.ToBoolean(serviceTypeRow["MultiDepartmentYN"]));
											}
										}
									}
								}
							}
							serviceTypeDT.Dispose();

							serviceTypeObjectDS.Dispose();

							DataSet moduleObjectDS;
							returnValue = GetLicensedModules (licenseID, out moduleObjectDS);
						
							DataTable moduleDT = moduleObjectDS.Tables[0];
							serviceTypePropertyDT = moduleObjectDS.Tables[1];
							for(int i=0; i < this.mLicenseObject.Machines.Count; i++)
							{
								Machine objMachine = (Machine) this.mLicenseObject.Machines.GetByIndex(i);
								for(int j=0; j < objMachine.Portals.Count; j++)
								{
									Portal objPortal = (Portal) objMachine.Portals.GetByIndex(j);
									for(int k=0; k < objPortal.ServiceTypes.Count; k++)
									{
										ServiceType objELLEDORServiceType = (ServiceType) objPortal.ServiceTypes.GetByIndex(k);
										foreach(DataRow moduleRow in moduleDT.Rows)
										{
											if ((objMachine.Name == moduleRow["MachineName"].ToString()) && (objPortal.Name == moduleRow["PortalName"].ToString()) && (objELLEDORServiceType.Name == moduleRow["ServiceType"].ToString()))  //and module is licensed
											{
												if( Convert.ToInt16(moduleRow["Properties"]) == 0 )
												{
													objELLEDORServiceType.AddModule(moduleRow["ModuleName"].ToString(), Convert.ToBoolean(moduleRow["AdminYN"]), Convert.ToInt16(moduleRow["AdminGroupID"]), moduleRow["PanelID"].ToString());
												}
												else
												{
													string serviceTypeFilter = "LicensedModuleID = " + moduleRow["LicensedModuleID"].ToString () + " AND Description = '" + objELLEDORServiceType.Name.Replace("'", "''") + "'";
													DataRow[] serviceTypePropertyRows = serviceTypePropertyDT.Select(serviceTypeFilter);
													objELLEDORServiceType.AddModule(moduleRow["ModuleName"].ToString(), Convert.ToBoolean(moduleRow["AdminYN"]), Convert.ToInt16(moduleRow["AdminGroupID"]), moduleRow["PanelID"].ToString(), serviceTypePropertyRows);
												}
											}
										}
									}
								}
							}

							serviceTypePropertyDT.Dispose();
							moduleDT.Dispose();
						
							moduleObjectDS.Dispose();
						}
						else
						{
							retVal = enumReturn.LicenseNotImported;
							returnValue = false;						
						}
						licenseObjectDS.Dispose();

					}
				}
			}
			catch (Exception e)
			{
				this.mLog.LogDebug(e, out this.mLogRet);
				retVal = enumReturn.Unknown ; 
				returnValue = false;
			}
				
			finally
			{
				// Disconnect
				if (!this.Disconnect(out this.mRetValDM))
				{
					retVal = enumReturn.DisconnectFailed;
					returnValue = false;
				}

			}
			return (returnValue);
		}

		private bool GetLicensedPortals(int licenseID, out DataSet PortalDS)
		{
			PortalDS = null;
			bool returnValue = true;
			this.mRetValDM = DataMain.dmEnumReturn.NoError ; 

			this.Reset(out this.mRetValDM);

			System.Collections.SortedList SLStoredProcIn = new System.Collections.SortedList();
			System.Collections.SortedList keyPropertiesOut = new System.Collections.SortedList(new CaseInsensitiveComparer());

			SLStoredProcIn.Add("licenseID", licenseID);
			SLStoredProcIn.Add("licensedMachinesYN", 1);
			SLStoredProcIn.Add("licensedPortalsYN", 1);

			if( !this.ProcessRequest("LicenseGetItem", SLStoredProcIn, DataMain.DataReturn.AsDataSet, "License", ref keyPropertiesOut, out this.mRetValDM) )
			{
				returnValue = false;
			}
			else
			{
				PortalDS = this.DataSetOut;
				returnValue = true;					
			}
			return (returnValue);
		}

		private bool GetLicensedModules(int licenseID, out DataSet ModulesDS)
		{
			ModulesDS = null ;
			bool returnValue = true;
			this.mRetValDM = DataMain.dmEnumReturn.NoError ; 

			this.Reset(out this.mRetValDM);

			System.Collections.SortedList SLStoredProcIn = new System.Collections.SortedList();
			System.Collections.SortedList keyPropertiesOut = new System.Collections.SortedList(new CaseInsensitiveComparer());

			SLStoredProcIn.Add("licenseID", licenseID);
			SLStoredProcIn.Add("licensedMachinesYN", 1);
			SLStoredProcIn.Add("licensedPortalsYN", 1);
			SLStoredProcIn.Add("licensedServiceTypesYN", 1);
			SLStoredProcIn.Add("licensedModulesYN", 1);

			if( !this.ProcessRequest("LicenseGetItem", SLStoredProcIn, DataMain.DataReturn.AsDataSet, "License", ref keyPropertiesOut, out this.mRetValDM) )
			{
				returnValue = false;
			}
			else
			{
				ModulesDS = this.DataSetOut;
				returnValue = true;					
			}
			return (returnValue);
		}
		private bool GetLicensedServiceTypes(int licenseID, out DataSet ServiceTypeDS)
		{
			ServiceTypeDS = null;
			bool returnValue = true;
			this.mRetValDM = DataMain.dmEnumReturn.NoError ; 

			this.Reset(out this.mRetValDM);

			System.Collections.SortedList SLStoredProcIn = new System.Collections.SortedList();
			System.Collections.SortedList keyPropertiesOut = new System.Collections.SortedList(new CaseInsensitiveComparer());

			SLStoredProcIn.Add("licenseID", licenseID);
			SLStoredProcIn.Add("licensedMachinesYN", 1);
			SLStoredProcIn.Add("licensedPortalsYN", 1);
			SLStoredProcIn.Add("licensedServiceTypesYN", 1);

			if( !this.ProcessRequest("LicenseGetItem", SLStoredProcIn, DataMain.DataReturn.AsDataSet, "License", ref keyPropertiesOut, out this.mRetValDM) )
			{
				returnValue = false;
			}
			else
			{
				ServiceTypeDS = this.DataSetOut;
				returnValue = true;					
			}
			return (returnValue);
		}

	}
}
