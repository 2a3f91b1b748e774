/*
 * Builds SampleScene in code: API services, a planet with named anchors, clouds, sun, storm
 * triggers, the ship with its arrow, a UFO, a proximity beeper, a following camera, mission
 * managers, and a canvas holding the HUD, countdown, radar, joysticks and question popup.
 * Positions come from Superficie, which turns latitude and longitude into points around the
 * origin. Objects are all created first and cross-referenced in a final block. That order lets
 * components that point at each other, such as the HUD and the popup controller, be wired.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Example.SceneKit;

namespace Example
{
    // SampleScene: the mission (planet, ship, UFO, HUD, question popup, flight aids, API services).
    // World size: planet radius 40, ship altitude 6 (orbit radius 46), speed 23 u/s. UfoSpawnManager puts the UFO
    // within 25 degrees of a location anchor and at least minDistSuperficie (40, about 57 degrees) along the surface
    // from the ship; its 350 default would exceed 0.95*PI*R here and force the UFO to the ship's antipode.
    // The ship starts on the equator heading east; the arrow (Seta) points to the UFO.
    public static class MissionScene
    {
        /// <summary>
        /// The flight radius RaioPlaneta + AlturaNave = 46 is used for the ship, the storms and the
        /// UFO's start.
        /// </summary>
        const float RaioPlaneta = 40f, AlturaNave = 6f;

        // Anchor per question location (PerguntasCache keys, after LocalizacaoMapper): latitude, longitude in degrees.
        static readonly (string nome, float lat, float lon)[] Ancoras =
        {
            ("Africa", 5, 20), ("Europa", 40, 10), ("Asia", 35, 90), ("AmericaNorte", 38, -100),
            ("AmericaSul", -15, -60), ("Oceania", -25, 135), ("Antartida", -80, 30),
            ("OceanoAtlantico", 0, -30), ("OceanoPacifico", 0, -150), ("OceanoIndico", -20, 75),
            ("OceanoAntartico", -60, -90), ("OceanoArtico", 85, 0),
        };

        public static void Register() => UnityHost.RegisterScene("SampleScene", Build);

        // Point at latitude/longitude (degrees) on a sphere of radius r around the origin (lon = atan2(x, z), lat = asin(y)).
        static Vector3 Superficie(float lat, float lon, float r)
        {
            // Trace: lat 0, lon 0, r 46 gives (0, 0, 46), and lat 0, lon 90 gives (46, 0, 0), so
            // longitude grows eastward toward +x.
            float la = lat * Mathf.Deg2Rad, lo = lon * Mathf.Deg2Rad;
            // For example, Europa at lat 40 on radius 40 sits at height 40·sin 40° ≈ 25.7.
            return new Vector3(Mathf.Cos(la) * Mathf.Sin(lo), Mathf.Sin(la), Mathf.Cos(la) * Mathf.Cos(lo)) * r;
        }

        /// <summary>
        /// A model is an object with only a MeshRenderer. Its world position is set after
        /// parenting, and the renderer is what Show reports as render alpha.
        /// </summary>
        static GameObject Modelo(string name, Transform parent, Vector3 pos)
        {
            var go = Obj(name, parent);
            go.transform.position = pos;
            go.AddComponent<MeshRenderer>();
            return go;
        }

        /// <summary>
        /// With trigger false the collider is solid (planet, ship); with true it is an overlap-only
        /// zone (storms, UFO).
        /// </summary>
        static SphereCollider Esfera(GameObject go, float raio, bool trigger)
        {
            var c = go.AddComponent<SphereCollider>();
            c.radius = raio;
            c.isTrigger = trigger;
            return c;
        }

        /// <summary>
        /// Creates a root object carrying one service component and returns the component, so the
        /// caller can set its URL.
        /// </summary>
        static T Servico<T>(string name) where T : Component => Obj(name).AddComponent<T>();

        static void Build()
        {
            // API services (DontDestroyOnLoad singletons: a copy from an earlier scene wins and this one goes away).
            Servico<PerguntasApiService>("PerguntasApiService").getPerguntasUrl = Backend.Url("get_perguntas.php");
            Servico<FinalizarMissaoApi>("FinalizarMissaoApi").urlFinalizarMissao = Backend.Url("finalizar_missao.php");
            Servico<CancelarMissaoApi>("CancelarMissaoApi").urlCancelarMissao = Backend.Url("cancelar_missao.php");
            Servico<LogoutApiService>("LogoutApiService").logoutUrl = Backend.Url("logout.php");
            // Game.Act builds its synthetic pointer events from EventSystem.current.
            Obj("EventSystem").AddComponent<EventSystem>();

            // World: planet with location anchors on its surface, clouds, sun, storms.
            var planeta = Modelo("Planeta", null, Vector3.zero);
            // This planet collider is handed to the ship controller, the beeper and the spawn
            // manager below.
            var planetaCol = Esfera(planeta, RaioPlaneta, false);
            planeta.AddComponent<PlanetRotation>();
            // Anchors are children of the planet, so they follow the planet's transform.
            var ancoras = Obj("SpawnAnchors", planeta.transform);
            foreach (var a in Ancoras)
                Obj(a.nome, ancoras.transform).transform.position = Superficie(a.lat, a.lon, RaioPlaneta);

            var nuvens = Modelo("Nuvens", null, Vector3.zero);
            // The clouds share the planet's centre at 1.02 times its scale.
            nuvens.transform.localScale = Vector3.one * 1.02f;
            nuvens.AddComponent<CloudRotation>();
            Obj("Sol").AddComponent<SunOrbit>();

            var tempestades = Obj("Tempestades");
            tempestades.AddComponent<TempestadesOrbitController>().planeta = planeta.transform;
            float[,] locTempestades = { { 30, 60 }, { -30, 170 }, { 35, -80 } };   // off the equator
            for (int i = 0; i < locTempestades.GetLength(0); i++)
            {
                // Storms sit at radius 46, the ship's flight radius, so the ship can fly into
                // their 5-unit trigger spheres.
                var t = Modelo("Tempestade" + (i + 1), tempestades.transform,
                    Superficie(locTempestades[i, 0], locTempestades[i, 1], RaioPlaneta + AlturaNave));
                Esfera(t, 5f, true);
                t.AddComponent<StormSlowZone>();
            }

            // Ship on the equator at longitude 0, nose east.
            var nave = Modelo("Nave_Homem", null, Superficie(0, 0, RaioPlaneta + AlturaNave));
            nave.tag = "Player";
            // At (0, 0, 46), forward +x points east and up +z is the outward normal.
            nave.transform.rotation = Quaternion.LookRotation(Vector3.right, Vector3.forward);
            var rb = nave.AddComponent<Rigidbody>();
            // Gravity is off; the controller receives the planet centre, collider and altitude
            // instead.
            rb.useGravity = false;
            Esfera(nave, 1f, false);
            var naveCtrl = nave.AddComponent<NaveSphereController>();
            naveCtrl.planetaCentro = planeta.transform;
            naveCtrl.planetaCollider = planetaCol;
            naveCtrl.altura = AlturaNave;
            var mouse = nave.AddComponent<MouseCapture>();

            var seta = Obj("Seta", nave.transform);
            // The arrow pivot rides 2 units above the ship along the ship's local up.
            seta.transform.localPosition = new Vector3(0, 2, 0);
            // Because it is given the pivot's own world position, the body ends up at local zero
            // under the pivot.
            var setaCorpo = Modelo("SetaCorpo", seta.transform, seta.transform.position);
            var setaUfo = seta.AddComponent<ArrowToUfo3D>();
            // One MeshRenderer serves both the pointing and the fading component.
            setaUfo.renderers = new Renderer[] { setaCorpo.GetComponent<MeshRenderer>() };
            var setaGate = seta.AddComponent<ArrowFadeGate>();
            setaGate.arrowRenderer = setaCorpo.GetComponent<MeshRenderer>();

            // UFO (placed by UfoSpawnManager; hidden until the countdown's GO).
            var ufo = Modelo("UFO", null, Superficie(0, 180, RaioPlaneta + AlturaNave));
            ufo.tag = "UFO";
            Esfera(ufo, 2f, true);
            var trigger = ufo.AddComponent<UfoProximityTrigger>();
            setaUfo.planetaCentro = planeta.transform; setaUfo.nave = nave.transform; setaUfo.ufo = ufo.transform;

            var bip = Obj("BipProximidade");
            var bipAudio = bip.AddComponent<AudioSource>();
            bipAudio.clip = new AudioClip("bip", 0.1f);
            var beep = bip.AddComponent<ProximityBeep>();
            beep.nave = nave.transform; beep.ufo = ufo.transform; beep.planetaCentro = planeta.transform;
            beep.planetaCollider = planetaCol; beep.audioSource = bipAudio;
            // 2 × 46 = 92, the diameter of the flight sphere. The near distance is 8.
            beep.distanciaLonge = 2 * (RaioPlaneta + AlturaNave);   // the farthest the UFO can be on this planet
            beep.distanciaPerto = 8f;

            var cam = Obj("Main Camera");
            cam.tag = "MainCamera";
            // The camera starts at radius 53, lon -20, west of the ship's eastward heading: about
            // (-18.1, 0, 49.8).
            cam.transform.position = Superficie(0, -20, RaioPlaneta + AlturaNave + 7);
            cam.AddComponent<Camera>();
            var follow = cam.AddComponent<CameraFollowPlanetStable>();
            follow.alvo = nave.transform; follow.planetaCentro = planeta.transform;

            // Mission managers.
            var gm = Obj("GameManager");
            gm.AddComponent<SampleSceneBootstrap>();
            var spawn = gm.AddComponent<UfoSpawnManager>();
            spawn.planetaCentro = planeta.transform; spawn.planetaCollider = planetaCol;
            spawn.nave = nave.transform; spawn.ufo = ufo.transform; spawn.spawnAnchorsParent = ancoras.transform;
            spawn.naveController = naveCtrl; spawn.minDistSuperficie = 40f;
            var countdown = gm.AddComponent<MissionCountdownStart>();
            // The countdown's AudioSource also sits on GameManager; it is wired as
            // countdown.audioSource below.
            var countdownAudio = gm.AddComponent<AudioSource>();
            var endWatcher = gm.AddComponent<MissionEndWatcher>();
            var pauseGuard = gm.AddComponent<MissionPauseGuard>();
            var pendente = gm.AddComponent<MissionPendingResume>();

            // UI.
            var canvas = Ui("Canvas");
            canvas.AddComponent<Canvas>();

            var hudGo = Ui("HUD", canvas.transform);
            var hud = hudGo.AddComponent<HudTimerAndPoints>();
            hud.sliderPontos = Ui("SliderPontos", hudGo.transform).AddComponent<Slider>();
            hud.txtPontos = Text("TxtPontos", hudGo.transform, "Pontos: 0");
            hud.txtTempoTotal = Text("TxtTempoTotal", hudGo.transform, "Tempo Total: 00:00.00");
            hud.txtRespostasCertas = Text("TxtRespostasCertas", hudGo.transform, "0 : Respostas : 0");

            var countdownRoot = Ui("Countdown", canvas.transform);
            countdown.txtCountdown = Text("TxtCountdown", countdownRoot.transform, "");
            countdown.countdownRoot = countdownRoot;
            countdown.audioSource = countdownAudio;
            countdown.beepNormal = new AudioClip("beep", 0.2f);
            countdown.beepFinal = new AudioClip("beep_final", 0.5f);

            var radarGo = Ui("Radar", canvas.transform);
            var radar = radarGo.AddComponent<MiniRadarWorldMap>();
            // At 360 by 180, the radar map has a 2:1 width to height.
            var mapa = Image("PlanetaRadar", radarGo.transform, BlankSprite("mapa_mundo"));
            ((RectTransform)mapa.transform).sizeDelta = new Vector2(360, 180);
            var blipNave = Image("BlipNave", mapa.transform, BlankSprite("blip_nave"));
            var blipUfo = Image("BlipUfo", mapa.transform, BlankSprite("blip_ufo"));
            ((RectTransform)blipNave.transform).sizeDelta = ((RectTransform)blipUfo.transform).sizeDelta = new Vector2(10, 10);
            radar.planetaCentro = planeta.transform; radar.nave = nave.transform; radar.ufo = ufo.transform;
            radar.mapaRect = (RectTransform)mapa.transform;
            radar.blipNave = (RectTransform)blipNave.transform; radar.blipUfo = (RectTransform)blipUfo.transform;

            // The joysticks hang off the canvas but are assigned to the ship controller.
            naveCtrl.joystickEsquerdo = Ui("JoystickEsquerdo", canvas.transform).AddComponent<VariableJoystick>();
            naveCtrl.joystickDireito = Ui("JoystickDireito", canvas.transform).AddComponent<VariableJoystick>();

            // Question popup: controller active, popup inactive until a UFO is reached.
            var popupCtrl = Ui("PopupController", canvas.transform).AddComponent<PerguntaPopupController>();
            // Created inactive, so the children added below are built into a hidden popup.
            var popup = Ui("PopupPergunta", canvas.transform, false);
            popupCtrl.popup = popup;
            popupCtrl.txtTitulo = Text("TxtTitulo", popup.transform, "Pergunta");
            var imagem = Image("ImagemPergunta", popup.transform, BlankSprite("pergunta_fundo"));
            popupCtrl.zoomPergunta = imagem.gameObject.AddComponent<PinchZoomUI>();
            // The question text sits inside the image that carries PinchZoomUI.
            popupCtrl.txtPergunta = Text("TxtPergunta", imagem.transform, "");
            var toggles = Ui("TogglesContainer", popup.transform);
            popupCtrl.toggleGroup = toggles.AddComponent<ToggleGroup>();
            // The three options A to C share one ToggleGroup, so turning one on clears the others.
            var opcoes = new Toggle[3];
            for (int i = 0; i < 3; i++)
            {
                opcoes[i] = Toggle("Opcao" + (i + 1), toggles.transform);
                opcoes[i].group = popupCtrl.toggleGroup;
            }
            popupCtrl.toggleA = opcoes[0]; popupCtrl.toggleB = opcoes[1]; popupCtrl.toggleC = opcoes[2];
            popupCtrl.txtA = Text("TxtOpcao1", popup.transform, "A - ...");   // also the summary's lines,
            popupCtrl.txtB = Text("TxtOpcao2", popup.transform, "B - ...");   // so beside the toggles,
            popupCtrl.txtC = Text("TxtOpcao3", popup.transform, "C - ...");   // not inside them
            popupCtrl.btnValidar = Button("BtnValidar", popup.transform, "Validar resposta");
            // The lookup includes inactive children, since the popup is inactive at this point.
            popupCtrl.btnValidarText = popupCtrl.btnValidar.GetComponentInChildren<TMP_Text>(true);

            // Wiring between them.
            popupCtrl.hud = hud; popupCtrl.naveController = naveCtrl; popupCtrl.mouseCapture = mouse;
            popupCtrl.spawnManager = spawn; popupCtrl.proximityTrigger = trigger;
            hud.popupController = popupCtrl;
            trigger.nave = nave.transform; trigger.ufo = ufo.transform; trigger.naveController = naveCtrl;
            trigger.mouseCapture = mouse; trigger.spawnManager = spawn; trigger.popupController = popupCtrl;
            countdown.naveRb = rb; countdown.naveController = naveCtrl; countdown.mouseCapture = mouse;
            countdown.hud = hud; countdown.spawnManager = spawn; countdown.proximityTrigger = trigger;
            countdown.bipProximidade = beep; countdown.arrowGate = setaGate;
            endWatcher.perguntaPopupController = popupCtrl;
            pauseGuard.hud = hud; pauseGuard.popupController = popupCtrl;
            pendente.popupController = popupCtrl;
        }
    }
}
