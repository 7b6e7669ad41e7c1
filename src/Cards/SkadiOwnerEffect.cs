/*
 * Empty marker component that SkadiCard attaches to a player and removes.
 */
using UnityEngine;

namespace DalbeVel.Cards
{
    public class SkadiOwnerEffect : MonoBehaviour
    {
    }
}
