/*
 * Drives each frame of a Raylib evolution simulator: it turns keyboard, mouse, touch and gamepad
 * input into camera moves, creature selection, speed changes and modal toggles, then draws the
 * intro splash, the creature editor, or the ocean world with its HUD. Initialize opens the window
 * and sets up the camera. After that, HandleInput and then Render run each frame and share the
 * camera, the selected creature id, the follow flag and the steps-per-frame value. Both branch on
 * Mode, which goes from Intro to Editor to Simulation and can return to Editor. Most buttons are
 * drawn and clicked in the same UIButton.Draw call, so Render also changes state.
 */
using System;
using System.Numerics;
using System.Collections.Generic;
using Raylib_cs;
using Evolution.Config;
using Evolution.Physics2D;
using Evolution.Organism;
using Evolution.Ecosystem;
using Evolution.Template;

namespace Evolution.Rendering
{
    /// <summary>
    /// Holds the camera, the modal instances and the per-frame interaction state that HandleInput
    /// writes and Render and its draw helpers read.
    /// </summary>
    public sealed class Renderer
    {
        /// <summary>
        /// Built in the constructor. In Editor mode it receives all input and drawing, and its
        /// EvolveRequested flag moves the app into the simulation.
        /// </summary>
        public readonly CreatureEditor Editor;
        /// <summary>
        /// Starts as a default struct with Zoom 0, which Initialize treats as not yet set up.
        /// Offset is rewritten to the screen centre at the start of both HandleInput and Render so
        /// it follows window resizes.
        /// </summary>
        private Camera2D _camera;
        /// <summary>
        /// -1 means no creature is selected. Clicks in HandleInput set it, and it is passed by ref
        /// to the species panel so that panel can change it too.
        /// </summary>
        private int _selectedCreatureId = -1;
        /// <summary>
        /// When true, HandleInput eases the camera toward the selected creature each frame. Any
        /// manual pan or zoom clears it.
        /// </summary>
        private bool _followSelected = false;
        /// <summary>
        /// Seconds added only in simulation mode, and it keeps running while the simulation is
        /// paused. It drives the pulsing, swinging and strobing effects in the draw helpers.
        /// </summary>
        private float _animationTime = 0f;
        /// <summary>
        /// Simulation sub-steps per frame, read by the host through GetStepsPerFrame. Hotkeys,
        /// touch actions, top-bar buttons and the pause menu (by ref) all change this one value.
        /// </summary>
        private int _stepsPerFrame = 1;
        /// <summary>
        /// Screen position where the current primary press began. Left-drag distance is measured in
        /// a straight line from here, not summed from deltas.
        /// </summary>
        private Vector2 _leftMouseDownPos = Vector2.Zero;
        /// <summary>
        /// Pointer travel in screen pixels summed since the right button went down. Up to 3 counts
        /// as a click that clears the selection; more counts as a pan.
        /// </summary>
        private float _rightDragDistance = 0f;
        /// <summary>
        /// Straight-line distance from _leftMouseDownPos. Above 8 pixels the left button pans. On
        /// release, a value of 8 or less lets the release select a creature.
        /// </summary>
        private float _leftDragDistance = 0f;
        /// <summary>
        /// Text shown by DrawToastBanner while _toastTimer is positive.
        /// </summary>
        private string _toastMessage = "";
        /// <summary>
        /// Seconds left for the toast. Render lowers it by frame time, but only while the HUD is
        /// shown.
        /// </summary>
        private float _toastTimer = 0f;
        /// <summary>
        /// Whether the compact top bar's MORE popover is open. CloseAllModals also clears it.
        /// </summary>
        private bool _isMoreActionsOpen = false;
        // Frames sem processar clique para evitar popup fechar no mesmo frame de abertura
        private int _moreActionsJustOpenedFrames = 0;

        // Textura de Logotipo para a Tela de Introdução
        private Raylib_cs.Texture2D _introTexture;
        /// <summary>
        /// Set once a load has been tried, whether or not a file was found, so an absent logo file
        /// is not searched for every frame.
        /// </summary>
        private bool _introTextureLoaded = false;
        /// <summary>
        /// Seconds spent on the intro screen. HandleInput advances it, and Render reads it for the
        /// fade curve and the hint.
        /// </summary>
        private float _introTimer = 0f;
        /// <summary>
        /// The intro runs a 0.9 s fade-in, a 1.6 s hold and a 0.9 s fade-out, 3.4 s in all, after
        /// which HandleInput switches to the editor.
        /// </summary>
        private const float IntroFadeInDuration = 0.9f;
        private const float IntroHoldDuration = 1.6f;
        private const float IntroFadeOutDuration = 0.9f;
        private const float IntroTotalDuration = IntroFadeInDuration + IntroHoldDuration + IntroFadeOutDuration;

        // Textura de Plâncton (Alimento Vegetativo)
        private Raylib_cs.Texture2D _planktonTexture;
        /// <summary>
        /// Same try-once rule as the intro flag. While the texture Id stays 0, DrawPlankton draws
        /// green fallback circles instead.
        /// </summary>
        private bool _planktonTextureLoaded = false;

        // Textura de Carniça (Alimento Carnívoro)
        private Raylib_cs.Texture2D _meatTexture;
        /// <summary>
        /// Try-once flag for the meat texture. Without it loaded, DrawPlankton draws red procedural
        /// circles for meat.
        /// </summary>
        private bool _meatTextureLoaded = false;

        /// <summary>
        /// Starts in Intro. HandleInput moves to Editor when the intro ends or is skipped, and to
        /// Simulation when the editor asks to evolve. The top bar's EDITOR button moves back to
        /// Editor.
        /// </summary>
        public AppMode Mode { get; set; } = AppMode.Intro;

        /// <summary>
        /// When true, Render skips the top bar, HUD, inspector, modals and toast, leaving the world
        /// and the floating show button. Escape sets it back to false before opening the pause
        /// menu.
        /// </summary>
        public bool IsHudHidden { get; set; } = false;

        /// <summary>
        /// Returns the first of eight candidate paths that exists, checked in listed order: the
        /// relative Assets folder, then folders under the current directory, the application base
        /// directory, the user's documents folder, and a fixed drive path. Returns null when none
        /// exists, and callers then keep texture Id 0 and use their drawn fallbacks.
        /// </summary>
        private static string ResolveAssetPath(string fileName)
        {
            string[] searchPaths = {
                System.IO.Path.Combine("Assets", fileName),
                System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), "Assets", fileName),
                System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), fileName),
                System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", fileName),
                System.IO.Path.Combine(AppContext.BaseDirectory, "Assets", fileName),
                System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Assets", fileName),
                System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), fileName),
                System.IO.Path.Combine("G:\\evolution", "Assets", fileName)
            };

            foreach (string p in searchPaths)
            {
                if (System.IO.File.Exists(p))
                {
                    return p;
                }
            }
            return null;
        }

        /// <summary>
        /// Loads the logo at most once, and only after Raylib reports the window ready, because
        /// uploading a texture needs the graphics context that the window creates. If the window is
        /// not ready yet, the flag stays false and the next call tries again.
        /// </summary>
        private void EnsureIntroTexture()
        {
            if (!_introTextureLoaded && Raylib.IsWindowReady())
            {
                // The flag is set before the attempt, so a load that finds nothing or throws is
                // not retried every frame.
                _introTextureLoaded = true;

                string path = ResolveAssetPath("intro_logo.png");
                if (path != null)
                {
                    try
                    {
                        _introTexture = Raylib.LoadTexture(path);
                        // A texture Id of 0 means no GPU texture was made. Then no filter is set,
                        // and Render falls back to the text title.
                        if (_introTexture.Id > 0)
                        {
                            Raylib.SetTextureFilter(_introTexture, TextureFilter.Bilinear);
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"[RENDERER] Falha ao carregar textura intro: {ex.Message}");
                    }
                }
            }
        }

        /// <summary>
        /// Same once-only, window-ready loading as the logo. Exceptions are swallowed, which leaves
        /// the Id at 0 so DrawPlankton uses procedural circles.
        /// </summary>
        private void EnsurePlanktonTexture()
        {
            if (!_planktonTextureLoaded && Raylib.IsWindowReady())
            {
                _planktonTextureLoaded = true;
                string path = ResolveAssetPath("plankton.png");
                if (path != null && System.IO.File.Exists(path))
                {
                    try
                    {
                        _planktonTexture = Raylib.LoadTexture(path);
                        Raylib.SetTextureFilter(_planktonTexture, TextureFilter.Bilinear);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Meat texture loader with the same once-only, window-ready rule. On failure the Id stays
        /// 0 and meat is drawn as red circles.
        /// </summary>
        private void EnsureMeatTexture()
        {
            if (!_meatTextureLoaded && Raylib.IsWindowReady())
            {
                _meatTextureLoaded = true;
                string path = ResolveAssetPath("meat.png");
                if (path != null && System.IO.File.Exists(path))
                {
                    try
                    {
                        _meatTexture = Raylib.LoadTexture(path);
                        Raylib.SetTextureFilter(_meatTexture, TextureFilter.Bilinear);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Replaces any toast already showing. The duration counts down only on frames drawn with
        /// the HUD visible, since Render decrements it only there.
        /// </summary>
        public void ShowToast(string message, float duration = 3f)
        {
            _toastMessage = message;
            _toastTimer = duration;
        }

        // Modais
        public readonly GuiConfigModal ConfigModal = new GuiConfigModal();
        /// <summary>
        /// Each modal exposes IsVisible. HasActiveModal and CloseAllModals list them by hand, so a
        /// new modal must be added to both to block world input and to close on Escape.
        /// </summary>
        public readonly PauseMenuModal PauseMenu = new PauseMenuModal();
        public readonly AudioSettingsModal AudioModal = new AudioSettingsModal();
        public readonly LegendModal Legend = new LegendModal();
        public readonly GenerationGraphModal GraphModal = new GenerationGraphModal();
        public readonly CreatureInspectorModal InspectorModal = new CreatureInspectorModal();
        public readonly PhylogenyTreeModal TreeModal = new PhylogenyTreeModal();
        public readonly SpeciesPanelModal SpeciesPanel = new SpeciesPanelModal();
        public readonly EventLogModal EventLogModal = new EventLogModal();
        /// <summary>
        /// Settings read while drawing (auras and glow, particles, food pulsing, ocean stimuli),
        /// plus the fullscreen toggle. On Android, Initialize applies its mobile preset.
        /// </summary>
        public readonly GraphicsSettings Graphics = new GraphicsSettings();
        /// <summary>
        /// Draws the creature bodies and supplies the level-of-detail choice that decides whether
        /// the HP bar appears.
        /// </summary>
        public readonly OptimizedRenderer OptimizedRenderer = new OptimizedRenderer();

        /// <summary>
        /// Fixed colours. Green, Gold and Red are the HP bar bands, Red also marks amputations, and
        /// White outlines severed particles.
        /// </summary>
        private static readonly Color JointCoreColor = new Color(235, 45, 45, 255);
        private static readonly Color JointBorderColor = new Color(25, 28, 35, 255);
        private static readonly Color White = new Color(255, 255, 255, 255);
        private static readonly Color LightGray = new Color(210, 215, 225, 255);
        private static readonly Color Red = new Color(240, 50, 65, 255);
        private static readonly Color Green = new Color(50, 230, 90, 255);
        private static readonly Color Gold = new Color(255, 210, 30, 255);
        private static readonly Color Cyan = new Color(0, 220, 255, 255);

        // Paleta de Cores Vibrantes de Alto Contraste para Nichos e Linhagens
        private static readonly Color[] SpeciesPalette = new Color[]
        {
            new Color(0, 210, 235, 255),   // 0. Turquesa Elétrico (Nativo)
            new Color(255, 185, 0, 255),   // 1. Âmbar Puro (Descendente Nativo)
            new Color(245, 55, 65, 255),   // 2. Vermelho Rubi Vívido (Nativo)
            new Color(130, 225, 45, 255),  // 3. Lima de Folha
            new Color(185, 85, 245, 255),  // 4. Roxo Ametista
            new Color(255, 125, 40, 255),  // 5. Laranja Coral
            new Color(60, 170, 250, 255),  // 6. Azul Céu Real
            new Color(235, 75, 165, 255),  // 7. Magenta Rosado
            new Color(30, 220, 160, 255),  // 8. Verde Água
            new Color(255, 225, 50, 255),  // 9. Amarelo Canário
            new Color(255, 80, 110, 255),  // 10. Rosa Coral
            new Color(120, 100, 255, 255), // 11. Azul Violeta
            new Color(0, 240, 200, 255),   // 12. Teal Neon
            new Color(255, 160, 80, 255),  // 13. Pêssego
            new Color(160, 230, 80, 255),  // 14. Pistache
            new Color(210, 130, 255, 255)  // 15. Lavanda Clara
        };

        /// <summary>
        /// Only the editor is built here. The window, fonts, textures and camera wait for
        /// Initialize.
        /// </summary>
        public Renderer()
        {
            Editor = new CreatureEditor();
        }

        /// <summary>
        /// Opens the window through AppWindowManager, loads fonts and sets up the camera. It can
        /// run again: the user's zoom and target are then kept, and only the offset is recentred.
        /// </summary>
        public void Initialize(SimulationConfig config)
        {
            AppWindowManager.Initialize(config, "Abyssal Learning");
            UITheme.InitializeFonts();

            // Clearing the flags makes the next draw look up and load the textures again for the
            // window just created.
            _introTextureLoaded = false;
            _planktonTextureLoaded = false;
            _meatTextureLoaded = false;

            if (OperatingSystem.IsAndroid())
                Graphics.ApplyPresetMobile();

            // Seeds the speed from config. Later changes stay in the renderer and are read back
            // through GetStepsPerFrame.
            _stepsPerFrame = config.SimulationStepsPerFrame;

            // A never-initialised Camera2D has Zoom 0, so this branch runs on the first call.
            // Example: a 1280x720 screen and a 12000x8000 world give min(0.1067, 0.09) = 0.09,
            // times 0.90 = 0.081. That is inside the 0.05..2.0 clamp and leaves a 10% border
            // around the world.
            if (_camera.Zoom <= 0.001f)
            {
                float autoZoom = Math.Min(config.ScreenWidth / (float)config.WorldWidth, config.ScreenHeight / (float)config.WorldHeight) * 0.90f;
                _camera = new Camera2D
                {
                    Target = new Vector2((float)config.WorldWidth / 2f, (float)config.WorldHeight / 2f),
                    Offset = new Vector2(config.ScreenWidth / 2f, config.ScreenHeight / 2f),
                    Rotation = 0f,
                    Zoom = Math.Clamp(autoZoom, 0.05f, 2.0f)
                };
            }
            else
            {
                // Later calls keep the target and zoom, so re-initialising does not lose the
                // user's view.
                _camera.Offset = new Vector2(config.ScreenWidth / 2f, config.ScreenHeight / 2f);
            }
        }

        public bool ShouldClose() => Raylib.WindowShouldClose();

        public int GetStepsPerFrame() => _stepsPerFrame;

        /// <summary>
        /// Re-centres on the middle of the world at the same 90% fit zoom as Initialize, but from
        /// the live screen size, so it matches a resized or fullscreen window. It also stops follow
        /// mode so the reset is not undone on the next frame.
        /// </summary>
        public void ResetCamera(SimulationConfig config)
        {
            float sw = Raylib.GetScreenWidth();
            float sh = Raylib.GetScreenHeight();
            float autoZoom = Math.Min(sw / (float)config.WorldWidth, sh / (float)config.WorldHeight) * 0.90f;
            _camera.Target = new Vector2((float)config.WorldWidth / 2f, (float)config.WorldHeight / 2f);
            _camera.Offset = new Vector2(sw / 2f, sh / 2f);
            _camera.Zoom = Math.Clamp(autoZoom, 0.05f, 2.0f);
            _followSelected = false;
        }

        /// <summary>
        /// True while any popup that should own input is open: the pause menu, credits, config,
        /// legend, graph, tree, event log, inspector or audio modal. The species panel and the MORE
        /// popover do not count. While it is true, HandleInput gives the frame to the open modal
        /// and skips all world input and hotkeys.
        /// </summary>
        public bool HasActiveModal
        {
            get
            {
                return PauseMenu.IsVisible ||
                       PauseMenu.CreditsModal.IsVisible ||
                       ConfigModal.IsVisible ||
                       Legend.IsVisible ||
                       GraphModal.IsVisible ||
                       TreeModal.IsVisible ||
                       EventLogModal.IsVisible ||
                       InspectorModal.IsVisible ||
                       AudioModal.IsVisible;
            }
        }

        /// <summary>
        /// Hides every modal that HasActiveModal checks, plus the MORE popover. It does not
        /// unpause, so callers that close the pause menu set eco.IsPaused themselves.
        /// </summary>
        public void CloseAllModals()
        {
            PauseMenu.IsVisible = false;
            PauseMenu.CreditsModal.IsVisible = false;
            ConfigModal.IsVisible = false;
            Legend.IsVisible = false;
            GraphModal.IsVisible = false;
            TreeModal.IsVisible = false;
            EventLogModal.IsVisible = false;
            InspectorModal.IsVisible = false;
            AudioModal.IsVisible = false;
            _isMoreActionsOpen = false;
        }

        /// <summary>
        /// Per-frame input step, run before Render, and it branches on Mode. Intro counts time and
        /// waits for a skip. Editor forwards input to the editor and watches for its evolve
        /// request. Simulation either routes input to the single open modal, or handles hotkeys,
        /// pan and zoom, click selection, global shortcuts, speed changes and camera follow.
        /// </summary>
        public void HandleInput(EcosystemManager eco, SimulationConfig config)
        {
            // Recentring the offset every frame keeps zoom pivots and screen-to-world conversions
            // correct after a window resize.
            _camera.Offset = new Vector2(Raylib.GetScreenWidth() / 2f, Raylib.GetScreenHeight() / 2f);

            // Sincroniza InputState com a câmera e modais atuais
            InputState.Update(_camera, HasActiveModal);
            // Pointer position in screen pixels, used below for UI exclusion zones and as the
            // wheel-zoom pivot.
            Vector2 mouse = InputState.PointerPosition;

            if (Mode == AppMode.Intro)
            {
                _introTimer += Raylib.GetFrameTime();
                bool skipIntro = false;
                // Input is ignored for the first 0.4 s so a key still held from launch does not
                // skip the splash at once. Render uses the same delay before showing the hint.
                if (_introTimer > 0.4f)
                {
                    skipIntro = Raylib.GetKeyPressed() != 0 ||
                                Raylib.IsMouseButtonPressed(MouseButton.Left) ||
                                Raylib.IsMouseButtonPressed(MouseButton.Right) ||
                                InputState.IsPrimaryPressed;
                }

                // At 3.4 s the fade-out has finished, so the intro ends on its own.
                if (_introTimer >= IntroTotalDuration)
                    skipIntro = true;

                if (skipIntro)
                {
                    Mode = AppMode.Editor;
                    // The music changes together with the mode, so the editor track starts as the
                    // splash ends.
                    AudioManager.SwitchTrack(BackgroundMusicTrack.Editor, config);
                }
                return;
            }

            if (Mode == AppMode.Editor)
            {
                Editor.HandleInput(config);
                if (Editor.EvolveRequested)
                {
                    // The editor raises EvolveRequested during its own input handling. Clearing it
                    // first makes the hand-off run only once.
                    Editor.EvolveRequested = false;
                    // Spawn counts, species proportions and world size are written into config
                    // before ResetPopulation, so anything the reset reads from config sees the
                    // editor's choices.
                    config.PlayerCreaturesToSpawn = Editor.PlayerSpawnCount;
                    config.NativeCreaturesToSpawn = Editor.NativeSpawnCount;
                    config.MaxNativeSpeciesCount = Editor.DistinctNativeSpeciesCount;
                    config.NativeSpeciesProportions = Editor.GetActiveProportions();

                    // Aplica o tamanho do mundo selecionado no editor para a simulação
                    config.ApplyWorldSizePreset(Editor.SelectedWorldSize);

                    // The editor saves through its own repository: the simulation reads the catalog
                    // (the native pool) as the editor left it.
                    eco.Repository.LoadAll();
                    eco.ResetPopulation(Editor.Template, true);
                    Mode = AppMode.Simulation;
                    AudioManager.SwitchTrack(BackgroundMusicTrack.Simulator, config);
                    // The old selection refers to creatures of the population being replaced, so
                    // it is dropped along with follow mode.
                    _selectedCreatureId = -1;
                    _followSelected = false;
                    // ResetCamera reads config.WorldWidth and WorldHeight, so it runs after
                    // ApplyWorldSizePreset to frame the newly sized world.
                    ResetCamera(config);
                }
                return;
            }

            // Only simulation mode reaches here, so animation time stands still during the intro
            // and the editor.
            _animationTime += Raylib.GetFrameTime();

            // Hotkeys para Modais (Abre/Fecha Modais caso não haja outros modais abertos)
            if (HasActiveModal)
            {
                // Escape or gamepad cancel closes modals in layers. Visible credits close by
                // themselves and leave the pause menu under them open. Otherwise every modal
                // closes, and the simulation resumes only if the pause menu was one of them.
                if (Raylib.IsKeyPressed(KeyboardKey.Escape) || InputState.GamepadCancel)
                {
                    if (PauseMenu.CreditsModal.IsVisible)
                    {
                        PauseMenu.CreditsModal.IsVisible = false;
                        return;
                    }
                    if (PauseMenu.IsVisible) eco.IsPaused = false;
                    CloseAllModals();
                }
                else if (PauseMenu.CreditsModal.IsVisible)
                {
                    // Without Escape, exactly one modal gets input per frame, chosen by this
                    // order. Credits are tested before the pause menu that owns them so the top
                    // layer receives the input.
                    PauseMenu.CreditsModal.HandleInput();
                }
                else if (AudioModal.IsVisible)
                {
                    AudioModal.HandleInput();
                }
                else if (PauseMenu.IsVisible)
                {
                    // The pause menu gets the speed by ref, so its controls change the same value
                    // the top bar and hotkeys use.
                    PauseMenu.HandleInput(eco, Graphics, ref _stepsPerFrame);
                }
                else if (Legend.IsVisible)
                {
                    Legend.HandleInput();
                }
                else if (GraphModal.IsVisible)
                {
                    GraphModal.HandleInput(eco.PhaseManager);
                }
                else if (ConfigModal.IsVisible)
                {
                    // The config panel's buttons act in its Render (UIButton.Draw), once per click.
                }
                else if (EventLogModal.IsVisible)
                {
                    EventLogModal.HandleInput();
                }
                // Returning here keeps the global shortcuts below (Space, speed keys, camera
                // reset) and camera follow from running while a modal is open.
                return;
            }
            else
            {
                // Atalhos de Teclado Padrão da Simulação
                if (Raylib.IsKeyPressed(KeyboardKey.Escape) || InputState.GamepadPause)
                {
                    // Escape with no modal open shows the HUD, leaves the pause menu as the only
                    // modal and pauses. Returning stops the same press from doing anything else
                    // this frame.
                    IsHudHidden = false;
                    CloseAllModals();
                    PauseMenu.IsVisible = true;
                    eco.IsPaused = true;
                    return;
                }
                if (Raylib.IsKeyPressed(KeyboardKey.F1) || Raylib.IsKeyPressed(KeyboardKey.U))
                {
                    IsHudHidden = !IsHudHidden;
                }
                if (Raylib.IsKeyPressed(KeyboardKey.F11))
                {
                    Graphics.ToggleFullscreen();
                }
                // This branch runs only with no modal open, so these keys in practice open their
                // modal. If several land in one frame, CloseAllModals keeps one open, and the key
                // tested later here wins.
                if (Raylib.IsKeyPressed(KeyboardKey.H) || InputState.GamepadDPadUp)
                {
                    bool next = !Legend.IsVisible;
                    CloseAllModals();
                    Legend.IsVisible = next;
                }
                if (Raylib.IsKeyPressed(KeyboardKey.V))
                {
                    bool next = !GraphModal.IsVisible;
                    CloseAllModals();
                    GraphModal.IsVisible = next;
                }
                if (Raylib.IsKeyPressed(KeyboardKey.T) || InputState.GamepadDPadLeft)
                {
                    bool next = !TreeModal.IsVisible;
                    CloseAllModals();
                    // ResetView runs only when opening, so the tree appears in its default view
                    // each time it is shown.
                    if (next) TreeModal.ResetView();
                    TreeModal.IsVisible = next;
                }
                if (InputState.GamepadDPadDown)
                {
                    // The D-pad flips the collapsed state. The panel then gets its own input and
                    // update calls on every frame the world has focus.
                    SpeciesPanel.IsCollapsed = !SpeciesPanel.IsCollapsed;
                }
                SpeciesPanel.HandleInput();
                SpeciesPanel.Update(eco, config);
                if (Raylib.IsKeyPressed(KeyboardKey.L) || InputState.GamepadDPadRight)
                {
                    bool next = !EventLogModal.IsVisible;
                    CloseAllModals();
                    EventLogModal.IsVisible = next;
                }
                if (Raylib.IsKeyPressed(KeyboardKey.I) || Raylib.IsKeyPressed(KeyboardKey.Tab) || InputState.GamepadInspect)
                {
                    bool next = !InspectorModal.IsVisible;
                    CloseAllModals();
                    InspectorModal.IsVisible = next;
                    // Opening the inspector with a creature selected points it at that creature.
                    // With nothing selected it keeps whatever id it last had.
                    if (next && _selectedCreatureId != -1)
                    {
                        InspectorModal.InspectedCreatureId = _selectedCreatureId;
                    }
                }
                if (Raylib.IsKeyPressed(KeyboardKey.C) || Raylib.IsKeyPressed(KeyboardKey.O))
                {
                    bool next = !ConfigModal.IsVisible;
                    CloseAllModals();
                    ConfigModal.IsVisible = next;
                }

                // Quicksave / Quickload / Screenshot
                if (Raylib.IsKeyPressed(KeyboardKey.F5))
                {
                    // Quicksave and quickload use one fixed file under Saves in the application
                    // base directory. The toast reports the boolean each call returns.
                    string quickSavePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Saves", "quicksave.json");
                    bool ok = SessionSerializer.SaveSession(eco, quickSavePath);
                    ShowToast(ok ? Localization.Loc.T("Sessão Salva com Sucesso! [F5]", "Session Saved Successfully! [F5]") : Localization.Loc.T("Erro ao Salvar Sessão! [F5]", "Failed to Save Session! [F5]"), 3.0f);
                }
                if (Raylib.IsKeyPressed(KeyboardKey.F9))
                {
                    string quickSavePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Saves", "quicksave.json");
                    bool ok = SessionSerializer.LoadSession(eco, quickSavePath, config);
                    ShowToast(ok ? Localization.Loc.T("Sessão Carregada com Sucesso! [F9]", "Session Loaded Successfully! [F9]") : Localization.Loc.T("Nenhum Save Encontrado! [F9]", "No Save Found! [F9]"), 3.0f);
                }
                if (Raylib.IsKeyPressed(KeyboardKey.F12) || Raylib.IsKeyPressed(KeyboardKey.PrintScreen))
                {
                    string screenshotsDir = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Screenshots");
                    // The Screenshots folder is created on first use next to the executable.
                    if (!System.IO.Directory.Exists(screenshotsDir)) System.IO.Directory.CreateDirectory(screenshotsDir);
                    // The file name holds the local time to the second, in
                    // year-month-day_hour-minute-second form.
                    string fileName = System.IO.Path.Combine(screenshotsDir, $"Screenshot_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}.png");
                    // TakeScreenshot keeps only the file name and writes into the working
                    // directory, so the screen is exported to the full path instead.
                    Image shot = Raylib.LoadImageFromScreen();
                    // The screen image is exported to the full path, then unloaded to free its
                    // CPU-side copy.
                    Raylib.ExportImage(shot, fileName);
                    Raylib.UnloadImage(shot);
                    ShowToast(Localization.Loc.T("Captura de Tela Salva: " + System.IO.Path.GetFileName(fileName) + " [F12]", "Screenshot Saved: " + System.IO.Path.GetFileName(fileName) + " [F12]"), 3.0f);
                }

                // Mouse Click & Drag Panning (Mouse Right ou Botão Esquerdo em menus extras)
                if (InputState.EffectiveInputMode == InputMode.KeyboardMouse)
                {
                    // Middle drag pans at once, with no threshold. Dividing the pixel delta by
                    // zoom turns it into world units: at zoom 0.5 a 10-pixel drag moves the target
                    // 20 units, so the world stays under the pointer.
                    if (Raylib.IsMouseButtonDown(MouseButton.Middle))
                    {
                        Vector2 delta = Raylib.GetMouseDelta();
                        _camera.Target -= delta / _camera.Zoom;
                        _followSelected = false;
                    }

                    // Right button travel is summed from the press, and the camera moves only once
                    // the sum passes 3 pixels, which keeps a click distinct from a drag.
                    if (Raylib.IsMouseButtonPressed(MouseButton.Right))
                    {
                        _rightDragDistance = 0f;
                    }
                    if (Raylib.IsMouseButtonDown(MouseButton.Right))
                    {
                        Vector2 delta = Raylib.GetMouseDelta();
                        _rightDragDistance += delta.Length();
                        if (_rightDragDistance > 3f)
                        {
                            _camera.Target -= delta / _camera.Zoom;
                            _followSelected = false;
                        }
                    }

                    // A right release that never passed 3 pixels clears the selection and stops
                    // following.
                    if (Raylib.IsMouseButtonReleased(MouseButton.Right) && _rightDragDistance <= 3f)
                    {
                        _selectedCreatureId = -1;
                        _followSelected = false;
                    }
                }

                // Cálculos de proteção de zona de cliques na interface
                bool clickOnRightPanel = !SpeciesPanel.IsCollapsed && mouse.X >= Raylib.GetScreenWidth() - 300 && mouse.Y >= 54f;
                // While expanded, the species panel covers the rightmost 300 pixels below the
                // 54-pixel top strip. These flags keep drags and taps there, or on the touch
                // overlay, from reaching the world.
                bool clickOnTouchOverlay = (InputState.EffectiveInputMode == InputMode.Touch || InputState.ShowTouchOverlay) && Raylib.CheckCollisionPointRec(mouse, InputState.TouchOverlayRect);

                if (InputState.EffectiveInputMode == InputMode.Touch)
                {
                    // Touch Panning (swipe)
                    if (InputState.IsPanning && !HasActiveModal && !clickOnRightPanel && !clickOnTouchOverlay && mouse.Y > 54f)
                    {
                        // Swipe panning ignores the top 54 pixels and the panels, so dragging UI
                        // does not move the world.
                        _camera.Target -= InputState.PanDelta / _camera.Zoom;
                        _followSelected = false;
                    }
                }
                else
                {
                    // Click & Drag com tolerância para gestos de GPU/Laptop e prevenção de cliques acidentais durantes drags em menus/GUI
                    if (mouse.Y > 58f && !clickOnRightPanel && !HasActiveModal)
                    {
                        // Left-button pan records the press position and measures from it. The
                        // camera moves only after the pointer is more than 8 pixels away, and then
                        // only by each frame's delta, so the first 8 pixels of travel are never
                        // applied.
                        if (InputState.IsPrimaryPressed)
                        {
                            _leftDragDistance = 0f;
                            _leftMouseDownPos = mouse;
                        }
                        if (InputState.IsPrimaryDown)
                        {
                            Vector2 delta = Raylib.GetMouseDelta();
                            _leftDragDistance = (mouse - _leftMouseDownPos).Length();
                            // The delta check skips frames where the pointer moved less than 0.1
                            // pixel.
                            if (_leftDragDistance > 8f && delta.LengthSquared() > 0.01f)
                            {
                                _camera.Target -= delta / _camera.Zoom;
                                _followSelected = false;
                            }
                        }
                    }
                }

                // Keyboard pan runs at 1800 screen pixels per second at any zoom. At zoom 0.5 and
                // 1/60 s per frame the target moves 1800 / 0.5 / 60 = 60 world units.
                float panSpeed = 1800f / _camera.Zoom * Raylib.GetFrameTime();
                if (Raylib.IsKeyDown(KeyboardKey.W) || Raylib.IsKeyDown(KeyboardKey.Up))
                {
                    _camera.Target.Y -= panSpeed;
                    _followSelected = false;
                }
                if (Raylib.IsKeyDown(KeyboardKey.S) || Raylib.IsKeyDown(KeyboardKey.Down))
                {
                    _camera.Target.Y += panSpeed;
                    _followSelected = false;
                }
                if (Raylib.IsKeyDown(KeyboardKey.A) || Raylib.IsKeyDown(KeyboardKey.Left))
                {
                    _camera.Target.X -= panSpeed;
                    _followSelected = false;
                }
                if (Raylib.IsKeyDown(KeyboardKey.D) || Raylib.IsKeyDown(KeyboardKey.Right))
                {
                    _camera.Target.X += panSpeed;
                    _followSelected = false;
                }

                // Eixo Esquerdo do Gamepad Panning
                if (!HasActiveModal)
                {
                    Vector2 stick = InputState.LeftStick;
                    // A squared length above 0.04 means a dead zone of 0.2 stick travel. At full
                    // tilt the stick pans at 1.6 times keyboard speed.
                    if (stick.LengthSquared() > 0.04f)
                    {
                        _camera.Target += InputState.LeftStick * (panSpeed * 1.6f);
                        _followSelected = false;
                    }
                }

                // Touch Pinch-to-Zoom
                if (InputState.EffectiveInputMode == InputMode.Touch && InputState.IsPinching)
                {
                    // Calcula min_zoom para preservar as margens cinemáticas
                    float sw = Raylib.GetScreenWidth();
                    float sh = Raylib.GetScreenHeight();
                    float f_fit = Math.Min(sw / (float)config.WorldWidth, sh / (float)config.WorldHeight);
                    float f_min_boundary = f_fit * 0.85f;
                    float f_min_absolute = 0.035f;
                    // The smallest zoom is 0.85 × 0.7 = 0.595 of the fit zoom, kept within
                    // 0.035..0.5. For a fit of 0.09 that is about 0.054, a little further out than
                    // the whole world.
                    float dynamicMinZoom = Math.Clamp(f_min_boundary * 0.7f, f_min_absolute, 0.5f);

                    // Zoom pivots on the pinch centre: find the world point under it, change the
                    // zoom, then shift the target by the difference so that point stays under the
                    // fingers.
                    Vector2 worldPivotBefore = Raylib.GetScreenToWorld2D(InputState.PinchPivot, _camera);
                    float newZoom = _camera.Zoom * InputState.PinchRatio;
                    newZoom = Math.Clamp(newZoom, dynamicMinZoom, 4.0f);
                    _camera.Zoom = newZoom;
                    Vector2 worldPivotAfter = Raylib.GetScreenToWorld2D(InputState.PinchPivot, _camera);
                    _camera.Target += worldPivotBefore - worldPivotAfter;
                    _followSelected = false;
                }
                else
                {
                    // Wheel steps for this frame; the right stick is added to them below.
                    float wheel = InputState.ScrollWheelMove;
                    // Joystick direito para cima/baixo equivale a scroll wheel zoom
                    if (!HasActiveModal && Math.Abs(InputState.RightStick.Y) > 0.15f)
                        wheel += -InputState.RightStick.Y * 0.35f;

                    // Right-stick Y beyond 0.15 adds to the wheel value, and pushing up (negative
                    // Y) zooms in. Full tilt adds 0.35, a factor of 1.18^0.35, about 1.06 per
                    // frame. Zoom from either source needs the pointer below the 54-pixel top bar.
                    if (Math.Abs(wheel) > 0.001f && mouse.Y > 54f)
                    {
                        // Calcula min_zoom para preservar as margens cinemáticas
                        float sw = Raylib.GetScreenWidth();
                        float sh = Raylib.GetScreenHeight();
                        float f_fit = Math.Min(sw / (float)config.WorldWidth, sh / (float)config.WorldHeight);
                        float f_min_boundary = f_fit * 0.85f;
                        float f_min_absolute = 0.035f;
                        float dynamicMinZoom = Math.Clamp(f_min_boundary * 0.7f, f_min_absolute, 0.5f);

                        Vector2 worldPivotBefore = Raylib.GetScreenToWorld2D(mouse, _camera);
                        // Each wheel step multiplies zoom by 1.18, and wheel -1 gives 0.847. The
                        // same pivot correction as pinch keeps the world point under the cursor in
                        // place.
                        float zoomFactor = MathF.Pow(1.18f, wheel);
                        float newZoom = _camera.Zoom * zoomFactor;
                        newZoom = Math.Clamp(newZoom, dynamicMinZoom, 4.0f);
                        _camera.Zoom = newZoom;
                        Vector2 worldPivotAfter = Raylib.GetScreenToWorld2D(mouse, _camera);
                        _camera.Target += worldPivotBefore - worldPivotAfter;
                        _followSelected = false;
                    }
                }

                // Borda/Limite Cinemática Suave
                float margin = (float)config.BoundaryDampingMargin * 1.5f;
                // The target may go past each world edge by 1.5 times the damping margin and no
                // further. This runs after every pan and zoom source above.
                _camera.Target.X = Math.Clamp(_camera.Target.X, -margin, (float)config.WorldWidth + margin);
                _camera.Target.Y = Math.Clamp(_camera.Target.Y, -margin, (float)config.WorldHeight + margin);

                // Clique do mouse para seleção (Botão Esquerdo ou Touch Tap)
                bool shouldSelect = InputState.EffectiveInputMode == InputMode.Touch
                    ? (InputState.IsTapOccurred && !clickOnRightPanel && !clickOnTouchOverlay && !HasActiveModal && InputState.TapPosition.Y > 58f)
                    : (InputState.IsPrimaryReleased && !clickOnRightPanel && !clickOnTouchOverlay && !HasActiveModal && mouse.Y > 58f && _leftDragDistance <= 8f);

                // Selection fires on a touch tap, or on a primary release that did not drag past 8
                // pixels. It never fires over the top strip, side panel, touch overlay or a modal.
                // A click on empty water clears the selection because the id is reset before the
                // search.
                if (shouldSelect)
                {
                    Vector2 clickPos = InputState.EffectiveInputMode == InputMode.Touch ? InputState.TapPosition : mouse;
                    Vector2 worldClickRaw = Raylib.GetScreenToWorld2D(clickPos, _camera);
                    Vector2D worldClick = new Vector2D((double)worldClickRaw.X, (double)worldClickRaw.Y);
                    _selectedCreatureId = -1;

                    double closestDistSq = double.MaxValue;
                    // Hitbox radius constante em coordenadas do mundo que se mantém visualmente constante na tela (variando "tipo cerca de 5%" apenas)
                    // Ex: raio alvo de ~28 pixels da tela convertido para coordenadas do mundo
                    double targetRadiusWorld = Math.Max(50.0, 28.0 / _camera.Zoom);
                    // Example: at zoom 1 the 28-pixel radius is 28 units, so the 50-unit floor
                    // applies; at zoom 0.2 it is 140 units.
                    double targetRadiusWorldSq = targetRadiusWorld * targetRadiusWorld;

                    foreach (var creature in eco.Creatures)
                    {
                        if (!creature.IsAlive) continue;

                        // A creature's distance is the smallest of its centroid, each attached
                        // joint and each intact bone segment, so a click on a limb far from the
                        // centre still selects it.
                        double distSqToCreature = Vector2D.DistanceSquared(worldClick, creature.GetCentroid());
                        for (int i = 0; i < creature.Joints.Count; i++)
                        {
                            var joint = creature.Joints[i];
                            if (!joint.IsIsolated)
                            {
                                double sq = Vector2D.DistanceSquared(worldClick, joint.Position);
                                if (sq < distSqToCreature)
                                    distSqToCreature = sq;
                            }
                        }
                        for (int b = 0; b < creature.Bones.Count; b++)
                        {
                            var bone = creature.Bones[b];
                            if (!bone.IsSevered)
                            {
                                double sq = DistanceSquaredToSegment(worldClick, bone.JointA.Position, bone.JointB.Position);
                                if (sq < distSqToCreature)
                                    distSqToCreature = sq;
                            }
                        }

                        // The nearest creature inside the radius wins. On equal distances, the
                        // creature earlier in eco.Creatures keeps the selection because the test
                        // is strict.
                        if (distSqToCreature <= targetRadiusWorldSq && distSqToCreature < closestDistSq)
                        {
                            closestDistSq = distSqToCreature;
                            _selectedCreatureId = creature.Id;
                        }
                    }
                }
            }

            // Atalhos Globais da Simulação
            if (Raylib.IsKeyPressed(KeyboardKey.Space))
            {
                // These shortcuts run with no modal open, since the modal branch returns first,
                // and they work in both touch and mouse modes.
                eco.IsPaused = !eco.IsPaused;
            }
            if (Raylib.IsKeyPressed(KeyboardKey.R) || Raylib.IsKeyPressed(KeyboardKey.Home) || InputState.GamepadResetCam)
            {
                ResetCamera(config);
            }
            if (Raylib.IsKeyPressed(KeyboardKey.F) || InputState.GamepadFollow)
            {
                // Follow can only be switched on with a creature selected. Any pan or zoom turns
                // it off.
                if (_selectedCreatureId != -1)
                {
                    _followSelected = !_followSelected;
                }
            }
            if (Raylib.IsKeyPressed(KeyboardKey.G))
            {
                eco.PhaseManager.ToggleMode();
            }
            if (Raylib.IsKeyPressed(KeyboardKey.N))
            {
                eco.ExecuteEpochTransition();
            }
            // Number keys jump straight to fixed speeds of 1, 2, 4, 8 and 16.
            if (Raylib.IsKeyPressed(KeyboardKey.One)) _stepsPerFrame = 1;
            if (Raylib.IsKeyPressed(KeyboardKey.Two)) _stepsPerFrame = 2;
            if (Raylib.IsKeyPressed(KeyboardKey.Three)) _stepsPerFrame = 4;
            if (Raylib.IsKeyPressed(KeyboardKey.Four)) _stepsPerFrame = 8;
            if (Raylib.IsKeyPressed(KeyboardKey.Five)) _stepsPerFrame = 16;

            if (Raylib.IsKeyPressed(KeyboardKey.Equal) || Raylib.IsKeyPressed(KeyboardKey.KpAdd) || InputState.GamepadSpeedUp)
            {
                // Speeding up climbs 1, 2, 4, 8, 16, 20, and any other value goes up by one, so 3
                // becomes 4. The result is capped at PhysicsTimeStepManager.MaxSubStepsPerFrame.
                _stepsPerFrame = Math.Min(PhysicsTimeStepManager.MaxSubStepsPerFrame, _stepsPerFrame switch
                {
                    1 => 2,
                    2 => 4,
                    4 => 8,
                    8 => 16,
                    16 => 20,
                    _ => _stepsPerFrame + 1
                });
            }
            if (Raylib.IsKeyPressed(KeyboardKey.Minus) || Raylib.IsKeyPressed(KeyboardKey.KpSubtract) || InputState.GamepadSpeedDown)
            {
                // Slowing down goes back down the ladder (20, 16, 8, 4, 2, 1), and other values
                // drop by one, so 5 becomes 4. The result never goes below 1.
                _stepsPerFrame = Math.Max(1, _stepsPerFrame switch
                {
                    20 => 16,
                    16 => 8,
                    8 => 4,
                    4 => 2,
                    2 => 1,
                    _ => _stepsPerFrame - 1
                });
            }

            // Follow
            if (_followSelected && _selectedCreatureId != -1)
            {
                // A linear search by id each frame. If the creature has died or is gone from the
                // list, follow mode ends instead of leaving the camera parked.
                var tracked = eco.Creatures.Find(c => c.Id == _selectedCreatureId);
                if (tracked != null && tracked.IsAlive)
                {
                    Vector2 targetPos = ToRayVec(tracked.GetCentroid());
                    // Moving 10% of the remaining gap each frame gives a smooth approach: a target
                    // 100 units away is 90 units away after one frame.
                    _camera.Target = Vector2.Lerp(_camera.Target, targetPos, 0.1f);
                }
                else
                {
                    _followSelected = false;
                }
            }
        }

        /// <summary>
        /// Draws one frame inside its own BeginDrawing/EndDrawing pair. The intro draws and returns
        /// early. Otherwise the editor draws itself, or the world is drawn in camera space,
        /// followed by the screen-space HUD, modals, toast and touch controls.
        /// </summary>
        public void Render(EcosystemManager eco, SimulationConfig config)
        {
            _camera.Offset = new Vector2(Raylib.GetScreenWidth() / 2f, Raylib.GetScreenHeight() / 2f);

            if (Mode == AppMode.Intro)
            {
                EnsureIntroTexture();
                Raylib.BeginDrawing();
                Raylib.ClearBackground(new Color(4, 7, 14, 255));

                float alpha = 1.0f;
                // The fade-in uses a half-cosine ease: at 0.45 s, t = 0.5 and alpha = (1 -
                // cos(pi/2)) / 2 = 0.5. The fade-out mirrors it, starting at 3.4 - 0.9 = 2.5 s.
                if (_introTimer < IntroFadeInDuration)
                {
                    float t = Math.Clamp(_introTimer / IntroFadeInDuration, 0f, 1f);
                    alpha = (1f - MathF.Cos(t * MathF.PI)) * 0.5f;
                }
                else if (_introTimer < IntroFadeInDuration + IntroHoldDuration)
                {
                    alpha = 1.0f;
                }
                else
                {
                    float t = Math.Clamp((_introTimer - (IntroFadeInDuration + IntroHoldDuration)) / IntroFadeOutDuration, 0f, 1f);
                    alpha = (1f + MathF.Cos(t * MathF.PI)) * 0.5f;
                }

                int screenW = Raylib.GetScreenWidth();
                int screenH = Raylib.GetScreenHeight();

                // Id 0 means there is no logo texture, so the text title is drawn instead.
                if (_introTexture.Id > 0)
                {
                    float maxW = screenW * 0.76f;
                    float maxH = screenH * 0.76f;
                    // The scale fits the logo within 76% of the screen on both axes while keeping
                    // its aspect ratio. The sine pulse then changes its size by up to 1.5%.
                    float scale = Math.Min(maxW / _introTexture.Width, maxH / _introTexture.Height);

                    // Pulso sutil de escala cinemático do logo baseado no tempo
                    float pulse = 1.0f + 0.015f * MathF.Sin(_introTimer * 2.5f);
                    float scaledW = _introTexture.Width * scale * pulse;
                    float scaledH = _introTexture.Height * scale * pulse;

                    float offsetX = (screenW - scaledW) / 2f;
                    float offsetY = (screenH - scaledH) / 2f;

                    // Desenha brilho bioluminescente no fundo do logo
                    float glowRadius = scaledW * 0.45f;
                    // Glow alpha follows the fade: at most 40 of 255 at full opacity, fading into
                    // a transparent background colour.
                    Color introGlow = new Color(0, 220, 240, (int)(40 * alpha));
                    Raylib.DrawCircleGradient(screenW / 2, screenH / 2, glowRadius, introGlow, new Color(4, 7, 14, 0));

                    // Desenha o logotipo transparente com otimizações
                    var sourceRec = new Raylib_cs.Rectangle(0f, 0f, _introTexture.Width, _introTexture.Height);
                    var destRec = new Raylib_cs.Rectangle(offsetX, offsetY, scaledW, scaledH);
                    Raylib.DrawTexturePro(_introTexture, sourceRec, destRec, Vector2.Zero, 0f, new Color(255, 255, 255, (int)(255 * alpha)));
                }
                else
                {
                    // Fallback se o arquivo PNG estiver ausente
                    string title = "ABYSSAL LEARNING";
                    int fs = 46;
                    int tw = Raylib.MeasureText(title, fs);
                    Raylib.DrawText(title, (screenW - tw) / 2, (screenH - fs) / 2, fs, new Color(0, 230, 255, (int)(255 * alpha)));
                }

                // The hint appears after the same 0.4 s delay HandleInput uses before a skip is
                // allowed, at 60% of the logo's opacity.
                if (_introTimer > 0.4f)
                {
                    string hint = Localization.Loc.T("Toque ou pressione qualquer tecla para continuar", "Tap or press any key to continue");
                    int fsHint = 14;
                    int hintW = Raylib.MeasureText(hint, fsHint);
                    float hintAlpha = alpha * 0.6f;
                    Raylib.DrawText(hint, (screenW - hintW) / 2, screenH - 40, fsHint, new Color(130, 160, 190, (int)(255 * hintAlpha)));
                }

                Raylib.EndDrawing();
                return;
            }

            Raylib.BeginDrawing();
            if (Mode == AppMode.Editor)
            {
                Editor.Render(config);
            }
            else
            {
                // Ambiente cinemático leve de ciência e aprendizado (Dy dinâmico de Pulso Solar)
                float light = (float)eco.EnvironmentCycles.LightLevel;
                Color bgColorNight = new Color(2, 6, 16, 255);
                Color bgColorDay = new Color(5, 14, 28, 255);
                // ColorLerp clamps LightLevel, so 0 gives the night colour, 1 the day colour, and
                // values outside that range stay at the nearer end.
                Color clearBackground = ColorLerp(bgColorNight, bgColorDay, light);

                Raylib.ClearBackground(clearBackground);

                // Everything until EndMode2D is in world coordinates. Draw order sets the
                // layering: background and stimuli, then obstacles, food, severed particles and
                // particles, then creatures, with the world frame on top.
                Raylib.BeginMode2D(_camera);
                DrawOceanEnvironment(eco, config);

                // Desenha estímulos ambientais (Vórtices Ciclônicos/Anticiclônicos)
                if (Graphics.RenderOceanStimuli)
                    DrawEnvironmentalStimuli(eco.Stimuli);

                DrawObstacles(eco.Obstacles);
                DrawPlankton(eco.Spawner.Pellets);
                DrawSeveredBiomassParticles(eco.Dismemberment.ActiveParticles);

                if (Graphics.RenderParticles)
                    eco.Particles.Render();

                // Frustum Culling através do cache LUT Zero-Alloc fora do loop
                Rectangle visibleBounds = GetVisibleWorldBounds(250f);

                // Desenho otimizado de criaturas, joints e bones
                CreatureAgent selectedAgent = null;
                // Alive creatures are checked for the selected id before the visibility test, so
                // the inspector can show a creature that is off screen.
                int count = eco.Creatures.Count;
                for (int i = 0; i < count; i++)
                {
                    var creature = eco.Creatures[i];
                    if (creature.IsAlive)
                    {
                        if (creature.Id == _selectedCreatureId)
                            selectedAgent = creature;

                        Vector2 centroid = ToRayVec(creature.GetCentroid());
                        // Culling tests only the centroid against the view widened by 250 world
                        // units, so a creature whose centre is just off screen is still drawn.
                        if (centroid.X < visibleBounds.X || centroid.X > visibleBounds.X + visibleBounds.Width ||
                            centroid.Y < visibleBounds.Y || centroid.Y > visibleBounds.Y + visibleBounds.Height)
                            continue;

                        DrawCreature(creature);
                    }
                }

                DrawWorldBounds(config);
                Raylib.EndMode2D();

                // HUD and modals are in screen space. Modals render after the bar and HUD so they
                // draw over them, and the species panel is drawn only when no modal is open.
                if (!IsHudHidden)
                {
                    DrawTopControlBar(eco, config);
                    DrawEcosystemHUD(eco, config);
                    DrawFloatingGuideButton();

                    // Detalhes do Indivíduo (Inspector Sidebar flutuante)
                    if (selectedAgent != null && !HasActiveModal)
                    {
                        DrawCreatureInspector(selectedAgent, eco, config);
                    }

                    // Modais Interativos
                    ConfigModal.Render(eco, config);
                    Legend.Render(config);
                    GraphModal.Render(eco.PhaseManager, config);
                    TreeModal.Render(eco, InspectorModal, config);
                    if (!HasActiveModal)
                        SpeciesPanel.Render(eco, config, ref _selectedCreatureId);

                    EventLogModal.Render(eco.EventLog, config);
                    InspectorModal.Render(eco, config);
                    PauseMenu.Render(eco, config, Graphics, ref _stepsPerFrame);
                    AudioModal.Render(config);

                    if (_toastTimer > 0)
                    {
                        // Counting down here ties the toast's life to frames drawn with the HUD
                        // showing.
                        _toastTimer -= Raylib.GetFrameTime();
                        DrawToastBanner();
                    }
                }
                else if (PauseMenu.IsVisible)
                {
                    // With the HUD hidden, an open pause menu is still drawn, so a menu opened
                    // from the touch controls while hidden stays visible.
                    PauseMenu.Render(eco, config, Graphics, ref _stepsPerFrame);
                }

                // Exibe o botão flutuante de ocultar/mostrar interface (touch otimizado). With the
                // HUD shown, the touch strip's pause button stands where it would, and the strip
                // has its own HUD toggle, so one press does one thing.
                bool touchStripShown = InputState.EffectiveInputMode == InputMode.Touch || InputState.ShowTouchOverlay;
                // With mouse or gamepad and no touch strip, the floating button is always drawn.
                if (IsHudHidden || !touchStripShown)
                    DrawFloatingHideHudButton();

                if (touchStripShown)
                {
                    // The overlay reports taps as action names. HandleTouchAction turns them into
                    // the same state changes the hotkeys make.
                    InputState.DrawTouchControlsOverlay((action) => HandleTouchAction(action, eco, config));
                }
            }

            // The gamepad cursor is drawn after all UI. The deferred tooltip comes last so it sits
            // on top of everything.
            if (InputState.EffectiveInputMode == InputMode.Gamepad)
                InputState.DrawVirtualCursorAndGlyphs();

            UIButton.RenderDeferredTooltip();
            Raylib.EndDrawing();
        }

        /// <summary>
        /// Maps touch overlay action names to state changes; an unknown name does nothing.
        /// </summary>
        private void HandleTouchAction(string action, EcosystemManager eco, SimulationConfig config)
        {
            switch (action)
            {
                case "Pause":
                    eco.IsPaused = !eco.IsPaused;
                    break;
                case "SpeedCycle":
                    // Speed cycles 1, 2, 4, 8, 16, 20 and back to 1. Any other value, such as 3 or
                    // 5, also goes to 1.
                    _stepsPerFrame = _stepsPerFrame switch
                    {
                        1 => 2,
                        2 => 4,
                        4 => 8,
                        8 => 16,
                        16 => 20,
                        _ => 1
                    };
                    break;
                case "ZoomIn":
                    // Zoom in multiplies by 1.25 and zoom out by 0.8, which are reciprocals, so
                    // one of each restores the zoom unless the 0.035..4 clamp stepped in. The
                    // target is unchanged, so these zoom about the screen centre, not a pointer.
                    _camera.Zoom = Math.Clamp(_camera.Zoom * 1.25f, 0.035f, 4.0f);
                    _followSelected = false;
                    break;
                case "ZoomOut":
                    _camera.Zoom = Math.Clamp(_camera.Zoom * 0.8f, 0.035f, 4.0f);
                    _followSelected = false;
                    break;
                case "ResetCamera":
                    ResetCamera(config);
                    break;
                case "Follow":
                    if (_selectedCreatureId != -1)
                    {
                        _followSelected = !_followSelected;
                    }
                    break;
                case "ToggleHud":
                    IsHudHidden = !IsHudHidden;
                    break;
                case "Inspect":
                {
                    var nextIns = !InspectorModal.IsVisible;
                    CloseAllModals();
                    InspectorModal.IsVisible = nextIns;
                    if (nextIns && _selectedCreatureId != -1)
                        InspectorModal.InspectedCreatureId = _selectedCreatureId;
                    break;
                }
                case "Legend":
                {
                    var next = !Legend.IsVisible;
                    CloseAllModals();
                    Legend.IsVisible = next;
                    break;
                }
                case "Menu":
                {
                    var next = !PauseMenu.IsVisible;
                    CloseAllModals();
                    PauseMenu.IsVisible = next;
                    // Menu ties the pause state to the menu: opening it pauses, closing it
                    // resumes.
                    eco.IsPaused = next;
                    break;
                }
            }
        }

        /// <summary>
        /// Unloads each texture that was loaded, then closes the window. The window shutdown is
        /// outside the try, so it runs even if an unload throws.
        /// </summary>
        public void Shutdown()
        {
            try
            {
                if (_introTextureLoaded && _introTexture.Id > 0)
                {
                    Raylib.UnloadTexture(_introTexture);
                    _introTextureLoaded = false;
                }
                if (_planktonTextureLoaded && _planktonTexture.Id > 0)
                {
                    Raylib.UnloadTexture(_planktonTexture);
                    _planktonTextureLoaded = false;
                }
                if (_meatTextureLoaded && _meatTexture.Id > 0)
                {
                    Raylib.UnloadTexture(_meatTexture);
                    _meatTextureLoaded = false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[Renderer] Shutdown textures note: {ex.Message}");
            }

            AppWindowManager.Shutdown();
        }

        /// <summary>
        /// Draws the world-space backdrop: a night-to-day fill over the world rectangle, soft
        /// caustic glows, biome tints that fade in with zoom, and upwelling zones when stimuli are
        /// on.
        /// </summary>
        private void DrawOceanEnvironment(EcosystemManager eco, SimulationConfig config)
        {
            int w = (int)config.WorldWidth;
            int h = (int)config.WorldHeight;

            // C. Ciclos Circadianos de Luz Solar (Noite vs Dia Bioluminescente)
            float light = (float)eco.EnvironmentCycles.LightLevel;
            Color surfaceColorNight = new Color(4, 12, 28, 255);
            Color surfaceColorDay = new Color(14, 38, 72, 255);
            Color abyssColorNight = new Color(2, 6, 16, 255);
            Color abyssColorDay = new Color(5, 14, 28, 255);

            Color surfaceColor = ColorLerp(surfaceColorNight, surfaceColorDay, light);
            // Both ends of the gradient shift from night to day with the same light level, so the
            // whole water column brightens together.
            Color abyssColor = ColorLerp(abyssColorNight, abyssColorDay, light);

            if (OperatingSystem.IsAndroid())
            {
                // OTIMIZAÇÃO GPU MOBILE: DrawRectangleGradientV é cego à câmera 2D e desperdiça
                // fill-rate de GPU no Android desenhando toda a tela (até 1280x720). Usa-se
                // um fundo sólido do mundo que respeita a câmera 2D (pan/zoom).
                Raylib.DrawRectangle(0, 0, w, h, surfaceColor);
            }
            else
            {
                // Vertical gradient from the surface colour at the top of the world to the abyss
                // colour at the bottom.
                Raylib.DrawRectangleGradientV(0, 0, w, h, surfaceColor, abyssColor);
            }

            // Camada de água 2D estática = luz solar emanando da superfície com ondas de geometria estática.
            DrawSoftWaterCaustics(w, h, light);

            // Biomas Selvagens dinâmicos (aparecem apenas com zoom-in na escala de 60%)
            float fitW = (float)Raylib.GetScreenWidth() / w;
            float fitH = (float)Raylib.GetScreenHeight() / h;
            float fitZoom = Math.Min(fitW, fitH);
            // biomeAlpha goes from 0 at 0.65 of the fit zoom to 1 at 1.45 of it. With a fit of
            // 0.1: zoom 0.065 gives 0, zoom 0.1 gives (0.1 - 0.065) / 0.08 = 0.44, and 0.145 or
            // more gives 1. The 0.0001 keeps the divisor above zero.
            float biomeAlpha = Math.Clamp((_camera.Zoom - (fitZoom * 0.65f)) / (fitZoom * 0.8f + 0.0001f), 0f, 1f);

            // The biome areas are fixed fractions of the world. The reef covers the right 42% of
            // the top 68%, the kelp the left half between 40% and 68% of the height, and the
            // trench the bottom 32%.
            if (biomeAlpha > 0.005f)
            {
                // Bioma 1: Recife de Corais (Coral Reef) - Bioluminescência Verde-Azulado Óptico
                Raylib.DrawRectangle((int)(w * 0.58), 0, (int)(w * 0.42), (int)(h * 0.68), new Color(0, 180, 200, (int)(12 * biomeAlpha)));
                // The label's y is 30 scaled by world width over 12000, kept between 15 and 30.
                UITheme.DrawText(Localization.Loc.T("BIOMA: RECIFE DE CORAIS", "BIOME: CORAL REEF"), (int)(w * 0.60), (int)(30 * Math.Clamp(w / 12000.0, 0.5, 1.0)), 14, new Color(0, 210, 230, (int)(45 * biomeAlpha)));

                // Bioma 2: Floresta de Kelp e Algas (Kelp Forest) - Verdes de Crescimento
                Raylib.DrawRectangle(0, (int)(h * 0.40), (int)(w * 0.50), (int)(h * 0.28), new Color(20, 160, 80, (int)(14 * biomeAlpha)));
                UITheme.DrawText(Localization.Loc.T("BIOMA: FLORESTA DE KELP", "BIOME: KELP FOREST"), 30, (int)(h * 0.42), 14, new Color(40, 200, 100, (int)(45 * biomeAlpha)));

                // Bioma 3: Planície Abissal (Abyssal Trench) - Sombras Profundas
                Raylib.DrawRectangle(0, (int)(h * 0.68), w, (int)(h * 0.32), new Color(8, 4, 18, (int)(50 * biomeAlpha)));
                UITheme.DrawText(Localization.Loc.T("BIOMA: FOSSA ABISSAL & RESPIRADOUROS", "BIOME: ABYSSAL TRENCH & VENTS"), 30, (int)(h * 0.70), 14, new Color(220, 80, 40, (int)(45 * biomeAlpha)));

                // Título Superior
                UITheme.DrawText(Localization.Loc.T("BIOMA: ÁGUAS PELÁGICAS", "BIOME: PELAGIC WATERS"), 30, (int)(30 * Math.Clamp(w / 12000.0, 0.5, 1.0)), 14, new Color(100, 180, 255, (int)(40 * biomeAlpha)));
            }

            // Desenha fontes de Upwelling se os estímulos forem visíveis
            if (Graphics.RenderOceanStimuli)
            {
                // Each upwelling zone is a translucent disc plus an outline at the same radius
                // with 70% of its alpha.
                foreach (var spot in eco.Spawner.UpwellingZones)
                {
                    Color rayColor = new Color(30, 180, 220, 35);
                    Raylib.DrawCircleV(ToRayVec(spot.Center), (float)spot.Radius, rayColor);
                    Raylib.DrawCircleLines((int)spot.Center.X, (int)spot.Center.Y, (float)spot.Radius, Raylib.ColorAlpha(rayColor, 0.7f));
                }
            }
        }

        /// <summary>
        /// Three large radial glows near the surface whose radii swing with animation time. They
        /// are skipped when glow effects are off, on Android, or when light is 0.05 or less. Their
        /// alpha scales with light, so 14 × 0.5 = 7 at half light.
        /// </summary>
        private void DrawSoftWaterCaustics(int w, int h, float light)
        {
            // Ambientação oceânica leve com ondas suaves azuis
            if (!Graphics.RenderAurasAndGlow || light <= 0.05f || OperatingSystem.IsAndroid()) return;

            // Sizes scale with world width, kept within 0.333..1.5. A 6000-wide world gives 0.5,
            // so the base radius is 600 units.
            float screenScale = Math.Clamp(w / 12000f, 0.333f, 1.5f);
            float swing = FastMathLUT.Sin((float)(_animationTime * 0.45)) * 60f * screenScale;

            Raylib.DrawCircleGradient((int)(w * 0.25f), (int)(120 * screenScale), (1200f * screenScale) + swing, new Color(0, 160, 220, (int)(14 * light)), new Color(0, 160, 220, 0));
            Raylib.DrawCircleGradient((int)(w * 0.75f), (int)(180 * screenScale), (1200f * screenScale) - swing, new Color(0, 190, 210, (int)(14 * light)), new Color(0, 190, 210, 0));
            Raylib.DrawCircleGradient((int)(w * 0.50f), (int)(h * 0.35f), (1200f * screenScale) + swing, new Color(15, 150, 80, (int)(10 * light)), new Color(15, 150, 80, 0));
        }

        /// <summary>
        /// Draws each eddy as two outlines, at full and at 60% radius. Positive angular velocity is
        /// cyan; zero or negative is amber.
        /// </summary>
        private void DrawEnvironmentalStimuli(EnvironmentalStimuli stimuli)
        {
            // A. Desenha Vórtices Ciclônicos e Anticiclônicos com trilhas magnéticas opacas quase transparentes
            foreach (var eddy in stimuli.Eddies)
            {
                Vector2 center = ToRayVec(eddy.Center);
                float radius = (float)eddy.Radius;
                // Usa azul ciano para ciclônico, âmbar para anticiclônico
                Color vortexColor = eddy.AngularVelocity > 0 ? new Color(0, 210, 255, 30) : new Color(255, 140, 0, 30);
                Raylib.DrawCircleLines((int)center.X, (int)center.Y, radius, vortexColor);
                Raylib.DrawCircleLines((int)center.X, (int)center.Y, radius * 0.6f, Raylib.ColorAlpha(vortexColor, 0.5f));
            }
        }

        /// <summary>
        /// Three looks by type. Deep vents get a heat glow, a dark body and an orange core; coral
        /// reefs a green body with a bright rim; any other type uses the dark rock style.
        /// </summary>
        private void DrawObstacles(List<OceanObstacle> obstacles)
        {
            foreach (var obs in obstacles)
            {
                Vector2 pos = ToRayVec(obs.Position);
                float r = (float)obs.Radius;

                if (obs.Type == ObstacleType.DeepVent)
                {
                    // Chaminé geotérmica abissal com glow de calor
                    Raylib.DrawCircleGradient((int)pos.X, (int)pos.Y, r * 1.4f, new Color(255, 69, 0, 50), new Color(255, 69, 0, 0));
                    Raylib.DrawCircleV(pos, r, new Color(40, 25, 20, 255));
                    Raylib.DrawCircleLines((int)pos.X, (int)pos.Y, r, new Color(255, 90, 30, 255));
                    Raylib.DrawCircleV(pos, r * 0.6f, new Color(200, 50, 20, 255));
                }
                else if (obs.Type == ObstacleType.CoralReef)
                {
                    // Recife de coral tático de alta visibilidade (Verde claro/Turquesa contrasta com fundo azul escuro)
                    Raylib.DrawCircleV(pos, r, new Color(20, 85, 45, 255));
                    Raylib.DrawCircleLines((int)pos.X, (int)pos.Y, r, new Color(0, 230, 118, 255));
                    Raylib.DrawCircleV(pos, r * 0.7f, new Color(15, 65, 35, 255));
                }
                else
                {
                    // Rocha padrão escura
                    Raylib.DrawCircleV(pos, r, new Color(35, 45, 60, 255));
                    Raylib.DrawCircleLines((int)pos.X, (int)pos.Y, r, new Color(75, 95, 120, 255));
                    Raylib.DrawCircleV(pos, r * 0.7f, new Color(25, 35, 48, 255));
                }
            }
        }

        /// <summary>
        /// Draws food pellets in world space, skipping consumed ones and any outside the view
        /// widened by 60 units. Meat and plankton each use their texture if it loaded, and
        /// otherwise draw circles whose outlines appear only at zoom 0.5 or more.
        /// </summary>
        private void DrawPlankton(List<FoodPellet> pellets)
        {
            // After the first attempt both loaders do nothing, so calling them every frame only
            // costs the flag checks.
            EnsurePlanktonTexture();
            EnsureMeatTexture();
            float pulse = Graphics.RenderFoodPulsing ? FastMathLUT.Sin((float)(_animationTime * 4.0)) * 0.8f : 0f;

            // Zero-Heap-Allocation e Frustum Culling do mundo (fora do loop de iteração)
            Rectangle visibleBounds = GetVisibleWorldBounds(60f);

            // Otimização Mobile: Se a câmera estiver muito distante (zoom < 0.75), desativa halos/quads secundários na GPU
            bool drawPelletGlowHalo = Graphics.RenderFoodPulsing && _camera.Zoom >= 0.75f;

            // Itera diretamente pela lista de partículas para zero alocações
            int count = pellets.Count;
            for (int i = 0; i < count; i++)
            {
                var p = pellets[i];
                if (p.IsConsumed) continue;

                Vector2 pos = ToRayVec(p.Position);

                // Algoritmo de Frustum Culling: Pula o desenho de plâncton que está fora da zona visível da câmera
                if (pos.X < visibleBounds.X || pos.X > visibleBounds.X + visibleBounds.Width ||
                    pos.Y < visibleBounds.Y || pos.Y > visibleBounds.Y + visibleBounds.Height)
                {
                    continue;
                }

                if (p.Type == FoodType.Meat)
                {
                    float meatPulse = Graphics.RenderFoodPulsing ? FastMathLUT.Sin(_animationTime * 5.5f) * 0.8f : 0f;
                    // Meat radius grows with energy within 3.5..10.5. Energy 20 gives 2.8 + 3.2 =
                    // 6.0 plus the pulse; energy 60 gives 11.6, which is clamped to 10.5. The
                    // texture is drawn 2.2 times that radius wide.
                    float r = Math.Clamp((float)(p.Energy * 0.14) + 3.2f + meatPulse, 3.5f, 10.5f);
                    float desiredSize = r * 2.2f;

                    // Desenha halo/glow quente subjacente da carniça (Vermelho)
                    if (drawPelletGlowHalo)
                    {
                        Raylib.DrawCircleV(pos, r * 1.6f, new Color(255, 30, 45, 35));
                    }

                    // Desenha textura de carniça meat.png
                    if (_meatTexture.Id > 0)
                    {
                        // Rectangle em zero heap-allocation (stack)
                        var source = new Rectangle(0f, 0f, _meatTexture.Width, _meatTexture.Height);
                        // Setting the origin to half the size centres the texture on the pellet
                        // instead of placing its top-left corner there.
                        var dest = new Rectangle(pos.X, pos.Y, desiredSize, desiredSize);
                        var origin = new Vector2(desiredSize * 0.5f, desiredSize * 0.5f);
                        Raylib.DrawTexturePro(_meatTexture, source, dest, origin, 0f, Color.White);
                    }
                    else
                    {
                        // Fallback procedural bioluminescente de carniça (Vermelho)
                        Raylib.DrawCircleV(pos, r, new Color(225, 35, 45, 240));
                        if (_camera.Zoom >= 0.5f)
                        {
                            Raylib.DrawCircleLines((int)pos.X, (int)pos.Y, r, new Color(130, 10, 20, 255));
                            Raylib.DrawCircleV(pos, r * 0.35f, new Color(255, 120, 130, 230));
                        }
                    }
                }
                else
                {
                    // Plâncton vegetativo verde
                    float r = 3.0f + pulse * 0.7f;

                    // Plankton radius is 3 plus 0.7 times the shared pulse, so a pulse of 0.5
                    // gives 3.35; with pulsing off it stays at 3. Unlike meat, it does not depend
                    // on energy.
                    if (_planktonTexture.Id > 0)
                    {
                        // Efeito varal do mundo: tamanho constante de textura na tela em todos os zooms para evitar picotes ou linhas de cprimentos diferentes!
                        float desiredSize = r * 2.3f; // Tamanho fixo baseado no raio do plâncton
                        if (drawPelletGlowHalo)
                        {
                            Raylib.DrawCircleV(pos, r * 1.5f, new Color(0, 255, 128, 30));
                        }
                        // Rectangle em zero heap-allocation (stack)
                        var source = new Rectangle(0f, 0f, _planktonTexture.Width, _planktonTexture.Height);
                        var dest = new Rectangle(pos.X, pos.Y, desiredSize, desiredSize);
                        var origin = new Vector2(desiredSize * 0.5f, desiredSize * 0.5f);
                        Raylib.DrawTexturePro(_planktonTexture, source, dest, origin, 0f, Color.White);
                    }
                    else
                    {
                        // Fallback procedural
                        Raylib.DrawCircleV(pos, r, new Color(80, 240, 100, 230));
                        if (_camera.Zoom >= 0.5f)
                        {
                            Raylib.DrawCircleLines((int)pos.X, (int)pos.Y, r, new Color(20, 120, 40, 255));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Severed limb particles: consumed and off-view ones are skipped, and the rest are drawn
        /// as discs of fixed 5.5-unit radius.
        /// </summary>
        private void DrawSeveredBiomassParticles(List<SeveredBiomassParticle> particles)
        {
            // Frustum Culling da janela visível para evitar loops desnecessários em partículas fora da tela
            Rectangle visibleBounds = GetVisibleWorldBounds(50f);

            foreach (var p in particles)
            {
                if (p.IsConsumed) continue;

                Vector2 pos = ToRayVec(p.Position);

                // Pula partículas fora da zona de visão cinemática
                if (pos.X < visibleBounds.X || pos.X > visibleBounds.X + visibleBounds.Width ||
                    pos.Y < visibleBounds.Y || pos.Y > visibleBounds.Y + visibleBounds.Height)
                {
                    continue;
                }

                // Carniça decaindo escurece com a idade
                float alpha = (float)Math.Clamp(p.LifeTime / 5.0, 0.0, 1.0);
                Raylib.DrawCircleV(pos, 5.5f, Raylib.ColorAlpha(new Color(240, 70, 70, 255), alpha));
                Raylib.DrawCircleLines((int)pos.X, (int)pos.Y, 5.5f, Raylib.ColorAlpha(White, alpha));
            }
        }

        private void DrawWorldBounds(SimulationConfig config)
        {
            Rectangle worldRect = new Rectangle(0f, 0f, (float)config.WorldWidth, (float)config.WorldHeight);
            // The strobe is the sine lookup × 0.15 + 0.85, so the frame's alpha wavers around 85%
            // of its base value.
            float strobeAlpha = FastMathLUT.Sin(_animationTime * 1.8f) * 0.15f + 0.85f;
            Raylib.DrawRectangleLinesEx(worldRect, 2.5f, new Color(0, 200, 245, (int)(110 * strobeAlpha)));

            // Corner brackets are 4% of the world width, capped at 120: a 2000-wide world gets
            // 80-unit brackets.
            float len = Math.Min(120f, (float)config.WorldWidth * 0.04f);
            Color cornerColor = new Color(0, 235, 255, (int)(180 * strobeAlpha));

            // Top Left
            Raylib.DrawLineEx(new Vector2(0f, 0f), new Vector2(len, 0f), 3.5f, cornerColor);
            Raylib.DrawLineEx(new Vector2(0f, 0f), new Vector2(0f, len), 3.5f, cornerColor);
            // Top Right
            Raylib.DrawLineEx(new Vector2((float)config.WorldWidth, 0f), new Vector2((float)config.WorldWidth - len, 0f), 3.5f, cornerColor);
            Raylib.DrawLineEx(new Vector2((float)config.WorldWidth, 0f), new Vector2((float)config.WorldWidth, len), 3.5f, cornerColor);
            // Bottom Left
            Raylib.DrawLineEx(new Vector2(0f, (float)config.WorldHeight), new Vector2(len, (float)config.WorldHeight), 3.5f, cornerColor);
            Raylib.DrawLineEx(new Vector2(0f, (float)config.WorldHeight), new Vector2(0f, (float)config.WorldHeight - len), 3.5f, cornerColor);
            // Bottom Right
            Raylib.DrawLineEx(new Vector2((float)config.WorldWidth, (float)config.WorldHeight), new Vector2((float)config.WorldWidth - len, (float)config.WorldHeight), 3.5f, cornerColor);
            Raylib.DrawLineEx(new Vector2((float)config.WorldWidth, (float)config.WorldHeight), new Vector2((float)config.WorldWidth, (float)config.WorldHeight - len), 3.5f, cornerColor);
        }

        /// <summary>
        /// Draws one creature. Species 3 gets the player glow and, when zoomed far out, a marker.
        /// The body is drawn by OptimizedRenderer. Unless the LOD is Far, an HP bar and an
        /// amputation tag appear above the centroid.
        /// </summary>
        private void DrawCreature(CreatureAgent creature)
        {
            Color speciesColor = GetSpeciesColor(creature.SpeciesId);
            Vector2 centroid = ToRayVec(creature.GetCentroid());

            // Halo glow náutico sutil para o jogador
            if (creature.SpeciesId == 3 && Graphics.RenderAurasAndGlow)
            {
                // The aura radius is 19 plus 2 times the sine lookup of animation time × 4, so the
                // ring breathes around 19 units.
                float auraPulse = FastMathLUT.Sin((float)(_animationTime * 4.0)) * 2.0f + 19.0f;
                Raylib.DrawCircleLines((int)centroid.X, (int)centroid.Y, auraPulse, new Color(0, 210, 245, 36));

                // Otimização Mobile: Apenas desenha indicador de seta do jogador se a criatura do jogador estiver visível no zoom afastado (muito longe, << 15%)
                // Se estiver com zoom médio/perto, a própria cor ciano semitransparente e o halo de 0.75% da matriz 3 já identificam o player organism órgão de sobra,
                // economizando até 50% de Draw Calls de triângulos/sprites adicionais na GPU para o jogador principal.
                if (_camera.Zoom < 0.20f)
                {
                    Vector2 crown = new Vector2(centroid.X, centroid.Y - 22f);
                    Raylib.DrawTriangle(new Vector2(crown.X, crown.Y - 5), new Vector2(crown.X - 3.5f, crown.Y), new Vector2(crown.X + 3.5f, crown.Y), new Color(255, 215, 0, 75));
                }
            }

            // Responsividade Zoom-Aware e desenhos polimórficos (delegado ao OptimizedRenderer)
            OptimizedRenderer.DrawCreatureOptimized(creature, speciesColor, _camera.Zoom, _selectedCreatureId, _animationTime, Graphics);

            // HP bar flutuante
            var lodLevel = OptimizedRenderer.PerfConfig.EvaluateLOD(_camera.Zoom);
            if (lodLevel != LODLevel.Far)
            {
                // Fill is energy over 260, clamped to 0..1, across a 32-unit bar. Energy 100 gives
                // 0.385, 12 units of gold. Above 0.5 the fill is green; at 0.25 or below it is
                // red.
                float healthRatio = (float)Math.Clamp(creature.Metabolism.Energy / 260.0, 0.0, 1.0);
                Vector2 barPos = new Vector2(centroid.X - 16f, centroid.Y - 24f);
                Raylib.DrawRectangle((int)barPos.X, (int)barPos.Y, 32, 4, new Color(20, 25, 30, 200));
                Color hpColor = healthRatio > 0.5f ? Green : (healthRatio > 0.25f ? Gold : Red);
                Raylib.DrawRectangle((int)barPos.X, (int)barPos.Y, (int)(32f * healthRatio), 4, hpColor);

                // Ícone SVG de Amputação de membros se houver dismemberment
                if (creature.HasAmputations)
                {
                    IconSystem.DrawIcon(IconType.Lightning, new System.Numerics.Vector2(centroid.X - 28f, centroid.Y - 31f), 10f, Red, 2.0f);
                    UITheme.DrawText(Localization.Loc.T("AMPUTADO", "AMPUTATED"), (int)centroid.X - 20, (int)centroid.Y - 36, 10, Red);
                }
            }
        }

        /// <summary>
        /// Draws the MORE popover under the compact top bar and runs its nine buttons; each button
        /// does its action and closes the popover. The height fits nine rows: on desktop 9 × (26 +
        /// 3) + 16 = 277 pixels.
        /// </summary>
        private void DrawMoreActionsPopover(EcosystemManager eco, SimulationConfig config, int startX, int startY)
        {
            if (!_isMoreActionsOpen) return;

            bool isMobileHUD = OperatingSystem.IsAndroid();
            int width = isMobileHUD ? 370 : 210;
            int btnH = isMobileHUD ? 50 : 26;
            int spacing = isMobileHUD ? 5 : 3;
            int height = 9 * (btnH + spacing) + 16;

            int screenW = Raylib.GetScreenWidth();
            // Clamping keeps the popover 8 pixels inside both screen edges, even when the MORE
            // button is near the right side.
            int x = Math.Clamp(startX, 8, screenW - width - 8);
            int y = startY;

            Rectangle bgRect = new Rectangle(x, y, width, height);

            // Evita que o clique que abriu/renderizou este popup feche-o na mesma passagem de desenho da GPU
            if (_moreActionsJustOpenedFrames > 0)
            {
                // For 4 frames after opening, outside clicks are ignored. After that, a press or
                // tap outside the rectangle closes it before any button is drawn.
                _moreActionsJustOpenedFrames--;
            }
            else
            {
                Vector2 mouse = InputState.EffectiveInputMode == InputMode.Touch ? InputState.PointerPosition : Raylib.GetMousePosition();
                bool clickOutside = InputState.EffectiveInputMode == InputMode.Touch
                    ? (InputState.IsTapOccurred && !Raylib.CheckCollisionPointRec(InputState.TapPosition, bgRect))
                    : (Raylib.IsMouseButtonPressed(MouseButton.Left) && !Raylib.CheckCollisionPointRec(mouse, bgRect));

                // Fecha ao clicar fora do popover
                if (clickOutside)
                {
                    _isMoreActionsOpen = false;
                    return;
                }
            }

            Raylib.DrawRectangleRounded(bgRect, 0.05f, 6, UITheme.BgPanelAlt);
            Raylib.DrawRectangleRoundedLines(bgRect, 0.05f, 6, 1.2f, UITheme.BorderCyan);

            int currY = y + 8;
            int btnW = width - 16;
            int btnX = x + 8;
            int fs = isMobileHUD ? UITheme.FontSizeSmall : UITheme.FontSizeSmall;

            // 1. Modo
            string modeLabel = eco.PhaseManager.IsGenerationalMode
                ? Localization.Loc.T("MODO: GERAÇÃO (Mudar p/ Contínuo)", "MODE: GENERATION (Switch to Cont)")
                : Localization.Loc.T("MODO: CONTÍNUO (Mudar p/ Geração)", "MODE: CONTINUOUS (Switch to Gen)");
            IconType modeIcon = eco.PhaseManager.IsGenerationalMode ? IconType.Infinity : IconType.Clock;
            Color modeColor = eco.PhaseManager.IsGenerationalMode ? UITheme.AccentGreen : UITheme.AccentCyan;

            // UIButton.Draw draws the button and returns true on a click in this frame, so these
            // actions run during Render.
            if (UIButton.Draw(new Rectangle(btnX, currY, btnW, btnH), modeLabel, modeIcon, false, false, modeColor, null, fs, ButtonLayout.IconAndText))
            {
                eco.PhaseManager.ToggleMode();
                _isMoreActionsOpen = false;
            }
            currY += btnH + spacing;

            // 2. Forçar Próxima Época
            if (UIButton.Draw(new Rectangle(btnX, currY, btnW, btnH), Localization.Loc.T("FORÇAR PRÓXIMA ÉPOCA", "FORCE NEXT EPOCH"), IconType.Dna, false, false, UITheme.AccentGold, null, fs, ButtonLayout.IconAndText))
            {
                eco.ExecuteEpochTransition();
                _isMoreActionsOpen = false;
            }
            currY += btnH + spacing;

            // 3. Alimento
            if (UIButton.Draw(new Rectangle(btnX, currY, btnW, btnH), Localization.Loc.T("+COM (+25 Plâncton)", "+FOOD (+25 Plankton)"), IconType.Food, false, false, UITheme.AccentGreen, null, fs, ButtonLayout.IconAndText))
            {
                // Food is always placed at the centre of the world, wherever the camera is.
                Vector2D center = new Vector2D(config.WorldWidth * 0.5, config.WorldHeight * 0.5);
                eco.SpawnFoodCluster(center, 25);
                _isMoreActionsOpen = false;
            }
            currY += btnH + spacing;

            // 4. Spawn de Fauna Jogador (+5 Criaturas do Jogador)
            if (UIButton.Draw(new Rectangle(btnX, currY, btnW, btnH), Localization.Loc.T("+JOG (+5 Criaturas Jogador)", "+PLAYER (+5 Player Creatures)"), IconType.Plus, false, false, UITheme.AccentGold, null, fs, ButtonLayout.IconAndText))
            {
                eco.SpawnPlayerCreatures(5);
                _isMoreActionsOpen = false;
            }
            currY += btnH + spacing;

            // 5. Spawn de Fauna Nativa (+10 Criaturas Nativas)
            if (UIButton.Draw(new Rectangle(btnX, currY, btnW, btnH), Localization.Loc.T("+NAT (+10 Fauna Nativa)", "+NATIVE (+10 Native Fauna)"), IconType.Plus, false, false, UITheme.AccentCyan, null, fs, ButtonLayout.IconAndText))
            {
                eco.SpawnNativeCreatures(10);
                _isMoreActionsOpen = false;
            }
            currY += btnH + spacing;

            // 6. Painel de Espécies (Toggle)
            if (UIButton.Draw(new Rectangle(btnX, currY, btnW, btnH), Localization.Loc.T("ESPEC (Painel de Espécies)", "SPECIES (Species Panel)"), IconType.List, false, false, UITheme.AccentCyan, null, fs, ButtonLayout.IconAndText))
            {
                SpeciesPanel.IsVisible = !SpeciesPanel.IsVisible;
                _isMoreActionsOpen = false;
            }
            currY += btnH + spacing;

            // 7. Log de Eventos
            if (UIButton.Draw(new Rectangle(btnX, currY, btnW, btnH), Localization.Loc.T("LOGS (Histórico de Eventos)", "LOGS (Event History)"), IconType.Info, false, false, UITheme.AccentGold, null, fs, ButtonLayout.IconAndText))
            {
                CloseAllModals();
                EventLogModal.IsVisible = true;
                _isMoreActionsOpen = false;
            }
            currY += btnH + spacing;

            // 8. Trocar Idioma
            string langLabel = Localization.Loc.T("IDIOMA: PORTUGUÊS (Mudar p/ EN)", "LANGUAGE: ENGLISH (Switch to PT)");
            if (UIButton.Draw(new Rectangle(btnX, currY, btnW, btnH), langLabel, IconType.None, false, false, UITheme.AccentCyan, null, fs, ButtonLayout.IconAndText))
            {
                Localization.Loc.ToggleLanguage();
                _isMoreActionsOpen = false;
            }
            currY += btnH + spacing;

            // 9. Reset
            if (UIButton.Draw(new Rectangle(btnX, currY, btnW, btnH), Localization.Loc.T("RESET POPULAÇÃO", "RESET POPULATION"), IconType.Reset, false, false, UITheme.AccentCrimson, null, fs, ButtonLayout.IconAndText))
            {
                // The popover's reset passes a null template and false, unlike the editor
                // hand-off, which passes the editor's template and true.
                eco.ResetPopulation(null, false);
                _isMoreActionsOpen = false;
            }
        }

        /// <summary>
        /// Lays out the top bar from both ends. Left-side controls advance currentX, right-side
        /// controls step rightX back, and the telemetry card fills the space left between them. On
        /// Android, or on windows narrower than 1350 pixels, the compact layout hides several
        /// buttons and offers the MORE popover instead.
        /// </summary>
        private void DrawTopControlBar(EcosystemManager eco, SimulationConfig config)
        {
            int w = Raylib.GetScreenWidth();
            int h = Raylib.GetScreenHeight();
            bool isMobileHUD = OperatingSystem.IsAndroid();
            int barH = isMobileHUD ? 74 : 52;
            int controlH = isMobileHUD ? 58 : 34;
            int ctrlY = isMobileHUD ? 8 : 9;
            int gap = isMobileHUD ? 6 : 4;

            // Painel superior integrado com design escalável
            Raylib.DrawRectangle(0, 0, w, barH, UITheme.BgPanel);
            Raylib.DrawLine(0, barH, w, barH, UITheme.BorderSubtle);

            int currentX = 8;
            bool isCompact = isMobileHUD || w < 1350;
            // While a modal is open, every bar button is drawn dimmed.
            bool dimmed = HasActiveModal;

            // --- Box 1: Custom Genome templates (Editor) ---
            int editorW = isCompact ? (isMobileHUD ? 112 : 62) : (isMobileHUD ? 120 : 76);
            if (UIButton.Draw(new Rectangle(currentX, ctrlY, editorW, controlH), Localization.Loc.T("MODELO", "EDITOR"), IconType.Model, false, dimmed, UITheme.AccentCyan, Localization.Loc.T("Abrir Editor de Criaturas", "Open Creature Editor"), 0, ButtonLayout.IconAndText))
            {
                // Returning to the editor loads the ecosystem's active template, so editing starts
                // from the design now running.
                Editor.LoadTemplate(eco.ActiveTemplate);
                Mode = AppMode.Editor;
                AudioManager.SwitchTrack(BackgroundMusicTrack.Editor, eco.Config);
            }
            currentX += editorW + gap;

            // --- Box 2: Configuração das Cotas & Época ---
            int configW = isCompact ? (isMobileHUD ? 104 : 58) : (isMobileHUD ? 110 : 70);
            if (UIButton.Draw(new Rectangle(currentX, ctrlY, configW, controlH), Localization.Loc.T("CONFIG", "CONFIG"), IconType.Config, false, dimmed, UITheme.AccentViolet, Localization.Loc.T("Cotas de Spawn e Época [C]", "Spawn Quotas & Epoch [C]"), 0, ButtonLayout.IconAndText))
            {
                var next = !ConfigModal.IsVisible;
                CloseAllModals();
                ConfigModal.IsVisible = next;
            }
            currentX += configW + gap;

            // --- Box 3: Inspetor ---
            int inspectW = isCompact ? (isMobileHUD ? 96 : 54) : (isMobileHUD ? 102 : 64);
            if (UIButton.Draw(new Rectangle(currentX, ctrlY, inspectW, controlH), Localization.Loc.T("INSP", "INSP"), IconType.Eye, InspectorModal.IsVisible, dimmed, UITheme.AccentGreen, Localization.Loc.T("Inspetor Neural & Biomecânico [I]", "Neural & Biomechanical Inspector [I]"), 0, ButtonLayout.IconAndText))
            {
                var next = !InspectorModal.IsVisible;
                CloseAllModals();
                InspectorModal.IsVisible = next;
                if (next && _selectedCreatureId != -1)
                {
                    InspectorModal.InspectedCreatureId = _selectedCreatureId;
                }
            }
            currentX += inspectW + gap;

            // --- Box Essenciais de simulação (+COM, +NAT, Modo, Época) - ESCONDIDOS NO ANDROID ---
            if (!isCompact)
            {
                int comW = isMobileHUD ? 96 : 64;
                if (UIButton.Draw(new Rectangle(currentX, ctrlY, comW, controlH), Localization.Loc.T("+COM", "+FOOD"), IconType.Food, false, dimmed, UITheme.AccentGreen, Localization.Loc.T("Injetar Plâncton (+25)", "Inject Plankton (+25)"), 0, ButtonLayout.IconAndText))
                {
                    Vector2D center = new Vector2D(config.WorldWidth * 0.5, config.WorldHeight * 0.5);
                    eco.SpawnFoodCluster(center, 25);
                }
                currentX += comW + gap;

                int playW = isMobileHUD ? 92 : 60;
                if (UIButton.Draw(new Rectangle(currentX, ctrlY, playW, controlH), Localization.Loc.T("+JOG", "+PLAY"), IconType.Plus, false, dimmed, UITheme.AccentGold, Localization.Loc.T("Injetar +5 Criaturas do Jogador", "Inject +5 Player Creatures"), 0, ButtonLayout.IconAndText))
                {
                    eco.SpawnPlayerCreatures(5);
                }
                currentX += playW + gap;

                int natW = isMobileHUD ? 92 : 60;
                if (UIButton.Draw(new Rectangle(currentX, ctrlY, natW, controlH), Localization.Loc.T("+NAT", "+NAT"), IconType.Plus, false, dimmed, UITheme.AccentCyan, Localization.Loc.T("Injetar +10 Fauna Nativa", "Inject +10 Native Fauna"), 0, ButtonLayout.IconAndText))
                {
                    eco.SpawnNativeCreatures(10);
                }
                currentX += natW + gap;

                string modeStr = eco.PhaseManager.IsGenerationalMode ? Localization.Loc.T("GERAÇÃO", "GENERATION") : Localization.Loc.T("CONTÍNUO", "CONTINUOUS");
                IconType modeIcon = eco.PhaseManager.IsGenerationalMode ? IconType.Infinity : IconType.Clock;
                Color modeColor = eco.PhaseManager.IsGenerationalMode ? UITheme.AccentGreen : UITheme.AccentCyan;
                int modeW = isMobileHUD ? 116 : 76;
                if (UIButton.Draw(new Rectangle(currentX, ctrlY, modeW, controlH), modeStr, modeIcon, false, dimmed, modeColor, Localization.Loc.T("Alternar Modo Geracional/Contínuo [G]", "Toggle Generational/Continuous Mode [G]"), 0, ButtonLayout.IconAndText))
                {
                    eco.PhaseManager.ToggleMode();
                }
                currentX += modeW + gap;

                int epochW = isMobileHUD ? 96 : 64;
                if (UIButton.Draw(new Rectangle(currentX, ctrlY, epochW, controlH), Localization.Loc.T("ÉPOCA", "EPOCH"), IconType.Dna, false, dimmed, UITheme.AccentGold, Localization.Loc.T("Forçar Próxima Época [N]", "Force Next Epoch [N]"), 0, ButtonLayout.IconAndText))
                {
                    eco.ExecuteEpochTransition();
                }
                currentX += epochW + gap;

                int resetW = isMobileHUD ? 88 : 56;
                if (UIButton.Draw(new Rectangle(currentX, ctrlY, resetW, controlH), Localization.Loc.T("RESET", "RESET"), IconType.Reset, false, dimmed, UITheme.AccentCrimson, Localization.Loc.T("Reiniciar População", "Reset Population"), 0, ButtonLayout.IconAndText))
                {
                    eco.ResetPopulation(null, false);
                }
                currentX += resetW + gap;
            }

            // --- Box Velocidade integrada (- x +) ---
            int spdMinusW = isMobileHUD ? 42 : 22;
            int spdValW = isMobileHUD ? 76 : 38;
            int spdPlusW = isMobileHUD ? 42 : 22;

            // The minus and plus buttons step by exactly one, so 5 becomes 4 or 6, unlike the
            // hotkeys that follow the 1-2-4-8-16-20 ladder. The middle button cycles that ladder
            // and wraps to 1.
            if (UIButton.Draw(new Rectangle(currentX, ctrlY, spdMinusW, controlH), "-", IconType.None, false, dimmed, default, Localization.Loc.T("Diminuir velocidade [-]", "Decrease speed [-]"), 0, ButtonLayout.IconAndText))
            {
                _stepsPerFrame = Math.Max(1, _stepsPerFrame - 1);
            }
            currentX += spdMinusW + 2;

            if (UIButton.Draw(new Rectangle(currentX, ctrlY, spdValW, controlH), $"{_stepsPerFrame}x", IconType.Speed, true, dimmed, UITheme.AccentGold, Localization.Loc.T("Velocidade da Simulação (Clique para ciclar)", "Simulation Speed (Click to cycle)"), 0, ButtonLayout.IconAndText))
            {
                _stepsPerFrame = _stepsPerFrame switch
                {
                    1 => 2,
                    2 => 4,
                    4 => 8,
                    8 => 16,
                    16 => 20,
                    _ => 1
                };
            }
            currentX += spdValW + 2;

            if (UIButton.Draw(new Rectangle(currentX, ctrlY, spdPlusW, controlH), "+", IconType.None, false, dimmed, default, Localization.Loc.T("Aumentar velocidade [+]", "Increase speed [+]"), 0, ButtonLayout.IconAndText))
            {
                _stepsPerFrame = Math.Min(PhysicsTimeStepManager.MaxSubStepsPerFrame, _stepsPerFrame + 1);
            }
            currentX += spdPlusW + gap;

            // --- Popover Expansible "MAIS" (Mobile) ou Botões Diretos (PC Laptop / PC Desktop) ---
            int moreBtnX = 0;

            if (isCompact)
            {
                int moreW = isMobileHUD ? 104 : 58;
                moreBtnX = currentX;
                if (UIButton.Draw(new Rectangle(currentX, ctrlY, moreW, controlH), Localization.Loc.T("MAIS", "MORE"), IconType.List, _isMoreActionsOpen, dimmed, UITheme.AccentCyan, Localization.Loc.T("Mais Ações do Ecossistema", "More Ecosystem Actions"), 0, ButtonLayout.IconAndText))
                {
                    _isMoreActionsOpen = !_isMoreActionsOpen;
                    if (_isMoreActionsOpen)
                    {
                        // Starts the grace period in which DrawMoreActionsPopover ignores outside
                        // clicks, so the click that opened it does not close it.
                        _moreActionsJustOpenedFrames = 4;
                    }
                }
                currentX += moreW + gap;
            }

            // --- Palco esquerdo/direito unificado ---
            int rightX = w - 8;

            // 1. Controles de Idioma (Direita extrema)
            int langW = isMobileHUD ? 74 : 54;
            rightX -= langW;
            string currL = Localization.Loc.IsEnglish ? "EN" : "PT";
            if (UIButton.Draw(new Rectangle(rightX, ctrlY, langW, controlH), currL, IconType.None, false, dimmed, UITheme.AccentCyan, Localization.Loc.T("Mudar Idioma (Português / Inglês)", "Change Language (English / Portuguese)"), 0, ButtonLayout.IconAndText))
            {
                Localization.Loc.ToggleLanguage();
            }
            rightX -= gap;

            // Som & Música (ao lado do idioma)
            rightX -= controlH;
            // The sound button closes the other modals and opens the audio modal; it does not
            // toggle.
            if (UIButton.Draw(new Rectangle(rightX, ctrlY, controlH, controlH), "", IconType.Sound, AudioModal.IsVisible, dimmed, UITheme.AccentGold, Localization.Loc.T("Som & Música", "Audio & Music"), 0, ButtonLayout.IconOnly))
            {
                CloseAllModals();
                AudioModal.IsVisible = true;
            }
            rightX -= gap;

            // 2. Menu / Pausar (Direita)
            int menuW = isCompact ? (isMobileHUD ? 110 : 56) : (isMobileHUD ? 116 : 64);
            rightX -= menuW;
            if (UIButton.Draw(new Rectangle(rightX, ctrlY, menuW, controlH), Localization.Loc.T("PAUSA", "PAUSE"), IconType.Pause, false, dimmed, UITheme.AccentGold, Localization.Loc.T("Pausar e Ajustar Gráficos [ESC]", "Pause & Settings [ESC]"), 0, ButtonLayout.IconAndText))
            {
                var next = !PauseMenu.IsVisible;
                CloseAllModals();
                PauseMenu.IsVisible = next;
                // Pause state follows the menu's visibility, as with the touch Menu action.
                eco.IsPaused = next;
            }

            // 3. Atalhos de Modais Secundários
            // Mobile não exibe "Céu/Tela", "Gráf", "Filog", "Espec" na barra superior (ficam no HUD ou / esquerdo flutuante)
            if (!isCompact)
            {
                // Tela cheia / Janela
                int fsW = 56;
                rightX -= fsW + gap;
                if (UIButton.Draw(new Rectangle(rightX, ctrlY, fsW, controlH), Localization.Loc.T("TELA", "SCREEN"), IconType.Fullscreen, false, dimmed, UITheme.AccentCyan, Localization.Loc.T("Alternar Modo Tela Cheia [F11]", "Toggle Fullscreen [F11]"), 0, ButtonLayout.IconAndText))
                {
                    Graphics.ToggleFullscreen();
                }
            }

            int graphW = isCompact ? (isMobileHUD ? 70 : 54) : 60;
            rightX -= graphW + gap;
            if (UIButton.Draw(new Rectangle(rightX, ctrlY, graphW, controlH), Localization.Loc.T("GRÁF", "GRAPHS"), IconType.Sparkle, false, dimmed, UITheme.AccentCyan, Localization.Loc.T("Visualizar Histórico Evolutivo [V]", "View Evolutionary History [V]"), 0, ButtonLayout.IconAndText))
            {
                var next = !GraphModal.IsVisible;
                CloseAllModals();
                GraphModal.IsVisible = next;
            }

            int treeW_Val = isCompact ? (isMobileHUD ? 70 : 54) : 60;
            rightX -= treeW_Val + gap;
            if (UIButton.Draw(new Rectangle(rightX, ctrlY, treeW_Val, controlH), Localization.Loc.T("FILOG", "TREE"), IconType.Dna, TreeModal.IsVisible, dimmed, UITheme.AccentGreen, Localization.Loc.T("Visualizar Árvore Filogenética [T]", "View Phylogenetic Tree [T]"), 0, ButtonLayout.IconAndText))
            {
                var next = !TreeModal.IsVisible;
                CloseAllModals();
                if (next) TreeModal.ResetView();
                TreeModal.IsVisible = next;
            }

            if (!isCompact)
            {
                int specW = 60;
                rightX -= specW + gap;
                if (UIButton.Draw(new Rectangle(rightX, ctrlY, specW, controlH), Localization.Loc.T("ESPEC", "SPECIES"), IconType.List, SpeciesPanel.IsVisible, dimmed, UITheme.AccentCyan, Localization.Loc.T("Painel de Espécies [P]", "Species Panel [P]"), 0, ButtonLayout.IconAndText))
                {
                    SpeciesPanel.IsVisible = !SpeciesPanel.IsVisible;
                }

                int logW = 54;
                rightX -= logW + gap;
                if (UIButton.Draw(new Rectangle(rightX, ctrlY, logW, controlH), Localization.Loc.T("LOGS", "LOGS"), IconType.Info, EventLogModal.IsVisible, dimmed, UITheme.AccentGold, Localization.Loc.T("Log de Eventos [L]", "Event Log [L]"), 0, ButtonLayout.IconAndText))
                {
                    var next = !EventLogModal.IsVisible;
                    CloseAllModals();
                    EventLogModal.IsVisible = next;
                }

                int centerW = 58;
                rightX -= centerW + gap;
                if (UIButton.Draw(new Rectangle(rightX, ctrlY, centerW, controlH), Localization.Loc.T("CENTR", "CENTER"), IconType.Target, false, dimmed, UITheme.AccentCyan, Localization.Loc.T("Centralizar Câmera [R]", "Center Camera [R]"), 0, ButtonLayout.IconAndText))
                {
                    ResetCamera(config);
                }
            }

            // 4. Telemetria Estatística (Painel Central)
            int metStartX = currentX + 6;
            // The telemetry width is the gap between the last left control and the last right
            // control, 6 pixels in on each side. Under 80 pixels the card is not drawn.
            int metEndX = rightX - 6;
            int metW = metEndX - metStartX;

            if (metW >= 80)
            {
                int metH = isMobileHUD ? 58 : 38;
                Rectangle metRect = new Rectangle(metStartX, 7, metW, metH);
                Raylib.DrawRectangleRounded(metRect, 0.15f, 4, UITheme.BgCard);
                Raylib.DrawRectangleRoundedLines(metRect, 0.15f, 4, 1.0f, UITheme.BorderSubtle);

                int textPad = metStartX + 8;
                int fontSizeMain = isMobileHUD ? 14 : UITheme.FontSizeSmall;
                int fontSizeSec = isMobileHUD ? 13 : 10;

                if (eco.PhaseManager.IsGenerationalMode)
                {
                    string genLabel = metW > 200 ? Localization.Loc.T("GERAÇÃO", "GENERATION") : Localization.Loc.T("GEN", "GEN");
                    string genStr = $"{genLabel} #{eco.PhaseManager.CurrentGeneration}";

                    int w1 = UITheme.MeasureText(genStr, fontSizeMain);
                    UITheme.DrawText(genStr, textPad, isMobileHUD ? 12 : 10, fontSizeMain, UITheme.AccentGold);

                    int timeX = textPad + w1 + 8;
                    // Above 220 pixels of card width the timer shows decimals; otherwise it uses a
                    // tight whole-second form. Each text piece is drawn only if it ends before the
                    // card's right edge minus 6.
                    string timeStr = metW > 220 ? $"{eco.PhaseManager.EpochTimer:F1}s / {eco.PhaseManager.EpochDurationSeconds:F0}s" : $"{eco.PhaseManager.EpochTimer:F0}s/{eco.PhaseManager.EpochDurationSeconds:F0}s";
                    int w2 = UITheme.MeasureText(timeStr, fontSizeMain);
                    if (timeX + w2 <= metEndX - 6)
                    {
                        UITheme.DrawText(timeStr, timeX, isMobileHUD ? 12 : 10, fontSizeMain, UITheme.AccentCyan);
                    }

                    if (metW > 260)
                    {
                        int totX = timeX + w2 + 8;
                        if (timeX + w2 + 65 <= metEndX - 6)
                        {
                            UITheme.DrawText($"{Localization.Loc.T("Tot:", "Tot:")} {eco.SimulationTime:F0}s", totX, isMobileHUD ? 13 : 11, fontSizeSec, UITheme.TextSecondary);
                        }
                    }

                    // Barra de progresso da época
                    int barW = metW - 16;
                    int progressBarH = isMobileHUD ? 4 : 3;
                    int barX = textPad;
                    int barY = isMobileHUD ? 30 : 24;
                    Raylib.DrawRectangle(barX, barY, barW, progressBarH, UITheme.ButtonNormalBg);
                    // ProgressRatio is clamped so the fill stays inside the bar: 0.25 on a
                    // 200-pixel bar fills 50 pixels.
                    int filledW = (int)(barW * Math.Clamp(eco.PhaseManager.ProgressRatio, 0.0, 1.0));
                    Raylib.DrawRectangle(barX, barY, filledW, progressBarH, UITheme.AccentCyan);
                    Raylib.DrawRectangleLines(barX, barY, barW, progressBarH, UITheme.BorderSubtle);

                    string popLabel = Localization.Loc.T("Pop:", "Pop:");
                    string pLabel = Localization.Loc.T("J", "P");
                    string nLabel = Localization.Loc.T("N", "N");
                    UITheme.DrawText($"{popLabel} {eco.AliveCount()} ({eco.PlayerCreaturesCount}{pLabel}/{eco.NativeCreaturesCount}{nLabel})", textPad, isMobileHUD ? 38 : 29, fontSizeSec, UITheme.TextMuted);
                }
                else
                {
                    string modeLabel = metW > 200 ? Localization.Loc.T("MODO CONTÍNUO", "CONTINUOUS MODE") : Localization.Loc.T("CONTÍNUO", "CONTINUOUS");
                    int w1 = UITheme.MeasureText(modeLabel, fontSizeMain);
                    UITheme.DrawText(modeLabel, textPad, isMobileHUD ? 12 : 10, fontSizeMain, UITheme.AccentCyan);

                    int timeX = textPad + w1 + 8;
                    string timeStr = $"{Localization.Loc.T("Tempo:", "Time:")} {eco.SimulationTime:F1}s";
                    int w2 = UITheme.MeasureText(timeStr, fontSizeMain);
                    if (timeX + w2 <= metEndX - 6)
                    {
                        UITheme.DrawText(timeStr, timeX, isMobileHUD ? 12 : 10, fontSizeMain, UITheme.AccentGold);
                    }

                    string popLabel = Localization.Loc.T("Pop:", "Pop:");
                    string pLabel = Localization.Loc.T("J", "P");
                    string nLabel = Localization.Loc.T("N", "N");
                    UITheme.DrawText($"{popLabel} {eco.AliveCount()} ({eco.PlayerCreaturesCount}{pLabel}/{eco.NativeCreaturesCount}{nLabel})", textPad, isMobileHUD ? 34 : 26, fontSizeSec, UITheme.TextSecondary);
                }
            }

            // Renderiza o Popover se aberto (dentro do HUD superior para não colidir com a janela no mobile)
            if (isCompact && _isMoreActionsOpen)
            {
                // Drawn last so it lies over the bar's own controls, at the MORE button's x and
                // just below the bar.
                DrawMoreActionsPopover(eco, config, moreBtnX, isMobileHUD ? 78 : 56);
            }
        }

        /// <summary>
        /// A round legend button 34 pixels in from the bottom-right corner, not drawn while any
        /// modal is open. A release inside its radius of 20 opens or closes the legend, reading the
        /// state before closing the modals.
        /// </summary>
        private void DrawFloatingGuideButton()
        {
            if (HasActiveModal) return;

            int sw = Raylib.GetScreenWidth();
            int sh = Raylib.GetScreenHeight();
            float radius = 20f;
            // Posição inferior direita da tela, evitando painel inferior de espécies (largura 300px e altura 54px)
            Vector2 center = new Vector2(sw - 34f, sh - 34f);
            Vector2 mouse = InputState.PointerPosition;
            bool hovered = Raylib.CheckCollisionPointCircle(mouse, center, radius);

            if (hovered && InputState.IsPrimaryReleased)
            {
                var next = !Legend.IsVisible;
                CloseAllModals();
                Legend.IsVisible = next;
            }

            Color btnBg = hovered ? new Color(20, 42, 68, 220) : (Legend.IsVisible ? new Color(255, 203, 0, 40) : new Color(10, 20, 35, 110));
            Color btnBorder = hovered || Legend.IsVisible ? UITheme.AccentGold : UITheme.ColorAlpha(UITheme.AccentGold, 0.45f);
            Color btnIcon = hovered || Legend.IsVisible ? UITheme.AccentGold : UITheme.ColorAlpha(UITheme.TextPrimary, 0.85f);

            // Halo discreto de hover
            if (hovered)
            {
                Raylib.DrawCircleLines((int)center.X, (int)center.Y, radius + 2.5f, UITheme.ColorAlpha(UITheme.AccentGold, 0.35f));
            }

            Raylib.DrawCircleV(center, radius, btnBg);
            Raylib.DrawCircleLines((int)center.X, (int)center.Y, radius, btnBorder);
            IconSystem.DrawIcon(IconType.Info, center, 17f, btnIcon, 2.0f);

            if (hovered)
            {
                // The tooltip is queued and drawn at the end of Render, over everything else.
                UIButton.QueueTooltip(Localization.Loc.T("Guia e Legenda do Ecossistema [H]", "Ecosystem Guide & Legend [H]"), mouse);
            }
        }

        /// <summary>
        /// Floating HUD toggle placed bottom-left while the HUD shows and top-right while it is
        /// hidden. Touch adds 14 pixels to its 22-pixel hit radius, 36 in all, for fingers.
        /// </summary>
        private void DrawFloatingHideHudButton()
        {
            int sw = Raylib.GetScreenWidth();
            int sh = Raylib.GetScreenHeight();
            float radius = 22f;

            // Offset seguro no mobile: se estiver oculto, solta no topo direito para evitar sobreposição com o botão "Ocultar UI" do overlay tátil inferior no Android
            Vector2 center = IsHudHidden
                ? new Vector2(sw - 38f, 38f)
                : new Vector2(34f, sh - 34f);

            Vector2 mouse = InputState.PointerPosition;
            float effectiveRadius = radius + (InputState.EffectiveInputMode == InputMode.Touch ? 14f : 0f);
            bool hovered = Raylib.CheckCollisionPointCircle(mouse, center, effectiveRadius);

            // Both toggle on release, as UIButton clicks, so the release of the tap that shows the
            // HUD does not also land on the top bar's button drawn under this one.
            if (InputState.EffectiveInputMode == InputMode.Touch
                ? (hovered && InputState.IsPrimaryReleased)
                : (hovered && (Raylib.IsMouseButtonReleased(MouseButton.Left) || InputState.IsPrimaryReleased)))
            {
                IsHudHidden = !IsHudHidden;
            }

            Color btnBg = hovered ? new Color(20, 42, 68, 240) : (IsHudHidden ? new Color(0, 180, 220, 180) : new Color(10, 20, 35, 120));
            Color btnBorder = hovered || IsHudHidden ? UITheme.AccentCyan : UITheme.ColorAlpha(UITheme.AccentCyan, 0.45f);
            Color btnIcon = hovered || IsHudHidden ? (IsHudHidden ? Color.White : UITheme.AccentCyan) : UITheme.ColorAlpha(UITheme.TextPrimary, 0.85f);

            // Halo discreto de hover
            if (hovered || IsHudHidden)
            {
                Raylib.DrawCircleLines((int)center.X, (int)center.Y, radius + 3f, UITheme.ColorAlpha(UITheme.AccentCyan, 0.5f));
            }

            Raylib.DrawCircleV(center, radius, btnBg);
            Raylib.DrawCircleLines((int)center.X, (int)center.Y, radius, btnBorder);
            IconSystem.DrawIcon(IconType.Eye, center, 18f, btnIcon, 2.0f); // Eye icon: show/hide

            if (hovered)
            {
                UIButton.QueueTooltip(IsHudHidden ? Localization.Loc.T("Mostrar Interface [F1]", "Show Interface [F1]") : Localization.Loc.T("Ocultar Interface (Modo Cinemático) [F1]", "Hide Interface (Cinematic Mode) [F1]"), mouse);
            }
        }

        /// <summary>
        /// Draws the stats panel: a four-line card on Android that returns early, or a taller
        /// desktop card with cycle, season, predation and time lines.
        /// </summary>
        private void DrawEcosystemHUD(EcosystemManager eco, SimulationConfig config)
        {
            if (OperatingSystem.IsAndroid())
            {
                int hudW = 380; // Largura que comporta os textos em português sem corte
                int hudH = 148;
                int hudX = 12;
                int hudY = 82; // Abaixo da barra superior no Mobile, sem sobreposição

                Rectangle hudRect = new Rectangle(hudX, hudY, hudW, hudH);
                Raylib.DrawRectangleRounded(hudRect, 0.08f, 6, UITheme.BgPanel);
                Raylib.DrawRectangleRoundedLines(hudRect, 0.08f, 6, 1.2f, UITheme.BorderSubtle);

                int tx = hudX + 10;
                int ty = hudY + 8;
                int textOffset = 22;

                int fsh = UITheme.FontSizeSmall;

                IconSystem.DrawIcon(IconType.Dna, new System.Numerics.Vector2(tx + 6, ty + 8), 18f, UITheme.AccentCyan, 2.0f);
                UITheme.DrawTextBold(Localization.Loc.T("ECOSSISTEMA AQUÁTICO", "AQUATIC ECOSYSTEM"), tx + 22, ty, UITheme.FontSizeRegular, UITheme.AccentCyan);
                ty += textOffset + 4;

                // Separação taxa Herbívora / Carnívora
                int herbivoreCount = 0;
                int carnivoreCount = 0;
                foreach (var c in eco.Creatures)
                {
                    if (c.IsAlive)
                    {
                        // Anything not herbivore counts as carnivore, so the two counts always sum
                        // to the number of alive creatures seen in this loop.
                        if (c.Mouth.Type == MouthType.Herbivore) herbivoreCount++;
                        else carnivoreCount++;
                    }
                }

                UITheme.DrawText($"{Localization.Loc.T("População:", "Population:")} {eco.AliveCount()} ({eco.PlayerCreaturesCount} {Localization.Loc.T("Jog", "Play")} / {eco.NativeCreaturesCount} {Localization.Loc.T("Nat", "Nat")})", tx, ty, fsh, UITheme.TextPrimary);
                ty += textOffset;

                // The speed note appears only when more than 1x is requested, and shows the
                // requested speed beside the measured mean sub-steps.
                string subSpeedStr = eco.TimeStepManager.RequestedSpeedMultiplier > 1 ? $"  •  {eco.TimeStepManager.RequestedSpeedMultiplier}x ({Localization.Loc.T("Real:", "Actual:")} {eco.TimeStepManager.ActualMeanSubSteps:F1}x)" : "";
                UITheme.DrawText($"{Localization.Loc.T("Nicho:", "Niche:")} {herbivoreCount} {Localization.Loc.T("Herb", "Herb")} | {carnivoreCount} {Localization.Loc.T("Carn", "Carn")}  •  {Localization.Loc.T("Fit:", "Fit:")} {eco.BestFitness():F0}  •  {Raylib.GetFPS()} FPS{subSpeedStr}", tx, ty, fsh, UITheme.AccentGold);
                ty += textOffset;

                string mateStr = $"{eco.MatingEventsThisGeneration} {Localization.Loc.T("Sex", "Sex")} ({eco.LiveMatingBondsCount} {Localization.Loc.T("Vínculos", "Bonds")}) | {eco.FissionEventsThisGeneration} {Localization.Loc.T("Fissão", "Fission")}";
                UITheme.DrawText($"{Localization.Loc.T("Reprodução:", "Reproduction:")} {mateStr}", tx, ty, fsh, UITheme.AccentGreen);
                return;
            }

            int hudW_PC = 360;
            int hudH_PC = 315; // Altura para 9 linhas de informações sem cortes
            int hudX_PC = 12;
            int hudY_PC = 64;

            Rectangle hudRectPC = new Rectangle(hudX_PC, hudY_PC, hudW_PC, hudH_PC);
            Raylib.DrawRectangleRounded(hudRectPC, 0.05f, 6, UITheme.BgPanel);
            Raylib.DrawRectangleRoundedLines(hudRectPC, 0.05f, 6, 1.2f, UITheme.BorderSubtle);

            int tx_PC = hudX_PC + 14;
            int ty_PC = hudY_PC + 12;
            int fsh_PC = UITheme.FontSizeSmall;
            int textOffset_PC = 22;

            IconSystem.DrawIcon(IconType.Dna, new System.Numerics.Vector2(tx_PC + 6, ty_PC + 6), 18f, UITheme.AccentCyan, 2.0f);
            UITheme.DrawTextBold(Localization.Loc.T("ECOSSISTEMA AQUÁTICO", "AQUATIC ECOSYSTEM"), tx_PC + 20, ty_PC, UITheme.FontSizeRegular, UITheme.AccentCyan);
            ty_PC += textOffset_PC + 2;

            if (eco.PhaseManager.IsGenerationalMode)
            {
                // This row appears only in generational mode; in continuous mode it is left out
                // and every later line moves up one row.
                UITheme.DrawText($"{Localization.Loc.T("Geração:", "Generation:")} #{eco.PhaseManager.CurrentGeneration}", tx_PC, ty_PC, fsh_PC, UITheme.AccentGold);
                UITheme.DrawText($"{Localization.Loc.T("Época:", "Epoch:")} {eco.PhaseManager.EpochTimer:F1}s / {eco.PhaseManager.EpochDurationSeconds:F0}s", tx_PC + 130, ty_PC, fsh_PC, UITheme.AccentCyan);
                ty_PC += textOffset_PC;
            }

            string seasonStr = eco.EnvironmentCycles.CurrentSeason switch
            {
                Season.Spring => Localization.Loc.T("Primavera (+50% Nutrientes)", "Spring (+50% Nutrients)"),
                Season.Summer => Localization.Loc.T("Verão (Águas Mansas)", "Summer (Calm Waters)"),
                Season.Autumn => Localization.Loc.T("Outono (Transição)", "Autumn (Transition)"),
                Season.Winter => Localization.Loc.T("Inverno (+35% Gasto Térmico)", "Winter (+35% Thermal Cost)"),
                _ => Localization.Loc.T("Padrão", "Default")
            };
            string dayTag = eco.EnvironmentCycles.IsNight ? Localization.Loc.T("Noite", "Night") : Localization.Loc.T("Dia", "Day");
            UITheme.DrawText($"{Localization.Loc.T("Ciclo:", "Cycle:")} {dayTag} ({eco.EnvironmentCycles.LightLevel:P0} {Localization.Loc.T("Luz", "Light")}) | {seasonStr}", tx_PC, ty_PC, fsh_PC, UITheme.AccentCyan);
            ty_PC += textOffset_PC;

            // Separação taxa Herbívora / Carnívora
            int herbivoreCount_PC = 0;
            int carnivoreCount_PC = 0;
            foreach (var c in eco.Creatures)
            {
                if (c.IsAlive)
                {
                    if (c.Mouth.Type == MouthType.Herbivore) herbivoreCount_PC++;
                    else carnivoreCount_PC++;
                }
            }

            UITheme.DrawText($"{Localization.Loc.T("População:", "Population:")} {eco.AliveCount()} {Localization.Loc.T("seres", "orgs")} ({eco.PlayerCreaturesCount} {Localization.Loc.T("Jog", "Play")} / {eco.NativeCreaturesCount} {Localization.Loc.T("Nat", "Nat")})", tx_PC, ty_PC, fsh_PC, UITheme.TextPrimary);
            ty_PC += textOffset_PC;
            UITheme.DrawText($"{Localization.Loc.T("Nicho Trófico:", "Trophic Niche:")} {herbivoreCount_PC} {Localization.Loc.T("Herbívoros", "Herbivores")} | {carnivoreCount_PC} {Localization.Loc.T("Carnívoros", "Carnivores")}", tx_PC, ty_PC, fsh_PC, UITheme.AccentGold);
            ty_PC += textOffset_PC;

            // Caça / Predação
            UITheme.DrawText($"{Localization.Loc.T("Caça & Predação:", "Hunting & Predation:")} {eco.TotalPredationEvents} {Localization.Loc.T("ataques registrados", "attacks logged")}", tx_PC, ty_PC, fsh_PC, UITheme.AccentCrimson);
            ty_PC += textOffset_PC;

            // Acasalamento, Brotamento e Fissão Celular
            string mateStr_PC = $"{eco.MatingEventsThisGeneration} {Localization.Loc.T("Sex", "Sex")} ({eco.LiveMatingBondsCount} {Localization.Loc.T("Vínculos", "Bonds")}) | {eco.BuddingEventsThisGeneration} {Localization.Loc.T("Broto", "Bud")} | {eco.FissionEventsThisGeneration} {Localization.Loc.T("Fissão", "Fission")}";
            UITheme.DrawText($"{Localization.Loc.T("Reprodução Época:", "Epoch Reproduction:")} {mateStr_PC}", tx_PC, ty_PC, fsh_PC, UITheme.AccentGreen);
            ty_PC += textOffset_PC;

            UITheme.DrawTextBold($"{Localization.Loc.T("Melhor Aptidão:", "Best Fitness:")} {eco.BestFitness():F1}", tx_PC, ty_PC, UITheme.FontSizeRegular, UITheme.AccentGreen);
            ty_PC += textOffset_PC;
            string speedActualStr = eco.TimeStepManager.RequestedSpeedMultiplier > 1 ? $" | {Localization.Loc.T("Vel:", "Speed:")} {eco.TimeStepManager.RequestedSpeedMultiplier}x ({Localization.Loc.T("Real:", "Actual:")} {eco.TimeStepManager.ActualMeanSubSteps:F1}x)" : "";
            UITheme.DrawText($"{Localization.Loc.T("Tempo Total:", "Total Time:")} {eco.SimulationTime:F1}s (Tick #{eco.TickCount}) | {Raylib.GetFPS()} FPS{speedActualStr}", tx_PC, ty_PC, fsh_PC, UITheme.TextSecondary);
            ty_PC += textOffset_PC;
            UITheme.DrawText(Localization.Loc.T("Atalhos: [R] Câmera | [1-5] Vel | [H] Guia | [V] Gráficos", "Shortcuts: [R] Camera | [1-5] Speed | [H] Guide | [V] Graphs"), tx_PC, ty_PC, fsh_PC, UITheme.TextMuted);
        }

        /// <summary>
        /// Fixed side panel for the selected creature at the top right, outlined in its species
        /// colour. The herbivore or carnivore branch chooses which feeding line appears.
        /// </summary>
        private void DrawCreatureInspector(CreatureAgent c, EcosystemManager eco, SimulationConfig config)
        {
            bool isMobile = OperatingSystem.IsAndroid();
            int width = isMobile ? 400 : 340;
            int height = isMobile ? 420 : 340;
            int x = Raylib.GetScreenWidth() - width - 15;
            int y = isMobile ? 82 : 64;

            Rectangle bg = new Rectangle(x, y, width, height);
            Raylib.DrawRectangleRounded(bg, 0.05f, 6, UITheme.BgPanel);
            Raylib.DrawRectangleRoundedLines(bg, 0.05f, 6, 1.2f, GetSpeciesColor(c.SpeciesId));

            int tx = x + 14;
            int ty = y + 10;
            int lineStep = isMobile ? 25 : 19;

            string feedTag = c.Mouth.Type == MouthType.Herbivore ? Localization.Loc.T("Herbívora (Plâncton)", "Herbivore (Plankton)") : Localization.Loc.T("Carnívora (Predador)", "Carnivore (Predator)");
            string origin = c.SpeciesId == 3 ? Localization.Loc.T("Linhagem do Jogador", "Player Lineage") : Localization.Loc.T("Fauna Nativa", "Native Fauna");

            IconSystem.DrawIcon(IconType.Eye, new System.Numerics.Vector2(tx + 6, ty + 6), 16f, UITheme.AccentGold, 2.0f);
            UITheme.DrawTextBold($"{Localization.Loc.T("ESPÉCIME", "SPECIMEN")} #{c.Id} ({Localization.Loc.TranslateSpeciesName(c.LineageName)})", tx + 20, ty, UITheme.FontSizeRegular, UITheme.AccentGold);
            ty += lineStep;
            UITheme.DrawText($"{Localization.Loc.T("Origem", "Origin")}: {origin} | {feedTag}", tx, ty, UITheme.FontSizeSmall, UITheme.AccentCyan);
            ty += lineStep;
            UITheme.DrawText($"{Localization.Loc.T("Energia", "Energy")}: {c.Metabolism.Energy:F1} / {c.Metabolism.MaxEnergy:F0} J", tx, ty, UITheme.FontSizeSmall, UITheme.TextPrimary);
            ty += lineStep;
            bool ready = c.Metabolism.IsReceptiveToMating(config);
            // Status takes the first case that applies: courting a partner, receptive, cooling
            // down with seconds left, or immature/low energy. The colour is gold, green or muted
            // in the same order, and cooldown shares muted with immature.
            string maturityStr = c.CurrentMatingPartnerId != -1 ? $"{Localization.Loc.T("Em Corte com", "Courting")} #{c.CurrentMatingPartnerId}" : ready ? Localization.Loc.T("Receptivo (Procurando Par)", "Receptive (Seeking Mate)") : c.MatingCooldownTimer > 0 ? $"{Localization.Loc.T("Recarga", "Cooldown")} ({c.MatingCooldownTimer:F1}s)" : Localization.Loc.T("Imaturo / Baixa Energia", "Immature / Low Energy");
            Color matColor = c.CurrentMatingPartnerId != -1 ? UITheme.AccentGold : ready ? UITheme.AccentGreen : UITheme.TextMuted;
            UITheme.DrawTextBold($"{Localization.Loc.T("Aptidão NEAT", "NEAT Fitness")}: {c.Genome.Fitness:F1}", tx, ty, UITheme.FontSizeRegular, UITheme.AccentGreen);
            ty += lineStep;

            // Métricas Tróficas e Predatórias
            UITheme.DrawText(Localization.Loc.T("-- Telemetria Alimentícia & Predatória --", "-- Feeding & Predatory Telemetry --"), tx, ty, UITheme.FontSizeSmall, UITheme.TextMuted);
            ty += lineStep - 2;
            if (c.Mouth.Type == MouthType.Herbivore)
            {
                UITheme.DrawText($"{Localization.Loc.T("Pellets Coletados", "Pellets Collected")}: {c.Metabolism.TotalPelletsEaten} ({c.Metabolism.TotalBiomassGained:F0} J)", tx, ty, UITheme.FontSizeSmall, UITheme.AccentGold);
                ty += lineStep - 2;
            }
            else
            {
                UITheme.DrawText($"{Localization.Loc.T("Caça", "Hunting")}: {c.Metabolism.TotalPreyBitten} {Localization.Loc.T("mordidas", "bites")} ({c.Metabolism.TotalPredatoryEnergyGained:F0} J)", tx, ty, UITheme.FontSizeSmall, UITheme.AccentCrimson);
                ty += lineStep - 2;
            }

            // Métricas Locômotoras e Bioenergéticas
            UITheme.DrawText(Localization.Loc.T("-- Telemetria Bioenergética & Locomotora --", "-- Bioenergetic & Locomotor Telemetry --"), tx, ty, UITheme.FontSizeSmall, UITheme.TextMuted);
            ty += lineStep - 2;
            UITheme.DrawText($"{Localization.Loc.T("Distância", "Distance")}: {c.Metabolism.TotalDistanceTraveled:F0} px | {Localization.Loc.T("Empuxo", "Thrust")}: {c.TotalForwardThrust:F0} px", tx, ty, UITheme.FontSizeSmall, UITheme.AccentCyan);
            ty += lineStep - 2;
            UITheme.DrawText($"{Localization.Loc.T("Gasto Muscular", "Muscle Cost")}: {c.Metabolism.TotalWorkEnergyBurned:F0} J | {Localization.Loc.T("Basal", "Basal")}: {c.Metabolism.TotalBasalEnergyBurned:F0} J", tx, ty, UITheme.FontSizeSmall, UITheme.TextSecondary);
            ty += lineStep - 2;

            UITheme.DrawText($"{Localization.Loc.T("Reprodução", "Reproduction")}: {maturityStr} | {Localization.Loc.T("Vínculos", "Bonds")}: {c.TotalLiveMatingBondsFormed}", tx, ty, UITheme.FontSizeSmall, matColor);
            ty += lineStep - 2;

            UITheme.DrawText($"{Localization.Loc.T("Dano Sofrido", "Damage Taken")}: {c.TotalDamageTaken:F1} | {Localization.Loc.T("Imóvel", "Idle")}: {c.Metabolism.TotalIdleTime:F1}s", tx, ty, UITheme.FontSizeSmall, UITheme.AccentCrimson);
            ty += lineStep;
            UITheme.DrawText(isMobile ? Localization.Loc.T("Toque no oceano para desmarcar", "Tap ocean to deselect") : Localization.Loc.T("Clique direito no oceano para desmarcar", "Right click ocean to deselect"), tx, ty, UITheme.FontSizeSmall, UITheme.TextMuted);
        }

        /// <summary>
        /// Species 3 gets the accent cyan outright. Other ids pick a palette entry by remainder
        /// over 16, so id 19 maps to entry 3, the lime. Negative ids use entry 0.
        /// </summary>
        private Color GetSpeciesColor(int speciesId)
        {
            if (speciesId == 3) return UITheme.AccentCyan; // Jogador (Ciano neon)
            int index = speciesId < 0 ? 0 : speciesId % SpeciesPalette.Length;
            return SpeciesPalette[index];
        }

        /// <summary>
        /// A centred banner 70 pixels above the bottom, 40 pixels wider than the text. An empty or
        /// null message draws nothing.
        /// </summary>
        private void DrawToastBanner()
        {
            if (string.IsNullOrEmpty(_toastMessage)) return;

            int sw = Raylib.GetScreenWidth();
            int sh = Raylib.GetScreenHeight();
            int bw = UITheme.MeasureText(_toastMessage, UITheme.FontSizeRegular) + 40;
            int bh = 36;
            int bx = (sw - bw) / 2;
            int by = sh - 70;

            Rectangle bg = new Rectangle(bx, by, bw, bh);
            Raylib.DrawRectangleRounded(bg, 0.25f, 6, new Color(20, 25, 35, 230));
            Raylib.DrawRectangleRoundedLines(bg, 0.25f, 6, 1.2f, UITheme.AccentCyan);
            UITheme.DrawText(_toastMessage, bx + 20, by + 9, UITheme.FontSizeRegular, UITheme.AccentCyan);
        }

        /// <summary>
        /// Narrows the simulation's double-precision vector to Raylib's float vector.
        /// </summary>
        private static Vector2 ToRayVec(Vector2D v) => new Vector2((float)v.X, (float)v.Y);

        /// <summary>
        /// Blends each channel and truncates to a byte: from 2 to 5 at t = 0.5 gives 3.5, stored as
        /// 3. Clamping t keeps the result between the two ends, so the byte cast never wraps.
        /// </summary>
        private static Color ColorLerp(Color a, Color b, float t)
        {
            t = Math.Clamp(t, 0f, 1f);
            byte r = (byte)(a.R + (b.R - a.R) * t);
            byte g = (byte)(a.G + (b.G - a.G) * t);
            byte bVal = (byte)(a.B + (b.B - a.B) * t);
            byte alpha = (byte)(a.A + (b.A - a.A) * t);
            return new Color(r, g, bVal, alpha);
        }

        /// <summary>
        /// Squared distance from p to segment ab: project p onto the line, clamp the parameter to
        /// 0..1, and measure to that point. With a = (0,0), b = (10,0) and p = (15,3), t = 150/100
        /// = 1.5 clamps to 1, the nearest point is (10,0), and the result is 25 + 9 = 34. Segments
        /// with squared length under 1e-6 use the distance to a.
        /// </summary>
        private static double DistanceSquaredToSegment(Evolution.Physics2D.Vector2D p, Evolution.Physics2D.Vector2D a, Evolution.Physics2D.Vector2D b)
        {
            Evolution.Physics2D.Vector2D d = b - a;
            double lenSq = d.LengthSquared;
            if (lenSq < 1e-6) return Evolution.Physics2D.Vector2D.DistanceSquared(p, a);
            double t = Math.Clamp(Evolution.Physics2D.Vector2D.Dot(p - a, d) / lenSq, 0.0, 1.0);
            Evolution.Physics2D.Vector2D proj = a + d * t;
            return Evolution.Physics2D.Vector2D.DistanceSquared(p, proj);
        }

        /// <summary>
        /// Turns the screen corners into world space and widens the box by margin on every side.
        /// Taking min and max keeps the result correct whichever corner maps lower. Callers pass
        /// 250 for creatures, 60 for food and 50 for particles.
        /// </summary>
        private Rectangle GetVisibleWorldBounds(float margin = 120f)
        {
            Vector2 topLeft = Raylib.GetScreenToWorld2D(Vector2.Zero, _camera);
            Vector2 bottomRight = Raylib.GetScreenToWorld2D(new Vector2(Raylib.GetScreenWidth(), Raylib.GetScreenHeight()), _camera);

            float minX = MathF.Min(topLeft.X, bottomRight.X) - margin;
            float minY = MathF.Min(topLeft.Y, bottomRight.Y) - margin;
            float maxX = MathF.Max(topLeft.X, bottomRight.X) + margin;
            float maxY = MathF.Max(topLeft.Y, bottomRight.Y) + margin;

            return new Rectangle(minX, minY, maxX - minX, maxY - minY);
        }
    }
}
