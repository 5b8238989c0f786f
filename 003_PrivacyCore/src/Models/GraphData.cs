/*
 * Score history for charting: a list of score and timestamp points alongside a list of label
 * strings. Both lists start out null.
 */
using System;
using System.Collections.Generic;

namespace PrivacyCore.Models
{
    public class GraphData
    {
        public List<ScoreData> ScoreDetails { get; set; }
        public List<string> Label { get; set; }
    }
    
    public class ScoreData
    {
        public int Score { get; set; }
        public DateTime LastUpdatedOn { get; set; }
    }
}
