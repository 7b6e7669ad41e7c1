/*
 * Registers the Blood Pact class with ClassesManagerReborn. Init polls once per frame until all
 * sixteen card statics are set, so no null card is ever registered. It then registers
 * BloodPactCard as the entry card and each of the other fifteen cards as a class card that
 * requires it.
 */
using UnityEngine;
using ClassesManagerReborn;
using ClassesManagerReborn.Util;

namespace DalbeVel.Cards
{
    class BloodPactClass : ClassesManagerReborn.ClassHandler
    {
        public override System.Collections.IEnumerator Init()
        {
            // yield return null waits one frame per check. If any card static is never assigned,
            // this loop keeps waiting and nothing below it runs.
            while (BloodPactCard.card == null || BloodPactOfferingCard.card == null
                || BPBloodEdgeCard.card == null
                || BPBloodTempoCard.card == null || BPBloodRushCard.card == null
                || BPBloodSurgeCard.card == null || BPBloodFlowCard.card == null
                || BPBloodGuardCard.card == null || BPBloodLeechCard.card == null
                || BPBloodMendCard.card == null || BPBloodReflexCard.card == null
                || BPBloodHungerCard.card == null
                || BPOverdrawCard.card == null
                || BPExecuteCard.card == null || BPChainCard.card == null || BPSealCard.card == null)
                yield return null;

            // The entry card is registered first so the fifteen class cards below can name it as
            // their requirement.
            ClassesRegistry.Register(BloodPactCard.card, CardType.Entry);
            ClassesRegistry.Register(BloodPactOfferingCard.card, CardType.Card, BloodPactCard.card);
            ClassesRegistry.Register(BPBloodEdgeCard.card, CardType.Card, BloodPactCard.card);
            ClassesRegistry.Register(BPBloodTempoCard.card, CardType.Card, BloodPactCard.card);
            ClassesRegistry.Register(BPBloodRushCard.card, CardType.Card, BloodPactCard.card);
            ClassesRegistry.Register(BPBloodSurgeCard.card, CardType.Card, BloodPactCard.card);
            ClassesRegistry.Register(BPBloodFlowCard.card, CardType.Card, BloodPactCard.card);
            ClassesRegistry.Register(BPBloodGuardCard.card, CardType.Card, BloodPactCard.card);
            ClassesRegistry.Register(BPBloodLeechCard.card, CardType.Card, BloodPactCard.card);
            ClassesRegistry.Register(BPBloodMendCard.card, CardType.Card, BloodPactCard.card);
            ClassesRegistry.Register(BPBloodReflexCard.card, CardType.Card, BloodPactCard.card);
            ClassesRegistry.Register(BPBloodHungerCard.card, CardType.Card, BloodPactCard.card);
            ClassesRegistry.Register(BPOverdrawCard.card, CardType.Card, BloodPactCard.card);
            ClassesRegistry.Register(BPExecuteCard.card, CardType.Card, BloodPactCard.card);
            ClassesRegistry.Register(BPChainCard.card, CardType.Card, BloodPactCard.card);
            ClassesRegistry.Register(BPSealCard.card, CardType.Card, BloodPactCard.card);
        }
    }
}
