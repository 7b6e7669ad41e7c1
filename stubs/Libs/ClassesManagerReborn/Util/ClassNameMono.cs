// Replacement for ClassesManagerReborn: Util.ClassNameMono, the class name a card shows.
using UnityEngine;

namespace ClassesManagerReborn.Util
{
    public class ClassNameMono : MonoBehaviour
    {
        public string className = "Class";
    }
}
