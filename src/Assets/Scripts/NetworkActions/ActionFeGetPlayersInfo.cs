/*
 * Requests information on a set of players. It joins their guids into one string, each guid
 * followed by a semicolon, logs that string and sends it as sGuidsPlayers.
 */
using System.Collections.Generic;
using Belvatix.Network;
using UnityEngine;
using System.Text;

namespace ValbeZo
{
    class ActionFeGetPlayersInfo : SpAction
    {
        public static readonly string ExpectedReply = "CFEServerActionGetPlayersInfo";

        public override string expectedReply
        {
            get { return ExpectedReply; }
        }

        public ActionFeGetPlayersInfo(List<string> sGuidsPlayers) : base("CClientActionGetPlayersInfo", false)
        {
            StringBuilder s = new StringBuilder();
            // Guids "a" and "b" give "a;b;". An empty list sends an empty string, and a null list
            // throws when the loop enumerates it.
            foreach(string a in sGuidsPlayers)
            {
                s.Append(a+";");
            }

            Debug.Log("ActionFeGetPlayersInfo " + s.ToString());
            data.Add<string>("sGuidsPlayers", s.ToString());
        }

        public override bool IsExpectedReply(SpAction reply)
        {
            return reply.name == ExpectedReply;
        }
    }
}
