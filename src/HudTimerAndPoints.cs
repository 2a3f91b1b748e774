using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Points fall at a constant rate that empties pontosIniciais in duracaoBaseSegundos. Right answers
/// add points without changing that rate, which stretches the total mission time.
/// </summary>
public class HudTimerAndPoints : MonoBehaviour
{
    [Header("UI")]
    public Slider sliderPontos;          // barra de pontos
    public TMP_Text txtPontos;           // "Pontos: X"
    public TMP_Text txtTempoTotal;       // "Tempo Total: Y"
    public TMP_Text txtRespostasCertas;  // "Z : Respostas : W"

    [Header("Config")]
    public float pontosIniciais = 180000f;
    public float duracaoBaseSegundos = 180f;   // 3 min
    public float pontosPorRespostaCerta = 30000f;
    public float pontosPorRespostaErrada = 30000f;

    /// <summary>
    /// REF automática para terminar a missão por pontos
    /// --> pegamos no PerguntaPopupController em runtime.
    /// </summary>
    [Header("Refs (fim automático)")]
    public PerguntaPopupController popupController;

    private float tempoDecorrido;
    private float pontosAtuais;
    private float pontosMaxAtingidos;

    private float taxaDecrescimoPorSegundo;
    private float bonusPontosTotal;

    private bool missaoAtiva;
    private bool terminou;
    private bool jaDisparouFim;
    private bool tempoPausado;

    // Estado final congelado (para manter valores após terminar)
    private int pontosFinalFixado = 0;
    private float tempoFinalFixado = 0f;

    // Calcula, a cada momento, quanto tempo a missão "deve" ter
    // em função dos pontos (base + bónus).
    private float TempoTotalDinamico()
    {
        if (taxaDecrescimoPorSegundo <= 0.0001f)
            return duracaoBaseSegundos; // fallback se algo estiver errado

        // With the defaults the rate is 180000 / 180 = 1000 points/s. Two right answers add 60000
        // bonus, so the limit becomes 180 + 60000 / 1000 = 240 s.
        return duracaoBaseSegundos +
               (bonusPontosTotal / taxaDecrescimoPorSegundo);
    }

    /// <summary>
    /// Nothing counts until this is called. Calling it again fully restarts points, time, bonus and
    /// the one-shot end guard.
    /// </summary>
    public void IniciarMissao()
    {
        // Garantir referência ao popup sempre que começa a missão
        if (popupController == null)
        {
            popupController = FindFirstObjectByType<PerguntaPopupController>();
        }

        tempoDecorrido = 0f;
        terminou = false;
        missaoAtiva = true;
        jaDisparouFim = false;
        tempoPausado = false;          //  garantir reset

        bonusPontosTotal = 0f;

        pontosAtuais = pontosIniciais;
        pontosMaxAtingidos = pontosIniciais;

        // Sem mínimo ao fim base: aumenta/diminui dinamicamente com os bónus
        taxaDecrescimoPorSegundo =
            duracaoBaseSegundos <= 0.01f ? 0f : (pontosIniciais / duracaoBaseSegundos);

        AtualizarUI();
    }

    private void Update()
    {
        // Se já terminou, manter UI congelada
        if (terminou)
        {
            // This is refreshed every frame while frozen so the right/wrong counters keep
            // following the answer log.
            AtualizarUIFixado();
            return;
        }

        if (!missaoAtiva)
            return;
        if (tempoPausado)
            return; 

        // Atualizar tempo decorrido
        tempoDecorrido += Time.deltaTime;

        // Atualizar pontos com base no decréscimo constante
        pontosAtuais -= taxaDecrescimoPorSegundo * Time.deltaTime;
        if (pontosAtuais < 0f)
            pontosAtuais = 0f;

        if (pontosAtuais > pontosMaxAtingidos)
            pontosMaxAtingidos = pontosAtuais;

        AtualizarUI();

        // Fim por pontos ou tempo dinâmico
        if (pontosAtuais <= 0f || tempoDecorrido >= TempoTotalDinamico())
        {
            // The UI was already refreshed above. TerminarPorTempoEsgotado then overwrites it with
            // the frozen zero state.
            TerminarPorTempoEsgotado();
        }
    }

    // Chamar isto quando a resposta da pergunta é CERTA
    public void AdicionarPontosRespostaCerta()
    {
        if (!missaoAtiva || terminou) return;

        // Se já está a zero (ou menos), não ganha mais nada
        if (pontosAtuais <= 0f) return;

        pontosAtuais += pontosPorRespostaCerta;
        // bonusPontosTotal feeds TempoTotalDinamico. At 1000 points/s, each 30000 bonus extends
        // the limit by 30 s.
        bonusPontosTotal += pontosPorRespostaCerta;

        if (pontosAtuais > pontosMaxAtingidos)
            pontosMaxAtingidos = pontosAtuais;

        //  O tempo NÃO é alterado aqui.
        // Ele aumentará naturalmente quando, com os novos pontos,
        // o jogador chegar aos 0 pontos mais tarde.
        AtualizarUI();
    }

    // Chamar isto quando a resposta NÃO é certa (erro ou timeout)
    public void SubtrairPontosRespostaErrada()
    {
        if (!missaoAtiva || terminou) return;

        // Se já está a zero (ou menos), não desconta mais nada
        if (pontosAtuais <= 0f) return;

        // Only points drop here. bonusPontosTotal is untouched, so the time limit stays the same
        // and the zero-points check is what ends the run early.
        pontosAtuais -= pontosPorRespostaErrada;
        if (pontosAtuais < 0f) pontosAtuais = 0f;

        // Não mexer na taxa: o tempo total "encolhe" porque demoraste menos a chegar aos 0
        AtualizarUI();

        // Regra: ao chegar a 0 por erros → acabar
        if (pontosAtuais <= 0f)
        {
            TerminarPorTempoEsgotado();
        }
    }

    // Pausar a missão (pontos e tempo não contam mais)
    public void PararTempoMissao()
    {
        // This stops both decay and the clock but leaves missaoAtiva set, so answers and time-away
        // penalties still change the paused score.
        tempoPausado = true;
        // Mantemos missaoAtiva como está para não bloquear nada do resto do fluxo.
    }

    private void TerminarPorTempoEsgotado()
    {
        // One-shot guard: ForcarFimPorPontosZero fires at most once per IniciarMissao, even if
        // time, errors and penalties all reach zero together.
        if (jaDisparouFim) return;
        jaDisparouFim = true;

        // Congela o estado final NO TERMO
        // - Pontos finais devem ser 0 (por erro ou por tempo)
        // - Tempo final é o tempo real em que a run terminou (clamp para não passar do "tempo total dinâmico")
        pontosAtuais = 0f;
        pontosFinalFixado = 0;
        // The clamp is needed because the last frame or a time-away penalty can overshoot the
        // limit. For example, 240.013 s is fixed as 240 s.
        tempoFinalFixado = Mathf.Min(tempoDecorrido, TempoTotalDinamico());

        // Marcamos a missão como terminada NA HUD
        terminou = true;
        missaoAtiva = false;

        // garantir pausa no fim
        tempoPausado = true;

        // garantir HUD a zero e estático a partir de agora
        AtualizarUIFixado();

        // Avisar o PerguntaPopupController para finalizar
        if (popupController == null)
        {
            popupController = FindFirstObjectByType<PerguntaPopupController>();
        }

        if (popupController != null)
        {
            popupController.ForcarFimPorPontosZero();
        }
        else
        {
            Debug.LogError("HudTimerAndPoints -> popupController não encontrado para terminar missão.");
        }
    }

    /// <summary>
    /// Aplica penalização por saída da missão.
    /// Os segundos fora contam como tempo decorrido e descontam
    /// pontos_perdidos = taxaPorSegundo * segundosFora.
    /// </summary>
    public void AplicarPenalizacaoTempoFora(float segundosFora)
    {
        // This is ignored before IniciarMissao and after the end, and zero or negative durations
        // are ignored too.
        if (!missaoAtiva || terminou)
            return;

        if (segundosFora <= 0f)
            return;

        // Penaliza o tempo (acelera o fim) através dos pontos
        tempoDecorrido += segundosFora;

        // Example at 1000 points/s: 12 s away costs 12000 points and adds 12 s of elapsed time.
        float deltaPontos = taxaDecrescimoPorSegundo * segundosFora;
        pontosAtuais -= deltaPontos;

        if (pontosAtuais < 0f)
            pontosAtuais = 0f;

        AtualizarUI();

        if (pontosAtuais <= 0f || tempoDecorrido >= TempoTotalDinamico())
        {
            TerminarPorTempoEsgotado();
        }
    }

    /// <summary>
    /// Fixa o estado final (pontos/tempo) e termina a missão.
    /// Se já terminou, não mexe em nada.
    /// </summary>
    public void TerminarMissaoFixarResultado()
    {
        // Unlike TerminarPorTempoEsgotado, this keeps the current points and the unclamped elapsed
        // time, and it does not notify the popup controller.
        if (terminou) return;

        pontosFinalFixado = Mathf.RoundToInt(Mathf.Max(0f, pontosAtuais));
        tempoFinalFixado = tempoDecorrido;

        terminou = true;
        missaoAtiva = false;

        // Congelar o timer
        tempoPausado = true;

        AtualizarUIFixado();
    }

    /// <summary>true se a missão já foi terminada (por tempo esgotado ou por sair primeiro).</summary>
    public bool MissaoTerminou()
    {
        // This is also true when MissionState.MissaoTerminada is set, even if this HUD has not
        // frozen itself.
        return terminou || MissionState.MissaoTerminada;
    }

    // ----- Formatação do tempo -----
    private string FormatarTempoBonito(float totalSegundos)
    {
        if (totalSegundos < 0f)
            totalSegundos = 0f;

        // Converte para "unidades" de 1/100 de segundo
        int totalCentesimos = Mathf.FloorToInt(totalSegundos * 100f);

        // Example: 75.25 s gives 7525 hundredths, shown as "01:15.25", and 3725.5 s shows as
        // "01:02:05.50". The floor truncates, so 59.999 s shows 59.99.
        int horas       = totalCentesimos / (60 * 60 * 100); // 360.000
        int resto       = totalCentesimos % (60 * 60 * 100);
        int minutos     = resto / (60 * 100);                // 6000
        int restoMin    = resto % (60 * 100);
        int segundos    = restoMin / 100;                    // 100
        int centesimos  = restoMin % 100;                    // 1

        if (horas > 0)
        {
            // HH:MM:SS.CC
            return string.Format(
                "{0:00}:{1:00}:{2:00}.{3:00}",
                horas,
                minutos,
                segundos,
                centesimos
            );
        }
        else
        {
            // MM:SS.CC
            return string.Format(
                "{0:00}:{1:00}.{2:00}",
                minutos,
                segundos,
                centesimos
            );
        }
    }

    // ----- Atualiza UI normal (durante a missão) -----
    private void AtualizarUI()
    {
        // Slider: barra relativa ao máximo de pontos já atingido
        if (sliderPontos != null)
        {
            // The bar is relative to the highest points reached, not pontosIniciais, so a bonus
            // refills it to full. The threshold avoids dividing by zero.
            float progresso = (pontosMaxAtingidos > 0.01f)
                ? (pontosAtuais / pontosMaxAtingidos)
                : 0f;

            progresso = Mathf.Clamp01(progresso);
            sliderPontos.value = progresso;
        }

        // Texto pontos
        if (txtPontos != null)
        {
            txtPontos.text = "Pontos: " + Mathf.RoundToInt(pontosAtuais).ToString();
        }

        // Texto tempo
        if (txtTempoTotal != null)
        {
            txtTempoTotal.text = "Tempo Total: " +
                                 FormatarTempoBonito(tempoDecorrido);
        }

        // Texto respostas certas
        if (txtRespostasCertas != null)
        {
            int certas = MissionRun.RespostasCertas;

            // erradas = perguntas já respondidas (marcadas) - certas
            int erradas = MissionAnswerLog.GetErradas(certas);

            txtRespostasCertas.text = certas.ToString() + " : Respostas : " + erradas.ToString();
        }
    }

    // ----- Atualiza UI congelada (estado final) -----
    private void AtualizarUIFixado()
    {
        // Pontos finais fixados
        if (txtPontos != null)
            txtPontos.text = "Pontos: " + pontosFinalFixado.ToString();

        // Tempo total fixado
        if (txtTempoTotal != null)
            txtTempoTotal.text = "Tempo Total: " + FormatarTempoBonito(tempoFinalFixado);

        // Barra com base no máximo já atingido
        if (sliderPontos != null)
        {
            // pontosFinalFixado is 0 after a time-out, so the bar ends empty. After
            // TerminarMissaoFixarResultado it keeps the final share.
            float progresso = (pontosMaxAtingidos > 0.01f) ? (pontosFinalFixado / pontosMaxAtingidos) : 0f;
            sliderPontos.value = Mathf.Clamp01(progresso);
        }

        // Respostas certas fixadas + erradas consistentes
        if (txtRespostasCertas != null)
        {
            int certas = MissionRun.RespostasCertas;
            int erradas = MissionAnswerLog.GetErradas(certas);
            txtRespostasCertas.text = certas.ToString() + " : Respostas : " + erradas.ToString();
        }
    }

    // Usado pelo PerguntaPopupController e pelo MissionPauseGuard
    public int GetPontosFinais()
    {
        // Returns the live rounded value until the run ends and the fixed value afterwards; the
        // same holds for time below.
        if (!terminou)
            return Mathf.RoundToInt(Mathf.Max(0f, pontosAtuais));

        return pontosFinalFixado;
    }
    public float GetTempoTotalFloat()
    {
        if (!terminou)
            return tempoDecorrido;

        return tempoFinalFixado;
    }
}
