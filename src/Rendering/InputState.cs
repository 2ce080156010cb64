/*
 * Gathers mouse, gamepad and touch input once per frame into one set of static pointer, button,
 * gesture and scroll values, and draws the gamepad cursor and the on-screen touch strip from them.
 * Update reads the raw devices, turns touch samples into taps, one-finger pans, two-finger pans
 * and pinches, picks the input mode, and then fuses everything into the primary, secondary and
 * scroll values that the rest of the program reads. Touch samples can also arrive through
 * InjectNativeTouchEvent, which only stores positions, a count and down/up edge flags; Update
 * consumes and clears those flags on its next run. Update must run each frame before anything
 * reads the fused values, and the two Draw methods read what the latest Update left behind.
 */
using System;
using System.Numerics;
using Raylib_cs;
using Evolution.Rendering;

namespace Evolution.Rendering
{
    /// <summary>
    /// Every value is static and shared by all callers; most are rewritten only by Update, so reads
    /// between two Updates see one consistent frame.
    /// </summary>
    public static class InputState
    {
        /// <summary>
        /// Current active input mode (detected at runtime).
        /// </summary>
        public static InputMode DetectedInputMode { get; private set; } = InputMode.KeyboardMouse;

        /// <summary>
        /// User override for input mode.
        /// </summary>
        public static InputOverrideMode OverrideMode { get; set; } = InputOverrideMode.Auto;

        /// <summary>
        /// Effective input mode after factoring in overrides.
        /// </summary>
        public static InputMode EffectiveInputMode => OverrideMode switch
        {
            InputOverrideMode.ForceKeyboardMouse => InputMode.KeyboardMouse,
            InputOverrideMode.ForceGamepad => InputMode.Gamepad,
            InputOverrideMode.ForceTouch => InputMode.Touch,
            _ => DetectedInputMode,
        };

        /// <summary>
        /// If true, explicitly displays touch overlay controls over the engine window/canvas even on keyboard layout.
        /// </summary>
        public static bool ShowTouchOverlay { get; set; } = false;

        /// <summary>
        /// The touch strip's panel as last drawn, so clicks on it are kept from the world below.
        /// </summary>
        public static Rectangle TouchOverlayRect { get; private set; }

        /// <summary>
        /// If true, displays Xbox/PlayStation button glyphs next to virtual cursor.
        /// </summary>
        public static bool ShowGamepadGlyphs { get; set; } = true;

        // Fused states
        public static Vector2 PointerPosition { get; private set; } = Vector2.Zero;
        /// <summary>
        /// In keyboard/mouse mode this is the mouse movement in pixels since the previous Update.
        /// In gamepad mode it is the stick vector, each axis roughly -1 to 1. In touch mode it is
        /// the one-finger pan step, which is zero unless the finger is more than 4 pixels from
        /// where it went down.
        /// </summary>
        public static Vector2 PointerDelta { get; private set; } = Vector2.Zero;

        // Virtual Cursor (controlled by the sticks in gamepad mode)
        public static Vector2 VirtualCursorPosition { get; set; } = new Vector2(640, 360);

        /// <summary>
        /// Pressed and Released hold only for the Update that saw the edge; Down holds for as long
        /// as the mouse button, finger or gamepad A button stays held, depending on the effective
        /// mode.
        /// </summary>
        public static bool IsPrimaryPressed { get; private set; }
        public static bool IsPrimaryDown { get; private set; }
        public static bool IsPrimaryReleased { get; private set; }

        /// <summary>
        /// Secondary comes from the right mouse button or the gamepad B button; in touch mode only
        /// the B button's press edge can set it.
        /// </summary>
        public static bool IsSecondaryPressed { get; private set; }
        public static bool IsSecondaryDown { get; private set; }
        public static bool IsSecondaryReleased { get; private set; }

        /// <summary>
        /// The middle mouse button is reported only in keyboard/mouse mode.
        /// </summary>
        public static bool IsTertiaryDown { get; private set; }
        /// <summary>
        /// Scroll amount for this frame: mouse wheel notches, plus the trigger difference in
        /// gamepad mode or the pinch change in touch mode.
        /// </summary>
        public static float ScrollWheelMove { get; private set; }

        /// <summary>
        /// Trigger axes remapped to 0..1 in Update, and zero when no gamepad is found.
        /// </summary>
        public static float LeftTrigger { get; private set; }
        public static float RightTrigger { get; private set; }

        // Gamepad Button States
        public static bool GamepadConfirm { get; private set; }
        /// <summary>
        /// Each Gamepad flag is a press edge for the current frame only, not a held state, and all
        /// are cleared when no gamepad is available.
        /// </summary>
        public static bool GamepadCancel { get; private set; }
        public static bool GamepadInspect { get; private set; }
        public static bool GamepadFollow { get; private set; }
        public static bool GamepadSpeedDown { get; private set; }
        public static bool GamepadSpeedUp { get; private set; }
        public static bool GamepadPause { get; private set; }
        public static bool GamepadResetCam { get; private set; }
        public static bool GamepadDPadUp { get; private set; }
        public static bool GamepadDPadDown { get; private set; }
        public static bool GamepadDPadLeft { get; private set; }
        public static bool GamepadDPadRight { get; private set; }

        /// <summary>
        /// Index of the first available gamepad among slots 0 to 3, or -1 when none; rescanned on
        /// every Update.
        /// </summary>
        public static int ActiveGamepadIndex { get; private set; } = -1;
        /// <summary>
        /// Dead-zoned stick vectors: a stick whose length is under 0.18 reads as exactly zero.
        /// </summary>
        public static Vector2 LeftStick { get; private set; } = Vector2.Zero;
        public static Vector2 RightStick { get; private set; } = Vector2.Zero;

        // Multi-touch
        public static int TouchCount { get; private set; }
        /// <summary>
        /// Touch positions are in window pixels after scaling and clamping; Touch1Pos is only
        /// refreshed while two or more touches are down.
        /// </summary>
        public static Vector2 Touch0Pos { get; private set; }
        public static Vector2 Touch1Pos { get; private set; }

        /// <summary>
        /// Ratio of this frame's finger distance to the previous frame's; 1 means no pinch was
        /// measured this frame.
        /// </summary>
        public static float TouchPinchFactor { get; private set; } = 1f;
        public static Vector2 TouchDragDelta { get; private set; }
        /// <summary>
        /// Stays true across frames once a one-finger pan passes 4 pixels or two fingers are down,
        /// until the lift-off handling clears it.
        /// </summary>
        public static bool IsTouchDragging { get; private set; }
        /// <summary>
        /// Where the last tap landed; it keeps its value after the tap frame.
        /// </summary>
        public static Vector2 TapPosition { get; private set; } = Vector2.Zero;

        public static Vector2 PanDelta { get; private set; } = Vector2.Zero;
        /// <summary>
        /// Tap and gesture flags are cleared at the start of each touch-path Update and describe
        /// only the current frame.
        /// </summary>
        public static bool IsTapOccurred { get; private set; }
        public static bool IsPanning { get; private set; }
        /// <summary>
        /// A two-finger pan counts only when the midpoint moves more than 2 pixels in a frame and
        /// the pinch ratio stays within 0.12 of 1, so a zoom is not read as a pan.
        /// </summary>
        public static bool IsTwoFingerPanning { get; private set; }
        public static bool IsPinching { get; private set; }

        /// <summary>
        /// The midpoint step is reported even on frames where IsTwoFingerPanning stays false.
        /// </summary>
        public static Vector2 TwoFingerPanDelta { get; private set; } = Vector2.Zero;
        public static float PinchRatio { get; private set; } = 1f;
        /// <summary>
        /// Midpoint between the fingers on the last pinch frame; it keeps its value after the pinch
        /// ends.
        /// </summary>
        public static Vector2 PinchPivot { get; private set; } = Vector2.Zero;

        /// <summary>
        /// Returns true if a multi-touch gesture has occurred recently (within last 400ms).
        /// Used to block touch/click when a gesture ends.
        /// </summary>
        public static bool IsMultiTouchActive => _isMultiTouchActive || s_multiTouchCooldown > 0f;
        /// <summary>
        /// Seconds left before single-touch taps and presses are accepted again. Every frame with
        /// two or more touches sets it to 0.40 and each Update subtracts the frame time, so it
        /// lasts about 24 frames at 60 FPS after the last two-finger frame.
        /// </summary>
        private static float s_multiTouchCooldown = 0f;

        // Internal state tracking
        private static Vector2 _prevTouch0Pos = Vector2.Zero;
        /// <summary>
        /// Start position, start time and farthest distance of the current one-finger touch, used
        /// at lift-off to decide whether it was a tap.
        /// </summary>
        private static Vector2 _touchStartPos = Vector2.Zero;
        private static double _touchStartTime = 0.0;
        private static float _touchMaxDisplacement = 0f;
        /// <summary>
        /// True from the first one-finger frame until the lift-off handling in the zero-touch
        /// branch.
        /// </summary>
        private static bool _wasTouching = false;
        /// <summary>
        /// Set on every frame with two or more touches and cleared by the lift-off handling, so a
        /// finger still down after a pinch neither pans nor starts a tap.
        /// </summary>
        private static bool _isMultiTouchActive = false;
        /// <summary>
        /// Pointer position used in touch mode when no finger is down and no tap happened; it
        /// starts at the same point as the virtual cursor.
        /// </summary>
        private static Vector2 _lastValidPointerPos = new Vector2(640, 360);
        /// <summary>
        /// Finger distance and midpoint from the previous two-finger frame; zero means no previous
        /// sample, which skips the pinch ratio and the midpoint step on the next two-finger frame.
        /// </summary>
        private static float _prevPinchDist = 0f;
        private static Vector2 _prevPinchMidpoint = Vector2.Zero;
        /// <summary>
        /// Mouse position from the previous Update, for the keyboard/mouse PointerDelta.
        /// </summary>
        private static Vector2 _prevMousePos = Vector2.Zero;

        // Tracks if a fresh TouchStart was registered this frame (for discrete single-taps in Android)
        private static bool _touchJustStarted = false;

        // ===== NATIVE MOTION EVENT INJECTOR (Immune to stale Raylib CoreInput state) =====
        private static volatile int s_nativeTouchCount = 0;
        /// <summary>
        /// Written by InjectNativeTouchEvent and read by Update, which treats them as the live
        /// touch state.
        /// </summary>
        private static Vector2 s_nativeTouch0Pos = Vector2.Zero;
        private static Vector2 s_nativeTouch1Pos = Vector2.Zero;
        /// <summary>
        /// The edge flags stay set until Update consumes them, so a touch that goes down and up
        /// between two Updates is still seen even though the live count is back to zero.
        /// </summary>
        private static volatile bool s_nativeHadDown = false;
        private static volatile bool s_nativeHadUp = false;

        // Android SurfaceView / Raylib window dimensions for coordinate scaling
        private static volatile int s_surfaceViewWidth = 0;
        /// <summary>
        /// Native surface size in its own pixels; while either value is zero, injected positions
        /// are not rescaled.
        /// </summary>
        private static volatile int s_surfaceViewHeight = 0;

        /// <summary>
        /// Records the surface size that InjectNativeTouchEvent uses to convert injected
        /// coordinates into window pixels.
        /// </summary>
        public static void SetSurfaceViewSize(int width, int height)
        {
            s_surfaceViewWidth = width;
            s_surfaceViewHeight = height;
        }

        /// <summary>
        /// Stores one native touch sample: rescales both positions from surface to window pixels,
        /// clamps them inside the window, stores them with the count, and latches an edge flag for
        /// action 0 or 1. Any other action value only refreshes positions and count.
        /// </summary>
        public static void InjectNativeTouchEvent(int action, int count, Vector2 pos0, Vector2 pos1)
        {
            // When the window is not ready both sizes stay 0, which skips scaling and clamping and
            // stores the positions as given.
            int rayW = Raylib.IsWindowReady() ? Raylib.GetScreenWidth() : 0;
            int rayH = Raylib.IsWindowReady() ? Raylib.GetScreenHeight() : 0;

            // For example, a 1080x2400 surface in a 540x1200 window gives a scale of 0.5 on both
            // axes, so a touch at (1000, 2000) is stored as (500, 1000).
            if (s_surfaceViewWidth > 0 && s_surfaceViewHeight > 0 && rayW > 0 && rayH > 0)
            {
                // Only scale when both surface dimensions are known; a zero dimension
                // would produce NaN coordinates.
                float scaleX = (float)rayW / s_surfaceViewWidth;
                float scaleY = (float)rayH / s_surfaceViewHeight;
                pos0.X *= scaleX;
                pos0.Y *= scaleY;
                pos1.X *= scaleX;
                pos1.Y *= scaleY;
            }

            // Hard-clamp to window bounds.
            if (rayW > 0 && rayH > 0)
            {
                // The range is closed at the window size, so a point on the far edge stays where
                // it is, while an off-screen finger is pulled back onto the border.
                pos0.X = Math.Clamp(pos0.X, 0f, rayW);
                pos0.Y = Math.Clamp(pos0.Y, 0f, rayH);
                pos1.X = Math.Clamp(pos1.X, 0f, rayW);
                pos1.Y = Math.Clamp(pos1.Y, 0f, rayH);
            }

            s_nativeTouch0Pos = pos0;
            s_nativeTouch1Pos = pos1;
            // The count is stored before the action check so that action 1 can override it to zero
            // below.
            s_nativeTouchCount = count;

            if (action == 0)
            {
                s_nativeHadDown = true;
            }
            else if (action == 1)
            {
                s_nativeHadUp = true;
                // Action 1 forces the count to zero even if the caller passed a larger count.
                s_nativeTouchCount = 0;
            }
        }

        /// <summary>
        /// Runs once per frame: scans the mouse and the first gamepad, turns touch samples into
        /// gesture values, detects the input mode, then fuses the sources according to the
        /// effective mode. It returns without changing any state while the window is not ready.
        /// </summary>
        public static void Update(Camera2D camera, bool hasActiveModal)
        {
            if (!Raylib.IsWindowReady())
                return;

            // Frame time drives the multi-touch cooldown and the virtual cursor speed.
            float dt = Raylib.GetFrameTime();
            int w = Raylib.GetScreenWidth();
            int h = Raylib.GetScreenHeight();

            // ---------- 1. RAW HID SCAN ----------
            Vector2 rawMouse = Raylib.GetMousePosition();
            // The delta is taken every frame in every mode, so returning to keyboard/mouse never
            // measures from an old position.
            Vector2 rawMouseDelta = rawMouse - _prevMousePos;
            _prevMousePos = rawMouse;

            // Gamepad selection
            ActiveGamepadIndex = -1;
            // Only the first available slot is used; any further pad is ignored.
            for (int i = 0; i < 4; i++)
            {
                if (Raylib.IsGamepadAvailable(i))
                {
                    ActiveGamepadIndex = i;
                    break;
                }
            }

            bool hasController = ActiveGamepadIndex != -1;
            Vector2 rawLeft = Vector2.Zero;
            Vector2 rawRight = Vector2.Zero;
            float trigL = 0f;
            float trigR = 0f;

            bool anyGamepadActivity = false;

            if (hasController)
            {
                int gp = ActiveGamepadIndex;
                rawLeft = new Vector2(Raylib.GetGamepadAxisMovement(gp, GamepadAxis.LeftX),
                                     Raylib.GetGamepadAxisMovement(gp, GamepadAxis.LeftY));
                rawRight = new Vector2(Raylib.GetGamepadAxisMovement(gp, GamepadAxis.RightX),
                                     Raylib.GetGamepadAxisMovement(gp, GamepadAxis.RightY));
                // Trigger axes are mapped from -1..1 to 0..1: -1 gives 0, 0 gives 0.5 and a full 1
                // gives 1.
                trigL = (Raylib.GetGamepadAxisMovement(gp, GamepadAxis.LeftTrigger) + 1.0f) * 0.5f;
                trigR = (Raylib.GetGamepadAxisMovement(gp, GamepadAxis.RightTrigger) + 1.0f) * 0.5f;

                // Dead-zone filtering
                if (rawLeft.Length() < 0.18f) rawLeft = Vector2.Zero;
                // For example, a stick resting at (0.1, 0.12) has a length of about 0.156, under
                // 0.18, so it reads as zero.
                if (rawRight.Length() < 0.18f) rawRight = Vector2.Zero;

                // Read buttons
                GamepadConfirm = Raylib.IsGamepadButtonPressed(gp, GamepadButton.RightFaceDown); // A
                GamepadCancel = Raylib.IsGamepadButtonPressed(gp, GamepadButton.RightFaceRight); // B
                GamepadInspect = Raylib.IsGamepadButtonPressed(gp, GamepadButton.RightFaceLeft); // X
                GamepadFollow = Raylib.IsGamepadButtonPressed(gp, GamepadButton.RightFaceUp); // Y
                GamepadSpeedDown = Raylib.IsGamepadButtonPressed(gp, GamepadButton.LeftTrigger1); // LB
                GamepadSpeedUp = Raylib.IsGamepadButtonPressed(gp, GamepadButton.RightTrigger1); // RB
                GamepadPause = Raylib.IsGamepadButtonPressed(gp, GamepadButton.MiddleRight); // Start
                GamepadResetCam = Raylib.IsGamepadButtonPressed(gp, GamepadButton.MiddleLeft); // Back
                GamepadDPadUp = Raylib.IsGamepadButtonPressed(gp, GamepadButton.LeftFaceUp);
                GamepadDPadDown = Raylib.IsGamepadButtonPressed(gp, GamepadButton.LeftFaceDown);
                GamepadDPadLeft = Raylib.IsGamepadButtonPressed(gp, GamepadButton.LeftFaceLeft);
                GamepadDPadRight = Raylib.IsGamepadButtonPressed(gp, GamepadButton.LeftFaceRight);

                // Press edges from this frame only; held buttons are checked separately below so a
                // button kept down still counts the pad as active.
                bool buttonActivity = GamepadConfirm || GamepadCancel || GamepadInspect || GamepadFollow ||
                                      GamepadSpeedDown || GamepadSpeedUp || GamepadPause || GamepadResetCam ||
                                      GamepadDPadUp || GamepadDPadDown || GamepadDPadLeft || GamepadDPadRight;

                // Check for held buttons
                bool buttonDown = Raylib.IsGamepadButtonDown(gp, GamepadButton.RightFaceDown) ||
                                 Raylib.IsGamepadButtonDown(gp, GamepadButton.RightFaceRight) ||
                                 Raylib.IsGamepadButtonDown(gp, GamepadButton.RightFaceLeft) ||
                                 Raylib.IsGamepadButtonDown(gp, GamepadButton.RightFaceUp) ||
                                 Raylib.IsGamepadButtonDown(gp, GamepadButton.LeftTrigger1) ||
                                 Raylib.IsGamepadButtonDown(gp, GamepadButton.RightTrigger1) ||
                                 Raylib.IsGamepadButtonDown(gp, GamepadButton.MiddleRight) ||
                                 Raylib.IsGamepadButtonDown(gp, GamepadButton.MiddleLeft) ||
                                 Raylib.IsGamepadButtonDown(gp, GamepadButton.LeftFaceUp) ||
                                 Raylib.IsGamepadButtonDown(gp, GamepadButton.LeftFaceDown) ||
                                 Raylib.IsGamepadButtonDown(gp, GamepadButton.LeftFaceLeft) ||
                                 Raylib.IsGamepadButtonDown(gp, GamepadButton.LeftFaceRight);

                // A squared length over 0.04 means a stick length above 0.2, a little past the
                // 0.18 dead zone. Trigger axes do not count, so pulling only a trigger does not
                // switch the detected mode to gamepad.
                anyGamepadActivity = buttonActivity || buttonDown || rawLeft.LengthSquared() > 0.04f || rawRight.LengthSquared() > 0.04f;
            }
            else
            {
                // Without a controller the press flags are cleared; sticks and triggers keep the
                // zero values set above.
                GamepadConfirm = GamepadCancel = GamepadInspect = GamepadFollow = false;
                GamepadSpeedDown = GamepadSpeedUp = GamepadPause = GamepadResetCam = false;
                GamepadDPadUp = GamepadDPadDown = GamepadDPadLeft = GamepadDPadRight = false;
            }

            LeftStick = rawLeft;
            RightStick = rawRight;
            LeftTrigger = trigL;
            RightTrigger = trigR;

            // ---------- 2. TOUCH HID ANALYZER ----------
            if (s_multiTouchCooldown > 0f)
                s_multiTouchCooldown -= dt;

            // Edge flags consumed from the injector this frame; they stay false on the desktop
            // path.
            bool touchDown = false;
            // The mode test below uses the mode detected on the previous Update, because detection
            // for this frame happens later in step 3. Off Android the detected mode is never
            // Touch, so there this branch needs OverrideMode set to ForceTouch.
            bool touchUp = false;

            // The desktop takes this path too in Touchscreen mode, with the mouse as one touch.
            if (OperatingSystem.IsAndroid() || EffectiveInputMode == InputMode.Touch)
            {
                // ---------- ANDROID: Native MotionEvent inject path ----------
                // The native view calls InjectNativeTouchEvent() directly,
                // bypassing Raylib's stale CoreInput.Touch.count entirely.

                // Live touch count: prefer injected native value, fall back to mouse
                TouchCount = s_nativeTouchCount;
                // When nothing was injected, a held left mouse button acts as one finger, and its
                // position overwrites the stored native position so the branches below read it.
                if (TouchCount == 0 && Raylib.IsMouseButtonDown(MouseButton.Left))
                {
                    TouchCount = 1;
                    s_nativeTouch0Pos = Raylib.GetMousePosition();
                }
                {
                    // Reset per-frame flags
                    IsTapOccurred = false;
                    IsPanning = false;
                    IsTwoFingerPanning = false;
                    TwoFingerPanDelta = Vector2.Zero;
                    IsPinching = false;
                    PanDelta = Vector2.Zero;
                    TouchDragDelta = Vector2.Zero;
                    PinchRatio = 1f;
                    TouchPinchFactor = 1f;
                    _touchJustStarted = false;

                    // Consume injected edge flags atomically
                    touchDown = s_nativeHadDown;
                    // Reading and then clearing each flag makes every injected edge count for
                    // exactly one Update.
                    s_nativeHadDown = false;
                    touchUp = s_nativeHadUp;
                    s_nativeHadUp = false;

                    // A finger that went down and up between two Updates arrives with both edges
                    // set and a count of zero. It becomes a tap here unless a multi-touch gesture
                    // or its cooldown is still active; in that case it falls to the zero-touch
                    // branch.
                    bool singleFrameTap = touchDown && touchUp && TouchCount == 0 && s_multiTouchCooldown <= 0f && !_isMultiTouchActive;

                    if (singleFrameTap)
                    {
                        IsTapOccurred = true;
                        TapPosition = s_nativeTouch0Pos;
                        PointerPosition = s_nativeTouch0Pos;
                        _lastValidPointerPos = s_nativeTouch0Pos;
                        // Setting _touchJustStarted lets the same frame report both a primary
                        // press and a primary release for the tap.
                        _touchJustStarted = true;
                        // Touch tracking is fully reset so the next frame starts from a clean
                        // state.
                        _wasTouching = false;
                        _isMultiTouchActive = false;
                        IsTouchDragging = false;
                        PanDelta = Vector2.Zero;
                        TouchDragDelta = Vector2.Zero;
                        TwoFingerPanDelta = Vector2.Zero;
                        _prevPinchMidpoint = Vector2.Zero;
                        _prevPinchDist = 0f;
                    }
                    else if (TouchCount == 1)
                    {
                        Touch0Pos = s_nativeTouch0Pos;
                        
                        // Fallback if no finger is down but mouse is pressed (emulator)
                        if (Touch0Pos.X == 0 && Touch0Pos.Y == 0)
                        {
                            // A stored position of exactly (0, 0) is taken as unset and replaced
                            // by the mouse position.
                            Touch0Pos = rawMouse;
                        }

                        // A new contact, or a fresh down edge while already tracking, restarts the
                        // touch: start point, time and farthest distance are reset, and no
                        // movement is reported on that frame.
                        if (!_wasTouching || touchDown)
                        {
                            _touchStartPos = Touch0Pos;
                            _prevTouch0Pos = Touch0Pos;
                            _touchStartTime = Raylib.GetTime();
                            _wasTouching = true;
                            _touchMaxDisplacement = 0f;
                            IsTouchDragging = false;
                            // The press is flagged only when no multi-touch gesture or cooldown is
                            // active, so a finger left down after a pinch does not read as a new
                            // press.
                            _touchJustStarted = (s_multiTouchCooldown <= 0f && !_isMultiTouchActive);
                            PanDelta = Vector2.Zero;
                            TouchDragDelta = Vector2.Zero;
                        }
                        else if (!_isMultiTouchActive && s_multiTouchCooldown <= 0f)
                        {
                            // Movement is measured against the previous frame for the pan step and
                            // against the start point for the drag threshold; while a gesture or
                            // its cooldown lasts, neither is updated.
                            Vector2 delta = Touch0Pos - _prevTouch0Pos;
                            float dist = Vector2.Distance(Touch0Pos, _touchStartPos);
                            if (dist > _touchMaxDisplacement) _touchMaxDisplacement = dist;

                            // Panning is reported whenever the finger is more than 4 pixels from
                            // its start. For example, with start (100,100), previous (102,102) and
                            // now (103,104), the distance is 5, so PanDelta is (1,2).
                            if (dist > 4f)
                            {
                                IsPanning = true;
                                IsTouchDragging = true;
                                PanDelta = delta;
                                TouchDragDelta = delta;
                            }
                            _prevTouch0Pos = Touch0Pos;
                        }

                        _lastValidPointerPos = Touch0Pos;

                        // Clearing the two-finger history here means the next two-finger frame
                        // starts with no pinch ratio and no midpoint step.
                        _prevPinchDist = 0f;
                        _prevPinchMidpoint = Vector2.Zero;
                        TwoFingerPanDelta = Vector2.Zero;
                        IsTwoFingerPanning = false;
                    }
                    else if (TouchCount >= 2)
                    {
                        // Every frame with two or more fingers restarts the 0.40 s cooldown and
                        // cancels a pending press.
                        _isMultiTouchActive = true;
                        s_multiTouchCooldown = 0.40f;
                        _touchJustStarted = false;
                        IsTouchDragging = true;

                        Touch0Pos = s_nativeTouch0Pos;
                        Touch1Pos = s_nativeTouch1Pos;

                        // With fingers at (100,200) and (300,200) the midpoint is (200,200) and
                        // the distance 200; if the previous distance was 190, the ratio is about
                        // 1.053.
                        Vector2 mid = (Touch0Pos + Touch1Pos) * 0.5f;
                        float d = Vector2.Distance(Touch0Pos, Touch1Pos);

                        // Both distances must exceed 6 pixels. This also skips the first
                        // two-finger frame, where the previous distance is 0, and avoids dividing
                        // by a tiny distance.
                        if (_prevPinchDist > 6f && d > 6f)
                        {
                            IsPinching = true;
                            PinchRatio = d / _prevPinchDist;
                            TouchPinchFactor = PinchRatio;
                            PinchPivot = mid;
                        }

                        // A zero previous midpoint marks the first two-finger frame, which has no
                        // step to report.
                        if (_prevPinchMidpoint != Vector2.Zero)
                        {
                            Vector2 delta = mid - _prevPinchMidpoint;
                            TwoFingerPanDelta = delta;
                            // PinchRatio is this frame's value, or 1 from the reset above when no
                            // pinch was measured.
                            if (delta.Length() > 2f && Math.Abs(PinchRatio - 1f) < 0.12f)
                                IsTwoFingerPanning = true;
                        }

                        _prevPinchDist = d;
                        _prevPinchMidpoint = mid;
                        
                        // The midpoint becomes the fallback pointer, so after lift-off the pointer
                        // sits between where the fingers were.
                        _lastValidPointerPos = mid;
                    }
                    else // TouchCount == 0
                    {
                        // Lift-off is handled when a one-finger touch was being tracked or an up
                        // edge arrived this frame.
                        if (_wasTouching || touchUp)
                        {
                            double holdDuration = Raylib.GetTime() - _touchStartTime;
                            // A tap needs no active gesture or cooldown, a farthest distance from
                            // the start under 45 pixels, and either a hold shorter than 1.2 s or
                            // an up edge this frame. A 0.5 s touch that wandered at most 20 pixels
                            // is a tap even though it panned; one that wandered 60 pixels is not.
                            if (!_isMultiTouchActive && s_multiTouchCooldown <= 0f && _touchMaxDisplacement < 45f && (holdDuration < 1.2 || touchUp))
                            {
                                IsTapOccurred = true;
                                // The start position is used unless it is (0, 0), which is treated
                                // as unset, in which case the last injected position is used.
                                TapPosition = (_touchStartPos.X != 0 || _touchStartPos.Y != 0) ? _touchStartPos : s_nativeTouch0Pos;
                                _lastValidPointerPos = TapPosition;
                            }
                            // These flags end the touch and the multi-touch gesture; the cooldown
                            // keeps running on its own.
                            _wasTouching = false;
                            _isMultiTouchActive = false;
                            IsTouchDragging = false;
                        }

                        _prevPinchDist = 0f;
                        _prevPinchMidpoint = Vector2.Zero;
                        TwoFingerPanDelta = Vector2.Zero;
                        IsTwoFingerPanning = false;
                    }
                }
            }
            else
            {
                // Default desktop path
                TouchCount = 0;
                // Outside the touch path every gesture value is neutral, so readers see no taps,
                // pans or pinches.
                IsTapOccurred = false;
                IsPanning = false;
                IsTwoFingerPanning = false;
                TwoFingerPanDelta = Vector2.Zero;
                IsPinching = false;
                PanDelta = Vector2.Zero;
                TouchDragDelta = Vector2.Zero;
                PinchRatio = 1f;
                TouchPinchFactor = 1f;
                _touchJustStarted = false;
                _prevPinchMidpoint = Vector2.Zero;
            }

            // ---------- 3. DETERMINE INPUT MODE ----------
            if (OperatingSystem.IsAndroid())
            {
                // Gamepad activity decides only this frame: with no press, held button or stick
                // past 0.2, the detected mode goes back to Touch on Android or KeyboardMouse
                // elsewhere.
                DetectedInputMode = anyGamepadActivity ? InputMode.Gamepad : InputMode.Touch;
            }
            else
            {
                DetectedInputMode = anyGamepadActivity ? InputMode.Gamepad : InputMode.KeyboardMouse;
            }

            // A forced OverrideMode wins over the mode just detected.
            InputMode effective = EffectiveInputMode;

            // ---------- 4. FUSE INTO UNIFIED STATES ----------
            bool gpConfirmDown = hasController && Raylib.IsGamepadButtonDown(ActiveGamepadIndex, GamepadButton.RightFaceDown);
            // The A button's down and released states are read here directly, since GamepadConfirm
            // holds only the press edge.
            bool gpConfirmPress = hasController && Raylib.IsGamepadButtonPressed(ActiveGamepadIndex, GamepadButton.RightFaceDown);
            bool gpConfirmReleased = hasController && Raylib.IsGamepadButtonReleased(ActiveGamepadIndex, GamepadButton.RightFaceDown);

            bool mousePressed = Raylib.IsMouseButtonPressed(MouseButton.Left);
            bool mouseDown = Raylib.IsMouseButtonDown(MouseButton.Left);
            bool mouseReleased = Raylib.IsMouseButtonReleased(MouseButton.Left);

            if (effective == InputMode.Gamepad)
            {
                // Move virtual cursor with left stick, fall back to right stick.
                Vector2 padCursorInput = LeftStick.LengthSquared() > 0.04f ? LeftStick : RightStick;
                // The stick must exceed a length of 0.2 to move the cursor. At full deflection the
                // cursor moves 850 pixels per second, about 14.2 pixels in a 1/60 s frame, and it
                // is clamped to the window.
                if (padCursorInput.LengthSquared() > 0.04f)
                {
                    float cursorSpeed = 850f;
                    VirtualCursorPosition = new Vector2(
                        Math.Clamp(VirtualCursorPosition.X + padCursorInput.X * cursorSpeed * dt, 0f, w),
                        Math.Clamp(VirtualCursorPosition.Y + padCursorInput.Y * cursorSpeed * dt, 0f, h)
                    );
                }
                PointerPosition = VirtualCursorPosition;
                
                // Stick direction doubles as the cursor delta
                PointerDelta = padCursorInput;

                // Fuse primary
                IsPrimaryPressed = gpConfirmPress || mousePressed;
                // Mouse buttons stay live in gamepad mode, so a mouse click still registers as
                // primary.
                IsPrimaryDown = gpConfirmDown || mouseDown;
                IsPrimaryReleased = gpConfirmReleased || mouseReleased;

                // Fuse secondary
                IsSecondaryPressed = GamepadCancel || Raylib.IsMouseButtonPressed(MouseButton.Right);
                // B held or released is read from the pad only when one is connected; the right
                // mouse button works either way.
                IsSecondaryDown = (hasController && Raylib.IsGamepadButtonDown(ActiveGamepadIndex, GamepadButton.RightFaceRight)) || Raylib.IsMouseButtonDown(MouseButton.Right);
                IsSecondaryReleased = (hasController && Raylib.IsGamepadButtonReleased(ActiveGamepadIndex, GamepadButton.RightFaceRight)) || Raylib.IsMouseButtonReleased(MouseButton.Right);

                // On the next line a fully pressed right trigger with the left released adds 1.5
                // to the scroll, and the reverse subtracts 1.5.
                IsTertiaryDown = false;
                
                // Map triggers to zoom scroll
                ScrollWheelMove = (RightTrigger - LeftTrigger) * 1.5f + Raylib.GetMouseWheelMove();
            }
            else if (effective == InputMode.Touch)
            {
                // The pointer follows the first finger while touching, the tap point on a tap
                // frame, and otherwise the last valid position, which may be a pinch midpoint.
                PointerPosition = TouchCount > 0 ? Touch0Pos : (IsTapOccurred ? TapPosition : _lastValidPointerPos);
                PointerDelta = PanDelta;
                // Keeping the virtual cursor on the touch point means a later switch to gamepad
                // mode starts the cursor where the finger was.
                VirtualCursorPosition = PointerPosition;

                // Primary input is withheld while two fingers are down and through the cooldown
                // after, so ending a pinch does not click the world.
                bool suppressed = TouchCount >= 2 || _isMultiTouchActive || s_multiTouchCooldown > 0f;

                // Raylib on Android adds exactly one frame of delay between TOUCH_START push and TouchPosition[0] update.
                // _touchJustStarted captures the frame where TOUCH_START arrived, even if TouchPosition[0] is one frame stale.
                // This guarantees that discrete single taps are registered on the exact same frame they arrive on Android.
                IsPrimaryPressed = (_touchJustStarted || touchDown) && !suppressed;
                IsPrimaryDown = (_wasTouching || TouchCount > 0) && !suppressed;
                // A release is reported on a tap frame or on an injected up edge, so a long hold
                // or a drag that ends with an up edge also reports one.
                IsPrimaryReleased = (IsTapOccurred || touchUp) && !suppressed;

                // Only the gamepad B press gives a secondary action in touch mode.
                IsSecondaryPressed = GamepadCancel;
                IsSecondaryDown = false;
                IsSecondaryReleased = false;
                IsTertiaryDown = false;

                // A pinch ratio is turned into scroll units. For example, a ratio of 1.05 in a
                // frame gives +0.2, and a ratio of 0.95 gives -0.2. A mouse wheel adds its notches.
                ScrollWheelMove = (PinchRatio - 1f) * 4f + Raylib.GetMouseWheelMove();
            }
            else
            {
                // Keyboard & Mouse native
                PointerPosition = rawMouse;
                PointerDelta = rawMouseDelta;
                // The virtual cursor tracks the mouse, so a later switch to gamepad mode starts
                // the cursor at the mouse position.
                VirtualCursorPosition = rawMouse;

                // The A button still feeds primary here; this matters when OverrideMode forces
                // keyboard/mouse, since otherwise a pad press switches the detected mode to
                // gamepad in the same frame.
                IsPrimaryPressed = mousePressed || gpConfirmPress;
                IsPrimaryDown = mouseDown || gpConfirmDown;
                IsPrimaryReleased = mouseReleased || gpConfirmReleased;

                IsSecondaryPressed = Raylib.IsMouseButtonPressed(MouseButton.Right) || GamepadCancel;
                // Secondary held and released follow only the right mouse button here, while the
                // press also accepts the B button.
                IsSecondaryDown = Raylib.IsMouseButtonDown(MouseButton.Right);
                IsSecondaryReleased = Raylib.IsMouseButtonReleased(MouseButton.Right);
                IsTertiaryDown = Raylib.IsMouseButtonDown(MouseButton.Middle);

                ScrollWheelMove = Raylib.GetMouseWheelMove();
            }
        }

        /// <summary>
        /// Draws a high-visibility, crosshair-style virtual cursor when running on Gamepad and displays button glyphs.
        /// </summary>
        public static void DrawVirtualCursorAndGlyphs()
        {
            // Draws nothing unless the effective mode is gamepad; calling it after Update keeps
            // the cursor and its color in step with this frame.
            if (!Raylib.IsWindowReady())
                return;
                
            if (EffectiveInputMode == InputMode.Gamepad)
            {
                int cx = (int)VirtualCursorPosition.X;
                int cy = (int)VirtualCursorPosition.Y;
                
                // High-fidelity neon ring with dual concentric arcs
                Color neon = IsPrimaryDown ? UITheme.AccentGold : UITheme.AccentCyan;
                // The ring turns gold while primary is held and cyan otherwise; circles of radius
                // 9 and 4 and arms from 6 to 13 pixels out leave a gap at the centre.
                Raylib.DrawCircleLines(cx, cy, 9f, UITheme.ColorAlpha(neon, 0.9f));
                Raylib.DrawCircleLines(cx, cy, 4f, UITheme.ColorAlpha(neon, 0.6f));
                
                // Cardinal crosshairs
                Raylib.DrawLine(cx - 13, cy, cx - 6, cy, neon);
                Raylib.DrawLine(cx + 6, cy, cx + 13, cy, neon);
                Raylib.DrawLine(cx, cy - 13, cx, cy - 6, neon);
                Raylib.DrawLine(cx, cy + 6, cx, cy + 13, neon);
                
                // Draw Xbox/PS button glyphs in a legend panel
                if (ShowGamepadGlyphs)
                {
                    // The legend panel is 480 by 24 and starts 28 pixels above the bottom edge;
                    // entries start at x 20, 140, 230 and 310, each icon 6 pixels and each label
                    // 18 pixels right of its start.
                    int bottomY = Raylib.GetScreenHeight() - 26;
                    Rectangle legendPanel = new Rectangle(12, bottomY - 2, 480f, 24f);
                    Raylib.DrawRectangleRounded(legendPanel, 0.35f, 4, UITheme.ColorAlpha(UITheme.BgPanelAlt, 0.85f));
                    Raylib.DrawRectangleRoundedLines(legendPanel, 0.35f, 4, 1f, UITheme.BorderSubtle);
                    
                    int offsetX = 20;
                    IconSystem.DrawIcon(IconType.ButtonA, new Vector2(offsetX + 6, bottomY + 10), 14f, Color.White, 2.0f);
                    UITheme.DrawText(global::Evolution.Localization.Loc.T("Selecionar/Confirmar", "Select/Confirm"), offsetX + 18, bottomY + 3, 10, UITheme.TextPrimary);
                    offsetX += 120;
                    
                    IconSystem.DrawIcon(IconType.ButtonB, new Vector2(offsetX + 6, bottomY + 10), 14f, Color.White, 2.0f);
                    UITheme.DrawText(global::Evolution.Localization.Loc.T("Voltar/Pausa", "Back/Pause"), offsetX + 18, bottomY + 3, 10, UITheme.TextPrimary);
                    offsetX += 90;

                    IconSystem.DrawIcon(IconType.ButtonX, new Vector2(offsetX + 6, bottomY + 10), 14f, Color.White, 2.0f);
                    UITheme.DrawText(global::Evolution.Localization.Loc.T("Inspetor", "Inspector"), offsetX + 18, bottomY + 3, 10, UITheme.TextPrimary);
                    offsetX += 80;

                    IconSystem.DrawIcon(IconType.ButtonY, new Vector2(offsetX + 6, bottomY + 10), 14f, Color.White, 2.0f);
                    UITheme.DrawText(global::Evolution.Localization.Loc.T("Seguir", "Follow"), offsetX + 18, bottomY + 3, 10, UITheme.TextPrimary);
                }
            }
        }

        /// <summary>
        /// Fully programmatic on-screen interactive touch controls overlay.
        /// </summary>
        public static void DrawTouchControlsOverlay(Action<string> onTriggerAction)
        {
            // Returns without drawing when the window is not ready, or when touch is not the
            // effective mode and ShowTouchOverlay is off; TouchOverlayRect then keeps the
            // rectangle from the last frame it was drawn.
            if (!Raylib.IsWindowReady())
                return;

            if (EffectiveInputMode != InputMode.Touch && !ShowTouchOverlay)
                return;

            int w = Raylib.GetScreenWidth();
            int h = Raylib.GetScreenHeight();

            // Mobile touch button metrics
            bool isMobileOverlay = OperatingSystem.IsAndroid();
            // Android uses 62-pixel buttons with a 12-pixel margin and an 8-pixel gap; other
            // platforms use 42, 14 and 6.
            const int btnW = 62, btnH = 62, margin = 12, gap = 8;
            int btnWD = isMobileOverlay ? btnW : 42;
            int btnHD = isMobileOverlay ? btnH : 42;
            int marginD = isMobileOverlay ? margin : 14;
            int gapD = isMobileOverlay ? gap : 6;
            // With a 720-pixel-high window the button row starts at y 640 on Android (720 - 80)
            // and at 664 elsewhere (720 - 56).
            int barY = h - (isMobileOverlay ? (btnH + margin + 6) : (btnHD + 14));

            // Touch strip panel with 10 spaced buttons
            int totalButtons = 10;
            // Ten buttons, nine gaps and 12 pixels of padding: 10*62 + 9*8 + 12 = 704 on Android,
            // 10*42 + 9*6 + 12 = 486 elsewhere. The count must match the buttons drawn below.
            int panelW = totalButtons * btnWD + (totalButtons - 1) * gapD + 12;
            Rectangle panelRect = new Rectangle(marginD - 6, barY - 4, panelW, btnHD + 8);
            // Stored before the buttons are drawn, so it is set on every frame the strip shows.
            TouchOverlayRect = panelRect;
            Raylib.DrawRectangleRounded(panelRect, 0.35f, 6, UITheme.ColorAlpha(UITheme.BgPanelAlt, 0.85f));
            Raylib.DrawRectangleRoundedLines(panelRect, 0.35f, 6, 1f, UITheme.BorderSubtle);

            // Bottom Interactive Control Bar
            int currentX = marginD;

            // 1. Pause / Play
            Rectangle pauseRect = new Rectangle(currentX, barY, btnWD, btnHD);
            string pauseTip = Evolution.Localization.Loc.T("Pausar / Retomar Simulação [Space]", "Pause / Resume Simulation [Space]");
            // Each button is drawn with an empty label, an icon and a tooltip, and on a click
            // passes a fixed command string to onTriggerAction; that string is the only link to
            // what the click does.
            if (UIButton.Draw(pauseRect, "", IconType.ButtonStart, false, false, null, pauseTip, 0, ButtonLayout.IconAndText))
            {
                onTriggerAction("Pause");
            }

            // Each button advances the x position by one button width plus one gap.
            currentX += btnWD + gapD;

            // 2. Speed Cycle
            Rectangle speedRect = new Rectangle(currentX, barY, btnWD, btnHD);
            // This button only sends the SpeedCycle command; the speed range in the tooltip is not
            // enforced here.
            string speedTip = Evolution.Localization.Loc.T("Acelerar Simulação (1x..20x)", "Accelerate Simulation (1x..20x)");
            if (UIButton.Draw(speedRect, "", IconType.ButtonSelect, false, false, null, speedTip, 0, ButtonLayout.IconAndText))
            {
                onTriggerAction("SpeedCycle");
            }

            currentX += btnWD + gapD;

            // 3. Zoom In
            Rectangle zoomInRect = new Rectangle(currentX, barY, btnWD, btnHD);
            string zoomInTip = Evolution.Localization.Loc.T("Aproximar Câmera (Zoom +)", "Zoom In (Zoom +)");
            if (UIButton.Draw(zoomInRect, "", IconType.ButtonRB, false, false, null, zoomInTip, 0, ButtonLayout.IconAndText))
            {
                onTriggerAction("ZoomIn");
            }

            currentX += btnWD + gapD;

            // 4. Zoom Out
            Rectangle zoomOutRect = new Rectangle(currentX, barY, btnWD, btnHD);
            string zoomOutTip = Evolution.Localization.Loc.T("Afastar Câmera (Zoom -)", "Zoom Out (Zoom -)");
            if (UIButton.Draw(zoomOutRect, "", IconType.ButtonLB, false, false, null, zoomOutTip, 0, ButtonLayout.IconAndText))
            {
                onTriggerAction("ZoomOut");
            }

            currentX += btnWD + gapD;

            // 5. Recenter Camera
            Rectangle rehomeRect = new Rectangle(currentX, barY, btnWD, btnHD);
            string rehomeTip = Evolution.Localization.Loc.T("Recentralizar Câmera [R]", "Recenter Camera [R]");
            // Recenter uses the Back glyph, the same pad button GamepadResetCam reads.
            if (UIButton.Draw(rehomeRect, "", IconType.ButtonBack, false, false, null, rehomeTip, 0, ButtonLayout.IconAndText))
            {
                onTriggerAction("ResetCamera");
            }

            currentX += btnWD + gapD;

            // 6. Follow Selected Creature
            Rectangle followRect = new Rectangle(currentX, barY, btnWD, btnHD);
            string followTip = Evolution.Localization.Loc.T("Seguir Criatura Selecionada [F]", "Follow Selected Creature [F]");
            // Follow uses the Y glyph, the same pad button GamepadFollow reads.
            if (UIButton.Draw(followRect, "", IconType.ButtonY, false, false, null, followTip, 0, ButtonLayout.IconAndText))
            {
                onTriggerAction("Follow");
            }

            currentX += btnWD + gapD;

            // 7. Toggle HUD
            Rectangle hudRect = new Rectangle(currentX, barY, btnWD, btnHD);
            string hudTip = Evolution.Localization.Loc.T("Ocultar/Exibir HUD (Modo Cinemático) [F1]", "Hide/Show HUD (Cinematic Mode) [F1]");
            if (UIButton.Draw(hudRect, "", IconType.IconCamera, false, false, null, hudTip, 0, ButtonLayout.IconAndText))
            {
                onTriggerAction("ToggleHud");
            }

            currentX += btnWD + gapD;

            // 8. Inspect
            Rectangle inspectRect = new Rectangle(currentX, barY, btnWD, btnHD);
            string inspectTip = Evolution.Localization.Loc.T("Abrir Inspetor Neural [I/Tab]", "Open Neural Inspector [I/Tab]");
            if (UIButton.Draw(inspectRect, "", IconType.NeuroBreed, false, false, null, inspectTip, 0, ButtonLayout.IconAndText))
            {
                onTriggerAction("Inspect");
            }

            currentX += btnWD + gapD;

            // 9. Legend
            Rectangle legendRect = new Rectangle(currentX, barY, btnWD, btnHD);
            string legendTip = Evolution.Localization.Loc.T("Guia de Legendas & Controles [H]", "Legends & Controls Guide [H]");
            if (UIButton.Draw(legendRect, "", IconType.IconStats, false, false, null, legendTip, 0, ButtonLayout.IconAndText))
            {
                onTriggerAction("Legend");
            }

            currentX += btnWD + gapD;

            // 10. Pause Menu
            Rectangle pauseMenuRect = new Rectangle(currentX, barY, btnWD, btnHD);
            string pauseMenuTip = Evolution.Localization.Loc.T("Menu de Pausa & Configurações [ESC]", "Pause Menu & Settings [ESC]");
            // This is the tenth button; adding or removing one means changing totalButtons as
            // well, or the panel width no longer fits the row.
            if (UIButton.Draw(pauseMenuRect, "", IconType.IconSettings, false, false, null, pauseMenuTip, 0, ButtonLayout.IconAndText))
            {
                onTriggerAction("Menu");
            }
        }
    }
}
