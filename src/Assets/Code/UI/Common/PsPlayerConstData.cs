/*
 * Holds a player's master flag, name, user id and level, read once from an SpDataModel at
 * construction and exposed read-only.
 */
using Belvatix;
using Belvatix.Global;
using UnityEngine;


namespace ValbeZo
{
   class PsPlayerConstData
    {
        private bool _isMaster;
        private string _name;
        private string _userId;
        private int _level;

        /// <summary>
        /// Reads four keys by exact name. The getters return only the values stored here, so later
        /// changes to the model are not seen.
        /// </summary>
        public PsPlayerConstData(SpDataModel data)
        {
            _isMaster = data.Get<bool>("bMaster");
            _name = data.Get<string>("sName");
            _userId = data.Get<string>("sUserId");
            _level = data.Get<int>("iLevel");
        }

        public bool isMaster { get { return _isMaster; } }
        public string name { get { return _name; } }
        public string userId { get { return _userId; } }
        public int level { get { return _level; } }
    }
}
