/*
 * Carries one host's name, user and password, with the password kept in encrypted form.
 */
using System.Xml.Serialization;

namespace IModule {
    public class HostInfo {
        public int id;
        public string pc;
        public string user;
        public string password;
        /// <summary>
        /// Reads and writes the plain password through Crypt, while only the encrypted password
        /// field is serialized.
        /// </summary>
        [XmlIgnore]
        public string DecryptPass { get { return Crypt.decrypt(password); } 
            set { password = Crypt.encrypt(value); } }
        public HostInfo() {
            pc = "";
            user = "";
            password = "";
        }

        /// <summary>
        /// _pass is stored as given, so it must already be in the encrypted form that DecryptPass
        /// expects.
        /// </summary>
        public HostInfo(string _pc, string _user, string _pass) {
            pc = _pc;
            user = _user;
            password = _pass;
        }

        public HostInfo(int _id, string _pc, string _user, string _pass) {
            id = _id;
            pc = _pc;
            user = _user;
            password = _pass;
        }

        public override string ToString() {
            return pc;
        }
    }

    public class CreateJobTimer {
        private System.Timers.Timer timer;
    }
}
