/*
 * Drives the hosted Unity scenes from text commands. Start must run once first: it fixes the
 * backend URL, resets the host, registers every scene builder and loads LoginScene. Each Run call
 * parses one line and acts either on the input system or on a UI object located by Find. It then
 * lets 0.1 s pass and checks for a quit request. Find and Show share one depth-first walk of
 * active objects, so the paths Show prints are specs Find accepts, and "#k" counts matches in that
 * same order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example
{
    // The host's part: registers the scenes, starts at LoginScene and runs the loop on typed commands.
    public static class Game
    {
        /// <summary>
        /// Set only by the quit command, and the console loop stops on it.
        /// </summary>
        public static bool Ended;

        public static void Start()
        {
            // Runs first so the scene builders' Backend.Url calls already see a base URL.
            Backend.EnsureStarted();
            UnityHost.Reset();
            // Builders are registered before the first scene is loaded by name.
            UiScenes.Register();
            MissionScene.Register();
            Ended = false;
            UnityHost.LoadFirstScene("LoginScene");
            UnityHost.Wait(0.1f);
        }

        public static string Run(string line)
        {
            // The split keeps at most three parts: the command, the first word and the untouched
            // remainder. So "type InputEmail a b" keeps "a b" as the value.
            string[] w = (line ?? "").Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) return "";
            string arg = w.Length > 1 ? w[1] : "";
            string rest = w.Length > 2 ? w[2] : "";

            switch (w[0])
            {
                case "show": return Show();
                // "wait 2.5" lets 2.5 s pass, and the invariant culture keeps the dot as the
                // decimal separator.
                case "wait": UnityHost.Wait(float.Parse(arg, CultureInfo.InvariantCulture)); return "";
                case "quit": UnityHost.SendApplicationQuit(); Ended = true; return "";
                case "focus": UnityHost.SendApplicationFocus(arg == "on"); break;
                case "pause":   // a paused app runs no frames until it resumes
                    UnityHost.SendApplicationPause(arg == "on");
                    if (arg == "on") return "";
                    break;
                case "axis":   // the name may hold a space ("Mouse X"): the value is the last word
                    string eixo = (arg + " " + rest).Trim();
                    int sp = eixo.LastIndexOf(' ');
                    // Trace: "axis Mouse X 0.5" gives arg "Mouse" and rest "X 0.5", so eixo is
                    // "Mouse X 0.5", the name is "Mouse X" and the value is 0.5.
                    Input.SetAxis(eixo.Substring(0, sp), float.Parse(eixo.Substring(sp + 1), CultureInfo.InvariantCulture));
                    break;
                // Key names parse case-insensitively, so "space" gives KeyCode.Space.
                case "key": Input.PressKey(Enum.Parse<KeyCode>(arg, true)); break;
                case "mouse": Input.PressMouse(int.Parse(arg)); break;
                case "click":
                case "type":
                case "toggle":
                case "select":
                    GameObject go = Find(arg);
                    // A missing object returns at once, with no wait.
                    if (go == null) return "não encontrado: " + arg;
                    string erro = Act(w[0], go, rest);
                    if (erro != null) return erro;
                    break;
                default: return "comando desconhecido: " + w[0];
            }

            // Every command that reaches here lets 0.1 s pass, so handlers and scene loads run
            // before the next line is read.
            UnityHost.Wait(0.1f);
            return Application.QuitRequested ? Run("quit") : "";   // SceneLoader.QuitGame ends the program as `quit` does
        }

        /// <summary>
        /// Returns null on success, or a message naming the object. Only the component kind
        /// matching cmd is looked at, and select is the fallback for any other cmd.
        /// </summary>
        static string Act(string cmd, GameObject go, string value)
        {
            if (cmd == "click")
            {
                var b = go.GetComponent<Button>();
                if (b != null)
                {
                    // Refused rather than invoked, as a real click on a non-interactable button
                    // does nothing.
                    if (!b.interactable) return "botão inativo: " + go.name;
                    // onClick is invoked directly, with no pointer events.
                    b.onClick.Invoke();
                    return null;
                }
                // Objects without a Button use the first component implementing
                // IPointerClickHandler, given a bare event on the current EventSystem.
                var h = go.GetComponents<Component>().OfType<IPointerClickHandler>().FirstOrDefault();
                if (h == null) return "nada a clicar em " + go.name;
                h.OnPointerClick(new PointerEventData(EventSystem.current));
            }
            else if (cmd == "type")
            {
                var f = go.GetComponent<TMP_InputField>();
                if (f == null) return "não é um campo: " + go.name;
                // The whole value is set in one assignment, with no per-key edits.
                f.text = value;
            }
            else if (cmd == "toggle")
            {
                var t = go.GetComponent<Toggle>();
                if (t == null) return "não é um toggle: " + go.name;
                // This only turns a toggle on; inside a ToggleGroup, turning one on is how an
                // option gets chosen.
                t.isOn = true;
            }
            else
            {
                var d = go.GetComponent<TMP_Dropdown>();
                if (d == null) return "não é um dropdown: " + go.name;
                // The value is an option index, so "select DropdownPaginas 2" picks the third
                // option.
                d.value = int.Parse(value);
            }
            return null;
        }

        // PATH: an object's name or the end of its path; "#k" picks the k-th match.
        public static GameObject Find(string spec)
        {
            int k = 1;
            int hash = spec.LastIndexOf('#');
            // Requiring hash > 0 keeps a leading '#' as part of the name. "BtnVoltar#2" gives k 2
            // and spec "BtnVoltar".
            if (hash > 0)
            {
                k = int.Parse(spec.Substring(hash + 1));
                spec = spec.Substring(0, hash);
            }

            // A spec matches a whole path or a tail after a slash. So "Opcao1" matches
            // "Canvas/PopupPergunta/TogglesContainer/Opcao1", but "cao1" matches nothing.
            var matches = ActiveObjects().Where(p => p.path == spec || p.path.EndsWith("/" + spec)).ToList();
            // A k of zero or below, or past the match count, yields null just like no match.
            return k >= 1 && k <= matches.Count ? matches[k - 1].go : null;
        }

        static IEnumerable<(string path, GameObject go)> ActiveObjects()
        {
            foreach (var root in UnityHost.SceneRoots())
                foreach (var p in Walk(root.transform, root.name))
                    yield return p;
        }

        static IEnumerable<(string path, GameObject go)> Walk(Transform t, string path)
        {
            // An inactive object ends its branch, because its children are inactive in the
            // hierarchy too.
            if (!t.gameObject.activeInHierarchy) yield break;
            // Each parent is yielded before its children, and child paths extend the parent's path
            // with "/name".
            yield return (path, t.gameObject);
            for (int i = 0; i < t.childCount; i++)
                foreach (var p in Walk(t.GetChild(i), path + "/" + t.GetChild(i).name))
                    yield return p;
        }

        public static string Show()
        {
            // The first line names the current scene in brackets.
            var sb = new StringBuilder("[" + UnityHost.CurrentScene + "]\n");
            foreach (var (path, go) in ActiveObjects())
            {
                var what = new List<string>();
                foreach (var c in go.GetComponents<Component>())
                {
                    switch (c)
                    {
                        case TMP_InputField f: what.Add("input \"" + f.text + "\""); break;
                        // Text under an input field is skipped, since the field's own "input"
                        // entry already shows it.
                        case TMP_Text t when t.enabled && !(go.transform.parent != null && go.transform.parent.GetComponent<TMP_InputField>() != null):
                            // White text prints bare, and any other colour adds a hex code.
                            what.Add("\"" + t.text + "\"" + (t.color == Color.white ? "" : " cor #" + Hex(t.color))); break;
                        case Button b: what.Add(b.interactable ? "[botão]" : "[botão inativo]"); break;
                        case Toggle tg: what.Add(tg.isOn ? "[x]" : "[ ]"); break;
                        case Slider s: what.Add("slider " + F(s.value)); break;
                        case TMP_Dropdown d:
                            what.Add("dropdown " + d.value + " {" + string.Join(", ", d.options.Select(o => o.text)) + "}"); break;
                        case Image i when i.enabled && i.sprite != null:
                            // Unnamed sprites show their texture size instead, for example 4x4.
                            what.Add("imagem " + (string.IsNullOrEmpty(i.sprite.name) ? i.sprite.texture.width + "x" + i.sprite.texture.height : i.sprite.name)); break;
                        case Renderer r: what.Add(r.enabled ? "render alpha " + F(Alpha(r)) : "render off"); break;
                        case AudioSource a: what.Add("som vol " + F(a.volume) + " tocou " + a.PlayCount); break;
                    }
                }
                // World objects print their position. They print a forward vector only when
                // rotated more than 0.01 degrees from identity.
                if (!(go.transform is RectTransform))
                {
                    var p = go.transform.position;
                    what.Add("pos " + V(p.x, p.y, p.z));
                    if (Quaternion.Angle(go.transform.rotation, Quaternion.identity) > 0.01f)
                    {
                        var f = go.transform.forward;
                        what.Add("frente " + V(f.x, f.y, f.z));
                    }
                }
                else if (go.GetComponent<Image>() != null && !((RectTransform)go.transform).anchoredPosition.Equals(Vector2.zero))
                {
                    // UI objects print their anchored position only if they carry an Image and
                    // that position is not zero.
                    var a = ((RectTransform)go.transform).anchoredPosition;
                    what.Add("ui " + V(a.x, a.y));
                }
                sb.Append(path);
                // Objects with nothing to report print just the path.
                if (what.Count > 0) sb.Append("  ").Append(string.Join(" | ", what));
                sb.Append('\n');
            }
            // The last line reports whether the cursor is locked.
            sb.Append("(cursor)  ").Append(Cursor.lockState == CursorLockMode.Locked ? "preso" : "livre");
            return sb.ToString();
        }

        // The property block's colour (no scene sets a material), as when Unity draws it.
        static float Alpha(Renderer r)
        {
            var mpb = new MaterialPropertyBlock();
            r.GetPropertyBlock(mpb);
            // An empty block counts as fully opaque, alpha 1.
            return mpb.isEmpty ? 1f : mpb.GetColor("_Color").a;
        }

        /// <summary>
        /// Each channel is scaled to 0-255 and truncated, so 0.5 gives 127, "7F".
        /// </summary>
        static string Hex(Color c) => ((int)(c.r * 255)).ToString("X2") + ((int)(c.g * 255)).ToString("X2") + ((int)(c.b * 255)).ToString("X2");

        /// <summary>
        /// For example, V(1, 2.5f) gives "(1, 2.5)".
        /// </summary>
        static string V(params float[] c) => "(" + string.Join(", ", c.Select(F)) + ")";

        /// <summary>
        /// At most two decimals with a dot separator, so 0.456 gives "0.46" and 2 gives "2".
        /// </summary>
        static string F(float v) => v.ToString("0.##", CultureInfo.InvariantCulture);
    }
}
