/*
 * Holds the name, SQL type, size, direction and value of one SQL parameter. The constructor sets
 * all five values through the properties, and each property can be changed afterwards.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Norbevik.Core.DataManager
{
	/// <summary>
	/// Summary description for Parameter.
	/// </summary>
	[Serializable]
	internal sealed class Parameter: System.IDisposable
	{
		#region PRIVATE VARIABLES

		private string pParameterName = "";
		/// <summary>
		/// Defaults to VarChar with an empty string value until the constructor overwrites them.
		/// </summary>
		private SqlDbType pDataType = SqlDbType.VarChar;
		private int pSize;
		private ParameterDirection pDirection;
		private object pValue = "";

		#endregion PRIVATE VARIABLES
		
		#region PUBLIC PROPERTIES

		public string ParameterName
		{
			get{return pParameterName;}
			set{pParameterName = value;}
		}

		public SqlDbType DataType
		{
			get{return pDataType;}
			set{pDataType = value;}
		}

		public int Size
		{
			get{return pSize;}
			set{pSize = value;}
		}

		public ParameterDirection Direction
		{
			get{return pDirection;}
			set{pDirection = value;}
		}

		public object Value
		{
			get{return pValue;}
			set{pValue = value;}
		}

		#endregion PUBLIC PROPERTIES

		#region CONSTRUCTORS

		public Parameter(string sParameterName, SqlDbType sDataType, int sSize, ParameterDirection sDirection, object sValue)
		{
			ParameterName = sParameterName;
			DataType = sDataType;
			Size = sSize;
			Direction = sDirection;
			Value = sValue;
		}

		#endregion CONSTRUCTORS

		/// <summary>
		/// The class holds no unmanaged resources, so there is nothing to release.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
