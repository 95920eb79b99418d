/*
 * Opens the podium dialog and, when given a boxed XNA Matrix for the podium's placement, aims the
 * FlyBy camera at it for a sideways sweep.
 */
using Engine;
using Engine.Games;
using Engine.Games.Racing;
using Engine.Gui;
using Microsoft.Xna.Framework;

namespace Karting2
{
    public class CPodiumDialog : CDialog
    {
        public CPodiumDialog(CLayerParams param) 
            : base(param)
        {
        }

        protected override void OnOpen(object param)
        {
            base.OnOpen(null);

            if (param != null)
            {
                // A non-null param that isn't a Matrix throws an InvalidCastException on this
                // unboxing.
                Matrix m = (Matrix)param;

                TVector3 p = new TVector3(m.Translation);
                TVector3 vFront = new TVector3(m.Forward);
                TVector3 vRight = new TVector3(m.Right);

                Engine.Graphics.API.CameraManager.EnableCamera("FlyBy", true);
                IFlyByCamera flyByCam = Engine.Graphics.API.CameraManager.GetCamera<IFlyByCamera>("FlyBy");

                if (flyByCam != null)
                {
                    flyByCam.Duration = new TTime(8000);
                    // The camera starts 6 units forward, 3 right and 2 up from the podium and ends
                    // 3 units left, always aiming 2 units above the podium. For an identity matrix
                    // (forward 0,0,-1 and right 1,0,0) it moves from (3,2,-6) to (-3,2,-6) while
                    // looking at (0,2,0).
                    flyByCam.StartPosition = p + new TVector3(0.0f, 2.0f, 0.0f) + (vFront * 6) + (vRight * 3);
                    flyByCam.EndPosition = p + new TVector3(0.0f, 2.0f, 0.0f) + (vFront * 6) - (vRight * 3);
                    flyByCam.StartTarget = p + new TVector3(0.0f, 2.0f, 0.0f);
                    flyByCam.EndTarget = p + new TVector3(0.0f, 2.0f, 0.0f);
                    flyByCam.Reset();
                }
            }
        }

        protected override void OnClose(bool closingAllLayers)
        {
            base.OnClose(closingAllLayers);
        }
    }
}
