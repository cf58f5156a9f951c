/*
 * One entry of the JSON history that TmProcessor keeps as a pseudo-TM unit's target, recording a
 * translation and the revision at which it was seen.
 */
using Newtonsoft.Json;

namespace LANVELIO.AI.PrimeTranslate.Services.TM
{
    internal class PseudoTargetStringNode
    {
        public PseudoTargetStringNode()
        {
            // Every new node, including one Json.NET builds during deserialization, starts with
            // this fixed revision; a stored sys_rev overwrites it, and a missing one leaves it.
            sysrev = "7bf425df3026efffeb623da4b024f02e9c8ae91dd282214f";
        }

        public string SegmentID
        {
            get { return segmentID; }
            set
            {
                segmentID = value;
            }
        }

        public string XliffPath
        {
            get { return this.xliffPath; }
            set
            {
                xliffPath = value;
            }
        }

        /// <summary>
        /// The translation this node records for the segment.
        /// </summary>
        public string AITranslation { get; set; }

        private string segmentID;

        private string xliffPath;

        private string sysrev;

        /// <summary>
        /// DefaultValueHandling.Ignore leaves sys_rev out of the JSON when the value is null.
        /// </summary>
        [JsonProperty("sys_rev", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string SystemRevision
        {
            get { return sysrev; }
            set
            {
                sysrev = value;
            }
        }
    }
}
