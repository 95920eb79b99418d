/*
 * Entry point: registers this assembly with the reflection helper, then builds and runs the racing
 * game from the two named parameter sets. With a debugger attached, exceptions are left unhandled
 * so the debugger stops on them. Otherwise any exception is caught and shown on the exception
 * handler screen.
 */
using System;
using Engine;
using Engine.Games;
using Engine.Games.Racing;
using Microsoft.Xna.Framework;
using System.Diagnostics;

namespace Karting2
{
    /// <summary>
    /// The main class.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            // Registered before the game is constructed.
            CReflectionHelper.AddCurrentAssembly();

            if (Debugger.IsAttached)
            {
                using (CRacingGame game = new CRacingGame("GameParams", "RacingGameParams"))
                {
                    game.Run();
                }
            }
            else // Don't use the debugger
            {
                try
                {
                    using (CRacingGame game = new CRacingGame("GameParams", "RacingGameParams"))
                    {
                        game.Run();
                    }
                }
                catch (Exception e)
                {
                    // Resets the physics simulator, then shows the exception through
                    // CExceptionHandler with the debug font, on the active controller's player or
                    // on player one if no controller is active.
                    Engine.Physics.API.Simulator.Reset();
                    Engine.Input.IController controller = Engine.Input.API.ControllerManager.GetActiveController();
                    PlayerIndex playerIndex = (controller != null) ? controller.PlayerIndex : PlayerIndex.One;

                    using (CExceptionHandler helper = new CExceptionHandler(e, playerIndex, "fonts\\Debug"))
                    {
                        helper.Run();
                    }
                }
            }
        }
    }
}
