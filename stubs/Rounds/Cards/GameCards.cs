// Stand-in for the game ROUNDS: the game's own cards that mods read: Empower (the Resources prefab "0 cards/Empower"), Overpower and Target Bounce (in the card pool).
using UnityEngine;

internal static class GameCards
{
    // Made with the game's scene (RoundsHost.EnsureGame), as the game ships them.
    internal static void Load()
    {
        GameObject empowerCard = Card("Empower");
        GameObject empower = new GameObject("A_Empower");
        empower.SetActive(false);
        empower.transform.SetParent(empowerCard.transform, false);
        new GameObject("Particles").AddComponent<ParticleSystem>().transform.SetParent(empower.transform, false);
        GameObject shot = new GameObject("A_EmpowerShot");
        shot.SetActive(false);
        shot.transform.SetParent(empowerCard.transform, false);
        empower.AddComponent<Empower>().addObjectToBullet = shot;
        empowerCard.GetComponent<CharacterStatModifiers>().AddObjectToPlayer = empower;
        Resources.Add("0 cards/Empower", empowerCard);

        // Overpower (in the card pool): its player object's SpawnObjects holds the blast, whose first two children are
        // the game's particles and ring; here they draw nothing.
        GameObject overpowerCard = Card("Overpower");
        overpowerCard.GetComponent<CardInfo>().cardName = "Overpower";
        GameObject overpower = new GameObject("A_Overpower");
        overpower.SetActive(false);
        overpower.transform.SetParent(overpowerCard.transform, false);
        GameObject blast = new GameObject("E_Overpower");
        blast.transform.SetParent(overpowerCard.transform, false);
        new GameObject("Particles").transform.SetParent(blast.transform, false);
        new GameObject("Ring").transform.SetParent(blast.transform, false);
        overpower.AddComponent<SpawnObjects>().objectToSpawn = new[] { blast };
        overpowerCard.GetComponent<CharacterStatModifiers>().AddObjectToPlayer = overpower;

        GameObject targetBounce = Card("TargetBounce");
        targetBounce.GetComponent<CardInfo>().cardName = "Target Bounce";
        GameObject bounce = new GameObject("A_ScreenEdgeBounce");
        bounce.SetActive(false);
        bounce.transform.SetParent(targetBounce.transform, false);
        bounce.AddComponent<ScreenEdgeBounce>();
        Gun gun = targetBounce.GetComponent<Gun>();
        gun.reflects = 1;
        gun.objectsToSpawn = new[] { new ObjectsToSpawn { AddToProjectile = bounce } };
        CardInfo[] pool = CardChoice.instance.cards;
        System.Array.Resize(ref pool, pool.Length + 2);
        pool[pool.Length - 2] = overpowerCard.GetComponent<CardInfo>();
        pool[pool.Length - 1] = targetBounce.GetComponent<CardInfo>();
        CardChoice.instance.cards = pool;
    }

    // A card object as the game's are: inactive, with CardInfo and templates that change nothing by themselves.
    private static GameObject Card(string name)
    {
        GameObject card = new GameObject(name);
        card.SetActive(false);
        Object.DontDestroyOnLoad(card);
        CardInfo info = card.AddComponent<CardInfo>();
        info.sourceCard = info;
        Gun gun = card.AddComponent<Gun>();
        gun.attackSpeed = 1f;
        gun.numberOfProjectiles = 0;
        card.AddComponent<ApplyCardStats>();
        card.AddComponent<CharacterStatModifiers>();
        card.AddComponent<Block>();
        return card;
    }
}
