// Stand-in for the game's servers: a plain battle room (the players' fish, a bot fish, plankton, food blobs, thorns) and its world updates.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Belvatix;

namespace GameServer
{
    /// <summary>A fish on the field: a player's, or the bot's (no seat).</summary>
    class Fish
    {
        public int Id, Ship, Color, BlobId, Frags;
        public string Name, Killer = string.Empty;
        public bool Vip, Alive;
        public double X, Y, Mass, InitialMass, MaxMass, Angle, InX, InY;
        public double RespawnAt, ImmortalUntil, BoostUntil, NextBoost, JoinedAt;
        public int BoostState;   // what the client was last told of the ability: 0 ready, 1 active, 2 cooling down
        public Seat Seat;

        public double Radius
        {
            get { return 6 * Math.Sqrt(Mass); }
        }
    }

    /// <summary>A player's place in a room: the connections and what the client already knows.</summary>
    class Seat
    {
        public Session Session;
        public Room Room;
        public Fish Fish;
        public TcpPeer Tcp;
        public UdpClient Udp;
        public IPEndPoint UdpEndPoint;
        public int Rate = Room.BaseRate, NextSend, LastTick, Sent, Inputs;
        public double LastInputLog, FinallyAt;
        public bool Finished, FinallySent;
        public string LastLeaders = string.Empty;
        public readonly Dictionary<int, int> KnownBlobs = new Dictionary<int, int>();          // blob id -> owner id
        public readonly Dictionary<int, Plankton> KnownPlankton = new Dictionary<int, Plankton>();
        public readonly HashSet<int> NamesSent = new HashSet<int>();
        public readonly Dictionary<int, int> Emotions = new Dictionary<int, int>();             // blob id -> BlobEmotion

        /// <summary>After a reconnect the client has cleared its field: everything is new again.</summary>
        public void Forget()
        {
            KnownBlobs.Clear();
            KnownPlankton.Clear();
            NamesSent.Clear();
            Emotions.Clear();
            LastLeaders = string.Empty;
            NextSend = 0;
        }

        public void Push(Msg message)
        {
            if (Tcp != null)
            {
                Tcp.Send(message);
                Log.Line(Tcp.Name + " (" + Fish.Name + ") push " + message.name + " " + Wire.Describe(message.ToString()));
            }
        }

        /// <summary>A world update: over UDP once the player's endpoint is bound, else over TCP.</summary>
        public void SendUpdate(string text)
        {
            if (Udp != null)
            {
                byte[] frame = Wire.Frame(text);
                try
                {
                    Udp.Send(frame, frame.Length, UdpEndPoint);
                }
                catch (SocketException)
                {
                }
            }
            else if (Tcp != null)
            {
                Tcp.Send(text);
            }
            Sent++;
        }
    }

    /// <summary>A neutral food blob (owner -1) or a thorn (owner -2).</summary>
    class Blob
    {
        public int Id, Owner, Color;
        public double X, Y, Mass, Radius;
    }

    class Plankton
    {
        public int X, Y, Mass, Color;

        /// <summary>The client's key of a plankton: initX * 100000 + initY.</summary>
        public int Key
        {
            get { return X * 100000 + Y; }
        }
    }

    class Room
    {
        public const int Clock = 30;        // tick numbers count thirtieths of a second: the client steps them by 30 / tick rate
        public const int BaseRate = 15;     // world updates per second, at most
        public const int Duration = 120;    // round length in seconds
        private const double Half = 2000;   // the field spans -Half..Half logic units (world units = /100)
        private const double MaxMass = 30000;
        private const int PlanktonCount = 60, FoodCount = 8, ThornCount = 3, MaxAdds = 150, BotId = 50;
        private const int Fright = 4, Anger = 3, Gloat = 6, Satisfaction = 7, Surprise = 8;   // BlobEmotion
        private static readonly string[] BotNames = { "Barracuda", "Moray", "Grouper", "Marlin", "Wahoo" };
        private static int _rooms;

        public readonly int No;
        public readonly string Guid;
        public readonly Fish Bot;
        public readonly List<Fish> Fishes = new List<Fish>();
        public readonly List<Seat> Seats = new List<Seat>();
        public int Tick;
        public bool Over, Closed;

        private readonly World _w;
        private readonly List<Blob> _blobs = new List<Blob>();
        private readonly Dictionary<int, Plankton> _plankton = new Dictionary<int, Plankton>();
        private readonly Random _random = new Random();
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private int _nextBlobId = 1000, _nextFishId = 1, _botMode;

        public Room(World world, string guid)
        {
            _w = world;
            Guid = guid;
            No = ++_rooms;
            for (int i = 0; i < PlanktonCount; i++)
            {
                AddPlankton();
            }
            for (int i = 0; i < FoodCount; i++)
            {
                AddFood();
            }
            for (int i = 0; i < ThornCount; i++)
            {
                _blobs.Add(new Blob { Id = _nextBlobId++, Owner = -2, Mass = 80, Radius = 50, X = RandomCoord(), Y = RandomCoord() });
            }
            Bot = new Fish { Id = BotId, Name = "Bot " + BotNames[_random.Next(BotNames.Length)], Ship = 2, Color = 3, InitialMass = 110 };
            Spawn(Bot);
            Fishes.Add(Bot);
        }

        public double Seconds
        {
            get { return Tick / (double)Clock; }
        }

        public double TimeLeft
        {
            get { return Duration - Seconds; }
        }

        public Seat Join(Session session, TcpPeer tcp)
        {
            FishDef def = Catalog.FishById(session.ShipId) ?? Catalog.Fish[0];
            Fish fish = new Fish { Id = _nextFishId++, Name = session.Profile.Name, Ship = def.Id, Vip = session.Profile.IsVip, InitialMass = def.InitialMass, JoinedAt = Seconds };
            fish.Color = (fish.Id - 1) % 3;
            Seat seat = new Seat { Session = session, Room = this, Fish = fish, Tcp = tcp, NextSend = Tick + 1 };
            fish.Seat = seat;
            Spawn(fish);
            Fishes.Add(fish);
            Seats.Add(seat);
            return seat;
        }

        /// <summary>Pushes CGSServerActionPlayersNames with the fish each client does not know yet (each id once).</summary>
        public void SendNames()
        {
            foreach (Seat seat in Seats)
            {
                if (seat.Finished || seat.Tcp == null)
                {
                    continue;
                }
                List<SpDataModel> players = new List<SpDataModel>();
                foreach (Fish fish in Fishes)
                {
                    if (seat.NamesSent.Add(fish.Id))
                    {
                        SpDataModel player = new SpDataModel("Player");
                        player.Add("iID", fish.Id);
                        player.Add("sName", fish.Name);
                        player.Add("bVIP", fish.Vip);
                        players.Add(player);
                    }
                }
                if (players.Count > 0)
                {
                    seat.Push(new Msg("CGSServerActionPlayersNames").With("PlayerSet", players));
                }
            }
        }

        public void Boost(Fish fish)
        {
            if (Seconds >= fish.NextBoost)
            {
                fish.BoostUntil = Seconds + 1.5;
                fish.NextBoost = Seconds + 4;
                Log.Line("room " + No + ": " + fish.Name + " boosts (double speed for 1.5 s)");
                SendBoost(fish, 1, 1.5);
            }
        }

        /// <summary>Tells the player's client of its ability (CGSServerActionShitHappens BoostSet): ready, active or cooling down for seconds.</summary>
        public void SendBoost(Fish fish, int state, double seconds)
        {
            fish.BoostState = state;
            if (fish.Seat == null)
            {
                return;
            }
            SpDataModel boost = new SpDataModel("Boost");
            boost.Add("sClassName", Catalog.FishById(fish.Ship).Boosts[0]);
            boost.Add("bBoostPermanent", false);
            boost.Add("bBoostActive", state == 1);
            boost.Add("bCooldownActive", state == 2);
            boost.Add("fTimeTotal", (float)seconds);
            fish.Seat.Push(new Msg("CGSServerActionShitHappens").With("BoostSet", new List<SpDataModel> { boost }));
        }

        /// <summary>The player's battle ends: its result goes to the profile, and the client is told.</summary>
        public void Finish(Seat seat, string reason)
        {
            if (seat.Finished)
            {
                return;
            }
            seat.Finished = true;
            seat.FinallyAt = Seconds + 2;
            Fish fish = seat.Fish;
            Profile profile = seat.Session.Profile;
            double mass = fish.Alive ? fish.Mass : 0;
            BattleResult result = new BattleResult
            {
                Killer = fish.Killer,
                Vip = profile.IsVip,
                Score = (int)fish.MaxMass,
                Time = (int)(Seconds - fish.JoinedAt),
                Frags = fish.Frags,
                Place = 1 + Fishes.Count(f => f != fish && f.Alive && f.Mass > mass),
            };
            result.Coins = 5 + result.Score / 20 + 5 * result.Frags;
            result.CoinsVip = 2 * result.Coins;
            result.Rating = Math.Max(result.Place == 1 ? 10 + 2 * result.Frags : -3, -profile.Rating);
            bool isDeferred = seat.Tcp == null;
            _w.ApplyResult(profile, result, isDeferred);
            Fishes.Remove(fish);
            Log.Line("room " + No + ": " + fish.Name + " " + reason + ": " + result + (isDeferred ? " (disconnected: kept as a deferred message)" : string.Empty));
            seat.Push(new Msg("CGSServerActionGameFinished").With("iTickNumber", Math.Max(seat.LastTick, 0)));
            if (Seats.All(s => s.Finished))
            {
                Over = true;
            }
        }

        /// <summary>Runs the room's ticks up to the present.</summary>
        public void Advance()
        {
            int target = (int)(_clock.Elapsed.TotalSeconds * Clock);
            for (int steps = 0; Tick < target && steps < 10 && !Closed; steps++)
            {
                Step();
            }
        }

        public string Summary()
        {
            StringBuilder text = new StringBuilder("room " + No + " [" + (int)Seconds + "/" + Duration + " s]");
            foreach (Fish fish in Fishes)
            {
                text.Append(" | " + fish.Name + (fish.Alive ? " mass " + (int)fish.Mass + " at (" + (int)fish.X + "," + (int)fish.Y + ")" : " (eaten)"));
                if (fish.Seat != null)
                {
                    text.Append(", " + fish.Seat.Sent + " updates " + (fish.Seat.Udp != null ? "over UDP" : "over TCP") + " at " + fish.Seat.Rate + "/s, frags " + fish.Frags);
                    fish.Seat.Sent = 0;
                }
            }
            return text.Append(" | plankton " + _plankton.Count + ", food " + _blobs.Count(b => b.Owner == -1)).ToString();
        }

        private void Step()
        {
            Tick++;
            double t = Seconds;
            if (!Over)
            {
                Simulate(t);
                foreach (Seat seat in Seats)
                {
                    if (!seat.Finished && seat.Tcp != null && Tick >= seat.NextSend)
                    {
                        SendUpdates(seat);
                        seat.NextSend = Tick + Math.Max(1, Clock / seat.Rate);
                    }
                }
                if (Tick % (5 * Clock) == 0)
                {
                    Log.Line(Summary());
                }
                if (t >= Duration)
                {
                    foreach (Seat seat in Seats.ToArray())
                    {
                        Finish(seat, "finished: the round is over");
                    }
                    Over = true;
                }
            }
            foreach (Seat seat in Seats)
            {
                if (seat.Finished && !seat.FinallySent && t >= seat.FinallyAt)
                {
                    seat.FinallySent = true;
                    seat.Push(new Msg("CGSServerActionGameFinishedFinally"));
                }
            }
            Closed = Over && Seats.All(s => s.FinallySent);
        }

        private void Simulate(double t)
        {
            const double dt = 1.0 / Clock;
            foreach (Fish fish in Fishes)
            {
                if (!fish.Alive && t >= fish.RespawnAt)
                {
                    Spawn(fish);
                    Emote(fish.BlobId, Surprise);
                }
            }
            SteerBot(t);
            foreach (Fish fish in Fishes.Where(f => f.Seat != null))
            {
                if (fish.BoostState == 1 && t >= fish.BoostUntil)
                {
                    SendBoost(fish, 2, fish.NextBoost - t);
                }
                else if (fish.BoostState == 2 && t >= fish.NextBoost)
                {
                    SendBoost(fish, 0, 0);
                }
            }
            foreach (Fish fish in Fishes.Where(f => f.Alive))
            {
                double x = fish.InX / 250, y = fish.InY / 250, length = Math.Sqrt(x * x + y * y);
                if (length > 1)
                {
                    x /= length;
                    y /= length;
                }
                double speed = (200 + 35000 / (fish.Mass + 100)) * (t < fish.BoostUntil ? 2 : 1);
                fish.X = Math.Clamp(fish.X + x * speed * dt, -Half, Half);
                fish.Y = Math.Clamp(fish.Y + y * speed * dt, -Half, Half);
                if (length > 0.05)
                {
                    fish.Angle = Math.Atan2(y, x) * 180 / Math.PI;
                }
                Eat(fish);
            }
            foreach (Fish eater in Fishes)
            {
                foreach (Fish prey in Fishes)
                {
                    bool canEat = eater != prey && eater.Alive && prey.Alive && eater.Mass >= 1.25 * prey.Mass && t >= prey.ImmortalUntil;
                    if (canEat && Distance(eater.X, eater.Y, prey.X, prey.Y) < eater.Radius - 0.3 * prey.Radius)
                    {
                        eater.Mass = Math.Min(MaxMass, eater.Mass + 0.8 * prey.Mass);
                        eater.Frags++;
                        prey.Alive = false;
                        prey.Mass = 0;
                        prey.RespawnAt = t + 3;
                        prey.Killer = eater.Name;
                        Emote(eater.BlobId, Gloat);
                        Log.Line("room " + No + ": " + eater.Name + " ate " + prey.Name + " (respawn in 3 s)");
                    }
                }
            }
            for (int i = 0; i < 2 && _plankton.Count < PlanktonCount; i++)
            {
                AddPlankton();
            }
            if (_blobs.Count(b => b.Owner == -1) < FoodCount)
            {
                AddFood();
            }
            foreach (Fish fish in Fishes)
            {
                fish.MaxMass = Math.Max(fish.MaxMass, fish.Mass);
            }
        }

        private void Eat(Fish fish)
        {
            double radius = fish.Radius;
            foreach (Plankton plankton in _plankton.Values.ToArray())
            {
                if (Distance(fish.X, fish.Y, plankton.X, plankton.Y) < radius)
                {
                    fish.Mass = Math.Min(MaxMass, fish.Mass + plankton.Mass);
                    _plankton.Remove(plankton.Key);
                }
            }
            for (int i = _blobs.Count - 1; i >= 0; i--)
            {
                Blob food = _blobs[i];
                if (food.Owner == -1 && radius > food.Radius && Distance(fish.X, fish.Y, food.X, food.Y) < radius)
                {
                    fish.Mass = Math.Min(MaxMass, fish.Mass + food.Mass);
                    _blobs.RemoveAt(i);
                    Emote(fish.BlobId, Satisfaction);
                }
            }
        }

        /// <summary>The bot flees bigger fish, chases smaller ones, and otherwise swims to the nearest food.</summary>
        private void SteerBot(double t)
        {
            if (!Bot.Alive)
            {
                return;
            }
            Fish threat = null, prey = null;
            double threatDistance = 700, preyDistance = 1000;
            foreach (Fish fish in Fishes)
            {
                if (fish == Bot || !fish.Alive)
                {
                    continue;
                }
                double distance = Distance(Bot.X, Bot.Y, fish.X, fish.Y);
                if (fish.Mass >= 1.25 * Bot.Mass && distance < threatDistance)
                {
                    threat = fish;
                    threatDistance = distance;
                }
                else if (Bot.Mass >= 1.25 * fish.Mass && t >= fish.ImmortalUntil && distance < preyDistance)
                {
                    prey = fish;
                    preyDistance = distance;
                }
            }
            double x = 0, y = 0;
            int mode = threat != null ? Fright : prey != null ? Anger : 0;
            if (threat != null)
            {
                x = Bot.X - threat.X;
                y = Bot.Y - threat.Y;
            }
            else if (prey != null)
            {
                x = prey.X - Bot.X;
                y = prey.Y - Bot.Y;
            }
            else
            {
                double best = double.MaxValue;
                IEnumerable<KeyValuePair<double, double>> food = _plankton.Values.Select(p => new KeyValuePair<double, double>(p.X, p.Y))
                    .Concat(_blobs.Where(b => b.Owner == -1).Select(b => new KeyValuePair<double, double>(b.X, b.Y)));
                foreach (KeyValuePair<double, double> place in food)
                {
                    double distance = Distance(Bot.X, Bot.Y, place.Key, place.Value);
                    if (distance < best)
                    {
                        best = distance;
                        x = place.Key - Bot.X;
                        y = place.Value - Bot.Y;
                    }
                }
            }
            if (Math.Abs(Bot.X) > Half - 150)
            {
                x -= Math.Sign(Bot.X) * 500;
            }
            if (Math.Abs(Bot.Y) > Half - 150)
            {
                y -= Math.Sign(Bot.Y) * 500;
            }
            double length = Math.Sqrt(x * x + y * y);
            Bot.InX = length > 0 ? x / length * 200 : 0;
            Bot.InY = length > 0 ? y / length * 200 : 0;
            if (mode != _botMode && mode != 0)
            {
                Emote(Bot.BlobId, mode);
            }
            _botMode = mode;
        }

        private void SendUpdates(Seat seat)
        {
            Fish me = seat.Fish;
            List<string> added = new List<string>(), modified = new List<string>(), removed = new List<string>();
            HashSet<int> present = new HashSet<int>();
            foreach (Fish fish in Fishes.Where(f => f.Alive))
            {
                present.Add(fish.BlobId);
                string record = FishRecord(fish);
                if (seat.KnownBlobs.ContainsKey(fish.BlobId))
                {
                    modified.Add(record);
                }
                else if (added.Count < MaxAdds)
                {
                    added.Add(record);
                    seat.KnownBlobs[fish.BlobId] = fish.Id;
                }
            }
            foreach (Blob blob in _blobs)
            {
                present.Add(blob.Id);
                if (!seat.KnownBlobs.ContainsKey(blob.Id) && added.Count < MaxAdds)
                {
                    added.Add(blob.Id + ";" + blob.Owner + ";" + blob.Color + ";-1;" + (int)blob.Mass + ";" + Wire.Num(blob.X) + ";" + Wire.Num(blob.Y) + ";" + Wire.Num(blob.Radius) + ";0");
                    seat.KnownBlobs[blob.Id] = blob.Owner;
                }
            }
            foreach (KeyValuePair<int, int> known in seat.KnownBlobs.ToArray())
            {
                if (!present.Contains(known.Key))
                {
                    removed.Add(known.Key + ";" + known.Value);
                    seat.KnownBlobs.Remove(known.Key);
                }
            }
            List<string> planktonAdded = new List<string>(), planktonRemoved = new List<string>();
            foreach (Plankton plankton in _plankton.Values)
            {
                if (!seat.KnownPlankton.ContainsKey(plankton.Key) && planktonAdded.Count < 2 * MaxAdds)
                {
                    planktonAdded.Add(plankton.X + ";" + plankton.Y + ";" + plankton.Mass + ";" + plankton.Color + ";" + plankton.X + ";" + plankton.Y);
                    seat.KnownPlankton[plankton.Key] = plankton;
                }
            }
            foreach (KeyValuePair<int, Plankton> known in seat.KnownPlankton.ToArray())
            {
                if (!_plankton.ContainsKey(known.Key))
                {
                    planktonRemoved.Add(known.Value.X + ";" + known.Value.Y);
                    seat.KnownPlankton.Remove(known.Key);
                }
            }

            seat.LastTick = Tick;
            seat.SendUpdate(Head("CGSServerActionUpdateGameZone") + Value("iTickNumber", Tick.ToString()) + Value("sBlobsAdded", added)
                + Value("sBlobsRemoved", removed) + Value("sAdded", planktonAdded) + Value("sRemoved", planktonRemoved) + Tail);

            List<Fish> ranked = Fishes.OrderByDescending(f => f.Alive ? f.Mass : 0).ThenBy(f => f.Id).ToList();
            string leaders = string.Join("#", ranked.Select((f, i) => f.Id + ";" + (int)(f.Alive ? f.Mass : 0) + ";" + (i + 1) + ";" + (f.Vip ? 1 : 0)));
            if (leaders != seat.LastLeaders)
            {
                seat.LastLeaders = leaders;
                seat.SendUpdate(Head("CGSServerActionLeaders") + Value("sLeaders", leaders) + Tail);
            }

            string emotions = string.Join("#", seat.Emotions.Select(e => e.Key + ";" + e.Value));
            seat.Emotions.Clear();
            Fish friend = Fishes.FirstOrDefault(f => f != me && f.Seat != null && f.Alive);
            Fish top = ranked.Count > 0 && ranked[0].Alive ? ranked[0] : null;
            seat.SendUpdate(Head("CGSServerActionUpdateGameZoneMod") + Value("iTickNumber", Tick.ToString()) + Value("sBlobsModified", modified)
                + Value("sEmotions", emotions)
                + Value("sCoopTeam", friend != null ? friend.Id + ";" + Wire.Num(friend.X) + ";" + Wire.Num(friend.Y) : string.Empty)
                + Value("sTopPlayerInfo", top != null ? top.Id + ";" + Wire.Num(top.X) + ";" + Wire.Num(top.Y) : string.Empty) + Tail);

            double scale = Math.Min(2.5, 1 + Math.Max(0, me.Radius - 60) / 300);
            seat.SendUpdate(Head("CGSServerActionUpdateViewPort") + Value("iTickNumber", Tick.ToString()) + Value("fViewOriginX", Wire.Num(me.X))
                + Value("fViewOriginY", Wire.Num(me.Y)) + Value("fViewScale", Wire.Num(scale)) + Tail);

            seat.SendUpdate(Head("CGSServerActionUpdateClientStatus") + Value("iScore", ((int)(me.Alive ? me.Mass : 0)).ToString())
                + Value("iMaxScore", ((int)me.MaxMass).ToString()) + Value("iTime", ((int)Seconds).ToString()) + Tail);
        }

        /// <summary>id;ownerId;colorId;shipType;mass;x;y;radius;angle;isInvisible;isMagnetActive;magnetRadius;isImmortal;electricFieldRadius;isUnderElectricShock;flashingCoopColor;coopTeamColor;isUnderSlowDebuff</summary>
        private string FishRecord(Fish fish)
        {
            return fish.BlobId + ";" + fish.Id + ";" + fish.Color + ";" + fish.Ship + ";" + (int)fish.Mass + ";" + Wire.Num(fish.X) + ";" + Wire.Num(fish.Y) + ";"
                + Wire.Num(fish.Radius) + ";" + (int)fish.Angle + ";0;0;0;" + (Seconds < fish.ImmortalUntil ? 1 : 0) + ";0;0;-2;-2;0";
        }

        private static string Head(string action)
        {
            return "<Message sAction=\"" + action + "\"><Data>";
        }

        private const string Tail = "</Data></Message>";

        private static string Value(string key, string value)
        {
            return value.Length == 0 ? string.Empty : "<" + key + " Value=\"" + value + "\" />";
        }

        private static string Value(string key, List<string> records)
        {
            return Value(key, string.Join("#", records));
        }

        private void Emote(int blobId, int emotion)
        {
            foreach (Seat seat in Seats)
            {
                seat.Emotions[blobId] = emotion;
            }
        }

        private void Spawn(Fish fish)
        {
            fish.BlobId = _nextBlobId++;
            fish.Mass = fish.InitialMass;
            for (int i = 0; i < 20; i++)
            {
                fish.X = RandomCoord();
                fish.Y = RandomCoord();
                if (Fishes.All(f => f == fish || !f.Alive || Distance(f.X, f.Y, fish.X, fish.Y) > 800))
                {
                    break;
                }
            }
            fish.Alive = true;
            fish.ImmortalUntil = Seconds + 2;
        }

        private void AddPlankton()
        {
            Plankton plankton = new Plankton { X = (int)RandomCoord(), Y = (int)RandomCoord(), Mass = 2 + _random.Next(3), Color = _random.Next(4) };
            if (!_plankton.ContainsKey(plankton.Key))
            {
                _plankton.Add(plankton.Key, plankton);
            }
        }

        private void AddFood()
        {
            _blobs.Add(new Blob { Id = _nextBlobId++, Owner = -1, Color = _random.Next(4), Mass = 15, Radius = 6 * Math.Sqrt(15), X = RandomCoord(), Y = RandomCoord() });
        }

        private double RandomCoord()
        {
            return Math.Round((_random.NextDouble() * 2 - 1) * (Half - 100));
        }

        private static double Distance(double x1, double y1, double x2, double y2)
        {
            return Math.Sqrt((x1 - x2) * (x1 - x2) + (y1 - y2) * (y1 - y2));
        }
    }
}
