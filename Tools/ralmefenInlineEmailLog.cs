/*
 * Logs one inline email by sending a request named "LogInlineEmailAddItem" through the connect,
 * request and disconnect calls inherited from DataMain. The caller passes a service type, scope,
 * customer id and data items. Only each item's Value is sent, as data1, data2 and so on in list
 * order. The outcome is returned both as a bool and as an enumReturn code.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Norbevik.Core.DataManager;

namespace Norbevik.Tools
{
	public class ralmefenInlineEmailLog : DataMain
	{
		public enum enumReturn
		{
			NoError = 0,
			TooManyDataItems = 1,
			InvalidInputParams = 2,
			InvalidServiceType = 3,
			InsertError = 4,
			ConnectFailed = 5,
			Unknown = 6
		}

		public bool LogInlineEmail(string serviceType,
								   string appScope,
								   string customerID,
								   List<InlineEmailData> messageParams,
								   out enumReturn retVal)
		{
			bool _return = true;
			retVal = enumReturn.NoError;
			dmEnumReturn _ret;
			SortedList _Inputs = new SortedList();
			SortedList _Outputs = new SortedList(new CaseInsensitiveComparer());

			try
			{
				if (!Connect(out _ret))
				{
					_return = false;
					retVal = enumReturn.ConnectFailed;
				}
				else if (messageParams.Count > 10)
				{
					_return = false;
					retVal = enumReturn.TooManyDataItems;
				}
				else
				{
					_Inputs.Add("serviceType", serviceType);
					_Inputs.Add("inlineEmailType", appScope);
					_Inputs.Add("customerID", customerID);
					// Numbering starts at 1, so the third item is sent as "data3".
					int _count = 1;
					foreach (InlineEmailData _emd in messageParams)
					{
						_Inputs.Add("data" + _count.ToString(), _emd.Value);
						_count++;
					}

					if (!ProcessRequest("LogInlineEmailAddItem",
										 _Inputs,
										 DataReturn.AsNonQuery,
										 null,
										 ref _Outputs,
										 out _ret))
					{
						// A RETURN_VALUE of -101, -102 or -103 gets its own code; any other value
						// becomes Unknown.
						switch (Convert.ToInt32(_Outputs["RETURN_VALUE"]))
						{
							case -101:
								retVal = enumReturn.InvalidInputParams;
								break;
							case -102:
								retVal = enumReturn.InvalidServiceType;
								break;
							case -103:
								retVal = enumReturn.InsertError;
								break;
							default:
								retVal = enumReturn.Unknown;
								break;
						}
						_return = false;
					}
					else
					{
						_return = true;
					}
				}
			}
			catch
			{
				_return = false;
				retVal = enumReturn.Unknown;
			}
			finally
			{
				// Disconnect runs on every path. If it fails, the result becomes false, but retVal
				// is left as it was.
				if (!Disconnect(out _ret))
				{
					_return = false;
				}
				_Inputs = null;
				_Outputs = null;
			}
			return _return;
		}
	}
}
