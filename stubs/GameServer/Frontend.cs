// Stand-in for the game's servers: the front-end (TCP): login, profiles, configuration, shop, rating, results, friends and pushes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using Belvatix;
using Belvatix.Network;

namespace GameServer
{
    class Frontend
    {
        private readonly World _w;
        private readonly List<Action> _afterReply = new List<Action>();

        public Frontend(World world)
        {
            _w = world;
        }

        public void Serve(TcpClient client)
        {
            TcpPeer peer = new TcpPeer(client, "FE");
            lock (_w.Gate)
            {
                _w.FrontendPeers.Add(peer);
                Log.Line(peer.Name + " connected from " + peer.Remote);
            }
            peer.Run(OnFrame, OnClosed);
        }

        private void OnClosed(TcpPeer peer)
        {
            lock (_w.Gate)
            {
                _w.FrontendPeers.Remove(peer);
                Session session = peer.Session;
                if (session != null && session.Conn == peer)
                {
                    session.Conn = null;
                }
                Log.Line(peer.Name + " disconnected" + (session != null ? " (session of " + session.Profile.Name + " kept for a reconnect)" : string.Empty));
            }
        }

        private void OnFrame(TcpPeer peer, SpPackage package)
        {
            SpAction request = Wire.Parse(package);
            if (request == null)
            {
                Log.Line(peer.Name + " sent a frame that is not an action");
                return;
            }
            lock (_w.Gate)
            {
                string who = peer.Name + (peer.Session != null ? " (" + peer.Session.Profile.Name + ")" : string.Empty);
                Msg reply;
                if (_w.ForceError)
                {
                    _w.ForceError = false;
                    reply = Error(request.name, "forced error");
                }
                else
                {
                    try
                    {
                        reply = Answer(peer, request.name, request.data);
                    }
                    catch (Exception ex)
                    {
                        reply = Error(request.name, "server error: " + ex.Message);
                        _afterReply.Clear();
                    }
                }
                Log.Line(who + " <- " + request.name + " " + Wire.Describe(request.ToString())
                    + (reply != null ? "  -> " + reply.name + " " + Wire.Describe(reply.ToString(), 160) : "  (no reply)"));
                if (reply != null)
                {
                    peer.Send(reply);
                }
                foreach (Action action in _afterReply)
                {
                    action();
                }
                _afterReply.Clear();
            }
        }

        private static Msg Error(string actionName, string message)
        {
            return new Msg("CServerActionError").With("sActionName", actionName).With("sMessage", message);
        }

        private void Push(TcpPeer peer, Msg message)
        {
            _afterReply.Add(() =>
            {
                peer.Send(message);
                Log.Line(peer.Name + " push " + message.name + " " + Wire.Describe(message.ToString()));
            });
        }

        private Msg Answer(TcpPeer peer, string name, SpDataModel d)
        {
            switch (name)
            {
                case "CClientActionGetServerInfo":
                    return new Msg("CFEServerActionGetServerInfo").With("sVersion", _w.Options.Protocol).With("sName", "GameServer stand-in");
                case "CClientActionLogin":
                    return Login(peer, d);
                case "CClientActionCreateProfile":
                    return CreateProfile(d);
                case "CClientActionReconnect":
                    return Reconnect(peer, d);
                case "CClientActionGetGameConf":
                    return Catalog.GameConf(Wire.Str(d, "sConfTypes"));
                case "CClientActionGetShopConf":
                    return Catalog.ShopConf(Wire.Str(d, "sDataTypes"));
                case "CClientActionPing":
                    return new Msg("CServerActionPing");
                case "CClientActionDebugGetUserSessions":
                    return DebugUserSessions();
            }
            if (peer.Session == null)
            {
                return Error(name, "not logged in");
            }
            Session session = peer.Session;
            Profile profile = session.Profile;
            switch (name)
            {
                case "CClientActionUpdateProfile":
                    return UpdateProfile(profile, d);
                case "CClientActionGetClientStats":
                    return ClientStats(profile);
                case "CClientActionGetRating":
                    return Rating(profile);
                case "CClientActionGetRatingPos":
                    return new Msg("CFEServerActionGetRatingPos").With("iPlace", Ranked().IndexOf(profile) + 1);
                case "CClientActionGetDeferredMessage":
                    return DeferredMessage(profile);
                case "CClientActionGetCustomData":
                    return new Msg("CFEServerActionGetCustomData").With("sCustomData", profile.CustomData);
                case "CClientActionSetCustomData":
                    profile.CustomData = Wire.Str(d, "sCustomData", "{}");
                    return new Msg("CFEServerActionSetCustomData");
                case "CClientActionBuyShopItem":
                    return BuyShopItem(profile, d);
                case "CClientActionBuyPremiumItem":
                    return new Msg("CFEServerActionBuyPremiumItem").With("bSuccess", false).With("iSlotId", Wire.Int(d, "iSlotId"))
                        .With("sMessage", "receipt refused: unpaid");
                case "CClientActionBuyWebItem":
                    return BuyWebItem(d);
                case "CClientActionStartGame":
                    return StartGame(session, d);
                case "CClientActionGameFinished":
                    return GameFinished(profile);
                case "CClientActionGetPlayersInfo":
                    return PlayersInfo(d);
                case "CClientActionGameInvite":
                    return GameInvite(session, d);
                case "CClientActionSetAward":
                    return null;
                case "CClientActionLinkDeviceOld":
                    return LinkCode(profile);
                case "CClientActionLinkDeviceNew":
                    return LinkDevice(session, d);
                case "CClientActionUpdateStatistics":
                    return UpdateStatistics(d);
                default:
                    return Error(name, "unknown action");
            }
        }

        private static string DeviceOf(SpDataModel d)
        {
            if (d.Contains("GuidSet"))
            {
                foreach (SpDataModel guid in d.GetList("GuidSet"))
                {
                    if (guid.Contains("sGuid"))
                    {
                        return guid.Get<string>("sGuid");
                    }
                }
            }
            return Wire.Str(d, "sDeviceGuid");
        }

        private Msg Login(TcpPeer peer, SpDataModel d)
        {
            string device = DeviceOf(d);
            Msg reply = new Msg("CFEServerActionLogin");
            Profile profile = device.Length > 0 ? _w.ProfileOf(device) : null;
            if (profile == null)
            {
                return reply.With("iResult", 2);
            }
            Session old = _w.SessionOfDevice(device);
            if (old != null && old.Conn != null && old.Conn != peer && old.Conn.IsAlive)
            {
                Push(old.Conn, new Msg("CFEServerEventSessionEnded"));
                _w.EndSession(old);
                return reply.With("iResult", 1);
            }
            if (old != null)
            {
                _w.EndSession(old);
            }
            if (peer.Session != null)
            {
                _w.EndSession(peer.Session);
            }
            Session session = _w.NewSession(device, profile, peer);
            return reply.With("iResult", 0).With("sSessionGuid", session.Guid);
        }

        private static bool IsValidName(string name)
        {
            return name.Length > 0 && name.Length <= 16;
        }

        private Msg CreateProfile(SpDataModel d)
        {
            string device = DeviceOf(d);
            string name = Wire.Str(d, "sName").Trim();
            int result = 0;
            if (!IsValidName(name) || device.Length == 0)
            {
                result = 1;
            }
            else if (_w.ProfileOf(device) != null)
            {
                result = 2;
            }
            else
            {
                _w.CreateProfile(device, name, Wire.Str(d, "sLocale", "en"));
            }
            return new Msg("CFEServerActionCreateProfile").With("iResult", result);
        }

        private Msg Reconnect(TcpPeer peer, SpDataModel d)
        {
            Session session;
            bool found = _w.Sessions.TryGetValue(Wire.Str(d, "sSessionGuid"), out session);
            if (found)
            {
                if (session.Conn != null && session.Conn != peer && session.Conn.Session == session)
                {
                    session.Conn.Session = null;
                }
                session.Conn = peer;
                peer.Session = session;
            }
            return new Msg("CFEServerActionReconnect").With("bSuccess", found);
        }

        private static Msg UpdateProfile(Profile profile, SpDataModel d)
        {
            int result = 0;
            if (d.Contains("sName"))
            {
                string name = Wire.Str(d, "sName").Trim();
                if (IsValidName(name))
                {
                    profile.Name = name;
                }
                else
                {
                    result = 1;
                }
            }
            if (d.Contains("sLocale"))
            {
                profile.Locale = Wire.Str(d, "sLocale");
            }
            if (d.Contains("iVipWindowShowTime"))
            {
                profile.VipWindowAt = DateTime.UtcNow.AddSeconds(World.VipWindowPause);
            }
            return new Msg("CFEServerActionUpdateProfile").With("iResult", result);
        }

        private static Msg ClientStats(Profile profile)
        {
            SpDataModel item = new SpDataModel("DataType");
            item.Add("iDataType", 0);
            item.Add("sName", profile.Name);
            item.Add("iRating", profile.Rating);
            item.Add("iNumGames", profile.Games);
            item.Add("sUserTag", profile.Tag);
            item.Add("iNumWins", profile.Wins);
            item.Add("iVipTime", profile.VipSeconds);
            item.Add("sLocale", profile.Locale);
            item.Add("iVipWindowShowTime", Math.Max(0, (int)Math.Ceiling((profile.VipWindowAt - DateTime.UtcNow).TotalSeconds)));
            SpDataModel coins = new SpDataModel("Resource");
            coins.Add("iResourceType", Res.Coins);
            coins.Add("iQuantity", profile.Coins);
            item.Add("ResourceSet", new List<SpDataModel> { coins });
            List<SpDataModel> ships = new List<SpDataModel>();
            foreach (int fish in profile.Fish.OrderBy(f => f))
            {
                SpDataModel ship = new SpDataModel("Ship");
                ship.Add("iId", fish);
                ships.Add(ship);
            }
            item.Add("ShipSet", ships);
            return new Msg("CFEServerActionGetClientStats").With("DataTypeSet", new List<SpDataModel> { item });
        }

        private List<Profile> Ranked()
        {
            return _w.Profiles.OrderByDescending(p => p.Rating).ThenByDescending(p => p.Wins).ThenBy(p => p.Id).ToList();
        }

        /// <summary>The rating table in the client's format (PsUsersRatingTable): the first 100 places, and mine.</summary>
        private Msg Rating(Profile me)
        {
            List<Profile> ranked = Ranked();
            List<SpDataModel> players = new List<SpDataModel>();
            for (int i = 0; i < ranked.Count; i++)
            {
                if (i < 100 || ranked[i] == me)
                {
                    SpDataModel player = new SpDataModel("Player");
                    player.Add("iPlace", i + 1);
                    player.Add("sName", ranked[i].Name);
                    player.Add("iRating", ranked[i].Rating);
                    player.Add("bIsI", ranked[i] == me);
                    players.Add(player);
                }
            }
            SpDataModel rating = new SpDataModel("Rating");
            rating.Add("iType", 0);
            rating.Add("PlayerSet", players);
            return new Msg("CFEServerActionGetRating").With("RatingSet", new List<SpDataModel> { rating });
        }

        private static Msg DeferredMessage(Profile profile)
        {
            Msg reply = new Msg("CFEServerActionGetDeferredMessage");
            BattleResult result = profile.Deferred;
            if (result != null)
            {
                SpDataModel message = new SpDataModel("DeferredMsg");
                result.Fill(message);
                reply.With("DeferredMsgSet", new List<SpDataModel> { message });
                profile.Deferred = null;
                if (profile.LastResult == result)
                {
                    profile.LastResult = null;
                }
            }
            return reply;
        }

        private static Msg GameFinished(Profile profile)
        {
            BattleResult result = profile.LastResult ?? new BattleResult { Vip = profile.IsVip };
            Msg reply = new Msg("CFEServerActionGameFinished");
            result.Fill(reply.data);
            profile.LastResult = null;
            if (profile.Deferred == result)
            {
                profile.Deferred = null;
            }
            return reply;
        }

        private static Msg BuyShopItem(Profile profile, SpDataModel d)
        {
            const string action = "CClientActionBuyShopItem";
            Slot slot = Catalog.SlotById(Wire.Int(d, "iShopType"), Wire.Int(d, "iSlotId"));
            if (slot == null)
            {
                return Error(action, "no such shop slot");
            }
            if (slot.PriceType != Res.Coins)
            {
                return Error(action, "this slot is paid with real money");
            }
            if (slot.ItemType == Res.Ship && profile.Fish.Contains(slot.ItemId))
            {
                return Error(action, "fish " + slot.ItemId + " is already unlocked");
            }
            if (profile.Coins < slot.Price)
            {
                return Error(action, "not enough coins: " + profile.Coins + " of " + slot.Price);
            }
            profile.Coins -= slot.Price;
            if (slot.ItemType == Res.Ship)
            {
                profile.Fish.Add(slot.ItemId);
            }
            else if (slot.ItemType == Res.Vip)
            {
                DateTime from = profile.IsVip ? profile.VipUntil : DateTime.UtcNow;
                profile.VipUntil = from.AddSeconds(slot.Quantity);
            }
            else if (slot.ItemType == Res.Coins)
            {
                profile.Coins += slot.Quantity;
            }
            return new Msg("CFEServerActionBuyShopItem").With("bSuccess", true).With("iShopType", slot.ItemType).With("iSlotId", slot.Id)
                .With("iCoins", profile.Coins);
        }

        private Msg BuyWebItem(SpDataModel d)
        {
            string order = Guid.NewGuid().ToString();
            return new Msg("CFEServerActionBuyWebItem").With("sOrderGuid", order).With("iSlotId", Wire.Int(d, "iSlotId"));
        }

        private Msg StartGame(Session session, SpDataModel d)
        {
            Msg reply = new Msg("CFEServerActionStartGame");
            int ship = Wire.Int(d, "iShipId", 1);
            if (!session.Profile.Fish.Contains(ship))
            {
                int first = session.Profile.Fish.Min();
                Log.Line("  fish " + ship + " is locked for " + session.Profile.Name + ", fish " + first + " plays instead");
                ship = first;
            }
            session.ShipId = ship;
            session.FriendCode = Wire.Str(d, "sFriendCode");
            Room friendRoom = session.FriendCode.Length > 0 ? _w.RoomOfCode(session.FriendCode) : null;
            if (friendRoom == null && _w.Rooms.Count(r => !r.Over) >= World.MaxRooms)
            {
                return reply.With("iResult", 1);
            }
            session.RoomGuid = friendRoom != null ? friendRoom.Guid : Guid.NewGuid().ToString();
            if (session.FriendCode.Length > 0)
            {
                Log.Line("  friend code " + session.FriendCode + (friendRoom != null ? ": joins room " + friendRoom.No : ": no running battle with that code, a new room"));
            }
            return reply.With("iResult", 0).With("sIp", "127.0.0.1").With("sHostname", "localhost").With("iPort", _w.Options.Gs)
                .With("sRoomGuid", session.RoomGuid).With("bUDPSupport", true);
        }

        private Msg PlayersInfo(SpDataModel d)
        {
            List<SpDataModel> players = new List<SpDataModel>();
            foreach (string device in Wire.Str(d, "sGuidsPlayers").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Profile profile = _w.ProfileOf(device);
                if (profile == null)
                {
                    continue;
                }
                TcpPeer conn = _w.OnlineConn(device);
                Seat seat = conn != null ? _w.SeatOfSession(conn.Session.Guid) : null;
                SpDataModel player = new SpDataModel("Player");
                player.Add("sGuid", device);
                player.Add("sName", profile.Name);
                player.Add("iLevel", 1 + profile.Games / 10);
                player.Add("iStatus", conn == null ? 0 : (seat != null && !seat.Finished ? 2 : 1));
                player.Add("iWinCount", profile.Wins);
                player.Add("iGameCount", profile.Games);
                player.Add("iRaiting", profile.Rating);
                players.Add(player);
            }
            return new Msg("CFEServerActionGetPlayersInfo").With("PlayerSet", players);
        }

        private Msg GameInvite(Session session, SpDataModel d)
        {
            TcpPeer target = _w.OnlineConn(Wire.Str(d, "sOpponentGuid"));
            if (target != null)
            {
                Push(target, new Msg("CFEServerEventGameInvite").With("sDeviceGuid", session.Device).With("sName", session.Profile.Name)
                    .With("iArenaType", 0).With("bRevenge", false).With("iShipId", Wire.Int(d, "iShipId", 1)));
            }
            return new Msg("CFEServerActionGameInvite").With("iResult", target != null ? 0 : 1);
        }

        private Msg LinkCode(Profile profile)
        {
            do
            {
                profile.LinkCode = _w.RandomCode(6);
            }
            while (_w.Profiles.Any(p => p != profile && p.LinkCode == profile.LinkCode));
            profile.LinkCodeUntil = DateTime.UtcNow.AddMinutes(World.LinkCodeMinutes);
            return new Msg("CFEServerActionLinkDeviceOld").With("sLinkCode", profile.LinkCode).With("iTimeout", World.LinkCodeMinutes * 60);
        }

        private Msg LinkDevice(Session session, SpDataModel d)
        {
            string code = Wire.Str(d, "sLinkCode").Trim().ToUpperInvariant();
            Profile target = code.Length > 0 ? _w.Profiles.FirstOrDefault(p => p.LinkCode == code) : null;
            int result;
            if (target == null)
            {
                result = 2;
            }
            else if (target.LinkCodeUntil < DateTime.UtcNow)
            {
                result = 1;
            }
            else if (target == session.Profile)
            {
                result = 3;
            }
            else
            {
                result = 0;
                target.LinkCode = null;
                _w.LinkDevice(session.Device, target);
                _w.EndSession(session);   // the client reloads and logs in again, now into the linked profile
                Log.Line("  device " + session.Device + " now logs into profile " + target.Id + " '" + target.Name + "'");
            }
            return new Msg("CFEServerActionLinkDeviceNew").With("iResult", result);
        }

        private static Msg UpdateStatistics(SpDataModel d)
        {
            List<string> ranges = new List<string>();
            if (d.Contains("RangeSet"))
            {
                foreach (SpDataModel range in d.GetList("RangeSet"))
                {
                    ranges.Add("range " + Wire.Int(range, "iOrder") + ": " + Wire.Num(Wire.Float(range, "fValue")) + "%");
                }
            }
            Log.Line("  ping statistics: " + string.Join(", ", ranges));
            return new Msg("CFEServerActionUpdateStatistics");
        }

        private Msg DebugUserSessions()
        {
            List<SpDataModel> players = new List<SpDataModel>();
            foreach (Session session in _w.Sessions.Values.Where(s => s.Conn != null))
            {
                SpDataModel player = new SpDataModel("Player");
                player.Add("sName", session.Profile.Name);
                player.Add("iLevel", 1 + session.Profile.Games / 10);
                player.Add("iState", 1);
                player.Add("iRaiting", session.Profile.Rating);
                players.Add(player);
            }
            return new Msg("CFEServerActionDebugGetUserSessions").With("PlayerSet", players);
        }
    }
}
