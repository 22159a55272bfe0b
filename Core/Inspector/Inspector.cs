/*
 * Holds one inspector's identity and sign-in details as plain read-write properties, with every
 * string defaulting to empty so a new instance returns no nulls until a caller assigns one.
 * InspectorMain fills instances from data rows and sends their values back as request parameters.
 */
namespace Norbevik.Core.Inspector
{
    public class Inspector
    {
        private int _inspectorID;
        public int InspectorID
        {
            get { return _inspectorID; }
            set { _inspectorID = value; }
        }

        private string _lastName=string.Empty;
        public string LastName
        {
            get { return _lastName; }
            set { _lastName = value; }
        }

        private string _firstName = string.Empty;
        public string FirstName
        {
            get { return _firstName; }
            set { _firstName = value; }
        }

        private string _initials = string.Empty;
        public string Initials
        {
            get { return _initials; }
            set { _initials = value; }
        }

        private string _hostUserID = string.Empty;
        public string HostUserID
        {
            get { return _hostUserID; }
            set { _hostUserID = value; }
        }

        /// <summary>
        /// InspectorMain encrypts this and Pin with Crypto.EncryptDES before storing them and
        /// decrypts them when loading, so the property holds the plain value.
        /// </summary>
        private string _hostPassword = string.Empty;
        public string HostPassword
        {
            get { return _hostPassword; }
            set { _hostPassword = value; }
        }


        private string _pin = string.Empty;
        public string Pin
        {
            get { return _pin; }
            set { _pin = value; }
        }

    }

}
