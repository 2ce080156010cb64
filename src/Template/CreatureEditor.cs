/*
 * Runs an immediate-mode 2D editor in which the player builds a creature template from joints,
 * bones, muscles, one mouth and sensor organs, and sets spawn counts and native species weights
 * before asking for an evolution run. HandleInput turns pointer, touch and keyboard events into
 * canvas edits, camera pan and zoom, and gizmo drags. Render draws the canvas and also hit-tests
 * the toolbar, bars, catalog cards and modals as it draws them. The two share the selection
 * indices, the camera fields, the open-modal flags and the toast timer. Bones, muscles and sensors
 * refer to joints by list index, so removing a joint re-indexes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Globalization;
using System.Runtime.CompilerServices;
using Evolution.Rendering;
using Raylib_cs;
using Evolution.Physics2D;
using Evolution.Config;
using Evolution.Organism;

namespace Evolution.Template;

/// <summary>
/// Full-canvas 2D Creature Editor with Sensorial Organs, Touch-Precision Hit-Testing,
/// Active Visual Dragging Gizmos, Live FOV Pie-slice Preview, and Overlay Native Spawning.
/// </summary>
public sealed class CreatureEditor
{
    /// <summary>
    /// Which sensor handle the pointer is dragging; None means no gizmo drag. It is set by the
    /// press that grabs a handle or creates a sensor, and cleared on release, when a touch pan
    /// starts, or on a right-click. While it is not None, joint dragging is blocked.
    /// </summary>
    private GizmoHandleType _activeGizmo = GizmoHandleType.None;
    /// <summary>
    /// True while the inline name field takes keystrokes. It is only set when the platform offers
    /// no text-input dialog. HandleInput appends and deletes characters while it is set, and Enter
    /// or Escape clears it.
    /// </summary>
    private bool _isEditingName;

    /// <summary>
    /// Returns the pointer in screen pixels. Under touch input, a tap reported this frame wins over
    /// the live touch position, so a quick tap is hit-tested where it landed.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static Vector2 GetPointerPos()
    {
        if (InputState.EffectiveInputMode != InputMode.Touch)
            return Raylib.GetMousePosition();
        return InputState.IsTapOccurred ? InputState.TapPosition : InputState.PointerPosition;
    }

    /// <summary>
    /// Reports a fresh primary press. Under touch it counts only a single-finger press with no
    /// multi-touch and no two-finger pan delta, so the first finger of a pinch or pan does not
    /// place joints or press buttons.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static bool IsPointerClick()
    {
        if (InputState.EffectiveInputMode != InputMode.Touch)
            return Raylib.IsMouseButtonPressed(MouseButton.Left);
        return InputState.IsPrimaryPressed && !InputState.IsMultiTouchActive && InputState.TouchCount <= 1 && InputState.TwoFingerPanDelta == Vector2.Zero;
    }

    /// <summary>
    /// Held state used for joint and gizmo drags. The touch branch also refuses while two-finger
    /// panning or pinching, so a drag does not follow fingers that are moving the camera.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static bool IsPointerDown()
    {
        if (InputState.EffectiveInputMode != InputMode.Touch)
            return Raylib.IsMouseButtonDown(MouseButton.Left);
        return InputState.IsPrimaryDown && !InputState.IsMultiTouchActive && InputState.TouchCount <= 1 && !InputState.IsTwoFingerPanning && !InputState.IsPinching;
    }

    /// <summary>
    /// Release edge that ends drags. Under touch, a release reported while multi-touch is active is
    /// ignored.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static bool IsPointerReleased()
    {
        if (InputState.EffectiveInputMode != InputMode.Touch)
            return Raylib.IsMouseButtonReleased(MouseButton.Left);
        return InputState.IsPrimaryReleased && !InputState.IsMultiTouchActive;
    }
    /// <summary>
    /// Seconds accumulated by HandleInput from the frame time. It drives the carnivore jaw pulse
    /// and the cilia sway. Cilia hit testing reads the same value, so hover targets sit where the
    /// tips are drawn.
    /// </summary>
    private float _editorAnimationTime = 0f;
    /// <summary>
    /// Canvas units per screen pixel at zoom 1: CanvasToScreen divides by it and ScreenToCanvas
    /// multiplies by it. At zoom 1, a point 100 px right of the canvas center is canvas X 45. Every
    /// hit radius written in pixels is multiplied by it and divided by the zoom, so it stays the
    /// same size on screen.
    /// </summary>
    public const float EditorLimbScale = 0.45f;


    /// <summary>
    /// Fixed canvas colors. The center axes mark canvas origin (0,0), which CanvasToScreen places
    /// at the canvas center plus pan.
    /// </summary>
    private static readonly Color BgColor = new(238, 240, 243, 255);
    private static readonly Color GridColor = new(220, 224, 230, 255);
    private static readonly Color CenterAxisColor = new(200, 205, 215, 255);
    
    /// <summary>
    /// Colors for joints, bones, muscles and the selection halo, plus the flat text buttons drawn
    /// by DrawTextButton and the bottom panel.
    /// </summary>
    private static readonly Color JointColor = new(210, 40, 40, 255);
    private static readonly Color JointOutline = new(40, 40, 45, 255);
    private static readonly Color BoneColor = new(60, 64, 70, 255);
    private static readonly Color MuscleColor = new(220, 75, 75, 255);
    private static readonly Color SelectedGlow = new(255, 200, 50, 220);
    private static readonly Color ButtonNormal = new(250, 250, 252, 255);
    private static readonly Color ButtonActive = new(40, 110, 180, 255);
    private static readonly Color ButtonHover = new(230, 235, 245, 255);
    private static readonly Color TextDark = new(45, 50, 60, 255);
    private static readonly Color TextLight = new(255, 255, 255, 255);
    private static readonly Color EvolveButtonColor = new(25, 130, 100, 255);

    /// <summary>
    /// Swatches offered in the top bar. Picking one stores its Hex string in
    /// Template.CustomColorHex. A swatch shows as selected only when that string matches exactly,
    /// so a color stored in another spelling highlights no swatch.
    /// </summary>
    private static readonly (string Hex, Color Val, string Name)[] BioluminescentPalettes = new[]
    {
        ("#00FFFF", new Color(0, 255, 255, 255), "Neon Cyan"),
        ("#00FF88", new Color(0, 255, 136, 255), "Emerald"),
        ("#FFD700", new Color(255, 215, 0, 255), "Solar Gold"),
        ("#BF00FF", new Color(191, 0, 255, 255), "Plasma Violet"),
        ("#FF2050", new Color(255, 32, 80, 255), "Crimson"),
        ("#FF6B4A", new Color(255, 107, 74, 255), "Electric Coral")
    };

    /// <summary>
    /// The template being edited. LoadTemplate swaps in a clone of its argument, and every tool
    /// mutates these lists in place.
    /// </summary>
    public CreatureTemplate Template { get; private set; }
    public EditorTool CurrentTool { get; set; }
    /// <summary>
    /// Set to true by the Evolve button only when Template.IsValid() passes. Nothing in this class
    /// sets it back to false.
    /// </summary>
    public bool EvolveRequested { get; set; } = false;
    /// <summary>
    /// Shown on the Evolve button. The panel buttons keep the player count at 1..120 and the native
    /// count at 0..180, so through the panel the total stays within 1..300.
    /// </summary>
    public int TotalSpawnCount => PlayerSpawnCount + NativeSpawnCount;
    /// <summary>
    /// Catalog storage shared by Save, the persistence toggle, the catalog modal and the native
    /// species list.
    /// </summary>
    public readonly CreatureRepository Repository = new();
    
    /// <summary>
    /// Public so other code can open or close the species mix modal; while it is open, HandleInput
    /// handles only Escape and scrolling. The frames counter is set to 4 when the modal opens and
    /// counts down once per draw. Outside clicks are ignored until it reaches zero, so the click
    /// that opened the modal cannot close it.
    /// </summary>
    public bool IsNativeProportionsModalOpen = false;
    private int _nativeProportionsJustOpenedFrames = 0;
    /// <summary>
    /// Pixel scroll of the species list. HandleInput only floors it at 0, while
    /// DrawNativeProportionsModal caps it against the list height when it applies its own scroll
    /// step.
    /// </summary>
    private int _proportionsScroll = 0;
    /// <summary>
    /// Catalog modal flag and its own four-frame grace counter, working the same way as the species
    /// modal ones. IsHofSublistCollapsed hides the Hall of Fame section and removes its height from
    /// the scroll range.
    /// </summary>
    public bool IsSavedListOpen = false;
    private int _savedListJustOpenedFrames = 0;
    public bool IsHofSublistCollapsed = false;
    private int _savedListScroll = 0;

    /// <summary>
    /// Positions in Template lists, with -1 meaning none. Because they are plain indices,
    /// DeleteJoint, Clear and LoadTemplate reset them. _linkStartJointIndex holds the first joint
    /// picked by the Bone or Muscle tool until the second click completes or cancels the link.
    /// </summary>
    private int _selectedJointIndex = -1;
    private int _linkStartJointIndex = -1;
    private int _draggedJointIndex = -1;
    private int _selectedSensorIndex = -1;

    /// <summary>
    /// Camera state. _canvasCenter is recomputed each frame as the screen center moved 20 px down.
    /// _panOffset is in screen pixels. _canvasZoom is kept in 0.4..2.5 by HandleInput.
    /// </summary>
    private Vector2 _canvasCenter;
    private float _canvasZoom = 1.0f;
    private Vector2 _panOffset = Vector2.Zero;

    /// <summary>
    /// Spawn counts edited by the bottom panel in steps of 5 or by preset buttons.
    /// </summary>
    public int PlayerSpawnCount { get; set; } = 30;
    public int NativeSpawnCount { get; set; } = 50;
    
    /// <summary>
    /// Toggled between Small and Large by the map button in the bottom panel.
    /// </summary>
    public Evolution.Config.SimulationConfig.WorldSizePreset SelectedWorldSize { get; set; } = Evolution.Config.SimulationConfig.WorldSizePreset.Small;
    
    /// <summary>
    /// How many quota items count as active. The panel buttons and SyncActiveSpeciesCount keep it
    /// within 1..15. GetActiveProportions and the mix bar use only the first this-many active items
    /// in list order.
    /// </summary>
    public int DistinctNativeSpeciesCount { get; set; } = 6;
    
    /// <summary>
    /// One row of the native species mix. Name becomes the key in GetActiveProportions. IsCarnivore
    /// only picks the diet label and icon and drives the weight presets.
    /// </summary>
    public sealed class NativeSpeciesQuotaItem
    {
        public string Name { get; set; } = "";
        public bool IsCarnivore { get; set; }
        public bool IsActive { get; set; } = true;
        /// <summary>
        /// Relative share of the species among active items. The modal keeps it between 0.5 and 5.0
        /// in steps of 0.5, and readers floor it at 0.1 when summing.
        /// </summary>
        public double Weight { get; set; } = 1.0;
        public Color SpeciesColor { get; set; } = new Color(0, 200, 220, 255);
    }
    /// <summary>
    /// Built once by EnsureNativeQuotaItems and capped at 15 entries. List order decides which
    /// items SyncActiveSpeciesCount switches on.
    /// </summary>
    private readonly List<NativeSpeciesQuotaItem> _nativeQuotaItems = new();
    
    public readonly AudioSettingsModal AudioModal = new();

    /// <summary>
    /// Toast text and its remaining seconds. Render shows the toast while the timer is positive,
    /// and HandleInput counts it down. A new message overwrites the previous one and restarts the
    /// timer with its own duration.
    /// </summary>
    private string _feedbackMessage = "";
    private float _feedbackTimer = 0f;

    /// <summary>
    /// Starts with the fish preset and builds the quota list at once. With the default
    /// DistinctNativeSpeciesCount of 6, the first six base species start active.
    /// </summary>
    public CreatureEditor()
    {
        Template = CreatureTemplate.CreateFish();
        EnsureNativeQuotaItems();
    }

    public void LoadTemplate(CreatureTemplate template)
    {
        // Templates saved through other repositories (the Hall of Fame exports of the inspector
        // and the phylogeny tree) join the catalog when the editor is entered again.
        Repository.LoadAll();
        Template = template.Clone();
        // Every index and the gizmo are cleared because they pointed into the previous template's
        // lists. Left set, they would address joints or sensors of a different shape.
        _selectedJointIndex = -1;
        _linkStartJointIndex = -1;
        _draggedJointIndex = -1;
        _selectedSensorIndex = -1;
        _activeGizmo = GizmoHandleType.None;
    }

    /// <summary>
    /// Per-frame canvas input. Open modals take input and return early. Otherwise it updates the
    /// camera, resolves a press against a hovered gizmo handle or the current tool, and then
    /// applies gizmo and joint drags. Because of this order, a sensor created by a press is already
    /// dragged in that same frame.
    /// </summary>
    public void HandleInput(SimulationConfig config)
    {
        _editorAnimationTime += Raylib.GetFrameTime();
        // Counting down here keeps the toast time tied to real frames, whatever Render draws.
        if (_feedbackTimer > 0) _feedbackTimer -= Raylib.GetFrameTime();
        
        int screenW = Raylib.GetScreenWidth();
        int screenH = Raylib.GetScreenHeight();
        
        // Recomputed here as well as in Render, so ScreenToCanvas uses the current window size
        // even right after a resize.
        _canvasCenter = new Vector2(screenW / 2f, screenH / 2f + 20f);

        var mousePos = GetPointerPos();
        // Pointer in canvas units. All hit tests and new joint positions use this space, so edits
        // stay attached to the creature under any pan and zoom.
        var canvasPos = ScreenToCanvas(mousePos);

        // While the catalog modal is open, only Escape and list scrolling are handled here. Its
        // buttons react while DrawSavedListModal draws them. A wheel notch scrolls 45 px and a
        // touch drag scrolls 1.5 px per pixel. DrawSavedListModal clamps the result to the content
        // height.
        if (IsSavedListOpen)
        {
            if (Raylib.IsKeyPressed(KeyboardKey.Escape)) { IsSavedListOpen = false; return; }
            if (InputState.EffectiveInputMode == InputMode.Touch)
            {
                if (InputState.IsTouchDragging) _savedListScroll = Math.Max(0, _savedListScroll - (int)(InputState.TouchDragDelta.Y * 1.5f));
            }
            else
            {
                float wheel = Raylib.GetMouseWheelMove();
                if (wheel != 0) _savedListScroll = Math.Max(0, _savedListScroll - (int)(wheel * 45f));
            }
            return;
        }

        // Same early exit for the species mix modal. This step only floors the scroll at 0.
        if (IsNativeProportionsModalOpen)
        {
            if (Raylib.IsKeyPressed(KeyboardKey.Escape)) { IsNativeProportionsModalOpen = false; return; }
            if (InputState.EffectiveInputMode == InputMode.Touch)
            {
                if (InputState.IsTouchDragging) _proportionsScroll = Math.Max(0, _proportionsScroll - (int)(InputState.TouchDragDelta.Y * 1.5f));
            }
            else
            {
                float wheel = Raylib.GetMouseWheelMove();
                if (wheel != 0) _proportionsScroll = Math.Max(0, _proportionsScroll - (int)(wheel * 45f));
            }
            return;
        }

        // The audio modal takes all input while visible, so canvas tools and camera stay still
        // behind it.
        if (AudioModal.IsVisible)
        {
            AudioModal.HandleInput();
            return;
        }

        // Inline name typing. GetCharPressed is drained in a loop because several characters can
        // queue in one frame. Only codes 32..125 are kept, and the name stops growing at 22
        // characters. This block does not return, so canvas tools still react to the pointer while
        // typing.
        if (_isEditingName)
        {
            int key = Raylib.GetCharPressed();
            while (key > 0)
            {
                if (key >= 32 && key <= 125 && Template.Name.Length < 22)
                {
                    Template.Name += (char)key;
                }
                key = Raylib.GetCharPressed();
            }
            // Backspace removes one character per key press. Holding the key does not repeat.
            if (Raylib.IsKeyPressed(KeyboardKey.Backspace) && Template.Name.Length > 0)
            {
                Template.Name = Template.Name.Substring(0, Template.Name.Length - 1);
            }
            if (Raylib.IsKeyPressed(KeyboardKey.Enter) || Raylib.IsKeyPressed(KeyboardKey.Escape))
            {
                _isEditingName = false;
            }
        }

        // Rough screen bands covered by the toolbar (left 145 px), top bar (85 px) and bottom
        // panel (110 px), wider on Android. Canvas clicks and touch pans are ignored inside them,
        // so pressing a UI button does not also place a joint underneath.
        bool isAndroid = OperatingSystem.IsAndroid();
        bool uiHovered = mousePos.X < (isAndroid ? 190 : 145)
            || mousePos.Y < (isAndroid ? 104 : 85)
            || mousePos.Y > screenH - (isAndroid ? 120 : 110)
            || IsNativeProportionsModalOpen
            || IsSavedListOpen;

        // Two fingers pan the camera by the two-finger delta, falling back to the generic pan
        // delta when that is zero. Panning cancels a pending link, a joint drag and a gizmo drag,
        // so the gesture cannot finish one of them by accident.
        if (InputState.EffectiveInputMode == InputMode.Touch)
        {
            if ((InputState.TouchCount >= 2 || InputState.IsMultiTouchActive || InputState.IsTwoFingerPanning) && !uiHovered)
            {
                var panDelta = InputState.TwoFingerPanDelta != Vector2.Zero ? InputState.TwoFingerPanDelta : InputState.PanDelta;
                _panOffset += panDelta;
                
                // Cancel active creation interactions when starting camera pan
                _linkStartJointIndex = -1;
                _draggedJointIndex = -1;
                _activeGizmo = GizmoHandleType.None;
            }
        }
        else if (Raylib.IsMouseButtonDown(MouseButton.Right)
              || (Raylib.IsKeyDown(KeyboardKey.Space) && Raylib.IsMouseButtonDown(MouseButton.Left)))
        {
            // Desktop pan with the right button or Space plus left button. The mouse delta is in
            // screen pixels, the same units as _panOffset.
            _panOffset += Raylib.GetMouseDelta();
        }


        // A pinch multiplies the zoom by this frame's pinch ratio, and the wheel adds 0.1 per
        // notch; both are clamped to 0.4..2.5. Zoom scales around the canvas center plus pan, not
        // around the pointer, because CanvasToScreen keeps that point fixed.
        if (InputState.EffectiveInputMode == InputMode.Touch)
        {
            if (InputState.IsPinching)
            {
                _canvasZoom = Math.Clamp(_canvasZoom * InputState.PinchRatio, 0.4f, 2.5f);
            }
        }
        else
        {
            float wheel = Raylib.GetMouseWheelMove();
            if (wheel != 0)
            {
                _canvasZoom += wheel * 0.1f;
                _canvasZoom = Math.Clamp(_canvasZoom, 0.4f, 2.5f);
            }
        }

        // A release over the UI still ends any joint drag or gizmo drag in progress.
        if (uiHovered && IsPointerReleased())
        {
            _draggedJointIndex = -1;
            _activeGizmo = GizmoHandleType.None;
        }

        // ── Touch-precise target & gizmo detection ──
        if (!uiHovered)
        {
            // All three hover queries run before the press is handled, so the Move and Delete
            // tools can compare them. Each uses a hit radius fixed in screen pixels and converted
            // to canvas units through EditorLimbScale and the zoom.
            int hoveredJoint = GetHoveredJoint(canvasPos);
            int hoveredSensor = GetHoveredSensor(canvasPos);
            var (hoveredGizmoType, hoveredGizmoSensorIdx) = GetHoveredGizmoHandle(canvasPos);

            if (IsPointerClick())
            {
                // A hovered gizmo handle wins over the tool action. With the Move, Eye, Antenna or
                // Cilia tool, a press near an existing sensor tip therefore drags that sensor
                // instead of adding a new organ.
                if (hoveredGizmoType != GizmoHandleType.None && hoveredGizmoSensorIdx != -1)
                {
                    _activeGizmo = hoveredGizmoType;
                    _selectedSensorIndex = hoveredGizmoSensorIdx;
                }
                else
                {
                    switch (CurrentTool)
                    {
                        // Adds an unconnected joint exactly at the pointer, with no mouth. It is
                        // also added when the press lands on an existing joint.
                        case EditorTool.Joint:
                            Template.Joints.Add(new TemplateJoint(
                                new Evolution.Physics2D.Vector2D(canvasPos.X, canvasPos.Y),
                                hasMouth: false,
                                mouthType: MouthType.Herbivore));
                            break;

                        // Two-click link. The first hovered joint is remembered, and a second,
                        // different joint completes the bone unless a bone already joins that pair
                        // in either direction. A click on empty canvas cancels, and clicking the
                        // start joint again changes nothing. New bones get width 0.35, drawn 0.35
                        // × 16 = 5.6 px thick at zoom 1.
                        case EditorTool.Bone:
                            if (hoveredJoint != -1)
                            {
                                if (_linkStartJointIndex == -1)
                                {
                                    _linkStartJointIndex = hoveredJoint;
                                }
                                else if (_linkStartJointIndex != hoveredJoint)
                                {
                                    bool exists = Template.Bones.Exists(b => 
                                        (b.JointAIndex == _linkStartJointIndex && b.JointBIndex == hoveredJoint) ||
                                        (b.JointAIndex == hoveredJoint && b.JointBIndex == _linkStartJointIndex));
                                    if (!exists)
                                    {
                                        Template.Bones.Add(new TemplateBone(_linkStartJointIndex, hoveredJoint, width: 0.35));
                                    }
                                    _linkStartJointIndex = -1;
                                }
                            }
                            else
                            {
                                _linkStartJointIndex = -1;
                            }
                            break;

                        // Same two-click rule as bones, checked only against the muscle list, so a
                        // bone and a muscle may join the same pair of joints.
                        case EditorTool.Muscle:
                            if (hoveredJoint != -1)
                            {
                                if (_linkStartJointIndex == -1)
                                {
                                    _linkStartJointIndex = hoveredJoint;
                                }
                                else if (_linkStartJointIndex != hoveredJoint)
                                {
                                    bool exists = Template.Muscles.Exists(m => 
                                        (m.JointAIndex == _linkStartJointIndex && m.JointBIndex == hoveredJoint) ||
                                        (m.JointAIndex == hoveredJoint && m.JointBIndex == _linkStartJointIndex));
                                    if (!exists)
                                    {
                                        Template.Muscles.Add(new TemplateMuscle(_linkStartJointIndex, hoveredJoint, 600.0, 8.0, 0.75));
                                    }
                                    _linkStartJointIndex = -1;
                                }
                            }
                            else
                            {
                                _linkStartJointIndex = -1;
                            }
                            break;

                        case EditorTool.Mouth:
                            if (hoveredJoint != -1)
                            {
                                // A mouth is accepted only on a joint used by at least one bone.
                                // Otherwise the tool shows a warning and leaves the joint
                                // unchanged.
                                bool isOnBone = Template.Bones.Exists(b => b.JointAIndex == hoveredJoint || b.JointBIndex == hoveredJoint);
                                if (!isOnBone)
                                {
                                    _feedbackMessage = Localization.Loc.T("A boca só pode ser fixada em juntas com ossos estruturais! Músculos soltos não são permitidos.", "Mouth can only be attached to joints with structural bones! Loose muscles are not allowed.");
                                    _feedbackTimer = 3f;
                                    break;
                                }

                                var j = Template.Joints[hoveredJoint];
                                // Clicking cycles the joint through herbivore, carnivore and no
                                // mouth. Setting a new mouth first clears HasMouth on every joint,
                                // so the mouth just placed is the only one.
                                if (!j.HasMouth)
                                {
                                    foreach (var jj in Template.Joints) jj.HasMouth = false;
                                    j.HasMouth = true;
                                    j.MouthType = MouthType.Herbivore;
                                    _feedbackMessage = Localization.Loc.T("Boca Herbívora definida na junta estrutural.", "Herbivore mouth set on structural joint.");
                                    _feedbackTimer = 1.5f;
                                }
                                else
                                {
                                    if (j.MouthType == MouthType.Herbivore)
                                    {
                                        j.MouthType = MouthType.Carnivore;
                                        _feedbackMessage = Localization.Loc.T("Boca Carnívora definida na junta estrutural.", "Carnivore mouth set on structural joint.");
                                        _feedbackTimer = 1.5f;
                                    }
                                    else
                                    {
                                        j.HasMouth = false;
                                        _feedbackMessage = Localization.Loc.T("Boca removida.", "Mouth removed.");
                                        _feedbackTimer = 1.5f;
                                    }
                                }
                            }
                            break;

                        // Attaches to the hovered joint, or else to the nearest joint within 80
                        // screen px (120 under touch). The stalk points at the pointer with length
                        // at least 3, or at angle 0 when the pointer is almost on the joint
                        // (squared distance 2 or less). The new eye is selected with the SensorTip
                        // gizmo active, so dragging after the press sets its stalk in one gesture.
                        case EditorTool.Eye:
                            {
                                int targetIdx = hoveredJoint != -1 ? hoveredJoint : GetNearestJoint(canvasPos);
                                if (targetIdx != -1)
                                {
                                    var jPos = ToNumerics(Template.Joints[targetIdx].RelativePosition);
                                    var dir = canvasPos - jPos;
                                    float initialLen = Math.Max(3f, dir.Length());
                                    double initialAngle = dir.LengthSquared() > 2f ? Math.Atan2(dir.Y, dir.X) : 0.0;

                                    Template.Sensors.Add(new TemplateSensor(
                                        SensorOrganType.Eye,
                                        attachedJointIndex: targetIdx,
                                        baseAngle: initialAngle,
                                        stalkLength: initialLen,
                                        fov: 100.0, range: 160.0, 
                                        segmentCount: 3, frequency: 0.35, amplitude: 3.5, phaseOffset: 0.0,
                                        localSocketOffset: new Evolution.Physics2D.Vector2D(0.0, 0.0),
                                        eyeballRadius: 3.5));
                                    
                                    _selectedSensorIndex = Template.Sensors.Count - 1;
                                    _activeGizmo = GizmoHandleType.SensorTip;
                                }
                            }
                            break;

                        // Same placement as the eye, but with a minimum stalk of 5, a fallback
                        // angle of -0.5 rad and its own organ parameters.
                        case EditorTool.Antenna:
                            {
                                int targetIdx = hoveredJoint != -1 ? hoveredJoint : GetNearestJoint(canvasPos);
                                if (targetIdx != -1)
                                {
                                    var jPos = ToNumerics(Template.Joints[targetIdx].RelativePosition);
                                    var dir = canvasPos - jPos;
                                    float initialLen = Math.Max(5f, dir.Length());
                                    double initialAngle = dir.LengthSquared() > 2f ? Math.Atan2(dir.Y, dir.X) : -0.5;

                                    Template.Sensors.Add(new TemplateSensor(
                                        SensorOrganType.Antenna,
                                        attachedJointIndex: targetIdx,
                                        baseAngle: initialAngle,
                                        stalkLength: initialLen,
                                        fov: 90.0, range: 180.0, 
                                        segmentCount: 3, frequency: 0.35, amplitude: 3.5, phaseOffset: 0.0,
                                        localSocketOffset: new Evolution.Physics2D.Vector2D(0.0, 0.0),
                                        eyeballRadius: 4.5));
                                    
                                    _selectedSensorIndex = Template.Sensors.Count - 1;
                                    _activeGizmo = GizmoHandleType.SensorTip;
                                }
                            }
                            break;

                        // A press closer than 8 units to the joint gives a 22-unit stalk pointing
                        // away from the canvas origin through the joint, or at 1.2 rad when the
                        // joint sits at the origin. A press farther out aims at the pointer.
                        // Example: a joint at (0,-20) pressed directly gives atan2(-20,0) = -π/2,
                        // pointing up on screen.
                        case EditorTool.FlowCilia:
                            {
                                int targetIdx = hoveredJoint != -1 ? hoveredJoint : GetNearestJoint(canvasPos);
                                if (targetIdx != -1)
                                {
                                    var jPos = ToNumerics(Template.Joints[targetIdx].RelativePosition);
                                    var dir = canvasPos - jPos;
                                    float initialLen = dir.Length() >= 8f ? dir.Length() : 22f;
                                    double initialAngle = dir.Length() >= 8f ? Math.Atan2(dir.Y, dir.X) : (jPos.LengthSquared() > 0.0001f ? Math.Atan2(jPos.Y, jPos.X) : 1.2);

                                    Template.Sensors.Add(new TemplateSensor(
                                        SensorOrganType.Cilium,
                                        attachedJointIndex: targetIdx,
                                        baseAngle: initialAngle,
                                        stalkLength: initialLen,
                                        fov: 90.0, range: 180.0, 
                                        segmentCount: 3, frequency: 0.25, amplitude: 2.2, phaseOffset: 0.0,
                                        localSocketOffset: new Evolution.Physics2D.Vector2D(0.0, 0.0),
                                        eyeballRadius: 4.5));
                                    
                                    _selectedSensorIndex = Template.Sensors.Count - 1;
                                    _activeGizmo = GizmoHandleType.SensorTip;
                                }
                            }
                            break;

                        // Chooses between the hovered sensor and a joint by distance to the
                        // pointer, and the sensor wins ties. Under touch, a missed joint falls
                        // back to the nearest one within 120 px. Grabbing a sensor activates its
                        // SensorTip gizmo. Grabbing a joint selects it and starts the drag applied
                        // further down.
                        case EditorTool.Move:
                            int clickedJoint = hoveredJoint != -1 ? hoveredJoint : (InputState.EffectiveInputMode == InputMode.Touch ? GetNearestJoint(canvasPos) : -1);
                            float jointDist = clickedJoint != -1 ? Vector2.Distance(canvasPos, ToNumerics(Template.Joints[clickedJoint].RelativePosition)) : float.MaxValue;
                            float sensorDist = hoveredSensor != -1 
                                ? Vector2.Distance(canvasPos, ResolveSensorCurrentTipCanvas(Template.Sensors[hoveredSensor], ToNumerics(Template.Joints[Template.Sensors[hoveredSensor].AttachedJointIndex].RelativePosition))) 
                                : float.MaxValue;
                            
                            if (hoveredSensor != -1 && sensorDist <= jointDist)
                            {
                                _selectedSensorIndex = hoveredSensor;
                                _activeGizmo = GizmoHandleType.SensorTip;
                                _draggedJointIndex = -1;
                            }
                            else if (clickedJoint != -1)
                            {
                                _draggedJointIndex = clickedJoint;
                                _selectedJointIndex = clickedJoint;
                                _selectedSensorIndex = -1;
                            }
                            break;

                        // Removes one thing per click, in priority order: hovered sensor, then
                        // joint with everything attached to it, then bone, then muscle. Removing a
                        // bone reruns the mouth check, because the mouth joint may have lost its
                        // last bone.
                        case EditorTool.Delete:
                            if (hoveredSensor != -1)
                            {
                                Template.Sensors.RemoveAt(hoveredSensor);
                                _selectedSensorIndex = -1;
                                _activeGizmo = GizmoHandleType.None;
                            }
                            else if (hoveredJoint != -1)
                            {
                                DeleteJoint(hoveredJoint);
                            }
                            else
                            {
                                int hoveredBone = GetHoveredBone(canvasPos);
                                if (hoveredBone != -1)
                                {
                                    Template.Bones.RemoveAt(hoveredBone);
                                    SanitizeMouthAnchorIntegrity();
                                }
                                else
                                {
                                    int hoveredMuscle = GetHoveredMuscle(canvasPos);
                                    if (hoveredMuscle != -1)
                                    {
                                        Template.Muscles.RemoveAt(hoveredMuscle);
                                    }
                                }
                            }
                            break;
                    }
                }
            }
            // Active Visual Dragging Gizmo Update
            if (IsPointerDown() && _activeGizmo != GizmoHandleType.None && _selectedSensorIndex != -1 && _selectedSensorIndex < Template.Sensors.Count)
            {
                // Runs each frame while the pointer is held, including the frame of the press. The
                // bounds checks skip the update if the sensor or its joint has been removed since
                // the drag began. Positions are resolved with 0 as the second argument, matching
                // how the organs are drawn.
                var s = Template.Sensors[_selectedSensorIndex];
                if (s.AttachedJointIndex < Template.Joints.Count)
                {
                    var jPos = ToNumerics(Template.Joints[s.AttachedJointIndex].RelativePosition);
                    var socket = AppendageTransform.ResolveSocketWorld(jPos, 0f, ToNumerics(s.LocalSocketOffset));

                    switch (_activeGizmo)
                    {
                        // The stalk becomes the vector from socket to pointer, with its length
                        // floored at 2. Example: socket at the origin and pointer at (30,40) give
                        // a stalk of 50 at 0.927 rad.
                        case GizmoHandleType.SensorTip:
                            {
                                var tip = canvasPos - socket;
                                s.StalkLength = Math.Max(2.0, (double)tip.Length());
                                s.BaseAngle = Math.Atan2(tip.Y, tip.X);
                                break;
                            }
                        // Range is the pointer's distance from the eyeball center (the stalk tip),
                        // clamped to 30..450 canvas units.
                        case GizmoHandleType.EyeRangeTip:
                            {
                                var eyeballCenter = AppendageTransform.ResolveTipWorld(jPos, 0f, ToNumerics(s.LocalSocketOffset), (float)s.BaseAngle, (float)s.StalkLength);
                                s.Range = Math.Clamp((double)Vector2.Distance(canvasPos, eyeballCenter), 30.0, 450.0);
                                break;
                            }
                        // FOV is twice the absolute normalized angle between the stalk direction
                        // and the pointer, as seen from the eyeball, converted to degrees and
                        // clamped to 20..180. Example: a pointer 45° off the stalk gives 90°, so
                        // the left and right handles behave the same.
                        case GizmoHandleType.EyeFovLeft:
                        case GizmoHandleType.EyeFovRight:
                            {
                                var eyeballCenter = AppendageTransform.ResolveTipWorld(jPos, 0f, ToNumerics(s.LocalSocketOffset), (float)s.BaseAngle, (float)s.StalkLength);
                                var tip = canvasPos - eyeballCenter;
                                double mouseAngle = Math.Atan2(tip.Y, tip.X);
                                double relDiff = Math.Abs(AppendageTransform.NormalizeAngle(mouseAngle - s.BaseAngle));
                                s.FOV = Math.Clamp(relDiff * 2.0 * (180.0 / Math.PI), 20.0, 180.0);
                                break;
                            }
                    }
                }
            }

            // Only the Move tool drags joints, and only while no gizmo is active. The joint jumps
            // to the pointer rather than keeping the grab offset. Attached bones, muscles and
            // sensors follow because they store the joint's index.
            if (IsPointerDown() && _draggedJointIndex != -1 && CurrentTool == EditorTool.Move && _activeGizmo == GizmoHandleType.None)
            {
                Template.Joints[_draggedJointIndex].RelativePosition = new Evolution.Physics2D.Vector2D(canvasPos.X, canvasPos.Y);
            }

            // Any accepted release ends both kinds of drag.
            if (IsPointerReleased())
            {
                _draggedJointIndex = -1;
                _activeGizmo = GizmoHandleType.None;
            }

            // A right-click or secondary press drops the pending link, both selections and any
            // gizmo drag. A joint drag continues until release.
            if (Raylib.IsMouseButtonPressed(MouseButton.Right) || InputState.IsSecondaryPressed)
            {
                _linkStartJointIndex = -1;
                _selectedJointIndex = -1;
                _selectedSensorIndex = -1;
                _activeGizmo = GizmoHandleType.None;
            }
        }
    }

    /// <summary>
    /// Draws back to front, so the bars cover the canvas and the modals cover the bars. The bars,
    /// cards and modals are immediate-mode: their buttons are hit-tested as they are drawn, so most
    /// UI actions happen here rather than in HandleInput.
    /// </summary>
    public void Render(SimulationConfig config)
    {
        int screenW = Raylib.GetScreenWidth();
        int screenH = Raylib.GetScreenHeight();

        Raylib.ClearBackground(BgColor);
        _canvasCenter = new Vector2(screenW / 2f, screenH / 2f + 20f);

        DrawCanvasGrid(screenW, screenH);
        DrawCreatureBody();
        DrawToolbar();
        DrawTopBar(screenW, screenH);
        DrawBottomEvolvePanel(screenW, screenH);

        if (_feedbackTimer > 0)
        {
            DrawToastNotification(screenW, _feedbackMessage);
        }

        if (IsSavedListOpen)
        {
            DrawSavedListModal(screenW, screenH);
        }

        if (IsNativeProportionsModalOpen)
        {
            DrawNativeProportionsModal(screenW, screenH);
        }

        if (AudioModal.IsVisible)
        {
            AudioModal.Render(config);
        }
    }

    /// <summary>
    /// Grid lines are drawn every 40 px × zoom. They start at (center plus pan) modulo the spacing,
    /// so one line always passes through the canvas origin. Example: spacing 40 and center-plus-pan
    /// X of 530 give an offset of 10, with lines at 10, 50, 90 and so on. Lines stay between y 80
    /// and the bottom band.
    /// </summary>
    private void DrawCanvasGrid(int screenW, int screenH)
    {
        float gridSpacing = 40f * _canvasZoom;
        var offset = new Vector2(
            (_canvasCenter.X + _panOffset.X) % gridSpacing,
            (_canvasCenter.Y + _panOffset.Y) % gridSpacing
        );

        for (float x = offset.X; x < screenW; x += gridSpacing)
        {
            Raylib.DrawLine((int)x, 80, (int)x, screenH - 100, GridColor);
        }

        for (float y = offset.Y; y < screenH - 100; y += gridSpacing)
        {
            Raylib.DrawLine(0, (int)y, screenW, (int)y, GridColor);
        }

        // The darker axes cross at the canvas origin, the reference point that joint positions and
        // the cilia fallback angle are measured from.
        var centerPoint = CanvasToScreen(Vector2.Zero);
        Raylib.DrawLine((int)centerPoint.X, 80, (int)centerPoint.X, screenH - 100, CenterAxisColor);
        Raylib.DrawLine(0, (int)centerPoint.Y, screenW, (int)centerPoint.Y, CenterAxisColor);
    }

    /// <summary>
    /// Draws bones, muscles, the pending link line, joints with their mouths, and then sensor
    /// organs, so joints sit above their connections. Each joint index is range-checked first, and
    /// a part pointing past the joint list is skipped instead of throwing.
    /// </summary>
    private void DrawCreatureBody()
    {
        for (int i = 0; i < Template.Bones.Count; i++)
        {
            var b = Template.Bones[i];
            if (b.JointAIndex < Template.Joints.Count && b.JointBIndex < Template.Joints.Count)
            {
                var pA = CanvasToScreen(ToNumerics(Template.Joints[b.JointAIndex].RelativePosition));
                var pB = CanvasToScreen(ToNumerics(Template.Joints[b.JointBIndex].RelativePosition));
                float thickness = (float)(b.Width * 16.0 * _canvasZoom);
                Raylib.DrawLineEx(pA, pB, thickness, BoneColor);
            }
        }

        for (int mIdx = 0; mIdx < Template.Muscles.Count; mIdx++)
        {
            var m = Template.Muscles[mIdx];
            if (m.JointAIndex < Template.Joints.Count && m.JointBIndex < Template.Joints.Count)
            {
                var pA = CanvasToScreen(ToNumerics(Template.Joints[m.JointAIndex].RelativePosition));
                var pB = CanvasToScreen(ToNumerics(Template.Joints[m.JointBIndex].RelativePosition));
                
                var dir = pB - pA;
                float len = dir.Length();
                // Coincident joints would make the unit vector divide by zero, so those muscles
                // are skipped.
                if (len < 0.001f) continue;
                var unit = dir / len;
                var normal = new Vector2(-unit.Y, unit.X);
                
                // A muscle is drawn as a zigzag with one base segment per 14 px × zoom (at least
                // 3), doubled so the sides alternate evenly. Example: 140 px at zoom 1 gives 10,
                // doubled to 20 segments.
                int segments = Math.Max(3, (int)(len / (14f * _canvasZoom)));
                segments *= 2;
                var prev = pA;
                
                for (int i = 1; i <= segments; i++)
                {
                    float t = (float)i / segments;
                    var basePoint = pA + unit * (t * len);
                    float side = (i % 2 == 1) ? 1f : -1f;
                    // Amplitude follows sin(π·t), which is zero at both ends, plus a wobble keyed
                    // to the segment and muscle index so neighboring muscles differ. The last
                    // point snaps to pB so the zigzag ends exactly on the joint.
                    float envelope = (float)Math.Sin(t * Math.PI);
                    float waveAmp = (3.2f + (float)Math.Sin(i * 1.9f + mIdx) * 0.9f) * envelope * _canvasZoom;
                    var point = i == segments ? pB : basePoint + normal * (side * waveAmp);
                    Raylib.DrawLineEx(prev, point, 3f * _canvasZoom, MuscleColor);
                    prev = point;
                }
            }
        }
        
        // Preview of the pending bone or muscle from its start joint to the pointer, colored by
        // the active tool.
        if (_linkStartJointIndex != -1 && _linkStartJointIndex < Template.Joints.Count)
        {
            var startPos = CanvasToScreen(ToNumerics(Template.Joints[_linkStartJointIndex].RelativePosition));
            var mouseP = GetPointerPos();
            var col = CurrentTool == EditorTool.Muscle ? MuscleColor : BoneColor;
            Raylib.DrawLineEx(startPos, mouseP, 2f * _canvasZoom, col);
        }

        for (int i = 0; i < Template.Joints.Count; i++)
        {
            var j = Template.Joints[i];
            var pos = CanvasToScreen(ToNumerics(j.RelativePosition));
            float baseR = 4f * _canvasZoom;
            
            // The mouth faces away from the joint's bones: each bone adds the vector from its
            // other joint to this one. Example: a joint at (0,0) with bones to (-10,0) and (0,10)
            // sums to (10,-10), so the mouth points up and right on screen.
            if (j.HasMouth)
            {
                Vector2 outward = Vector2.Zero;
                int connectedCount = 0;
                
                foreach (var eb in Template.Bones)
                {
                    if (eb.JointAIndex == i && eb.JointBIndex < Template.Joints.Count)
                    {
                        var pOther = CanvasToScreen(ToNumerics(Template.Joints[eb.JointBIndex].RelativePosition));
                        outward += (pos - pOther);
                        connectedCount++;
                    }
                    else if (eb.JointBIndex == i && eb.JointAIndex < Template.Joints.Count)
                    {
                        var pOther = CanvasToScreen(ToNumerics(Template.Joints[eb.JointAIndex].RelativePosition));
                        outward += (pos - pOther);
                        connectedCount++;
                    }
                }

                // With no bones, or with bone vectors that cancel out, the mouth faces away from
                // the canvas origin, or along +X when the joint is at the origin.
                if (connectedCount == 0 || outward.LengthSquared() < 0.01f)
                {
                    var jPos = ToNumerics(j.RelativePosition);
                    outward = jPos.LengthSquared() > 0.01f ? jPos : new Vector2(1.0f, 0f);
                }

                outward = Vector2.Normalize(outward);
                var perp = new Vector2(-outward.Y, outward.X);
                var forwardBase = pos + outward * (baseR * 0.85f);

                // The herbivore siphon is a front and a back triangle sharing the perpendicular
                // edge through siphonCenter, with a dark hinge line drawn across it.
                if (j.MouthType == MouthType.Herbivore)
                {
                    var siphonCenter = pos + outward * (baseR * 1.15f);
                    float halfWidth = baseR * 0.95f;
                    float length = baseR * EditorLimbScale;
                    var apex1 = siphonCenter - perp * halfWidth;
                    var apex2 = siphonCenter + perp * halfWidth;
                    var forwardTip = siphonCenter + outward * length;
                    var backTip = siphonCenter - outward * (length * 0.25f);
                    
                    Raylib.DrawTriangle(apex1, forwardTip, apex2, new Color(25, 175, 105, 190));
                    Raylib.DrawTriangle(apex1, apex2, backTip, new Color(15, 120, 70, 160));
                    Raylib.DrawTriangleLines(apex1, forwardTip, apex2, new Color(50, 230, 140, 220));
                    Raylib.DrawTriangleLines(apex1, apex2, backTip, new Color(40, 190, 110, 180));
                    
                    var hingeL = siphonCenter - perp * (halfWidth * 0.55f);
                    var hingeR = siphonCenter + perp * (halfWidth * 0.55f);
                    Raylib.DrawLineEx(hingeL, hingeR, Math.Max(1.2f, 1.8f * _canvasZoom), new Color(6, 42, 22, 230));
                }
                else
                {
                    // openScale swings between 0.88 and 1.0, so the carnivore jaws pulse with a
                    // period of 2π/3.5 ≈ 1.8 s of animation time. Both jaws mirror each other
                    // across the outward axis through the perp vector.
                    float pulse = MathF.Sin(_editorAnimationTime * 3.5f);
                    float openScale = 0.94f + 0.06f * pulse;
                    float jawLen = baseR * 1.6f * openScale;
                    float jawWidth = baseR * 1.15f;

                    var hingePoint = forwardBase - perp * (baseR * 0.25f);
                    var upperCenter = forwardBase;
                    Raylib.DrawLineEx(hingePoint, upperCenter + perp * (baseR * 0.25f), 1.6f * _canvasZoom, new Color(90, 10, 20, 220));

                    // Upper Jaw
                    var uInner = upperCenter - perp * (jawWidth * EditorLimbScale);
                    var uBend = uInner - perp * (jawWidth * 0.25f) + outward * (jawLen * EditorLimbScale);
                    var uTip = upperCenter + outward * jawLen - perp * (jawWidth * 0.08f);
                    var uRootV = upperCenter + outward * (jawLen * 0.35f) - perp * (jawWidth * 0.1f);

                    Raylib.DrawTriangle(uInner, uBend, uTip, new Color(170, 25, 40, 235));
                    Raylib.DrawTriangle(uInner, uTip, uRootV, new Color(220, 45, 60, 245));
                    Raylib.DrawTriangleLines(uInner, uBend, uTip, new Color(95, 10, 20, 255));
                    Raylib.DrawTriangleLines(uInner, uTip, uRootV, new Color(115, 12, 24, 255));

                    // Lower Jaw
                    var lOuter = upperCenter + perp * (jawWidth * EditorLimbScale);
                    var lBend = lOuter + perp * (jawWidth * 0.25f) + outward * (jawLen * EditorLimbScale);
                    var lTip = upperCenter + outward * jawLen + perp * (jawWidth * 0.08f);
                    var lRootV = upperCenter + outward * (jawLen * 0.35f) + perp * (jawWidth * 0.1f);

                    Raylib.DrawTriangle(lOuter, lTip, lBend, new Color(170, 25, 40, 235));
                    Raylib.DrawTriangle(lOuter, lRootV, lTip, new Color(220, 45, 60, 245));
                    Raylib.DrawTriangleLines(lOuter, lTip, lBend, new Color(95, 10, 20, 255));
                    Raylib.DrawTriangleLines(lOuter, lRootV, lTip, new Color(115, 12, 24, 255));
                }

                // A gold ring marks the mouth joint. Its diet label appears only with the Mouth
                // tool active or when the joint is selected, to keep the canvas uncluttered.
                Raylib.DrawCircleLines((int)pos.X, (int)pos.Y, baseR + 2.5f * _canvasZoom, UITheme.AccentGold);
                if (CurrentTool == EditorTool.Mouth || i == _selectedJointIndex)
                {
                    string lbl = j.MouthType == MouthType.Carnivore ? Localization.Loc.T("MANDIBULA CARNIVORA", "CARNIVORE JAW") : Localization.Loc.T("SIFAO HERBIVORO", "HERBIVORE SIPHON");
                    var txtColor = j.MouthType == MouthType.Carnivore ? UITheme.AccentCrimson : UITheme.AccentGreen;
                    UITheme.DrawText(lbl, (int)pos.X - 42, (int)(pos.Y - (baseR + 14f * _canvasZoom)), (int)Math.Max(9f, 10f * _canvasZoom), txtColor);
                }
            }

            // The halo is drawn before the joint disc, so only its outer rim shows as a ring.
            if (i == _selectedJointIndex || i == _linkStartJointIndex)
            {
                Raylib.DrawCircleV(pos, baseR + 2.5f * _canvasZoom, SelectedGlow);
            }

            Raylib.DrawCircleV(pos, baseR, JointColor);
            Raylib.DrawCircleLines((int)pos.X, (int)pos.Y, baseR, JointOutline);
        }

        // Draw comic sensorial organs
        for (int i = 0; i < Template.Sensors.Count; i++)
        {
            // Each organ starts at its socket (joint plus local offset) and runs along BaseAngle.
            // Lengths are canvas units turned into pixels by dividing by EditorLimbScale and
            // multiplying by the zoom, the same mapping as CanvasToScreen, so drawn handles line
            // up with the canvas-space hit tests.
            var s = Template.Sensors[i];
            if (s.AttachedJointIndex >= Template.Joints.Count) continue;

            var jPosCanvas = ToNumerics(Template.Joints[s.AttachedJointIndex].RelativePosition);
            var stalkBaseWorld = AppendageTransform.ResolveSocketWorld(jPosCanvas, 0f, ToNumerics(s.LocalSocketOffset));
            var stalkTipWorld = AppendageTransform.ResolveTipWorld(jPosCanvas, 0f, ToNumerics(s.LocalSocketOffset), (float)s.BaseAngle, (float)s.StalkLength);
            var baseScreen = CanvasToScreen(stalkBaseWorld);
            var tipScreen = CanvasToScreen(stalkTipWorld);
            float currentAngle = (float)s.BaseAngle;
            var dir = new Vector2((float)Math.Cos(currentAngle), (float)Math.Sin(currentAngle));
            bool isSelected = i == _selectedSensorIndex;

            switch (s.Type)
            {
                case SensorOrganType.Eye:
                {
                    // Line from joint to eye stem
                    if (s.StalkLength > 2.0)
                    {
                        Raylib.DrawLineEx(baseScreen, tipScreen, 2.5f * _canvasZoom, new Color(70, 75, 85, 255));
                    }

                    // Field-of-view cone
                    float halfFov = (float)(s.FOV * 0.5 * Math.PI / 180.0);
                    // The cone spans BaseAngle ± FOV/2 out to Range. Its center, left and right
                    // end points are where GetHoveredGizmoHandle looks for the range and FOV
                    // handles. Example: FOV 100 and Range 160 at zoom 1 give a 50° half angle and
                    // a reach of 160 / 0.45 ≈ 356 px.
                    float scope = (float)(s.Range / EditorLimbScale) * _canvasZoom;
                    var dirLeft = new Vector2((float)Math.Cos(currentAngle - halfFov), (float)Math.Sin(currentAngle - halfFov));
                    var dirRight = new Vector2((float)Math.Cos(currentAngle + halfFov), (float)Math.Sin(currentAngle + halfFov));

                    var endLeft = tipScreen + dirLeft * scope;
                    var endRight = tipScreen + dirRight * scope;
                    var endCenter = tipScreen + dir * scope;

                    Raylib.DrawLineEx(tipScreen, endLeft, 1.2f * _canvasZoom, new Color(255, 200, 40, 160));
                    Raylib.DrawLineEx(tipScreen, endRight, 1.2f * _canvasZoom, new Color(255, 200, 40, 160));
                    Raylib.DrawLineEx(endLeft, endRight, 1.0f * _canvasZoom, new Color(255, 200, 40, 100));

                    // The eyeball radius is scaled like the stalk. The pupil sits toward the gaze
                    // direction, offset by 0.45 of the radius.
                    float visEyeball = (float)(s.EyeballRadius / EditorLimbScale) * _canvasZoom;
                    Raylib.DrawCircleV(tipScreen, visEyeball, Color.White);
                    Raylib.DrawCircleLines((int)tipScreen.X, (int)tipScreen.Y, visEyeball, JointOutline);
                    Raylib.DrawCircleV(tipScreen + dir * (visEyeball * EditorLimbScale), visEyeball * EditorLimbScale, new Color(20, 25, 35, 255));

                    // Handle dots appear only on the selected eye; the cyan one at the cone center
                    // is the range handle.
                    if (isSelected)
                    {
                        Raylib.DrawCircleLines((int)tipScreen.X, (int)tipScreen.Y, visEyeball + 3 * _canvasZoom, UITheme.AccentGold);
                        Raylib.DrawCircleV(tipScreen, 4 * _canvasZoom, UITheme.AccentGold);
                        Raylib.DrawCircleV(endCenter, 5 * _canvasZoom, UITheme.AccentCyan);
                        Raylib.DrawCircleV(endLeft, 4.5f * _canvasZoom, UITheme.AccentGold);
                        Raylib.DrawCircleV(endRight, 4.5f * _canvasZoom, UITheme.AccentGold);
                        UITheme.DrawText(Localization.Loc.T($"FOV: {s.FOV:F0}° | Alcance: {s.Range:F0}px | Haste: {s.StalkLength:F0}px", $"FOV: {s.FOV:F0}° | Range: {s.Range:F0}px | Stalk: {s.StalkLength:F0}px"), (int)tipScreen.X - 60, (int)tipScreen.Y - (int)(visEyeball + 16 * _canvasZoom), 11, TextDark);
                    }
                    break;
                }

                case SensorOrganType.Antenna:
                {
                    var currentPoint = baseScreen;
                    // Drawn as at least two straight segments along BaseAngle from the socket,
                    // even when SegmentCount is lower. The nodes split the total stalk length
                    // evenly.
                    int segs = Math.Max(2, s.SegmentCount);
                    float segLen = (float)(s.StalkLength / (segs * EditorLimbScale)) * _canvasZoom;

                    for (int k = 1; k <= segs; k++)
                    {
                        var nextPoint = baseScreen + dir * (k * segLen);
                        Raylib.DrawLineEx(currentPoint, nextPoint, 2.4f * _canvasZoom, new Color(0, 230, 190, 240));
                        Raylib.DrawCircleV(nextPoint, 2.2f * _canvasZoom, new Color(0, 255, 220, 255));
                        currentPoint = nextPoint;
                    }

                    Raylib.DrawCircleV(currentPoint, 4 * _canvasZoom, UITheme.AccentGold);
                    if (isSelected)
                    {
                        Raylib.DrawCircleLines((int)currentPoint.X, (int)currentPoint.Y, 7 * _canvasZoom, UITheme.AccentGold);
                        UITheme.DrawText(Localization.Loc.T($"Antena: {s.StalkLength:F0}px ({segs} nós)", $"Antenna: {s.StalkLength:F0}px ({segs} nodes)"), (int)currentPoint.X - 35, (int)currentPoint.Y - 18, 11, TextDark);
                    }
                    break;
                }

                case SensorOrganType.Cilium:
                {
                    // The direction is the harmonic angle at the current animation time, so the
                    // hair sways. ResolveSensorCurrentTipCanvas makes the same call, which keeps
                    // the moving tip clickable where it is drawn.
                    float harmonicAngle = AppendageTransform.ResolveCiliaHarmonicAngle(0f, currentAngle, _editorAnimationTime, (float)s.Frequency, (float)s.Amplitude, (float)s.PhaseOffset);
                    var tDir = new Vector2(MathF.Cos(harmonicAngle), MathF.Sin(harmonicAngle));

                    var currentPoint = baseScreen;
                    int segs = Math.Max(2, s.SegmentCount);
                    float segLen = (float)(s.StalkLength / (segs * EditorLimbScale)) * _canvasZoom;

                    for (int k = 1; k <= segs; k++)
                    {
                        var nextPoint = baseScreen + tDir * (k * segLen);
                        Raylib.DrawLineEx(currentPoint, nextPoint, 2.0f * _canvasZoom, new Color(0, 200, 255, 200));
                        Raylib.DrawCircleV(nextPoint, 1.5f * _canvasZoom, new Color(100, 255, 240, 255));
                        currentPoint = nextPoint;
                    }

                    Raylib.DrawCircleV(currentPoint, 3.5f * _canvasZoom, isSelected ? UITheme.AccentGold : UITheme.AccentCyan);
                    if (isSelected)
                    {
                        Raylib.DrawCircleLines((int)currentPoint.X, (int)currentPoint.Y, 7 * _canvasZoom, UITheme.AccentGold);
                        UITheme.DrawText(Localization.Loc.T($"Pelo: {s.StalkLength:F0}px (Harmônico {s.Frequency:F1}Hz)", $"Cilium: {s.StalkLength:F0}px (Harmonic {s.Frequency:F1}Hz)"), (int)currentPoint.X - 45, (int)currentPoint.Y - 18, 11, TextDark);
                    }
                    break;
                }
            }
        }

    }

    /// <summary>
    /// A vertical stack of tool buttons, each moving panelY down by the button height plus the gap.
    /// Switching tools drops a pending bone or muscle link, so it cannot be completed by another
    /// tool. The panel stays inside the left band that HandleInput treats as UI on both platforms.
    /// </summary>
    private void DrawToolbar()
    {
        bool isAndroid = OperatingSystem.IsAndroid();
        int panelX = isAndroid ? 14 : 12;
        int panelY = isAndroid ? 104 : 88;
        int btnW = isAndroid ? 168 : 125;
        int btnH = isAndroid ? 48 : 34;
        int gap = isAndroid ? 5 : 6;

        int panelW = isAndroid ? 182 : 138;
        int panelH = isAndroid ? 590 : 465;
        Raylib.DrawRectangleRounded(
            new Rectangle(panelX - 6, panelY - 8, panelW, panelH),
            0.05f, 6, UITheme.BgPanel);
        Raylib.DrawRectangleRoundedLines(
            new Rectangle(panelX - 6, panelY - 8, panelW, panelH),
            0.05f, 6, 1.2f, UITheme.BorderSubtle);

        var moveBtnRect = new Rectangle(panelX, panelY, btnW, btnH);
        if (UIButton.Draw(moveBtnRect, Localization.Loc.T("Mover", "Move"), IconType.Move, CurrentTool == EditorTool.Move, false, tooltip: Localization.Loc.T("Mover juntas e ajustar hastes/cones de sensores", "Move joints and adjust sensor stalks/cones"), layout: ButtonLayout.IconAndText))
        {
            CurrentTool = EditorTool.Move;
            _linkStartJointIndex = -1;
        }

        panelY += btnH + gap;

        var jointBtn = new Rectangle(panelX, panelY, btnW, btnH);
        if (UIButton.Draw(jointBtn, Localization.Loc.T("Junta", "Joint"), IconType.Plus, CurrentTool == EditorTool.Joint, false, UITheme.AccentCrimson, tooltip: Localization.Loc.T("Adicionar nó anatômico", "Add anatomical joint"), layout: ButtonLayout.IconAndText))
        {
            CurrentTool = EditorTool.Joint;
            _linkStartJointIndex = -1;
        }
        panelY += btnH + gap;

        var boneBtn = new Rectangle(panelX, panelY, btnW, btnH);
        if (UIButton.Draw(boneBtn, Localization.Loc.T("Osso", "Bone"), IconType.Model, CurrentTool == EditorTool.Bone, false, UITheme.AccentCyan, tooltip: Localization.Loc.T("Ligar duas juntas com osso", "Connect two joints with a bone"), layout: ButtonLayout.IconAndText))
        {
            CurrentTool = EditorTool.Bone;
            _linkStartJointIndex = -1;
        }
        panelY += btnH + gap;

        var muscleBtn = new Rectangle(panelX, panelY, btnW, btnH);
        if (UIButton.Draw(muscleBtn, Localization.Loc.T("Músculo", "Muscle"), IconType.Dna, CurrentTool == EditorTool.Muscle, false, UITheme.AccentGold, tooltip: Localization.Loc.T("Ligar duas juntas com músculo", "Connect two joints with a muscle"), layout: ButtonLayout.IconAndText))
        {
            CurrentTool = EditorTool.Muscle;
            _linkStartJointIndex = -1;
        }
        panelY += btnH + gap;

        var mouthBtn = new Rectangle(panelX, panelY, btnW, btnH);
        if (UIButton.Draw(mouthBtn, Localization.Loc.T("Cabeça/Boca", "Head/Mouth"), IconType.Food, CurrentTool == EditorTool.Mouth, false, UITheme.AccentGreen, tooltip: Localization.Loc.T("Definir Cabeça/Boca (origem de impulsos e direção)", "Set Head/Mouth (origin of thrust and heading)"), layout: ButtonLayout.IconAndText))
        {
            CurrentTool = EditorTool.Mouth;
            _linkStartJointIndex = -1;
        }
        panelY += btnH + gap;

        var eyeBtn = new Rectangle(panelX, panelY, btnW, btnH);
        if (UIButton.Draw(eyeBtn, Localization.Loc.T("Olho", "Eye"), IconType.Eye, CurrentTool == EditorTool.Eye, false, UITheme.AccentGold, tooltip: Localization.Loc.T("Adicionar Olho em Haste (clique e puxe)", "Add Stalked Eye (click and drag)"), layout: ButtonLayout.IconAndText))
        {
            CurrentTool = EditorTool.Eye;
            _linkStartJointIndex = -1;
        }
        panelY += btnH + gap;

        var antennaBtn = new Rectangle(panelX, panelY, btnW, btnH);
        if (UIButton.Draw(antennaBtn, Localization.Loc.T("Antena", "Antenna"), IconType.Antenna, CurrentTool == EditorTool.Antenna, false, UITheme.AccentCyan, tooltip: Localization.Loc.T("Adicionar Antena Articulada (clique e puxe)", "Add Articulated Antenna (click and drag)"), layout: ButtonLayout.IconAndText))
        {
            CurrentTool = EditorTool.Antenna;
            _linkStartJointIndex = -1;
        }
        panelY += btnH + gap;

        var flowBtn = new Rectangle(panelX, panelY, btnW, btnH);
        if (UIButton.Draw(flowBtn, Localization.Loc.T("Pelo/Cílio", "Cilia/Hair"), IconType.Cilia, CurrentTool == EditorTool.FlowCilia, false, UITheme.AccentCyan, tooltip: Localization.Loc.T("Adicionar Pelo Harmônico Individual (clique e puxe)", "Add Harmonic Flow Cilia (click and drag)"), layout: ButtonLayout.IconAndText))
        {
            CurrentTool = EditorTool.FlowCilia;
            _linkStartJointIndex = -1;
        }
        panelY += btnH + gap;

        var deleteBtn = new Rectangle(panelX, panelY, btnW, btnH);
        if (UIButton.Draw(deleteBtn, Localization.Loc.T("Apagar", "Delete"), IconType.Trash, CurrentTool == EditorTool.Delete, false, UITheme.AccentCrimson, tooltip: Localization.Loc.T("Remover sensores, nós, ossos e músculos", "Remove sensors, nodes, bones and muscles"), layout: ButtonLayout.IconAndText))
        {
            CurrentTool = EditorTool.Delete;
            _linkStartJointIndex = -1;
        }
        panelY += btnH + gap + 3;

        Raylib.DrawLine(panelX, panelY, panelX + btnW, panelY, UITheme.BorderSubtle);
        panelY += 4;
        UITheme.DrawText(Localization.Loc.T("ESCALA GERAL", "OVERALL SCALE"), panelX + 16, panelY, isAndroid ? 14 : 9, UITheme.TextMuted);
        panelY += isAndroid ? 15 : 13;
        
        // Two half-width buttons share one row with a 4 px gap. Scaling compounds: -10% followed
        // by +10% leaves 0.9 × 1.1 = 0.99 of the starting size.
        int halfW = (btnW - 4) / 2;
        int scaleBtnH = isAndroid ? 34 : 26;
        
        var minusScaleBtn = new Rectangle(panelX, panelY, halfW, scaleBtnH);
        if (UIButton.Draw(minusScaleBtn, "-10%", IconType.None, false, false, UITheme.AccentCyan, tooltip: Localization.Loc.T("Reduzir escala de todos os membros (-10%)", "Reduce morphology scale (-10%)"), layout: ButtonLayout.IconAndText))
        {
            Template.ScaleMorphology(0.9);
            _feedbackMessage = Localization.Loc.T("Escala reduzida em -10%", "Scale reduced by -10%");
            _feedbackTimer = 1.5f;
        }
        
        var plusScaleBtn = new Rectangle(panelX + halfW + 4, panelY, halfW, scaleBtnH);
        if (UIButton.Draw(plusScaleBtn, "+10%", IconType.None, false, false, UITheme.AccentCyan, tooltip: Localization.Loc.T("Aumentar escala de todos os membros (+10%)", "Increase morphology scale (+10%)"), layout: ButtonLayout.IconAndText))
        {
            Template.ScaleMorphology(1.1);
            _feedbackMessage = Localization.Loc.T("Escala aumentada em +10%", "Scale increased by +10%");
            _feedbackTimer = 1.5f;
        }
    }

    private void DrawTopBar(int screenW, int screenH)
    {
        bool isAndroid = OperatingSystem.IsAndroid();
        int topBarH = isAndroid ? 104 : 78;
        int topBarFieldH = isAndroid ? 48 : 28;

        // Top bar clean white instead of gray
        Raylib.DrawRectangle(0, 0, screenW, topBarH, new Color(255, 255, 255, 245));
        Raylib.DrawLine(0, topBarH, screenW, topBarH, new Color(210, 215, 225, 255));

        // Name field (clean white / bright blue hover highlight)
        int nameInputW = Math.Min(220, Math.Max(130, screenW / 8));
        // The name field width is screenW / 8 clamped to 130..220; a 1280 px window gives 160. The
        // button cluster starts 24 px to its right.
        Rectangle nameRect = new Rectangle(12, 10, nameInputW, topBarFieldH);
        var mouseP = GetPointerPos();
        if (Raylib.CheckCollisionPointRec(mouseP, nameRect) && IsPointerClick())
        {
            // When the platform provides a text-input dialog, the new name arrives in the
            // callback, and a blank answer keeps the old name. Without one, inline editing is
            // enabled and HandleInput collects the keys.
            if (PlatformInput.RequestTextInput != null)
            {
                PlatformInput.RequestTextInput(Localization.Loc.T("Nome da Criatura", "Creature Name"), Template.Name, (string newName) =>
                {
                    if (!string.IsNullOrWhiteSpace(newName))
                    {
                        Template.Name = newName;
                        _feedbackMessage = Localization.Loc.T("Nome alterado para '" + newName + "'", "Name changed to '" + newName + "'");
                        _feedbackTimer = 2f;
                    }
                    _isEditingName = false;
                });
            }
            else
            {
                _isEditingName = true;
            }
        }
        
        Raylib.DrawRectangleRec(nameRect, _isEditingName ? new Color(240, 248, 255, 255) : new Color(245, 245, 248, 255));
        Raylib.DrawRectangleLinesEx(nameRect, 1.2f, _isEditingName ? UITheme.AccentCyan : new Color(200, 205, 215, 255));
        UITheme.DrawText(Template.Name + (_isEditingName ? "_" : ""), 18, isAndroid ? 20 : 18, isAndroid ? 19 : 14, TextDark);

        // Biochemical palettes slider
        int pX = 12;
        int cellSize = isAndroid ? 34 : 24;
        int cellH = isAndroid ? 34 : 22;
        int paletteY = isAndroid ? 62 : 46;
        // Swatches are laid out left to right every cellSize + 4 px. A click stores that swatch's
        // hex on the template.
        for (int i = 0; i < BioluminescentPalettes.Length; i++)
        {
            var pal = BioluminescentPalettes[i];
            bool selected = Template.CustomColorHex == pal.Hex;
            Rectangle pR = new Rectangle(pX, paletteY, cellSize, cellH);
            if (Raylib.CheckCollisionPointRec(mouseP, pR) && IsPointerClick())
            {
                Template.CustomColorHex = pal.Hex;
            }
            Raylib.DrawRectangleRec(pR, pal.Val);
            Raylib.DrawRectangleLinesEx(pR, selected ? 2.5f : 1f, selected ? TextDark : new Color(180, 185, 195, 255));
            pX += cellSize + 4;
        }

        // BUTTON CLUSTER START
        int btnStart = nameInputW + 24;

        int saveBtnW = isAndroid ? 128 : 82;
        if (UIButton.Draw(new Rectangle(btnStart, 10, saveBtnW, topBarFieldH), Localization.Loc.T("Salvar", "Save"), IconType.Save, false, false, new Color(35, 145, 100, 255), Localization.Loc.T("Salvar criatura no catálogo", "Save creature to catalog"), layout: ButtonLayout.IconAndText))
        {
            // Saving is refused until Template.IsValid() passes, with a toast that lists the
            // requirements.
            if (!Template.IsValid())
            {
                _feedbackMessage = Localization.Loc.T("Modelo anatômico incompleto! Adicione pelo menos 2 juntas, 1 osso e uma boca em junta estrutural.", "Incomplete anatomy! Add at least 2 joints, 1 bone, and a mouth on a structural joint.");
                _feedbackTimer = 3.5f;
            }
            else
            {
                Repository.Save(Template);
                _feedbackMessage = Localization.Loc.T("'" + Template.Name + "' salva no catálogo com sucesso!", "'" + Template.Name + "' saved to catalog successfully!");
                _feedbackTimer = 3.0f;
            }
        }

        int savedListBtnX = btnStart + (saveBtnW + 6);
        
        // The button label shows the catalog size from the repository. Opening the catalog also
        // arms the four grace frames.
        var allTemplates = Repository.GetAll();
        string catalogLabel = $"{Localization.Loc.T("Criaturas", "Creatures")} ({allTemplates.Count})";
        int catalogBtnW = isAndroid ? 186 : 135;
        if (UIButton.Draw(new Rectangle(savedListBtnX, 10, catalogBtnW, topBarFieldH), catalogLabel, IconType.List, false, false, UITheme.AccentCyan, Localization.Loc.T("Abrir catálogo de criaturas salvas", "Open saved creature catalog"), layout: ButtonLayout.IconAndText))
        {
            IsSavedListOpen = true;
            _savedListJustOpenedFrames = 4;
        }

        int resetBtnX = savedListBtnX + (catalogBtnW + 8);
        int resetBtnW = isAndroid ? 116 : 78;
        if (UIButton.Draw(new Rectangle(resetBtnX, 10, resetBtnW, topBarFieldH), Localization.Loc.T("Limpar", "Clear"), IconType.Trash, false, false, UITheme.AccentCrimson, Localization.Loc.T("Limpar o modelo anatômico atual", "Clear current anatomical model"), layout: ButtonLayout.IconAndText))
        {
            // Clear empties the template in place, so the joint and sensor indices are reset with
            // it.
            Template.Clear();
            _selectedJointIndex = -1;
            _linkStartJointIndex = -1;
            _selectedSensorIndex = -1;
        }

        int langBtnW = isAndroid ? 86 : 68;
        int langBtnH = isAndroid ? 48 : 28;
        int langBtnX = screenW - langBtnW - 12;
        int langBtnY = 10;
        Rectangle langBtnRect = new Rectangle(langBtnX, langBtnY, langBtnW, langBtnH);
        var mousePosLang = GetPointerPos();
        bool isLangHovered = Raylib.CheckCollisionPointRec(mousePosLang, langBtnRect);
        // Clicking toggles the language. The PT / EN label is centered by measuring its three
        // parts plus 8 px of spacing, 4 on each side of the slash, and the active language is
        // drawn bold in the accent color.
        if (isLangHovered && IsPointerClick())
        {
            Evolution.Localization.Loc.ToggleLanguage();
            _feedbackMessage = Evolution.Localization.Loc.IsEnglish ? "Language: English" : "Idioma: Português";
            _feedbackTimer = 2f;
        }
        Raylib.DrawRectangleRec(langBtnRect, isLangHovered ? new Color(235, 244, 255, 255) : new Color(245, 247, 250, 255));
        Raylib.DrawRectangleLinesEx(langBtnRect, 1.4f, isLangHovered ? UITheme.AccentCyan : new Color(190, 205, 220, 255));
        
        int langFontSize = isAndroid ? 18 : 13;
        int langTextY = (int)(langBtnRect.Y + (langBtnRect.Height - langFontSize) / 2f);
        int ptWidth = UITheme.MeasureText("PT", langFontSize);
        int slashWidth = UITheme.MeasureText("/", langFontSize);
        int enWidth = UITheme.MeasureText("EN", langFontSize);
        int totalWidth = ptWidth + slashWidth + enWidth + 8;
        int langX = (int)(langBtnRect.X + (langBtnRect.Width - totalWidth) / 2f);
        
        Color accent = new Color(20, 130, 210, 255);
        Color muted = new Color(140, 150, 165, 255);
        
        if (Evolution.Localization.Loc.IsPortuguese)
        {
            UITheme.DrawTextBold("PT", langX, langTextY, langFontSize, accent);
            UITheme.DrawText("/", langX + ptWidth + 4, langTextY, langFontSize, new Color(180, 185, 195, 255));
            UITheme.DrawText("EN", langX + ptWidth + slashWidth + 8, langTextY, langFontSize, muted);
        }
        else
        {
            UITheme.DrawText("PT", langX, langTextY, langFontSize, muted);
            UITheme.DrawText("/", langX + ptWidth + 4, langTextY, langFontSize, new Color(180, 185, 195, 255));
            UITheme.DrawTextBold("EN", langX + ptWidth + slashWidth + 8, langTextY, langFontSize, accent);
        }

        // Som & Música, beside the language toggle
        int audioBtnX = langBtnX - langBtnH - 8;
        // A square icon button, langBtnH on each side, placed 8 px left of the language toggle.
        if (UIButton.Draw(new Rectangle(audioBtnX, langBtnY, langBtnH, langBtnH), "", IconType.Sound, AudioModal.IsVisible, false, UITheme.AccentGold, Localization.Loc.T("Som & Música", "Audio & Music"), layout: ButtonLayout.IconOnly))
        {
            AudioModal.IsVisible = true;
        }

        // Right of the top bar: persistence mode toggle
        int persistWButton = isAndroid ? 280 : 210;
        // The persistence toggle sits left of the audio button. Each click flips AddToNativePool
        // and saves the template at once, so the flag is stored in the catalog copy.
        int persistX = audioBtnX - persistWButton - 8;
        Rectangle persistRect = new Rectangle(persistX, 10, persistWButton, topBarFieldH);
        if (Raylib.CheckCollisionPointRec(mousePosLang, persistRect) && IsPointerClick())
        {
            Template.AddToNativePool = !Template.AddToNativePool;
            Repository.Save(Template);
        }
        Raylib.DrawRectangleRec(persistRect, Template.AddToNativePool ? new Color(220, 245, 230, 255) : new Color(245, 245, 248, 255));
        Raylib.DrawRectangleLinesEx(persistRect, 1.2f, Template.AddToNativePool ? new Color(40, 180, 100, 255) : new Color(200, 205, 215, 255));
        
        if (Template.AddToNativePool)
        {
            Evolution.Rendering.IconSystem.DrawIcon(Evolution.Rendering.IconType.Check, new System.Numerics.Vector2(persistX + 16, 10 + topBarFieldH / 2), 13f, new Color(20, 120, 60, 255), 2.0f);
        }
        UITheme.DrawText(
            Template.AddToNativePool ? Localization.Loc.T("Spawna na Simulação", "Spawns in Simulation") : Localization.Loc.T("Só Criatura do Jogador", "Player Only"),
            persistX + 28, isAndroid ? 20 : 18, isAndroid ? 17 : 11,
            Template.AddToNativePool ? new Color(20, 120, 60, 255) : TextDark);

        int presetBtnX = nameInputW + 24;
        int presetBtnH = isAndroid ? 36 : 22;
        int presetY = isAndroid ? 62 : 46;
        string[] presetNames = Evolution.Localization.Loc.IsEnglish ? new[] { "Fish", "Snake", "Manta", "Jellyfish", "Eel", "Trilobite", "Cephalopod" } : new[] { "Peixe", "Serpente", "Manta", "Medusa", "Enguia", "Trilobita", "Cefalópode" };
        for (int i = 0; i < presetNames.Length; i++)
        {
            // Each preset button takes the remaining width divided by the buttons still to place,
            // clamped to 52..70 px (up to 104 on Android). Example: persistX 900 and a start of
            // 184 give (900 - 184 - 20) / 7 = 99, so 70 px. Placement stops once a button would
            // reach the persistence toggle.
            int btnW = Math.Min(isAndroid ? 104 : 70, Math.Max(52, (persistX - presetBtnX - 20) / (presetNames.Length - i)));
            if (presetBtnX + btnW > persistX - 10) break;
            
            if (DrawTextButton(presetNames[i], presetBtnX, presetY, btnW, presetBtnH))
            {
                switch(i)
                {
                    // Each preset goes through LoadTemplate, so the catalog reload and the index
                    // reset happen exactly as when loading a catalog entry.
                    case 0: LoadTemplate(CreatureTemplate.CreateFish()); break;
                    case 1: LoadTemplate(CreatureTemplate.CreateSnake()); break;
                    case 2: LoadTemplate(CreatureTemplate.CreateManta()); break;
                    case 3: LoadTemplate(CreatureTemplate.CreateJellyfish()); break;
                    case 4: LoadTemplate(CreatureTemplate.CreateEel()); break;
                    case 5: LoadTemplate(CreatureTemplate.CreateTrilobite()); break;
                    case 6: LoadTemplate(CreatureTemplate.CreateCephalopod()); break;
                }
            }
            presetBtnX += btnW + 5;
        }
    }

    /// <summary>
    /// Bottom band with the player and native counts, the species mix controls, the anatomy
    /// counters and the Evolve button. Every control is hit-tested while it is drawn.
    /// </summary>
    private void DrawBottomEvolvePanel(int screenW, int screenH)
    {
        bool isAndroid = OperatingSystem.IsAndroid();
        int bottomBarH = isAndroid ? 118 : 96;
        int panelY = screenH - bottomBarH;
        Raylib.DrawRectangle(0, panelY, screenW, bottomBarH, new Color(255, 255, 255, 245));
        Raylib.DrawLine(0, panelY, screenW, panelY, new Color(210, 215, 225, 255));

        int startX = 15;
        int playerFontSize = isAndroid ? 18 : 12;
        int labelFontSize = isAndroid ? 20 : 14;
        int playerRowH = isAndroid ? 28 : 18;
        int labelRowH = isAndroid ? 30 : 20;

        UITheme.DrawText($"{Localization.Loc.T("Jogador", "Player")}: {PlayerSpawnCount} {Localization.Loc.T("seres", "orgs")}", startX + 6, panelY + 8, playerFontSize, new Color(200, 80, 20, 255));
        // Player steps keep the count within 1..120. The presets set exact values and highlight
        // the one that matches.
        if (DrawTextButton("-5", startX + (isAndroid ? 120 : 112), panelY + 6, 24, playerRowH)) PlayerSpawnCount = Math.Max(1, PlayerSpawnCount - 5);
        if (DrawTextButton("+5", startX + (isAndroid ? 148 : 136), panelY + 6, 24, playerRowH)) PlayerSpawnCount = Math.Min(120, PlayerSpawnCount + 5);

        int cursorX = startX + (isAndroid ? 180 : 164);
        int[] playerPresets = { 10, 20, 30, 50, 80 };
        for (int i = 0; i < playerPresets.Length; i++)
        {
            bool selected = PlayerSpawnCount == playerPresets[i];
            if (DrawTextButton(playerPresets[i].ToString(), cursorX, panelY + 6, isAndroid ? 30 : 27, labelRowH, selected ? new Color(220, 140, 30, 255) : ButtonNormal, selected ? TextLight : TextDark))
            {
                PlayerSpawnCount = playerPresets[i];
            }
            cursorX += isAndroid ? 34 : 30;
        }

        UITheme.DrawTextBold($"{Localization.Loc.T("Nativos", "Natives")}: {NativeSpawnCount} {Localization.Loc.T("seres", "orgs")}", startX + 6, panelY + (isAndroid ? 38 : 34), labelFontSize, new Color(20, 110, 160, 255));
        // Native steps keep the count within 0..180. A count of 0 means player-only mode.
        if (DrawTextButton("-5", startX + (isAndroid ? 126 : 120), panelY + (isAndroid ? 36 : 32), 24, labelRowH)) NativeSpawnCount = Math.Max(0, NativeSpawnCount - 5);
        if (DrawTextButton("+5", startX + (isAndroid ? 154 : 144), panelY + (isAndroid ? 36 : 32), 24, labelRowH)) NativeSpawnCount = Math.Min(180, NativeSpawnCount + 5);

        cursorX = startX + (isAndroid ? 186 : 172);
        int[] nativePresets = { 0, 25, 50, 80, 100 };
        for (int i = 0; i < nativePresets.Length; i++)
        {
            bool selected = NativeSpawnCount == nativePresets[i];
            if (DrawTextButton(nativePresets[i].ToString(), cursorX, panelY + (isAndroid ? 36 : 32), isAndroid ? 30 : 27, labelRowH, selected ? ButtonActive : ButtonNormal, selected ? TextLight : TextDark))
            {
                NativeSpawnCount = nativePresets[i];
            }
            cursorX += isAndroid ? 34 : 30;
        }

        UITheme.DrawTextBold($"{Localization.Loc.T("Total no Mar", "Total at Sea")}: {TotalSpawnCount} {Localization.Loc.T("seres", "orgs")}", startX + 6, panelY + (isAndroid ? 70 : 64), labelFontSize, TextDark);

        string speciesModeText = NativeSpawnCount == 0 ? Localization.Loc.T("Modo: Só Jogador", "Mode: Player Only") : Localization.Loc.T("Modo: Misto", "Mode: Mixed");
        var speciesModeColor = NativeSpawnCount == 0 ? new Color(220, 110, 30, 255) : new Color(40, 140, 200, 255);
        int modeBtnW = isAndroid ? 85 : 72;
        int modeBtnH = isAndroid ? 26 : 22;
        // The mode button flips between no natives and a default of 50. Any count above zero is
        // shown as mixed.
        if (DrawTextButton(speciesModeText, startX + (isAndroid ? 186 : 172), panelY + (isAndroid ? 66 : 60), modeBtnW, modeBtnH, speciesModeColor, TextLight))
        {
            if (NativeSpawnCount > 0)
            {
                NativeSpawnCount = 0;
            }
            else
            {
                NativeSpawnCount = 50;
            }
        }
        string worldSizeText = SelectedWorldSize == SimulationConfig.WorldSizePreset.Large ? Localization.Loc.T("Mapa: Grande", "Map: Large") : Localization.Loc.T("Mapa: Pequeno", "Map: Small");
        var worldSizeColor = SelectedWorldSize == SimulationConfig.WorldSizePreset.Large ? new Color(40, 120, 180, 255) : new Color(160, 100, 40, 255);
        int worldSizeBtnW = isAndroid ? 104 : 92;
        if (DrawTextButton(worldSizeText, startX + (isAndroid ? 186 : 172) + modeBtnW + 6, panelY + (isAndroid ? 66 : 60), worldSizeBtnW, modeBtnH, worldSizeColor, TextLight))
        {
            SelectedWorldSize = SelectedWorldSize == SimulationConfig.WorldSizePreset.Small ? SimulationConfig.WorldSizePreset.Large : SimulationConfig.WorldSizePreset.Small;
        }

        int evolvePanelW = isAndroid ? 150 : 120;
        int evolvePanelH = isAndroid ? 114 : 92;
        int evolvePanelX = screenW - evolvePanelW - (isAndroid ? 195 : 145);
        int evolvePanelY = panelY;

        int spawnControlsX = startX + (isAndroid ? 390 : 348);
        int availableMidControlsW = evolvePanelX - spawnControlsX - 18;

        // Species controls are drawn only when more than 150 px remain between them and the
        // counter box. On narrow screens they are hidden entirely, but the counts keep their
        // values.
        if (availableMidControlsW > 150)
        {
            Raylib.DrawLine(spawnControlsX - 12, panelY + 8, spawnControlsX - 12, panelY + bottomBarH - 8, new Color(215, 220, 230, 255));
            UITheme.DrawTextBold(Localization.Loc.T("Espécies Nativas:", "Native Species:"), spawnControlsX, panelY + 8, labelFontSize, new Color(20, 100, 150, 255));
            UITheme.DrawTextBold($"{DistinctNativeSpeciesCount} {Localization.Loc.T("de 15", "of 15")}", spawnControlsX + (isAndroid ? 150 : 130), panelY + 8, labelFontSize, TextDark);
            // The steppers keep the species count within 1..15 and then rebuild the active flags
            // by list order, overriding checkbox choices made in the modal.
            if (DrawTextButton("-", spawnControlsX + (isAndroid ? 220 : 195), panelY + 6, isAndroid ? 30 : 24, labelRowH)) { DistinctNativeSpeciesCount = Math.Max(1, DistinctNativeSpeciesCount - 1); SyncActiveSpeciesCount(); }
            if (DrawTextButton("+", spawnControlsX + (isAndroid ? 254 : 224), panelY + 6, isAndroid ? 30 : 24, labelRowH)) { DistinctNativeSpeciesCount = Math.Min(15, DistinctNativeSpeciesCount + 1); SyncActiveSpeciesCount(); }
            
            int presetCursorX = spawnControlsX + (isAndroid ? 290 : 254);
            int[] speciesPresets = { 2, 4, 6, 8, 12, 15 };
            for (int i = 0; i < speciesPresets.Length; i++)
            {
                // Preset buttons stop before they would overlap the counter box.
                if (presetCursorX + 26 > evolvePanelX - 15) break;
                bool selected = DistinctNativeSpeciesCount == speciesPresets[i];
                if (DrawTextButton(speciesPresets[i].ToString(), presetCursorX, panelY + 6, isAndroid ? 30 : 24, labelRowH, selected ? new Color(30, 130, 180, 255) : ButtonNormal, selected ? TextLight : TextDark))
                {
                    DistinctNativeSpeciesCount = speciesPresets[i];
                    SyncActiveSpeciesCount();
                }
                presetCursorX += isAndroid ? 34 : 27;
            }
            
            int quotaBtnW = Math.Min(isAndroid ? 280 : 230, availableMidControlsW - 10);
            int quotaBtnH = isAndroid ? 36 : 28;
            Rectangle quotaBtnRect = new Rectangle(spawnControlsX, panelY + (isAndroid ? 36 : 31), quotaBtnW, quotaBtnH);
            if (UIButton.Draw(quotaBtnRect, Localization.Loc.T("Proporções & Mix de Espécies", "Species Proportions & Mix"), IconType.Config, IsNativeProportionsModalOpen, false, UITheme.AccentCyan, tooltip: Localization.Loc.T("Ajustar cotas relativas, proporções e dietas das espécies nativas", "Adjust relative quotas, proportions, and diets of native species"), fontSize: UITheme.FontSizeSmall))
            {
                IsNativeProportionsModalOpen = !IsNativeProportionsModalOpen;
                if (IsNativeProportionsModalOpen) _nativeProportionsJustOpenedFrames = 4;
            }
            
            // The bar previews how the native count is shared among the active species.
            DrawProportionalBar(spawnControlsX, panelY + (isAndroid ? 76 : 63), Math.Min(availableMidControlsW, 440), isAndroid ? 24 : 18);
        }

        // 2. Center counters box
        Raylib.DrawRectangle(evolvePanelX, evolvePanelY, evolvePanelW, evolvePanelH, new Color(255, 255, 255, 245));
        Raylib.DrawRectangleLines(evolvePanelX, evolvePanelY, evolvePanelW, evolvePanelH, new Color(190, 200, 215, 255));
        UITheme.DrawTextBold($"{Localization.Loc.T("Juntas:", "Joints:")}   {Template.Joints.Count}", evolvePanelX + 8, evolvePanelY + 10, labelFontSize, TextDark);
        UITheme.DrawTextBold($"{Localization.Loc.T("Ossos:", "Bones:")}    {Template.Bones.Count}", evolvePanelX + 8, evolvePanelY + (isAndroid ? 32 : 28), labelFontSize, TextDark);
        UITheme.DrawTextBold($"{Localization.Loc.T("Músc.:", "Musc.:")}    {Template.Muscles.Count}", evolvePanelX + 8, evolvePanelY + (isAndroid ? 54 : 46), labelFontSize, TextDark);
        UITheme.DrawTextBold($"{Localization.Loc.T("Sensores:", "Sensors:")} {Template.Sensors.Count}", evolvePanelX + 8, evolvePanelY + (isAndroid ? 76 : 64), labelFontSize, TextDark);

        // 3. Evolve Execution button
        int evolveBtnW = isAndroid ? 180 : 135;
        int evolveBtnH = isAndroid ? 114 : 92;
        int evolveBtnX = screenW - evolveBtnW - 10;
        int evolveBtnY = panelY;
        Rectangle evolveBtn = new Rectangle(evolveBtnX, evolveBtnY, evolveBtnW, evolveBtnH);

        // Validity is checked every frame so the button greys out as soon as the anatomy becomes
        // incomplete. A click on an invalid creature only shows a toast.
        bool isValid = Template.IsValid();
        bool isOver = Raylib.CheckCollisionPointRec(GetPointerPos(), evolveBtn);
        bool isHot = isOver && isValid;
        if (isOver && IsPointerClick())
        {
            if (isValid)
            {
                EvolveRequested = true;
            }
            else
            {
                _feedbackMessage = Localization.Loc.T("Criatura inválida! Crie pelo menos 2 juntas, 1 osso e defina a boca na junta com osso (não em músculo solto).", "Invalid creature! Create at least 2 joints, 1 bone, and place mouth on a bone joint (not on loose muscle).");
                _feedbackTimer = 3.5f;
            }
        }

        Color btnBg = isValid ? (isHot ? new Color(30, 160, 120, 255) : EvolveButtonColor) : new Color(180, 185, 190, 255);
        Raylib.DrawRectangleRec(evolveBtn, btnBg);
        Raylib.DrawRectangleLinesEx(evolveBtn, 2f, new Color(20, 100, 80, 255));

        int iconSize = isAndroid ? 30 : 26;
        Evolution.Rendering.IconSystem.DrawIcon(Evolution.Rendering.IconType.Brain, 
            new System.Numerics.Vector2(evolveBtnX + evolveBtnW - (isAndroid ? 28 : 26), evolveBtnY + (isAndroid ? 38 : 34)), 
            iconSize, TextLight, 2.0f);
        UITheme.DrawTextBold(Localization.Loc.T("EVOLUIR", "EVOLVE"), evolveBtnX + 16, evolveBtnY + (isAndroid ? 22 : 20), isAndroid ? 24 : 22, TextLight);
        UITheme.DrawTextBold($"{Localization.Loc.T("Spawnar", "Spawn")} {TotalSpawnCount}", evolveBtnX + 16, evolveBtnY + (isAndroid ? 58 : 52), labelFontSize, TextLight);
    }

    /// <summary>
    /// Builds the quota list once; any later call returns at the first line. The 14 base species
    /// come first, with the first DistinctNativeSpeciesCount of them active. Native-pool templates
    /// whose names are not yet present follow, until the list holds 15.
    /// </summary>
    private void EnsureNativeQuotaItems()
    {
        if (_nativeQuotaItems.Count > 0) return;
        var baseSpecies = new[] 
        { 
            ("Peixe de Recife", false, new Color(0, 210, 240, 255)),
            ("Serpente Marinha", true, new Color(245, 55, 75, 255)), 
            ("Arraia Manta", false, new Color(245, 175, 45, 255)), 
            ("Medusa Abissal", true, new Color(185, 95, 245, 255)), 
            ("Enguia Pelágica", true, new Color(255, 125, 50, 255)),
            ("Trilobita Bêntico", false, new Color(50, 225, 130, 255)), 
            ("Cefalópode", true, new Color(40, 185, 255, 255)), 
            ("amebao", false, new Color(245, 225, 65, 255)),
            ("bateasa", false, new Color(245, 125, 165, 255)), 
            ("Placoderma", true, new Color(215, 75, 45, 255)), 
            ("Anomalocaris", true, new Color(205, 35, 85, 255)), 
            ("Nautilus", false, new Color(90, 200, 245, 255)),
            ("Moreia", true, new Color(245, 140, 25, 255)), 
            ("Planctoneta", false, new Color(120, 245, 150, 255)) 
        };
        for (int i = 0; i < baseSpecies.Length && _nativeQuotaItems.Count < 15; i++)
        {
            var b = baseSpecies[i];
            _nativeQuotaItems.Add(new NativeSpeciesQuotaItem
            {
                Name = b.Item1,
                IsCarnivore = b.Item2,
                IsActive = i < DistinctNativeSpeciesCount,
                Weight = 1.0,
                SpeciesColor = b.Item3
            });
        }
        
        // Add user-designed native species from the repository with direct live preview colors
        foreach (var sp in Repository.GetNativePool())
        {
            // Check if already exists in base list
            if (!_nativeQuotaItems.Exists(q => q.Name.Equals(sp.Name, StringComparison.OrdinalIgnoreCase)))
            {
                // The cap keeps the list within the 15 species the panel and modal allow.
                if (_nativeQuotaItems.Count >= 15) break;
                
                // A pool template counts as carnivore when any joint has a carnivore mouth. Pool
                // entries share one gold color in the mix bar.
                bool carniv = sp.Joints.Exists(j => j.HasMouth && j.MouthType == Evolution.Organism.MouthType.Carnivore);
                var customColor = new Color(255, 215, 0, 255);
                
                _nativeQuotaItems.Add(new NativeSpeciesQuotaItem
                {
                    Name = sp.Name,
                    IsCarnivore = carniv,
                    IsActive = _nativeQuotaItems.Count < DistinctNativeSpeciesCount,
                    Weight = 1.0,
                    SpeciesColor = customColor
                });
            }
        }
    }

    /// <summary>
    /// Switches on exactly the first DistinctNativeSpeciesCount items in list order and switches
    /// off the rest, after clamping the count to 1..15.
    /// </summary>
    private void SyncActiveSpeciesCount()
    {
        EnsureNativeQuotaItems();
        DistinctNativeSpeciesCount = Math.Clamp(DistinctNativeSpeciesCount, 1, 15);
        for (int i = 0; i < _nativeQuotaItems.Count; i++)
        {
            _nativeQuotaItems[i].IsActive = i < DistinctNativeSpeciesCount;
        }
    }

    /// <summary>
    /// Maps each of the first DistinctNativeSpeciesCount active items to its weight, floored at
    /// 0.1. Keys ignore case, so two items whose names differ only in case end up as one entry
    /// holding the later weight.
    /// </summary>
    public Dictionary<string, double> GetActiveProportions()
    {
        EnsureNativeQuotaItems();
        var dict = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
        int addedCount = 0;
        foreach (var item in _nativeQuotaItems)
        {
            if (item.IsActive && addedCount < DistinctNativeSpeciesCount)
            {
                dict[item.Name] = Math.Max(0.1, item.Weight);
                addedCount++;
            }
        }
        return dict;
    }

    private void DrawProportionalBar(int x, int y, int w, int h)
    {
        EnsureNativeQuotaItems();
        // Only the first DistinctNativeSpeciesCount active items are shown, matching what
        // GetActiveProportions returns.
        var activeItems = _nativeQuotaItems.Where(it => it.IsActive).Take(DistinctNativeSpeciesCount).ToList();
        if (activeItems.Count == 0 || NativeSpawnCount == 0)
        {
            Raylib.DrawRectangle(x, y, w, h, new Color(230, 235, 240, 255));
            Raylib.DrawRectangleLines(x, y, w, h, new Color(200, 205, 215, 255));
            UITheme.DrawText(NativeSpawnCount == 0 ? Localization.Loc.T("Nenhum nativo (Só Jogador)", "No natives (Player Only)") : Localization.Loc.T("Nenhuma espécie ativa", "No active species"), x + 8, y + 3, 10, new Color(140, 150, 160, 255));
            return;
        }

        // Each weight is floored at 0.1, so the sum is at least 0.1 and the zero guard below is a
        // fallback.
        double totalWeight = activeItems.Sum(it => Math.Max(0.1, it.Weight));
        if (totalWeight <= 0) totalWeight = 1;

        Raylib.DrawRectangle(x, y, w, h, new Color(220, 225, 235, 255));
        Raylib.DrawRectangleLines(x, y, w, h, new Color(180, 190, 205, 255));

        var mouseP = GetPointerPos();
        float curX = x;
        string hoverTooltip = null;

        for (int i = 0; i < activeItems.Count; i++)
        {
            var item = activeItems[i];
            // Segment width is the item's share of the bar. Example: weights 1, 1 and 3 on 300 px
            // give 60, 60 and 180. The last segment takes whatever remains, absorbing float
            // rounding.
            float segW = (float)(Math.Max(0.1, item.Weight) / totalWeight * w);
            if (i == activeItems.Count - 1) segW = (x + w) - curX; // Ensure exact right alignment

            var segRect = new Rectangle(curX, y, segW, h);
            bool isHover = Raylib.CheckCollisionPointRec(mouseP, segRect);
            
            Color c = isHover ? item.SpeciesColor : Raylib.ColorAlpha(item.SpeciesColor, 0.85f);
            Raylib.DrawRectangleRec(segRect, c);
            Raylib.DrawRectangleLinesEx(segRect, 1f, new Color(0, 0, 0, 40));

            if (segW > 28)
            {
                UITheme.DrawText(item.Name.Length > 4 && segW < 45 ? item.Name.Substring(0, 3) + "." : item.Name, (int)curX + 3, y + 3, 10, new Color(15, 20, 30, 230));
            }

            if (isHover)
            {
                // The tooltip estimates a head count by rounding the share of NativeSpawnCount.
                // Example: weight 3 of a total of 5 with 50 natives gives about 30.
                int count = (int)Math.Round(item.Weight / totalWeight * NativeSpawnCount);
                double pct = item.Weight / totalWeight * 100.0;
                hoverTooltip = $"{item.Name} ({(item.IsCarnivore ? Localization.Loc.T("Carnívoro", "Carnivore") : Localization.Loc.T("Herbívoro", "Herbivore"))}): ~{count} {Localization.Loc.T("seres", "orgs")} ({pct:F0}%)";
            }

            curX += segW;
        }

        if (!string.IsNullOrEmpty(hoverTooltip))
        {
            UIButton.DrawTooltip(hoverTooltip, mouseP);
        }
    }

    /// <summary>
    /// Full-screen species mix editor drawn over a dark overlay. Clicks outside the box close it
    /// once the grace frames run out, and the X and Confirm buttons close it too. The weights are
    /// edited in place, so there is nothing to apply on close.
    /// </summary>
    private void DrawNativeProportionsModal(int screenW, int screenH)
    {
        EnsureNativeQuotaItems();
        Raylib.DrawRectangleRec(new Rectangle(0, 0, screenW, screenH), new Color(10, 15, 25, 220));
        int mW = Math.Min(720, screenW - 40);
        int mH = Math.Min(600, screenH - 60);
        int mX = (screenW - mW) / 2;
        int mY = (screenH - mH) / 2;
        Rectangle modalRect = new Rectangle(mX, mY, mW, mH);
        var mouseP = GetPointerPos();

        if (_nativeProportionsJustOpenedFrames > 0)
            _nativeProportionsJustOpenedFrames--;
        else if (IsPointerClick() && !Raylib.CheckCollisionPointRec(mouseP, modalRect))
        {
            IsNativeProportionsModalOpen = false;
            return;
        }
        Raylib.DrawRectangleRec(modalRect, new Color(248, 250, 252, 255));

        Raylib.DrawRectangleLinesEx(modalRect, 2f, UITheme.AccentCyan);

        Raylib.DrawRectangle(mX, mY, mW, 64, new Color(235, 242, 250, 255));
        Raylib.DrawLine(mX, mY + 64, mX + mW, mY + 64, new Color(200, 215, 230, 255));
        Evolution.Rendering.IconSystem.DrawIcon(Evolution.Rendering.IconType.Model, new System.Numerics.Vector2(mX + 22, mY + 32), 22f, Evolution.Rendering.UITheme.AccentCyan, 2.0f);
        UITheme.DrawText(Localization.Loc.T("MIX DE ESPÉCIES NATIVAS & PROPORÇÕES", "NATIVE SPECIES MIX & PROPORTIONS"), mX + 44, mY + 16, 16, TextDark);
        UITheme.DrawText(Localization.Loc.T($"Selecione até 15 espécies distintas e configure as proporções para {NativeSpawnCount} seres nativos no mar:", $"Select up to 15 distinct species and configure proportions for {NativeSpawnCount} native organisms at sea:"), mX + 44, mY + 38, 11, new Color(100, 110, 130, 255));

        if (UIButton.Draw(new Rectangle(mX + mW - 38, mY + 14, 26, 26), "X", IconType.None, false, false, UITheme.AccentCrimson, Localization.Loc.T("Fechar configuração", "Close settings"), layout: ButtonLayout.IconAndText))
        {
            IsNativeProportionsModalOpen = false;
            return;
        }

        int cursorY = mY + 74;
        UITheme.DrawText(Localization.Loc.T("Presets Rápidos:", "Quick Presets:"), mX + 16, cursorY + 4, 11, TextDark);
        int btnX = mX + 115;
        // The presets rewrite every item's weight, active or not. Equal sets 1.0 for all, and the
        // diet presets give the favored diet 3.0 and the other 1.0.
        if (DrawTextButton(Localization.Loc.T("Proporções Iguais", "Equal Proportions"), btnX, cursorY, 135, 24, ButtonNormal, TextDark))
        {
            foreach (var item in _nativeQuotaItems) item.Weight = 1.0;
        }
        btnX += 145;
        if (DrawTextButton(Localization.Loc.T("+Herbívoros (70/30)", "+Herbivores (70/30)"), btnX, cursorY, 155, 24, ButtonNormal, TextDark, IconType.Plant))
        {
            foreach (var it in _nativeQuotaItems) it.Weight = it.IsCarnivore ? 1.0 : 3.0;
        }
        btnX += 165;
        if (DrawTextButton(Localization.Loc.T("+Carnívoros (60/40)", "+Carnivores (60/40)"), btnX, cursorY, 155, 24, ButtonNormal, TextDark, IconType.Meat))
        {
            foreach (var it in _nativeQuotaItems) it.Weight = it.IsCarnivore ? 3.0 : 1.0;
        }

        // Proportional Mix Bar inside modal
        DrawProportionalBar(mX + 16, cursorY + 32, mW - 32, 20);

        int footerH = 50;
        int listY = cursorY + 58;
        int listH = Math.Max(100, (mY + mH - 52) - listY - 8);
        var scrollClipRect = new Rectangle(mX + 16, listY, mW - 32, listH);
        
        // List scrolling is applied only while the pointer is over the list. Rows advance by 48 px
        // (42 plus a 6 px gap), so the maximum scroll is item count × 48 minus the visible height.
        if (InputState.EffectiveInputMode == InputMode.Touch)
        {
            if (InputState.IsTouchDragging && Raylib.CheckCollisionPointRec(mouseP, scrollClipRect))
            {
                float itemH = 48f;
                int totalH = _nativeQuotaItems.Count * (int)itemH;
                int maxScroll = Math.Max(0, totalH - (listH));
                _proportionsScroll = Math.Clamp(_proportionsScroll - (int)(InputState.TouchDragDelta.Y * 1.5f), 0, maxScroll);
            }
        }
        else
        {
            float wheel = Raylib.GetMouseWheelMove();
            if (wheel != 0 && Raylib.CheckCollisionPointRec(GetPointerPos(), scrollClipRect))
            {
                float itemH = 48f;
                int totalH = _nativeQuotaItems.Count * (int)itemH;
                int maxScroll = Math.Max(0, totalH - (listH));
                _proportionsScroll = Math.Clamp(_proportionsScroll - (int)(wheel * 32f), 0, maxScroll);
            }
        }

        Raylib.BeginScissorMode((int)scrollClipRect.X, (int)scrollClipRect.Y, (int)scrollClipRect.Width, (int)scrollClipRect.Height);
        
        // The percentages in the rows are shares of the same active subset and floored weights
        // that the mix bar uses.
        var allActive = _nativeQuotaItems.Where(it => it.IsActive).Take(DistinctNativeSpeciesCount).ToList();
        double totalW = allActive.Sum(it => Math.Max(0.1, it.Weight));
        if (totalW <= 0) totalW = 1;
        int itemH2 = 42;
        
        int startY = listY - _proportionsScroll;
        for (int i = 0; i < _nativeQuotaItems.Count && i < 15; i++)
        {
            var item = _nativeQuotaItems[i];
            int itemY = startY + i * (itemH2 + 6);
            // Rows wholly outside the clipped list are skipped. The scissor rectangle trims those
            // that are only partly visible.
            if (itemY + itemH2 < listY || itemY > listY + listH) continue;
            
            Rectangle itemRect = new Rectangle(scrollClipRect.X, itemY, scrollClipRect.Width - 10, itemH2);
            bool iHover = Raylib.CheckCollisionPointRec(mouseP, itemRect);
            Color rowBg = item.IsActive ? (iHover ? new Color(240, 246, 255, 255) : new Color(255, 255, 255, 255)) : new Color(242, 244, 246, 255);
            
            Raylib.DrawRectangleRec(itemRect, rowBg);
            Raylib.DrawRectangleLinesEx(itemRect, 1f, item.IsActive ? new Color(180, 210, 240, 255) : new Color(220, 225, 230, 255));

            Rectangle cbR = new Rectangle(itemRect.X + 8, itemY + 12, 18, 18);
            // A checkbox can switch an item off at any time, but on only while fewer than 15 are
            // active. The species count then follows the number of active items, clamped to 1..15.
            if (Raylib.CheckCollisionPointRec(mouseP, cbR) && IsPointerClick())
            {
                int currentActive = _nativeQuotaItems.Count(q => q.IsActive);
                if (item.IsActive || currentActive < 15)
                {
                    item.IsActive = !item.IsActive;
                    DistinctNativeSpeciesCount = Math.Clamp(_nativeQuotaItems.Count(q => q.IsActive), 1, 15);
                }
            }
            Raylib.DrawRectangleRec(cbR, item.IsActive ? UITheme.AccentCyan : new Color(220, 225, 230, 255));
            Raylib.DrawRectangleLinesEx(cbR, 1f, new Color(160, 170, 185, 255));
            if (item.IsActive)
            {
                Evolution.Rendering.IconSystem.DrawIcon(Evolution.Rendering.IconType.Check, new System.Numerics.Vector2(cbR.X + 9, cbR.Y + 9), 11f, TextLight, 2.0f);
            }
            
            Raylib.DrawCircle((int)itemRect.X + 42, itemY + 21, 6f, item.SpeciesColor);
            UITheme.DrawText(item.Name, (int)itemRect.X + 56, itemY + 13, 13, item.IsActive ? TextDark : new Color(160, 165, 175, 255));
            
            Color dietBg = item.IsCarnivore ? new Color(255, 230, 235, 255) : new Color(230, 250, 235, 255);
            Color dietFg = item.IsCarnivore ? new Color(190, 30, 50, 255) : new Color(30, 140, 60, 255);
            Raylib.DrawRectangle((int)itemRect.X + 160, itemY + 11, 92, 20, dietBg);
            Evolution.Rendering.IconSystem.DrawIcon((item.IsCarnivore ? Evolution.Rendering.IconType.Meat : Evolution.Rendering.IconType.Plant), new System.Numerics.Vector2(itemRect.X + 172, itemY + 21), 11f, dietFg, 2.0f);
            UITheme.DrawText(item.IsCarnivore ? Localization.Loc.T("Carnívora", "Carnivore") : Localization.Loc.T("Herbívora", "Herbivore"), (int)itemRect.X + 184, itemY + 15, 10, dietFg);

            if (item.IsActive)
            {
                int wx = (int)itemRect.X + 270;
                UITheme.DrawText(Localization.Loc.T("Peso:", "Weight:"), wx, itemY + 14, 11, new Color(110, 120, 135, 255));
                
                // Weight steps of 0.5 within 0.5..5.0, shown only for active rows.
                if (DrawTextButton("-", wx + 38, itemY + 11, 20, 20)) item.Weight = Math.Max(0.5, item.Weight - 0.5);
                UITheme.DrawText($"{item.Weight:F1}x", wx + 64, itemY + 14, 11, TextDark);
                if (DrawTextButton("+", wx + 94, itemY + 11, 20, 20)) item.Weight = Math.Min(5.0, item.Weight + 0.5);

                double pct = item.Weight / totalW * 100.0;
                int cnt = (int)Math.Round(item.Weight / totalW * NativeSpawnCount);
                UITheme.DrawText($"~{cnt} {Localization.Loc.T("seres", "orgs")} ({pct:F0}%)", (int)(itemRect.X + itemRect.Width - 140), itemY + 14, 11, new Color(40, 120, 160, 255));
            }
            else
            {
                UITheme.DrawText(Localization.Loc.T("(Inativa nesta simulação)", "(Inactive in this simulation)"), (int)itemRect.X + 270, itemY + 14, 11, new Color(170, 175, 185, 255));
            }
        }
        Raylib.EndScissorMode();

        // The footer counts every active item, which may be more than the subset used by the bar
        // when the species count has been lowered.
        int footerY = mY + mH - 52;
        Raylib.DrawRectangle(mX + 2, footerY, mW - 4, footerH, new Color(242, 246, 252, 255));
        Raylib.DrawLine(mX, footerY, mX + mW, footerY, new Color(215, 225, 235, 255));
        int activeCount = _nativeQuotaItems.Count(q => q.IsActive);
        UITheme.DrawText($"{Localization.Loc.T("Espécies Ativas:", "Active Species:")} {activeCount} {Localization.Loc.T("de 15 espécies", "of 15 species")}", mX + 20, footerY + 18, 12, new Color(50, 120, 160, 255));
        if (UIButton.Draw(new Rectangle(mX + mW - 130, footerY + 10, 110, 32), Localization.Loc.T("Confirmar", "Confirm"), IconType.Check, false, false, new Color(30, 150, 95, 255), Localization.Loc.T("Confirmar proporções", "Confirm proportions"), layout: ButtonLayout.IconAndText))
        {
            IsNativeProportionsModalOpen = false;
        }
    }

    /// <summary>
    /// Catalog modal drawn over a dark overlay. Outside clicks close it after the grace frames, and
    /// Escape is handled in HandleInput. Entries are split into the player's own templates and Hall
    /// of Fame templates, each drawn as a card inside a clipped, scrollable list.
    /// </summary>
    private void DrawSavedListModal(int screenW, int screenH)
    {
        Raylib.DrawRectangle(0, 0, screenW, screenH, new Color(10, 15, 25, 220));

        int modalW = Math.Min(840, screenW - 40);
        int modalH = Math.Min(640, screenH - 60);
        int mX = (screenW - modalW) / 2;
        int mY = (screenH - modalH) / 2;
        var modalRect = new Rectangle(mX, mY, modalW, modalH);
        var mouseP = GetPointerPos();

        if (_savedListJustOpenedFrames > 0)
            _savedListJustOpenedFrames--;
        else if (IsPointerClick() && !Raylib.CheckCollisionPointRec(mouseP, modalRect))
        {
            IsSavedListOpen = false;
            return;
        }
        Raylib.DrawRectangleRounded(modalRect, 0.025f, 6, new Color(248, 250, 253, 255));
        Raylib.DrawRectangleRoundedLines(modalRect, 0.025f, 6, 1.5f, new Color(180, 195, 215, 255));

        // Header
        Raylib.DrawRectangleRounded(new Rectangle(mX, mY, modalW, 64), 0.025f, 6, new Color(238, 243, 250, 255));
        Raylib.DrawLine(mX, mY + 64, mX + modalW, mY + 64, new Color(210, 220, 230, 255));
        Evolution.Rendering.IconSystem.DrawIcon(Evolution.Rendering.IconType.List, new System.Numerics.Vector2(mX + 28, mY + 26), 18f, Evolution.Rendering.UITheme.AccentCyan, 2.0f);
        UITheme.DrawText(Localization.Loc.T("CATÁLOGO DE CRIATURAS SALVAS", "SAVED CREATURE CATALOG"), mX + 46, mY + 16, 17, TextDark);
        Evolution.Rendering.IconSystem.DrawIcon(Evolution.Rendering.IconType.Sparkle, new System.Numerics.Vector2(mX + 28, mY + 44), 11f, Evolution.Rendering.UITheme.AccentGold, 2.0f);
        UITheme.DrawText(Localization.Loc.T("Organismos do catálogo e consagrados do Hall of Fame podem ser carregados e editados!", "Catalog organisms and Hall of Fame champions can be loaded and edited!"), mX + 46, mY + 38, 11, new Color(90, 105, 125, 255));

        if (UIButton.Draw(new Rectangle(mX + modalW - 255, mY + 16, 120, 32), Localization.Loc.T("Salvar Atual", "Save Current"), IconType.Save, false, false, new Color(30, 140, 95, 255), layout: ButtonLayout.IconAndText))
        {
            Repository.Save(Template);
            _feedbackMessage = Localization.Loc.T("'" + Template.Name + "' salva no catálogo com sucesso!", "'" + Template.Name + "' saved to catalog successfully!");
            _feedbackTimer = 3.0f;
        }
        if (UIButton.Draw(new Rectangle(mX + modalW - 125, mY + 16, 110, 32), Localization.Loc.T("Fechar [ESC]", "Close [ESC]"), IconType.Close, false, false, UITheme.AccentCrimson, layout: ButtonLayout.IconAndText))
        {
            IsSavedListOpen = false;
            return;
        }

        var all = Repository.GetAll();
        // A template counts as Hall of Fame when it carries the flag or its name starts with
        // "[HOF]". Each template therefore lands in exactly one section.
        var myTemplates = all.Where(t => !t.IsHallOfFame && !t.Name.StartsWith("[HOF]")).ToList();
        var hofTemplates = all.Where(t => t.IsHallOfFame || t.Name.StartsWith("[HOF]")).ToList();

        int rowH = 64;
        int gap = 8;
        int subHeaderH = 40;

        // Content height adds both sections, the 40 px sub-header and 24 px of padding. An empty,
        // expanded Hall of Fame section reserves 44 px for its notice, matching the cursor step
        // below.
        int section1Total = myTemplates.Count * (rowH + gap);
        int section2Total = IsHofSublistCollapsed ? 0 : (hofTemplates.Count == 0 ? 44 : hofTemplates.Count * (rowH + gap));
        
        int totalContentHeight = section1Total + subHeaderH + section2Total + 24;
        int listH = modalH - 90;
        int maxScroll = Math.Max(0, totalContentHeight - listH);
        // The clamp here also bounds scroll steps that HandleInput applied without an upper limit.
        _savedListScroll = Math.Clamp(_savedListScroll, 0, maxScroll);

        int clipY = mY + 74;
        int clipH = listH;
        Raylib.BeginScissorMode(mX + 10, clipY, modalW - 20, clipH);

        // cursor is the y of the next row in screen space, shifted up by the scroll. It advances
        // for hidden rows too, so the positions stay consistent.
        int cursor = clipY - _savedListScroll;

        // Section 1: My Creature Catalog
        for (int i = 0; i < myTemplates.Count; i++)
        {
            var item = myTemplates[i];
            int itemY = cursor;
            cursor += rowH + gap;
            if (itemY + rowH < clipY || itemY > clipY + clipH) continue;
            DrawCreatureCard(item, mX + 16, itemY, modalW - 32, rowH, false, all.Count);
        }

        // Section 2: Transferred from Hall of Fame
        int sub2Y = cursor;
        // The sub-header toggles the Hall of Fame section both through its button and through a
        // click anywhere else on it. The button rectangle is excluded from the second test, so one
        // click toggles only once.
        cursor += subHeaderH + 6;
        if (sub2Y + subHeaderH >= clipY && sub2Y <= clipY + clipH)
        {
            var sr = new Rectangle(mX + 16, sub2Y, modalW - 32, subHeaderH - 4);
            bool isSubHover = Raylib.CheckCollisionPointRec(mouseP, sr);
            Color subBg = isSubHover ? new Color(255, 235, 170, 255) : new Color(254, 246, 216, 255);
            Raylib.DrawRectangleRounded(sr, 0.12f, 4, subBg);
            Raylib.DrawRectangleRoundedLines(sr, 0.12f, 4, 1.2f, Evolution.Rendering.UITheme.AccentGold);
            Evolution.Rendering.IconSystem.DrawIcon(Evolution.Rendering.IconType.Sparkle, new System.Numerics.Vector2(sr.X + 22, sr.Y + 18), 15f, Evolution.Rendering.UITheme.AccentGold, 2.0f);
            UITheme.DrawText($"{Localization.Loc.T("TRANSFERIDOS DO HALL OF FAME", "TRANSFERRED FROM HALL OF FAME")} ({hofTemplates.Count})", (int)sr.X + 38, (int)sr.Y + 11, 14, new Color(130, 85, 0, 255));

            string hofBtnText = IsHofSublistCollapsed ? Localization.Loc.T("Expandir Sublista", "Expand Sublist") : Localization.Loc.T("Recolher Sublista", "Collapse Sublist");
            Evolution.Rendering.IconType hofBtnIcon = IsHofSublistCollapsed ? IconType.ChevronDown : IconType.ChevronUp;
            int hofBtnW = 150;
            Rectangle hofBtnRect = new Rectangle(sr.X + sr.Width - hofBtnW - 8, sr.Y + 4, hofBtnW, 28);
            if (UIButton.Draw(hofBtnRect, hofBtnText, hofBtnIcon, false, false, Evolution.Rendering.UITheme.AccentGold, fontSize: UITheme.FontSizeSmall, layout: ButtonLayout.IconAndText) ||
                (isSubHover && IsPointerClick() && !Raylib.CheckCollisionPointRec(mouseP, hofBtnRect)))
            {
                IsHofSublistCollapsed = !IsHofSublistCollapsed;
            }
        }

        if (!IsHofSublistCollapsed)
        {
            // The empty notice is shown only when the section is expanded and has no entries.
            if (hofTemplates.Count == 0)
            {
                int itemY = cursor;
                cursor += 44;
                if (itemY + 30 >= clipY && itemY <= clipY + clipH)
                {
                    Raylib.DrawRectangleRounded(new Rectangle(mX + 16, itemY, modalW - 32, 36), 0.1f, 4, new Color(245, 248, 252, 255));
                    UITheme.DrawText(Localization.Loc.T("Nenhum organismo transferido do Hall of Fame ainda. Na simulação, abra a Filogenia [T] ou Inspetor [I] e clique em 'Exportar Hall of Fame'.", "No organisms transferred from Hall of Fame yet. In simulation, open Phylogeny [T] or Inspector [I] and click 'Export to Hall of Fame'."), mX + 30, itemY + 11, 11, Evolution.Rendering.UITheme.TextMuted);
                }
            }
            else
            {
                for (int i = 0; i < hofTemplates.Count; i++)
                {
                    var item = hofTemplates[i];
                    int itemY = cursor;
                    cursor += rowH + gap;
                    if (itemY + rowH < clipY || itemY > clipY + clipH) continue;
                    DrawCreatureCard(item, mX + 16, itemY, modalW - 32, rowH, true, all.Count);
                }
            }
        }

        Raylib.EndScissorMode();

        // Scrollbar
        if (maxScroll > 0)
        {
            int scX = mX + modalW - 10;
            int scY = clipY;
            int scH = clipH;
            Raylib.DrawRectangle(scX, scY, 4, scH, new Color(225, 230, 238, 255));
            // The thumb length is the visible fraction of the content, at least 24 px, and its
            // position follows scroll / maxScroll. Example: a 550 px view with 450 px of extra
            // content gives a ratio of 0.55 and a 302 px thumb.
            float ratio = (float)clipH / (clipH + maxScroll);
            int thumbH = Math.Max(24, (int)(scH * ratio));
            int thumbY = scY + (int)((scH - thumbH) * ((float)_savedListScroll / maxScroll));
            Raylib.DrawRectangle(scX, thumbY, 4, thumbH, UITheme.AccentCyan);
        }
    }

    /// <summary>
    /// One catalog row with a color stripe, name, stats and diet icon, plus buttons placed from the
    /// right edge: native toggle, load, duplicate and delete. Every action addresses the repository
    /// by template name.
    /// </summary>
    private void DrawCreatureCard(CreatureTemplate item, int x, int y, int w, int h, bool isHof, int totalTemplatesCount)
    {
        Rectangle cardRect = new Rectangle(x, y, w, h);
        var mouseP = GetPointerPos();
        bool isHover = Raylib.CheckCollisionPointRec(mouseP, cardRect);

        Color cardBg = isHof
            ? (isHover ? new Color(255, 253, 242, 255) : new Color(254, 250, 235, 255))
            : (isHover ? new Color(255, 255, 255, 255) : new Color(242, 245, 250, 255));

        Color borderCol = isHof
            ? (isHover ? Evolution.Rendering.UITheme.AccentGold : new Color(230, 195, 110, 255))
            : (isHover ? Evolution.Rendering.UITheme.AccentCyan : new Color(215, 222, 232, 255));

        Raylib.DrawRectangleRounded(cardRect, 0.08f, 4, cardBg);
        Raylib.DrawRectangleRoundedLines(cardRect, 0.08f, 4, isHof ? 1.4f : 1.0f, borderCol);

        // The stripe shows the template's stored color, with ColorFromHex's fallback for a missing
        // or unreadable value.
        var coreColor = ColorFromHex(item.CustomColorHex);
        Raylib.DrawRectangleRounded(new Rectangle(cardRect.X + 8, cardRect.Y + 12, 10, 40), 0.3f, 4, coreColor);

        int textX = (int)cardRect.X + 26;
        if (isHof)
        {
            Evolution.Rendering.IconSystem.DrawIcon(Evolution.Rendering.IconType.Sparkle, new System.Numerics.Vector2(textX + 6, cardRect.Y + 20), 12f, Evolution.Rendering.UITheme.AccentGold, 2.0f);
            textX += 16;
        }

        UITheme.DrawText(item.Name, textX, (int)cardRect.Y + 12, 15, isHof ? new Color(110, 75, 0, 255) : TextDark);
        
        bool isCarnivore = item.Joints.Exists(j => j.HasMouth && j.MouthType == Evolution.Organism.MouthType.Carnivore);
        string stats = $"{Localization.Loc.T("Juntas:", "Joints:")} {item.Joints.Count} | {Localization.Loc.T("Ossos:", "Bones:")} {item.Bones.Count} | {Localization.Loc.T("Músc:", "Musc:")} {item.Muscles.Count} | {Localization.Loc.T("Sens:", "Sens:")} {item.Sensors.Count} | {Localization.Loc.T("Dieta:", "Diet:")} {(isCarnivore ? Localization.Loc.T("Carnívora", "Carnivore") : Localization.Loc.T("Herbívora", "Herbivore"))}";
        UITheme.DrawText(stats, (int)cardRect.X + 26, (int)cardRect.Y + 36, 11, new Color(100, 115, 130, 255));
        Evolution.Rendering.IconSystem.DrawIcon((isCarnivore ? Evolution.Rendering.IconType.Meat : Evolution.Rendering.IconType.Plant), new System.Numerics.Vector2(cardRect.X + 26 + UITheme.MeasureText(stats, 11) + 12, cardRect.Y + 41), 12f, isCarnivore ? Evolution.Rendering.UITheme.AccentCrimson : Evolution.Rendering.UITheme.AccentGreen, 2.0f);

        // 1. Native toggle persistence button
        int nativeBtnW = 165;
        // Flips the native-pool flag through the repository by name. The card reads the new value
        // on the next frame.
        int nativeBtnX = (int)cardRect.X + (int)cardRect.Width - 370;
        string nativeLabel = item.AddToNativePool ? Localization.Loc.T("No Mar (Spawna)", "In Sea (Spawns)") : Localization.Loc.T("Fora do Mar", "Off Sea");
        Evolution.Rendering.IconType nativeIcon = item.AddToNativePool ? Evolution.Rendering.IconType.Check : Evolution.Rendering.IconType.Close;
        Color nativeCol = item.AddToNativePool ? Evolution.Rendering.UITheme.AccentGreen : Evolution.Rendering.UITheme.TextMuted;
        if (UIButton.Draw(new Rectangle(nativeBtnX, cardRect.Y + 16, nativeBtnW, 32), nativeLabel, nativeIcon, item.AddToNativePool, false, nativeCol, layout: ButtonLayout.IconAndText))
        {
            Repository.ToggleNativePool(item.Name);
        }

        // 2. Load Action Button
        int loadBtnW = 85;
        int loadBtnX = (int)cardRect.X + (int)cardRect.Width - 195;
        // Loading clones the item into the editor through LoadTemplate and closes the modal.
        if (UIButton.Draw(new Rectangle(loadBtnX, cardRect.Y + 16, loadBtnW, 32), Localization.Loc.T("Carregar", "Load"), IconType.Edit, false, false, isHof ? Evolution.Rendering.UITheme.AccentGold : Evolution.Rendering.UITheme.AccentCyan, layout: ButtonLayout.IconAndText))
        {
            LoadTemplate(item);
            IsSavedListOpen = false;
            _feedbackMessage = Localization.Loc.T("'" + item.Name + "' carregada no editor!", "'" + item.Name + "' loaded into editor!");
            _feedbackTimer = 2.5f;
        }

        // 3. Duplicate Action Button
        int dupBtnW = 32;
        int dupBtnX = loadBtnX + (loadBtnW + 5);
        if (UIButton.Draw(new Rectangle(dupBtnX, cardRect.Y + 16, dupBtnW, 32), "", IconType.Duplicate, false, false, null, Localization.Loc.T("Duplicar criatura", "Duplicate creature")))
        {
            Repository.Duplicate(item.Name);
            _feedbackMessage = Localization.Loc.T("'" + item.Name + "' duplicada com sucesso!", "'" + item.Name + "' duplicated successfully!");
            _feedbackTimer = 2.5f;
        }

        // 4. Delete Action Button
        int delBtnX = dupBtnX + (dupBtnW + 4);
        int delBtnW = 32;
        int delBtnH = 32;

        // The delete button is hidden when the catalog holds a single template, so it cannot empty
        // the catalog.
        if (totalTemplatesCount > 1)
        {
            if (UIButton.Draw(new Rectangle(delBtnX, cardRect.Y + 16, delBtnW, delBtnH), "", IconType.Trash, false, false, Evolution.Rendering.UITheme.AccentCrimson, Localization.Loc.T("Excluir criatura", "Delete creature")))
            {
                Repository.Delete(item.Name);
                _feedbackMessage = Localization.Loc.T("'" + item.Name + "' removida do catálogo.", "'" + item.Name + "' removed from catalog.");
                _feedbackTimer = 2.5f;
            }
        }
    }

    /// <summary>
    /// The toast is centered horizontally, as wide as its text plus 40 px, and placed at y 86, just
    /// under the desktop top bar.
    /// </summary>
    private void DrawToastNotification(int screenW, string message)
    {
        int textW = UITheme.MeasureText(message, 14);
        int toastW = textW + 40;
        int toastX = (screenW - toastW) / 2;
        int toastY = 86;
        Rectangle toastRect = new Rectangle(toastX, toastY, toastW, 32);
        Raylib.DrawRectangleRounded(toastRect, 0.2f, 4, new Color(20, 30, 45, 240));
        Raylib.DrawRectangleRoundedLines(toastRect, 0.2f, 4, 1.2f, Evolution.Rendering.UITheme.AccentCyan);
        UITheme.DrawText(message, toastX + 20, toastY + 9, 14, TextLight);
    }

    /// <summary>
    /// Parses "#RRGGBB" or "RRGGBB" into an opaque color. A null or empty string, a wrong length or
    /// non-hex digits all fall back to the same default cyan.
    /// </summary>
    private static Color ColorFromHex(string hex)
    {
        if (string.IsNullOrEmpty(hex)) return new Color(0, 220, 255, 255);
        hex = hex.TrimStart('#');
        if (hex.Length == 6 && byte.TryParse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber, null, out byte r) &&
            byte.TryParse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber, null, out byte g) &&
            byte.TryParse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber, null, out byte b))
        {
            return new Color(r, g, b, (byte)255);
        }
        return new Color(0, 220, 255, 255);
    }

    /// <summary>
    /// Immediate-mode button that draws itself and returns true on this frame's click. A given bg
    /// replaces the hover shading entirely. The text is centered with the optional icon in front of
    /// it.
    /// </summary>
    private bool DrawTextButton(string text, int x, int y, int w, int h, Color? bg = null, Color? tc = null, Evolution.Rendering.IconType icon = Evolution.Rendering.IconType.None)
    {
        var rect = new Rectangle(x, y, w, h);
        bool isHot = Raylib.CheckCollisionPointRec(GetPointerPos(), rect);
        bool isClicked = isHot && IsPointerClick();

        Color finalBg = bg ?? (isHot ? ButtonHover : ButtonNormal);
        Color finalTc = tc ?? TextDark;

        Raylib.DrawRectangleRec(rect, finalBg);
        Raylib.DrawRectangleLinesEx(rect, 1.2f, new Color(200, 205, 215, 255));

        bool isAndroid = OperatingSystem.IsAndroid();
        int baseFontSize = isAndroid ? 18 : 13;
        int iconSize2 = icon != Evolution.Rendering.IconType.None ? (isAndroid ? 20 : 16) : 0;

        int actualW = UITheme.MeasureTextBold(text, baseFontSize) + iconSize2;
        int maxTextWidth = w - (isAndroid ? 6 : 4);
        int fontSize = baseFontSize;
        // The font shrinks one step at a time until text plus icon fit, but not below 9 (12 on
        // Android). Example: text 80 px wide at size 13 in a 27 px button steps down to size 9 and
        // then overflows, starting 2 px from the left.
        while (actualW > maxTextWidth && fontSize > (isAndroid ? 12 : 9))
        {
            fontSize--;
            actualW = UITheme.MeasureTextBold(text, fontSize) + iconSize2;
        }

        int textX = x + Math.Max(2, (w - actualW) / 2);

        if (icon != Evolution.Rendering.IconType.None)
        {
            Evolution.Rendering.IconSystem.DrawIcon(icon, new System.Numerics.Vector2(textX + (isAndroid ? 7 : 6), y + h / 2), isAndroid ? 13f : 11f, finalTc, 2.0f);
        }

        UITheme.DrawTextBold(text, textX + iconSize2, y + (h - fontSize) / 2, fontSize, finalTc);

        return isClicked;
    }

    /// <summary>
    /// Removes a joint and keeps every stored index consistent. Out-of-range indices are ignored.
    /// </summary>
    private void DeleteJoint(int jointIndex)
    {
        if (jointIndex < 0 || jointIndex >= Template.Joints.Count) return;

        // Everything attached to the joint is removed first, so the shift that follows touches
        // only parts that stay.
        Template.Muscles.RemoveAll(m => m.JointAIndex == jointIndex || m.JointBIndex == jointIndex);
        Template.Bones.RemoveAll(b => b.JointAIndex == jointIndex || b.JointBIndex == jointIndex);
        Template.Sensors.RemoveAll(s => s.AttachedJointIndex == jointIndex);

        // Each index above the removed joint moves down by one. Example: deleting joint 2 turns a
        // bone (1,4) into (1,3) and leaves a sensor on joint 1 alone.
        foreach (var b in Template.Bones)
        {
            if (b.JointAIndex > jointIndex) b.JointAIndex--;
            if (b.JointBIndex > jointIndex) b.JointBIndex--;
        }
        foreach (var m in Template.Muscles)
        {
            if (m.JointAIndex > jointIndex) m.JointAIndex--;
            if (m.JointBIndex > jointIndex) m.JointBIndex--;
        }
        foreach (var s in Template.Sensors)
        {
            if (s.AttachedJointIndex > jointIndex) s.AttachedJointIndex--;
        }

        Template.Joints.RemoveAt(jointIndex);
        _selectedJointIndex = -1;
        _linkStartJointIndex = -1;
        _selectedSensorIndex = -1;
        SanitizeMouthAnchorIntegrity();
    }

    /// <summary>
    /// Drops the mouth from any joint that no longer has a bone, which keeps the rule the Mouth
    /// tool enforces. Called after bones or joints are removed.
    /// </summary>
    private void SanitizeMouthAnchorIntegrity()
    {
        for (int i = 0; i < Template.Joints.Count; i++)
        {
            if (Template.Joints[i].HasMouth)
            {
                bool connectedToBone = Template.Bones.Exists(b => b.JointAIndex == i || b.JointBIndex == i);
                if (!connectedToBone)
                {
                    Template.Joints[i].HasMouth = false;
                    _feedbackMessage = Localization.Loc.T("Boca desfeita: a junta não possui mais ossos estruturais conectados.", "Mouth removed: joint no longer has connected structural bones.");
                    _feedbackTimer = 2.0f;
                }
            }
        }
    }

    /// <summary>
    /// The hit radius is 10 screen px (28 under touch). The search runs from the last joint down,
    /// so where joints overlap, the one drawn on top wins.
    /// </summary>
    private int GetHoveredJoint(Vector2 canvasPos)
    {
        float hitRadius = (InputState.EffectiveInputMode == InputMode.Touch ? 28f : 10f) * EditorLimbScale / _canvasZoom;
        for (int i = Template.Joints.Count - 1; i >= 0; i--)
        {
            var j = Template.Joints[i];
            var pos = ToNumerics(j.RelativePosition);
            if (Vector2.Distance(canvasPos, pos) <= hitRadius)
                return i;
        }
        return -1;
    }

    /// <summary>
    /// Returns the closest joint strictly within 80 screen px (120 under touch), or -1. It lets
    /// sensor tools and touch moves work without landing exactly on a joint.
    /// </summary>
    private int GetNearestJoint(Vector2 canvasPos)
    {
        int best = -1;
        float maxRad = (InputState.EffectiveInputMode == InputMode.Touch ? 120f : 80f) * EditorLimbScale / _canvasZoom;
        float minDist = maxRad;
        for (int i = 0; i < Template.Joints.Count; i++)
        {
            var pos = ToNumerics(Template.Joints[i].RelativePosition);
            float d = Vector2.Distance(canvasPos, pos);
            if (d < minDist)
            {
                minDist = d;
                best = i;
            }
        }
        return best;
    }

    /// <summary>
    /// Tip of a sensor in canvas units, as drawn this frame. Cilia use the animated harmonic angle
    /// and a straight stalk from the socket. Other organs go through ResolveTipWorld with their
    /// fixed BaseAngle.
    /// </summary>
    private Vector2 ResolveSensorCurrentTipCanvas(TemplateSensor s, Vector2 jPosCanvas)
    {
        var stalkBaseWorld = AppendageTransform.ResolveSocketWorld(jPosCanvas, 0f, ToNumerics(s.LocalSocketOffset));
        float currentAngle = (float)s.BaseAngle;

        if (s.Type == SensorOrganType.Cilium)
        {
            float harmonicAngle = AppendageTransform.ResolveCiliaHarmonicAngle(0f, currentAngle, _editorAnimationTime, (float)s.Frequency, (float)s.Amplitude, (float)s.PhaseOffset);
            var tDir = new Vector2(MathF.Cos(harmonicAngle), MathF.Sin(harmonicAngle));
            return stalkBaseWorld + tDir * (float)s.StalkLength;
        }

        return AppendageTransform.ResolveTipWorld(jPosCanvas, 0f, ToNumerics(s.LocalSocketOffset), currentAngle, (float)s.StalkLength);
    }

    /// <summary>
    /// Returns which handle is under the pointer and the sensor it belongs to. Handles exist only
    /// for the Move, Eye, Antenna and Cilia tools. The hit radius is 16 screen px (36 under touch).
    /// </summary>
    private (GizmoHandleType, int) GetHoveredGizmoHandle(Vector2 canvasPos)
    {
        if (CurrentTool != EditorTool.Move && CurrentTool != EditorTool.Eye && CurrentTool != EditorTool.Antenna && CurrentTool != EditorTool.FlowCilia)
            return (GizmoHandleType.None, -1);

        float handleRadius = (InputState.EffectiveInputMode == InputMode.Touch ? 36f : 16f) * EditorLimbScale / _canvasZoom;

        // The selected eye's range and FOV handles are tested first, at the same canvas positions
        // the cone draws. They win over any sensor tip nearby.
        if (_selectedSensorIndex >= 0 && _selectedSensorIndex < Template.Sensors.Count)
        {
            var s = Template.Sensors[_selectedSensorIndex];
            if (s.AttachedJointIndex < Template.Joints.Count)
            {
                var jPos = ToNumerics(Template.Joints[s.AttachedJointIndex].RelativePosition);
                var tip = ResolveSensorCurrentTipCanvas(s, jPos);
                if (s.Type == SensorOrganType.Eye)
                {
                    float baseAngle = (float)s.BaseAngle;
                    float halfFov = (float)(s.FOV * 0.5 * Math.PI / 180.0);
                    float scope = (float)s.Range;
                    var rangeHandle = tip + new Vector2((float)Math.Cos(baseAngle), (float)Math.Sin(baseAngle)) * scope;
                    var leftHandle = tip + new Vector2((float)Math.Cos(baseAngle - halfFov), (float)Math.Sin(baseAngle - halfFov)) * scope;
                    var rightHandle = tip + new Vector2((float)Math.Cos(baseAngle + halfFov), (float)Math.Sin(baseAngle + halfFov)) * scope;

                    if (Vector2.Distance(canvasPos, rangeHandle) <= handleRadius) return (GizmoHandleType.EyeRangeTip, _selectedSensorIndex);
                    if (Vector2.Distance(canvasPos, leftHandle) <= handleRadius) return (GizmoHandleType.EyeFovLeft, _selectedSensorIndex);
                    if (Vector2.Distance(canvasPos, rightHandle) <= handleRadius) return (GizmoHandleType.EyeFovRight, _selectedSensorIndex);
                }
            }
        }

        // Otherwise the nearest sensor tip within the radius becomes a SensorTip handle.
        int best = -1;
        float minDist = handleRadius;
        for (int i = 0; i < Template.Sensors.Count; i++)
        {
            var s = Template.Sensors[i];
            if (s.AttachedJointIndex < Template.Joints.Count)
            {
                var jPos = ToNumerics(Template.Joints[s.AttachedJointIndex].RelativePosition);
                var tip = ResolveSensorCurrentTipCanvas(s, jPos);

                float d = Vector2.Distance(canvasPos, tip);
                // The selected sensor's distance is shrunk by 20%, so it stays grabbed when tips
                // crowd together. Example: the selected tip at 10 beats another at 8.5, since 8 <
                // 8.5.
                if (i == _selectedSensorIndex) d *= 0.8f;
                if (d < minDist)
                {
                    minDist = d;
                    best = i;
                }
            }
        }

        if (best != -1) return (GizmoHandleType.SensorTip, best);
        return (GizmoHandleType.None, -1);
    }

    /// <summary>
    /// Unlike the gizmo search, this one also counts the stalk, so a click anywhere along a sensor
    /// hits it. The radius is 16 px (32 under touch), with the same 20% preference for the selected
    /// sensor.
    /// </summary>
    private int GetHoveredSensor(Vector2 canvasPos)
    {
        float hitRadius = (InputState.EffectiveInputMode == InputMode.Touch ? 32f : 16f) * EditorLimbScale / _canvasZoom;
        int best = -1;
        float minDist = hitRadius;

        for (int i = 0; i < Template.Sensors.Count; i++)
        {
            var s = Template.Sensors[i];
            if (s.AttachedJointIndex < Template.Joints.Count)
            {
                var jPos = ToNumerics(Template.Joints[s.AttachedJointIndex].RelativePosition);
                var socket = AppendageTransform.ResolveSocketWorld(jPos, 0f, ToNumerics(s.LocalSocketOffset));
                var tip = ResolveSensorCurrentTipCanvas(s, jPos);

                float distTip = Vector2.Distance(canvasPos, tip);
                float distSegment = DistancePointToSegment(canvasPos, socket, tip);

                // Example: a pointer beside the middle of a long stalk is far from the tip but
                // close to the segment, so the segment distance decides.
                float d = Math.Min(distTip, distSegment);
                if (i == _selectedSensorIndex) d *= 0.8f;

                if (d < minDist)
                {
                    minDist = d;
                    best = i;
                }
            }
        }
        return best;
    }

    /// <summary>
    /// Returns the first bone in list order within 10 px (24 under touch) of the pointer, not the
    /// nearest one.
    /// </summary>
    private int GetHoveredBone(Vector2 canvasPos)
    {
        float hitRadius = (InputState.EffectiveInputMode == InputMode.Touch ? 24f : 10f) * EditorLimbScale / _canvasZoom;
        for (int i = 0; i < Template.Bones.Count; i++)
        {
            var b = Template.Bones[i];
            if (b.JointAIndex < Template.Joints.Count && b.JointBIndex < Template.Joints.Count)
            {
                var pA = ToNumerics(Template.Joints[b.JointAIndex].RelativePosition);
                var pB = ToNumerics(Template.Joints[b.JointBIndex].RelativePosition);
                if (DistancePointToSegment(canvasPos, pA, pB) <= hitRadius) return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Same first-match rule as bones, with a tighter 8 px (22 under touch) radius against the
    /// straight line between the joints rather than the drawn zigzag.
    /// </summary>
    private int GetHoveredMuscle(Vector2 canvasPos)
    {
        float hitRadius = (InputState.EffectiveInputMode == InputMode.Touch ? 22f : 8f) * EditorLimbScale / _canvasZoom;
        for (int i = 0; i < Template.Muscles.Count; i++)
        {
            var m = Template.Muscles[i];
            if (m.JointAIndex < Template.Joints.Count && m.JointBIndex < Template.Joints.Count)
            {
                var pA = ToNumerics(Template.Joints[m.JointAIndex].RelativePosition);
                var pB = ToNumerics(Template.Joints[m.JointBIndex].RelativePosition);
                if (DistancePointToSegment(canvasPos, pA, pB) <= hitRadius) return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Distance from p to the closest point of segment ab. A segment shorter than about 0.001 is
    /// treated as the point a.
    /// </summary>
    private static float DistancePointToSegment(Vector2 p, Vector2 a, Vector2 b)
    {
        var ab = b - a;
        float lenSq = ab.LengthSquared();
        if (lenSq < 0.000001f) return Vector2.Distance(p, a);

        // t is the projection of p onto ab as a fraction of its length, clamped to the ends.
        // Example: a (0,0), b (10,0) and p (15,3) give t 1, so the distance is measured to b,
        // which is about 5.83.
        float t = Math.Clamp(Vector2.Dot(p - a, ab) / lenSq, 0f, 1f);
        var closest = a + ab * t;
        return Vector2.Distance(p, closest);
    }

    /// <summary>
    /// Example: at zoom 2 with no pan, canvas (45,0) maps to 200 px right of the canvas center.
    /// </summary>
    private Vector2 CanvasToScreen(Vector2 canvasPos)
    {
        return _canvasCenter + _panOffset + (canvasPos / EditorLimbScale) * _canvasZoom;
    }

    /// <summary>
    /// Exact inverse of CanvasToScreen, so converting a point there and back returns it unchanged
    /// up to float rounding.
    /// </summary>
    private Vector2 ScreenToCanvas(Vector2 screenPos)
    {
        return (screenPos - _canvasCenter - _panOffset) / _canvasZoom * EditorLimbScale;
    }

    /// <summary>
    /// Narrows the physics vector's components to float for the rendering math.
    /// </summary>
    private static Vector2 ToNumerics(Evolution.Physics2D.Vector2D v)
    {
        return new Vector2((float)v.X, (float)v.Y);
    }
}
