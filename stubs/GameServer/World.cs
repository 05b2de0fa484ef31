// Stand-in for the game's servers: what they keep in memory (profiles by device id, sessions, battle results, rooms) and the console commands.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Belvatix;

namespace GameServer
{
    class Profile
    {
        public int Id;
        public string Name, Locale = "en", Tag, CustomData = "{}";
        public int Coins = Catalog.StartCoins, Rating, Games, Wins;
        public readonly HashSet<int> Fish = new HashSet<int> { 1 };
        public DateTime VipUntil = DateTime.MinValue;
        public DateTime VipWindowAt;                     // the VIP shop window may show again from then
        public BattleResult LastResult, Deferred;
        public string LinkCode;
        public DateTime LinkCodeUntil;

        /// <summary>The player's code for friends: the first 5 characters of the tag, as the client keeps it.</summary>
        public string Code
        {
            get { return Tag.Substring(0, 5); }
        }

        public bool IsVip
        {
            get { return VipUntil > DateTime.UtcNow; }
        }

        public int VipSeconds
        {
            get { return IsVip ? (int)Math.Ceiling((VipUntil - DateTime.UtcNow).TotalSeconds) : 0; }
        }
    }

    /// <summary>The result of one player's battle, as the front-end's game-finished answer carries it.</summary>
    class BattleResult
    {
        public string Killer = string.Empty;
        public bool Vip;
        public int Score, Time, Rating, Coins, CoinsVip, Place, Frags;

        public void Fill(SpDataModel data)
        {
            data.Add("sKiller", Killer);
            data.Add("bVip", Vip);
            SpDataModel stats = new SpDataModel("Stats");
            stats.Add("iScore", Score);
            stats.Add("iTime", Time);
            data.Add("Stats", stats);
            SpDataModel awards = new SpDataModel("Awards");
            awards.Add("iRating", Rating);
            SpDataModel resource = new SpDataModel("Resource");
            resource.Add("iResourceType", Res.Coins);
            resource.Add("iQuantity", Coins);
            awards.Add("Resource", resource);
            SpDataModel resourceVip = new SpDataModel("ResourceVip");
            resourceVip.Add("iResourceType", Res.Coins);
            resourceVip.Add("iQuantity", CoinsVip);
            awards.Add("ResourceVip", resourceVip);
            data.Add("Awards", awards);
        }

        public override string ToString()
        {
            return "score " + Score + ", " + Time + " s, place " + Place + ", frags " + Frags + ", rating " + Rating
                + ", coins " + Coins + " (VIP " + CoinsVip + ")" + (Killer.Length > 0 ? ", eaten by " + Killer : string.Empty);
        }
    }

    /// <summary>A front-end session: a logged-in device, on a connection while it is connected.</summary>
    class Session
    {
        public string Guid, Device;
        public Profile Profile;
        public TcpPeer Conn;
        public int ShipId = 1;
        public string FriendCode = string.Empty, RoomGuid;
    }

    class World
    {
        public const int VipWindowPause = 600;   // seconds between two showings of the VIP shop window
        public const int LinkCodeMinutes = 10;
        public const int MaxRooms = 50;

        public readonly object Gate = new object();
        public readonly Options Options;
        public readonly List<Profile> Profiles = new List<Profile>();
        public readonly Dictionary<string, Session> Sessions = new Dictionary<string, Session>();
        public readonly List<TcpPeer> FrontendPeers = new List<TcpPeer>();
        public readonly List<Room> Rooms = new List<Room>();
        public readonly Random Random = new Random();
        public bool ForceError;

        private readonly Dictionary<string, Profile> _byDevice = new Dictionary<string, Profile>();

        public World(Options options)
        {
            Options = options;
        }

        public Profile ProfileOf(string device)
        {
            Profile profile;
            return _byDevice.TryGetValue(device, out profile) ? profile : null;
        }

        public Profile CreateProfile(string device, string name, string locale)
        {
            Profile profile = new Profile { Id = Profiles.Count + 1, Name = name, Locale = locale };
            do
            {
                profile.Tag = RandomCode(5) + profile.Id.ToString("D4");
            }
            while (Profiles.Any(p => p.Code == profile.Code));
            profile.VipWindowAt = DateTime.UtcNow.AddSeconds(VipWindowPause);
            Profiles.Add(profile);
            _byDevice[device] = profile;
            return profile;
        }

        /// <summary>From now on this device logs into the given profile.</summary>
        public void LinkDevice(string device, Profile profile)
        {
            _byDevice[device] = profile;
        }

        public string RandomCode(int length)
        {
            const string letters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            char[] code = new char[length];
            for (int i = 0; i < length; i++)
            {
                code[i] = letters[Random.Next(letters.Length)];
            }
            return new string(code);
        }

        public Session SessionOfDevice(string device)
        {
            return Sessions.Values.FirstOrDefault(s => s.Device == device);
        }

        public Session NewSession(string device, Profile profile, TcpPeer conn)
        {
            Session session = new Session { Guid = System.Guid.NewGuid().ToString(), Device = device, Profile = profile, Conn = conn };
            Sessions[session.Guid] = session;
            conn.Session = session;
            return session;
        }

        public void EndSession(Session session)
        {
            Sessions.Remove(session.Guid);
            if (session.Conn != null && session.Conn.Session == session)
            {
                session.Conn.Session = null;
            }
            session.Conn = null;
        }

        /// <summary>The live front-end connection of a device, or null.</summary>
        public TcpPeer OnlineConn(string device)
        {
            Session session = SessionOfDevice(device);
            return session != null && session.Conn != null && session.Conn.IsAlive ? session.Conn : null;
        }

        /// <summary>The player's latest seat in a room (for the game server's start, reconnect and UDP binding).</summary>
        public Seat SeatOfSession(string sessionGuid)
        {
            Seat found = null;
            foreach (Room room in Rooms)
            {
                foreach (Seat seat in room.Seats)
                {
                    if (seat.Session.Guid == sessionGuid && (found == null || !seat.Finished))
                    {
                        found = seat;
                    }
                }
            }
            return found;
        }

        /// <summary>The running room where the profile with this friend code plays, if it has time left.</summary>
        public Room RoomOfCode(string code)
        {
            foreach (Room room in Rooms)
            {
                if (!room.Over && room.TimeLeft > 20 && room.Seats.Any(s => !s.Finished && s.Session.Profile.Code.Equals(code, StringComparison.OrdinalIgnoreCase)))
                {
                    return room;
                }
            }
            return null;
        }

        /// <summary>A battle's result goes to the profile at once; it is shown by the front-end later.</summary>
        public void ApplyResult(Profile profile, BattleResult result, bool isDeferred)
        {
            profile.Coins += result.Vip ? result.CoinsVip : result.Coins;
            profile.Rating += result.Rating;
            profile.Games++;
            if (result.Place == 1)
            {
                profile.Wins++;
            }
            profile.LastResult = result;
            profile.Deferred = isDeferred ? result : null;
        }

        /// <summary>Runs the rooms' clocks (on its own thread).</summary>
        public void RunRooms()
        {
            while (true)
            {
                Thread.Sleep(4);
                lock (Gate)
                {
                    foreach (Room room in Rooms.ToArray())
                    {
                        try
                        {
                            room.Advance();
                        }
                        catch (Exception ex)
                        {
                            Log.Line("room " + room.No + " failed, closing it: " + ex);
                            room.Closed = true;
                        }
                        if (room.Closed)
                        {
                            Rooms.Remove(room);
                            Log.Line("room " + room.No + " closed");
                        }
                    }
                }
            }
        }

        /// <summary>A command typed on the console.</summary>
        public void Command(string line)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return;
            }
            lock (Gate)
            {
                switch (words[0].ToLowerInvariant())
                {
                    case "shutdown":
                        int seconds = words.Length > 1 && int.TryParse(words[1], out seconds) ? seconds : 60;
                        foreach (TcpPeer peer in FrontendPeers)
                        {
                            peer.Send(new Msg("CFEServerEventShutdown").With("iTimeout", seconds));
                            Log.Line(peer.Name + " push CFEServerEventShutdown iTimeout=" + seconds);
                        }
                        if (FrontendPeers.Count == 0)
                        {
                            Log.Line("shutdown: no front-end client is connected");
                        }
                        break;
                    case "tickrate":
                        int rate = words.Length > 1 && int.TryParse(words[1], out rate) ? Math.Max(1, Math.Min(Room.BaseRate, rate)) : Room.BaseRate;
                        foreach (Room room in Rooms)
                        {
                            foreach (Seat seat in room.Seats.Where(x => !x.Finished))
                            {
                                seat.Rate = rate;
                                seat.Push(new Msg("CGSServerActionTickRateChanged").With("iTickRate", rate));
                            }
                        }
                        break;
                    case "error":
                        ForceError = true;
                        Log.Line("the next front-end request is answered with CServerActionError");
                        break;
                    case "invite":
                        TcpPeer conn = words.Length > 1 ? OnlineConn(words[1]) : null;
                        if (conn == null)
                        {
                            Log.Line("invite: device " + (words.Length > 1 ? words[1] : "(none)") + " is not online");
                            break;
                        }
                        string friend = "friend-" + RandomCode(4);
                        conn.Send(new Msg("CFEServerEventGameInvite").With("sDeviceGuid", friend).With("sName", "Friend " + friend.Substring(7))
                            .With("iArenaType", 0).With("bRevenge", false));
                        Log.Line(conn.Name + " push CFEServerEventGameInvite sDeviceGuid=" + friend + " iArenaType=0 bRevenge=False");
                        break;
                    case "status":
                        foreach (Profile p in Profiles)
                        {
                            Log.Line("profile " + p.Id + " '" + p.Name + "' code " + p.Code + ": coins " + p.Coins + ", rating " + p.Rating + ", games " + p.Games
                                + ", fish " + string.Join(",", p.Fish) + ", VIP " + p.VipSeconds + " s" + (p.Deferred != null ? ", deferred result" : string.Empty));
                        }
                        foreach (Session s in Sessions.Values)
                        {
                            Log.Line("session " + s.Guid + " device " + s.Device + " (" + s.Profile.Name + ") " + (s.Conn != null ? "on " + s.Conn.Name : "detached"));
                        }
                        foreach (Room room in Rooms)
                        {
                            Log.Line(room.Summary());
                        }
                        break;
                    case "quit":
                        Log.Line("quit");
                        Environment.Exit(0);
                        break;
                    default:
                        Log.Line("commands: shutdown SECONDS | error | invite DEVICEID | status | quit");
                        break;
                }
            }
        }
    }
}
