/*
 * Two-player vehicle setup screen. The constructor puts both cameras at the origin, the second
 * turned 180 degrees. It places the karts at z 2.5 and -2.5, turned by -18 and 18 in their second
 * angle component, and names the kart meshes and the setup scene. OnOpen binds eight option
 * spinners to the base class handlers, four per player, with the second player's window names
 * ending in 2. OnClose unbinds all eight before the base close.
 */
using Engine;
using Engine.Games.Racing;
using Engine.Gui;

namespace Karting2
{
    public class CTwoPlayerVehicleSetupScreen : CTwoPlayerVehicleSetupMenu
    {
        public CTwoPlayerVehicleSetupScreen(CLayerParams param) :
            base(param)
        {
            Camera1Name = "VehicleSetup1";
            Camera2Name = "VehicleSetup2";
            Camera1Position = new TVector3(0.0f, 0.0f, 0.0f);
            Camera2Position = new TVector3(0.0f, 0.0f, 0.0f);
            Camera1Rotation = new TAngle3(0.0f, 0.0f, 0.0f, TAngle.EUnits.Degrees);
            Camera2Rotation = new TAngle3(180.0f, 0.0f, 0.0f, TAngle.EUnits.Degrees);
            Vehicle1Position = new TVector3(0.0f, 0.0f, 2.5f);
            Vehicle2Position = new TVector3(0.0f, 0.0f, -2.5f);
            Vehicle1Rotation = new TAngle3(0.0f, -18.0f, 0.0f, TAngle.EUnits.Degrees);
            Vehicle2Rotation = new TAngle3(0.0f, 18.0f, 0.0f, TAngle.EUnits.Degrees);
            VehicleRotationRate = 20.0f;
            ChassisMeshName = "mesh_chassis";
            FrontLeftWheelMeshName = "mesh_wheel_FL";
            FrontRightWheelMeshName = "mesh_wheel_FR";
            RearLeftWheelMeshName = "mesh_wheel_RL";
            RearRightWheelMeshName = "mesh_wheel_RR";
            SunburnSceneName = "scenes/KartSetup";
        }

        protected override void OnOpen(object param)
        {
            // The spinners are bound before base.OnOpen runs, so the handlers are in place when
            // the base opens the screen.
            base.RegisterSpinnerCallback("Color", new CSpinner.Callback(base.OnColorSelectionPlayer1));
            base.RegisterSpinnerCallback("Autobrakes", new CSpinner.Callback(base.OnAutobrakesSelectionPlayer1));
            base.RegisterSpinnerCallback("Steering", new CSpinner.Callback(base.OnSteeringSelectionPlayer1));
            base.RegisterSpinnerCallback("Vibration", new CSpinner.Callback(base.OnVibrationSelectionPlayer1));

            base.RegisterSpinnerCallback("Color2", new CSpinner.Callback(base.OnColorSelectionPlayer2));
            base.RegisterSpinnerCallback("Autobrakes2", new CSpinner.Callback(base.OnAutobrakesSelectionPlayer2));
            base.RegisterSpinnerCallback("Steering2", new CSpinner.Callback(base.OnSteeringSelectionPlayer2));
            base.RegisterSpinnerCallback("Vibration2", new CSpinner.Callback(base.OnVibrationSelectionPlayer2));

            base.OnOpen(param);
        }

        protected override void OnClose(bool closingAllLayers)
        {
            // All eight spinners are cleared here, so none of them keeps a handler into this layer
            // after it closes.
            base.RegisterSpinnerCallback("Color", null);
            base.RegisterSpinnerCallback("Autobrakes", null);
            base.RegisterSpinnerCallback("Steering", null);
            base.RegisterSpinnerCallback("Vibration", null);

            base.RegisterSpinnerCallback("Color2", null);
            base.RegisterSpinnerCallback("Autobrakes2", null);
            base.RegisterSpinnerCallback("Steering2", null);
            base.RegisterSpinnerCallback("Vibration2", null);

            base.OnClose(closingAllLayers);
        }

        public override void Update(TTime elapsed)
        {
            base.Update(elapsed);
        }
    }
}
