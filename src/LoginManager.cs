/*
 * Runs the login screen. It validates the typed email and password, calls the login API in a
 * coroutine, stores the returned session in PlayerPrefs and then loads the next scene. Start wires
 * the button and, one frame later, restores the remember-me toggle, the saved email and any
 * message an earlier pass through this scene left in PlayerPrefs. After a successful login, a
 * finished mission result stored locally is sent first. If that result belongs to another user,
 * the session is reverted and LoginScene reloads with an error; if sending fails, the user still
 * reaches the main scene with a note. The loginEmCurso flag and the disabled button block a second
 * attempt, and every exit path after they are set calls FinalizarProcessoLogin to release them.
 */
using System.Collections;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoginManager : MonoBehaviour
{
    [Header("UI")]
    public TMP_InputField inputEmail;
    public TMP_InputField inputPassword;
    public TMP_Text txtFeedback;
    public Button btnLogin;

    [Header("Opcional")]
    public Toggle toggleRememberMe;

    [Header("Scenes")]
    public string nomeSceneDepoisLogin = "MainMenuScene";

    [Header("Remember Me")]
    public bool rememberMeLigadoPorDefeito = true;

    /// <summary>
    /// Set to true in Login just before the network work starts, so repeated clicks return at once
    /// until FinalizarProcessoLogin clears it.
    /// </summary>
    private bool loginEmCurso = false;
    /// <summary>
    /// Shown when the pending mission belongs to a different account, and also used as the fallback
    /// text in ReverterLoginPorMissaoPendente.
    /// </summary>
    private const string PendingLoginBlockMessage = "Enquanto existir o registo de uma missão pendente, não conseguirá fazer login.";

    private void Awake()
    {
        // Done in Awake so the key exists before InitLoginUI reads it; the key is only written
        // when absent, so a choice stored on an earlier run is kept.
        GarantirRememberMePorDefeito();
    }

    private void Start()
    {
        if (btnLogin != null)
        {
            // Clears listeners added from script before adding Login, so running Start again on
            // the same button does not stack handlers.
            btnLogin.onClick.RemoveAllListeners();
            btnLogin.onClick.AddListener(Login);
        }

        StartCoroutine(InitLoginUI());
    }

    private void GarantirRememberMePorDefeito()
    {
        if (!PlayerPrefs.HasKey("rememberMe"))
        {
            PlayerPrefs.SetInt("rememberMe", rememberMeLigadoPorDefeito ? 1 : 0);
            PlayerPrefs.Save();
        }
    }

    private IEnumerator InitLoginUI()
    {
        // Waits one frame, so the toggle and input fields are restored after this frame's Start
        // calls.
        yield return null;

        CarregarRememberMe();
        CarregarCredenciaisGuardadas();

        // ReverterLoginPorMissaoPendente writes this before reloading LoginScene; it is shown once
        // and deleted so it does not reappear on the next visit.
        string kickMsg = PlayerPrefs.GetString("login_pending_error_msg", "");
        if (!string.IsNullOrWhiteSpace(kickMsg))
        {
            SetFeedbackErro(kickMsg);
            PlayerPrefs.DeleteKey("login_pending_error_msg");
            PlayerPrefs.Save();
        }

        // ContinuarLoginComResultadoPendente writes this. Because it is read after the error
        // message, it overwrites the error text when both keys are present.
        string successMsg = PlayerPrefs.GetString("login_success_msg", "");
        if (!string.IsNullOrWhiteSpace(successMsg))
        {
            SetFeedbackInfo(successMsg);
            PlayerPrefs.DeleteKey("login_success_msg");
            PlayerPrefs.Save();
        }
    }

    public void Login()
    {
        if (loginEmCurso) return;

        LimparFeedback();

        // The email is trimmed but the password is not, so spaces inside a password are kept; a
        // password made only of spaces is still rejected below.
        string email = inputEmail != null ? inputEmail.text.Trim() : "";
        string password = inputPassword != null ? inputPassword.text : "";

        if (string.IsNullOrWhiteSpace(email))
        {
            SetFeedbackErro("O email é obrigatório.");
            return;
        }

        if (!IsValidEmail(email))
        {
            SetFeedbackErro("Email inválido.");
            return;
        }

        if (string.IsNullOrWhiteSpace(password))
        {
            SetFeedbackErro("Necessita de introduzir a password.");
            return;
        }

        // Clears the previous session before the request, so a failed attempt leaves no old
        // id_usuario or auth_token behind; remember-me keys are untouched.
        LimparSessaoGuardada();

        loginEmCurso = true;
        if (btnLogin != null)
            btnLogin.interactable = false;

        // The flag and button are already set at this point, so this early exit has to release
        // them.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            FinalizarProcessoLogin();
            SetFeedbackErro("Necessita de ter a internet ligada!");
            return;
        }
        
        StartCoroutine(FazerLoginApi(email, password));
    }


    private IEnumerator FazerLoginApi(string email, string password)
    {
        SetFeedbackInfo("A validar login...");

        if (LoginApiService.Instance == null)
        {
            FinalizarProcessoLogin();
            SetFeedbackErro("Erro: LoginApiService não encontrado.");
            yield break;
        }

        // The API reports through a callback, so its results are copied into these locals;
        // terminou records whether the callback ran at all.
        bool terminou = false;
        bool okFinal = false;
        LoginResponse respFinal = null;
        string msgFinal = "";

        yield return LoginApiService.Instance.Login(
            email,
            password,
            (ok, resp, msg) =>
            {
                terminou = true;
                okFinal = ok;
                respFinal = resp;
                msgFinal = msg;
            }
        );

        // The Login coroutine ended without calling back, so only a generic error can be shown.
        if (!terminou)
        {
            FinalizarProcessoLogin();
            SetFeedbackErro("Erro no login.");
            yield break;
        }

        if (!okFinal || respFinal == null)
        {
            FinalizarProcessoLogin();

            string erroFinal = msgFinal;

            // Reachability is checked again after the failure; being offline overrides whatever
            // message came back.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                erroFinal = "Necessita de ter a internet ligada!";
            }
            else if (!string.IsNullOrWhiteSpace(erroFinal))
            {
                // Matches lowercased connection phrases. For example, "Cannot resolve destination
                // host" becomes "cannot resolve destination host" and is replaced by the internet
                // message. Any other text, such as a server's rejection message, is shown
                // unchanged.
                string erroLower = erroFinal.ToLowerInvariant();

                if (erroLower.Contains("cannot resolve destination host") ||
                    erroLower.Contains("resolve host") ||
                    erroLower.Contains("cannot connect") ||
                    erroLower.Contains("failed to connect") ||
                    erroLower.Contains("network"))
                {
                    erroFinal = "Necessita de ter a internet ligada!";
                }
            }

            SetFeedbackErro(erroFinal);
            yield break;
        }

        // The session and remember-me are saved before the pending check, so a reverted login must
        // clear the session again.
        GuardarSessao(respFinal);
        GuardarRememberMe(email, password);
        LimparFeedback();

        // Se existir missão terminada localmente, antes de ir à menu principal
        // primeiro tenta atualizar/resgatar o prémio
        if (TemResultadoPendente())
        {
            // The nested coroutine loads a scene on each of its paths, so this one just stops
            // afterwards.
            yield return StartCoroutine(TentarEnviarResultadoPendenteAposLogin(respFinal));
            yield break;
        }

        FinalizarProcessoLogin();
        SceneManager.LoadScene(nomeSceneDepoisLogin);
    }
    private IEnumerator TentarEnviarResultadoPendenteAposLogin(LoginResponse loginResp)
    {
        // Loads the data again; if it is gone or has no pending result, the login completes
        // normally.
        MissionPendingData data = MissionPersistence.Load();

        if (data == null || !data.existeResultadoPendente)
        {
            FinalizarProcessoLogin();
            SceneManager.LoadScene(nomeSceneDepoisLogin);
            yield break;
        }

        if (loginResp == null || loginResp.id_usuario <= 0)
        {
            ReverterLoginPorMissaoPendente("Sessão inválida para atualizar missão pendente.");
            yield break;
        }

        // A stored id of 0 or less passes as unknown. For example, stored 12 with logged-in 15
        // reverts the login, while stored 0 continues and sends 0 as the user id.
        if (data.idUsuario > 0 && data.idUsuario != loginResp.id_usuario)
        {
            ReverterLoginPorMissaoPendente(PendingLoginBlockMessage);
            yield break;
        }

        SetFeedbackInfo("A tentar atualizar resultado pendente...");

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            ContinuarLoginComResultadoPendente("Login efetuado. Sem internet para enviar o resultado pendente.");
            yield break;
        }

        FinalizarMissaoApi api = FinalizarMissaoApi.GetOrCreateInstance();

        if (api == null)
        {
            ContinuarLoginComResultadoPendente("Login efetuado. O resultado pendente não pôde ser enviado agora.");
            yield break;
        }

        // Fills the static MissionAnswerLog with exactly eight entries, so both stored arrays must
        // hold at least eight items or this throws.
        for (int i = 0; i < 8; i++)
        {
            MissionAnswerLog.PerguntaIds[i] = data.perguntaIds[i];
            MissionAnswerLog.RespostasDadas[i] = data.respostasDadas[i];
        }

        bool terminou = false;
        bool okFinal = false;
        FinalizarMissaoApi.FinalizarMissaoResponse respFinal = null;
        string msgFinal = "";

        // Everything sent comes from the stored mission data, including its own session token, not
        // from the login response.
        yield return StartCoroutine(api.FinalizarMissao(
            data.idUsuario,
            data.idPremio,
            data.tokenSessao,
            data.respostasCertas,
            data.pontosAtuais,
            data.tempoDecorrido,
            (ok, resp, msg) =>
            {
                terminou = true;
                okFinal = ok;
                respFinal = resp;
                msgFinal = msg;
            }
        ));

        // Any of these four failures keeps the local data and goes to the main scene with a note
        // passed through login_success_msg.
        if (!terminou || !okFinal || respFinal == null || !respFinal.ok)
        {
            string msgFalha = string.IsNullOrWhiteSpace(msgFinal)
                ? "Login efetuado. O resultado pendente continua guardado localmente e será tentado novamente mais tarde."
                : "Login efetuado. O resultado pendente continua guardado localmente. " + msgFinal;

            ContinuarLoginComResultadoPendente(msgFalha);
            yield break;
        }

        // True only when the stored end date parses and lies in the future.
        bool isProvisorio = MissaoPendenteAindaEhProvisoria(data);

        // preparar contexto para a ResultadosScene2 do resultado depois de ter retirado da API
        ResultadosContext.SelectedPremioId = data.idPremio;
        ResultadosContext.HighlightUserId = data.idUsuario;
        ResultadosContext.IsProvisorio = isProvisorio;

        // The same three values are also stored in PlayerPrefs, next to the static context.
        PlayerPrefs.SetInt("resultado_selected_premio_id", data.idPremio);
        PlayerPrefs.SetInt("resultado_highlight_user_id", data.idUsuario);
        PlayerPrefs.SetInt("resultado_is_provisorio", isProvisorio ? 1 : 0);
        PlayerPrefs.Save();

        // limpar só depois de sucesso total
        MissionPersistence.Clear();
        MissionSessionRuntime.Clear();
        MissionAnswerLog.Reset();

        FinalizarProcessoLogin();
        // A successful send goes to the results scene instead of nomeSceneDepoisLogin.
        SceneManager.LoadScene("ResultadosScene2");
    }

    private bool TemResultadoPendente()
    {
        MissionPendingData data = MissionPersistence.Load();
        return data != null && data.existeResultadoPendente;
    }
    
    private bool MissaoPendenteAindaEhProvisoria(MissionPendingData data)
    {
        if (data == null)
            return false;

        // A missing or unparseable date counts as final. TryParse uses the current culture, and
        // the comparison uses local time: "2030-01-01 00:00" parses, and Now is earlier, so the
        // result is true.
        if (string.IsNullOrWhiteSpace(data.dataTerminoRaw))
            return false;

        if (!System.DateTime.TryParse(data.dataTerminoRaw, out System.DateTime dtTermino))
            return false;

        return System.DateTime.Now < dtTermino;
    }

    private void GuardarSessao(LoginResponse resp)
    {
        // Name, email and tokens are each written under two keys. LimparSessaoGuardada deletes the
        // same set, so both methods must change together.
        PlayerPrefs.SetInt("id_usuario", resp.id_usuario);
        PlayerPrefs.SetString("Nome", resp.nome ?? "");
        PlayerPrefs.SetString("Nickname", resp.nickname ?? "");
        PlayerPrefs.SetString("nickname", resp.nickname ?? "");
        PlayerPrefs.SetString("Email", resp.email ?? "");
        PlayerPrefs.SetString("email", resp.email ?? "");
        PlayerPrefs.SetInt("numero_tokens", resp.numero_tokens);
        PlayerPrefs.SetInt("tokens", resp.numero_tokens);
        PlayerPrefs.SetInt("sessao_ativa", 1);

        // An empty token removes the key instead of storing a blank value.
        if (!string.IsNullOrWhiteSpace(resp.auth_token))
        {
            PlayerPrefs.SetString("auth_token", resp.auth_token);
        }
        else
        {
            PlayerPrefs.DeleteKey("auth_token");
        }

        if (!string.IsNullOrWhiteSpace(resp.sessao_expira_em))
        {
            PlayerPrefs.SetString("sessao_expira_em", resp.sessao_expira_em);
        }
        else
        {
            PlayerPrefs.DeleteKey("sessao_expira_em");
        }

        PlayerPrefs.Save();

        Debug.Log("Login OK -> id_usuario=" + resp.id_usuario);
        Debug.Log("Login OK -> nickname=" + resp.nickname);
        Debug.Log("Login OK -> numero_tokens=" + resp.numero_tokens);
        // Logs only whether a token arrived, never its value.
        Debug.Log("Login OK -> auth_token=" + (string.IsNullOrWhiteSpace(resp.auth_token) ? "(vazio)" : "[recebido]"));
    }

    private void LimparSessaoGuardada()
    {
        // manter o rememberMe e o email guardado para ser lido nas outras cenas
        PlayerPrefs.DeleteKey("id_usuario");
        PlayerPrefs.DeleteKey("Nome");
        PlayerPrefs.DeleteKey("Nickname");
        PlayerPrefs.DeleteKey("nickname");
        PlayerPrefs.DeleteKey("Email");
        PlayerPrefs.DeleteKey("email");
        PlayerPrefs.DeleteKey("numero_tokens");
        PlayerPrefs.DeleteKey("tokens");
        PlayerPrefs.DeleteKey("sessao_ativa");
        PlayerPrefs.DeleteKey("auth_token");
        PlayerPrefs.DeleteKey("sessao_expira_em");
        PlayerPrefs.Save();
    }

    private void ContinuarLoginComResultadoPendente(string msg)
    {
        FinalizarProcessoLogin();

        // Fallback used when the caller passes empty text.
        if (string.IsNullOrWhiteSpace(msg))
            msg = "Login efetuado. Existe um resultado pendente de envio que será tentado novamente quando houver condições.";

        PlayerPrefs.SetString("login_success_msg", msg);
        PlayerPrefs.Save();

        SceneManager.LoadScene(nomeSceneDepoisLogin);
    }

    private void ReverterLoginPorMissaoPendente(string msg)
    {
        // Undoes the session saved after the API login; the remember-me keys written by
        // GuardarRememberMe remain.
        LimparSessaoGuardada();
        FinalizarProcessoLogin();

        if (string.IsNullOrWhiteSpace(msg))
            msg = PendingLoginBlockMessage;

        PlayerPrefs.SetString("login_pending_error_msg", msg);
        PlayerPrefs.Save();

        // Reloading LoginScene runs InitLoginUI again, which shows the stored message.
        SceneManager.LoadScene("LoginScene");
    }

    private void FinalizarProcessoLogin()
    {
        loginEmCurso = false;

        if (btnLogin != null)
            btnLogin.interactable = true;
    }

    /// <summary>
    /// Clears the session and applies the remember-me rule before returning to LoginScene.
    /// </summary>
    public void Logout()
    {
        LimparSessaoGuardada();
        LimparRememberMeLocal();

        SceneManager.LoadScene("LoginScene");
    }

    private void CarregarRememberMe()
    {
        // Defaults to 0 here, but Awake has already created the key, so the default applies only
        // if the key is deleted in between.
        int saved = PlayerPrefs.GetInt("rememberMe", 0);
        Debug.Log("rememberMe guardado = " + saved);

        if (toggleRememberMe != null)
        {
            toggleRememberMe.isOn = saved == 1;
        }

        Debug.Log("toggleRememberMe.isOn final = " + (toggleRememberMe != null && toggleRememberMe.isOn));
    }

    private void CarregarCredenciaisGuardadas()
    {
        // The fields are filled only when rememberMe is exactly 1.
        if (PlayerPrefs.GetInt("rememberMe", 0) != 1)
            return;

        if (inputEmail != null)
            inputEmail.text = PlayerPrefs.GetString("saved_email", "");

        if (inputPassword != null)
            inputPassword.text = PlayerPrefs.GetString("saved_password", "");
    }

    private void GuardarRememberMe(string email, string password)
    {
        // Without a toggle in the scene, the Inspector default decides.
        bool lembrar = toggleRememberMe != null
            ? toggleRememberMe.isOn
            : rememberMeLigadoPorDefeito;

        PlayerPrefs.SetInt("rememberMe", lembrar ? 1 : 0);

        if (lembrar)
        {
            // Only the email is kept; any saved password is deleted on each successful login.
            PlayerPrefs.SetString("saved_email", email ?? "");
            PlayerPrefs.DeleteKey("saved_password");
        }
        else
        {
            PlayerPrefs.DeleteKey("saved_email");
            PlayerPrefs.DeleteKey("saved_password");
        }

        PlayerPrefs.Save();
    }

    private void LimparRememberMeLocal()
    {
        // rememberMe keeps its current value. When it is 1 the saved email survives logout;
        // otherwise the stored credentials are deleted.
        if (PlayerPrefs.GetInt("rememberMe", 0) == 1)
        {
            // Se o utilizador marcou Remember Me, limpamos só a sessão
            // para o email continuar guardado localmente
            PlayerPrefs.SetInt("rememberMe", 1);
        }
        else
        {
            // Se já tinha "Lembrar-me" desligado, mantemos assim
            // e limpamos mesmo as credenciais guardadas
            PlayerPrefs.SetInt("rememberMe", 0);
            PlayerPrefs.DeleteKey("saved_email");
            PlayerPrefs.DeleteKey("saved_password");
        }

        PlayerPrefs.Save();
    }


    /// <summary>
    /// Colour marks the kind of message: white when cleared, green for progress or info, red for
    /// errors.
    /// </summary>
    private void LimparFeedback()
    {
        if (txtFeedback == null) return;

        txtFeedback.text = "";
        txtFeedback.color = Color.white;
    }

    private void SetFeedbackInfo(string msg)
    {
        if (txtFeedback == null) return;

        txtFeedback.text = msg;
        txtFeedback.color = Color.green;
    }

    private void SetFeedbackErro(string msg)
    {
        if (txtFeedback == null) return;

        txtFeedback.text = msg;
        txtFeedback.color = Color.red;
    }

    private bool IsValidEmail(string email)
    {
        string pattern = @"^[^@\s]+@[^@\s]+\.[^@\s]+$";
        return Regex.IsMatch(email, pattern, RegexOptions.IgnoreCase);
    }
}
