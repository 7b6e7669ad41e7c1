// Replacement for UnboundLib: CustomCard, the base of a mod's card, and BuildCard, which makes and registers the card.
using System;
using UnboundLib.Utils;
using UnityEngine;

namespace UnboundLib.Cards
{
    public abstract class CustomCard : MonoBehaviour
    {
        // Sets the card's stats on its template components and its CardInfo flags.
        public virtual void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
        }

        // Runs when a player gets the card, after the card's stats were applied.
        public virtual void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
        }

        // Runs when a player loses the card.
        public virtual void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
        }

        // Runs when the card is given back to a player whose cards were re-applied (see ModdingUtils' Cards).
        public virtual void OnReassignCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
        }

        // Runs once the card is built and registered.
        public virtual void Callback()
        {
        }

        protected abstract string GetTitle();

        protected abstract string GetDescription();

        protected abstract GameObject GetCardArt();

        protected abstract CardInfo.Rarity GetRarity();

        protected abstract CardInfoStat[] GetStats();

        protected abstract CardThemeColor.CardThemeColorType GetTheme();

        public virtual string GetModName()
        {
            return "Modded";
        }

        // A card that is not enabled is registered but never drawn.
        public virtual bool GetEnabled()
        {
            return true;
        }

        public static void BuildCard<T>() where T : CustomCard
        {
            BuildCard<T>(null);
        }

        // Makes the card object (CardInfo, the template Gun, ApplyCardStats, CharacterStatModifiers, Block and T),
        // runs SetupCard, fills CardInfo from the card's getters, registers the card, then runs Callback and callback.
        public static void BuildCard<T>(Action<CardInfo> callback) where T : CustomCard
        {
            GameObject cardObject = new GameObject(typeof(T).Name);
            // A card is a template, not a thing in play: inactive, so none of its components runs.
            cardObject.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(cardObject);

            CardInfo cardInfo = cardObject.AddComponent<CardInfo>();
            Gun gun = cardObject.AddComponent<Gun>();
            // The template changes nothing until SetupCard says so: every factor 1, every amount 0.
            gun.attackSpeed = 1f;
            gun.numberOfProjectiles = 0;
            ApplyCardStats cardStats = cardObject.AddComponent<ApplyCardStats>();
            CharacterStatModifiers statModifiers = cardObject.AddComponent<CharacterStatModifiers>();
            Block block = cardObject.AddComponent<Block>();
            T card = cardObject.AddComponent<T>();

            card.SetupCard(cardInfo, gun, cardStats, statModifiers, block);

            string modName = card.GetModName();
            cardInfo.cardName = card.GetTitle();
            cardInfo.cardDestription = card.GetDescription();
            cardInfo.rarity = card.GetRarity();
            cardInfo.colorTheme = card.GetTheme();
            cardInfo.cardStats = card.GetStats() ?? new CardInfoStat[0];
            cardInfo.cardArt = card.GetCardArt();
            cardInfo.sourceCard = cardInfo;
            if (cardInfo.categories == null)
            {
                cardInfo.categories = new CardCategory[0];
            }
            cardObject.name = "__" + modName + "__" + cardInfo.cardName;

            CardManager.Register(cardInfo, modName, card.GetEnabled());

            card.Callback();
            callback?.Invoke(cardInfo);
        }
    }
}
