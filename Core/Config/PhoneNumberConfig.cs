/*
 * Loads dialing settings from a config store into this object's properties and uses them to turn
 * raw digit strings into dialable numbers. Both constructors call GetPhoneNumberConfig, which
 * fetches a SortedList for this host, the service type and the scope, then copies each entry whose
 * key matches a public property name into that property. FormatPhoneNumber reads the resulting
 * fields and uses IsInAreaOfficeList to choose the local 7-digit, local 10-digit or long-distance
 * prefixes and suffixes. FormatPhoneNumberForDB separately keeps only the digits of a string.
 */
using System;
using System.Collections;
using Norbevik.Core.DataManager;

namespace Norbevik.Core.Config
{
	public class PhoneNumberConfig : IDisposable
	{
		private bool _askLocalVsLong = false;
		public string AllowedAreaCodes
		{
			get {return _allowedAreaCodes;}
			set {_allowedAreaCodes = value;} 
		}
		private string _allowedAreaCodes = string.Empty;

		public string DeniedAreaCodes
		{
			get {return _deniedAreaCodes;}
			set {_deniedAreaCodes = value;} 
		}
		private string _deniedAreaCodes = string.Empty;

		private bool _reuseNumber = false;
		public string LocalAreaCode
		{
			get {return _localAreaCode;}
			set {_localAreaCode = value;} 
		}
		private string _localAreaCode = string.Empty;

		public string Local7DigitExchanges
		{
			get {return _local7DigitExchanges;}
			set {_local7DigitExchanges = value;} 
		}
		private string _local7DigitExchanges = string.Empty;

		public string Local7PostDial
		{
			get {return _local7PostDial;}
			set {_local7PostDial = value;} 
		}
		private string _local7PostDial = string.Empty;

		public string Local7PreDial
		{
			get {return _local7PreDial;}
			set {_local7PreDial = value;} 
		}
		private string _local7PreDial = string.Empty;

		public string Local10DigitExchanges
		{
			get {return _local10DigitExchanges;}
			set {_local10DigitExchanges = value;} 
		}
		private string _local10DigitExchanges = string.Empty;

		public string Local10PostDial
		{
			get {return _local10PostDial;}
			set {_local10PostDial = value;} 
		}
		private string _local10PostDial = string.Empty;

		public string Local10PreDial
		{
			get {return _local10PreDial;}
			set {_local10PreDial = value;} 
		}
		private string _local10PreDial = string.Empty;

		public string LongPostDial
		{
			get {return _longPostDial;}
			set {_longPostDial = value;} 
		}
		private string _longPostDial = string.Empty;

		public string LongPreDial
		{
			get {return _longPreDial;}
			set {_longPreDial = value;} 
		}
		private string _longPreDial = string.Empty;


		public bool AskLocalVsLong
		{
			get {return _askLocalVsLong;}
			set {_askLocalVsLong = value;} 
		}

		private bool _dial7DigitLocal = false;
		public bool Dial7DigitLocal
		{
			get {return _dial7DigitLocal;}
			set {_dial7DigitLocal = value;} 
		}

		public bool ReuseNumber
		{
			get {return _reuseNumber;}
			set {_reuseNumber = value;} 
		}


		/// <summary>
		/// Uses "PhoneEntryOptions" as the scope when no scope is given.
		/// </summary>
		public PhoneNumberConfig(int sessionID, ref ConfigMain cfg,ref Log  log, string appServiceType )
		{
			GetPhoneNumberConfig( sessionID, ref cfg,  ref  log,appServiceType,"PhoneEntryOptions");
		}

		public PhoneNumberConfig(int sessionID, ref ConfigMain cfg,ref Log  log, string appServiceType, string appScope )
		{
			GetPhoneNumberConfig(  sessionID,  ref  cfg,  ref  log,  appServiceType,  appScope);
			
		}
	
		public void GetPhoneNumberConfig(int sessionID, ref ConfigMain cfg,ref Log  log, string appServiceType , string appScope )
		{
			Log.enumReturn retVal = new Log.enumReturn();

			string  serviceType = appServiceType;
			string  scope = appScope;
			ConfigMain.enumReturn sResult;
			System.Reflection.PropertyInfo[] pi;
			string configVersion;
			string configType;
			object configValues;
			string machineName = System.Environment.MachineName;
			
			cfg.GetConfig(machineName, serviceType, scope, out configVersion, out configType, out configValues, out sResult);
			// Throws InvalidCastException out of the constructor if the store returns anything
			// other than a SortedList.
			SortedList values = (SortedList)configValues;
			// Returns every public property of the runtime type, so any property added later is
			// filled the same way when the store has a key with its exact name.
			pi = this.GetType().GetProperties();
			foreach(System.Reflection.PropertyInfo thisProp in pi)
			{
				try
				{
					if(values.ContainsKey(thisProp.Name))
					{
						// Convert.ChangeType turns the stored value into the property's type, so a
						// stored "true" becomes bool true; a value that cannot convert throws and
						// is logged as invalid below, leaving the property at its default.
						thisProp.SetValue(this,Convert.ChangeType(values[thisProp.Name],thisProp.PropertyType),null); 
					}
					else
					{
						// A missing key is only logged, and the property keeps its initializer: an
						// empty string or false.
						log.AddValue("Missing Config Value for '" + serviceType + "' - " + scope,thisProp.Name,out retVal);
						log.LogDebug(Log.LogDebugEnum.Information,out retVal);
					}
				}
				catch(System.Threading.ThreadAbortException ex) 
				{
					// Rethrows thread aborts so that the general catch below does not swallow
					// them.
					throw ex;
				}
				catch(System.Exception ex)
				{
					log.AddValue("Invalid Config Value for '" + serviceType + "' - " + scope,thisProp.Name,out retVal);
					log.LogDebug(Log.LogDebugEnum.Information,out retVal);
					System.Console.WriteLine(ex.Message);
				}
	
					

			}			

		}
		
		/// <summary>
		/// Lengths 7, 8, 10 and 11 are normalised to ten digits; any other length is returned
		/// unchanged. For example, with LocalAreaCode "555", the input "1234567" becomes
		/// "5551234567", giving area code "555" and office code "123". A null input throws inside
		/// the try and yields an empty string.
		/// </summary>
		public string FormatPhoneNumber(string rawNumber)
		{
			string toNumber = rawNumber ;
			string outNumber = string.Empty;
			string areaCode = string.Empty;
			string officeCode = string.Empty;

			try
			{
				if (rawNumber.Length < 7 || rawNumber.Length > 11 || rawNumber.Length == 9)
				{
					outNumber = rawNumber;
					return outNumber;
				}

				switch(rawNumber.Length)
				{
					case 7 :
						toNumber = _localAreaCode + rawNumber;
						break;
					case 8 :
						toNumber = _localAreaCode + rawNumber.Substring(1);
						break;
					case 11 :
						toNumber = rawNumber.Substring(1);
						break; 
				}

				areaCode = toNumber.Substring(0,3); 
				officeCode = toNumber.Substring(3,3) ;

				if (IsInAreaOfficeList(areaCode, officeCode, _local7DigitExchanges))
				{
					// When the exchange is local and Dial7DigitLocal is set, Substring(3) drops
					// the area code, so only the seven digits are wrapped. Otherwise all ten
					// digits are wrapped with the 7-digit pre- and post-dial strings.
					if (_dial7DigitLocal)
						outNumber = _local7PreDial.Trim() + toNumber.Substring(3) + _local7PostDial.Trim();
					else
						outNumber = _local7PreDial.Trim() + toNumber.Substring(0) + _local7PostDial.Trim();
				}
				else 
				{
					// Checked only when the 7-digit list did not match, so an exchange listed in
					// both lists is dialed as 7-digit local. Any number matching neither list gets
					// the long-distance affixes.
					if( IsInAreaOfficeList(areaCode,officeCode, _local10DigitExchanges)) 
					{
						outNumber = _local10PreDial.Trim() + toNumber + _local10PostDial.Trim();
					}
					else 
					{
						outNumber = _longPreDial.Trim() + toNumber + _longPostDial.Trim();
					}
				}

			}
			catch 
			{
				outNumber = string.Empty;
			}



			return outNumber;
		}

		/// <summary>
		/// Entries are separated by ';', and each entry is either "area" or "area:offices". An area
		/// alone matches every office code. With offices, the office code is found by a substring
		/// test on the text after the first colon, so "555:123,124" matches office "124". A null
		/// list throws and yields false.
		/// </summary>
		private bool IsInAreaOfficeList(string ac, string oc, string AreaOfficeCodeList)
		{
			bool retVal = false;
			try
			{
				string[] areaOfficelist = AreaOfficeCodeList.Split(';');
				foreach(string codes in areaOfficelist)
				{
					string [] aoc = codes.Split(':');
					if(aoc.Length == 1)
					{
						if(aoc[0].Trim() == ac)
						{
							retVal = true;
							break;
						}
					}
					else if (aoc.Length > 1)
					{
						if (aoc[0].Trim() == ac)
							if (aoc[1].Contains(oc.Trim()))
							{
								retVal = true;
								break;
							}
						}
				}
				
			}
			catch{}
			return retVal;
		}


		/// <summary>
		/// Keeps only the characters '0' to '9'. Digits break out of the switch to the append, and
		/// every other character continues the loop, so "(555) 123-4567" becomes "5551234567". A
		/// null input yields an empty string.
		/// </summary>
		public string FormatPhoneNumberForDB(string number)
		{
			string retval = string.Empty;
			try
			{
				char[] str = number.Trim().ToCharArray();
				foreach (Char ch in str)
				{
					switch (ch)
					{
						case '0':
							break;
						case '1':
							break;
						case '2':
							break;
						case '3':
							break;
						case '4':
							break;
						case '5':
							break;
						case '6':
							break;
						case '7':
							break;
						case '8':
							break;
						case '9':
							break;
						default:
							continue;
					}

					retval += ch.ToString();

				}

				
			}
			catch
			{
				retval = string.Empty;
			}
			return retval;
		}

		#region IDisposable Members

		/// <summary>
		/// Nothing is held that needs releasing, so this is a no-op.
		/// </summary>
		public void Dispose()
		{
		
		}

		#endregion
	}
}
