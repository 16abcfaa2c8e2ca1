// Stand-in for Unity (not Unity): the host's side of the Animator. The controller asset is
// authored content, so the host declares its parameters and reads back what the scripts set.
using UnityEngine;

namespace UnityStandIn
{
    public static partial class Host
    {
        // Gives the animator a controller with these parameters (all zero/false); setting any other
        // name then logs Unity's warning. Without it any name is taken.
        public static void DeclareParameters(Animator animator, params (string name, AnimatorControllerParameterType type)[] parameters)
            => animator.Declare(parameters);

        // The parameter's value: a float, an int, or a bool (for a trigger: set and not reset); null
        // when there is no such parameter.
        public static object Parameter(Animator animator, string name) => animator.Value(name);

        // How many times SetTrigger has set this trigger.
        public static int TriggerCount(Animator animator, string name) => animator.TriggerCount(name);
    }
}
