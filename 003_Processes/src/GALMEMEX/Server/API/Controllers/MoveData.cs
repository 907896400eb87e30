using System;
using System.Collections.Generic;

namespace GALMEMEX.Server.API.Controllers
{
    /// <summary>
    /// A measure move as the client sends it: the stage, whether the move succeeded, the existing
    /// group (or the document and comment for a new one), and (measure id, template id, volume)
    /// for each moved measure.
    /// </summary>
    public class MoveData
    {
        public Guid? stageId { get; set; }
        public bool ok { get; set; }
        public MoveInfo moveInfo { get; set; }
        public List<Tuple<Guid, Guid, decimal>> idsInfo { get; set; } = new List<Tuple<Guid, Guid, decimal>>();

        public class MoveInfo
        {
            public Guid? id { get; set; }
            public object document { get; set; }
            public string comment { get; set; }
        }
    }
}
