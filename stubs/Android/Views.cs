// Stands in for the Android host: views, the surface and its holder, motion and key events, the window
// (Android.Views), the input method service, the text field and button (Android.Widget), input types
// (Android.Text) and pixel formats (Android.Graphics). The Dispatch*, Layout, CreateSurface and
// DestroySurface methods are the system's side: the host calls them as Android would.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Text;

namespace Android.Views
{
    /// <summary>
    /// Events reach the host only through the Dispatch methods, which hand each event to the one
    /// listener last set for its kind and return false when none is set. CreateSurface gives the
    /// holder a new surface, then tells every registered callback that it was created and
    /// afterwards that it changed, passing the width and height from the last Layout call (0 by 0
    /// if Layout never ran). DestroySurface tells the callbacks before it clears the surface, so
    /// they can still read it.
    /// </summary>
    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3, PointerDown = 5, PointerUp = 6 }
    public enum KeyEventActions { Down = 0, Up = 1, Multiple = 2 }
    public enum Keycode { Back = 4, ButtonA = 96, ButtonB = 97, ButtonX = 99, ButtonY = 100, ButtonL1 = 102, ButtonR1 = 103, ButtonStart = 108, ButtonSelect = 109 }
    [Flags] public enum InputSourceType { Gamepad = 0x401, Touchscreen = 0x1002, Joystick = 0x1000010 }
    public enum Axis { X = 0, Y = 1, Z = 11, Rz = 14, Gas = 22, Brake = 23 }
    [Flags] public enum WindowManagerFlags { KeepScreenOn = 0x80, Fullscreen = 0x400 }
    [Flags] public enum SoftInput { StateAlwaysVisible = 5 }

    /// <summary>A touch (or joystick) event: the action, the index of the pointer it concerns, and every pointer down.</summary>
    public class MotionEvent
    {
        private readonly (int Id, float X, float Y)[] _pointers;

        public MotionEvent(MotionEventActions action, int actionIndex, params (int Id, float X, float Y)[] pointers)
        {
            ActionMasked = action;
            ActionIndex = actionIndex;
            _pointers = pointers;
        }

        public MotionEventActions ActionMasked { get; }
        public int ActionIndex { get; }
        public InputSourceType Source { get; init; } = InputSourceType.Touchscreen;
        /// <summary>Joystick axes; X and Y otherwise read the first pointer.</summary>
        public Dictionary<Axis, float> Axes { get; init; } = new();

        public int PointerCount => _pointers.Length;
        public int GetPointerId(int index) => _pointers[index].Id;
        public float GetX(int index) => _pointers[index].X;
        public float GetY(int index) => _pointers[index].Y;

        public float GetAxisValue(Axis axis) =>
            Axes.TryGetValue(axis, out float v) ? v
            : axis == Axis.X && PointerCount > 0 ? GetX(0)
            : axis == Axis.Y && PointerCount > 0 ? GetY(0) : 0f;
    }

    public class KeyEvent
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
    }

    public class View : Java.Lang.Object
    {
        public interface IOnTouchListener { bool OnTouch(View? v, MotionEvent? e); }
        public interface IOnGenericMotionListener { bool OnGenericMotion(View? v, MotionEvent? e); }
        public interface IOnKeyListener { bool OnKey(View? v, Keycode keyCode, KeyEvent? e); }

        private IOnTouchListener? _touch;
        private IOnGenericMotionListener? _genericMotion;
        private IOnKeyListener? _key;

        public View(Context context) => Context = context;

        public Context Context { get; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public bool Focusable { get; set; }
        public bool FocusableInTouchMode { get; set; }
        public bool IsFocused { get; private set; }

        public bool RequestFocus() => IsFocused = Focusable;

        public void SetOnTouchListener(IOnTouchListener? l) => _touch = l;
        public void SetOnGenericMotionListener(IOnGenericMotionListener? l) => _genericMotion = l;
        public void SetOnKeyListener(IOnKeyListener? l) => _key = l;

        public void Layout(int left, int top, int right, int bottom)
        {
            Width = right - left;
            Height = bottom - top;
        }

        public bool DispatchTouchEvent(MotionEvent e) => _touch?.OnTouch(this, e) ?? false;
        public bool DispatchGenericMotionEvent(MotionEvent e) => _genericMotion?.OnGenericMotion(this, e) ?? false;
        public bool DispatchKeyEvent(KeyEvent e) => _key?.OnKey(this, e.KeyCode, e) ?? false;
    }

    public class Surface : Java.Lang.Object { }

    public interface ISurfaceHolder
    {
        Surface? Surface { get; }
        void AddCallback(ISurfaceHolderCallback callback);
    }

    public interface ISurfaceHolderCallback
    {
        void SurfaceCreated(ISurfaceHolder holder);
        void SurfaceChanged(ISurfaceHolder holder, Format format, int width, int height);
        void SurfaceDestroyed(ISurfaceHolder holder);
    }

    public class SurfaceView : View
    {
        private readonly HolderImpl _holder = new();

        public SurfaceView(Context context) : base(context) { }

        public ISurfaceHolder? Holder => _holder;

        /// <summary>The system gives the laid-out view its surface and tells the holder's callbacks.</summary>
        public void CreateSurface()
        {
            _holder.Surface = new Surface();
            foreach (var c in _holder.Callbacks.ToArray()) c.SurfaceCreated(_holder);
            foreach (var c in _holder.Callbacks.ToArray()) c.SurfaceChanged(_holder, Format.Rgba8888, Width, Height);
        }

        public void DestroySurface()
        {
            foreach (var c in _holder.Callbacks.ToArray()) c.SurfaceDestroyed(_holder);
            _holder.Surface = null;
        }

        private sealed class HolderImpl : ISurfaceHolder
        {
            public readonly List<ISurfaceHolderCallback> Callbacks = new();
            public Surface? Surface { get; set; }
            public void AddCallback(ISurfaceHolderCallback callback) => Callbacks.Add(callback);
        }
    }

    public class Window
    {
        public WindowManagerFlags Flags { get; private set; }
        public SoftInput SoftInputMode { get; private set; }

        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
        public void SetSoftInputMode(SoftInput mode) => SoftInputMode = mode;
    }
}

namespace Android.Views.InputMethods
{
    public enum ShowFlags { Implicit = 1 }

    public class InputMethodManager
    {
        /// <summary>The host has no soft keyboard to show.</summary>
        public bool ShowSoftInput(Android.Views.View view, ShowFlags flags) => false;
    }
}

namespace Android.Widget
{
    public class EditText : Android.Views.View
    {
        public EditText(Context context) : base(context) => Focusable = true;

        public string? Text { get; set; }
        public InputTypes InputType { get; set; }
        public int SelectionStart { get; private set; }

        /// <summary>
        /// An index outside 0 to the text's length throws ArgumentOutOfRangeException here, where
        /// Android throws Java's IndexOutOfBoundsException.
        /// </summary>
        public void SetSelection(int index) =>
            SelectionStart = index >= 0 && index <= (Text?.Length ?? 0) ? index : throw new ArgumentOutOfRangeException(nameof(index));
    }

    public class Button : Android.Views.View
    {
        public Button(Context context) : base(context) { }

        public string? Text { get; set; }
        public event EventHandler? Click;

        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }
    }
}

namespace Android.Text
{
    [Flags] public enum InputTypes { ClassText = 1, TextFlagCapSentences = 0x4000 }
}

namespace Android.Graphics
{
    public enum Format { Rgba8888 = 1 }
}
