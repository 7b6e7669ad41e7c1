/*
 * Registers the Elastic class with ClassesManagerReborn, with ElasticCard as the entry card and
 * twenty sub-cards that require it. Init is a coroutine that polls the static card field each card
 * sets in its own SetupCard, yielding one frame at a time until all twenty-one are non-null. Only
 * then does it register, so no call receives a null CardInfo. If any listed card is never built,
 * the loop keeps yielding and nothing is registered.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BepInEx.Configuration;
using UnboundLib;
using UnboundLib.Cards;
using DalbeVel.Effects;
using ClassesManagerReborn;
using ClassesManagerReborn.Util;

namespace DalbeVel.Cards
{
    internal class ElasticClass : ClassHandler
    {
        /// <summary>
        /// Each card in the class must appear both in this wait condition and in the registration
        /// calls. A card listed only below could be registered while still null, and one listed
        /// only here is waited for but never registered.
        /// </summary>
        public override IEnumerator Init()
        {
            while (
                ElasticCard.card == null ||
                ElasticChargeCard.card == null ||
                ElasticPainFuelCard.card == null ||
                ElasticRecoupCard.card == null ||
                ElasticReflexCard.card == null ||
                ElasticParryCard.card == null ||
                ElasticCadenceCard.card == null ||
                ElasticPressureCard.card == null ||
                ElasticFuryCard.card == null ||
                ElasticHasteCard.card == null ||
                ElasticSurgeCard.card == null ||
                ElasticZenCard.card == null ||
                ElasticFrenzyCard.card == null ||
                ElasticBloodrushCard.card == null ||
                ElasticAccelerateCard.card == null ||
                ElasticQuickenCard.card == null ||
                ElasticRapidCard.card == null ||
                ElasticDevourCard.card == null ||
                ElasticTempoCard.card == null ||
                ElasticAegisCard.card == null ||
                ElasticRushCard.card == null
            )
            {
                // Yields for one frame and checks again on the next.
                yield return null;
            }

            // Registered as the class entry card; each later call passes it as the card the
            // sub-card requires.
            ClassesRegistry.Register(ElasticCard.card, CardType.Entry);
            // Each sub-card is registered as a plain class card that depends on the entry card.
            ClassesRegistry.Register(ElasticChargeCard.card, CardType.Card, ElasticCard.card);
            ClassesRegistry.Register(ElasticPainFuelCard.card, CardType.Card, ElasticCard.card);
            ClassesRegistry.Register(ElasticRecoupCard.card, CardType.Card, ElasticCard.card);
            ClassesRegistry.Register(ElasticReflexCard.card, CardType.Card, ElasticCard.card);
            ClassesRegistry.Register(ElasticParryCard.card, CardType.Card, ElasticCard.card);
            ClassesRegistry.Register(ElasticCadenceCard.card, CardType.Card, ElasticCard.card);
            ClassesRegistry.Register(ElasticPressureCard.card, CardType.Card, ElasticCard.card);
            ClassesRegistry.Register(ElasticFuryCard.card, CardType.Card, ElasticCard.card);
            ClassesRegistry.Register(ElasticHasteCard.card, CardType.Card, ElasticCard.card);
            ClassesRegistry.Register(ElasticSurgeCard.card, CardType.Card, ElasticCard.card);
            ClassesRegistry.Register(ElasticZenCard.card, CardType.Card, ElasticCard.card);
            ClassesRegistry.Register(ElasticFrenzyCard.card, CardType.Card, ElasticCard.card);
            ClassesRegistry.Register(ElasticBloodrushCard.card, CardType.Card, ElasticCard.card);
            ClassesRegistry.Register(ElasticAccelerateCard.card, CardType.Card, ElasticCard.card);
            ClassesRegistry.Register(ElasticQuickenCard.card, CardType.Card, ElasticCard.card);
            ClassesRegistry.Register(ElasticRapidCard.card, CardType.Card, ElasticCard.card);
            ClassesRegistry.Register(ElasticDevourCard.card, CardType.Card, ElasticCard.card);
            ClassesRegistry.Register(ElasticTempoCard.card, CardType.Card, ElasticCard.card);
            ClassesRegistry.Register(ElasticAegisCard.card, CardType.Card, ElasticCard.card);
            ClassesRegistry.Register(ElasticRushCard.card, CardType.Card, ElasticCard.card);
        }
    }
}
