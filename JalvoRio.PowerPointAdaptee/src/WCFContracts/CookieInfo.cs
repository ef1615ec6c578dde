/*
 * Carries one cookie's domain, name, value and flags across a WCF service boundary as a data
 * contract. Each of its six public properties is a DataMember wrapping a private field with no
 * validation, so nulls pass through unchanged.
 */
using System.Runtime.Serialization;

namespace JalvoRio.WCFContracts
{
    [DataContract]
    public class CookieInfo
    {
        private string domain;

        [DataMember]
        public string Domain
        {
            get { return domain;  }
            set { domain = value;  }
        }

        private string name;

        [DataMember]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private string value;

        [DataMember]
        public string Value
        {
            // The field shares its name with the implicit value parameter, so this. is needed to
            // reach the field.
            get { return this.value; }
            set { this.value = value; }
        }

        private bool httpOnly;

        [DataMember]
        public bool HttpOnly
        {
            get { return httpOnly; }
            set { httpOnly = value; }
        }

        private bool forceSessionCookie;

        [DataMember]
        public bool ForceSessionCookie
        {
            get { return forceSessionCookie; }
            set { forceSessionCookie = value; }
        }

        private bool isLoggedIn;

        /// <summary>
        /// Serialized under the property name IsPluginLoggedIn, not the field name isLoggedIn.
        /// </summary>
        [DataMember]
        public bool IsPluginLoggedIn
        {
            get { return isLoggedIn; }
            set { isLoggedIn = value; }
        }
    }
}
