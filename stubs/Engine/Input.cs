// Part of the engine stand-in (stubs/Engine): stands in for the engine's controllers and their
// signed-in profiles. Typed keys stand in for the gamepads; each controller is signed in to a
// local profile, not to Xbox Live, so it can't purchase or play online unless a test says so.
using System;
using Engine.Games.Racing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace Engine.Input
{
    // The button pressed: up, down, left, right, a, b, x, y or start.
    public struct TAction
    {
        public readonly string Button;

        public TAction(string button)
        {
            Button = button;
        }
    }

    public enum EControllerId
    {
        Controller1,
        Controller2,
        Controller3,
        Controller4
    }

    public interface IController
    {
        EControllerId Id { get; }
        PlayerIndex PlayerIndex { get; }
        string ProfileName { get; }
        CCommonProfileData ProfileData { get; }
        AvatarDescription Avatar { get; }
        bool CanPlayOnline { get; }
        bool CanPurchase { get; }
    }

    public class CController : IController
    {
        internal CController(EControllerId id)
        {
            Id = id;
            ProfileName = "Player" + ((int)id + 1);
            Avatar = new AvatarDescription();
        }

        public EControllerId Id { get; }

        public PlayerIndex PlayerIndex
        {
            get { return (PlayerIndex)Id; }
        }

        public string ProfileName { get; }
        public CCommonProfileData ProfileData { get; internal set; }
        public AvatarDescription Avatar { get; }
        internal bool Active { get; set; }

        // Local profiles are not signed in to Xbox Live: only a test sets these.
        public bool CanPlayOnline { get; set; }
        public bool CanPurchase { get; set; }
    }
}

namespace Engine.Input.API
{
    using Engine.Input;

    public static class ControllerManager
    {
        private static CController[] sControllers = new CController[0];
        private static string sProfileDataClass;

        // Four controllers, none active; profiles are made of the given class.
        internal static void Reset(string profileDataClass)
        {
            sProfileDataClass = profileDataClass;
            sControllers = new CController[4];
            for (int i = 0; i < 4; ++i)
                sControllers[i] = new CController((EControllerId)i);
        }

        public static int ActiveControllersCount
        {
            get { return Array.FindAll(sControllers, c => c.Active).Length; }
        }

        public static IController GetActiveController()
        {
            return GetActiveController(0);
        }

        public static IController GetActiveController(int index)
        {
            CController[] active = Array.FindAll(sControllers, c => c.Active);
            return (index >= 0 && index < active.Length) ? active[index] : null;
        }

        public static IController GetActiveController(EControllerId id)
        {
            CController controller = Array.Find(sControllers, c => c.Id == id);
            return (controller != null && controller.Active) ? controller : null;
        }

        public static T GetProfileData<T>() where T : CCommonProfileData
        {
            return GetProfileData<T>(0);
        }

        public static T GetProfileData<T>(int index) where T : CCommonProfileData
        {
            IController controller = GetActiveController(index);
            return (controller != null) ? controller.ProfileData as T : null;
        }

        // A controller that turns active gets its profile data, loaded from the save folder
        // when it was saved before.
        public static void EnableController(EControllerId id, bool enable)
        {
            CController controller = Array.Find(sControllers, c => c.Id == id);
            if (controller == null)
                return;
            controller.Active = enable;
            if (enable && controller.ProfileData == null)
            {
                CCommonProfileData data = (CCommonProfileData)CReflectionHelper.CreateInstance(sProfileDataClass, controller.ProfileName);
                data.Load();
                controller.ProfileData = data;
            }
        }
    }
}

namespace Engine.Input
{
    using System.Collections.Concurrent;
    using System.IO;
    using System.Threading;

    // The typed keys, one per line on standard input, read on a thread of their own.
    internal static class CKeyboard
    {
        private static BlockingCollection<string> sLines;
        private static TextReader sSource;

        // The next typed line; null at the end of input; "" when none waits and wait is false.
        internal static string Take(bool wait)
        {
            if (sSource != Console.In)
            {
                sSource = Console.In;
                BlockingCollection<string> lines = sLines = new BlockingCollection<string>();
                // On a terminal, the descriptor itself: the console's own line reader drops arrow keys.
                TextReader input = Console.IsInputRedirected ? Console.In
                    : new StreamReader(new FileStream(new Microsoft.Win32.SafeHandles.SafeFileHandle((IntPtr)0, false), FileAccess.Read, 1));
                new Thread(() =>
                {
                    for (string line; (line = input.ReadLine()) != null;)
                        lines.Add(line);
                    lines.CompleteAdding();
                }) { IsBackground = true }.Start();
            }

            string next;
            if (sLines.TryTake(out next, wait ? Timeout.Infinite : 0))
                return next;
            return (wait || sLines.IsCompleted) ? null : "";
        }
    }
}
