/// <summary>
/// Static mission flags shared across components; MissaoAtiva defaults to true.
/// </summary>
public static class MissionState
{
    public static bool MissaoAtiva = true;
    public static bool PerguntaAberta = false;
    public static bool MissaoTerminada = false;
}
