/*
 * Starts a single race. On open it opens the race setup menu with itself as the parameter, and
 * quitting a race returns to that menu. Closing returns to the single-player menu unless all
 * layers are closing at once.
 */
using Engine;
using Engine.Gui;
using Engine.Games;
using Engine.Graphics;
using Engine.Games.Racing;

namespace Karting2
{
    internal class CSingleRaceGameMode : CGameMode
    {
        public CSingleRaceGameMode(CLayerParams param) : base(param)
        {
            IsSingleRace = true;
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

            // Skipped when every layer is closing, so no menu opens in the middle of that
            // shutdown.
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
