using System;
using UnityEngine.InputSystem;

/// <summary>
/// The Player input actions. Unity's Input System generates this class from the project's
/// actions asset, which is missing, so the same map is built here in code: Move on WASD and the
/// arrow keys, Jump on Space, Crouch on C, Run on Left Shift, Block on the right mouse button.
/// </summary>
public class PlayerControls : IDisposable
{
    private readonly InputActionMap m_Player;
    private readonly InputAction m_Player_Move;
    private readonly InputAction m_Player_Jump;
    private readonly InputAction m_Player_Crouch;
    private readonly InputAction m_Player_Run;
    private readonly InputAction m_Player_Block;

    public PlayerControls()
    {
        m_Player = new InputActionMap("Player");
        m_Player_Move = m_Player.AddAction("Move");
        m_Player_Move.AddCompositeBinding("2DVector")
            .With("Up", "<Keyboard>/w").With("Down", "<Keyboard>/s")
            .With("Left", "<Keyboard>/a").With("Right", "<Keyboard>/d");
        m_Player_Move.AddCompositeBinding("2DVector")
            .With("Up", "<Keyboard>/upArrow").With("Down", "<Keyboard>/downArrow")
            .With("Left", "<Keyboard>/leftArrow").With("Right", "<Keyboard>/rightArrow");
        m_Player_Jump = m_Player.AddAction("Jump", binding: "<Keyboard>/space");
        m_Player_Crouch = m_Player.AddAction("Crouch", binding: "<Keyboard>/c");
        m_Player_Run = m_Player.AddAction("Run", binding: "<Keyboard>/leftShift");
        m_Player_Block = m_Player.AddAction("Block", binding: "<Mouse>/rightButton");
    }

    // Nothing but the enabled actions is held, so disposing stops them.
    public void Dispose() => m_Player.Disable();

    public void Enable() => m_Player.Enable();

    public void Disable() => m_Player.Disable();

    public PlayerActions Player => new PlayerActions(this);

    public struct PlayerActions
    {
        private readonly PlayerControls m_Wrapper;

        public PlayerActions(PlayerControls wrapper) => m_Wrapper = wrapper;

        public InputAction Move => m_Wrapper.m_Player_Move;
        public InputAction Jump => m_Wrapper.m_Player_Jump;
        public InputAction Crouch => m_Wrapper.m_Player_Crouch;
        public InputAction Run => m_Wrapper.m_Player_Run;
        public InputAction Block => m_Wrapper.m_Player_Block;
    }
}
