// The library's example: a front end logs a debug record with two details through Log, then reads it back
// through LogData.
using System;
using System.Data;
using Norbevik.Core.DataManager;

class Program
{
	static int Main()
	{
		Log.enumReturn ret;
		using (var log = new Log(out ret))
		{
			log.SessionID = 1;
			log.ServiceType = "Core";
			log.Source = "Example";
			log.AddValue("Permit", "B-2041", out ret);
			log.AddValue("Inspection", "Footing", out ret);
			// A false result prints the out code and ends the run with exit code 1, as an empty
			// read-back below also does; only a run that gets through both steps returns 0.
			if (!log.LogDebug(Log.LogDebugEnum.Debug, out ret))
			{
				Console.WriteLine("LogDebug failed: " + ret);
				return 1;
			}
		}
		LogData.enumReturn dataRet;
		using (var data = new LogData(out dataRet))
		{
			DataSet set = data.LogDebugGetItem("", "Core", 0, out dataRet);
			// The null test comes first, so Tables[0] is never read from a null DataSet.
			if (set == null || set.Tables[0].Rows.Count == 0)
			{
				Console.WriteLine("Nothing read back: " + dataRet);
				return 1;
			}
			object logID = set.Tables[0].Rows[0]["LogID"];
			// Only rows sharing the first row's LogID are printed, and DataName DESC sorts them by
			// name from Z to A, so Permit prints before Inspection.
			foreach (DataRow row in set.Tables[0].Select("LogID = " + logID, "DataName DESC"))
				Console.WriteLine("Log {0} ({1}, {2}, {3}): {4} = {5}", row["LogID"], row["LogType"], row["Source"],
					row["ServiceType"], row["DataName"], row["DataValue"]);
		}
		return 0;
	}
}
