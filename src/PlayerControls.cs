/*
 * Builds a Player action map in code with seven actions, each with one default binding. The
 * actions are exposed through PlayerActions, a struct made anew on each Player access that only
 * forwards to this object's actions. Enabling the collection enables every action in it;
 * Player.Enable does the same for the single map.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem;

public class PlayerControls : IInputActionCollection2
{
    public InputActionAsset asset { get; } = new InputActionAsset();
    private readonly InputActionMap m_Player;
    /// <summary>
    /// Action names matter: binding overrides loaded from JSON are matched by Player/NAME or by
    /// NAME.
    /// </summary>
    private readonly InputAction m_Move, m_Look, m_Interact, m_DropItem, m_Fire, m_GameMenu, m_PlayerList;

    public PlayerControls()
    {
        m_Player = asset.AddActionMap("Player");
        // Move has only the gamepad stick as its default binding.
        m_Move = m_Player.AddAction("Move", binding: "<Gamepad>/leftStick");
        m_Look = m_Player.AddAction("Look", binding: "<Mouse>/delta");
        m_Interact = m_Player.AddAction("Interact", binding: "<Keyboard>/e");
        m_DropItem = m_Player.AddAction("DropItem", binding: "<Keyboard>/q");
        m_Fire = m_Player.AddAction("Fire", binding: "<Mouse>/leftButton");
        m_GameMenu = m_Player.AddAction("GameMenu", binding: "<Keyboard>/escape");
        m_PlayerList = m_Player.AddAction("PlayerList", binding: "<Keyboard>/tab");
    }

    public IEnumerator<InputAction> GetEnumerator() => asset.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    public void Enable() => asset.Enable();
    public void Disable() => asset.Disable();

    /// <summary>
    /// Every access returns a new struct over the same actions, so handlers added through one copy
    /// are seen through any other.
    /// </summary>
    public PlayerActions Player => new PlayerActions(this);
    public struct PlayerActions
    {
        private readonly PlayerControls m_Wrapper;
        public PlayerActions(PlayerControls wrapper) { m_Wrapper = wrapper; }
        public InputAction Move => m_Wrapper.m_Move;
        public InputAction Look => m_Wrapper.m_Look;
        public InputAction Interact => m_Wrapper.m_Interact;
        public InputAction DropItem => m_Wrapper.m_DropItem;
        public InputAction Fire => m_Wrapper.m_Fire;
        public InputAction GameMenu => m_Wrapper.m_GameMenu;
        public InputAction PlayerList => m_Wrapper.m_PlayerList;
        public void Enable() => m_Wrapper.m_Player.Enable();
        public void Disable() => m_Wrapper.m_Player.Disable();
    }
}
