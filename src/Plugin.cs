/*
 * Adds an in-game window, toggled by a configurable shortcut, that lists eight boss stages in
 * order, each with a progress bar. Each frame Update turns the shortcut and Escape into the open
 * state and copies it into the static Aberta. The Harmony patches installed in Awake read Aberta
 * to free the cursor and hide mouse input from the camera, the player and ZInput. OnGUI draws the
 * window from world global keys and the local player's inventory, and while a new key is being
 * chosen it captures that key from the GUI event stream.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;

namespace ProgressionTaskBar
{
    [BepInPlugin("renrivo.ProgressionTaskBar", "Progression Task Bar", "1.0.5")]
    public class Plugin : BaseUnityPlugin
    {
        // Quando aberta, a câmera e o herói deixam o mouse em paz.
        public static bool Aberta;

        /// <summary>
        /// When false, Update and OnGUI return at once and Aberta stays false, so every patch lets
        /// the game's own methods run.
        /// </summary>
        private ConfigEntry<bool> ligado;
        private ConfigEntry<KeyboardShortcut> tecla;
        /// <summary>
        /// Instance-side open flag; Update mirrors it into Aberta, which is the value the static
        /// patches can see.
        /// </summary>
        private bool aberto;
        /// <summary>
        /// True from the choose button until the next non-modifier key or Escape; while set, Update
        /// skips the toggle and Escape so CapturarTecla gets the key.
        /// </summary>
        private bool escolhendo;
        private Rect janela;
        private Vector2 rolagem;
        /// <summary>
        /// The window is centred once, on its first draw, and is left where the user drags it after
        /// that.
        /// </summary>
        private bool posicionado;
        /// <summary>
        /// A 1x1 white texture that GUI.color tints to draw both the bar background and its fill.
        /// </summary>
        private Texture2D branco;
        private GUIStyle texto;
        private GUIStyle titulo;
        private GUIStyle miudo;
        /// <summary>
        /// Keeps OnGUI from logging the same failure every frame: only the first exception is
        /// written.
        /// </summary>
        private bool avisou;

        // As oito etapas, bioma depois de bioma.
        private class Etapa
        {
            /// <summary>
            /// Global key whose presence means the boss is dead; ChefeMorto looks it up.
            /// </summary>
            public string chave;
            public string bioma;
            public string chefe;
            public string matar;
            /// <summary>
            /// Item name that Contar counts in the inventory and compares against precisa.
            /// </summary>
            public string itemId;
            public string itemNome;
            public int precisa;
            public string abre;

            public Etapa(string chave, string bioma, string chefe, string matar,
                string itemId, string itemNome, int precisa, string abre)
            {
                this.chave = chave;
                this.bioma = bioma;
                this.chefe = chefe;
                this.matar = matar;
                this.itemId = itemId;
                this.itemNome = itemNome;
                this.precisa = precisa;
                this.abre = abre;
            }
        }

        /// <summary>
        /// Array order is game order: ContarProgresso marks the first undefeated entry as current,
        /// and Desenhar numbers stages by index.
        /// </summary>
        private static readonly Etapa[] etapas = new Etapa[]
        {
            new Etapa("defeated_eikthyr", "Prados", "Eikthyr", "Cervos nos prados.",
                "TrophyDeer", "troféu de cervo", 2,
                "Picareta de chifre. A Floresta Negra abre de verdade."),
            new Etapa("defeated_gdking", "Floresta Negra", "O Ancião", "Greydwarfs, brutos e xamãs. Quebra os ninhos.",
                "AncientSeed", "semente antiga", 3,
                "Chave do pântano. As criptas afundadas abrem."),
            new Etapa("defeated_bonemass", "Pântano", "Bonemass", "Draugr, esqueletos, sanguessugas e gosmas nas criptas.",
                "WitheredBone", "osso seco", 10,
                "Osso da sorte. A prata da montanha passa a ser achada."),
            new Etapa("defeated_dragon", "Montanha", "Moder", "Lobos, drakes e golens. Os ovos ficam em ninhos de drake e não passam no portal.",
                "DragonEgg", "ovo de dragão", 3,
                "Lágrima de dragão e a mesa do artesão."),
            new Etapa("defeated_goblinking", "Planície", "Yagluth", "Fulings, berserkers e xamãs nas aldeias.",
                "GoblinTotem", "totem de fuling", 5,
                "Espírito rasgado e a fonte de fogo-fátuo."),
            new Etapa("defeated_queen", "Terras Nebulosas", "A Rainha", "Seekers e soldados seeker nas minas infestadas.",
                "TrophySeekerBrute", "troféu de soldado seeker", 3,
                "Carapaça majestosa. As Terras das Cinzas vêm depois."),
            new Etapa("defeated_fader", "Terras das Cinzas", "Fader", "As criaturas e as fortalezas das cinzas, onde os sinos estão.",
                "Bell", "sino", 3,
                "O caminho para o Norte Profundo."),
            new Etapa("defeated_frozenking_p3", "Norte Profundo", "Kall Fimbulbringer", "Abre Mörkhalla com a chave intricada, quebra o gelo malicioso e vence a invasão jotun. Faz isso três vezes. O Kall tem três fases.",
                "HatefulBlood", "sangue malicioso", 3,
                "Zera o jogo.")
        };

        void Awake()
        {
            ligado = Config.Bind("Geral", "Ligado", true,
                "Liga a janela so neste jogo. O servidor nao precisa do mod. Fechada, ela nao pega o mouse.");
            tecla = Config.Bind("Geral", "Tecla", new KeyboardShortcut(KeyCode.F6),
                "Clica nessa opcao e aperta a tecla. O botao Escolher tecla, dentro da janela, faz o mesmo.");

            // Only the size matters here, because OnGUI overwrites x and y when it first centres
            // the window.
            janela = new Rect(80f, 60f, 680f, 680f);

            branco = new Texture2D(1, 1);
            branco.SetPixel(0, 0, Color.white);
            branco.Apply();
            // HideAndDontSave keeps Unity from saving or unloading the texture with scenes, so it
            // lasts as long as the plugin.
            branco.hideFlags = HideFlags.HideAndDontSave;

            LigarMouse();
            Logger.LogInfo("Janela de progresso pronta. Tecla: " + tecla.Value.ToString());
        }

        void Update()
        {
            // Recomputed before any early return, so turning ligado off clears Aberta on the next
            // frame, and a close from the Fechar button reaches the patches here.
            Aberta = ligado.Value && aberto;

            if (!ligado.Value) return;
            // The wheel is handled even while a key is being chosen, since scrolling does not
            // interfere with capture.
            if (aberto) AplicarRoda();
            // Escape and the shortcut must not act here during capture: CapturarTecla uses Escape
            // to cancel and takes the new key itself.
            if (escolhendo) return;

            // Esc fecha a janela.
            if (aberto && Input.GetKeyDown(KeyCode.Escape))
            {
                aberto = false;
                Aberta = false;
                return;
            }

            if (!tecla.Value.IsDown()) return;

            aberto = !aberto;
            Aberta = aberto;
        }

        void OnGUI()
        {
            if (!ligado.Value || !aberto) return;

            // A janela do jogo pode deixar a matriz de desenho torta. Guarda e devolve.
            Matrix4x4 matriz = GUI.matrix;
            Color cor = GUI.color;
            GUI.matrix = Matrix4x4.identity;

            try
            {
                // Runs before GUI.Window so the key event is consumed before the window's controls
                // see it.
                if (escolhendo) CapturarTecla();
                GarantirEstilo();

                if (!posicionado)
                {
                    // Centres using the current screen size; for example, an 1920 wide screen
                    // gives x = (1920 - 680) / 2 = 620.
                    janela.x = (Screen.width - janela.width) * 0.5f;
                    janela.y = (Screen.height - janela.height) * 0.5f;
                    posicionado = true;
                }

                // GUI.Window returns the rect after any drag, so storing it keeps the new
                // position.
                janela = GUI.Window(48189, janela, Desenhar, "Progression Task Bar");
            }
            catch (Exception erro)
            {
                if (!avisou)
                {
                    avisou = true;
                    Logger.LogError("Barra falhou: " + erro.Message);
                }
            }
            finally
            {
                GUI.color = cor;
                GUI.matrix = matriz;
            }
        }

        // Lido do hardware direto e so aplicado quando o ponteiro esta em cima da janela,
        // para a rolagem limpa nao virar zoom escondido no mundo.
        private void AplicarRoda()
        {
            Mouse rato = Mouse.current;
            if (rato == null) return;

            float roda = rato.scroll.ReadValue().y;
            // Near-zero readings count as no scroll, so the scroll position does not creep.
            if (roda > -0.01f && roda < 0.01f) return;
            // Large raw values are divided by 120: a reading of 120 becomes 1, which scrolls 56
            // pixels further down.
            if (roda > 10f || roda < -10f) roda = roda / 120f;

            Vector2 pos = rato.position.ReadValue();
            // The Input System measures y from the bottom while GUI rects measure from the top, so
            // y is flipped before the hit test.
            pos.y = Screen.height - pos.y;
            if (!janela.Contains(pos)) return;

            // A positive wheel value moves the view up. Only the lower limit of zero is enforced
            // here.
            rolagem.y -= roda * 56f;
            if (rolagem.y < 0f) rolagem.y = 0f;
        }

        // Com a janela aberta, o cursor fica solto e o jogo nao recebe o mouse.
        private void LigarMouse()
        {
            // Three postfixes adjust results after the game's code has run, and five prefixes
            // replace mouse queries; all of them act only while Aberta is true.
            Harmony h = new Harmony("renrivo.ProgressionTaskBar");
            BindingFlags padrao = BindingFlags.Static | BindingFlags.NonPublic;

            h.Patch(AccessTools.Method(typeof(GameCamera), "UpdateMouseCapture"),
                postfix: new HarmonyMethod(typeof(Plugin).GetMethod("SoltaCursor", padrao)));

            h.Patch(AccessTools.Method(typeof(Player), "TakeInput"),
                postfix: new HarmonyMethod(typeof(Plugin).GetMethod("SemJogo", padrao)));

            h.Patch(AccessTools.Method(typeof(ZInput), "GetMouseDelta"),
                prefix: new HarmonyMethod(typeof(Plugin).GetMethod("BloqueiaDelta", padrao)));

            h.Patch(AccessTools.Method(typeof(ZInput), "GetMouseScrollWheel"),
                prefix: new HarmonyMethod(typeof(Plugin).GetMethod("BloqueiaRoda", padrao)));

            h.Patch(AccessTools.Method(typeof(ZInput), "GetMouseButton"),
                prefix: new HarmonyMethod(typeof(Plugin).GetMethod("BloqueiaBool", padrao)));
            h.Patch(AccessTools.Method(typeof(ZInput), "GetMouseButtonDown"),
                prefix: new HarmonyMethod(typeof(Plugin).GetMethod("BloqueiaBool", padrao)));
            h.Patch(AccessTools.Method(typeof(ZInput), "GetMouseButtonUp"),
                prefix: new HarmonyMethod(typeof(Plugin).GetMethod("BloqueiaBool", padrao)));
        }

        /// <summary>
        /// Runs after the camera's capture logic every time that logic runs, so the unlock and
        /// visible cursor win over the game's lock while the window is open.
        /// </summary>
        private static void SoltaCursor()
        {
            if (!Aberta) return;
            ZCursor.LockState = CursorLockMode.None;
            ZCursor.Show();
        }

        /// <summary>
        /// Forces TakeInput to report false, so the player stops reading input while the window is
        /// open.
        /// </summary>
        private static void SemJogo(ref bool __result)
        {
            if (Aberta) __result = false;
        }

        /// <summary>
        /// A Harmony prefix that returns false skips the game's method, and the result it set is
        /// used in its place. This one is shared by the button, button-down and button-up queries.
        /// </summary>
        private static bool BloqueiaBool(ref bool __result)
        {
            if (!Aberta) return true;
            __result = false;
            return false;
        }

        private static bool BloqueiaRoda(ref float __result)
        {
            if (!Aberta) return true;
            __result = 0f;
            return false;
        }

        private static bool BloqueiaDelta(ref Vector2 __result)
        {
            if (!Aberta) return true;
            __result = Vector2.zero;
            return false;
        }

        private void Desenhar(int id)
        {
            int feitos;
            int atual;
            // atual is the index of the first undefeated boss, or -1 when all are dead, so no
            // stage shows as current.
            ContarProgresso(out feitos, out atual);

            GUILayout.BeginHorizontal();
            GUILayout.Label("Historia do Valheim. " + feitos + " de " + etapas.Length + " chefes.", titulo);

            string nomeBotao = escolhendo ? "Aperta a tecla" : "Escolher tecla";
            if (GUILayout.Button(nomeBotao, GUILayout.Width(140f))) escolhendo = true;

            // Only the instance flag changes here; Aberta catches up in the next Update.
            if (GUILayout.Button("Fechar", GUILayout.Width(90f))) { aberto = false; escolhendo = false; }
            GUILayout.EndHorizontal();

            Barra(feitos / (float)etapas.Length, new Color(0.9f, 0.62f, 0.18f));

            if (escolhendo)
                GUILayout.Label("Aperta a tecla nova agora. Esc cancela. Shift, Ctrl ou Alt podem acompanhar.", titulo);
            else
                GUILayout.Label(NomeTecla() + " abre e fecha. Esc tambem fecha. Fora da janela o jogo responde normal. Escolher tecla grava a proxima tecla que tu apertar.", miudo);
            GUILayout.Space(6f);
            // The same rolagem that AplicarRoda changes, so the wheel and the scrollbar move one
            // shared position.
            rolagem = GUILayout.BeginScrollView(rolagem);

            for (int i = 0; i < etapas.Length; i++)
            {
                Etapa etapa = etapas[i];
                bool pronto = ChefeMorto(etapa.chave);
                int tem = Contar(etapa.itemId);
                // For example, 5 of 10 withered bones with the boss alive gives 0.5 * 0.7 = 0.35
                // of the bar.
                float parte = Fator(pronto, tem, etapa.precisa);

                string estado = pronto ? "Feito" : i == atual ? "Agora" : "Depois";
                Color cor = pronto ? new Color(0.35f, 0.72f, 0.4f)
                          : i == atual ? new Color(0.9f, 0.72f, 0.28f)
                          : new Color(0.45f, 0.42f, 0.38f);

                GUILayout.Label((i + 1) + ". " + etapa.bioma + "  -  " + etapa.chefe + "   [" + estado + "]", titulo);
                Barra(parte, cor);
                GUILayout.Label("Matar: " + etapa.matar, texto);
                GUILayout.Label("Coletar: " + tem + " / " + etapa.precisa + " " + etapa.itemNome + ". Oferece no altar e mata o chefe.", texto);
                GUILayout.Label("Abre: " + etapa.abre, texto);
                GUILayout.Space(8f);
            }

            GUILayout.EndScrollView();
            // Only the top 28 pixels drag, so clicks lower down still reach the buttons and the
            // scroll view.
            GUI.DragWindow(new Rect(0f, 0f, 10000f, 28f));
        }

        private static void ContarProgresso(out int feitos, out int atual)
        {
            feitos = 0;
            atual = -1;
            for (int i = 0; i < etapas.Length; i++)
            {
                // Every dead boss is counted, even out of order. With stages 0 and 2 dead, feitos
                // is 2 and atual is 1.
                if (ChefeMorto(etapas[i].chave)) feitos++;
                else if (atual < 0) atual = i;
            }
        }

        // Morto vale tudo. Senao, a coleta do item vale ate 70%.
        private static float Fator(bool morto, int tem, int precisa)
        {
            if (morto) return 1f;
            // A zero or negative requirement gives an empty bar, which also avoids dividing by
            // zero.
            if (precisa <= 0) return 0f;
            float f = tem / (float)precisa;
            if (f < 0f) f = 0f;
            if (f > 1f) f = 1f;
            // Items are capped at 70%, so only a kill fills the bar: 12 of 10 clamps to 1 and
            // shows 0.7.
            return f * 0.7f;
        }

        private void Barra(float fator, Color cor)
        {
            if (fator < 0f) fator = 0f;
            if (fator > 1f) fator = 1f;

            // Reserves a layout row 16 pixels high that is as wide as the scroll view allows.
            Rect area = GUILayoutUtility.GetRect(18f, 16f);
            Color antes = GUI.color;
            GUI.color = new Color(0.12f, 0.1f, 0.08f, 0.95f);
            GUI.DrawTexture(area, branco);
            GUI.color = cor;
            // The fill width is the full width times fator, drawn over the dark background.
            GUI.DrawTexture(new Rect(area.x, area.y, area.width * fator, area.height), branco);
            GUI.color = antes;
        }

        private void CapturarTecla()
        {
            Event e = Event.current;
            // Only real KeyDown events with a key code count; character-only events and other
            // events are ignored.
            if (e == null || e.type != EventType.KeyDown || e.keyCode == KeyCode.None) return;

            if (e.keyCode == KeyCode.Escape)
            {
                escolhendo = false;
                e.Use();
                return;
            }
            // A modifier pressed alone is ignored, so capture keeps waiting for the main key.
            if (EhModificador(e.keyCode)) return;

            // Either Shift, Ctrl or Alt key is stored as its left-hand version. Only one modifier
            // is kept, with Shift first, then Ctrl, then Alt.
            if (e.shift) tecla.Value = new KeyboardShortcut(e.keyCode, KeyCode.LeftShift);
            else if (e.control) tecla.Value = new KeyboardShortcut(e.keyCode, KeyCode.LeftControl);
            else if (e.alt) tecla.Value = new KeyboardShortcut(e.keyCode, KeyCode.LeftAlt);
            else tecla.Value = new KeyboardShortcut(e.keyCode);

            // Update's IsDown check reads tecla.Value, so the new shortcut works from the next
            // frame.
            escolhendo = false;
            e.Use();
            Logger.LogInfo("Tecla nova: " + tecla.Value.ToString());
        }

        private static bool EhModificador(KeyCode codigo)
        {
            return codigo == KeyCode.LeftShift || codigo == KeyCode.RightShift
                || codigo == KeyCode.LeftControl || codigo == KeyCode.RightControl
                || codigo == KeyCode.LeftAlt || codigo == KeyCode.RightAlt;
        }

        private string NomeTecla()
        {
            // A shortcut with no main key is shown as "sem tecla" rather than the shortcut's own
            // text.
            if (tecla.Value.MainKey == KeyCode.None) return "sem tecla";
            return tecla.Value.ToString();
        }

        // Os estilos só são criados uma vez.
        private void GarantirEstilo()
        {
            // texto stands for all three styles, since they are always created together. This must
            // run inside OnGUI, because GUI.skin can only be read there.
            if (texto != null) return;

            texto = new GUIStyle(GUI.skin.label);
            Pintar(texto, 14, new Color(0.93f, 0.88f, 0.78f));

            titulo = new GUIStyle(GUI.skin.label);
            Pintar(titulo, 16, new Color(0.96f, 0.84f, 0.55f));

            miudo = new GUIStyle(GUI.skin.label);
            Pintar(miudo, 12, new Color(0.75f, 0.7f, 0.62f));
        }

        private static void Pintar(GUIStyle estilo, int tamanho, Color cor)
        {
            estilo.wordWrap = true;
            estilo.fontSize = tamanho;
            estilo.normal.textColor = cor;
        }

        private static bool ChefeMorto(string chave)
        {
            // With no zone system instance, every boss reads as alive.
            if (ZoneSystem.instance == null || chave == null) return false;
            return ZoneSystem.instance.GetGlobalKey(chave);
        }

        private static int Contar(string item)
        {
            Player jogador = Player.m_localPlayer;
            // With no local player, every count is 0, so each bar rests on boss status alone.
            if (jogador == null || item == null) return 0;
            Inventory inv = jogador.GetInventory();
            if (inv == null) return 0;
            return inv.CountItems(item, -1, true);
        }
    }
}
