// Stand-in for the game's own classes that the plug-in reads and patches: the world's global
// keys, the local player and inventory, the mouse reads and the cursor. The patched methods are
// kept from inlining so the patches reach every caller.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.InputSystem;

public class ZoneSystem
{
    public static ZoneSystem instance;
    private readonly HashSet<string> chaves = new HashSet<string>();
    public void SetGlobalKey(string chave) => chaves.Add(chave);
    public bool GetGlobalKey(string chave) => chaves.Contains(chave);
}

public class Inventory
{
    private readonly Dictionary<string, int> itens = new Dictionary<string, int>();

    public void AddItem(string nome, int quantos) => itens[nome] = CountItems(nome, -1, true) + quantos;

    public int CountItems(string name, int quality, bool matchWorldLevel) => itens.TryGetValue(name, out int n) ? n : 0;
}

public class Player
{
    public static Player m_localPlayer;
    private readonly Inventory inventario = new Inventory();
    public Inventory GetInventory() => inventario;

    // True while the hero takes the player's input.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TakeInput() => true;
}

public static class ZInput
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static Vector2 GetMouseDelta() => Mouse.current.delta.ReadValue();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static float GetMouseScrollWheel() => Mouse.current.scroll.ReadValue().y;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool GetMouseButton(int botao) => botao == 0 && Mouse.current.leftButton.isPressed;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool GetMouseButtonDown(int botao) => botao == 0 && Mouse.current.leftButton.wasPressedThisFrame;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool GetMouseButtonUp(int botao) => botao == 0 && Mouse.current.leftButton.wasReleasedThisFrame;
}

public static class ZCursor
{
    public static CursorLockMode LockState;
    public static bool Visible = true;
    public static void Show() => Visible = true;
}

public static class GameCamera
{
    // While the hero plays, the camera keeps the cursor locked and hidden.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void UpdateMouseCapture()
    {
        ZCursor.LockState = CursorLockMode.Locked;
        ZCursor.Visible = false;
    }
}
