using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Example;
using QuavitorServer;
using UnityEngine;
using Xunit;

namespace Tests
{
    // Jobs 9-13, 18, 19: the mission in SampleScene, played through the example's scenes and typed commands.
    public class MissionJobsTests
    {
        /// <summary>
        /// These ids match the backend's data: ana's user id, shown as "ana (id:1)", and the ids of
        /// the paid and training prizes.
        /// </summary>
        const int Ana = 1, PremioPago = 2, Treino = 3;

        // ---- helpers: play a mission as a player would ----

        // The text an object shows (between the quotes of its screen line).
        static string Texto(string caminho)
        {
            string l = Jogo.Linha(caminho);
            // With no quotes or only one, b is not past a, and the result is "".
            int a = l.IndexOf('"'), b = l.LastIndexOf('"');
            return b > a ? l.Substring(a + 1, b - a - 1) : "";
        }

        static bool Visivel(string caminho) => Game.Find(caminho) != null;

        // From the main menu: card 2 = the running paid prize ana is registered for, card 3 = free training.
        static void AbrirMissao(int card)
        {
            // Waits are in game seconds and give the scene changes and requests time to finish
            // before the next step.
            Jogo.Run("click BtnJogar", "wait 1.5", "click BtnAcao#" + card, "click BtnConfirmar", "wait 1");
            Assert.Equal("SampleScene", UnityHost.CurrentScene);
        }

        // Countdown 5..1, GO.
        static void Descolar() => Jogo.Run("wait 5.5");

        // Flies to the UFO as a player would, turning towards it (Mouse X) with the stick forward, until its question
        // opens. True if the UFO appeared within 30 degrees of its location's anchor and the question is about it;
        // a UFO placed away from every anchor is told as "Aleatorio", never by an anchor's name.
        static bool VoarAtePergunta()
        {
            string local = Game.Find("GameManager").GetComponent<UfoSpawnManager>().LocalizacaoAtual;
            GameObject ancora = Game.Find("SpawnAnchors/" + local);
            // The message names the location, so a failure shows which anchor was asked.
            Assert.True(local == "Aleatorio" || Vector3.Angle(Game.Find("UFO").transform.position, ancora.transform.position) < 30f, local);
            bool junto = local != "Aleatorio";
            Jogo.Run("axis Vertical 1");
            // The turn command shrinks as the ship lines up, so it eases onto the UFO. If the
            // question has not opened after 150 steps, the title check below fails.
            for (int i = 0; i < 150 && !Visivel("PopupPergunta/TogglesContainer/Opcao1"); i++)
                Jogo.Run("axis Mouse X " + (ViragemParaUfo() / 11.1f).ToString(CultureInfo.InvariantCulture));
            Jogo.Run("axis Mouse X 0");   // the popup clears its toggles a frame after opening
            Assert.StartsWith("Pergunta ", Texto("PopupPergunta/TxtTitulo"));
            // Both must hold: the UFO appeared by its anchor, and the question on screen is about
            // that anchor.
            return junto && LocalizacaoMapper.NormalizarLocalizacaoBD(PerguntaNoEcra().localizacao) == local;
        }

        // The way from the ship to the UFO along the surface.
        static Vector3 ParaUfo()
        {
            Vector3 nave = Game.Find("Nave_Homem").transform.position;
            // The normal is the ship's position from the planet centre, so the radial part is
            // dropped. Example: ship (0,50,0), UFO (0,40,30) gives (0,-10,30), which becomes
            // (0,0,30).
            return Vector3.ProjectOnPlane(Game.Find("UFO").transform.position - nave, nave.normalized);
        }

        // Degrees to turn (clockwise seen from above) from the ship's nose to the UFO.
        static float ViragemParaUfo()
        {
            Transform nave = Game.Find("Nave_Homem").transform;
            Vector3 paraUfo = ParaUfo();
            // Vector3.Angle is 0 to 180, and the sign of the cross product along the ship's up
            // sets the side, giving -180 to 180. A UFO dead ahead or dead behind gives 0.
            return Vector3.Angle(nave.forward, paraUfo) * Math.Sign(Vector3.Dot(Vector3.Cross(nave.forward, paraUfo), nave.position));
        }

        // The question on screen, as the backend holds it.
        static Pergunta PerguntaNoEcra()
        {
            string pergunta = Texto("TxtPergunta");
            // The backend state is shared with the server's threads, so it is read under its lock.
            // Single needs the on-screen text to match exactly one question.
            lock (Jogo.Servidor.State.Lock)
                return Jogo.Servidor.State.Perguntas.Single(p => p.pergunta == pergunta);
        }

        static string RespostaCerta() => PerguntaNoEcra().resposta_certa;

        static string CertaDe(int idPergunta)
        {
            lock (Jogo.Servidor.State.Lock)
                return Jogo.Servidor.State.Perguntas.Single(p => p.id_pergunta == idPergunta).resposta_certa;
        }

        static void Responder(bool certa)
        {
            string c = RespostaCerta();
            // A wrong answer is option 1, or option 2 when 1 is the right one.
            string opcao = certa ? c : (c == "1" ? "2" : "1");
            Jogo.Run("toggle Opcao" + opcao, "click BtnValidar");
        }

        // Flies to each UFO and answers; returns the number of right answers given, and in junto the number of
        // questions about the anchor their UFO appeared by.
        static int JogarAteResumo(Func<int, bool> certa, out int junto)
        {
            int certas = 0;
            junto = 0;
            // q is 1-based and is what certa receives. The loop stops after 8 questions, or
            // earlier once points run out and "Missão Incompleta" shows.
            for (int q = 1; q <= 8 && Texto("PopupPergunta/TxtTitulo") != "Missão Incompleta"; q++)
            {
                if (VoarAtePergunta()) junto++;
                bool c = certa(q);
                Responder(c);
                if (c) certas++;
            }
            // Releases the stick so the ship stops before the summary is used.
            Jogo.Run("axis Vertical 0");
            return certas;
        }

        static Resultado[] Resultados(int idPremio)
        {
            lock (Jogo.Servidor.State.Lock)
                return Jogo.Servidor.State.Resultados.Where(r => r.id_usuario == Ana && r.id_premio == idPremio).ToArray();
        }

        static SessaoMissao SessaoDe(int idPremio)
        {
            // Last gives ana's newest session for the prize and throws if she has none.
            lock (Jogo.Servidor.State.Lock)
                return Jogo.Servidor.State.Sessoes.Last(s => s.id_usuario == Ana && s.id_premio == idPremio);
        }

        // The backend forgets (or gets back) a mission session, so finalizar_missao.php fails (or works).
        static void Esquecer(SessaoMissao s) { lock (Jogo.Servidor.State.Lock) Jogo.Servidor.State.Sessoes.Remove(s); }
        /// <summary>
        /// The same object is added back, so SessaoDe finds it again.
        /// </summary>
        static void Lembrar(SessaoMissao s) { lock (Jogo.Servidor.State.Lock) Jogo.Servidor.State.Sessoes.Add(s); }

        static void AssertRankingComAnaDestacada(string premio)
        {
            Assert.Equal("ResultadosScene2", UnityHost.CurrentScene);
            Assert.Contains("Prémio: " + premio + " |", Texto("TxtInfoPremio"));
            // Exactly one ranking line may name ana.
            string linha = Jogo.Ecra().Split('\n').Single(l => l.Contains("ana (id:1)"));
            Assert.Contains("cor #00FF00", linha);
        }

        // "Tempo Total: 00:08.20" -> 8.2
        static float Segundos(string hud)
        {
            // The first colon is the label's, and +2 skips it and the space. Example: "Tempo
            // Total: 01:05.50" gives 1 * 60 + 5.5 = 65.5.
            string[] p = hud.Substring(hud.IndexOf(':') + 2).Split(':');
            return int.Parse(p[0]) * 60 + float.Parse(p[1], CultureInfo.InvariantCulture);
        }

        // Angle between the arrow and the way to the UFO over the surface.
        static float SetaParaUfo() => Vector3.Angle(Game.Find("Seta").transform.forward, ParaUfo());

        /// <summary>
        /// Reads the number after the first "vol ", up to the next space. Example: "... vol 0.35
        /// ..." gives 0.35.
        /// </summary>
        static float Volume(string linha) => float.Parse(linha.Split("vol ")[1].Split(' ')[0], CultureInfo.InvariantCulture);

        /// <summary>
        /// The text must start with "Pontos: ", or Substring cuts the wrong part.
        /// </summary>
        static int Pontos() => int.Parse(Texto("TxtPontos").Substring("Pontos: ".Length));

        // ---- the jobs ----

        [Fact]
        public void Job09_FlyMission_SummarySubmitsResultAndHighlightsPlayer()
        {
            Jogo.Novo();
            Jogo.Entrar();
            AbrirMissao(2);
            Descolar();
            // Questions 2, 5 and 8 are answered wrong.
            int certas = JogarAteResumo(q => q % 3 != 2, out int junto);   // 5 right, 3 wrong

            Assert.Equal(5, certas);
            // the UFO appears by the location asked, unless that anchor is too near the ship ("Aleatorio"; seen: 5 to 8 of 8)
            Assert.True(junto >= 3, junto + " de 8");
            Assert.Equal("Missão Concluída", Texto("PopupPergunta/TxtTitulo"));
            Assert.Equal("Respostas: 5 certas e 3 erradas", Texto("TxtOpcao1"));
            Assert.Equal("Voltar à Base", Texto("BtnValidar/Text"));
            // "Nº total de pontos: 40" splits to " 40", and int.Parse accepts the leading space.
            int pontos = int.Parse(Texto("TxtOpcao2").Split(':')[1]);

            Jogo.Run("click BtnValidar", "wait 1");

            Resultado r = Assert.Single(Resultados(PremioPago));
            Assert.Equal(5, r.numero_respostas_certas);
            Assert.Equal(pontos, r.numero_pontos_total);
            // The answer log keeps one id and one given answer per question, in order, so position
            // i pairs them.
            Assert.Equal(5, Enumerable.Range(0, 8).Count(i => CertaDe(r.id_perguntas[i]) == r.respostas_dadas[i]));   // answer log
            Assert.Equal("finalizada", SessaoDe(PremioPago).estado);
            AssertRankingComAnaDestacada("Smartwatch Desportivo");
        }

        [Fact]
        public void Job10_PointsReachZero_MissaoIncompletaThenSubmit()
        {
            Jogo.Novo();
            Jogo.Entrar();
            AbrirMissao(2);
            Descolar();
            // Every answer is wrong, so points run out and the loop may end before question 8.
            JogarAteResumo(q => false, out _);

            Assert.Equal("Missão Incompleta", Texto("PopupPergunta/TxtTitulo"));
            Assert.Equal("Pontos: 0", Texto("TxtPontos"));
            Assert.StartsWith("Respostas: 0 certas e ", Texto("TxtOpcao1"));
            Assert.Equal("Nº total de pontos: 0", Texto("TxtOpcao2"));

            Jogo.Run("click BtnValidar", "wait 1");

            Resultado r = Assert.Single(Resultados(PremioPago));
            Assert.Equal(0, r.numero_respostas_certas);
            Assert.Equal(0, r.numero_pontos_total);
            Assert.Equal("ResultadosScene2", UnityHost.CurrentScene);
        }

        [Fact]
        public void Job11_PrizeEndsDuringPlay_MissaoTerminadaWithoutResult()
        {
            Jogo.Novo();
            DateTime fim = DateTime.Now.AddSeconds(4);   // real time: MissionEndWatcher reads the clock
            lock (Jogo.Servidor.State.Lock)
                Jogo.Servidor.State.Premios.Single(p => p.id_premio == PremioPago).Fim = fim;
            Jogo.Entrar();
            AbrirMissao(2);
            Descolar();
            VoarAtePergunta();
            // Checked before the end time, so the later title is caused by the prize ending.
            Assert.NotEqual("Missão Terminada", Texto("PopupPergunta/TxtTitulo"));

            while (DateTime.Now < fim.AddMilliseconds(200)) Thread.Sleep(100);
            // The loop above waits in real time until 200 ms past the end, and this short wait
            // gives the watcher a frame to see it.
            Jogo.Run("wait 0.1");

            Assert.Equal("Missão Terminada", Texto("PopupPergunta/TxtTitulo"));
            Assert.Equal("Voltar", Texto("BtnValidar/Text"));
            Jogo.Run("click BtnValidar", "wait 1");
            Assert.Equal("ResultadosScene2", UnityHost.CurrentScene);
            Assert.Empty(Resultados(PremioPago));
        }

        [Fact]
        public void Job12_LeavingTheApp_ChargesTimeAwayAndCancelsSession()
        {
            // Away in the background: the time away is charged when the app comes back.
            Jogo.Novo();
            Jogo.Entrar();
            AbrirMissao(2);
            Descolar();
            Jogo.Run("wait 2");
            float t0 = Segundos(Texto("TxtTempoTotal"));
            int p0 = Pontos();

            Jogo.Run("pause on");
            // Real time passes while paused, but no frames run.
            Thread.Sleep(2000);
            Jogo.Run("pause off");

            // 0.2 s of frames ran, but the 2 s away count too (1000 points a second).
            Assert.True(Segundos(Texto("TxtTempoTotal")) - t0 >= 2.1f, Texto("TxtTempoTotal"));
            // Checks the 2 s away in points too, at 1000 a second: at least 2.1 s gives at least
            // 2100 points.
            Assert.True(p0 - Pontos() >= 2100, Texto("TxtPontos"));

            // Pause, focus loss or quit cancel the session on the backend.
            foreach (var (comando, motivo) in new[] { ("pause on", "ao colocar a app em background"), ("focus off", "ao perder foco da app"), ("quit", "ao fechar a app") })
            {
                Jogo.Novo();
                Jogo.Entrar();
                AbrirMissao(3);
                Descolar();
                Jogo.Run(comando);
                Assert.Equal("cancelada", SessaoDe(Treino).estado);
                Assert.Equal("Missão abandonada " + motivo + ".", SessaoDe(Treino).motivo);
            }
        }

        [Fact]
        public void Job13_FailedSubmitIsKeptAndResent()
        {
            // Submit fails (the backend lost the session): the result is kept, Voltar logs out.
            Jogo.Novo();
            Jogo.Entrar();
            AbrirMissao(2);
            Descolar();
            // Only question 4 is answered wrong.
            int certas = JogarAteResumo(q => q != 4, out _);
            SessaoMissao sessao = SessaoDe(PremioPago);
            // Removed before submitting, so finalizar_missao.php fails and the result is kept
            // locally.
            Esquecer(sessao);
            Jogo.Run("click BtnValidar", "wait 0.5");

            Assert.Equal("Resultado Pendente", Texto("PopupPergunta/TxtTitulo"));
            Assert.Contains("\"existeResultadoPendente\":true", PlayerPrefs.GetString("mission_pending_data", ""));
            Assert.Empty(Resultados(PremioPago));
            Assert.Equal("Voltar", Texto("BtnValidar/Text"));
            Jogo.Run("click BtnValidar", "wait 0.5");
            Assert.Equal("LoginScene", UnityHost.CurrentScene);
            Assert.False(PlayerPrefs.HasKey("auth_token"));

            // Another player is refused while it is kept.
            Jogo.Entrar("rui@quavitor.test", "rui123");
            Assert.Equal("LoginScene", UnityHost.CurrentScene);
            Assert.Equal("Enquanto existir o registo de uma missão pendente, não conseguirá fazer login.", Texto("TxtMensagem"));

            // The same player's next login resends it.
            Lembrar(sessao);
            Jogo.Entrar();
            Assert.Equal(certas, Assert.Single(Resultados(PremioPago)).numero_respostas_certas);
            Assert.False(PlayerPrefs.HasKey("mission_pending_data"));
            AssertRankingComAnaDestacada("Smartwatch Desportivo");

            // A kept result shows when SampleScene starts, and "Validar" resends it.
            Jogo.Novo();
            Jogo.Entrar();
            AbrirMissao(3);
            Descolar();
            // Questions 7 and 8 are answered wrong.
            certas = JogarAteResumo(q => q <= 6, out _);
            sessao = SessaoDe(Treino);
            Esquecer(sessao);
            // The first click submits and fails, which shows "Resultado Pendente". The second is
            // Voltar, which logs out.
            Jogo.Run("click BtnValidar", "wait 0.5", "click BtnValidar", "wait 0.5");
            Jogo.Entrar();                                    // resend fails again: login goes on, result kept
            Assert.Contains("resultado pendente continua guardado", Texto("TxtMensagem"));
            AbrirMissao(3);

            Assert.Equal("Resultado Pendente", Texto("PopupPergunta/TxtTitulo"));
            Assert.Equal("Respostas certas: " + certas, Texto("TxtOpcao1"));
            Assert.Equal("Validar", Texto("BtnValidar/Text"));
            // The empty-answer server stands in for the real URL, which is put back before the
            // last resend.
            string finalizar = FinalizarMissaoApi.Instance.urlFinalizarMissao;   // an empty answer keeps it too
            FinalizarMissaoApi.Instance.urlFinalizarMissao = Jogo.RespostaVazia();
            Jogo.Run("click BtnValidar", "wait 0.5");
            Assert.Equal("Não foi possível enviar o resultado. Será tentado novamente mais tarde.", Texto("TxtPergunta"));
            FinalizarMissaoApi.Instance.urlFinalizarMissao = finalizar;
            Lembrar(sessao);
            Jogo.Run("click BtnValidar", "wait 0.5");
            Assert.Equal(certas, Assert.Single(Resultados(Treino)).numero_respostas_certas);
            AssertRankingComAnaDestacada("Treino Diário");
        }

        [Fact]
        public void Job18_FlightAids()
        {
            Jogo.Novo();
            Jogo.Entrar();
            AbrirMissao(2);
            Assert.Contains("render alpha 0", Jogo.Linha("SetaCorpo"));       // ArrowFadeGate: hidden in the countdown
            Assert.False(Visivel("BlipUfo"));
            string[] mundo = { "Nuvens", "Sol", "SpawnAnchors/Africa", "Tempestade2" };   // CloudRotation, SunOrbit, PlanetRotation, storms
            // World object lines taken before flight, so each can be shown to have changed
            // afterwards.
            string[] mundo0 = mundo.Select(Jogo.Linha).ToArray();
            Descolar();

            Assert.Contains("render alpha 1", Jogo.Linha("SetaCorpo"));       // shown after GO
            Assert.True(Visivel("BlipUfo"));
            string bipLonge = Jogo.Linha("BipProximidade");                      // far: soft
            // The cursor state is the screen's last line.
            Assert.EndsWith("(cursor)  preso", Jogo.Ecra());
            Jogo.Run("key Escape");
            Assert.EndsWith("(cursor)  livre", Jogo.Ecra());                    // MouseCapture: Escape frees
            Jogo.Run("mouse 1");
            Assert.EndsWith("(cursor)  preso", Jogo.Ecra());                    // right click captures

            Transform nave = Game.Find("Nave_Homem").transform;
            string blip0 = Jogo.Linha("BlipNave");
            VoarAtePergunta();

            Assert.NotEqual(blip0, Jogo.Linha("BlipNave"));                       // MiniRadarWorldMap
            Assert.Contains("| ui (", Jogo.Linha("BlipNave"));
            Assert.True(Vector3.Distance(Game.Find("Main Camera").transform.position, nave.position) < 25f);  // camera follows
            Assert.True(Vector3.Distance(nave.position, Vector3.zero) > 45f);
            string bip = Jogo.Linha("BipProximidade");                           // near: loud, many beeps
            Assert.True(Volume(bipLonge) < 0.5f && Volume(bip) > 0.6f, bipLonge + " / " + bip);
            Assert.True(int.Parse(bip.Split("tocou ")[1].Split(' ')[0]) > 6, bip);
            Assert.All(mundo.Zip(mundo0), m => Assert.NotEqual(m.Second, Jogo.Linha(m.First)));
            Assert.Contains("| frente (", Jogo.Linha("Nuvens"));

            // A storm moved onto the ship's path halves its speed while the ship is inside it.
            Jogo.Run("toggle Opcao" + RespostaCerta(), "click BtnValidar", "axis Vertical 0", "wait 0.1");
            // The storm goes onto the line through a point 12 units ahead of the nose, so the ship
            // flies into it.
            Vector3 frente = nave.forward, centro = nave.position + frente * 12f;
            Game.Find("Tempestade1").transform.position = centro.normalized * 46f;
            Jogo.Run("axis Vertical 1");
            float minPasso = float.MaxValue, maxPasso = 0f;
            // Single frames are timed one by one, so steps outside the storm and inside it are
            // both caught.
            for (int i = 0; i < 30; i++)
            {
                Vector3 antes = nave.position;
                UnityHost.Frame();
                float passo = Vector3.Distance(antes, nave.position);
                minPasso = Mathf.Min(minPasso, passo);
                maxPasso = Mathf.Max(maxPasso, passo);
            }
            Assert.True(maxPasso > 1.05f && minPasso < 0.65f, minPasso + " / " + maxPasso);

            // ArrowToUfo3D keeps pointing at the UFO (along the surface) while the ship turns.
            Jogo.Run("axis Vertical 0");
            Assert.True(SetaParaUfo() < 5f);
            Vector3 frenteAntes = nave.forward;
            // The turn must exceed 45 degrees, so an arrow that merely kept its old heading would
            // fail the next check.
            Jogo.Run("axis Mouse X 1", "wait 0.7", "axis Mouse X 0");
            Assert.True(Vector3.Angle(frenteAntes, nave.forward) > 45f);
            Assert.True(SetaParaUfo() < 5f);
        }

        [Fact]
        public void Job19_ComponentsNoSceneNeeds()
        {
            // No scene is loaded, so each component below is built by hand on bare objects.
            UnityHost.Reset();

            // NaveController: flat flight at a fixed height.
            var nave = new GameObject("Nave");
            nave.AddComponent<Rigidbody>();
            nave.transform.position = new Vector3(0, 10, 0);
            nave.AddComponent<NaveController>();
            Input.SetAxis("Vertical", 1f);
            UnityHost.Wait(1f);
            // Compared to 3 decimal places: the ship sits at height 3 whatever its starting
            // height.
            Assert.Equal(3f, nave.transform.position.y, 3);
            Assert.InRange(nave.transform.position.z, 20f, 30f);
            // Pushed 4 units up, it must be back at height 3 within 0.1 s.
            nave.transform.position += Vector3.up * 4f;   // knocked up: back to its height
            UnityHost.Wait(0.1f);
            Input.SetAxis("Vertical", 0f);
            Assert.Equal(3f, nave.transform.position.y, 3);

            // CameraFollowSphere: behind and above the target, looking at it.
            var cam = new GameObject("Cam");
            cam.AddComponent<CameraFollowSphere>().alvo = nave.transform;
            UnityHost.Wait(3f);
            // The ship flies towards +z, so (0, 8, -18) is behind and above it. After 3 s the
            // camera must be within 0.5 of that point.
            Vector3 esperado = nave.transform.position + new Vector3(0, 8, -18);
            Assert.True(Vector3.Distance(cam.transform.position, esperado) < 0.5f);
            Assert.True(Vector3.Angle(cam.transform.forward, nave.transform.position - cam.transform.position) < 1f);

            // ArrowToTarget: yaw towards the target.
            var alvo = new GameObject("Alvo");
            alvo.transform.position = nave.transform.position + new Vector3(10, 5, 0);
            var seta = new GameObject("Seta").AddComponent<ArrowToTarget>();
            seta.nave = nave.transform;
            seta.alvo = alvo.transform;
            UnityHost.Wait(0.1f);
            // The target is 10 along x and 0 along z, so the yaw is atan2(10, 0) = 90 degrees. The
            // 5 up is ignored.
            Assert.Equal(90f, seta.transform.eulerAngles.y, 1);

            // NaveTempestadeVelocidade: any storm applies the multiplier.
            var vel = new GameObject("Tempestades").AddComponent<NaveTempestadeVelocidade>();
            // Entries are counted. After two entries and one exit the ship is still in a storm,
            // and only the last exit restores 1.
            vel.EntrarZonaTempestade();
            vel.EntrarZonaTempestade();
            vel.SairZonaTempestade();
            Assert.Equal(0.25f, vel.MultiplicadorAtual);
            vel.SairZonaTempestade();
            Assert.Equal(1f, vel.MultiplicadorAtual);

            // ArrowDebugProbe: reports the arrow's renderers on start.
            var saida = new StringWriter();
            // Console output is captured to read the probe's report. The finally block restores it
            // and Quiet even if the probe throws.
            TextWriter antes = Console.Out;
            Console.SetOut(saida);
            Debug.Quiet = false;
            try
            {
                var probe = new GameObject("SetaDebug");
                // One MeshRenderer on a child, so the report must count exactly 1.
                new GameObject("Corpo").AddComponent<MeshRenderer>().transform.SetParent(probe.transform);
                probe.AddComponent<ArrowDebugProbe>();
                UnityHost.Wait(0.1f);
            }
            finally { Debug.Quiet = true; Console.SetOut(antes); }
            Assert.Contains("Renderers encontrados: 1", saida.ToString());
        }
    }
}
