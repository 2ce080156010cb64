namespace Evolution.Rendering;

/// <summary>Faixa de musica de fundo. <see cref="None"/> silencia o stream sem perder o volume configurado.</summary>
public enum BackgroundMusicTrack
{
    /// <summary>
    /// Keep None first so the default track is silence.
    /// </summary>
    None,
    Editor,
    Simulator
}
