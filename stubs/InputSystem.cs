// Stand-in for Unity's Input System: the mouse, read from the frame's input, with y measured from
// the bottom of the screen as the real one does.
using System;

namespace UnityEngine.InputSystem
{
    public class Mouse
    {
        public static Mouse current { get; } = new Mouse();

        public Vector2Control scroll => new Vector2Control(() => new Vector2(0f, Motor.Atual.Roda));
        public Vector2Control delta => new Vector2Control(() => Motor.Atual.Movimento);
        public Vector2Control position => new Vector2Control(() => new Vector2(Motor.Atual.Ponteiro.x, Screen.height - Motor.Atual.Ponteiro.y));
        public ButtonControl leftButton => new ButtonControl();
    }

    public class Vector2Control
    {
        private readonly Func<Vector2> ler;
        public Vector2Control(Func<Vector2> ler) { this.ler = ler; }
        public Vector2 ReadValue() => ler();
    }

    public class ButtonControl
    {
        public bool isPressed => Motor.Atual.Botao;
        public bool wasPressedThisFrame => Motor.Atual.Botao && !Motor.Anterior.Botao;
        public bool wasReleasedThisFrame => !Motor.Atual.Botao && Motor.Anterior.Botao;
    }
}
