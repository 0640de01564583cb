// Stand-in for the Unity engine: components and their frame loop, keyboard input, and IMGUI as a
// plain text renderer whose frame goes into Motor.Desenho, a line an element. Nothing is drawn on
// a screen.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, Escape, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt
    }

    public enum HideFlags { None, HideAndDontSave }
    public enum CursorLockMode { None, Locked, Confined }
    public enum EventType { KeyDown, Repaint, Used }

    // One frame's input. Ponteiro is measured from the top-left of the screen; Botao is the left
    // button held, and a drag is the pointer moving by Movimento with it held.
    public class Entrada
    {
        public KeyCode Tecla;
        public bool Shift, Ctrl, Alt, Botao;
        public string Clique;
        public float Roda;
        public Vector2 Ponteiro, Movimento;
    }

    // The engine's loop: components made by AddComponent get Update, then OnGUI, each frame.
    public static class Motor
    {
        public static readonly List<MonoBehaviour> Componentes = new List<MonoBehaviour>();
        public static readonly List<string> Desenho = new List<string>();
        public static Entrada Atual = new Entrada(), Anterior = new Entrada();

        // The frame's input stays readable until the next frame replaces it.
        public static void Quadro(Entrada entrada)
        {
            Anterior = Atual;
            Atual = entrada;
            Desenho.Clear();
            Chamar("Update");
            // Each frame gives OnGUI a single event, a KeyDown or else a Repaint, whereas Unity
            // calls OnGUI several times a frame, beginning with a Layout event.
            Event.current = entrada.Tecla == KeyCode.None ? new Event { type = EventType.Repaint }
                : new Event { type = EventType.KeyDown, keyCode = entrada.Tecla, shift = entrada.Shift, control = entrada.Ctrl, alt = entrada.Alt };
            Chamar("OnGUI");
        }

        internal static void Chamar(string nome, MonoBehaviour so = null)
        {
            foreach (MonoBehaviour c in so == null ? Componentes.ToArray() : new[] { so })
                c.GetType().GetMethod(nome, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(c, null);
        }
    }

    public class MonoBehaviour { }

    public class GameObject
    {
        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            T c = new T();
            // Only Awake runs here; Unity also calls OnEnable and, before the component's first
            // Update, Start.
            Motor.Chamar("Awake", c);
            Motor.Componentes.Add(c);
            return c;
        }
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode k) => k != KeyCode.None && Motor.Atual.Tecla == k;

        public static bool GetKey(KeyCode k) => GetKeyDown(k)
            || (Motor.Atual.Shift && (k == KeyCode.LeftShift || k == KeyCode.RightShift))
            || (Motor.Atual.Ctrl && (k == KeyCode.LeftControl || k == KeyCode.RightControl))
            || (Motor.Atual.Alt && (k == KeyCode.LeftAlt || k == KeyCode.RightAlt));
    }

    public static class Screen
    {
        /// <summary>
        /// These sizes are fixed, whereas Unity reports the real screen or window size.
        /// </summary>
        public static int width = 1920, height = 1080;
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0f, 0f);
        public override string ToString() => "(" + x + ", " + y + ")";
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public bool Contains(Vector2 p) => p.x >= x && p.x < x + width && p.y >= y && p.y < y + height;
        public override string ToString() => "(" + x + ", " + y + ", " + width + ", " + height + ")";
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1f, 1f, 1f);
        public override string ToString() => string.Format("RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
    }

    public struct Matrix4x4
    {
        /// <summary>
        /// Every field stays zero here, whereas Unity's identity matrix has ones on its diagonal.
        /// </summary>
        public static Matrix4x4 identity => new Matrix4x4();
    }

    public class Texture2D
    {
        public HideFlags hideFlags;
        /// <summary>
        /// Size and pixels are ignored, whereas Unity stores them and uploads them on Apply.
        /// </summary>
        public Texture2D(int width, int height) { }
        public void SetPixel(int x, int y, Color cor) { }
        public void Apply() { }
    }

    public class Event
    {
        public static Event current;
        public EventType type;
        public KeyCode keyCode;
        public bool shift, control, alt;
        public void Use() => type = EventType.Used;
    }

    public class GUIStyleState { public Color textColor; }

    public class GUIStyle
    {
        public bool wordWrap;
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();
        public GUIStyle() { }
        public GUIStyle(GUIStyle outro) { wordWrap = outro.wordWrap; fontSize = outro.fontSize; normal.textColor = outro.normal.textColor; }
    }

    public class GUISkin { public GUIStyle label = new GUIStyle(); }

    public class GUILayoutOption { }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        public static GUISkin skin = new GUISkin();
        public static Color color = Color.white;
        public static Matrix4x4 matrix;
        internal static Rect janela;

        public static Rect Window(int id, Rect rect, WindowFunction desenhar, string titulo)
        {
            janela = rect;
            Motor.Desenho.Add("Window " + titulo + " " + rect);
            desenhar(id);
            return janela;
        }

        // A drag that starts inside the window-relative area moves the window.
        public static void DragWindow(Rect area)
        {
            Entrada e = Motor.Atual;
            if (e.Botao && area.Contains(new Vector2(e.Ponteiro.x - janela.x, e.Ponteiro.y - janela.y)))
            {
                janela.x += e.Movimento.x;
                janela.y += e.Movimento.y;
            }
        }

        public static void DrawTexture(Rect rect, Texture2D textura) => Motor.Desenho.Add("Texture " + rect + " " + color);
    }

    public static class GUILayout
    {
        public static void BeginHorizontal() { }
        public static void EndHorizontal() { }
        public static void Space(float pixels) { }
        public static void EndScrollView() { }
        public static GUILayoutOption Width(float largura) => new GUILayoutOption();
        public static void Label(string texto, GUIStyle estilo) => Motor.Desenho.Add("Label " + texto);

        public static bool Button(string texto, params GUILayoutOption[] opcoes)
        {
            Motor.Desenho.Add("Button " + texto);
            return Motor.Atual.Clique == texto;
        }

        /// <summary>
        /// The position comes back unchanged, whereas Unity's scroll view moves it itself on the
        /// wheel or a scrollbar drag.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 posicao)
        {
            Motor.Desenho.Add("ScrollView " + posicao);
            return posicao;
        }
    }

    public static class GUILayoutUtility
    {
        // As wide as the window's inside, 6 pixels in from each side.
        public static Rect GetRect(float largura, float altura) => new Rect(6f, 0f, GUI.janela.width - 12f, altura);
    }
}
