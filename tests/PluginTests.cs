using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ProgressionTaskBar;
using UnityEngine;
using Xunit;

// The stand-ins are static, like the engine.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PluginTests
{
    private readonly StringWriter log = new StringWriter();
    private readonly Plugin plugin;

    // Each test loads a world and the plug-in as the game and its loader do.
    public PluginTests()
    {
        Motor.Componentes.Clear();
        GUI.skin = new GUISkin();
        ZoneSystem.instance = new ZoneSystem();
        Player.m_localPlayer = new Player();
        Console.SetOut(log);
        // AddComponent runs the plug-in's Awake before registering it, so the ready line in the
        // log is written here.
        plugin = new GameObject().AddComponent<Plugin>();
    }

    /// <summary>
    /// Returns Motor.Desenho itself, which the next frame clears, so read it before calling Quadro
    /// again; no Entrada means nothing is pressed.
    /// </summary>
    private static List<string> Quadro(Entrada e = null)
    {
        Motor.Quadro(e ?? new Entrada());
        return Motor.Desenho;
    }

    private static Entrada Tecla(KeyCode k, bool shift = false) => new Entrada { Tecla = k, Shift = shift };

    // What the game sees after its own calls of the frame.
    private static string Jogo()
    {
        // The fields are, in order: lock state, cursor visible, player takes input, mouse delta,
        // wheel, and button held, pressed and released.
        GameCamera.UpdateMouseCapture();
        return string.Join(" ", ZCursor.LockState, ZCursor.Visible, Player.m_localPlayer.TakeInput(), ZInput.GetMouseDelta(),
            ZInput.GetMouseScrollWheel(), ZInput.GetMouseButton(0), ZInput.GetMouseButtonDown(0), ZInput.GetMouseButtonUp(0));
    }

    private static string Linha(List<string> linhas, string inicio) => linhas.Single(l => l.StartsWith(inicio));

    // Width of the filled part of stage n's bar, two lines below its title.
    private static double Barra(List<string> linhas, int n) =>
        double.Parse(linhas[linhas.IndexOf(Linha(linhas, "Label " + n + ". ")) + 2].Split(", ")[2]);

    [Fact]
    public void CarregaESoOJogoPerdeOMouseComAJanelaAberta()
    {
        Assert.Contains("[Info   :Progression Task Bar] Janela de progresso pronta. Tecla: F6", log.ToString());
        Entrada mouse = new Entrada { Botao = true, Movimento = new Vector2(5f, 3f), Roda = 1f };

        // With the window closed the game keeps the mouse: the drag frame passes delta (5, 3),
        // wheel 1 and a press, and the next frame reports the release.
        Quadro();
        Quadro(mouse);
        Assert.Equal("Locked False True (5, 3) 1 True True False", Jogo());
        Quadro();
        Assert.Equal("Locked False True (0, 0) 0 False False True", Jogo());

        Quadro(Tecla(KeyCode.F6));
        // With the window open the cursor is freed and shown, the player takes no input, and every
        // mouse value reads zero.
        Quadro(mouse);
        Assert.Equal("None True False (0, 0) 0 False False False", Jogo());
        Quadro();
        Assert.Equal("None True False (0, 0) 0 False False False", Jogo());

        Quadro(Tecla(KeyCode.F6));
        Quadro(mouse);
        Assert.Equal("Locked False True (5, 3) 1 True True False", Jogo());
    }

    [Fact]
    public void AbreEFecha()
    {
        Assert.Empty(Quadro());
        // This is the 680-pixel square centred on the stub's screen: (1920 - 680) / 2 = 620 and
        // (1080 - 680) / 2 = 200.
        Assert.Equal("Window Progression Task Bar (620, 200, 680, 680)", Quadro(Tecla(KeyCode.F6))[0]);
        Assert.Empty(Quadro(Tecla(KeyCode.F6)));

        Quadro(Tecla(KeyCode.F6));
        Assert.Empty(Quadro(Tecla(KeyCode.Escape)));

        Quadro(Tecla(KeyCode.F6));
        Quadro(new Entrada { Clique = "Fechar" });
        Assert.Empty(Quadro());

        Quadro(Tecla(KeyCode.F6));
        // Bind returns the plug-in's own entry, since ConfigFile keeps one entry per section and
        // key, so this switches the plug-in off live.
        var ligado = plugin.Config.Bind("Geral", "Ligado", true, "");
        ligado.Value = false;
        Assert.Empty(Quadro());
        Assert.False(Plugin.Aberta);
        Quadro(Tecla(KeyCode.F6));
        ligado.Value = true;
        Assert.NotEmpty(Quadro());
    }

    [Fact]
    public void MostraOProgresso()
    {
        ZoneSystem.instance = null;
        List<string> linhas = Quadro(Tecla(KeyCode.F6));
        Assert.Contains("Label Historia do Valheim. 0 de 8 chefes.", linhas);
        Assert.Equal("Label 1. Prados  -  Eikthyr   [Agora]", Linha(linhas, "Label 1. "));

        ZoneSystem.instance = new ZoneSystem();
        ZoneSystem.instance.SetGlobalKey("defeated_gdking");
        Player.m_localPlayer.GetInventory().AddItem("TrophyDeer", 1);
        Player.m_localPlayer.GetInventory().AddItem("WitheredBone", 30);
        linhas = Quadro();
        Assert.Contains("Label Historia do Valheim. 1 de 8 chefes.", linhas);
        Assert.EndsWith("[Agora]", Linha(linhas, "Label 1. "));
        Assert.EndsWith("[Feito]", Linha(linhas, "Label 2. "));
        Assert.EndsWith("[Depois]", Linha(linhas, "Label 3. "));
        Assert.Contains("Label Coletar: 1 / 2 troféu de cervo. Oferece no altar e mata o chefe.", linhas);
        // Bar widths are read from the third piece of the fill's line split at ", ". The window's
        // inside is 680 - 12 = 668 pixels, so stage 1 expects 233.8 and stage 3 expects 467.6.
        Assert.Equal(668 * 0.35, Barra(linhas, 1), 2);
        Assert.Equal(668, Barra(linhas, 2), 2);
        Assert.Equal(668 * 0.7, Barra(linhas, 3), 2);

        foreach (string chave in new[] { "defeated_eikthyr", "defeated_bonemass", "defeated_dragon", "defeated_goblinking",
            "defeated_queen", "defeated_fader", "defeated_frozenking_p3" })
            ZoneSystem.instance.SetGlobalKey(chave);
        linhas = Quadro();
        Assert.Contains("Label Historia do Valheim. 8 de 8 chefes.", linhas);
        Assert.DoesNotContain(linhas, l => l.EndsWith("[Agora]"));
    }

    [Fact]
    public void EscolheATecla()
    {
        Quadro(Tecla(KeyCode.F6));
        Quadro(new Entrada { Clique = "Escolher tecla" });
        Assert.Contains("Button Aperta a tecla", Quadro(Tecla(KeyCode.LeftShift, true)));

        // Ctrl is held too, yet the log expects F7 + LeftShift, so only Shift is kept as a
        // modifier.
        Quadro(new Entrada { Tecla = KeyCode.F7, Shift = true, Ctrl = true });
        Assert.Contains("[Info   :Progression Task Bar] Tecla nova: F7 + LeftShift", log.ToString());
        Linha(Quadro(Tecla(KeyCode.F6)), "Label F7 + LeftShift abre e fecha.");
        Assert.Empty(Quadro(Tecla(KeyCode.F7, true)));

        Quadro(Tecla(KeyCode.F7, true));
        Quadro(new Entrada { Clique = "Escolher tecla" });
        List<string> linhas = Quadro(Tecla(KeyCode.Escape));
        Assert.Contains("Button Escolher tecla", linhas);
        Linha(linhas, "Label F7 + LeftShift abre e fecha.");

        Quadro(new Entrada { Clique = "Escolher tecla" });
        Quadro(new Entrada { Clique = "Fechar" });
        Assert.Contains("Button Escolher tecla", Quadro(Tecla(KeyCode.F7, true)));
    }

    [Fact]
    public void RolaComARodaSobreAJanela()
    {
        Quadro(Tecla(KeyCode.F6));
        Entrada Roda(float n, float y) => new Entrada { Roda = n, Ponteiro = new Vector2(700f, y) };
        // The pointer at (700, 400) is inside the window. One notch down scrolls 56 pixels, a
        // large turn stops at 168, and scrolling up stops at 0.
        Assert.Contains("ScrollView (0, 56)", Quadro(Roda(-1f, 400f)));
        Assert.Contains("ScrollView (0, 168)", Quadro(Roda(-240f, 400f)));
        Assert.Contains("ScrollView (0, 0)", Quadro(Roda(5f, 400f)));
        // At y 100 the pointer is above the window, which starts at y 200, so the view stays at 0.
        Assert.Contains("ScrollView (0, 0)", Quadro(Roda(-1f, 100f)));

        Quadro(new Entrada { Clique = "Escolher tecla" });
        Assert.Contains("ScrollView (0, 56)", Quadro(Roda(-1f, 400f)));
    }

    [Fact]
    public void ArrastaPelaBarraDeTitulo()
    {
        Quadro(Tecla(KeyCode.F6));
        // Relative to the window at (620, 200), the pointer is at (80, 10), in the title strip, so
        // the window moves by (10, 20).
        Quadro(new Entrada { Botao = true, Ponteiro = new Vector2(700f, 210f), Movimento = new Vector2(10f, 20f) });
        Assert.Equal("Window Progression Task Bar (630, 220, 680, 680)", Quadro()[0]);
        // The pointer now sits at (70, 80) from the moved window, below the title strip, so
        // nothing moves.
        Quadro(new Entrada { Botao = true, Ponteiro = new Vector2(700f, 300f), Movimento = new Vector2(10f, 20f) });
        Assert.Equal("Window Progression Task Bar (630, 220, 680, 680)", Quadro()[0]);
    }

    [Fact]
    public void FalhaAoDesenharAvisaUmaVez()
    {
        // A null skin makes drawing fail every frame; over three frames the log should hold
        // exactly one error line.
        GUI.skin = null;
        Quadro(Tecla(KeyCode.F6));
        Quadro();
        Quadro();
        Assert.Single(log.ToString().Split('\n'), l => l.StartsWith("[Error  :Progression Task Bar] Barra falhou: "));
    }
}
