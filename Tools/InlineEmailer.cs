using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Net;

namespace Norbevik.Tools
{
	/// <summary>
	/// Holds one placeholder tag and the text that replaces "{Tag}" in the body. Only the tags
	/// listed in the config (Data1 to Data9) are also recorded for billing.
	/// </summary>
	public class InlineEmailData
	{
		/// <summary>
		/// Chains to the two-argument constructor, so Tag and Value start as null here, not as the
		/// empty strings the field initialisers set.
		/// </summary>
		public InlineEmailData() : this(null, null) { }
		public InlineEmailData(string tag, string value)
		{
			_tag = tag;
			_value = value;
		}

		#region "Properties"
		private string _tag = string.Empty;
		public string Tag
		{
			get { return _tag; }
			set { _tag = value; }
		}

		private string _value = string.Empty;
		public string Value
		{
			get { return _value; }
			set { _value = value; }
		}
		#endregion
	}

	public class InlineEmailer : IDisposable
	{
		#region Constants
		private const string KEY = "CHANGEME";
		#endregion

		#region "Declarations"
		/// <summary>
		/// Tags from Data1 to Data9 in the config, in that order, with empty entries skipped. It
		/// sets which caller values are billed and the order they are stored in.
		/// </summary>
		private List<string> _dataTags = new List<string>();

		private string _toAddress1 = string.Empty;
		public string ToAddress1
		{
			get { return _toAddress1; }
			set { _toAddress1 = value; }
		}

		private string _toAddress2 = string.Empty;
		public string ToAddress2
		{
			get { return _toAddress2; }
			set { _toAddress2 = value; }
		}

		private string _toAddress3 = string.Empty;
		public string ToAddress3
		{
			get { return _toAddress3; }
			set { _toAddress3 = value; }
		}

		private string _ccAddress = string.Empty;
		public string CcAddress
		{
			get { return _ccAddress; }
			set { _ccAddress = value; }
		}

		private string _fromAddress = string.Empty;
		public string FromAddress
		{
			get { return _fromAddress; }
			set { _fromAddress = value; }
		}

		private string _subject = string.Empty;
		public string Subject
		{
			get { return _subject; }
			set { _subject = value; }
		}

		private string _body = string.Empty;
		public string Body
		{
			get { return _body; }
			set { _body = value; }
		}

		private string _smtpServer = string.Empty;
		public string SmtpServer
		{
			get { return _smtpServer; }
			set { _smtpServer = value; }
		}

		private string _smtpUser = string.Empty;
		public string SmtpUser
		{
			get { return _smtpUser; }
			set { _smtpUser = value; }
		}

		private string _smtpPassword = string.Empty;
		public string SmtpPassword
		{
			get { return _smtpPassword; }
			set { _smtpPassword = value; }
		}

		private bool _smtpAuthenticate = false;
		public bool SmtpAuthenticate
		{
			get { return _smtpAuthenticate; }
			set { _smtpAuthenticate = value; }
		}

		private string _serviceType = string.Empty;
		private string _appScope = string.Empty;
		#endregion

		#region "Constructor"

		/// <summary>
		/// Class Constructor.  Requires config record to be set (examples are below).
		/// <para>insert into tblELLEDORConfig values (SCOPE_IDENTITY(),'InlineEmailer','TestProc',NULL,'ToAddress1','{address}',1)</para>
		/// <para>insert into tblELLEDORConfig values (SCOPE_IDENTITY(),'InlineEmailer','TestProc',NULL,'ToAddress2','{address}',1)</para>
		/// <para>insert into tblELLEDORConfig values (SCOPE_IDENTITY(),'InlineEmailer','TestProc',NULL,'ToAddress3','{address}',1)</para>
		/// <para>insert into tblELLEDORConfig values (SCOPE_IDENTITY(),'InlineEmailer','TestProc',NULL,'CcAddress','{address}',1)</para>
		/// <para>insert into tblELLEDORConfig values (SCOPE_IDENTITY(),'InlineEmailer','TestProc',NULL,'FromAddress','{address}',1)</para>
		/// <para>insert into tblELLEDORConfig values (SCOPE_IDENTITY(),'InlineEmailer','TestProc',NULL,'Subject','Test Email Subject',1)</para>
		/// <para>insert into tblELLEDORConfig values (SCOPE_IDENTITY(),'InlineEmailer','TestProc',NULL,'Body','Test Email Body Line1 {tag1} Line2 {tag2} Line3 {tag3}',1)</para>
		/// <para>insert into tblELLEDORConfig values (SCOPE_IDENTITY(),'InlineEmailer','TestProc',NULL,'SmtpServer','{smtp server}',1)</para>
		/// <para>insert into tblELLEDORConfig values (SCOPE_IDENTITY(),'InlineEmailer','TestProc',NULL,'SmtpUser','user',1)</para>
		/// <para>insert into tblELLEDORConfig values (SCOPE_IDENTITY(),'InlineEmailer','TestProc',NULL,'SmtpPassword','{encrypted password}',1)</para>
		/// <para>insert into tblELLEDORConfig values (SCOPE_IDENTITY(),'InlineEmailer','TestProc',NULL,'SmtpAuthenticate','True',1)</para>
		/// <para>insert into tblELLEDORConfig values (SCOPE_IDENTITY(),'InlineEmailer','TestProc',NULL,'Data1','tag1',1)</para>
		/// <para>insert into tblELLEDORConfig values (SCOPE_IDENTITY(),'InlineEmailer','TestProc',NULL,'Data2','tag2',1)</para>
		/// <para>insert into tblELLEDORConfig values (SCOPE_IDENTITY(),'InlineEmailer','TestProc',NULL,'Data3','tag3',1)</para>
		/// </summary>
		/// <param name="sessionID">The session id of the caller.</param>
		/// <param name="serviceType">'InlineEmailer'.</param>
		/// <param name="appScope">Typically the service name, passed by the caller.</param>
		public InlineEmailer(int sessionID, string serviceType, string appScope)
		{
			// These two values are kept because the billing log is keyed by them on every send.
			_serviceType = serviceType;
			_appScope = appScope;

			// Loading comes before validation because validation checks the fields that loading
			// fills. A bad SmtpAuthenticate value or a failed password decrypt throws from here,
			// so construction fails.
			LoadConfig(sessionID, serviceType, appScope, System.Environment.MachineName);
			// Missing required settings are only logged. The object is still built, and the
			// problem shows up later as a failed SendMail.
			ValidateConfigParameters(serviceType, appScope, System.Environment.MachineName);
		}

		/// <summary>
		/// Class Constructor.  Requires config record to be set (examples are below).
		/// <para>insert into tblELLEDORConfig values (SCOPE_IDENTITY(),'InlineEmailer','TestProc',NULL,'ToAddress1','{address}',1)</para>
		/// <para>insert into tblELLEDORConfig values (SCOPE_IDENTITY(),'InlineEmailer','TestProc',NULL,'ToAddress2','{address}',1)</para>
		/// <para>insert into tblELLEDORConfig values (SCOPE_IDENTITY(),'InlineEmailer','TestProc',NULL,'ToAddress3','{address}',1)</para>
		/// <para>insert into tblELLEDORConfig values (SCOPE_IDENTITY(),'InlineEmailer','TestProc',NULL,'CcAddress','{address}',1)</para>
		/// <para>insert into tblELLEDORConfig values (SCOPE_IDENTITY(),'InlineEmailer','TestProc',NULL,'FromAddress','{address}',1)</para>
		/// <para>insert into tblELLEDORConfig values (SCOPE_IDENTITY(),'InlineEmailer','TestProc',NULL,'Subject','Test Email Subject',1)</para>
		/// <para>insert into tblELLEDORConfig values (SCOPE_IDENTITY(),'InlineEmailer','TestProc',NULL,'Body','Test Email Body Line1 {tag1} Line2 {tag2} Line3 {tag3}',1)</para>
		/// <para>insert into tblELLEDORConfig values (SCOPE_IDENTITY(),'InlineEmailer','TestProc',NULL,'SmtpServer','{smtp server}',1)</para>
		/// <para>insert into tblELLEDORConfig values (SCOPE_IDENTITY(),'InlineEmailer','TestProc',NULL,'SmtpUser','user',1)</para>
		/// <para>insert into tblELLEDORConfig values (SCOPE_IDENTITY(),'InlineEmailer','TestProc',NULL,'SmtpPassword','{encrypted password}',1)</para>
		/// <para>insert into tblELLEDORConfig values (SCOPE_IDENTITY(),'InlineEmailer','TestProc',NULL,'SmtpAuthenticate','True',1)</para>
		/// <para>insert into tblELLEDORConfig values (SCOPE_IDENTITY(),'InlineEmailer','TestProc',NULL,'Data1','tag1',1)</para>
		/// <para>insert into tblELLEDORConfig values (SCOPE_IDENTITY(),'InlineEmailer','TestProc',NULL,'Data2','tag2',1)</para>
		/// <para>insert into tblELLEDORConfig values (SCOPE_IDENTITY(),'InlineEmailer','TestProc',NULL,'Data3','tag3',1)</para>
		/// </summary>
		/// <param name="sessionID">The session id of the caller.</param>
		/// <param name="serviceType">'InlineEmailer'.</param>
		/// <param name="appScope">Typically the service name, passed by the caller.</param>
		/// <param name="machineName">The machineName.</param>
		public InlineEmailer(int sessionID, string serviceType, string appScope, string machineName)
		{
			_serviceType = serviceType;
			_appScope = appScope;

			// Same as the other constructor, except the config lookup uses the given machine name
			// instead of the local one.
			LoadConfig(sessionID, serviceType, appScope, machineName);
			ValidateConfigParameters(serviceType, appScope, machineName);
		}

		~InlineEmailer()
		{
			this.Dispose();
		}

		// Implement IDisposable
		public void Dispose()
		{
		}
		#endregion


		#region "Public Methods"
		/// <summary>
		/// SendMail
		/// </summary>
		/// <param name="cusomerIdentifier">The unique identifier for your company.</param>
		/// <param name="messageParams">The List of data to host the Config Tags and Data Values.</param>
		public bool SendMail(string cusomerIdentifier, List<InlineEmailData> messageParams)
		{
			MailMessage _message = null;
			SmtpClient _smtpClient = null;

			bool _return = false;

			try
			{
				// Invalid addresses throw FormatException while the message is built. The catch
				// below turns that into a logged false result.
				_message = BuildMailMessage(messageParams);
				_smtpClient = new SmtpClient(_smtpServer);

				// Credentials are set only when the config enables authentication. Otherwise the
				// client sends without credentials.
				if (_smtpAuthenticate)
				{
					_smtpClient.Credentials = new NetworkCredential(_smtpUser, _smtpPassword);
				}

				// The billing record is written only after Send returns. A message that fails to
				// send is never billed.
				_smtpClient.Send(_message);

				// Log (used for Billing)
				_return = LogInlineEmail(cusomerIdentifier, messageParams, _return);
			}
			catch (Exception exc)
			{
				// Only the exception message is logged. The stack trace and inner exceptions are
				// lost.
				LogToELLEDOR("InlineEmailer - SendMailFailed: " + exc.Message);
				_return = false;
			}
			finally
			{
				if (_smtpClient != null)
				{
					_smtpClient.Dispose();
				}
				if (_message != null)
				{
					_message.Dispose();
				}
			}

			return _return;
		}
		#endregion


		#region "Private Methods"
		/// <summary>
		/// Each call creates its own log object. The return codes from Log are not checked, so a
		/// failed log write goes unnoticed.
		/// </summary>
		private static void LogToELLEDOR(string message)
		{
			Norbevik.Core.DataManager.Log.enumReturn _log_return;
			Norbevik.Core.DataManager.Log _log = new Norbevik.Core.DataManager.Log(out _log_return);

			_log.Source = "InlineEmailer";
			_log.LogEvent(message, out _log_return);
		}

		private void LoadConfig(int sessionID, string serviceType, string appScope, string machineName)
		{
			string _string;
			Norbevik.Core.Config.ConfigMain.enumReturn _return;
			// The return codes from GetConfig are never checked. A missing setting is detected
			// only when its value is empty.
			Norbevik.Core.Config.ConfigMain _config = new Norbevik.Core.Config.ConfigMain(sessionID, out _return);

			_config.GetConfig(machineName, serviceType, appScope, "ToAddress1", out _string, out _return);
			_toAddress1 = _string;
			_config.GetConfig(machineName, serviceType, appScope, "ToAddress2", out _string, out _return);
			_toAddress2 = _string;
			_config.GetConfig(machineName, serviceType, appScope, "ToAddress3", out _string, out _return);
			_toAddress3 = _string;
			_config.GetConfig(machineName, serviceType, appScope, "CcAddress", out _string, out _return);
			_ccAddress = _string;
			_config.GetConfig(machineName, serviceType, appScope, "FromAddress", out _string, out _return);
			_fromAddress = _string;
			_config.GetConfig(machineName, serviceType, appScope, "Subject", out _string, out _return);
			_subject = _string;
			_config.GetConfig(machineName, serviceType, appScope, "Body", out _string, out _return);
			_body = _string;
			_config.GetConfig(machineName, serviceType, appScope, "SmtpServer", out _string, out _return);
			_smtpServer = _string;
			_config.GetConfig(machineName, serviceType, appScope, "SmtpUser", out _string, out _return);
			_smtpUser = _string;
			_config.GetConfig(machineName, serviceType, appScope, "SmtpPassword", out _string, out _return);
			// The stored password is DES-encrypted and is decrypted with KEY when loaded. A value
			// stored in plain text will not decrypt to the right password.
			_smtpPassword = Norbevik.Core.DataManager.Crypto.DecryptDES(KEY, _string);
			_config.GetConfig(machineName, serviceType, appScope, "SmtpAuthenticate", out _string, out _return);
			// Convert.ToBoolean accepts "True" or "False" in any letter case and returns false for
			// null. Any other text, including an empty string, throws FormatException.
			_smtpAuthenticate = Convert.ToBoolean(_string);

			// Empty Data entries are skipped, not kept as gaps. If only Data1 and Data3 are set,
			// the list holds two tags.
			_config.GetConfig(machineName, serviceType, appScope, "Data1", out _string, out _return);
			if (_string != string.Empty)
			{
				_dataTags.Add(_string);
			}
			_config.GetConfig(machineName, serviceType, appScope, "Data2", out _string, out _return);
			if (_string != string.Empty)
			{
				_dataTags.Add(_string);
			}
			_config.GetConfig(machineName, serviceType, appScope, "Data3", out _string, out _return);
			if (_string != string.Empty)
			{
				_dataTags.Add(_string);
			}
			_config.GetConfig(machineName, serviceType, appScope, "Data4", out _string, out _return);
			if (_string != string.Empty)
			{
				_dataTags.Add(_string);
			}
			_config.GetConfig(machineName, serviceType, appScope, "Data5", out _string, out _return);
			if (_string != string.Empty)
			{
				_dataTags.Add(_string);
			}
			_config.GetConfig(machineName, serviceType, appScope, "Data6", out _string, out _return);
			if (_string != string.Empty)
			{
				_dataTags.Add(_string);
			}
			_config.GetConfig(machineName, serviceType, appScope, "Data7", out _string, out _return);
			if (_string != string.Empty)
			{
				_dataTags.Add(_string);
			}
			_config.GetConfig(machineName, serviceType, appScope, "Data8", out _string, out _return);
			if (_string != string.Empty)
			{
				_dataTags.Add(_string);
			}
			_config.GetConfig(machineName, serviceType, appScope, "Data9", out _string, out _return);
			if (_string != string.Empty)
			{
				_dataTags.Add(_string);
			}
			// Released here because the config object is used only while loading.
			_config.Dispose();
		}

		private void ValidateConfigParameters(string serviceType, string appScope, string machineName)
		{
			// ToAddress2, ToAddress3 and CcAddress are optional. Only these five are required.
			if (_toAddress1 == string.Empty ||
				_fromAddress == string.Empty ||
				_subject == string.Empty ||
				_body == string.Empty ||
				_smtpServer == string.Empty)
			{
				System.Text.StringBuilder _SB = new System.Text.StringBuilder();
				_SB.Append("InlineEmailer - Missing Required Settings for ");
				_SB.Append(machineName);
				_SB.Append(",");
				_SB.Append(serviceType);
				_SB.Append(",");
				_SB.Append(appScope);
				_SB.Append(" ToAddress=");
				_SB.Append(_toAddress1);
				_SB.Append(", FromAddress=");
				_SB.Append(_fromAddress);
				_SB.Append(", Subject=");
				_SB.Append(_subject);
				_SB.Append(", Body=");
				// The full body template is written to the log, so the log line grows with the
				// template.
				_SB.Append(_body);
				_SB.Append(", SmtpServer=");
				_SB.Append(_smtpServer);

				LogToELLEDOR(_SB.ToString());
			}
		}

		// Tag String Data into the message body
		private string FormatBody(List<InlineEmailData> messageParams)
		{
			// Works on a copy of the template, so the same instance can send many times with
			// different data.
			string _body = this._body;
			System.Text.StringBuilder _SB;
			foreach (InlineEmailData _EMD in messageParams)
			{
				_SB = new System.Text.StringBuilder();
				_SB.Append("{");
				_SB.Append(_EMD.Tag);
				_SB.Append("}");

				// Replaces every occurrence, in list order. For example, Tag "tag1" with Value
				// "42" turns "Line1 {tag1}" into "Line1 42". A replaced value that contains a
				// later tag's placeholder is replaced again. A null Value removes the placeholder.
				// Placeholders with no matching tag stay in the text as written.
				_body = _body.Replace(_SB.ToString(), _EMD.Value);
			}
			return _body;
		}

		private MailMessage BuildMailMessage(List<InlineEmailData> messageParams)
		{
			// Empty optional addresses are left out, so that no address is built from an empty
			// string.
			MailMessage _return = new MailMessage();

			if (_toAddress1 != string.Empty)
			{
				_return.To.Add(new MailAddress(_toAddress1));
			}
			if (_toAddress2 != string.Empty)
			{
				_return.To.Add(new MailAddress(_toAddress2));
			}
			if (_toAddress3 != string.Empty)
			{
				_return.To.Add(new MailAddress(_toAddress3));
			}
			if (_ccAddress != string.Empty)
			{
				_return.CC.Add(new MailAddress(_ccAddress));
			}

			_return.From = new MailAddress(_fromAddress);
			_return.Subject = _subject;
			_return.Body = FormatBody(messageParams);

			return _return;
		}

		private bool LogInlineEmail(string cusomerIdentifier, List<InlineEmailData> messageParams, bool Return)
		{
			List<InlineEmailData> _MessageParams = new List<InlineEmailData>();

			// Remove data that is not needed for billing
			//  (only needed where specified in config)
			foreach (string _tag in _dataTags)
			{
				foreach (InlineEmailData _EMD in messageParams)
				{
					if (_tag == _EMD.Tag)
					{
						_MessageParams.Add(_EMD);
						break;
					}
				}
			}

			Norbevik.Tools.ralmefenInlineEmailLog _log = new Norbevik.Tools.ralmefenInlineEmailLog();

			Norbevik.Tools.ralmefenInlineEmailLog.enumReturn _ret;
			// Service type and app scope come from the constructor. The customer identifier comes
			// from the caller.
			_log.LogInlineEmail(_serviceType, _appScope, cusomerIdentifier, _MessageParams, out _ret);
			_log.Dispose();
			// The incoming Return value is never used. The result depends only on this status.
			if (_ret != Norbevik.Tools.ralmefenInlineEmailLog.enumReturn.NoError)
			{
				LogToELLEDOR("Error submitting InlineEmail: " + _ret.ToString());
				Return = false;
			}
			else
			{
				Return = true;
			}

			return Return;
		}
		#endregion
	}
}
