// Stand-in for the game's servers: the game server's sockets (TCP and UDP on one port) and the requests of a battle.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Belvatix;
using Belvatix.Network;

namespace GameServer
{
    class GameHost
    {
        private static readonly byte[] Ack = Encoding.ASCII.GetBytes("ACK");

        private readonly World _w;
        private readonly Dictionary<IPEndPoint, Seat> _udpSeats = new Dictionary<IPEndPoint, Seat>();
        private readonly Dictionary<string, KeyValuePair<UdpClient, IPEndPoint>> _pendingUdp = new Dictionary<string, KeyValuePair<UdpClient, IPEndPoint>>();

        public GameHost(World world)
        {
            _w = world;
        }

        public void Start(int port)
        {
            Net.ListenTcp(port, "game server (TCP)", Serve);
            foreach (IPAddress address in Net.Loopbacks)
            {
                UdpClient udp = new UdpClient(new IPEndPoint(address, port));
                new Thread(() => ReceiveUdp(udp)) { IsBackground = true }.Start();
            }
            Log.Line("game server (UDP) listening on 127.0.0.1:" + port + " and [::1]:" + port);
        }

        private void Serve(TcpClient client)
        {
            TcpPeer peer = new TcpPeer(client, "GS");
            Log.Line(peer.Name + " connected from " + peer.Remote);
            peer.Run((p, package) =>
            {
                try
                {
                    Handle(Wire.Parse(package), p, null, null);
                }
                catch (Exception ex)
                {
                    Log.Line(p.Name + " request failed: " + ex.Message);
                }
            }, OnClosed);
        }

        private void OnClosed(TcpPeer peer)
        {
            lock (_w.Gate)
            {
                Seat seat = peer.Seat;
                if (seat != null && seat.Tcp == peer)
                {
                    seat.Tcp = null;
                    seat.Fish.InX = seat.Fish.InY = 0;
                    Log.Line(peer.Name + " disconnected: " + seat.Fish.Name + (seat.Finished ? " left room " + seat.Room.No : "'s fish stays in room " + seat.Room.No + " until a reconnect or the round's end"));
                }
                else
                {
                    Log.Line(peer.Name + " disconnected");
                }
            }
        }

        private void ReceiveUdp(UdpClient udp)
        {
            while (true)
            {
                IPEndPoint from = null;
                byte[] data;
                try
                {
                    data = udp.Receive(ref from);
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (SocketException)
                {
                    continue;
                }
                string raw = data.Length == 3 ? Encoding.ASCII.GetString(data) : null;
                if (raw == "SYN")
                {
                    udp.Send(Ack, Ack.Length, from);
                    Log.Line("UDP " + from + " <- SYN  -> ACK");
                    continue;
                }
                if (raw == "ACK")
                {
                    Log.Line("UDP " + from + " <- ACK (handshake done)");
                    continue;
                }
                try
                {
                    foreach (SpPackage package in Wire.ExtractAll(data))
                    {
                        Handle(Wire.Parse(package), null, udp, from);
                    }
                }
                catch (Exception ex)
                {
                    Log.Line("UDP " + from + " request failed: " + ex.Message);
                }
            }
        }

        /// <summary>A request from a TCP peer, or from a UDP endpoint.</summary>
        private void Handle(SpAction request, TcpPeer tcp, UdpClient udp, IPEndPoint from)
        {
            string via = tcp != null ? tcp.Name : "UDP " + from;
            if (request == null)
            {
                Log.Line(via + " sent a frame that is not an action");
                return;
            }
            lock (_w.Gate)
            {
                SpDataModel d = request.data;
                Seat seat = null;
                if (tcp != null)
                {
                    seat = tcp.Seat;
                }
                else
                {
                    _udpSeats.TryGetValue(from, out seat);
                }
                string line = via + (seat != null ? " (" + seat.Fish.Name + ")" : string.Empty) + " <- " + request.name + " " + Wire.Describe(request.ToString());
                switch (request.name)
                {
                    case "CClientActionStartGame":
                        Log.Line(line);
                        if (tcp != null)
                        {
                            StartGame(tcp, d);
                        }
                        else
                        {
                            BindUdp(udp, from, Wire.Str(d, "sSessionGuid"));
                        }
                        return;
                    case "CClientActionReconnect":
                        Log.Line(line);
                        Reconnect(tcp, Wire.Str(d, "sSessionGuid"));
                        return;
                    case "CRoomActionGameFinished":
                        Log.Line(line + "  (the client ends its battle session)");
                        return;
                    case "CRoomActionPing":
                        Log.Line(line + "  -> CGSServerActionPing");
                        Msg pong = new Msg("CGSServerActionPing").With("fPing", Wire.Num(Wire.Float(d, "fPing")));
                        if (tcp != null)
                        {
                            tcp.Send(pong);
                        }
                        else
                        {
                            byte[] frame = Wire.Frame(pong.ToString());
                            udp.Send(frame, frame.Length, from);
                        }
                        return;
                }
                if (seat == null || seat.Finished)
                {
                    Log.Line(line + "  (ignored: no battle on this connection)");
                    return;
                }
                Fish fish = seat.Fish;
                switch (request.name)
                {
                    case "CRoomActionUpdateInputVector":
                        fish.InX = Wire.Float(d, "fMoveVectorX");
                        fish.InY = Wire.Float(d, "fMoveVectorY");
                        seat.Inputs++;
                        if (seat.Room.Seconds - seat.LastInputLog >= 1)
                        {
                            seat.LastInputLog = seat.Room.Seconds;
                            Log.Line(via + " (" + fish.Name + ") <- CRoomActionUpdateInputVector x" + seat.Inputs + " in the last second, latest fMoveVectorX="
                                + Wire.Num(fish.InX) + " fMoveVectorY=" + Wire.Num(fish.InY));
                            seat.Inputs = 0;
                        }
                        break;
                    case "CRoomActionUpdateInputButtons":
                        Log.Line(line);
                        if (Wire.Bool(d, "bBoost1BtnPressed"))
                        {
                            seat.Room.Boost(fish);
                        }
                        break;
                    case "CRoomActionLimitTickRate":
                        Log.Line(line);
                        seat.Rate = Math.Max(1, Math.Min(Room.BaseRate, Wire.Int(d, "iMaxTickRate", Room.BaseRate)));
                        seat.Push(new Msg("CGSServerActionTickRateChanged").With("iTickRate", seat.Rate));
                        break;
                    case "CRoomActionForcedFinishGame":
                        Log.Line(line);
                        seat.Room.Finish(seat, "left the battle");
                        break;
                    default:
                        Log.Line(line + "  (not handled)");
                        break;
                }
            }
        }

        private void StartGame(TcpPeer tcp, SpDataModel d)
        {
            Session session;
            string guid = Wire.Str(d, "sSessionGuid");
            if (!_w.Sessions.TryGetValue(guid, out session))
            {
                tcp.Send(new Msg("CServerActionError").With("sActionName", "CClientActionStartGame").With("sMessage", "unknown session " + guid));
                Log.Line(tcp.Name + " -> CServerActionError: unknown session");
                return;
            }
            Seat old = _w.SeatOfSession(guid);
            if (old != null && !old.Finished)
            {
                old.Room.Finish(old, "started another battle");
            }
            Room room = _w.Rooms.Find(r => r.Guid == session.RoomGuid && !r.Over && r.TimeLeft > 20);
            if (room == null)
            {
                room = new Room(_w, session.RoomGuid ?? Guid.NewGuid().ToString());
                _w.Rooms.Add(room);
                Log.Line("room " + room.No + " opened (" + Room.Duration + " s round, bot " + room.Bot.Name + ")");
            }
            Seat seat = room.Join(session, tcp);
            tcp.Seat = seat;
            KeyValuePair<UdpClient, IPEndPoint> pending;
            if (_pendingUdp.TryGetValue(guid, out pending))
            {
                _pendingUdp.Remove(guid);
                Bind(seat, pending.Key, pending.Value);
            }
            SpDataModel quest = new SpDataModel("LeaderQuestData");
            quest.Add("iLeaderQuestFragStep1", 1);
            quest.Add("iLeaderQuestFragStep2", 3);
            quest.Add("iLeaderQuestFragStep3", 5);
            Msg reply = new Msg("CGSServerActionStartGame").With("iFrameRate", Room.BaseRate).With("iPlayerId", seat.Fish.Id)
                .With("iMatchDuration", Room.Duration).With("LeaderQuestData", quest);
            tcp.Send(reply);
            room.SendBoost(seat.Fish, 0, 0);
            Log.Line(tcp.Name + " -> " + reply.name + " " + Wire.Describe(reply.ToString()) + " (" + seat.Fish.Name + " joins room " + room.No
                + " with fish " + seat.Fish.Ship + (Wire.Str(d, "sFriendCode").Length > 0 ? ", friend code " + Wire.Str(d, "sFriendCode") : string.Empty) + ")");
            room.SendNames();
        }

        private void Reconnect(TcpPeer tcp, string guid)
        {
            if (tcp == null)
            {
                return;
            }
            Seat seat = _w.SeatOfSession(guid);
            bool isFinished = seat == null || seat.Finished;
            tcp.Send(new Msg("CGSServerActionReconnect").With("bGameFinished", isFinished));
            Log.Line(tcp.Name + " -> CGSServerActionReconnect bGameFinished=" + isFinished);
            if (!isFinished)
            {
                if (seat.Tcp != null && seat.Tcp != tcp)
                {
                    seat.Tcp.Seat = null;
                }
                seat.Tcp = tcp;
                tcp.Seat = seat;
                seat.Forget();
                seat.Room.SendNames();
            }
        }

        private void BindUdp(UdpClient udp, IPEndPoint from, string guid)
        {
            Seat seat = _w.SeatOfSession(guid);
            if (seat == null || seat.Finished)
            {
                _pendingUdp[guid] = new KeyValuePair<UdpClient, IPEndPoint>(udp, from);
                Log.Line("  UDP " + from + " kept for session " + guid + " until its battle starts");
                return;
            }
            Bind(seat, udp, from);
        }

        private void Bind(Seat seat, UdpClient udp, IPEndPoint from)
        {
            if (seat.UdpEndPoint != null && !seat.UdpEndPoint.Equals(from))
            {
                _udpSeats.Remove(seat.UdpEndPoint);
            }
            bool isNew = seat.UdpEndPoint == null || !seat.UdpEndPoint.Equals(from);
            seat.Udp = udp;
            seat.UdpEndPoint = from;
            _udpSeats[from] = seat;
            if (isNew)
            {
                Log.Line("  UDP " + from + " bound to " + seat.Fish.Name + " in room " + seat.Room.No + ": world updates go over UDP");
            }
        }
    }
}
