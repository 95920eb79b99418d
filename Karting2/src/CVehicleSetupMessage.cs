using Engine.Online;
using Microsoft.Xna.Framework.GamerServices;

namespace Karting2
{
    /// <summary>
    /// A player's vehicle and avatar, sent under that player's id.
    /// </summary>
    public class CVehicleSetupMessage : CMessage
    {
        public CVehicleSetupMessage()
            : base(COnlineRaceSetupMenu.MsgVehicleSetup, true, true, false)
        {
        }

        public byte PlayerId { get; set; }
        public int VehicleModelIndex { get; set; }
        public int VehicleTextureIndex { get; set; }
        public AvatarDescription AvatarDescription { get; set; }
    }
}
