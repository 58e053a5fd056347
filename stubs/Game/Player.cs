// Stand-in for the host game (ROUNDS): the player, its character data, input, stat modifiers and the player list.
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public class Player : MonoBehaviour
{
    public int playerID;
    public int teamID;
    public CharacterData data;
}

public class PlayerManager : MonoBehaviour
{
    public static PlayerManager instance;
    public List<Player> players = new List<Player>();

    private static Sprite bodySprite;

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Assembles a player at pos: body circle (radius 0.5), PhotonView, Player, CharacterData and the
    /// parts, an "Art" child with the body sprite, a "Gun" child with Gun and GunAmmo.
    /// </summary>
    internal Player Create(int team, Vector2 pos)
    {
        var go = new GameObject("Player");
        go.transform.position = new Vector3(pos.x, pos.y, 0f);
        go.AddComponent<CircleCollider2D>().radius = 0.5f;
        var view = go.AddComponent<PhotonView>();
        var player = go.AddComponent<Player>();
        var data = go.AddComponent<CharacterData>();
        player.playerID = players.Count;
        player.teamID = team;
        player.data = data;
        data.player = player;
        data.view = view;
        data.input = go.AddComponent<GeneralInput>();
        data.stats = go.AddComponent<CharacterStatModifiers>();
        data.healthHandler = go.AddComponent<HealthHandler>();
        data.block = go.AddComponent<Block>();
        data.silenceHandler = go.AddComponent<SilenceHandler>();
        go.AddComponent<Gravity>();
        data.playerVel = go.AddComponent<PlayerVelocity>();
        data.jump = go.AddComponent<PlayerJump>();
        go.AddComponent<PlayerMovement>();
        data.weaponHandler = go.AddComponent<WeaponHandler>();
        data.input.aimDirection = team == 1 ? Vector3.left : Vector3.right;

        var art = new GameObject("Art");
        art.transform.SetParent(go.transform, false);
        var sr = art.AddComponent<SpriteRenderer>();
        sr.sprite = BodySprite();
        sr.color = team == 1 ? new Color(0.3f, 0.55f, 1f, 1f) : new Color(1f, 0.55f, 0.2f, 1f);
        sr.sortingOrder = 10;

        var gunObject = new GameObject("Gun");
        gunObject.transform.SetParent(go.transform, false);
        var gun = gunObject.AddComponent<Gun>();
        gunObject.AddComponent<GunAmmo>();
        gun.player = player;
        data.weaponHandler.gun = gun;

        players.Add(player);
        return player;
    }

    /// <summary>A white disc one unit across.</summary>
    internal static Sprite BodySprite()
    {
        if (bodySprite != null) return bodySprite;
        const int n = 32;
        var tex = new Texture2D(n, n, TextureFormat.RGBA32, false);
        var pixels = new Color32[n * n];
        for (int y = 0; y < n; y++)
        {
            for (int x = 0; x < n; x++)
            {
                float dx = x + 0.5f - n / 2f, dy = y + 0.5f - n / 2f;
                pixels[y * n + x] = dx * dx + dy * dy <= n * n / 4f ? new Color32(255, 255, 255, 255) : new Color32(255, 255, 255, 0);
            }
        }
        tex.SetPixels32(pixels);
        tex.Apply();
        tex.name = "PlayerBody";
        bodySprite = Sprite.Create(tex, new Rect(0, 0, n, n), new Vector2(0.5f, 0.5f), n);
        bodySprite.name = "PlayerBody";
        return bodySprite;
    }
}

/// <summary>
/// The character's state. Its Update turns input into actions: Move(direction) every frame,
/// jumpWasPressed -> jump, shootWasPressed -> gun.Attack, shieldWasPressed -> block.TryBlock.
/// </summary>
public class CharacterData : MonoBehaviour
{
    public Player player;
    public GeneralInput input;
    public PlayerJump jump;
    public Block block;
    public PlayerVelocity playerVel;
    public HealthHandler healthHandler;
    public CharacterStatModifiers stats;
    public WeaponHandler weaponHandler;
    public SilenceHandler silenceHandler;
    public PhotonView view;

    public bool dead;
    public bool isPlaying = true;
    public bool isStunned;
    public bool isSilenced;
    public bool isGrounded;
    public float health = 100f;
    public float maxHealth = 100f;
    /// <summary>Jumps left; refilled on landing.</summary>
    public int currentJumps = 1;
    public float sinceGrounded;
    public float sinceJump = 10f;
    public float sinceWallGrab = 10f;
    public List<CardInfo> currentCards = new List<CardInfo>();

    private PlayerMovement movement;

    private void Update()
    {
        float dt = TimeHandler.deltaTime;
        sinceJump += dt;
        sinceWallGrab += dt;
        if (!isGrounded) sinceGrounded += dt;
        if (dead || !isPlaying || input == null) return;

        if (movement == null) movement = GetComponent<PlayerMovement>();
        bool stunned = isStunned || input.stunnedInput;
        if (movement != null) movement.Move(stunned ? Vector2.zero : (Vector2)input.direction);
        if (stunned) return;

        if (input.jumpWasPressed && jump != null) jump.Jump();
        if (input.shootWasPressed && weaponHandler != null && weaponHandler.gun != null) weaponHandler.gun.Attack(0f);
        if (input.shieldWasPressed && block != null) block.TryBlock();
    }
}

/// <summary>The player's controls; the host writes them. *WasPressed last one frame (GameHost.Step clears them).</summary>
public class GeneralInput : MonoBehaviour
{
    public Vector3 direction;
    public Vector3 aimDirection;
    public bool jumpIsPressed;
    public bool jumpWasPressed;
    public bool shootWasPressed;
    public bool shieldWasPressed;
    public bool stunnedInput;

    internal void ClearPresses()
    {
        jumpWasPressed = false;
        shootWasPressed = false;
        shieldWasPressed = false;
    }
}

/// <summary>
/// Character stats. On the player: health and movementSpeed are multipliers (1 = base), lifeSteal the
/// share of dealt damage healed. On a card: the values a pick applies (see CardStats).
/// </summary>
public class CharacterStatModifiers : MonoBehaviour
{
    public float health = 1f;
    public float movementSpeed = 1f;
    public float lifeSteal;

    // Slow from bullet hits: the share of speed taken, for a second after the hit.
    private float slow;
    private float slowUntil;

    internal float Slow => Time.time < slowUntil ? slow : 0f;

    internal void AddSlow(float amount)
    {
        if (amount <= 0f) return;
        slow = Mathf.Max(Slow, Mathf.Clamp01(amount));
        slowUntil = Time.time + 1f;
    }
}
