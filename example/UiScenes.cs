/*
 * Builds the menu scenes in code and registers each builder under the scene name that loads it.
 * Every builder makes a Canvas with an EventSystem, the scene's manager component and the UI that
 * manager references. It also adds root service objects whose URL fields point at backend scripts.
 * Card and row prefabs go through UnityHost.MakePrefab and are held by the managers. The other
 * scene names get only a title and a back button, whose action is drawn from that scene's
 * SceneLoader.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Example.SceneKit;

namespace Example
{
    // The menu scenes as the Unity scenes hold them: objects, components, inspector wiring, services with URLs.
    public static class UiScenes
    {
        public static void Register()
        {
            UnityHost.RegisterScene("LoginScene", Login);
            UnityHost.RegisterScene("MainMenuScene", MainMenu);
            UnityHost.RegisterScene("JogarScene", Jogar);
            UnityHost.RegisterScene("ResultadosScene", Resultados);
            UnityHost.RegisterScene("ResultadosScene2", Resultados2);
            UnityHost.RegisterScene("DetalhesPremioScene", DetalhesPremio);
            // The lambda picks the back action from the scene's SceneLoader; here, Registar
            // returns to login.
            UnityHost.RegisterScene("RegistarScene", () => Placeholder("Registar", l => l.GoToLogin));
            UnityHost.RegisterScene("ForgotPasswordScene", () => Placeholder("Recuperar password", l => l.GoToLogin));
            UnityHost.RegisterScene("ComprarTokensScene", () => Placeholder("Comprar tokens", l => l.GoToMainMenu));
            // This back action ignores the loader. It adds a ResultadosManager object while the
            // scene is built and uses that object's VoltarAoMenu.
            UnityHost.RegisterScene("DetalheResultadoScene", () => Placeholder("Detalhe do resultado",
                l => Obj("ResultadosManager").AddComponent<ResultadosManager>().VoltarAoMenu));
        }

        // Canvas + EventSystem, as every UI scene has them.
        static Transform Canvas()
        {
            // Each UI scene gets its own EventSystem beside the canvas.
            Obj("EventSystem").AddComponent<EventSystem>();
            var c = Ui("Canvas");
            // The full type name is needed because this class's own Canvas method hides it.
            c.AddComponent<UnityEngine.Canvas>();
            return c.transform;
        }

        static Button Btn(string name, Transform parent, string label, UnityAction onClick = null)
        {
            var b = Button(name, parent, label);
            // Only non-null actions become listeners.
            if (onClick != null) b.onClick.AddListener(onClick);
            return b;
        }

        /// <summary>
        /// Includes inactive children, such as labels inside panels built hidden.
        /// </summary>
        static TMP_Text Label(Button b) => b.GetComponentInChildren<TMP_Text>(true);

        /// <summary>
        /// A root SceneLoader whose methods back the navigation buttons.
        /// </summary>
        static SceneLoader Loader() => Obj("SceneLoader").AddComponent<SceneLoader>();

        // A service singleton as a root object (DontDestroyOnLoad), its URL field pointed at the backend.
        static T Service<T>(Action<T> setUrl) where T : Component
        {
            // The object takes the type's name, for example "LoginApiService", so Game.Find can
            // reach it by that name.
            var s = Obj(typeof(T).Name).AddComponent<T>();
            setUrl(s);
            return s;
        }

        static PremiosApiService PremiosService() => Service<PremiosApiService>(s => s.getPremiosUrl = Backend.Url("get_premios.php"));

        /// <summary>
        /// One service object carries all three results URLs.
        /// </summary>
        static void ResultadosService() => Service<ResultadosApiService>(s =>
        {
            s.urlGetResultadosPremios = Backend.Url("get_resultados_premios.php");
            s.urlGetResultadosPremio = Backend.Url("get_resultados_premio.php");
            s.urlReivindicarPremio = Backend.Url("reivindicar_premio.php");
        });

        static TMP_Dropdown Dropdown(string name, Transform parent)
        {
            var d = Ui(name, parent).AddComponent<TMP_Dropdown>();
            // The caption is a child named "Label".
            d.captionText = Text("Label", d.transform);
            return d;
        }

        static void Login()
        {
            var canvas = Canvas();
            var loader = Loader();
            Text("TxtTitulo", canvas, "QUAVITOR");
            var m = Obj("LoginManager").AddComponent<LoginManager>();
            m.inputEmail = Input("InputEmail", canvas);
            m.inputPassword = Input("InputPassword", canvas);
            m.toggleRememberMe = Toggle("ToggleLembrar", canvas);
            m.btnLogin = Btn("BtnEntrar", canvas, "Entrar");
            m.txtFeedback = Text("TxtMensagem", canvas);
            Btn("BtnRegistar", canvas, "Registar", loader.GoToRegister);
            Btn("BtnEsqueciPassword", canvas, "Esqueci-me da password", loader.GoToForgotPassword);
            // QuitGame sets the quit request, which Game.Run turns into quit after its wait.
            Btn("BtnSair", canvas, "Sair", loader.QuitGame);

            Service<LoginApiService>(s => s.loginUrl = Backend.Url("login.php"));
            Service<LogoutApiService>(s => s.logoutUrl = Backend.Url("logout.php"));
            // a login with a kept mission result resends it
            Service<FinalizarMissaoApi>(s => s.urlFinalizarMissao = Backend.Url("finalizar_missao.php"));
        }

        static void MainMenu()
        {
            var canvas = Canvas();
            var loader = Loader();
            // LoginManager here: Logout (local), and the message a login leaves for the next scene
            var m = Obj("LoginManager").AddComponent<LoginManager>();
            Text("TxtTitulo", canvas, "Menu Principal");
            // These names must match the names registered in Register.
            Btn("BtnJogar", canvas, "Jogar", () => SceneManager.LoadScene("JogarScene"));
            Btn("BtnResultados", canvas, "Resultados", () => SceneManager.LoadScene("ResultadosScene"));
            // Logout is bound to the LoginManager made in this same scene.
            Btn("BtnLogout", canvas, "Logout", m.Logout);
            Btn("BtnSair", canvas, "Sair", loader.QuitGame);
            m.txtFeedback = Text("TxtMensagem", canvas);
        }

        static void Jogar()
        {
            var canvas = Canvas();
            var loader = Loader();
            var m = Obj("JogarSceneManager").AddComponent<JogarSceneManager>();
            Text("TxtTitulo", canvas, "Missões");
            m.txtTokens = Text("TxtTokens", canvas);
            m.txtMensagem = Text("TxtMensagem", canvas);
            // The hierarchy is Scroll View/Content, and the manager gets Content as the card
            // parent.
            m.content = Ui("Content", Ui("Scroll View", canvas).transform).transform;
            m.cardPrefab = MissionCard();
            Btn("BtnVoltar", canvas, "Voltar", loader.GoToMainMenu);

            // image viewer popup: inactive root, found by the cards
            var popup = Ui("ImageViewerPopup", canvas);
            var viewer = popup.AddComponent<ImageViewerPopup>();
            viewer.imagem = Image("ImgViewer", popup.transform);
            viewer.txtLoading = Text("TxtLoading", popup.transform);
            viewer.btnAnterior = Btn("BtnAnterior", popup.transform, "<");
            viewer.btnSeguinte = Btn("BtnSeguinte", popup.transform, ">");
            viewer.btnFechar = Btn("BtnFechar", popup.transform, "X");
            // Deactivated only after its image, text and buttons are attached.
            popup.SetActive(false);

            // The prize service is a root object and is also held by the manager.
            m.premiosApiService = PremiosService();
            Service<MissaoEstadoApi>(s => s.urlGetEstadoMissao = Backend.Url("get_estado_missao.php"));
            Service<InscreverMissaoApi>(s => s.urlInscreverMissao = Backend.Url("inscrever_missao.php"));
            Service<IniciarMissaoApi>(s => s.urlIniciarMissao = Backend.Url("iniciar_missao.php"));
            Service<CancelarMissaoApi>(s => s.urlCancelarMissao = Backend.Url("cancelar_missao.php"));
            Service<TentativasGratisApi>(s => s.apiUrl = Backend.Url("get_tentativas_gratis.php"));
        }

        // The mission card prefab (MissionCardUI), its confirm panel inside, inactive.
        static MissionCardUI MissionCard()
        {
            var go = Ui("Card");
            var t = go.transform;
            var c = go.AddComponent<MissionCardUI>();
            c.imgPremio = Image("ImgPremio", t, BlankSprite("premio"));
            // placeholderImagem holds the same sprite the card starts with.
            c.placeholderImagem = c.imgPremio.sprite;
            c.txtNomePremio = Text("TxtNomePremio", t);
            c.txtCusto = Text("TxtCusto", t);
            c.txtInicio = Text("TxtInicio", t);
            c.txtFim = Text("TxtFim", t);
            c.txtInscritos = Text("TxtInscritos", t);
            c.txtMensagem = Text("TxtMensagem", t);
            c.btnAcao = Btn("BtnAcao", t, "");
            c.btnAcaoText = Label(c.btnAcao);
            c.btnDetalhes = Btn("BtnDetalhes", t, "Detalhes");
            c.btnResultados = Btn("BtnResultados", t, "");
            c.btnResultadosText = Label(c.btnResultados);
            var painel = Ui("PainelConfirmacao", t);
            Text("TxtConfirmacao", painel.transform, "Tem a certeza?");
            c.btnConfirmarAcao = Btn("BtnConfirmar", painel.transform, "Confirmar");
            c.btnCancelarAcao = Btn("BtnCancelar", painel.transform, "Cancelar");
            c.painelConfirmacaoAcao = painel;
            // The confirmation panel starts hidden inside the card.
            painel.SetActive(false);
            // Made a prefab only after the whole card is assembled, so the prefab carries every
            // child.
            UnityHost.MakePrefab(go);
            return c;
        }

        static void Pages(Transform parent, out Button first, out Button prev, out TMP_Dropdown pages, out Button next, out Button last)
        {
            var p = Ui("Paginacao", parent).transform;
            // The out parameters write straight into the manager's fields. The five controls share
            // one Paginacao parent.
            first = Btn("BtnPrimeiraPagina", p, "<<");
            prev = Btn("BtnPaginaAnterior", p, "<");
            pages = Dropdown("DropdownPaginas", p);
            next = Btn("BtnPaginaSeguinte", p, ">");
            last = Btn("BtnUltimaPagina", p, ">>");
        }

        static void Resultados()
        {
            var canvas = Canvas();
            var m = Obj("ResultadosSceneManager").AddComponent<ResultadosSceneManager>();
            m.txtTitulo = Text("TxtTitulo", canvas);
            m.txtInfo = Text("TxtInfo", canvas);
            m.content = Ui("Content", Ui("Scroll View", canvas).transform).transform;
            Pages(canvas, out m.btnPrimeiraPagina, out m.btnPaginaAnterior, out m.dropdownPaginas, out m.btnPaginaSeguinte, out m.btnUltimaPagina);
            m.btnVoltarMenu = Btn("BtnVoltar", canvas, "Voltar");

            // row prefab: the root is the button, ResultadoPremioCardUI on it
            var row = Button("LinhaPremio", null);
            var ui = row.gameObject.AddComponent<ResultadoPremioCardUI>();
            ui.btnAbrir = row;
            ui.txtNomePremio = Text("TxtNomePremio", row.transform);
            ui.txtDataFim = Text("TxtDataFim", row.transform);
            ui.txtVencedores = Text("TxtVencedores", row.transform);
            ui.txtMensagem = Text("TxtMensagem", row.transform);
            m.rowButtonPrefab = UnityHost.MakePrefab(row.gameObject);

            ResultadosService();
        }

        static void Resultados2()
        {
            var canvas = Canvas();
            var m = Obj("ResultadosScene2Manager").AddComponent<ResultadosScene2Manager>();
            m.txtTitulo = Text("TxtTitulo", canvas);
            m.txtInfoPremio = Text("TxtInfoPremio", canvas);

            // prize header: image button (opens details) and the Detalhes/Reivindicar button
            var topo = Ui("CabecalhoPremio", canvas).transform;
            // A null label leaves no Text child; the button's content is the image placed inside
            // it.
            m.btnPremioTopo = Btn("BtnPremioTopo", topo, null);
            m.placeholderPremioTopo = BlankSprite("premio");
            m.imgPremioTopo = Image("ImgPremioTopo", m.btnPremioTopo.transform, m.placeholderPremioTopo);
            m.txtInfoPremioTopo = Text("TxtInfoPremioTopo", topo);
            m.btnDetalhesTopo = Btn("BtnDetalhesTopo", topo, "Detalhes");
            m.txtBtnDetalhesTopo = Label(m.btnDetalhesTopo);

            var scroll = Ui("Scroll View", canvas);
            // ScrollRect's viewport and content form Scroll View/Viewport/Content, and that
            // Content is also the one the manager fills.
            m.scrollRect = scroll.AddComponent<ScrollRect>();
            m.scrollRect.viewport = (RectTransform)Ui("Viewport", scroll.transform).transform;
            m.content = Ui("Content", m.scrollRect.viewport).transform;
            m.scrollRect.content = (RectTransform)m.content;

            Pages(canvas, out m.btnPrimeiraPagina, out m.btnPaginaAnterior, out m.dropdownPaginas, out m.btnPaginaSeguinte, out m.btnUltimaPagina);
            m.btnVoltar = Btn("BtnVoltar", canvas, "Voltar");

            // row prefab (a button with one text): ranking lines, registrations, messages
            m.rowPrefab = UnityHost.MakePrefab(Button("Linha", null, "").gameObject);

            ResultadosService();
        }

        static void DetalhesPremio()
        {
            var canvas = Canvas();
            var m = Obj("DetalhesPremioManager").AddComponent<DetalhesPremioManager>();
            m.txtNome = Text("TxtNome", canvas);
            m.txtDescricao = Text("TxtDescricao", canvas);
            m.imgPrincipal = Image("ImgPrincipal", canvas, BlankSprite("premio"));
            m.thumbsContent = Ui("Thumbs", canvas).transform;
            m.btnVoltar = Btn("BtnVoltar", canvas, "Voltar");

            var thumb = Image("Thumb", null, BlankSprite("thumb"));
            // The click handler is added before MakePrefab, so the prefab carries it.
            thumb.gameObject.AddComponent<ThumbClickHandler>();
            m.thumbPrefab = UnityHost.MakePrefab(thumb.gameObject);

            m.premiosApiService = PremiosService();
        }

        // Scenes whose scripts are not in this project: a title and a back button.
        static void Placeholder(string title, Func<SceneLoader, UnityAction> back)
        {
            var canvas = Canvas();
            var loader = Loader();
            Text("TxtTitulo", canvas, title);
            // back(loader) builds the action from this scene's own SceneLoader.
            Btn("BtnVoltar", canvas, "Voltar", back(loader));
        }
    }
}
