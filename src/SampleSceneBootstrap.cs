/*
 * Prepares the questions when the scene starts. A coroutine clears the mission flags and logs,
 * resets the mission run through reflection, and waits for the API service to deliver questions.
 * It then normalizes each location name and feeds the same list to the location cache, the id
 * index and the runtime store. Any failure along the way logs an error and stops before the caches
 * are loaded, leaving them as they were.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SampleSceneBootstrap : MonoBehaviour
{
    [Header("Config")]
    public int totalPerguntas = 8;
    public int perguntasPorLocalizacao = 5;

    private void Start()
    {
        StartCoroutine(BootstrapPerguntas());
    }

    private IEnumerator BootstrapPerguntas()
    {
        MissionAnswerLog.ResetLog();

        // 0) garante missão sempre desativada no início da SampleScene
        MissionState.MissaoAtiva = false;
        MissionState.PerguntaAberta = false;
        MissionState.MissaoTerminada = false;

        // 1) reset do estado/progresso
        MissionAnswerLog.Reset();

        // Runs before the API call, so the run total is set even if loading fails later.
        TryResetMissionRun(totalPerguntas);

        // 2) garante que existe o serviço da API
        if (PerguntasApiService.Instance == null)
        {
            Debug.LogError("[SampleSceneBootstrap] PerguntasApiService.Instance está NULL.");
            yield break;
        }

        // 3) carrega perguntas da API real
        bool terminou = false;
        bool okFinal = false;
        List<PerguntaDTO> perguntasRecebidas = null;
        string msgFinal = "";

        // Yielding on the service's enumerator waits for it to finish. The callback only copies
        // its results into locals, which are checked once the wait returns.
        yield return PerguntasApiService.Instance.GetPerguntas((ok, perguntas, msg) =>
        {
            okFinal = ok;
            perguntasRecebidas = perguntas;
            msgFinal = msg;
            terminou = true;
        });

        // Covers the case where the enumerator ended without ever invoking the callback.
        if (!terminou)
        {
            Debug.LogError("[SampleSceneBootstrap] A chamada à API não terminou corretamente.");
            yield break;
        }

        if (!okFinal || perguntasRecebidas == null || perguntasRecebidas.Count == 0)
        {
            Debug.LogError("[SampleSceneBootstrap] Falha ao carregar perguntas da API: " + msgFinal);
            yield break;
        }

        // Normalization has to happen before CarregarPorLocalizacao, because that method groups by
        // localizacao. Null entries are skipped here and filtered out again by the cache.
        for (int i = 0; i < perguntasRecebidas.Count; i++)
        {
            if (perguntasRecebidas[i] != null)
            {
                perguntasRecebidas[i].localizacao =
                    LocalizacaoMapper.NormalizarLocalizacaoBD(
                        perguntasRecebidas[i].localizacao
                    );
            }
        }

        // 4) carrega a cache usada pelas localizações
        PerguntasCache.CarregarPorLocalizacao(perguntasRecebidas, perguntasPorLocalizacao);

        // 5) indexa por ID para o popup conseguir mostrar por id_pergunta
        PerguntasCache.IndexarPorId(perguntasRecebidas);
        PerguntasRuntimeStore.SetAll(perguntasRecebidas);

        Debug.Log("[SampleSceneBootstrap] Perguntas carregadas da API real: " + perguntasRecebidas.Count);
    }

    /// <summary>
    /// Tenta resetar a missão de várias formas possíveis
    /// conforme o que MissionRun tiver.
    /// </summary>
    private void TryResetMissionRun(int total)
    {
        // Members are looked up by name at run time, and only public static ones count.
        // ResetRun(int) is preferred. Otherwise ResetRun() is called, and then an int
        // TotalPerguntas field and/or writable property, whichever exist, receive the total. If
        // neither method exists, only a warning is logged.
        System.Type t = typeof(MissionRun);

        // Caso A: MissionRun.ResetRun(int)
        var metodoComInt = t.GetMethod(
            "ResetRun",
            System.Reflection.BindingFlags.Public |
            System.Reflection.BindingFlags.Static,
            null,
            new System.Type[] { typeof(int) },
            null
        );

        if (metodoComInt != null)
        {
            metodoComInt.Invoke(null, new object[] { total });
            return;
        }

        // Caso B: MissionRun.ResetRun() + campo TotalPerguntas estático
        var metodoSemParams = t.GetMethod(
            "ResetRun",
            System.Reflection.BindingFlags.Public |
            System.Reflection.BindingFlags.Static,
            null,
            System.Type.EmptyTypes,
            null
        );

        if (metodoSemParams != null)
        {
            metodoSemParams.Invoke(null, null);

            var campo = t.GetField(
                "TotalPerguntas",
                System.Reflection.BindingFlags.Public |
                System.Reflection.BindingFlags.Static
            );

            // The type check keeps SetValue from throwing when a field with that name holds some
            // other type.
            if (campo != null && campo.FieldType == typeof(int))
            {
                campo.SetValue(null, total);
            }

            var prop = t.GetProperty(
                "TotalPerguntas",
                System.Reflection.BindingFlags.Public |
                System.Reflection.BindingFlags.Static
            );

            if (prop != null && prop.PropertyType == typeof(int) && prop.CanWrite)
            {
                prop.SetValue(null, total);
            }

            return;
        }

        // Caso C: não existe em lado nenhum
        Debug.LogWarning("[SampleSceneBootstrap] Não encontrei MissionRun.ResetRun.");
    }
}
