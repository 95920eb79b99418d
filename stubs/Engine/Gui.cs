// Part of the engine stand-in (stubs/Engine): stands in for the engine's GUI (layers, menus,
// dialogs and their windows). A layer's layout comes from GameParams.xml and is drawn as lines of
// text on the screen instead of being rendered.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Engine.Gui.API;
using Engine.Input;
using Engine.Input.API;

namespace Engine.Gui
{
    // What a layer is created with: its name, the layer B goes back to, and its layout.
    public class CLayerParams
    {
        public CLayerParams(XElement layout)
        {
            Layout = layout;
            Name = (string)layout.Attribute("Name");
            Back = (string)layout.Attribute("Back");
        }

        public string Name { get; }
        public string Back { get; }
        public XElement Layout { get; }
    }

    public interface ILayer
    {
        bool IsOpen { get; }
    }

    public class CLayer : ILayer
    {
        private readonly CLayerParams mParams;
        private readonly List<CWindow> mWindows = new List<CWindow>();

        public CLayer(CLayerParams param)
        {
            mParams = param;
            // The windows of a <Row> share one line of the screen.
            foreach (XElement element in param.Layout.Elements())
            {
                bool row = element.Name.LocalName == "Row";
                foreach (XElement child in row ? element.Elements() : new[] { element })
                {
                    CWindow window;
                    switch (child.Name.LocalName)
                    {
                        case "Button":  window = new CButton(child); break;
                        case "Spinner": window = new CSpinner(child); break;
                        case "Label":   window = new CLabel(child); break;
                        default:        window = new CWindow(child); break;
                    }
                    window.mRow = row ? element : null;
                    mWindows.Add(window);
                }
            }
        }

        public string Name
        {
            get { return mParams.Name; }
        }

        public bool IsOpen { get; internal set; }

        // Layers open and close at once here: there is no fading.
        protected bool IsFadingIn
        {
            get { return false; }
        }

        protected bool IsFadingOut
        {
            get { return false; }
        }

        internal IEnumerable<CWindow> Windows
        {
            get { return mWindows; }
        }

        protected virtual void OnOpen(object param)
        {
        }

        protected virtual void OnClose(bool closingAllLayers)
        {
        }

        public virtual void Update(TTime elapsed)
        {
        }

        protected virtual void OnAccept(TAction action, EControllerId controllerId)
        {
        }

        // Closes the layer and opens its Back layer when the layout names one (Back="" only
        // closes).
        protected virtual void OnCancel(TAction action, EControllerId controllerId)
        {
            if (mParams.Back != null)
            {
                CloseThisLayer();
                if (mParams.Back.Length > 0)
                    LayerManager.OpenLayer(mParams.Back);
            }
        }

        protected virtual void OnXButtonPressed(TAction action, EControllerId controllerId)
        {
        }

        protected virtual void OnYButtonPressed(TAction action, EControllerId controllerId)
        {
        }

        protected void CloseThisLayer()
        {
            LayerManager.Close(this, false);
        }

        public CWindow GetWindow(string name)
        {
            return mWindows.FirstOrDefault(w => w.Name == name);
        }

        public void HideWindow(string name, bool hide)
        {
            CWindow window = GetWindow(name);
            if (window != null)
                window.Visible = !hide;
        }

        // The labels prefix1, prefix2, ... up to the first one the layout lacks.
        internal List<CLabel> Labels(string prefix)
        {
            List<CLabel> labels = new List<CLabel>();
            for (CLabel label; (label = GetWindow(prefix + (labels.Count + 1)) as CLabel) != null;)
                labels.Add(label);
            return labels;
        }

        public void ChangeLabelText(string name, StringBuilder text)
        {
            CLabel label = GetWindow(name) as CLabel;
            if (label != null)
                label.Text = text;
        }

        internal void Open(object param)
        {
            OnOpen(param);
        }

        internal void Close(bool closingAllLayers)
        {
            OnClose(closingAllLayers);
        }

        // True for the layers that take keys: menus, dialogs, game modes, lobbies.
        internal virtual bool TakesInput
        {
            get { return false; }
        }

        internal virtual void HandleKey(TAction action, EControllerId controllerId)
        {
            switch (action.Button)
            {
                case "a": OnAccept(action, controllerId); break;
                case "b": OnCancel(action, controllerId); break;
                case "x": OnXButtonPressed(action, controllerId); break;
                case "y": OnYButtonPressed(action, controllerId); break;
            }
        }

        // Writes the layer's name and its visible windows to the screen.
        internal virtual void Describe(StringBuilder screen)
        {
            screen.Append('[').Append(Name).Append("]\n");
            XElement lastRow = null;
            foreach (CWindow window in mWindows)
            {
                string line = window.Visible ? window.Line : null;
                if (line == null)
                    continue;
                if (window.mRow != null && window.mRow == lastRow)
                    screen.Length--;
                screen.Append(line).Append('\n');
                lastRow = window.mRow;
            }
        }
    }

    public class CWindow
    {
        private readonly string mCaption;
        internal XElement mRow;

        internal CWindow(XElement element)
        {
            Name = (string)element.Attribute("Name");
            mCaption = (string)element.Attribute("Text") ?? "";
            TextureName = (string)element.Attribute("Texture");
            Visible = true;
        }

        public string Name { get; }
        public bool Visible { get; set; }
        public string TextureName { get; set; }

        internal virtual string Caption
        {
            get { return mCaption; }
        }

        // The window's text on the screen, after two spaces; null when there is none.
        internal virtual string Line
        {
            get
            {
                string line = Caption;
                if (!String.IsNullOrEmpty(TextureName))
                    line = (line + " [" + TextureName + "]").TrimStart();
                return (line.Trim().Length > 0) ? "  " + line : null;
            }
        }
    }

    public class CLabel : CWindow
    {
        private StringBuilder mText;

        internal CLabel(XElement element) : base(element)
        {
            mText = new StringBuilder(base.Caption);
        }

        // The label's own buffer, which callers may write into; null clears it.
        public StringBuilder Text
        {
            get { return mText; }
            set { mText = value ?? new StringBuilder(); }
        }

        internal override string Caption
        {
            get { return mText.ToString(); }
        }
    }

    public class CButton : CLabel
    {
        public delegate void Callback();
        public delegate void FocusCallback(bool gain);

        internal Callback mCallback;
        internal FocusCallback mFocusCallback;
        internal bool mEnabled = true;
        internal bool mFocused;
        internal readonly string mOpen;

        internal CButton(XElement element) : base(element)
        {
            mOpen = (string)element.Attribute("Open");
        }

        internal override string Line
        {
            get
            {
                if (Caption.Length == 0)
                    return null;
                return (mFocused ? "> " : "  ") + Caption + (mEnabled ? "" : " (disabled)");
            }
        }
    }

    public class CSpinner : CButton
    {
        public new delegate void Callback(CSpinner spinner, int spinnerValue);

        internal Callback mSpinnerCallback;
        internal readonly string[] mItems;
        internal int mValue;

        internal CSpinner(XElement element) : base(element)
        {
            mItems = ((string)element.Attribute("Items") ?? "").Split('|');
            mValue = (int?)element.Attribute("Value") ?? 0;
        }

        public StringBuilder CurrentLabel
        {
            get { return new StringBuilder(mItems[mValue]); }
        }

        internal void SetValue(int value)
        {
            mValue = Math.Clamp(value, 0, mItems.Length - 1);
        }

        internal override string Caption
        {
            get { return base.Caption + ": < " + mItems[mValue] + " >"; }
        }
    }

    public class CMenu : CLayer
    {
        private CButton mFocus;

        public CMenu(CLayerParams param) : base(param)
        {
        }

        public void RegisterButtonCallback(string name, CButton.Callback callback)
        {
            CButton button = GetWindow(name) as CButton;
            if (button != null)
                button.mCallback = callback;
        }

        public void RegisterFocusCallback(string name, CButton.FocusCallback callback)
        {
            CButton button = GetWindow(name) as CButton;
            if (button != null)
                button.mFocusCallback = callback;
        }

        public void RegisterSpinnerCallback(string name, CSpinner.Callback callback)
        {
            CSpinner spinner = GetWindow(name) as CSpinner;
            if (spinner != null)
                spinner.mSpinnerCallback = callback;
        }

        public void EnableButton(string name, bool enable)
        {
            CButton button = GetWindow(name) as CButton;
            if (button != null)
                button.mEnabled = enable;
        }

        // Sets the value without calling the spinner's callback.
        public void SetSpinnerValue(string name, int value)
        {
            CSpinner spinner = GetWindow(name) as CSpinner;
            if (spinner != null)
                spinner.SetValue(value);
        }

        public int GetSpinnerValue(string name)
        {
            CSpinner spinner = GetWindow(name) as CSpinner;
            return (spinner != null) ? spinner.mValue : 0;
        }

        public void ClearFocus()
        {
            Focus(null);
        }

        // Focuses the first visible button.
        public void ResetFocus()
        {
            Focus(Buttons.FirstOrDefault());
        }

        private IList<CButton> Buttons
        {
            get { return Windows.OfType<CButton>().Where(b => b.Visible).ToList(); }
        }

        private void Focus(CButton button)
        {
            if (button == mFocus)
                return;
            CButton old = mFocus;
            mFocus = button;
            if (old != null)
            {
                old.mFocused = false;
                old.mFocusCallback?.Invoke(false);
            }
            if (button != null)
            {
                button.mFocused = true;
                button.mFocusCallback?.Invoke(true);
            }
        }

        // Focuses the first visible button, then hands every registered spinner callback its
        // spinner's value.
        protected override void OnOpen(object param)
        {
            base.OnOpen(param);
            ResetFocus();
            foreach (CSpinner spinner in Windows.OfType<CSpinner>().ToList())
                spinner.mSpinnerCallback?.Invoke(spinner, spinner.mValue);
        }

        protected override void OnClose(bool closingAllLayers)
        {
            if (mFocus != null)
                mFocus.mFocused = false;
            mFocus = null;
            base.OnClose(closingAllLayers);
        }

        internal override bool TakesInput
        {
            get { return true; }
        }

        internal override void HandleKey(TAction action, EControllerId controllerId)
        {
            if (ControllerManager.GetActiveController(controllerId) == null)
                return;

            CButton focus = mFocus;
            CSpinner spinner = focus as CSpinner;
            switch (action.Button)
            {
                case "up":
                case "down":
                    IList<CButton> buttons = Buttons;
                    int index = buttons.IndexOf(focus) + (action.Button == "up" ? -1 : 1);
                    if (index >= 0 && index < buttons.Count)
                        Focus(buttons[index]);
                    break;

                case "left":
                case "right":
                    if (spinner != null && spinner.mEnabled)
                    {
                        int count = spinner.mItems.Length;
                        spinner.mValue = (spinner.mValue + (action.Button == "left" ? count - 1 : 1)) % count;
                        spinner.mSpinnerCallback?.Invoke(spinner, spinner.mValue);
                    }
                    break;

                case "a":
                    if (focus != null && focus.mEnabled && (focus.mCallback != null || focus.mOpen != null))
                    {
                        if (focus.mCallback != null)
                        {
                            focus.mCallback();
                        }
                        else
                        {
                            CloseThisLayer();
                            LayerManager.OpenLayer(focus.mOpen);
                        }
                    }
                    else if (focus == null || focus.mEnabled)
                    {
                        base.HandleKey(action, controllerId);
                    }
                    break;

                default:
                    base.HandleKey(action, controllerId);
                    break;
            }
        }
    }

    public class CDialogParams
    {
        internal readonly CDialog.AcceptCallback mAccept;
        internal readonly CDialog.CancelCallback mCancel;

        public CDialogParams(CDialog.AcceptCallback accept, CDialog.CancelCallback cancel)
        {
            mAccept = accept;
            mCancel = cancel;
        }
    }

    // A menu that A and B close, calling the accept or cancel callback it was opened with.
    public class CDialog : CMenu
    {
        public delegate void AcceptCallback();
        public delegate void CancelCallback();

        private CDialogParams mParams;

        public CDialog(CLayerParams param) : base(param)
        {
        }

        protected override void OnOpen(object param)
        {
            mParams = param as CDialogParams;
            base.OnOpen(param);
        }

        protected override void OnAccept(TAction action, EControllerId controllerId)
        {
            CDialogParams dialogParams = mParams;
            CloseThisLayer();
            dialogParams?.mAccept?.Invoke();
        }

        protected override void OnCancel(TAction action, EControllerId controllerId)
        {
            CDialogParams dialogParams = mParams;
            CloseThisLayer();
            dialogParams?.mCancel?.Invoke();
        }
    }

    // Shows short messages for a while.
    public class CNotificationWindow : CLayer
    {
        private readonly List<KeyValuePair<string, int>> mNotifications = new List<KeyValuePair<string, int>>();

        public CNotificationWindow(CLayerParams param) : base(param)
        {
        }

        public void AddNotification(string text, int milliseconds)
        {
            mNotifications.Add(new KeyValuePair<string, int>(text, milliseconds));
        }

        public override void Update(TTime elapsed)
        {
            for (int i = mNotifications.Count - 1; i >= 0; --i)
            {
                int left = mNotifications[i].Value - elapsed.Milliseconds;
                if (left > 0)
                    mNotifications[i] = new KeyValuePair<string, int>(mNotifications[i].Key, left);
                else
                    mNotifications.RemoveAt(i);
            }
            base.Update(elapsed);
        }

        internal override void Describe(StringBuilder screen)
        {
            base.Describe(screen);
            foreach (KeyValuePair<string, int> notification in mNotifications)
                screen.Append("  ").Append(notification.Key).Append('\n');
        }
    }
}

namespace Engine.Gui.API
{
    // Every layer of GameParams, created once at start, and the open ones, oldest first.
    public static class LayerManager
    {
        private static readonly Dictionary<string, CLayer> sLayers = new Dictionary<string, CLayer>();
        internal static readonly List<CLayer> OpenLayers = new List<CLayer>();

        internal static void Reset()
        {
            sLayers.Clear();
            OpenLayers.Clear();
        }

        internal static void Add(CLayer layer)
        {
            sLayers[layer.Name] = layer;
        }

        public static void OpenLayer(string name, object param = null)
        {
            ILayer layer = GetLayer(name);
            if (layer == null)
                throw new KeyNotFoundException("GameParams has no layer " + name);
            OpenLayer(layer, param);
        }

        // Opening a layer that is already open does nothing.
        public static void OpenLayer(ILayer layer, object param)
        {
            CLayer l = layer as CLayer;
            if (l == null || l.IsOpen)
                return;
            OpenLayers.Add(l);
            l.IsOpen = true;
            l.Open(param);
        }

        public static ILayer GetLayer(string name)
        {
            CLayer layer;
            return sLayers.TryGetValue(name, out layer) ? layer : null;
        }

        public static void CloseLayer(string name)
        {
            Close(GetLayer(name) as CLayer, false);
        }

        internal static void Close(CLayer layer, bool closingAllLayers)
        {
            if (layer == null || !layer.IsOpen)
                return;
            OpenLayers.Remove(layer);
            layer.IsOpen = false;
            layer.Close(closingAllLayers);
        }

        public static bool LayerIsOpen(string name)
        {
            ILayer layer = GetLayer(name);
            return layer != null && layer.IsOpen;
        }

        // Closes every open layer, newest first.
        public static void CloseAllLayers()
        {
            for (int i = OpenLayers.Count - 1; i >= 0; i = Math.Min(i - 1, OpenLayers.Count - 1))
                Close(OpenLayers[i], true);
        }
    }
}
