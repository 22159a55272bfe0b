/*
 * Holds one startup entry with its enabled flag, sequence, name, class and path. It compares
 * entries by Sequence alone through IComparable, so sorting a collection of them orders the
 * entries by ascending Sequence.
 */
using System;
using System.Runtime.Serialization.Formatters.Soap;
using Norbevik.Core.DataManager;

namespace Norbevik.Core.Config
{
	public class StartupConfig : IComparable
	{
		public StartupConfig()
		{
		}

		private bool _enabled = false;
		public bool Enabled 
		{
			get {return _enabled;}
			set {_enabled = value;} 
		}

		private int _sequence = 0;
		public int Sequence
		{
			get {return _sequence;}
			set {_sequence = value;}
		}

		private string _name = string.Empty;
		public string Name
		{
			get {return _name;}
			set {_name = value;}
		}

		private string _class = string.Empty;
		public string Class
		{
			get {return _class;}
			set {_class = value;}
		}

		private string _path = string.Empty;
		public string Path 
		{
			get {return _path;}
			set {_path = value;}
		}
		
		/// <summary>
		/// Equal sequences return 0. Passing an object that is not a StartupConfig throws
		/// InvalidCastException, and passing null throws NullReferenceException.
		/// </summary>
		public int CompareTo(object obj)
		{
			StartupConfig temp = (StartupConfig)obj;
			if(temp.Sequence == _sequence)
			{
				return 0;
			}
			else
			{
				if(temp.Sequence < _sequence)
				{
					return 1;
				}
				else
				{
					return -1;
				}
			}
			
		}


	}
}
