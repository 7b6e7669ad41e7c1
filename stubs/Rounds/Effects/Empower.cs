// Stand-in for the game ROUNDS: Empower, the Empower card's effect: after a block, the next shot carries addObjectToBullet.
using Sonigon;
using UnityEngine;

public class Empower : MonoBehaviour
{
    public SoundEvent soundEmpowerSpawn;
    public GameObject addObjectToBullet;

    private Block block;
    private Gun gun;
    private bool empowered;

    private void Start()
    {
        Player player = GetComponentInParent<Player>();
        if (player == null || player.data == null)
        {
            return;
        }
        block = player.data.block;
        gun = player.data.weaponHandler != null ? player.data.weaponHandler.gun : null;
        if (block != null)
        {
            block.BlockAction += OnBlock;
        }
        if (gun != null)
        {
            gun.ShootPojectileAction += OnShoot;
        }
    }

    private void OnDestroy()
    {
        if (block != null)
        {
            block.BlockAction -= OnBlock;
        }
        if (gun != null)
        {
            gun.ShootPojectileAction -= OnShoot;
        }
    }

    private void OnBlock(BlockTrigger.BlockTriggerType triggerType)
    {
        empowered = true;
    }

    private void OnShoot(GameObject bullet)
    {
        if (!empowered || addObjectToBullet == null)
        {
            return;
        }
        empowered = false;
        GameObject added = Instantiate(addObjectToBullet, bullet.transform.position, bullet.transform.rotation, bullet.transform);
        added.SetActive(true);
    }
}
