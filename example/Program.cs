// Does the host's part and no more: loads a world and the plug-in as the game and its loader do,
// then runs one game frame for each typed command and prints what the window drew and what the
// game sees of the mouse.
using System;
using System.Globalization;
using ProgressionTaskBar;
using UnityEngine;

ZoneSystem.instance = new ZoneSystem();
Player.m_localPlayer = new Player();
Plugin plugin = new GameObject().AddComponent<Plugin>();

string linha;
while ((linha = Console.ReadLine()) != null)
{
    string[] p = linha.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    Entrada e = new Entrada();
    try
    {
        switch (p.Length == 0 ? "" : p[0])
        {
            case "": break;
            case "tecla":
                e.Tecla = Enum.Parse<KeyCode>(p[1]);
                e.Shift = Array.IndexOf(p, "shift") > 1;
                e.Ctrl = Array.IndexOf(p, "ctrl") > 1;
                e.Alt = Array.IndexOf(p, "alt") > 1;
                break;
            case "clica": e.Clique = linha.Trim().Substring(6).Trim(); break;
            case "roda":
                e.Roda = Numero(p[1]);
                e.Ponteiro = new Vector2(Numero(p[2]), Numero(p[3]));
                break;
            case "arrasta":
                e.Botao = true;
                e.Ponteiro = new Vector2(Numero(p[1]), Numero(p[2]));
                e.Movimento = new Vector2(Numero(p[3]), Numero(p[4]));
                break;
            case "chefe": ZoneSystem.instance.SetGlobalKey(p[1]); break;
            case "item": Player.m_localPlayer.GetInventory().AddItem(p[1], int.Parse(p[2])); break;
            case "ligado": plugin.Config.Bind("Geral", "Ligado", true, "").Value = bool.Parse(p[1]); break;
            default: throw new FormatException();
        }
    }
    catch (Exception)
    {
        Console.WriteLine("Comando desconhecido: " + linha);
        continue;
    }

    // The engine's frame, then the game's own calls of that frame.
    Motor.Quadro(e);
    GameCamera.UpdateMouseCapture();
    bool heroi = Player.m_localPlayer.TakeInput();
    foreach (string d in Motor.Desenho) Console.WriteLine(d);
    Console.WriteLine("cursor " + ZCursor.LockState + (ZCursor.Visible ? " visivel" : " escondido")
        + ", heroi " + (heroi ? "joga" : "parado") + ", jogo ve movimento " + ZInput.GetMouseDelta()
        + " roda " + ZInput.GetMouseScrollWheel() + " botao " + ZInput.GetMouseButton(0));
}

static float Numero(string texto) => float.Parse(texto, CultureInfo.InvariantCulture);
