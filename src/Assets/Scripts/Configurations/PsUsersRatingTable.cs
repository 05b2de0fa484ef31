using System.Collections.Generic;
using Belvatix;

namespace ValbeZo
{
    /// <summary>The rating tables of the front-end's rating reply, by rating type.</summary>
    class PsUsersRatingTable
    {
        public enum RatingType
        {
            Global = 0
        }

        public class PlayerInfo
        {
            public PlayerInfo(bool isI, int place, string name, int points)
            {
                this.isI = isI;
                this.place = place;
                this.name = name;
                this.points = points;
            }

            public bool isI { get; private set; }
            public int place { get; private set; }
            public string name { get; private set; }
            public int points { get; private set; }
        }

        private const int NoPlace = 1000;

        private readonly Dictionary<RatingType, List<PlayerInfo>> _tables = new Dictionary<RatingType, List<PlayerInfo>>();

        /// <summary>Reads RatingSet: per rating, iType and PlayerSet of iPlace, sName, iRating, bIsI.</summary>
        public PsUsersRatingTable(SpDataModel data)
        {
            foreach (SpDataModel rating in data.GetList("RatingSet"))
            {
                List<PlayerInfo> list = new List<PlayerInfo>();
                foreach (SpDataModel player in rating.GetList("PlayerSet"))
                {
                    list.Add(new PlayerInfo(player.Get<bool>("bIsI"), player.Get<int>("iPlace"), player.Get<string>("sName"), player.Get<int>("iRating")));
                }
                _tables[(RatingType)rating.Get<int>("iType")] = list;
            }
        }

        /// <summary>The players of a rating in order of place; playerPlace is mine, or 1000 when I am not in it.</summary>
        public List<PlayerInfo> GetRatingListForType(RatingType ratingType, out int playerPlace)
        {
            playerPlace = NoPlace;
            List<PlayerInfo> list;
            if (!_tables.TryGetValue(ratingType, out list))
            {
                return new List<PlayerInfo>();
            }
            foreach (PlayerInfo player in list)
            {
                if (player.isI)
                {
                    playerPlace = player.place;
                }
            }
            return list;
        }
    }
}
