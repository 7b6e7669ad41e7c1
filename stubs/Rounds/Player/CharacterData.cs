// Stand-in for the game ROUNDS: CharacterData, a player's state and the links to its other components.
using System;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public class CharacterData : MonoBehaviour
{
    public Player player;
    public PhotonView view;
    public HealthHandler healthHandler;
    public CharacterStatModifiers stats;
    public Block block;
    public PlayerVelocity playerVel;
    public WeaponHandler weaponHandler;
    public StunHandler stunHandler;
    public SilenceHandler silenceHandler;
    public GeneralInput input;

    public float health = 100f;
    public float maxHealth = 100f;
    public bool dead;
    public bool isPlaying;
    public bool isStunned;
    public bool isSilenced;
    public bool isGrounded;
    public float sinceGrounded;
    public Vector3 aimDirection = Vector3.right;
    public List<CardInfo> currentCards = new List<CardInfo>();

    public Action<float, Vector3, Vector3, Transform> TouchGroundAction;

    private void Awake()
    {
        player = GetComponent<Player>();
        view = GetComponent<PhotonView>();
        healthHandler = GetComponent<HealthHandler>();
        stats = GetComponent<CharacterStatModifiers>();
        block = GetComponent<Block>();
        playerVel = GetComponent<PlayerVelocity>();
        weaponHandler = GetComponentInChildren<WeaponHandler>();
        stunHandler = GetComponent<StunHandler>();
        silenceHandler = GetComponent<SilenceHandler>();
        input = GetComponent<GeneralInput>();
    }

    // Called by PlayerVelocity when the player lands.
    public void TouchGround(Vector3 groundPos, Vector3 groundNormal, Transform groundTransform)
    {
        if (!isGrounded && TouchGroundAction != null)
        {
            TouchGroundAction(sinceGrounded, groundPos, groundNormal, groundTransform);
        }
        isGrounded = true;
        sinceGrounded = 0f;
    }
}
