/*
 * Holds one factory's settings; OrderProgressService passes its address, type, store, user and
 * pass to DBConnect to open a database.
 */
using One.MesGroup.Server;

namespace One.MesGroup.Menu
{ 
    public class FactoryInfo
    {
        public string _profile { get; set; }

        public string _alias{ get; set; }

        public string _address{ get; set; }

        public string _store { get; set; }

        public string _user { get; set; }

        public string _pass { get; set; }

        public int _type { get; set; }
    }
}
