/*
 * Exercises the licence API with no licence stored. A LicenseMain built with a session loads an
 * empty tree, and every licence query returns false with NoError. A session of zero leaves
 * LicenseObject null, and the query then reports Unknown. The last test builds an ELLEDORLicense
 * tree by hand (machine, portal, service type, module and property details) and checks that each
 * lookup matches names regardless of letter case.
 */
using System;
using System.Collections;
using System.Data;
using Norbevik.Core.License;
using Xunit;

namespace Norbevik.Tests
{
	// No licence rows exist (none are shipped or made): every test runs behind the check, on the refusal path.
	public class Part011LicenseTests
	{
		[Fact]
		public void LoadWithoutLicenceRefusesEveryCheck()
		{
			LicenseMain.enumReturn ret;
			using (var lic = new LicenseMain(7, out ret))
			{
				// The constructor reports LicenseNotImported through its out value but still
				// yields an object whose Machines list is empty, so the queries below run against
				// an empty tree.
				Assert.Equal(LicenseMain.enumReturn.LicenseNotImported, ret);
				Assert.Empty(lic.LicenseObject.Machines);
				string m = Environment.MachineName;
				// Each overload returns false but leaves ret as NoError, so a refusal is a normal
				// answer here, not an error code.
				Assert.False(lic.IsLicensed(m, out ret)); Assert.Equal(LicenseMain.enumReturn.NoError, ret);
				Assert.False(lic.IsLicensed(m, 1, out ret)); Assert.Equal(LicenseMain.enumReturn.NoError, ret);
				Assert.False(lic.IsLicensed(m, "IVR", out ret)); Assert.Equal(LicenseMain.enumReturn.NoError, ret);
				Assert.False(lic.IsServiceTypeLicensed(m, "IVR", "Core", out ret)); Assert.Equal(LicenseMain.enumReturn.NoError, ret);
				Assert.False(lic.IsLicensed(m, "IVR", "Core", "Reports", out ret)); Assert.Equal(LicenseMain.enumReturn.NoError, ret);
				// Machine and portal are checked first, so an absent one is a plain refusal, not Unknown.
				Assert.False(lic.IsModuleLicensed(m, "IVR", "Core", "Admin", out ret)); Assert.Equal(LicenseMain.enumReturn.NoError, ret);
				Assert.False(lic.IsLicensed(m, "IVR", "Core", "Admin", "Edit", out ret)); Assert.Equal(LicenseMain.enumReturn.NoError, ret);
				SortedList languages;
				// Languages also refuses, and the check below expects an empty SortedList back
				// rather than null.
				Assert.False(lic.Languages(m, "IVR", "Core", out languages, out ret)); Assert.Equal(LicenseMain.enumReturn.NoError, ret);
				Assert.Empty(languages);

				// Reloading, or loading an unknown licence, finds nothing either.
				Assert.False(lic.GetLicense(0, out ret)); Assert.Equal(LicenseMain.enumReturn.LicenseNotImported, ret);
				// Both a zero id and the largest int id yield LicenseNotImported.
				Assert.False(lic.GetLicense(int.MaxValue, out ret)); Assert.Equal(LicenseMain.enumReturn.LicenseNotImported, ret);

				// ValidateLicense reports the same LicenseNotImported code, since nothing was
				// loaded.
				Assert.False(lic.ValidateLicense(out ret)); Assert.Equal(LicenseMain.enumReturn.LicenseNotImported, ret);
				// Disabling a licence that does not exist is refused by the procedure (-1).
				Assert.False(lic.DisableLicense(int.MaxValue, out ret)); Assert.Equal(LicenseMain.enumReturn.ProcessRequestFailed, ret);
			}
		}

		[Fact]
		public void NoSessionIdLoadsNothing()
		{
			LicenseMain.enumReturn ret;
			using (var lic = new LicenseMain(0, out ret))
			{
				// With session 0 the constructor reports RequiredSessionIDNotSupplied and leaves
				// LicenseObject null. IsLicensed then gives Unknown, unlike the NoError refusal of
				// the loaded-but-empty case.
				Assert.Equal(LicenseMain.enumReturn.RequiredSessionIDNotSupplied, ret);
				Assert.Null(lic.LicenseObject);
				Assert.False(lic.IsLicensed("any", out ret));
				Assert.Equal(LicenseMain.enumReturn.Unknown, ret);
			}
		}

		[Fact]
		public void TreeBuiltByHand()
		{
			var tree = new ELLEDORLicense();
			// The port count passed here is read back later as PortCount.
			Assert.True(tree.AddMachine("M1", 4));
			Machine machine = tree.GetMachine("m1");
			Assert.Equal(4, machine.PortCount);
			Assert.True(machine.AddPortal("IVR"));
			Portal portal = machine.GetPortal("ivr");
			var props = new DataTable();
			props.Columns.Add("DataName"); props.Columns.Add("DataValue");
			// Two rows share the DataName "Reports" with different values, so the stored property
			// shows which of the two rows is kept.
			props.Rows.Add("Reports", "TRUE"); props.Rows.Add("Reports", "FALSE");
			// The final true is read back as MultiDepartmentYN.
			Assert.True(portal.AddServiceType("Core", "Core services", 2, props, true));
			ServiceType st = portal.GetServiceType("CORE");
			Assert.True(st.MultiDepartmentYN);
			Assert.Equal("TRUE", ((PropertyDetail)st.PropertyDetails["reports"]).DataValue); // first row per name wins
			Assert.True(st.AddModule("Languages", false, 3, "P1"));
			Module module = st.GetModule("languages");
			Assert.True(module.AddPropertyDetail("en", "English"));
			Assert.Equal("English", ((PropertyDetail)module.PropertyDetails["EN"]).DataValue);
			// Absent names give null rather than throwing.
			Assert.Null(st.GetModule("Other"));
			Assert.Null(tree.GetMachine("M2"));
		}
	}
}
