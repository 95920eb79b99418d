/*
 * Two-player split-screen lobby. It sets the setup camera and places the two player avatars one
 * unit to either side. As the second player joins, it updates the button prompts and name labels.
 * Forward goes to the split screen game mode and back goes to the multiplayer menu.
 */
using Engine;
using Engine.Games;
using Engine.Gui;
using Engine.Gui.API;
using Engine.Input;
using Microsoft.Xna.Framework;
using System.Text;

namespace Karting2
{
    public class CTwoPlayerLobbyScreen : CTwoPlayerLobby
    {
        public CTwoPlayerLobbyScreen(CLayerParams param) :
            base(param)
        {
            CameraName = "VehicleSetup";
            CameraPosition = new TVector3(0.0f, 0.6f, -4.0f);
            LeftAvatarTransform = Matrix.CreateTranslation(1.0f, 0.0f, 0.0f);
            RightAvatarTransform = Matrix.CreateTranslation(-1.0f, 0.0f, 0.0f);
        }

        protected override void OnOpen(object param)
        {
            base.OnOpen(param);
        }

        protected override void OnClose(bool closingAllLayers)
        {
            base.OnClose(closingAllLayers);
        }

        public override void Update(TTime elapsed)
        {
            base.Update(elapsed);
        }

        protected override void ShowButtons(bool player2Joined)
        {
            // Before player 2 joins, only Player2PressA shows; once player 2 has joined,
            // Player1PressA and Player2PressB show instead.
            HideWindow("Player1PressA", !player2Joined);
            HideWindow("Player2PressA", player2Joined);
            HideWindow("Player2PressB", !player2Joined);
        }

        protected override void OpenGameModeLayer()
        {
            LayerManager.OpenLayer("SplitScreenGameMode");
        }

        protected override void OpenParentMenu()
        {
            LayerManager.OpenLayer("MultiplayerMenu");
        }

        protected override void UpdatePlayerName(IController controller, bool leftSide)
        {
            // A null controller leaves the label blank.
            ChangeLabelText(leftSide ? "Player1Name" : "Player2Name",
                new StringBuilder((controller != null) ? controller.ProfileName : ""));
        }
    }
}
