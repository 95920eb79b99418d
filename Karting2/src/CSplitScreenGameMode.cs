/*
 * Runs a local split-screen race. It opens the race setup menu with itself as the parameter and
 * allows several cameras while active. On close it disables the second controller when more than
 * one is active, turns multiple cameras off again and, unless all layers are closing, returns to
 * the multiplayer menu. Quitting a race reopens race setup.
 */
using Engine;
using Engine.Games;
using Engine.Graphics;
using Engine.Gui;
using Engine.Input;
using Engine.Games.Racing;

namespace Karting2
{
    public class CSplitScreenGameMode : CGameMode
    {
        public CSplitScreenGameMode(CLayerParams param) : base(param)
        {
            IsSplitScreen = true;
        }

        protected override IFreeCamera FreeCamera
        {
            get { return Engine.Graphics.API.CameraManager.GetCamera<IFreeCamera>("Free"); }
        }

        protected override void OnOpen(object param)
        {
            base.OnOpen(param);
            Engine.Gui.API.LayerManager.OpenLayer("RaceSetupMenu", this);
            // Turned back off at the end of OnClose.
            Engine.Graphics.API.CameraManager.AllowMultipleCameras = true;
        }

        protected override void OnClose(bool closingAllLayers)
        {
            base.OnClose(closingAllLayers);

            // Only the controller with the Controller2 id is disabled, even when more are active.
            if (Engine.Input.API.ControllerManager.ActiveControllersCount > 1)
            {
                IController ctl = Engine.Input.API.ControllerManager.GetActiveController(EControllerId.Controller2);
                
                if (ctl != null)
                    Engine.Input.API.ControllerManager.EnableController(ctl.Id, false);
            }

            if (!closingAllLayers)
                Engine.Gui.API.LayerManager.OpenLayer("MultiplayerMenu");

            Engine.Graphics.API.CameraManager.AllowMultipleCameras = false;
        }

        public override void Update(TTime elapsed)
        {
            base.Update(elapsed);
        }

        public override void QuitRace(bool closingAllLayers)
        {
            base.QuitRace(closingAllLayers);

            if (!closingAllLayers)
                Engine.Gui.API.LayerManager.OpenLayer("RaceSetupMenu", this);
        }
    }
}
