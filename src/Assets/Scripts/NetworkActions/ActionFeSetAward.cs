/*
 * Award action built from a JSON object's list. Each element's string value is appended with a
 * trailing semicolon, logged and sent as one string. WaitForReply is overridden to return false.
 */
using Belvatix.Network;
using UnityEngine;
using System.Text;

namespace ValbeZo
{
    class ActionFeSetAward : SpAction
    {
        public ActionFeSetAward(JSONObject jsonObject) : base("CClientActionSetAward", false)
        {
            StringBuilder s = new StringBuilder();
            // Elements holding "x" and "y" produce "x;y;", and an empty list produces an empty
            // string.
            foreach(JSONObject a in jsonObject.list)
            {
                s.Append(a.str+";");
            }

            Debug.Log("ActionFeSetAward " + s.ToString());
            data.Add<string>("sGuidsPlayers", s.ToString());
        }

        public override bool WaitForReply
        {
            get { return false; }
        }
    }
}
