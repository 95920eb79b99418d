using Engine.Online;

namespace Karting2
{
    /// <summary>
    /// The host's race setup, as the values of its setup spinners.
    /// </summary>
    public class CRaceSetupMessage : CMessage
    {
        public CRaceSetupMessage()
            : base(COnlineRaceSetupMenu.MsgRaceSetup, true, true, false)
        {
        }

        public int TrackSpinnerValue { get; set; }
        public int ReverseSpinnerValue { get; set; }
        public int LapsSpinnerValue { get; set; }
        public int CollisionsSpinnerValue { get; set; }
    }
}
