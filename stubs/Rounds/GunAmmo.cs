// Stand-in for the game ROUNDS: GunAmmo, the gun's magazine: ammo used by each attack and the reload.
using UnityEngine;

public class GunAmmo : MonoBehaviour
{
    public int maxAmmo = 3;
    public float reloadTime = 1.5f;
    public float reloadTimeMultiplier = 1f;
    public float reloadTimeAdd;

    private int currentAmmo = -1;
    private float reloadCounter;
    private Gun gun;

    private Gun OwnGun
    {
        get
        {
            if (gun == null)
            {
                gun = GetComponentInParent<Gun>();
            }
            return gun;
        }
    }

    // Back to the base magazine, full.
    public void ResetStats()
    {
        maxAmmo = 3;
        reloadTime = 1.5f;
        reloadTimeMultiplier = 1f;
        reloadTimeAdd = 0f;
        ReloadAmmo(false);
    }

    public int CurrentAmmo()
    {
        if (currentAmmo < 0)
        {
            currentAmmo = maxAmmo;
        }
        return currentAmmo;
    }

    // Seconds a reload takes.
    public float ReloadTime()
    {
        return Mathf.Max(0.05f, (reloadTime + reloadTimeAdd) * reloadTimeMultiplier);
    }

    // Takes one round for an attack; false when the magazine is empty.
    public bool TryUse()
    {
        if (CurrentAmmo() <= 0)
        {
            return false;
        }
        currentAmmo--;
        reloadCounter = 0f;
        return true;
    }

    // Refills the magazine (also when maxAmmo grew).
    public void ReloadAmmo(bool playSound = true)
    {
        currentAmmo = maxAmmo;
        reloadCounter = 0f;
        if (OwnGun != null)
        {
            OwnGun.isReloading = false;
        }
    }

    // An empty magazine reloads after the reload time; a part-used one once the gun has rested as long.
    private void Update()
    {
        if (CurrentAmmo() >= maxAmmo)
        {
            currentAmmo = maxAmmo;
            return;
        }
        Gun g = OwnGun;
        bool empty = currentAmmo <= 0;
        if (g != null)
        {
            g.isReloading = empty;
        }
        if (!empty)
        {
            if (g != null && g.sinceAttack >= ReloadTime())
            {
                ReloadAmmo();
            }
            return;
        }
        reloadCounter += Time.deltaTime;
        if (reloadCounter >= ReloadTime())
        {
            ReloadAmmo();
        }
    }
}
