// Plays the scene frame by frame from typed commands, doing the host's part: the frame loop,
// the screen pointer, button clicks and animation events on named scene objects.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Global;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public class Host
    {
        public readonly Scene Scene;
        readonly TextWriter m_out;
        readonly bool m_paced;
        readonly Stopwatch m_clock = Stopwatch.StartNew();
        long m_frames;

        /// <summary>Paced: frames run at 60 a second of real time, as on a phone.</summary>
        public Host(Scene scene, TextWriter output, bool paced)
        {
            Scene = scene;
            m_out = output;
            m_paced = paced;
        }

        public void Frame()
        {
            if (m_paced)
            {
                long due = (long)(++m_frames * 1000.0 / 60.0) - m_clock.ElapsedMilliseconds;
                if (due > 0) System.Threading.Thread.Sleep((int)due);
            }
            Engine.Frame();
        }

        public void Wait(float seconds)
        {
            int frames = (int)Math.Round(seconds / Engine.FrameTime);
            for (int i = 0; i < frames; i++) Frame();
        }

        /// <summary>Presses the screen for one frame and releases it.</summary>
        public void Tap()
        {
            Input.SetMouseButton(0, true);
            Frame();
            Input.SetMouseButton(0, false);
        }

        /// <summary>Runs frames until a strike started now lands centrally on the next unplunged
        /// nail; false when no nail comes within the time given.</summary>
        public bool Aim(float maxSeconds = 6)
        {
            int framesToHit = 1;
            while (Scene.StrikeCurve.Evaluate(framesToHit * Engine.FrameTime) > Scene.NailHeadTop) framesToHit++;
            for (int i = 0; i < maxSeconds * 60; i++)
            {
                float speed = NailManager.Instance.GetWorldSpeed();
                Transform next = NextNail(framesToHit * speed, speed / 2);
                if (next != null && next.position.x - framesToHit * speed - Scene.HammerX <= speed / 2) return true;
                Frame();
            }
            return false;
        }

        /// <summary>The nearest unplunged nail that a strike started now would not land behind.</summary>
        static Transform NextNail(float travel, float tolerance)
        {
            Transform next = null;
            foreach (var t in NailManager.Instance.GetAliveNails())
            {
                if (t.GetComponent<Nail>().GetPlungeType() != Nail.PlungeType.Negative || t.position.x - travel < Scene.HammerX - tolerance - 1e-4f) continue;
                if (next == null || t.position.x < next.position.x) next = t;
            }
            return next;
        }

        /// <summary>What a button click, a collider tap or an animation event on that object does:
        /// calls the method on its behaviours. The object is a scene name or a behaviour's type.</summary>
        public object Press(string target, string method, string argument = null)
        {
            GameObject go = Engine.Objects.FirstOrDefault(o => o.GetComponents<MonoBehaviour>().Any(b => b.GetType().Name == target)) ?? Find(target);
            if (!go.activeInHierarchy) throw new ArgumentException(target + " is inactive");
            if (!go.GetComponents<MonoBehaviour>().Any(b => Engine.FindMethod(b.GetType(), method) != null))
                throw new ArgumentException(target + " has no method " + method);
            object arg = argument == null ? null : (object)double.Parse(argument, CultureInfo.InvariantCulture);
            return go.SendMessage(method, arg);
        }

        /// <summary>A scene name, a child by index or name after '/', or a clone's name (the first
        /// active one).</summary>
        GameObject Find(string path)
        {
            var parts = path.Split('/');
            GameObject go = Scene.Has(parts[0]) ? Scene[parts[0]]
                : Engine.Objects.Where(o => o.name == parts[0]).OrderBy(o => o.activeInHierarchy ? 0 : 1).FirstOrDefault();
            foreach (var part in parts.Skip(1))
            {
                if (go == null) break;
                go = int.TryParse(part, out int index) ? go.transform.GetChild(index).gameObject : go.transform.Find(part)?.gameObject;
            }
            return go ?? throw new ArgumentException("no scene object " + path);
        }

        public string Show(string name)
        {
            var go = Find(name);
            if (!go) return name + ": destroyed";
            var parts = new List<string> { name + ":", go.activeInHierarchy ? "active" : "inactive" };
            var text = go.GetComponent<Text>();
            if (text != null) parts.Add("text \"" + text.text.Replace("\n", "\\n") + "\" colour " + text.color);
            var mesh = go.GetComponent<TextMesh>();
            if (mesh != null) parts.Add("text \"" + mesh.text + "\"");
            var image = go.GetComponent<Image>();
            if (image != null) parts.Add("sprite " + (image.sprite ? image.sprite.name : "none") + " colour " + image.color);
            var sprite = go.GetComponent<SpriteRenderer>();
            if (sprite != null) parts.Add("sprite " + (sprite.sprite ? sprite.sprite.name : "none") + " colour " + sprite.color);
            var raw = go.GetComponent<RawImage>();
            if (raw != null) parts.Add("colour " + raw.color);
            var legacy = go.GetComponent<Animation>();
            if (legacy != null && legacy.isPlaying) parts.Add("playing");
            var animator = go.GetComponent<Animator>();
            if (animator != null && animator.currentState != null) parts.Add("state \"" + animator.currentState + "\"");
            parts.Add("at " + go.transform.position + " scale " + go.transform.localScale);
            return string.Join(" ", parts);
        }

        public static string State()
        {
            var played = PlayerData.TimePlaying;
            return string.Format(CultureInfo.InvariantCulture,
                "state {0} score {1} best {2} balance {3} stage {4} combo {5} speed {6:F3} hammer {7} mute {8} played {9}:{10:D2}:{11:D2}",
                GameCore.Instance.GetState(), PlayerData.LatestScore, PlayerData.BestScore, PlayerData.CoinBalance,
                Math.Max(1, ComboManager.Instance.GetComboNailsPlunged()), NailManager.Instance.GetComboLength(),
                NailManager.Instance.GetWorldSpeed(), PlayerData.SelectedHammerUID, ButtonMute.Mute ? "on" : "off",
                (int)played.TotalHours, played.Minutes, played.Seconds);
        }

        /// <summary>Runs one command line; false once it says quit.</summary>
        public bool Execute(string line)
        {
            int hash = line.IndexOf('#');
            if (hash >= 0) line = line.Substring(0, hash);
            var words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return true;
            switch (words[0])
            {
                case "wait": Wait(float.Parse(words[1], CultureInfo.InvariantCulture)); break;
                case "tap": Tap(); break;
                case "aim": if (!Aim()) m_out.WriteLine("aim: no nail is coming"); break;
                case "mouse": Input.mousePosition = new Vector3(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture), 0); break;
                case "press":
                    int dot = words[1].LastIndexOf('.');
                    object result = Press(words[1].Substring(0, dot), words[1].Substring(dot + 1), words.Length > 2 ? words[2] : null);
                    if (result != null) m_out.WriteLine(Convert.ToString(result, CultureInfo.InvariantCulture));
                    break;
                case "notify":
                    OneSignal.OpenNotification(words.Skip(1).Select(w => w.Split('=')).ToDictionary(p => p[0], p => (object)(p.Length > 1 ? p[1] : "")));
                    break;
                case "show": m_out.WriteLine(Show(words[1])); break;
                case "state": m_out.WriteLine(State()); break;
                case "quit": Engine.Quit(); return false;
                default: m_out.WriteLine("unknown command: " + words[0]); break;
            }
            return true;
        }
    }
}
