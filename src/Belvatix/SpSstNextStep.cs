using UnityEngine;

namespace Belvatix.Scenario
{
    /// <summary>Editor hint: the field takes the object of a scenario's next step.</summary>
    class SpSstNextStepAttribute : PropertyAttribute
    {
    }
}
