using System;
using System.Data;
using System.Security.Cryptography;
using System.IO;

namespace Norbevik.Core.DataManager
{
	public class Crypto : System.IDisposable
	{
		public enum enumReturn
		{
			NoError, UserToken, PasswordToken, NamePasswordToken, TokenError, HashError, Unknown = 99
		}

		#region Private Variables
		bool mDebug = false;
		Log mLog;
		Log.enumReturn mLogRet;
		#endregion

		#region Properties
		public bool Debug
		{
			get{return mDebug;}
			set{mDebug = value;}
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Encrypt information using the provided key.
		/// </summary>
		/// <param name="Key">The key for encrypting the information.</param>
		/// <param name="UnencryptedInput">The information to encrypt.</param>
		/// <returns>The encrypted information.</returns>
		/// <remarks>The Key string needs to be exactly 8 characters.  Shorter or longer keys will cause an exception.</remarks>
		public static string EncryptDES(string Key, string UnencryptedInput)
		{
			DESCryptoServiceProvider cryptProvider = null; //provider for encrypting
			MemoryStream clearTextStream = null; //streams for encrypting
			CryptoStream encryptedStream = null; //streams for encrypting
			byte[] UnencryptedInputByteA;

			string EncryptedOutput = null;

			try
			{
				//create the instance of DES provider
				cryptProvider = new DESCryptoServiceProvider();

				//convert unencrypted input to bytes
				UnencryptedInputByteA = System.Text.Encoding.UTF8.GetBytes(UnencryptedInput);

				//set the key and initialization vector
				cryptProvider.Key = System.Text.Encoding.ASCII.GetBytes(Key);
				cryptProvider.IV = System.Text.Encoding.ASCII.GetBytes(Key);

				//create a memory stream
				clearTextStream = new System.IO.MemoryStream();

				//create a crypto stream for writing (encryption happens at this point)
				encryptedStream = new System.Security.Cryptography.CryptoStream(clearTextStream, cryptProvider.CreateEncryptor(), System.Security.Cryptography.CryptoStreamMode.Write);

				//send bytes to be encrypted
				encryptedStream.Write(UnencryptedInputByteA, 0, UnencryptedInputByteA.Length);

				//create the encrypted string
				encryptedStream.FlushFinalBlock();
				//get the encrypted bytes as a Base64 string (for atom)
				EncryptedOutput = System.Convert.ToBase64String(clearTextStream.ToArray());
			}
			catch(System.SystemException)
			{
				EncryptedOutput = null;
			}
			finally
			{
				//set all objects to null
				cryptProvider = null;
				clearTextStream = null;
				encryptedStream = null;
			}

			//return the encrypted data
			return EncryptedOutput;
		}


		/// <summary>
		/// Decrypt information using the provided key.
		/// </summary>
		/// <param name="Key">The key for decrypting the information.</param>
		/// <param name="EncryptedInput">The information to decrypt.</param>
		/// <returns>The decrypted information.</returns>
		/// <remarks>The Key string needs to be exactly 8 characters.  Shorter or longer keys will cause an exception.</remarks>
		public static string DecryptDES(string Key, string EncryptedInput)
		{
			DESCryptoServiceProvider cryptProvider = null; //provider for decrypting
			System.IO.MemoryStream clearTextStream = null; //streams for decrypting
			System.Security.Cryptography.CryptoStream encryptedStream = null; //streams for decrypting
			byte[] EncryptedInputByteA = null;

			string DecryptedOutput = null;

			try
			{
				//chances are the encrypted input came from the web service as Base64 string.
				//convert encrypted input to base64 bytes.
				EncryptedInputByteA = System.Convert.FromBase64String(EncryptedInput);

				//create the instance of DES provider
				cryptProvider = new DESCryptoServiceProvider();

				//set the key and initialization vector
				cryptProvider.Key = System.Text.Encoding.ASCII.GetBytes(Key);
				cryptProvider.IV = System.Text.Encoding.ASCII.GetBytes(Key);

				//create a memory stream
				clearTextStream = new System.IO.MemoryStream();

				//create a crypto stream for writing (decryption happens at this point)
				encryptedStream = new System.Security.Cryptography.CryptoStream(clearTextStream, cryptProvider.CreateDecryptor(), System.Security.Cryptography.CryptoStreamMode.Write);

				//send bytes to be decrypted
				encryptedStream.Write(EncryptedInputByteA, 0, EncryptedInputByteA.Length);

				//create the decrypted string
				encryptedStream.FlushFinalBlock();
				//get the decrypted bytes as a UTF-8 string
				DecryptedOutput = System.Text.Encoding.UTF8.GetString(clearTextStream.ToArray());
			}
			catch(System.SystemException)
			{
				DecryptedOutput = null;
			}
			finally
			{
				//set all objects to null
				cryptProvider = null;
				clearTextStream = null;
				encryptedStream = null;
			}

			//return the decrypted data
			return DecryptedOutput;
		}
		#endregion

		public Crypto(out enumReturn retValCrypto)
		{
			try
			{
				mLog = new Log(out mLogRet);
				mLog.Source = "ralmefenSecurity Crypto";
				mLog.ServiceType = "Core";
				retValCrypto = enumReturn.NoError;
			}
			catch(System.Exception Ex)
			{
				if(mLog != null)
					mLog.LogEvent(Ex, out mLogRet);
				retValCrypto = enumReturn.Unknown;
			}
		}

		#region IDisposable
		public void Dispose()
		{
			try
			{
				if(mLog != null)
				{
					mLog.Dispose();
					mLog = null;
				}
			}
			catch
			{
			}
			finally
			{
				System.GC.SuppressFinalize(this);
			}
		}

		~Crypto()
		{
			Dispose();
		}
		#endregion

		#region Public Methods
		public bool CreateToken(string data, out string token, out enumReturn retValToken)
		{
			enumReturn outRet;

			bool retVal = false;

			try
			{	
				retValToken = enumReturn.NoError;
				token = null;

				MD5CryptoServiceProvider MD5Crypt = new MD5CryptoServiceProvider();

				if(data != null)
				{
					string cleanData;

					if(!CleanInput(data, out cleanData, out outRet)) //check for empty token
					{
						retValToken = enumReturn.TokenError;
						retVal = false;
					}
					else
					{
						if((cleanData.Length % 4) != 0)
							cleanData = cleanData.PadRight(cleanData.Length + System.Math.Abs((cleanData.Length % 4)-4),System.Convert.ToChar("x"));

						string newToken;
						
						byte[] Buffer = System.Convert.FromBase64String(cleanData);
						byte[] Hash = MD5Crypt.ComputeHash(Buffer);
					
						newToken = System.Convert.ToBase64String(Hash);
						token = newToken.Replace("==",string.Empty);
						retVal = true;
					}
				}
				else
				{
					token = null;
					retVal = true; //empty token
				}
			}
			catch(System.SystemException Ex)
			{
				token = null;
				retValToken = enumReturn.TokenError;
				mLog.LogEvent(Ex, out mLogRet);
				retVal = false;
			}

			return retVal;
		}

		private bool CleanInput(string dataIn, out string dataOut, out enumReturn retValClean)
		{
			bool retVal = false;

			try
			{
				retValClean = enumReturn.NoError;
				System.Text.StringBuilder SB = new System.Text.StringBuilder();

				if(dataIn != null)
				{
					char[] cleanText = dataIn.ToCharArray();
					for (int i=0; i < cleanText.Length; i++) 
					{
						if(cleanText[i] > 127 || !System.Char.IsLetterOrDigit(cleanText[i]))
							cleanText[i] = System.Convert.ToChar("x");
					}

					SB.Append(cleanText);
				
					dataOut = SB.ToString();
				}
				else
				{
					dataOut = null;
				}

				retVal = true;
			}
			catch(System.SystemException Ex)
			{
				dataOut = null;
				retValClean = enumReturn.Unknown;
				mLog.LogEvent(Ex, out mLogRet);
				retVal = false;
			}

			return retVal;
		}

		public bool GenPasswordHash(string userName, string password, out string userHash, out enumReturn retValCrypto)
		{
			bool retVal = false;

			try
			{
				retValCrypto = enumReturn.NoError;
				userName = userName.ToUpper();
				userHash = null;

				string passToken, userToken, nameTokenKey;
				enumReturn ret;

				if(!CreateToken(password, out passToken, out ret))
				{
					retValCrypto = enumReturn.PasswordToken;
					retVal = false;
				}
				else if(!CreateToken(userName, out userToken, out retValCrypto))
				{
					retValCrypto = enumReturn.UserToken;
					retVal = false;
				}
				else
				{
					if(!CreateToken(passToken + userToken, out nameTokenKey, out retValCrypto))
					{
						retValCrypto = enumReturn.NamePasswordToken;
						retVal = false;
					}
					else
					{
						userHash = passToken + userToken + nameTokenKey;
	
						retVal = true;
					}
				}
			}
			catch(System.SystemException Ex)
			{
				userHash = null;
				retValCrypto = enumReturn.Unknown;
				mLog.LogEvent(Ex, out mLogRet);
				retVal = false;
			}

			return retVal;
		}
		#endregion
	}
}
