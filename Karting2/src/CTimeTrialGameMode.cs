/*
 * Starts a time trial. Opening it opens the race setup menu with itself as the parameter, and
 * quitting a race reopens that menu. Closing returns to the single-player menu unless every layer
 * is closing.
 */
using Engine;
using Engine.Gui;
using Engine.Games;
using Engine.Graphics;
using Engine.Games.Racing;

namespace Karting2
{
    internal class CTimeTrialGameMode : CGameMode
    {
        public CTimeTrialGameMode(CLayerParams param) : base(param)
        {
            IsTimeTrial = true;
        }

        protected override IFreeCamera FreeCamera
        {
            get { return Engine.Graphics.API.CameraManager.GetCamera<IFreeCamera>("Free"); }
        }

        protected override void OnOpen(object param)
        {
            base.OnOpen(param);
            Engine.Gui.API.LayerManager.OpenLayer("RaceSetupMenu", this);
        }

        protected override void OnClose(bool closingAllLayers)
        {
            base.OnClose(closingAllLayers);

            // No menu opens while all layers are being closed together.
            if (!closingAllLayers)
                Engine.Gui.API.LayerManager.OpenLayer("SinglePlayerMenu");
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
