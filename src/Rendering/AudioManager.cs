using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using Evolution.Config;
using Raylib_cs;

namespace Evolution.Rendering;

/// <summary>
/// Background music track selection context.
/// </summary>
public enum BackgroundMusicTrack
{
    None = 0,
    Editor = 1,
    Simulator = 2
}

/// <summary>
/// Sound effects cataloged in application memory.
/// </summary>
public enum SoundEffectType
{
    PredationAttack = 0,
    CourtshipStart = 1,
    HallOfFameRecord = 2,
    DisruptionStart = 3
}

/// <summary>
/// Centralized background music streaming, track switching with fade-in, and looping system.
/// Safely falls back to silent mode if audio device or files are missing or fail to initialize.
/// </summary>
public static class AudioManager
{
    /// <summary>
    /// Gets whether the audio device was successfully initialized and is ready to play.
    /// </summary>
    public static bool IsInitialized { get; private set; } = false;

    // ==========================================
    // TRACK AND SFX STORAGE
    // ==========================================
    private static readonly Dictionary<SoundEffectType, Sound> _loadedSounds = new Dictionary<SoundEffectType, Sound>();
    private static readonly Dictionary<SoundEffectType, double> _lastPlayedTime = new Dictionary<SoundEffectType, double>();
    private const double CooldownWindowSeconds = 0.2;
    
    private static Music _editorMusic;
    private static bool _editorMusicLoaded = false;
    
    private static Music _simMusic;
    private static bool _simMusicLoaded = false;
    
    private static BackgroundMusicTrack _currentTrack = BackgroundMusicTrack.None;
    
    // Fade-in state
    private static float _fadeTime = 0f;
    private const float FadeDurationSeconds = 2.4f;

    // ==========================================
    // THREADED STREAMING STATE
    // ==========================================
    private static Thread? _streamThread;
    private static volatile bool _streamThreadRunning = false;
    private static volatile bool _isPaused = false;
    private static readonly object _musicLock = new object();

    // Last applied master volume, reused by ResumeMusic when no config is supplied.
    private static float s_lastMasterVolume = 1f;

    /// <summary>
    /// Gets the track currently selected for background music.
    /// </summary>
    public static BackgroundMusicTrack CurrentTrack => _currentTrack;

    /// <summary>
    /// Gets a value indicating whether background music is currently paused.
    /// </summary>
    public static bool IsPaused => _isPaused;

    /// <summary>
    /// Pauses background music immediately without destroying streaming state.
    /// </summary>
    public static void PauseMusic()
    {
        // The flag is set before the initialization check so the streaming worker and Update stop
        // touching the stream even when no device is open.
        _isPaused = true;
        if (!IsInitialized) return;

        try
        {
            lock (_musicLock)
            {
                if (_currentTrack == BackgroundMusicTrack.Editor && _editorMusicLoaded)
                {
                    Raylib.PauseMusicStream(_editorMusic);
                }
                else if (_currentTrack == BackgroundMusicTrack.Simulator && _simMusicLoaded)
                {
                    Raylib.PauseMusicStream(_simMusic);
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("[AudioManager] PauseMusic warning: " + ex.Message);
        }
    }

    /// <summary>
    /// Resumes background music immediately and restores audio volume multipliers.
    /// </summary>
    public static void ResumeMusic(SimulationConfig? config = null)
    {
        // Cleared before the initialization check so Update and the streaming worker resume work
        // as soon as a device becomes available.
        _isPaused = false;
        if (!IsInitialized) return;

        try
        {
            lock (_musicLock)
            {
                // Without a config the last applied master volume is reused, so a bare
                // ResumeMusic() keeps the level set by Initialize or an earlier resume instead of
                // resetting to full.
                float targetVol = config != null ? (float)Math.Clamp(config.MasterVolume, 0.0, 1.0) : s_lastMasterVolume;
                s_lastMasterVolume = targetVol;

                Raylib.SetMasterVolume(targetVol);

                if (_currentTrack == BackgroundMusicTrack.Editor && _editorMusicLoaded)
                {
                    Raylib.ResumeMusicStream(_editorMusic);
                    // A stream that was stopped rather than paused does not restart on resume, so
                    // it is started explicitly.
                    if (!Raylib.IsMusicStreamPlaying(_editorMusic)) Raylib.PlayMusicStream(_editorMusic);
                }
                else if (_currentTrack == BackgroundMusicTrack.Simulator && _simMusicLoaded)
                {
                    Raylib.ResumeMusicStream(_simMusic);
                    if (!Raylib.IsMusicStreamPlaying(_simMusic)) Raylib.PlayMusicStream(_simMusic);
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("[AudioManager] ResumeMusic warning: " + ex.Message);
        }
    }

    /// <summary>
    /// Initializes raylib audio device and loads all audio files safely.
    /// Logs a warning and disables audio if hardware or files are inaccessible.
    /// </summary>
    public static void Initialize(SimulationConfig config)
    {
        if (!config.EnableAudio) return;

        try
        {
            Raylib.InitAudioDevice();
            // IsInitialized follows the device state, not the call; if the device is not ready,
            // nothing is loaded and no worker thread starts, and every public method returns
            // early.
            IsInitialized = Raylib.IsAudioDeviceReady();

            if (IsInitialized)
            {
                // Apply the configured volume directly.
                s_lastMasterVolume = (float)Math.Clamp(config.MasterVolume, 0.0, 1.0);
                Raylib.SetMasterVolume(s_lastMasterVolume);

                // Load Sound Effects
                LoadSoundEffect(SoundEffectType.PredationAttack, "attack.wav");
                LoadSoundEffect(SoundEffectType.CourtshipStart, "courtship.wav");
                LoadSoundEffect(SoundEffectType.HallOfFameRecord, "hof_record.wav");
                LoadSoundEffect(SoundEffectType.DisruptionStart, "disruption.wav");

                // Load Background Music
                LoadBackgroundMusic();

                // Start dedicated background streaming thread
                StartStreamingThread();
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[AUDIO WARNING] Falha ao inicializar dispositivo de áudio (fallback silencioso): {ex.Message}");
            IsInitialized = false;
        }
    }

    /// <summary>
    /// Starts the independent background streaming thread loop for smooth continuous playback.
    /// </summary>
    private static void StartStreamingThread()
    {
        // A second Initialize while the worker runs does not start a second thread.
        if (_streamThreadRunning) return;

        _streamThreadRunning = true;
        // A background thread does not keep the process alive if Shutdown is never called.
        _streamThread = new Thread(StreamAudioWorker)
        {
            IsBackground = true,
            Name = "AudioStreamingWorker",
            Priority = ThreadPriority.AboveNormal
        };
        _streamThread.Start();
    }

    /// <summary>
    /// Worker thread loop to stream buffer updates every 15ms, completely decoupling from simulation tick delays.
    /// </summary>
    private static void StreamAudioWorker()
    {
        while (_streamThreadRunning)
        {
            // While paused, the worker polls at a slower 60 ms instead of 15 ms and never touches
            // the stream.
            if (_isPaused)
            {
                Thread.Sleep(60);
                continue;
            }

            try
            {
                if (IsInitialized)
                {
                    // Update, KeepAlive and the worker all feed the same stream, so every access
                    // to a music handle goes through _musicLock; two concurrent UpdateMusicStream
                    // calls on one stream are not allowed.
                    lock (_musicLock)
                    {
                        if (_currentTrack == BackgroundMusicTrack.Editor && _editorMusicLoaded)
                        {
                            Raylib.UpdateMusicStream(_editorMusic);
                        }
                        else if (_currentTrack == BackgroundMusicTrack.Simulator && _simMusicLoaded)
                        {
                            Raylib.UpdateMusicStream(_simMusic);
                        }
                    }
                }
            }
            catch
            {
                // Silent fallback on background streaming thread errors
            }

            // 15ms buffer poll sleep cycle
            Thread.Sleep(15);
        }
    }

    /// <summary>
    /// Keeps ticking the current background music streaming buffer.
    /// Must be called at the end of every rendering frame to prevent audio stuttering,
    /// static buffer gaps, or cutting the chunk load before chunks get fully loaded.
    /// Runs even while the music is paused; only the early-return guards apply.
    /// </summary>
    public static void KeepAlive()
    {
        // Unlike Update, this method does not check _isPaused or EnableAudio, so it keeps feeding
        // the current track whenever the device is ready.
        if (!IsInitialized)
        {
            return;
        }

        try
        {
            lock (_musicLock)
            {
                if (_currentTrack == BackgroundMusicTrack.Simulator && _simMusicLoaded)
                {
                    Raylib.UpdateMusicStream(_simMusic);
                }
                else if (_currentTrack == BackgroundMusicTrack.Editor && _editorMusicLoaded)
                {
                    Raylib.UpdateMusicStream(_editorMusic);
                }
            }
        }
        catch
        {
            // Silently guard against background file hiccups or decoder locks
        }
    }

    private static string? FindAudioFile(string trackName)
    {
        // Searched in order and the first hit wins: the base directory, the working directory,
        // then three levels above the base directory, each with both capitalisations.
        var searchPaths = new[]
        {
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Audio"),
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "audio"),
            Path.Combine(Directory.GetCurrentDirectory(), "Audio"),
            Path.Combine(Directory.GetCurrentDirectory(), "audio"),
            Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "Audio")),
            Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "audio")),
            Path.Combine("G:\\evolution", "Audio"),
            Path.Combine("G:\\evolution", "audio")
        };

        // The empty extension comes first so a trackName that already carries its extension
        // matches as given.
        var extensions = new[] { "", ".mp3", ".ogg", ".wav", ".flac" };

        foreach (var searchPath in searchPaths)
        {
            if (Directory.Exists(searchPath))
            {
                foreach (var ext in extensions)
                {
                    var fullPath = Path.Combine(searchPath, trackName + ext);
                    if (File.Exists(fullPath))
                    {
                        return fullPath;
                    }
                }

                try
                {
                    // Fallback for extensions not in the list: any file whose name without
                    // extension matches case-insensitively.
                    var files = Directory.GetFiles(searchPath);
                    foreach (var file in files)
                    {
                        if (string.Equals(Path.GetFileNameWithoutExtension(file), trackName, StringComparison.OrdinalIgnoreCase))
                        {
                            return file;
                        }
                    }
                }
                catch { }
            }
        }

        return null;
    }

    /// <summary>
    /// Each track loads on its own, so a missing Editor file still lets the Simulator track play; a
    /// load exception, however, skips any track not loaded yet.
    /// </summary>
    private static void LoadBackgroundMusic()
    {
        try
        {
            // 1. Carrega Editor
            var editorPath = FindAudioFile("Editor");
            if (editorPath != null && File.Exists(editorPath))
            {
                _editorMusic = Raylib.LoadMusicStream(editorPath);
                _editorMusic.Looping = true;
                _editorMusicLoaded = true;
                Console.WriteLine("[AUDIO] Música do Editor carregada com sucesso: " + editorPath);
            }
            else
            {
                Console.WriteLine("[AUDIO WARNING] Música do Editor não encontrada na pasta Audio.");
            }

            // 2. Carrega Simulador
            var simPath = FindAudioFile("Simulador");
            if (simPath != null && File.Exists(simPath))
            {
                _simMusic = Raylib.LoadMusicStream(simPath);
                _simMusic.Looping = true;
                _simMusicLoaded = true;
                Console.WriteLine("[AUDIO] Música do Simulador carregada com sucesso: " + simPath);
            }
            else
            {
                Console.WriteLine("[AUDIO WARNING] Música do Simulador não encontrada na pasta Audio.");
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[AUDIO WARNING] Erro ao carregar músicas de fundo: {ex.Message}");
        }
    }

    /// <summary>
    /// Switches the active background music track and restarts its volume fade-in.
    /// </summary>
    public static void SwitchTrack(BackgroundMusicTrack track, SimulationConfig config)
    {
        // With audio off, only the switch to None (which stops the stream) goes through.
        if (!IsInitialized || (!config.EnableAudio && track != BackgroundMusicTrack.None)) return;
        // Returning early when the track is unchanged keeps a repeated call from restarting the
        // stream and the fade.
        if (_currentTrack == track) return;

        lock (_musicLock)
        {
            // Stop current track
            if (_currentTrack == BackgroundMusicTrack.Editor && _editorMusicLoaded)
            {
                Raylib.StopMusicStream(_editorMusic);
            }
            else if (_currentTrack == BackgroundMusicTrack.Simulator && _simMusicLoaded)
            {
                Raylib.StopMusicStream(_simMusic);
            }

            _currentTrack = track;
            // Starting at volume 0 with _fadeTime reset makes Update ramp the new track up from
            // silence over FadeDurationSeconds.
            _fadeTime = 0f;

            // Play new track
            if (_currentTrack == BackgroundMusicTrack.Editor && _editorMusicLoaded)
            {
                _editorMusic.Looping = true;
                Raylib.SetMusicVolume(_editorMusic, 0f);
                Raylib.PlayMusicStream(_editorMusic);
            }
            else if (_currentTrack == BackgroundMusicTrack.Simulator && _simMusicLoaded)
            {
                _simMusic.Looping = true;
                Raylib.SetMusicVolume(_simMusic, 0f);
                Raylib.PlayMusicStream(_simMusic);
            }
        }
    }

    /// <summary>
    /// Interpolates volume fade-in and streams buffer sequences every frame.
    /// </summary>
    public static void Update(AppMode mode, SimulationConfig config)
    {
        if (!IsInitialized || !config.EnableAudio || _isPaused)
        {
            // Turning audio off in the config switches to None, which stops the playing stream;
            // pausing or an uninitialized device leaves the current track as it is.
            if (_currentTrack != BackgroundMusicTrack.None && !config.EnableAudio)
            {
                SwitchTrack(BackgroundMusicTrack.None, config);
            }
            return;
        }

        BackgroundMusicTrack targetTrack = mode == AppMode.Editor ? BackgroundMusicTrack.Editor : BackgroundMusicTrack.Simulator;
        if (_currentTrack != targetTrack)
        {
            SwitchTrack(targetTrack, config);
        }

        // Fade interpolation
        float dt = Raylib.GetFrameTime();
        // _fadeTime is capped at 2.4 s, so it cannot grow without bound across long sessions.
        if (_fadeTime < FadeDurationSeconds)
        {
            _fadeTime = Math.Min(FadeDurationSeconds, _fadeTime + dt);
        }

        // Cosine ease interpolation curve (SmoothStep alternative)
        float t = Math.Clamp(_fadeTime / FadeDurationSeconds, 0f, 1f);
        // Half-cosine ease from 0 to 1: at t = 0.5, easeT = (1 - cos(π/2)) / 2 = 0.5, with a flat
        // start and end.
        float easeT = (1f - (float)Math.Cos(t * Math.PI)) * 0.5f;

        float masterVol = (float)Math.Clamp(config.MasterVolume, 0.0, 1.0);
        float bgmVol = (float)Math.Clamp(config.MusicVolume, 0.0, 1.0);

        lock (_musicLock)
        {
            if (_currentTrack == BackgroundMusicTrack.Editor && _editorMusicLoaded)
            {
                // For example, master 1.0, music 0.8 and full fade give 1.0 * 0.8 * 0.38 = 0.304
                // for the editor track.
                float targetEditorVol = Math.Clamp(masterVol * bgmVol * 0.38f * easeT, 0f, 1f);
                Raylib.SetMusicVolume(_editorMusic, targetEditorVol);

                Raylib.UpdateMusicStream(_editorMusic);
            }
            else if (_currentTrack == BackgroundMusicTrack.Simulator && _simMusicLoaded)
            {
                // The factor 1.05 can exceed 1 at full volumes (1 * 1 * 1.05), so the clamp caps
                // the value at 1.
                float targetSimVol = Math.Clamp(masterVol * bgmVol * 1.05f * easeT, 0f, 1f);
                Raylib.SetMusicVolume(_simMusic, targetSimVol);

                Raylib.UpdateMusicStream(_simMusic);
            }
        }
    }

    private static void LoadSoundEffect(SoundEffectType type, string fileName)
    {
        try
        {
            // Effects load from Assets/Audio under the base directory only, without the wider
            // search used for music; a missing file is skipped and Play stays silent for it.
            string rootPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "Audio");
            string fullPath = Path.Combine(rootPath, fileName);

            if (File.Exists(fullPath))
            {
                _loadedSounds[type] = Raylib.LoadSound(fullPath);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[AUDIO WARNING] Efeito '{fileName}' não pôde ser carregado: {ex.Message}");
        }
    }

    /// <summary>
    /// Plays a sound effect with a 0.2s per-effect cooldown.
    /// </summary>
    public static void Play(SoundEffectType type, SimulationConfig config, double currentTime = 0.0)
    {
        if (!IsInitialized || !config.EnableAudio) return;

        // A currentTime of 0 or below means "use Raylib's clock", so callers cannot pass a real
        // time of exactly 0.
        double now = currentTime > 0.0 ? currentTime : Raylib.GetTime();
        if (_lastPlayedTime.TryGetValue(type, out double lastPlayed))
        {
            if (now - lastPlayed < CooldownWindowSeconds)
            {
                return;
            }
        }

        // The timestamp is recorded even when the sound never loaded, so the cooldown applies to
        // every effect type the same way.
        _lastPlayedTime[type] = now;
        if (_loadedSounds.TryGetValue(type, out Sound sound))
        {
            // For example, master 0.5 and SFX 0.6 give volume 0.3; the product is clamped to 0..1.
            float sfxVol = (float)Math.Clamp(config.MasterVolume * config.SfxVolume, 0.0, 1.0);
            Raylib.SetSoundVolume(sound, sfxVol);
            Raylib.PlaySound(sound);
        }
    }

    /// <summary>
    /// Unloads all resources and closes the audio device if initialized.
    /// </summary>
    public static void Shutdown()
    {
        if (!IsInitialized) return;

        // The worker is stopped before unloading so it does not update a stream that is being
        // freed; the join waits at most 250 ms.
        _streamThreadRunning = false;
        try { _streamThread?.Join(250); }
        catch (Exception ex) { Console.WriteLine("[AudioManager] Thread join note: " + ex.Message); }
        _streamThread = null;

        try
        {
            lock (_musicLock)
            {
                if (_editorMusicLoaded)
                {
                    Raylib.StopMusicStream(_editorMusic);
                    Raylib.UnloadMusicStream(_editorMusic);
                    _editorMusicLoaded = false;
                }

                if (_simMusicLoaded)
                {
                    Raylib.StopMusicStream(_simMusic);
                    Raylib.UnloadMusicStream(_simMusic);
                    _simMusicLoaded = false;
                }
            }

            foreach (var sound in _loadedSounds.Values)
            {
                Raylib.UnloadSound(sound);
            }
            _loadedSounds.Clear();

            Raylib.CloseAudioDevice();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[AUDIO WARNING] Erro ao encerrar dispositivo de áudio: {ex.Message}");
        }
        finally
        {
            // Runs even if unloading throws, so later calls treat audio as off.
            IsInitialized = false;
            _currentTrack = BackgroundMusicTrack.None;
        }
    }
}
