/*
 * Builds a statistics update from a float array. Each entry becomes a "Range" model carrying a
 * 1-based iOrder and the entry as fValue, and the whole list goes under RangeSet.
 */
using Belvatix;
using System.Collections.Generic;
using Belvatix.Network;
using UnityEngine;
namespace ValbeZo
{
    public class ActionFeSendUpdateStatistics : SpAction
    {
        public static readonly string ExpectedReply = "CFEServerActionUpdateStatistics";

        public override string expectedReply
        {
            get { return ExpectedReply; }
        }

        public ActionFeSendUpdateStatistics(float[] percents) : base("CClientActionUpdateStatistics", false)
        {
            List<SpDataModel> lPercentages = new List<SpDataModel>();

            for (int i = 0; i < percents.Length; i++)
            {
                SpDataModel itemsDataModel = new SpDataModel("Range");
                // The order is the index plus one, so percents {0.2, 0.5} give (iOrder 1, fValue
                // 0.2) and (iOrder 2, fValue 0.5). An empty array yields an empty RangeSet, and a
                // null array throws NullReferenceException at percents.Length.
                itemsDataModel.Add<int>("iOrder", i+1);
                itemsDataModel.Add<float>("fValue", percents[i]);
                
                lPercentages.Add(itemsDataModel);
            }
            data.Add<List<SpDataModel>>("RangeSet", lPercentages);
        }

        public override bool IsExpectedReply(SpAction reply)
        {
            return reply.name == ExpectedReply;
        }
    }
}
