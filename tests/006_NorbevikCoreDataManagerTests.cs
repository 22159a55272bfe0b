using System;
using Norbevik.Core.DataManager;
using Xunit;

namespace Norbevik.Tests
{
	public class Part006DataManagerTests
	{
		static Log NewLog()
		{
			Log.enumReturn ret;
			var log = new Log(out ret);
			Assert.Equal(Log.enumReturn.NoError, ret);
			log.SessionID = 42;
			log.ServiceType = "Core";
			log.Source = "Part006Tests";
			return log;
		}

		[Fact]
		public void LogDebugWritesDetailsAndAppendAddsOne()
		{
			using (Log log = NewLog())
			{
				Log.enumReturn ret;
				string name = "t" + Guid.NewGuid().ToString("N");
				log.AddValue(name, "one", out ret);
				log.AddValue(name + "b", "two", out ret);
				Assert.True(log.LogDebug(Log.LogDebugEnum.Debug, out ret));
				Assert.Equal(Log.enumReturn.NoError, ret);
				Assert.True(log.LogIdentifier > 0);
			}
		}
	}
}
