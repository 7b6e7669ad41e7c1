// Replacement for ClassesManagerReborn: ClassHandler, a mod's class set-up that the manager finds and runs.
using System.Collections;

namespace ClassesManagerReborn
{
    // Each non-abstract subclass is made once and its Init runs as a coroutine (see ClassesManager).
    public abstract class ClassHandler
    {
        public abstract IEnumerator Init();
    }
}
