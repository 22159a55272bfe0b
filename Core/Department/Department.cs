/*
 * Holds one department's ID, display name, description and an enabled flag as plain get/set
 * properties with no checks on the values. The two text fields start as empty strings rather than
 * null.
 */
namespace Norbevik.Core.Department
{
	/// <summary>
	/// Department Class
	/// </summary>
	public class Department
	{
		private bool _enabled;
		private int _departmentID;
		private string _description = string.Empty;
		private string _displayName = string.Empty;

        /// <summary>
        /// False by default. GetDepartmentUsers sets it true for the departments linked to a user,
        /// and AddUserDepartments writes only the departments that have it set.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                _enabled = value;
            }
        }

        public int DepartmentID
        {
            get
            {
                return _departmentID;
            }
            set
            {
                _departmentID = value;
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
            }
        }

        public string DisplayName
        {
            get
            {
                return _displayName;
            }
            set
            {
                _displayName = value;
            }
        }
    }
}
